/*
 * Signs in, resets passwords, registers and sends account requests through the Login scene's own
 * buttons while a StandInServer process answers on the local port. Play.Do types into fields and
 * calls button methods, and then Play.Until keeps running frames until a console line, a label or
 * a scene shows the server's reply. The static helpers share the state that Play keeps: the data
 * folder holding playerprefs.json and the captured console. Each test creates its StandInServer
 * before the step that needs it. Restart must read the prefs file before Play.Start empties the
 * folder.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Sign-in, password reset, registration, account requests and the lost connection, from the
// Login scene against the stand-in server
public class SignInTests
{
    /// <summary>
    /// An account in the EMAIL:PASSWORD:NAME form that StandInServer takes; it has no ":student"
    /// suffix, so it signs in without the auto sign-in question.
    /// </summary>
    private const string Ann = "ann@school.org:secret1:Ann";

    /// <summary>
    /// Each line given to Play.Do runs its own frames, so both fields hold their text before
    /// LoginButton is called with false.
    /// </summary>
    internal static void SignIn(string email, string password)
    {
        Play.Do("type loginEmail " + email, "type loginPassword " + password, "call \"Firebase Manager\" FirebaseManager.LoginButton false");
    }

    /// <summary>
    /// The button is used as a sign that a request is pending: it is off right after a press and
    /// back on once the reply has been handled.
    /// </summary>
    private static bool LoginEnabled()
    {
        return Play.Find("loginButton").GetComponent<Button>().interactable;
    }

    // MainMenu loaded and the server's answer to "connected" read
    internal static bool InMainMenu()
    {
        // Loading the scene is not enough; the console must also show the server's "connected"
        // message, so waiting ends only after the socket handshake too.
        return SceneController.GetLoadedScene() == "MainMenu" && Play.console.ToString().Contains("\"messageType\":\"connected\"");
    }

    // The game started again on the same device: its saved prefs are kept
    private static void Restart()
    {
        // Play.Start deletes the data folder, so the prefs are read into memory first. The before
        // action writes them back after Host.Start has set the folder and before the game reads
        // them.
        string file = Path.Combine(Play.dataFolder, "playerprefs.json");
        string prefs = File.ReadAllText(file);
        Play.Start("Login", () => File.WriteAllText(file, prefs));
    }

    [Fact]
    public void SignInShowsEachRefusalThenReachesMainMenu()
    {
        // The using declaration kills the server process when the test ends, even when an
        // assertion fails.
        using var server = new StandInServer(Ann);
        Play.Start("Login");
        foreach (var (email, password, field, message) in new[]
        {
            ("ann@school.org", "wrong", "passwordOutputText", "Invalid password."),
            ("nobody@school.org", "secret1", "emailOutputText", "Email not found."),
            ("ann@school.org", "", "passwordOutputText", "Missing password.")
        })
        {
            SignIn(email, password);
            // Checked at once, before any reply can arrive; if the button were still enabled,
            // Until would return at once and read the previous message.
            Assert.False(LoginEnabled());
            Play.Until(LoginEnabled);
            Assert.Equal(message, Play.Text(field));
        }
        SignIn("ann@school.org", "secret1");
        Play.Until(InMainMenu);
    }

    [Fact]
    public void StoredTokensSignInRefreshOnceExpireAndAskStudents()
    {
        // The second account has the ":student" suffix that makes a remembered sign-in ask for
        // confirmation.
        using var server = new StandInServer(Ann, "kid@school.org:secret2:Kid:student");
        Play.Start("Login");
        SignIn("ann@school.org", "secret1");
        Play.Until(InMainMenu);
        Restart();
        Play.Until(InMainMenu);
        // With valid stored tokens the sign-in goes straight through, so no refresh is logged.
        Assert.DoesNotContain("Refreshed", Play.console.ToString());

        // a refused token is refreshed and the sign-in retried
        server.Post("/admin/expire-id-tokens");
        // The ID token stored in the prefs is now refused, but the refresh token still works.
        Restart();
        Play.Until(InMainMenu);
        // The text is matched as the game logs it, spelling included.
        Assert.Contains("Refreshed successfuly", Play.console.ToString());

        // a refused refresh ends the session
        server.Post("/admin/expire-all-tokens");
        Restart();
        // Both tokens are refused now, so the game shows this message on the Login scene and does
        // not reach MainMenu.
        Play.Until(() => Play.Text("generalOutputText") == "Session expired, please login again.");
        Assert.False(PlayerPrefs.HasKey("IdToken") || PlayerPrefs.HasKey("RefreshToken"));

        // a student confirms the remembered account first; declining forgets it
        SignIn("kid@school.org", "secret2");
        Play.Until(InMainMenu);
        Restart();
        // The panel is looked up after Restart, because the scene and its objects are new.
        GameObject panel = Play.Find("autoSignInPanel");
        Assert.True(panel.activeSelf);
        Assert.Equal("Kid", Play.Text("currentAutoSignInUser"));
        Play.Do("call \"Firebase Manager\" FirebaseManager.CloseAutoSignInPanel");
        Assert.False(panel.activeSelf);
        Assert.False(PlayerPrefs.HasKey("IdToken") || PlayerPrefs.HasKey("RefreshToken"));
    }

    [Fact]
    public void PasswordResetAnswersEachEmail()
    {
        using var server = new StandInServer(Ann);
        Play.Start("Login");
        // No email is typed, so the message is checked straight away with no Until; the check
        // happens before any request.
        Play.Do("call \"Firebase Manager\" FirebaseManager.ToggleResetPasswordPanel", "call \"Firebase Manager\" FirebaseManager.ResetPasswordButton");
        Assert.Equal("Please enter a valid email.", Play.Text("resetPasswordOutputText"));
        Play.Do("type resetPasswordEmail ann@school.org", "call \"Firebase Manager\" FirebaseManager.ResetPasswordButton");
        Play.Until(() => Play.Text("resetPasswordOutputText") == "Email sent successfully.");
        Play.Do("type resetPasswordEmail nobody@school.org", "call \"Firebase Manager\" FirebaseManager.ResetPasswordButton");
        // This reply has no full stop, unlike the login refusal "Email not found."
        Play.Until(() => Play.Text("resetPasswordOutputText") == "Email not found");
        // An unknown email leaves the subscription panel shown.
        Assert.True(Play.Find("subscriptionPanel").activeSelf);
    }

    private static void Register(string name, string email, string password, string confirm)
    {
        Play.Do("type registerUserName " + name, "type registerEmail " + email, "type registerPassword " + password,
            "type registerConfirmPassword " + confirm, "call \"Firebase Manager\" FirebaseManager.RegisterButton");
    }

    [Fact]
    public void RegisterChecksFieldsAndPostsOnlyPaidPurchases()
    {
        // The server starts with no accounts, so the only account that can exist is the one this
        // test registers.
        using var server = new StandInServer();
        Play.Start("Login");
        // Every row fails a local check and is answered within the same Play.Do, so no row needs
        // Until.
        foreach (var (name, email, password, confirm, message) in new[]
        {
            ("", "bob@school.org", "secret3", "secret3", "Please enter an username."),
            ("Bob", "", "secret3", "secret3", "Please enter an email."),
            ("Bob", "bob@school.org", "abc", "abc", "Weak password."),
            ("Bob", "bob@school.org", "secret3", "secret4", "Passwords do no match.")
        })
        {
            Register(name, email, password, confirm);
            Assert.Equal(message, Play.Text("registerOutputText"));
        }
        // None of the refused rows reached the purchase step, so the result popup never opened.
        Assert.False(Play.Find("resultPopup").activeSelf);

        // the store answers unpaid
        Register("Bob", "bob@school.org", "secret3", "secret3");
        // No purchase was approved beforehand, so the store reports that it is unavailable and no
        // account is created.
        Play.Until(() => Play.Text("resultMessage") == "Purchase failed - Purchasing currently unnavailable.");
        Assert.True(Play.Find("resultPopup").activeSelf);

        // a paid purchase creates the account; a second one for it is refused and reported
        UnityEngine.Purchasing.StandardPurchasingModule.ApproveNextPurchase("token-1");
        Register("Bob", "bob@school.org", "secret3", "secret3");
        Play.Until(() => Play.Text("resultMessage") == "Success! Use your credentials to login.");
        UnityEngine.Purchasing.StandardPurchasingModule.ApproveNextPurchase("token-2");
        Register("Bob", "bob@school.org", "secret3", "secret3");
        // The same email is registered a second time: the purchase goes through, but the server
        // refuses the account, and the popup reports both.
        Play.Until(() => Play.Text("resultMessage").StartsWith("Subscription purchased but account creation failed."));
        // The account from the first paid registration still signs in.
        SignIn("bob@school.org", "secret3");
        Play.Until(InMainMenu);
    }

    // Posts a cancel request as its button does; the popup's text once the reply came
    private static string CancelSubscription()
    {
        // The path, the text to show on success and false are passed as the cancel button passes
        // them.
        Play.Do("call \"Server Communication Manager\" ServerCommunication.PostRequestWithHeader /subscription/cancel \"Cancelled.\" false");
        // Found before the reply arrives; its Button child becomes active only once the reply has
        // been written into the popup.
        GameObject button = Play.Find("CancelSubscriptionPopup(Clone)/Button");
        Play.Until(() => button.activeSelf);
        string text = Play.Text("CancelSubscriptionPopup(Clone)/Message");
        // The popup is destroyed so that the next call finds its own new clone under the same
        // name.
        Play.Do("call \"CancelSubscriptionPopup(Clone)\" DestroyPopup.DestroyThisPopup");
        return text;
    }

    [Fact]
    public void AccountRequestsShowSuccessFirstErrorOrSupport()
    {
        Play.Start("Login");
        // No server is running and no one has signed in, so the popup falls back to the support
        // message.
        Assert.StartsWith("Something went wrong. Please contact", CancelSubscription());
        using var server = new StandInServer(Ann);
        SignIn("ann@school.org", "secret1");
        Play.Until(InMainMenu);
        // On success the popup shows the text passed to PostRequestWithHeader.
        Assert.Equal("Cancelled.", CancelSubscription());
        server.Post("/admin/expire-id-tokens");
        // With the ID token refused, the server's error text is shown as it is.
        Assert.Equal("invalid token", CancelSubscription());
    }

    [Fact]
    public void LostConnectionShowsPopupThenLogin()
    {
        using var server = new StandInServer(Ann);
        Play.Start("Login");
        SignIn("ann@school.org", "secret1");
        Play.Until(InMainMenu);
        // the server stops while signed in
        server.Dispose();
        Play.Until(() => GameObject.Find("ConnectionLostPopup(Clone)") != null);
        // Just over five seconds of frame time pass after the popup appears; by then the Login
        // scene is expected.
        Play.Frames(5.1f);
        Assert.Equal("Login", SceneController.GetLoadedScene());
        // The scene change after the lost connection must not log a null reference from objects
        // that are already gone.
        Assert.DoesNotContain("NullReferenceException", Play.console.ToString());
    }
}
