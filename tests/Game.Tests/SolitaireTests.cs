/*
 * Drives Solitaire either through drag, hold and button commands on a hand and centre loaded from
 * saved prefs, or by filling ActionManager, Stack and ScoreManager fields directly and calling
 * their methods. Centre and Hand turn the scene into short strings, so one assertion checks a
 * whole board. The points flag and the card ids are written through Play.Start's before action, so
 * the scene reads them while it starts. Every drag is followed by a wait so its animation finishes
 * before the next command reads the board. Card ids are one-based positions in Assets.cards.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Solitaire played by dragging cards, from a saved hand (Blue 5, Subtract 3, Multiply 2,
// Green 7, Red 5) and centre (Green 5, Green 8, Green 3, Subtract 4, Multiply 3)
public class SolitaireTests
{
    /// <summary>
    /// isForPoints set to 1 gives points scoring, as the "points" victory text checks below. The
    /// two id lists replace a random deal.
    /// </summary>
    private static void StartSaved()
    {
        Play.Start("Solitaire", () =>
        {
            PlayerPrefs.SetInt("isForPoints", 1);
            PlayerPrefs.SetString("hand_ids", "5,63,71,22,50");
            PlayerPrefs.SetString("centre_ids", "20,23,18,64,72");
        });
        // Leaves 3.5 seconds of frames for the deal to finish before the first drag.
        Play.Frames(3.5f);
    }

    // The centre stacks' values, or the hand's card ids
    private static string Centre()
    {
        // Stack values are read in child order, so a stack that is joined away drops out and the
        // later ones move left.
        return string.Join(" ", Play.Find("Centre").transform.Cast<Transform>().Select(s => s.GetComponent<Stack>().value));
    }

    private static string Hand()
    {
        // Card ids come in the hand's child order, matching the saved hand_ids string as long as
        // no card has moved.
        return string.Join(",", Play.Find("Player Hand").transform.Cast<Transform>().Select(c => c.GetComponent<CardController>().card.cardID));
    }

    [Fact]
    public void TakeByDragsFromSavedHandIsScored()
    {
        StartSaved();
        Assert.Equal("5,63,71,22,50", Hand());
        Assert.Equal("5 8 3 4 3", Centre());
        // refused: a wild card on a wild card, two wild stacks, a number card built in Solitaire
        Play.Do("drag \"Subtract 3(Clone)\" Centre/3", "wait 1.5", "drag Centre/3 Centre/4", "wait 1.5", "drag \"Green 7(Clone)\" Centre/0", "wait 1.5");
        Assert.Equal("5 8 3 4 3", Centre());
        Assert.Equal(5, Play.Find("Player Hand").transform.childCount);

        // Green 8 - 3 = 5; held, the stack shows its cards until the return button
        Play.Do("drag \"Subtract 3(Clone)\" Centre/1", "wait 1.5", "hold Centre/1 1");
        Assert.Equal("5 5 3 4 3", Centre());
        // While the stack is held, the Action Manager is expected at the world origin.
        Assert.Equal(Vector3.zero, Play.Find("Action Manager").transform.position);
        Assert.Equal(3, Play.Find("Cards Holder").transform.childCount);
        // Button.onClick runs the return button's listeners; the expanded panel clone must be gone
        // after it.
        Play.Do("call \"Return Button\" Button.onClick", "wait 2");
        Assert.Null(GameObject.Find("Expanded Stacks Panel(Clone)"));

        // The hand's Blue 5 is the answer card, and the built stack, now worth 5, matches it;
        // Commit then judges the take.
        Play.Do("drag \"Blue 5(Clone)\" \"Take Stack\"", "wait 1.5", "drag Centre/1 \"Take Stack\"", "wait 1",
            "call \"Action Manager\" ActionManager.Commit", "wait 1");
        Assert.Equal("You won", Play.Text("endGameMessageText"));
        // 1 + 3 for the cards, 10 for the wild card
        Assert.Equal(("points", "14"), (Play.Text("victoryConditionsText"), Play.Text("myScoreText")));
        // Row 1 of the history records the build made above.
        Assert.Equal("Build", Play.Text("History Content/1/actions"));
        Assert.Contains("Subtract 3</color> on <color=#3FA34D>Green 8</color> = 5", Play.Text("History Content/1/details"));
    }

    [Fact]
    public void UndoPutsBackBuildJoinAndTake()
    {
        StartSaved();
        // Undoing a build puts the operation card back in the hand (id 63 is Subtract 3 in the
        // saved hand) and restores Green 8.
        Play.Do("drag \"Subtract 3(Clone)\" Centre/1", "wait 1.5", "call \"Action Manager\" ActionManager.UndoAction", "wait 1.5");
        Assert.Equal("5 8 3 4 3", Centre());
        Assert.Contains("63", Hand());

        // Green 3 dropped on Green 5 joins them: 5 + 3 = 8, and the centre shrinks from five
        // stacks to four.
        Play.Do("drag Centre/2 Centre/0", "wait 1.5");
        Assert.Equal("8 8 4 3", Centre());
        Play.Do("call \"Action Manager\" ActionManager.UndoAction", "wait 1.5");
        Assert.Equal("5 8 3 4 3", Centre());

        // Two separate drags into the take area need two undos, one for each, before the area is
        // empty again.
        Play.Do("drag \"Blue 5(Clone)\" \"Take Stack\"", "wait 1.5", "drag Centre/0 \"Take Stack\"", "wait 1");
        Assert.Equal((2, 4), (Play.Find("Take Stack").transform.childCount, Play.Find("Centre").transform.childCount));
        Play.Do("call \"Action Manager\" ActionManager.UndoAction", "wait 1.5", "call \"Action Manager\" ActionManager.UndoAction", "wait 1.5");
        Assert.Equal(0, Play.Find("Take Stack").transform.childCount);
        Assert.Equal("5 8 3 4 3", Centre());
        Assert.Equal(5, Play.Find("Player Hand").transform.childCount);
    }

    [Theory]
    [InlineData("5,5", false, "An answer card is required (number card directly from your hand).")]
    [InlineData("5", true, "At least two cards necessary in the take stack.")]
    [InlineData("5,3", true, "This is not a valid Take.\r\n\r\nPlease try again")]
    [InlineData("5,5", true, "You won")]
    public void CommitJudgesTheTake(string values, bool answer, string shown)
    {
        StartSaved();
        ActionManager actions = Play.Find("Action Manager").GetComponent<ActionManager>();
        // The take is filled straight into ActionManager, skipping the drags, so only Commit's
        // judgement is tested.
        actions.stackValues.AddRange(values.Split(',').Select(float.Parse));
        actions.hasAnswerInTakeArea = answer;
        Play.Do("call \"Action Manager\" ActionManager.Commit");
        // A refusal appears in the warning popup; an accepted take appears as the end-game
        // message.
        Assert.Equal(shown, Play.Find("popupWarning").activeSelf ? Play.Text("popupMessage") : Play.Text("endGameMessageText"));
    }

    // Green 5 * 2 = 10 has no answer in the hand, though Green 8 - 3 = 5 has: a bluff, refused on
    // each submit until it is undone
    [Fact]
    public void BluffIsRefusedUntilUndone()
    {
        StartSaved();
        // Both builds are made, so the board holds both the bluff and the real answer.
        Play.Do("drag \"Multiply 2(Clone)\" Centre/0", "wait 1.5", "drag \"Subtract 3(Clone)\" Centre/1", "wait 1.5");
        Assert.Equal("10 5 3 4 3", Centre());
        string bluff = "You don't have the answer in your hand! \nPlease undo your actions and try again.";
        for (int submit = 0; submit < 2; submit++)
        {
            Play.Do("call \"Action Manager\" ActionManager.Commit", "wait 1");
            // The end-game message stays empty, so the refusal did not end the game.
            Assert.Equal((bluff, ""), (Play.Text("popupMessage"), Play.Text("endGameMessageText")));
            Play.Do("call \"Action Manager\" ActionManager.HidePopupWarning");
        }
        // Two undos are needed, one for each build, before Commit ends the game with "You won".
        Play.Do("call \"Action Manager\" ActionManager.UndoAction", "wait 1.5", "call \"Action Manager\" ActionManager.UndoAction", "wait 1.5",
            "call \"Action Manager\" ActionManager.Commit", "wait 1");
        Assert.Equal("You won", Play.Text("endGameMessageText"));
    }

    [Theory]
    [InlineData("Blue 8", "Blue 3", 11)]
    [InlineData("Blue 8", "Subtract 3", 5)]
    [InlineData("Subtract 5", "Blue 3", -2)]
    [InlineData("Blue 8", "Multiply 2", 16)]
    [InlineData("Blue 8", "Divide 2", 4)]
    [InlineData("Blue 9", "2--3", 6)]
    [InlineData("Blue 3", "Power 2", 9)]
    [InlineData("Blue 8", "Root 3", 2)]
    public void StackValueFollowsTheOperation(string first, string merged, float expected)
    {
        Play.Start("Solitaire");
        // A fresh stack is seeded with the first card's value and operation, as a centre stack
        // holding only that card would be.
        Stack stack = Object.Instantiate(Assets.stack).GetComponent<Stack>();
        Card card = Assets.cards.Find(c => c.name == first).GetComponent<CardController>().card;
        (stack.value, stack.operation) = (card.value, card.operation);
        // Merging applies the pending operation. With an operation card first, it acts on the
        // merged number: Subtract 5 then Blue 3 gives 3 - 5 = -2, and Root 3 on 8 gives 2.
        stack.CalculateStackValue(Assets.cards.Find(c => c.name == merged));
        Assert.Equal(expected, stack.value, 3);
        // Once merged, the stack holds no pending operation.
        Assert.Equal("", stack.operation);
    }

    // Take area: the answer card, then stacks separated by "|"; points by the checklist, and the
    // card count shown for card scoring
    [Theory]
    [InlineData("60|15", true, 10, 2)]
    [InlineData("5|23,63", true, 14, 3)]
    [InlineData("25|2,18,34,51,7", true, 17, 6)]
    [InlineData("10|2,3,4,6", true, 13, 5)]
    [InlineData("39|2,3,63,71,80", true, 52, 6)]
    [InlineData("39|2,3,63,71", true, 33, 5)]
    [InlineData("5|20", false, 8, 2)]
    [InlineData("|2,3,4,6", true, 12, 4)]
    public void ChecklistScoresTheTake(string take, bool centreHasCards, int points, int cards)
    {
        // Nothing is dragged; the take area is built from prefabs, and CalculateScore reads
        // whatever is parented there.
        Play.Start("Solitaire");
        Transform takeArea = Play.Find("Take Stack").transform;
        string[] parts = take.Split('|');
        // An empty first part means no answer card, as in the last row.
        if (parts[0] != "")
        {
            // Ids are one-based: id n is Assets.cards[n - 1].
            Object.Instantiate(Assets.cards[int.Parse(parts[0]) - 1], takeArea);
        }
        foreach (string pile in parts.Skip(1))
        {
            GameObject stack = Object.Instantiate(Assets.stack, takeArea);
            foreach (string id in pile.Split(','))
            {
                Object.Instantiate(Assets.cards[int.Parse(id) - 1], stack.transform);
            }
        }
        if (centreHasCards)
        {
            // An empty stack is enough to mark the centre as not cleared, which changes the
            // checklist points ("5|20" with an empty centre scores 8 points).
            Object.Instantiate(Assets.stack, Play.Find("Centre").transform);
        }
        ScoreManager score = Play.Find("Score Manager").GetComponent<ScoreManager>();
        score.CalculateScore();
        // The score text shows the card count. Adding the answer card 10 to "|2,3,4,6" raises
        // both: 12 to 13 points and 4 to 5 cards. Card 80 adds 19 points (33 to 52).
        Assert.Equal((points, cards.ToString()), (score.totalPoints, score.scoreText.text));
    }

    [Fact]
    public void ClearedStateDealsAnewAndGuestTriesRunOut()
    {
        // A guest with two tries left; each Solitaire reload below uses one.
        Play.Start("Solitaire", () =>
        {
            PlayerPrefs.SetInt("isGuest", 1);
            PlayerPrefs.SetInt("availableTries", 2);
        });
        Play.Frames(3.5f);
        // The deal is saved as soon as it is made, so a new Solitaire start finds hand_ids.
        Assert.True(PlayerPrefs.HasKey("hand_ids"));
        Play.Do("call \"Game Manager\" GameManager.ClearStateAndLoadScene Solitaire");
        // The keys must be gone right after the call; otherwise the reload would deal the same
        // cards again.
        Assert.False(PlayerPrefs.HasKey("hand_ids") || PlayerPrefs.HasKey("centre_ids"));
        Play.Frames(1.5f);

        // From 2 tries, the first reload leaves 1 and stays in Solitaire; the next leaves 0 and
        // sends the guest to the Guest scene.
        Play.Do("call \"Camera Transitions\" CameraTransitionManager.LoadSceneFromSolitaire Solitaire", "wait 1.5");
        Assert.Equal((1, "Solitaire"), (PlayerPrefs.GetInt("availableTries"), SceneController.GetLoadedScene()));
        Play.Do("call \"Camera Transitions\" CameraTransitionManager.LoadSceneFromSolitaire Solitaire", "wait 1.5");
        Assert.Equal((0, "Guest"), (PlayerPrefs.GetInt("availableTries"), SceneController.GetLoadedScene()));
    }
}
