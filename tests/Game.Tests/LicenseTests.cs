/*
 * Drives the Login scene through the Play helper: the tests fill the school name and access key
 * inputs, call RegistrationUI.RegisterGame and read the refusal shown in resultText, and the last
 * test checks how an unreadable activation file is treated.
 */
using System.IO;
using Xunit;

// Licence activation through the Login scene; no key is made, so every try is refused
public class LicenseTests
{
    private const string Refused = "Activation FAILED. Invalid license.";

    [Fact]
    public void LoginWithoutActivationShowsRegistrationAndRefusesKeys()
    {
        Play.Start("Login");
        Assert.True(Play.Find("registrationPanel").activeSelf);
        // Before any key is entered, the status for an empty name is NotActivated.
        Assert.Equal(LicenseManager.ActivationStatus.NotActivated, LicenseManager.CheckActivationWithName("", out _));

        // a well-formed token that the public key does not verify
        Play.Do("type schoolNameInput Springfield High", "type accessKeyInput eyJuYW1lIjoic3ByaW5nZmllbGQgaGlnaCJ9.c2lnbmF0dXJl",
            "call \"Registration UI\" RegistrationUI.RegisterGame");
        Assert.Equal(Refused, Play.Text("resultText"));
        // A refused key leaves no activation.dat behind and keeps the success panel hidden.
        Assert.False(File.Exists(Path.Combine(Play.dataFolder, "activation.dat")));
        Assert.False(Play.Find("registrationSuccessPanel").activeSelf);
    }

    [Theory]
    [InlineData("Springfield High", "nodottoken")]
    [InlineData("", "eyJ9.c2ln")]
    public void MalformedEntriesAreRefused(string school, string key)
    {
        Play.Start("Login");
        Play.Find("schoolNameInput").GetComponent<TMPro.TMP_InputField>().text = school;
        Play.Find("accessKeyInput").GetComponent<TMPro.TMP_InputField>().text = key;
        Play.Do("call \"Registration UI\" RegistrationUI.RegisterGame");
        Assert.Equal(Refused, Play.Text("resultText"));
    }

    [Fact]
    public void UnreadableActivationFileIsInvalidAndPromptsAgain()
    {
        // The callback writes three arbitrary bytes as activation.dat, which the status check must
        // report as ActivatedInvalid rather than NotActivated, with the registration panel shown
        // again.
        Play.Start("Login", () => File.WriteAllBytes(Path.Combine(Play.dataFolder, "activation.dat"), new byte[] { 1, 2, 3 }));
        Assert.Equal(LicenseManager.ActivationStatus.ActivatedInvalid, LicenseManager.CheckActivationWithName("springfield high", out _));
        Assert.True(Play.Find("registrationPanel").activeSelf);
    }
}
