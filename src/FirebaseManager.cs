/*
 * Drives the login screen. It reads the Firebase Web API key from a bundled google-services
 * resource, then signs users in by email and password against the Identity Toolkit REST endpoint,
 * or by a saved ID token through the game server, before opening the server connection and loading
 * the main menu. Every successful sign-in goes through StoreUserInformation, which fills
 * ServerCommunication's static session fields and PlayerPrefs; AwaitServerConnection later reads
 * those fields to announce the player. A rejected saved token triggers one refresh-token exchange
 * that re-enters SendLoginRequest. Keyboard shortcuts, password-reset mail and the register form
 * share the same panels and button state.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class FirebaseManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; when a second manager awakes, the older object is destroyed and the newest one
    /// takes its place.
    /// </summary>
    public static FirebaseManager instance;

    /// <summary>
    /// Holds the last parsed password sign-in response; auto sign-in results go straight to
    /// StoreUserInformation without touching this field.
    /// </summary>
    public LoginResponseData userData;
    /// <summary>
    /// Filled by LoadApiKey in Start and appended to every REST URL, so no request may run before
    /// Start.
    /// </summary>
    private string apiKey;

    [Space(5)]
    [Header("Login References")]
    [SerializeField] TMP_InputField loginEmail;
    [SerializeField] TMP_InputField loginPassword;
    [SerializeField] TMP_Text emailOutputText;
    [SerializeField] TMP_Text passwordOutputText;
    [SerializeField] TMP_Text generalOutputText;
    [SerializeField] GameObject waitingLoginPanel;

    [Space(5)]
    [Header("Register References")]
    [SerializeField] GameObject registerPanel;
    [SerializeField] TMP_InputField registerUserName;
    [SerializeField] TMP_InputField registerEmail;
    [SerializeField] TMP_InputField registerPassword;
    [SerializeField] TMP_InputField registerConfirmPassword;
    [SerializeField] TMP_Text registerOutputText;

    [Header("Reset Password")]
    [SerializeField] GameObject resetPasswordPanel;
    [SerializeField] TMP_InputField resetPasswordEmail;
    [SerializeField] TMP_Text resetPasswordOutputText;

    [Header("Other Scripts References")]
    [SerializeField] CameraTransitionManager cameraTransitionManagerScript;
    [SerializeField] ServerCommunication serverCommunicationManagerScript;
    [SerializeField] SubscriptionController subscriptionControllerScript;
    [SerializeField] URLOpener URLOpenerScript;

    [Header("Auto sign-in")]

    [SerializeField] GameObject autoSignInPanel;
    [SerializeField] TextMeshProUGUI currentAutoSignInUser;
    bool isFirstLoginAttempt = true;
    /// <summary>
    /// Allows exactly one refresh-token exchange per manager instance: SendLoginRequest clears it
    /// before calling ExchangeRefreshForIdToken, so a second "invalid token" reply on the retry
    /// falls through to the error messages instead of looping.
    /// </summary>
    bool shouldExchangeToken = true;

    [Space(10)]
    [SerializeField] Button loginButton;
    [SerializeField] Button resetPasswordButton;
    [SerializeField] Button registerUserButton;

    /// <summary>
    /// Kept so ConnectionError can stop the WaitUntil polling in AwaitServerConnection, which would
    /// otherwise keep waiting for a connection that never opens.
    /// </summary>
    Coroutine serverConnectionCoroutine;

    private void Awake()
    {
        // Marks the object persistent before the duplicate check, so whichever instance survives
        // also survives scene loads.
        DontDestroyOnLoad(gameObject);

        if (FirebaseManager.instance == null)
        {
            instance = this;
        }
        else
        {
            if (FirebaseManager.instance != this)
            {
                // Newest instance wins: the previous manager's whole GameObject is destroyed
                // rather than this one.
                Destroy(FirebaseManager.instance.gameObject);
                instance = this;
            }
        }
    }

    private void Start()
    {
        // Replaces any Inspector reference with a lookup by exact object name; renaming that
        // object leaves this null.
        serverCommunicationManagerScript = GameObject.Find("Server Communication Manager").GetComponent<ServerCommunication>();

        LoadApiKey();

        // Auto sign-in needs all three saved keys. Students get a confirmation panel showing the
        // stored display name, and its button calls LoginButton(true). Other users are signed in
        // immediately with the saved token.
        if (ServerCommunication.isAutoSignIn)
        {
            if (PlayerPrefsHandler.HasValueSaved("isStudent") && PlayerPrefsHandler.HasValueSaved(PlayerPrefsHandler.UUID) && PlayerPrefsHandler.HasValueSaved(PlayerPrefsHandler.ID_TOKEN))
            {
                if (PlayerPrefsHandler.GetData("isStudent"))
                {
                    currentAutoSignInUser.text = PlayerPrefsHandler.GetStringValue(PlayerPrefsHandler.DISPLAY_NAME);
                    autoSignInPanel.SetActive(true);
                }
                else
                {
                    SendLoginRequest("", "", true);
                }
            }
        }
    }

    void Update()
    {
        // Tab cycles focus within whichever panel is open: login goes email→password→email,
        // register goes name→email→password→confirm→name, and reset has a single field.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (!registerPanel.activeInHierarchy && !resetPasswordPanel.activeInHierarchy)
            {
                if (loginEmail.isFocused == true)
                {
                    loginPassword.Select();
                }
                else
                {
                    loginEmail.Select();
                }
            }
            else if (registerPanel.activeInHierarchy == true)
            {
                if (registerUserName.isFocused == true)
                {
                    registerEmail.Select();
                }
                else if (registerEmail.isFocused == true)
                {
                    registerPassword.Select();
                }
                else if (registerPassword.isFocused == true)
                {
                    registerConfirmPassword.Select();
                }
                else
                {
                    registerUserName.Select();
                }
            }
            else
            {
                resetPasswordEmail.Select();
            }
        }

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            // Enter counts only while the panel's button could be pressed.
            if (!registerPanel.activeInHierarchy && !resetPasswordPanel.activeInHierarchy)
            {
                if (loginButton.interactable)
                {
                    LoginButton(false);
                }
            }
            else if (registerPanel.activeInHierarchy == true)
            {
                // Unlike the other two branches, register has no button-interactable check, so
                // Enter always re-runs validation.
                RegisterButton();
            }
            else if (resetPasswordButton.interactable)
            {
                ResetPasswordButton();
            }

        }
    }

    void LoadApiKey()
    {
        // Loads Resources/env/google-services as text. Only the first client's first API key is
        // used.
        TextAsset googleServicesJson = Resources.Load<TextAsset>("env/google-services");

        GoogleServicesData googleServicesData = JsonUtility.FromJson<GoogleServicesData>(googleServicesJson.text);
        apiKey = googleServicesData.client[0].api_key[0].current_key;
    }

    /// <summary>
    /// With FIREBASE_AUTH_EMULATOR_HOST set, the Google URL is sent to that host instead, as
    /// Firebase's emulator does: http://HOST/identitytoolkit.googleapis.com/...
    /// </summary>
    static string EmulatorUrl(string url)
    {
        string emulatorHost = Environment.GetEnvironmentVariable("FIREBASE_AUTH_EMULATOR_HOST");
        return string.IsNullOrEmpty(emulatorHost) ? url : url.Replace("https://", "http://" + emulatorHost + "/");
    }

    string LoadFileContent(string filePath)
    {
        // Returns null after logging, not an exception, when the path does not exist.
        if (System.IO.File.Exists(filePath))
        {
            return System.IO.File.ReadAllText(filePath);
        }
        else
        {
            Debug.LogError("File not found: " + filePath);
            return null;
        }
    }

    public void ClearOutputs()
    {
        emailOutputText.text = "";
        registerOutputText.text = " "; //can't use variables here as it would change the layout of the window
        resetPasswordOutputText.text = "";

        //smaller window
        emailOutputText.text = "";
        passwordOutputText.text = "";
        generalOutputText.text = "";
    }

    public void ClearInputs()
    {
        loginEmail.text = "";
        loginPassword.text = "";

        registerUserName.text = "";
        registerEmail.text = "";
        registerPassword.text = "";
        registerConfirmPassword.text = "";

        resetPasswordEmail.text = "";
    }

    public void LoginButton(bool isAutoLogin = false)
    {
        //Call the login request passing the email and password
        loginButton.interactable = false;

        this.emailOutputText.text = "";
        this.passwordOutputText.text = "";
        this.generalOutputText.text = "";

        autoSignInPanel.SetActive(false);

        if (isAutoLogin)
        {
            // Empty credentials mean SendLoginRequest will use the stored ID token instead of a
            // password request.
            SendLoginRequest("", "", true);
        }
        else
        {
            SendLoginRequest(loginEmail.text, loginPassword.text);
        }
    }

    IEnumerator AwaitServerConnection(string scene)
    {
        // The coroutine polls each frame until the client reports an open connection, then sends
        // the "connected" message built from the static fields that StoreUserInformation just set.
        // It then marks the player as not a guest and loads the scene. It must start only after
        // StoreUserInformation.
        serverCommunicationManagerScript.ConnectToServer();

        yield return new WaitUntil(() => serverCommunicationManagerScript.client.IsConnectionOpen());

        serverCommunicationManagerScript.SendMessageToServer("connected", new ConnectedMessage<string, string, string>(ServerCommunication.userID, ServerCommunication.playerName, Application.version));

        DataHandler.SaveData("isGuest", false);

        cameraTransitionManagerScript.LoadScene(scene);
    }

    public void ConnectionError()
    {
        if (serverConnectionCoroutine != null)
        {
            StopCoroutine(serverConnectionCoroutine);
        }
        generalOutputText.text = "Failed to connect to server.";
        loginButton.interactable = true;
        waitingLoginPanel.SetActive(false);
    }

    public void ToggleRegisterPanel()
    {
        // Opens the URL held in the environment variable named by EnvKeys.stripeUrl instead of
        // showing registerPanel.
        URLOpenerScript.OpenUrl(Environment.GetEnvironmentVariable(EnvKeys.stripeUrl.ToString()));
    }

    public void ToggleResetPasswordPanel()
    {
        resetPasswordPanel.SetActive(!this.resetPasswordPanel.activeSelf);
        // Re-enabled here because a successful reset mail leaves the button disabled.
        resetPasswordButton.interactable = true;
    }

    public void RegisterButton()
    {
        registerOutputText.text = "";

        if (registerUserName.text == "")
        {
            registerOutputText.text = "Please enter an username.";
            return;
        }
        if (registerEmail.text == "")
        {
            registerOutputText.text = "Please enter an email.";
            return;
        }
        // The length rule is checked on the confirmation field; the equality check that follows
        // means any form that passes has both passwords at six or more characters.
        if (registerConfirmPassword.text.Length < 6)
        {
            registerOutputText.text = "Weak password.";
            return;
        }
        if (registerPassword.text != registerConfirmPassword.text)
        {
            registerOutputText.text = "Passwords do no match.";
            return;
        }

        // Credentials go to the subscription controller, and account creation follows the purchase
        // flow there rather than a sign-up call here.
        subscriptionControllerScript.SetUserInfo(registerEmail.text, registerUserName.text, registerPassword.text);
        subscriptionControllerScript.BuySubscription();
    }

    public void ResetPasswordButton()
    {
        this.SendResetPasswordLogic(resetPasswordEmail.text);
    }

    /// <summary>
    /// Called without await, so its exceptions outside the try blocks are not observed by callers.
    /// The order is: show the waiting panel, check the game version on the server, then either the
    /// password request or backend token sign-in. Failures are then mapped to on-screen text.
    /// </summary>
    private async Task SendLoginRequest(string _email, string _password, bool isAutoSignIn = false)
    {
        this.waitingLoginPanel.SetActive(true);
        string requestUri = "";
        System.Object data = null;

        bool failedToLogin = false;
        string response = "";

        // The email is saved before the attempt, so it is stored even if the sign-in fails.
        if (_email != "")
            PlayerPrefsHandler.SetStringValue(PlayerPrefsHandler.EMAIL, _email);

        PublicApiRequestResponse gameVersionOnFirestoreResult = await serverCommunicationManagerScript.SetGameVersionOnFirestore();

        //Stop login if getting Game Version from server failed for some reason before logging in
        if(gameVersionOnFirestoreResult.Error.Length > 0)
        {
            failedToLogin = true;
            response = String.Join(",", gameVersionOnFirestoreResult.Error);
            Debug.Log("Failed to update game version on firestore: "  + response);
        }
        else
        {
            if (!isAutoSignIn)
            {
                requestUri = "https://identitytoolkit.googleapis.com/v1/accounts:signInWithPassword?key=";
                data = new LoginRegisterRequestData()
                {
                    email = _email,
                    password = _password,
                    returnSecureToken = true
                };
                try
                {
                    // The emulator rewrite runs before the key is appended, so the "?key=" query
                    // stays at the end of the rewritten URL.
                    requestUri = EmulatorUrl(requestUri) + apiKey;
                    string jsonData = UnityEngine.JsonUtility.ToJson(data);

                    using (HttpClient httpClient = new HttpClient())
                    {
                        httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");

                        HttpResponseMessage logInResponse = await httpClient.PostAsync(requestUri, new StringContent(jsonData, Encoding.UTF8, "application/json"));

                        if (logInResponse.IsSuccessStatusCode)
                        {
                            string responseBody = await logInResponse.Content.ReadAsStringAsync();

                            userData = JsonUtility.FromJson<LoginResponseData>(responseBody);

                            if (userData != null)
                            {
                                StoreUserInformation(userData);
                                serverConnectionCoroutine = StartCoroutine(AwaitServerConnection("MainMenu"));
                            }
                            else
                            {
                                Debug.LogError("Failed to save user info");
                            }
                        }
                        else
                        {
                            failedToLogin = true;


                            // The raw error body becomes response, and its error code text (for
                            // example INVALID_PASSWORD) is matched below.
                            string responseContent = await logInResponse.Content.ReadAsStringAsync();
                            Debug.Log(responseContent);

                            response = responseContent;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Network or parsing exceptions restore the UI here, and failedToLogin stays
                    // false, so the matching block below is skipped.
                    waitingLoginPanel.SetActive(false);
                    generalOutputText.text = "Error: " + e.Message;
                    loginButton.interactable = true;
                    Debug.LogError("Error: " + e.Message);
                }
            }
            else
            {
                // SignInWithBackend is given the saved token through the static idToken field.
                ServerCommunication.idToken = PlayerPrefsHandler.GetStringValue(PlayerPrefsHandler.ID_TOKEN);

                SignInWithBackendResponse signInWithBackendResponse = await serverCommunicationManagerScript.SignInWithBackend();


                if (signInWithBackendResponse.Error.Length > 0)
                {
                    response = String.Join(",", signInWithBackendResponse.Error);

                    Debug.Log("Auto sign in login error response: " + response);

                    // The return skips the failure block, leaving the waiting panel visible while
                    // ExchangeRefreshForIdToken runs and later re-enters this method.
                    if (response.Contains("invalid token"))
                    {
                        if (shouldExchangeToken == true)
                        {
                            shouldExchangeToken = false;
                            ExchangeRefreshForIdToken();
                            return;
                        }
                    }

                    failedToLogin = true;
                }
                else
                {
                    StoreUserInformation(signInWithBackendResponse.Data);
                    serverConnectionCoroutine = StartCoroutine(AwaitServerConnection("MainMenu"));
                }
            }
        }

       

        if (failedToLogin)
        {
            string eventMessage = "";

            // The first matching branch wins, so the order matters. For example, an annual
            // subscriber whose reply says EMAIL_NOT_FOUND reaches the subscription branch first,
            // gets the support message and triggers PostAccountCreationFailureRequest(true)
            // instead of "Email not found."
            if (response.Contains("FAILED_PRECONDITION"))
            {
                eventMessage = "Subscription expired. Please subscribe again to gain access to the game.";
            }
            else if (response.Contains("INVALID_PASSWORD"))
            {
                passwordOutputText.text = "Invalid password.";
            }
            else if (response.Contains("MISSING_PASSWORD"))
            {
                passwordOutputText.text = "Missing password.";
            }
            else if (response.Contains("INVALID_EMAIL"))
            {
                emailOutputText.text = "Invalid email.";
            }
            else if (response.Contains("PERMISSION_DENIED"))
            {
                eventMessage = "Permission denied.";
            }
            else if (response.Contains("TOO_MANY_ATTEMPTS_TRY_LATE"))
            {
                eventMessage = "Too many attempts, try again later.";
            }
            else if (response.Contains("invalid token"))
            {
                eventMessage = "Session expired, please login again.";
            }
            else if (subscriptionControllerScript.IsSubscribed(subscriptionControllerScript.annualSubscriptionProductId))
            {
                eventMessage = "Something went wrong. Email sent to Vellavel support team.";
                subscriptionControllerScript.PostAccountCreationFailureRequest(true);
            }
            else if (response.Contains("EMAIL_NOT_FOUND"))
            {
                emailOutputText.text = "Email not found.";
            }
            else
            {
                eventMessage = "Something went wrong.";
            }

            // Field-specific branches leave eventMessage empty, so the general text is cleared
            // rather than left from a previous attempt.
            generalOutputText.text = eventMessage;
            waitingLoginPanel.SetActive(false);
            loginButton.interactable = true;
        }

    }

    private async Task SendResetPasswordLogic(string _email)
    {
        this.resetPasswordOutputText.text = "";

        if (_email == "")
        {
            this.resetPasswordOutputText.text = "Please enter a valid email.";
            return;
        }

        resetPasswordButton.interactable = false;
        // Uses request type PASSWORD_RESET; an empty email is rejected before any request is made.
        string requestUri = "https://identitytoolkit.googleapis.com/v1/accounts:sendOobCode?key=";
        requestUri = EmulatorUrl(requestUri) + apiKey;

        var data = new ResetPasswordRequestData()
        {
            email = _email,
            requestType = "PASSWORD_RESET"
        };

        string jsonData = JsonUtility.ToJson(data);

        try
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");

                HttpResponseMessage resetResponse = await httpClient.PostAsync(requestUri, new StringContent(jsonData, Encoding.UTF8, "application/json"));

                if (resetResponse.IsSuccessStatusCode)
                {
                    // The button stays disabled after success until ToggleResetPasswordPanel
                    // re-enables it.
                    this.resetPasswordOutputText.text = "Email sent successfully.";
                }
                else
                {
                    string responseContent = await resetResponse.Content.ReadAsStringAsync();
                    Debug.Log(responseContent);
                    string errorMessage = "";

                    if (responseContent.Contains("EMAIL_NOT_FOUND"))
                    {
                        errorMessage = "Email not found";
                        // An unknown email also opens the subscription panel next to the error
                        // text.
                        subscriptionControllerScript.ToggleSubscriptionPanel();
                    }
                    else
                    {
                        errorMessage = "Something went wrong.";
                    }

                    this.resetPasswordOutputText.text = errorMessage;
                    resetPasswordButton.interactable = true;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error: " + e.Message);
            this.resetPasswordOutputText.text = "Something went wrong.";
            resetPasswordButton.interactable = true;
        }
    }

    private async Task ExchangeRefreshForIdToken()
    {
        string requestUri = "https://securetoken.googleapis.com/v1/token?key=";
        requestUri = EmulatorUrl(requestUri) + apiKey;

        // The refresh token is read under the literal key "RefreshToken".
        Dictionary<string, string> content = new Dictionary<string, string>
        {
            {"grant_type", "refresh_token"},
            {"refresh_token", PlayerPrefsHandler.GetStringValue("RefreshToken")}
        };

        // FormUrlEncodedContent only builds the encoded body
        // (grant_type=refresh_token&refresh_token=...). That string is read back synchronously and
        // sent as StringContent with the form content type.
        string jsonData = new FormUrlEncodedContent(content).ReadAsStringAsync().Result;

        try
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");

                HttpResponseMessage tokenResponse = await httpClient.PostAsync(requestUri, new StringContent(jsonData, Encoding.UTF8, "application/x-www-form-urlencoded"));
                if (tokenResponse.IsSuccessStatusCode)
                {
                    string content2 = await tokenResponse.Content.ReadAsStringAsync();

                    ExchangeRefreshTokenData exchangeRefreshTokenData = JsonUtility.FromJson<ExchangeRefreshTokenData>(content2);

                    Debug.Log("Refreshed successfuly");

                    // Both new tokens are stored before the retry, because SendLoginRequest's auto
                    // branch reads ID_TOKEN from PlayerPrefs.
                    PlayerPrefsHandler.SetStringValue(PlayerPrefsHandler.ID_TOKEN, exchangeRefreshTokenData.id_token);
                    PlayerPrefsHandler.SetStringValue(PlayerPrefsHandler.REFRESH_TOKEN, exchangeRefreshTokenData.refresh_token);
                    SendLoginRequest("", "", true);
                }
                else
                {
                    Debug.Log($"Failed to refresh token");

                    // Both tokens are removed, so the Start check that requires a saved ID token
                    // no longer triggers auto sign-in.
                    PlayerPrefsHandler.DeleteKey(PlayerPrefsHandler.REFRESH_TOKEN);
                    PlayerPrefsHandler.DeleteKey(PlayerPrefsHandler.ID_TOKEN);

                    generalOutputText.text = "Session expired, please login again.";
                    loginButton.interactable = true;
                    waitingLoginPanel.SetActive(false);
                }
            }
        }
        catch (Exception e)
        {
            waitingLoginPanel.SetActive(false);
            generalOutputText.text = "Error: " + e.Message;
            loginButton.interactable = true;
            Debug.LogError("Error: " + e.Message);
        }
    }


    public void ReturnToLogin()
    {
        registerPanel.SetActive(false);
        resetPasswordPanel.SetActive(false);
        // Closing the sub-panels also wipes every output and input field, including typed
        // passwords.
        ClearOutputs();
        ClearInputs();
    }

    public void ClearGeneralOutput ()
    {
        generalOutputText.text = "";
    }

    public void CloseAutoSignInPanel ()
    {
        autoSignInPanel.SetActive(false);
        // Declining auto sign-in removes the stored tokens that the Start check and the refresh
        // exchange depend on.
        PlayerPrefsHandler.DeleteKey(PlayerPrefsHandler.REFRESH_TOKEN);
        PlayerPrefsHandler.DeleteKey(PlayerPrefsHandler.ID_TOKEN);
    }

    private void StoreUserInformation(LoginResponseData data)
    {
        // These static fields are read by AwaitServerConnection's "connected" message, so this
        // must run before that coroutine starts.
        ServerCommunication.userID = data.localId;
        ServerCommunication.playerName = data.displayName;
        ServerCommunication.playerEmail =data.email;
        ServerCommunication.idToken = data.idToken;
        ServerCommunication.refreshToken = data.refreshToken;
        // Set true so a later Start tries automatic sign-in with the tokens saved below.
        ServerCommunication.isAutoSignIn = true;

        PlayerPrefsHandler.SetStringValue(PlayerPrefsHandler.UUID, data.localId);
        PlayerPrefsHandler.SetStringValue(PlayerPrefsHandler.ID_TOKEN, data.idToken);
        PlayerPrefsHandler.SetStringValue(PlayerPrefsHandler.REFRESH_TOKEN, data.refreshToken);
        PlayerPrefsHandler.SetStringValue(PlayerPrefsHandler.DISPLAY_NAME, data.displayName);
    }
}
