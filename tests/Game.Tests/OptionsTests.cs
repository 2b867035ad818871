using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The options menu, sound, exit prompt and the small parts of the table
public class OptionsTests
{
    [Fact]
    public void OptionsSoundEffectsAndExitWorkInSolitaire()
    {
        Play.Start("Solitaire");
        Play.Frames(4f);
        Play.Do("call \"Sound Manager\" SoundManager.ToggleSound", "call \"Game Manager\" GameManager.ToggleOptionsMenu",
            "call \"Options Menu\" OptionsMenuManager.SelectPanel 2");
        Assert.True(Play.Find("Sound Manager").GetComponent<AudioSource>().mute);
        Assert.Equal("sound off", Play.Find("soundToggleButton").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Animator panels = Play.Find("Options Menu").GetComponent<Animator>();
        Assert.Equal(2, panels.GetInteger("SelectedPanel"));
        Assert.True(Play.Find("Game Manager").GetComponent<GameManager>().isPaused);
        // scored by cards (the saved flag unset): no checklist
        Assert.False(Play.Find("checklistPanel").activeSelf);
        Play.Do("call \"Game Manager\" GameManager.ToggleOptionsMenu");
        Assert.Equal(1, panels.GetInteger("AnimToPlay"));

        // the highlight fades in when shown and out on DisableHighlight; the contact effect plays at the card
        Play.Do("call \"Player Hand/0/Highlight\" GameObject.SetActive true");
        Play.Frames(2.5f);
        Material highlight = Play.Find("Player Hand/0/Highlight").GetComponent<Renderer>().material;
        Assert.Equal(1f, highlight.color.a, 2);
        Play.Do("call \"Player Hand/0/Highlight\" HighlightCardEffect.DisableHighlight", "call \"Player Hand/1\" PlayCardVFX.PlayContactFX");
        Play.Frames(0.3f);
        Assert.True(highlight.color.a < 0.15f);
        Assert.True(Play.Find("ContactFX").GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(Play.Find("Player Hand/1").transform.position, Play.Find("ContactFX").transform.position);

        // the win stack lays its top cards at their heights and puts the others back on x = 0
        Play.Do("call \"Player Hand/4\" Transform.SetParent \"Win Stack\"", "call \"Player Hand/3\" Transform.SetParent \"Win Stack\"");
        Play.Frames(2f);
        Play.Do("call \"Win Stack\" WinStack.GetCards 1");
        Play.Frames(3f);
        Transform winStack = Play.Find("Win Stack").transform;
        Assert.Equal(new Vector3(0, 0.02f, 0), winStack.GetChild(1).localPosition);
        Assert.Equal(0f, winStack.GetChild(0).position.x);

        Play.Do("call \"Close Application\" CloseApplication.PromptCloseApplication", "call \"Close Application\" CloseApplication.ConfirmExit false");
        Assert.False(Play.Find("exitPanel").activeSelf);
        Play.Do("call \"Close Application\" CloseApplication.ConfirmExit true");
        Assert.True(Host.quitRequested);

        // a new start keeps the sound off
        Host.Reset();
        Program.Start(Play.dataFolder, 1920, 1080, "Login");
        Play.Frames(0.1f);
        Assert.Equal("off", Play.Text("soundToggleText"));
    }

    // Each band's lower bound; below 1.2 the scene's height of 10 stays. The background fills the
    // view; the anchor keeps to the right edge, less 5% of the width, and keeps its own z.
    [Theory]
    [InlineData(2000, 1000, 8f)]
    [InlineData(1836, 1080, 7.8f)]
    [InlineData(1920, 1200, 8.86f)]
    [InlineData(1500, 1000, 9.3f)]
    [InlineData(1300, 1000, 10.5f)]
    [InlineData(1200, 1000, 11.3f)]
    [InlineData(1190, 1000, 10f)]
    public void CameraHeightFollowsTheAspectRatio(int width, int height, float cameraHeight)
    {
        Play.Start("Solitaire", null, width, height);
        Assert.Equal(cameraHeight, Camera.main.transform.position.y);
        Assert.Equal(10f * width / height / 19.2f, Play.Find("Background").transform.localScale.x, 3);
        Transform anchor = Play.Find("Anchor").transform;
        anchor.position = new Vector3(0, 0, 2);
        Play.Frames(0.1f);
        Assert.Equal(Camera.main.ScreenToWorldPoint(new Vector3(Mathf.RoundToInt(width * 0.95f), 0, 0)).x, anchor.position.x, 3);
        Assert.Equal(2f, anchor.position.z);
    }

    // "uat" is looked for first and case matters; with no environment the indicator is removed
    [Theory]
    [InlineData("ws://127.0.0.1:5080/dev-uat/ws", "UAT v 1.0.0", true)]
    [InlineData("ws://127.0.0.1:5080/dev/ws", "DEV v 1.0.0", true)]
    [InlineData("ws://127.0.0.1:5080/UAT/ws", " v 1.0.0", false)]
    public void VersionTextMarksTheEnvironment(string hostUrl, string text, bool indicatorKept)
    {
        Play.Start("Guest");
        Environment.SetEnvironmentVariable("hostUrl", hostUrl);
        Host.LoadScene("Guest");
        Play.Frames(0.1f);
        Assert.Equal(text, Play.Text("versionNumber"));
        Assert.Equal(indicatorKept, GameObject.Find("Environment Indicator") != null);
    }

    // A link whose query is "Login" loads Login once more (each load logs the link); others load nothing
    [Theory]
    [InlineData("arithmeticcards://open?Login", 2)]
    [InlineData("arithmeticcards://open?MainMenu", 1)]
    [InlineData("arithmeticcards://open", 1)]
    public void DeepLinkOpensLoginOnly(string url, int loads)
    {
        Play.Start("Login", () => Application.absoluteURL = url);
        Play.Frames(0.5f);
        Assert.Equal(loads, Regex.Matches(Play.console.ToString(), "absolute url: ").Count);
        Assert.Equal("Login", SceneManager.GetActiveScene().name);
    }
}
