/*
 * Plays the main menu from a server message fed in by hand, through saving the chosen options, on
 * into a dealt Solitaire game. State is read back through the Toggles helper, PlayerPrefs and the
 * Solitaire scene's objects, while Play.Do waits and Play.Frames move time forward.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The main menu picks the level and scoring, stores them and starts Solitaire
public class MainMenuTests
{
    /// <summary>
    /// Reads the toggles named field plus an index, five for wildcardsToggles and two otherwise, as
    /// a line of on and off words such as "on on off off off".
    /// </summary>
    private static string Toggles(string field)
    {
        return string.Join(" ", Enumerable.Range(0, field == "wildcardsToggles" ? 5 : 2)
            .Select(i => Play.Find(field + " " + i).GetComponent<Toggle>().isOn ? "on" : "off"));
    }

    [Fact]
    public void LevelIsShownCascadedStoredAndSolitaireDealsIt()
    {
        Play.Start("MainMenu");
        // the server's last played level, stored for the panel
        string level = "{\"messageType\":\"getLastPlayedLevels\",\"data\":{\"victoryConditions\":\"points\",\"subtraction\":true,\"multAndDiv\":true}}";
        var server = Play.Find("Server Communication Manager").GetComponent<ServerCommunication>();
        // HandleMessage is private, so reflection hands it the message as if it had come from the
        // server.
        typeof(ServerCommunication).GetMethod("HandleMessage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { level });
        Play.Do("call \"Main Menu Manager\" MainMenuManager.ShowSolitairePanel");
        Assert.True(Play.Find("wildCardSelectionPanel").activeSelf);
        Assert.Equal("on on off off off", Toggles("wildcardsToggles"));
        Assert.Equal("off on", Toggles("scoringToggles"));

        Play.Do("toggle \"wildcardsToggles 3\" on");
        // Switching toggle 3 on also switched on toggle 2 below it.
        Assert.Equal("on on on on off", Toggles("wildcardsToggles"));
        Play.Do("toggle \"wildcardsToggles 1\" off", "toggle \"scoringToggles 0\" on", "call \"Main Menu Manager\" MainMenuManager.SaveConfig");
        // Switching toggle 1 off also cleared toggles 2 and 3 above it; toggle 0 stayed on.
        Assert.Equal("on off off off off", Toggles("wildcardsToggles"));
        // With only toggle 0 on, multiplicationAndDivision is stored as 0, and scoring toggle 0
        // stores mostCards 1 and points 0.
        Assert.Equal((0, 1, 0), (PlayerPrefs.GetInt("multiplicationAndDivision"), PlayerPrefs.GetInt("mostCards"), PlayerPrefs.GetInt("points")));

        Animator hamburger = Play.Find("hamburgerMenuPanel").GetComponent<Animator>();
        Play.Do("call \"Main Menu Manager\" MainMenuManager.ToggleHamburgerMen");
        Assert.True(hamburger.GetBool("isOpen"));
        Play.Do("call \"Main Menu Manager\" MainMenuManager.ToggleHamburgerMen");
        Assert.False(hamburger.GetBool("isOpen"));

        // subtraction only, for points; the camera transition plays a second before the load
        Play.Do("toggle \"scoringToggles 1\" on", "call \"Main Menu Manager\" MainMenuManager.PlaySolitaire", "wait 0.5");
        // Half a second in, the one-second transition still holds the scene at MainMenu.
        Assert.Equal("MainMenu", SceneController.GetLoadedScene());
        Assert.Equal((1, 0, 1), (PlayerPrefs.GetInt("subtraction"), PlayerPrefs.GetInt("multiplicationAndDivision"), PlayerPrefs.GetInt("isForPoints")));
        Play.Frames(2.5f);
        Assert.Equal("Solitaire", SceneController.GetLoadedScene());
        Transform hand = Play.Find("Player Hand").transform;
        Transform centre = Play.Find("Centre").transform;
        Assert.Equal((5, 5), (hand.childCount, centre.childCount));
        // the cards dealt and the deck left are the number and subtraction cards, each once
        var ids = Play.Find("Deck Manager").GetComponent<DeckManager>().deck.Select(c => c.GetComponent<CardController>().card.cardID)
            .Concat(hand.Cast<Transform>().Concat(centre.Cast<Transform>().Select(s => s.GetChild(0)))
                .Select(c => c.GetComponent<CardController>().card.cardID));
        // Each centre child is a stack whose first child is its card; the sorted ids must equal 1
        // to 70 exactly, so no card is missing or dealt twice.
        Assert.Equal(Enumerable.Range(1, 70), ids.OrderBy(id => id));
    }
}
