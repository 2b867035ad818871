/*
 * Plays multiplayer matches end to end against a StandInServer: Ann signs in through the Login
 * scene, the server pushes match messages addressed to her user ID, and each test waits until the
 * game has logged and played them before checking stacks, hands, texts and the stored checksum.
 * Bob is a second live WebSocket connection that reads the moves Ann's client sends.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TMPro;
using UnityEngine;
using Xunit;

// A match that the server's pushed messages start and drive, against Bob, a second client
// of the stand-in server on the game's own WsClient
public class MultiplayerTests
{
    private const string Ann = "ann@school.org:secret1:Ann";

    // Ann signs in, the server finds her a match with the given hand and centre
    private static WsClient StartMatch(StandInServer server, string hand, string centre)
    {
        Play.Start("Login");
        SignInTests.SignIn("ann@school.org", "secret1");
        Play.Until(SignInTests.InMainMenu);
        // Bob connects to the local WebSocket endpoint and announces himself with the user ID bob.
        var bob = new WsClient("ws://127.0.0.1:5080/ws");
        bob.Connect().Wait();
        bob.Send("{\"message\":\"connected\",\"data\":{\"userID\":\"bob\"}}");
        // Both messages are addressed to the user ID that Ann's client holds in
        // ServerCommunication.userID.
        server.Push("{\"messageType\":\"matchFound\",\"data\":{\"sessionID\":\"s1\",\"opponentName\":\"Bob\"}}", ServerCommunication.userID);
        server.Push("{\"messageType\":\"initialState\",\"data\":{\"playerCards\":[" + hand + "],\"centreCards\":[" + centre + "],\"isMyTurn\":true,\"checksum\":\"c0\"}}", ServerCommunication.userID);
        // The ?. on Centre covers the frames before the Multiplayer scene exists.
        Play.Until(() => SceneController.GetLoadedScene() == "Multiplayer" && GameObject.Find("Centre")?.transform.childCount == 5
            && GameObject.Find("Player Hand").transform.childCount == 5 && GameObject.Find("Opponent Hand").transform.childCount == 5);
        Play.Frames(3f);
        return bob;
    }

    private static string Md5(string text)
    {
        // Lowercase hex of the MD5 of the UTF-8 text, the form the checksum is compared in below.
        return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
    }

    [Fact]
    public void MatchReplaysOpponentMovesAndSendsOwnMoves()
    {
        using var server = new StandInServer(Ann);
        WsClient bob = StartMatch(server, "61,1,2,3,4", "5,6,7,8,9");
        GameManager gameManager = GameObject.Find("Game Manager").GetComponent<GameManager>();
        // The string lists the hand's card IDs after P, each centre stack's IDs after C and the
        // empty take area after T.
        Assert.Equal("P:(61,1,2,3,4)|C:((5),(6),(7),(8),(9))|T:(())", gameManager.GenerateChecksum());

        // Bob builds Subtract 2 on the first stack: 5 - 2
        server.Push("{\"messageType\":\"build\",\"data\":{\"cardID\":62,\"cardPositionInHand\":0,\"stackIndexInCentre\":0}}", ServerCommunication.userID);
        Play.Until(() => GameObject.Find("Centre").transform.GetChild(0).childCount == 2);
        // Stack 0 held 5, so after the build its value is 3.
        Assert.Equal(3f, Play.Find("Centre/0").GetComponent<Stack>().value);
        Play.Frames(1f);
        // Playing the card takes one from the opponent's hand, 5 down to 4.
        Assert.Equal(4, GameObject.Find("Opponent Hand").transform.childCount);

        // Ann builds Subtract 1 on the second stack, and Bob is told
        int handIndex = Play.Find("Player Hand").GetComponentsInChildren<CardController>().ToList().FindIndex(c => c.card.cardID == 61);
        Play.Do("drag \"Player Hand/" + handIndex + "\" Centre/1");
        Assert.Equal(5f, Play.Find("Centre/1").GetComponent<Stack>().value);
        string sent = null;
        // Bob's queue is drained until a build message arrives; any earlier messages are dropped.
        Play.Until(() => bob.receiveQueue.TryDequeue(out sent) && sent.Contains("\"build\""));
        Assert.Contains("\"cardID\":61,\"cardPositionInHand\":" + handIndex + ",\"stackIndexInCentre\":1", sent);
        // The stored checksum must come to match the MD5 of the board string as the game now
        // computes it.
        Play.Until(() => ServerCommunication.checksum == Md5(gameManager.GenerateChecksum()));
        bob.Disconnect();
    }

    // The server's message to Ann, then the frames it takes to play out
    private static void Push(StandInServer server, string type, string data)
    {
        // Counts this type's Received lines in the console as the pieces of a split (count plus
        // one) and waits for one more, so the message has arrived before the frames run.
        string received = "Received :{\"messageType\":\"" + type + "\"";
        int before = Play.console.ToString().Split(received).Length;
        server.Push("{\"messageType\":\"" + type + "\",\"data\":" + data + "}", ServerCommunication.userID);
        Play.Until(() => Play.console.ToString().Split(received).Length > before);
        Play.Frames(1.5f);
    }

    private static string Centre()
    {
        // Stack values in child order, space-separated, such as "6 7 8 9 10".
        return string.Join(" ", GameObject.Find("Centre").GetComponentsInChildren<Stack>().Select(s => s.value));
    }

    [Fact]
    public void UndoMessagesPutTheOpponentsMovesBack()
    {
        using var server = new StandInServer(Ann);
        StartMatch(server, "1,2,3,4,5", "6,7,8,9,10");
        Push(server, "endTurn", "{\"isMyTurn\":false,\"score\":0}");
        Push(server, "discard", "{\"cardID\":11,\"cardPositionInHand\":0}");
        // The discarded card 11 opens a sixth stack of value 11.
        Assert.Equal("6 7 8 9 10 11", Centre());
        Push(server, "undoDiscard", "{\"cardID\":11,\"currentIndex\":5,\"checksum\":\"u1\"}");
        // Undoing the discard removes that stack and stores the checksum the message carries.
        Assert.Equal(("6 7 8 9 10", "u1"), (Centre(), ServerCommunication.checksum));
        Push(server, "build", "{\"cardID\":63,\"cardPositionInHand\":0,\"stackIndexInCentre\":1}");
        // Card 63 built on stack 1 turns its 7 into 4.
        Assert.Equal("6 4 8 9 10", Centre());
        Push(server, "undoBuild", "{\"cardID\":63,\"currentIndex\":1,\"otherStack\":{\"prevID\":[7],\"operation\":\"\",\"value\":7}}");
        Assert.Equal("6 7 8 9 10", Centre());
        Push(server, "join", "{\"selectedStackIndexInCentre\":0,\"otherStackIndexInCentre\":1}");
        // Joining stacks 0 and 1 adds 6 and 7 into one stack of 13, leaving four stacks.
        Assert.Equal("13 8 9 10", Centre());
        Push(server, "undoJoin", "{\"currentIndex\":0,\"previousIndex\":0,\"previousIndexOther\":1,\"selectedStack\":{\"prevID\":[6],\"operation\":\"\",\"value\":6},\"otherStack\":{\"prevID\":[7],\"operation\":\"\",\"value\":7}}");
        Assert.Equal("6 7 8 9 10", Centre());
        Push(server, "addStackToTakeArea", "{\"stackIndexInCentre\":2}");
        // Stack 2, of value 8, leaves the centre for the take area.
        Assert.Equal("6 7 9 10", Centre());
        Push(server, "undoAddToTakeArea", "{\"currentIndex\":0,\"previousIndex\":2,\"previousParent\":\"Centre\"}");
        Assert.Equal("6 7 8 9 10", Centre());
    }

    [Fact]
    public void EndPanelsAndResyncShowTheServersState()
    {
        using var server = new StandInServer(Ann);
        StartMatch(server, "1,2,3,4,5", "6,7,8,9,10");
        // a resumed game, in the scene already open, is rebuilt from the server's state
        Push(server, "resumeGame", "{\"opponentName\":\"Bob\",\"playerCards\":[1,2,3],\"opponentCards\":2,\"centrePiles\":[{\"currentID\":[8],\"operation\":\"\",\"value\":8}],\"isMyTurn\":true}");
        // The resumed state has one centre pile of value 8, and a popup reports the resume.
        Assert.Equal(("8", "Game resumed."), (Centre(), Play.Text("popupMessage")));
        string end = "{\"winnerScore\":20,\"loserScore\":12,\"winnerCards\":9,\"loserCards\":6,\"penaltyName\":\"Bob\",\"penaltyScore\":3,\"victoryConditions\":\"points\"";
        Push(server, "winner", end + "}");
        Assert.Equal(("You won!", "20", "12"), (Play.Text("endGameMessageText"), Play.Text("myScoreText"), Play.Text("opponentScoreText")));
        Assert.Equal("Penalty: -3 applied to Bob", Play.Text("penaltiesWrapUpText"));
        Push(server, "loser", end + "}");
        // For the loser the same scores are shown the other way round: 12 as own and 20 as the
        // opponent's.
        Assert.Equal(("Better Luck \nNext Time!", "12", "20"), (Play.Text("endGameMessageText"), Play.Text("myScoreText"), Play.Text("opponentScoreText")));
        Push(server, "loser", end + ",\"matchSurrendered\":true}");
        Assert.Equal("You Conceded", Play.Text("myScoreText"));
        // A surrendered match shows You Conceded in place of the score and keeps the wrap-up panel
        // hidden.
        Assert.False(Play.Find("wrapUpPanel").activeSelf);
        Push(server, "tie", "{\"score\":11}");
        Assert.Equal(("Tie Game!", "11", "11"), (Play.Text("endGameMessageText"), Play.Text("myScoreText"), Play.Text("opponentScoreText")));

        Push(server, "resync", "{\"opponentName\":\"Bob\",\"playerCards\":[1,2],\"opponentCards\":3,\"playerScore\":3,\"centrePiles\":[{\"currentID\":[10,64],\"operation\":\"\",\"value\":6}],\"isMyTurn\":true,\"checksum\":\"r1\"}");
        // The resync pile holds cards 10 and 64 with value 6, so the centre is rebuilt from the
        // message rather than kept.
        Assert.Equal("6", Centre());
        Assert.Equal((2, 3), (GameObject.Find("Player Hand").transform.childCount, GameObject.Find("Opponent Hand").transform.childCount));
        // A resync is reported as an invalid move, and it sets the player's score and the stored
        // checksum from the message.
        Assert.Equal(("Invalid move. \nTurn restarted.", "3", "r1"), (Play.Text("popupMessage"), Play.Text("playerScore"), ServerCommunication.checksum));
    }
}
