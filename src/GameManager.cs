/*
 * Runs the card table scene: it links scene objects, fills in player labels and turn indicator
 * colours, and carries out each incoming multiplayer message (turn changes, opponent moves, undos,
 * resync, end of game) by creating, moving and destroying card and stack objects under the hand,
 * centre, take area and win stack transforms. Most message handlers change objects first and then
 * call DelayReorderCentre, which runs ReorderStacks after a short wait. The undo handlers lower
 * the action counter kept by the action manager. They also read child indices from the message, so
 * those indices must match the current child order of centre and take area. The class also builds
 * a text checksum of the visible cards, shows and hides popups, and saves the ids of hand and
 * centre cards to player prefs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public ServerCommunication serverCommunicationScript;
    public CameraTransitionManager cameraTransitionManagerScript;
    public PlayerManager playerManagerScript;
    public ActionManager actionManagerScript;
    public DragDropManager dragDropManagerScript;
    public CentreCards centreCardsScript;
    public PlayerHand playerHandScript;
    public HistoryManager HistoryManagerScript;
    public ScoreManager scoreManagerScript;
    public Transform playerHand;
    public Transform opponentHand;
    public Transform opponentWinStack;
    public Transform centre;
    public Transform takeArea;
    public GameObject stackPrefab;
    public GameObject cardPrefab;
    public GameObject deckObject;
    public bool isAnythingAnimating;
    public bool isLastTurn;
    /// <summary>
    /// Set in Start from the active scene name. It decides whether the opponent's indicator and
    /// labels are updated.
    /// </summary>
    public currentScene currentScene;

    [Header("Players Info")]
    public TextMeshProUGUI playerNameLabel;
    public TextMeshProUGUI playerScore;
    public TextMeshProUGUI playerVictoryConditions;
    public TextMeshProUGUI opponentNameLabel;
    public TextMeshProUGUI opponentScore;
    public TextMeshProUGUI opponentVictoryConditions;

    [Header("Turn indicator")]
    [SerializeField]
    private Image[] opponentTurnIndicator;
    [SerializeField]
    private Image[] playerTurnIndicator;

    [Header("End game panel")]
    public GameObject endGameButton;
    public GameObject endGamePanel;
    public TextMeshProUGUI victoryConditionsText;
    public TextMeshProUGUI myScoreText;
    public TextMeshProUGUI opponentScoreText;
    public TextMeshProUGUI endGameMessageText;
    public GameObject wrapUpPanel;
    public TextMeshProUGUI centreCardsWrapUpText;
    public TextMeshProUGUI penaltiesWrapUpText;
    public TextMeshProUGUI bonusWrapUpText;
    public GameObject greenTick;
    public GameObject redCross;
    public GameObject playerScoreArea;

    [Header("Popup Warning")]
    [SerializeField]
    private GameObject popupWarning;
    [SerializeField]
    private TMP_Text popupMessage;
    [SerializeField]
    private GameObject popupWarningHideButton;
    [SerializeField]
    private GameObject popupWarningReturnButton;
    [SerializeField]
    private GameObject abandonGameButton;
    [SerializeField]
    private GameObject spinner;
    [SerializeField]
    private GameObject promptAbandonGameConfirmPanel;

    /// <summary>
    /// Player prefs keys that SaveGameState writes and ClearState deletes. Each value is a
    /// comma-separated list of card ids.
    /// </summary>
    public const string HAND_IDS_KEY = "hand_ids";
    public const string CENTRE_IDS_KEY = "centre_ids";

    private void Start()
    {
        // initially set the current scene based on scene name
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("Multiplayer"))
        {
            currentScene = currentScene.MULTIPLAYER;
        }
        else
        {
            currentScene = currentScene.SOLITAIRE;
        }

        // The server object lookup runs one second after Start and SetUpGame runs two seconds
        // after that, so the static ServerCommunication fields are read well after the scene
        // opens.
        Invoke(nameof(GetServerHandler), 1f);
        // set up stuff like player's name, colors etc;
        Invoke(nameof(SetUpGame), 3f);
    }

    private void GetServerHandler()
    {
        // GameObject.Find matches the exact object name. If no such object exists it returns null,
        // and the GetComponent call then throws.
        serverCommunicationScript = GameObject.Find("Server Communication Manager").
            GetComponent<ServerCommunication>();
    }

    /// <summary>
    /// Copies the static player name and victory conditions into the labels, updates the turn
    /// indicators, and finally saves the starting hand and centre ids.
    /// </summary>
    private void SetUpGame()
    {
        playerNameLabel.text = ServerCommunication.playerName;
        playerVictoryConditions.text = ServerCommunication.victoryConditions;

        // initially items need to update their colors
        UpdateTurnIndicator(true);

        // The first UpdateTurnIndicator(true) is all that solitaire gets. In multiplayer it is
        // overwritten by the real turn flag, so isMyTurn false turns the player's images red and
        // the opponent's green.
        if(currentScene == currentScene.MULTIPLAYER)
        {
            UpdateTurnIndicator(playerManagerScript.isMyTurn);

            opponentNameLabel.text = ServerCommunication.opponentName;
            // only in the case of multiplayer
            opponentVictoryConditions.text = ServerCommunication.victoryConditions;
        }
        
        SaveGameState();
    }


    /// <summary>
    /// With true, the opponent's images are only touched in multiplayer. With false, both arrays
    /// are recoloured in any scene.
    /// </summary>
    private void UpdateTurnIndicator(bool isMyTurn)
    {
        if (isMyTurn)
        {
            ChangeIndicatorColor(playerTurnIndicator, Color.green);
            if (currentScene == currentScene.MULTIPLAYER) { 

                ChangeIndicatorColor(opponentTurnIndicator, Color.red);
            }
        }
        else
        {
            ChangeIndicatorColor(opponentTurnIndicator, Color.green);
            ChangeIndicatorColor(playerTurnIndicator, Color.red);
        }
    }

    private void ChangeIndicatorColor(Image[] indicators, Color color)
    {
        // a loop is included to support future alternative turn indicators
        for(int i = 0; i < indicators.Length; i++)
        {
            // An empty array leaves the colours unchanged.
            indicators[i].color = color;
        }
    }

    //used only in multiplayer
    public void EndTurn(int  []cardsToDraw, bool isMyTurn, int score, bool isDeckEmpty)
    {
        // Handles the message that ends the local player's turn, in this order: hide the deck if
        // it is empty, store the turn flag, show the new score, draw any dealt cards, switch the
        // indicator to the opponent, then reorder the centre after 0.5 s. The indicator call
        // always passes false, whatever isMyTurn holds.
        if (isDeckEmpty) {
            deckObject.SetActive(false);
        }
        playerManagerScript.isMyTurn = isMyTurn;
        UpdatePlayerScore("player", score);
        // A null array means no cards are drawn this time.
        if (cardsToDraw != null) {
            playerManagerScript.DrawCards(cardsToDraw);
        }
        UpdateTurnIndicator(false);
        StartCoroutine(DelayReorderCentre(0.5f));
    }

    //used only in multiplayer
    public void StartTurn(int cardsToDraw, bool isMyTurn, int score, bool isDeckEmpty)
    {
        // Handles the message that starts the local player's turn: it updates the opponent's
        // score, deals cardsToDraw to the opponent's hand, adds a history entry through the action
        // manager's coroutine, turns the player's indicator green and reorders the centre after
        // 0.5 s.
        if (isDeckEmpty) {
            deckObject.SetActive(false);
        }
        UpdatePlayerScore("opponent", score);
        playerManagerScript.isMyTurn = isMyTurn;
        playerManagerScript.DealCardsToOpponent(cardsToDraw);
        StartCoroutine(actionManagerScript.AddHistoryEntry(true));
        UpdateTurnIndicator(true);
        StartCoroutine(DelayReorderCentre(0.5f));
    }

    //used only in multiplayer
    public void UpdatePlayerScore(string player, int score)
    {
        // Any name containing "opponent" updates the opponent label. Every other string, including
        // "player", updates the local score.
        if (player.Contains("opponent"))
        {
            opponentScore.text = score.ToString();
        }
        else
        {
            playerScore.text = score.ToString();
        }
    }

    /// <summary>
    /// Lerps the card's local position from where it starts to the parent's origin over 0.15 s and
    /// plays "BottomFirst" on the first child's Animation. It then waits until the card's own
    /// Animation stops before snapping to zero. Lerp clamps t, so halfway through (0.075 s) the
    /// card sits midway.
    /// </summary>
    private IEnumerator MoveCardToPosition(Transform card)
    {
        float elapsedTime = 0f;
        float waitTime = 0.15f;
        Vector3 startPos = card.localPosition;
        Vector3 targetPos= Vector3.zero;

        card.GetChild(0).GetComponent<Animation>().Play("BottomFirst");

        while (elapsedTime < waitTime)
        {
            card.localPosition = Vector3.Lerp(startPos, targetPos, elapsedTime / waitTime);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        yield return new WaitUntil(() => !card.GetComponent<Animation>().isPlaying);

        card.localPosition = Vector3.zero;
    }

    // used only in multiplayer
    public void OpponentDiscard(int cardID, int positionInHand, Vector3 targetPosition)
    {
        // destroy selected card from opponent hand
        GameObject originalCard = playerManagerScript.GetCard(cardID);
        // Replays an opponent discard. A new stack is created under centre at the sent world
        // position, with both its starting and current operation and value copied from the
        // discarded card.
        GameObject go = Instantiate(stackPrefab, centre, true);
        go.transform.position = targetPosition;
        Stack stack = go.GetComponent<Stack>();
        CardController cardScript = originalCard.GetComponent<CardController>();
        stack.startingOperation = cardScript.card.operation;
        stack.operation = cardScript.card.operation;
        stack.startingValue = cardScript.card.value;
        stack.value = cardScript.card.value;

        // animate card to target position
        GameObject movedCard = Instantiate(originalCard, go.transform);
        // The copy starts at the position of the opponent's hand slot, so it visibly travels from
        // the hand into the new stack. The slot object is then destroyed.
        movedCard.transform.position = opponentHand.GetChild(positionInHand).position;
        Destroy(opponentHand.GetChild(positionInHand).gameObject);
        movedCard.transform.SetParent(go.transform, true);
        movedCard.GetComponent<CardController>().wasPlayed = true;
        // The played copy is flagged as played and its collider is switched off.
        movedCard.GetComponent<BoxCollider>().enabled = false;


        string cardName;
        // check if the card is fraction
        if (movedCard.name.Contains("--"))
        {
            cardName = actionManagerScript.CreateFractionString(movedCard.name);
        }
        else
        {
            cardName = movedCard.name.Replace("(Clone)", "") + "</color>";
        }
        actionManagerScript.PopulateEntry("Discard", cardName, null);

        // The move and the reorder run at the same time. The reorder waits 1 s, longer than the
        // 0.15 s lerp.
        StartCoroutine(MoveCardToPosition(movedCard.transform));
        // after animation succesfully completes make changes to history grid
        StartCoroutine(DelayReorderCentre(1f));
    }

    // used in multiplayer
    public void OpponentBuild(int cardID, int positionInHand, GameObject parent)
    {
        // Places a copy of the built card where the opponent's hand slot was, destroys that slot,
        // disables interaction and hands the copy to ActionManager.Build to attach it to parent.
        GameObject originalCard = Instantiate(playerManagerScript.GetCard(cardID));
        originalCard.transform.position = opponentHand.GetChild(positionInHand).position;
        Destroy(opponentHand.GetChild(positionInHand).gameObject);
        // some settings
        originalCard.GetComponent<CardController>().wasPlayed = true;
        originalCard.GetComponent<BoxCollider>().enabled = false;
        actionManagerScript.Build(originalCard, parent, false);
    }

    // used in multiplayer
    public void OpponentJoin(int selectedStackIndex, int otherStackIndex)
    {
        // Both indices are positions among centre's children and must match the sender's stack
        // order.
        GameObject selectedStack = centre.GetChild(selectedStackIndex).gameObject;
        GameObject otherStack = centre.GetChild(otherStackIndex).gameObject;
        actionManagerScript.Join(selectedStack, otherStack, false);
    }

    // used in multiplayer
    public void OpponentAddCardToTake(int cardID, int cardPositionInHand)
    {
        // Same pattern as OpponentBuild: a copy of the card replaces the opponent's hand slot and
        // is passed to AddToTake.
        GameObject originalCard = Instantiate(playerManagerScript.GetCard(cardID));
        originalCard.transform.position = opponentHand.GetChild(cardPositionInHand).position;
        Destroy(opponentHand.GetChild(cardPositionInHand).gameObject);
        actionManagerScript.AddToTake(originalCard, false);
    }

    // used in multiplayer
    public void OpponentAddStackToTake(int stackIndexInCentre)
    {
        GameObject selectedStack = centre.GetChild(stackIndexInCentre).gameObject;
        actionManagerScript.AddToTake(selectedStack, false);
    }

    // used in multiplayer
    public void OpponentAddToWinStack()
    {
        // Moves whatever is in the take area onto the opponent's win stack.
        actionManagerScript.SendToWinStack(takeArea, opponentWinStack);
    }

    // used in multiplayer
    public void UndoDiscard(UndoDiscardMessage msg)
    {
        // target position
        GameObject movingCard = playerManagerScript.GetCard(msg.cardID);
        // Undoes a discard. The card is recreated where its one-card stack stands and animated
        // back to previousIndex in the hand of whoever's turn it is. The stack is then destroyed
        // and the action count goes down by one.
        Transform pos = centre.GetChild(msg.currentIndex);
        Transform card = Instantiate(movingCard.transform);
        card.position = pos.position;
        Transform mover = playerManagerScript.isMyTurn ? playerHand : opponentHand;
        // The number-card reset only applies on the local player's turn, because those flags
        // belong to the local player's input.
        if (playerManagerScript.isMyTurn)
        {
            // used to reset if a wildCardPlayedEarlier
            if (card.GetComponent<CardController>().card.operation == "")
            {
                dragDropManagerScript.hasPlayedNumberCard = false;
                actionManagerScript.submitButton.SetActive(false);
            }
        }
        StartCoroutine(actionManagerScript.MoveAndAnimate(card, mover, true, null,msg.previousIndex));
        Destroy(pos.gameObject);
        // update action manager variables
        actionManagerScript.numberOfActions--;
        centreCardsScript.ReorderStacks();
    }

    // used in multiplayer
    public void UndoAddToTakeArea(UndoAddToTakeAreaMessage msg)
    {
        // check who played the card
        Transform moveTo;
        // A previousParent name containing "Hand" sends the item back to the current player's
        // hand. Any other value sends it back to centre.
        if (msg.previousParent.Contains("Hand"))
        {
            moveTo = playerManagerScript.isMyTurn ? playerHand : opponentHand;
            // used to reset if a answer played for orange card
            if (playerManagerScript.isMyTurn)
            {
                actionManagerScript.hasAnswerInTakeArea = false;
            }
        }
        else
        {
            moveTo = centre;
        }

        // get the first child in the take area 
        // because we always play from take area to destination position
        Transform firstChildToTakeArea = takeArea.GetChild(msg.currentIndex);
        // A stack object skips the operation check, because only single cards carry a
        // CardController at their root here.
        if (!firstChildToTakeArea.name.Contains("Stack")
            && firstChildToTakeArea.GetComponent<CardController>().card.operation == "")
        {
            // used to reset if a wildCardPlayedEarlier
            dragDropManagerScript.hasPlayedNumberCard = false;
            actionManagerScript.submitButton.SetActive(false);
        }

        // remove last value in take area
        actionManagerScript.stackValues.RemoveAt(actionManagerScript.stackValues.Count - 1);

        // The collider is switched on again so the returned item can be dragged once more.
        firstChildToTakeArea.GetComponent<BoxCollider>().enabled = true;

        StartCoroutine(actionManagerScript.MoveAndAnimate(firstChildToTakeArea, moveTo, true, null,msg.previousIndex));
        // Passing the item sets its local y to 0 straight away. The centre is then reordered after
        // the default 0.4 s as well as immediately below.
        StartCoroutine(DelayReorderCentre(null, firstChildToTakeArea));
        actionManagerScript.numberOfActions--;
        centreCardsScript.ReorderStacks();
    }

    // used in multiplayer
    public IEnumerator DelayReorderCentre(float? waitTime = null, Transform selectedStack = null)
    {
        
        // A null waitTime falls back to 0.4 s. For example, DelayReorderCentre() waits 0.4 s and
        // DelayReorderCentre(1f) waits 1 s. If a transform is given, its local y is flattened to 0
        // before the wait.
        if(selectedStack != null)
        {
            Vector3 pos = selectedStack.localPosition;
            pos.y = 0;
            selectedStack.localPosition = pos;
        }
        waitTime = waitTime ?? 0.4f;
        yield return new WaitForSeconds((float)waitTime);
        centreCardsScript.ReorderStacks();
    }

    // used in multiplayer
    public void UndoBuild(UndoBuildMessage msg)
    {
        // this function doesnt identify stacks
        // instead undos the last build action
        // and reverts stack data to msg.otherStack

        // moveTo will be either oppenenet hand or player hand
        Transform moveTo;
        // Undoes the most recent build on the stack at msg.currentIndex. The last child of that
        // stack is treated as the built card.
        if (playerManagerScript.isMyTurn) {
            moveTo = playerHand;
        }
        else
        {
            moveTo = opponentHand;
        }
        Debug.Log(msg.currentIndex);
        Transform builtStack = centre.GetChild(msg.currentIndex);

        // create the card that is about te be animated
        GameObject movingCard = playerManagerScript.GetCard(msg.cardID);
        Transform card = Instantiate(movingCard.transform);
        // The recreated card starts at the built card's position and animates back to
        // previousIndex in the current player's hand. The built card is then destroyed.
        card.position = builtStack.GetChild(builtStack.childCount - 1).position;
        StartCoroutine(actionManagerScript.MoveAndAnimate(card, moveTo, true, null, msg.previousIndex));
        card.SetSiblingIndex(msg.previousIndex);

        Destroy(builtStack.GetChild(builtStack.childCount - 1).gameObject);

        // change stack back to how it was before the last build action
        Stack stack = builtStack.GetComponent<Stack>();
        // Every stack field is overwritten from the message snapshot, so the stack's state comes
        // entirely from the sender rather than being recalculated locally.
        stack.hasChangedThisTurn = msg.otherStack.hasChangedThisTurn;
        stack.operation = msg.otherStack.operation;
        stack.startingOperation = msg.otherStack.startingOperation;
        stack.startingValue = msg.otherStack.startingValue;
        stack.value = msg.otherStack.value;
        stack.hasNewCards = msg.otherStack.hasNewCards;
        // remove last cardExpandData
        stack.cardsToExpand.RemoveAt(stack.cardsToExpand.Count - 1);
        // remove last card 
        StartCoroutine(DelayCardRemove(stack));

        // An empty operation marks a number card. In that case the played-number flag is cleared
        // and the submit button hidden, in any turn, unlike UndoDiscard.
        if (card.GetComponent<CardController>().card.operation == "")
        {
            // used to reset if a wildCardPlayedEarlier
            dragDropManagerScript.hasPlayedNumberCard = false;
            actionManagerScript.submitButton.SetActive(false);
        }
        // update action manager values
        actionManagerScript.numberOfActions--;
    }

    // need to delay card removal so that animation for 'Build' completes
    private IEnumerator DelayCardRemove(Stack stack)
    {
        // Waits 0.3 s, then drops the last stackedCards and newCards entries. Both lists must be
        // non-empty at that moment, or RemoveAt throws.
        yield return new WaitForSeconds(0.3f);
        stack.stackedCards.RemoveAt(stack.stackedCards.Count - 1);
        stack.newCards.RemoveAt(stack.newCards.Count - 1);
    }

    // used in multiplayer
    public void UndoJoin(UndoJoinMessage msg)
    {
        // Undoes a join by rebuilding both original stacks from the message snapshots, destroying
        // the joined stack and restoring both sibling positions.
        Transform joinedStack = centre.GetChild(msg.currentIndex);

        // instantiate stacks from join 'from' data
        GameObject selectedStack = CreateStack(msg.selectedStack);
        // The selected stack takes its expand data from the most recent joinedStacksData entry,
        // which is then removed, so joins are undone last-in first-out.
        selectedStack.GetComponent<Stack>().cardsToExpand = new List<List<int>>(actionManagerScript.joinedStacksData.Last());
        // remove last join data
        actionManagerScript.joinedStacksData.RemoveAt(actionManagerScript.joinedStacksData.Count - 1);
        // set the stack's position to joined stack's position
        foreach (Transform child in joinedStack)
        {
            // The rebuilt selected stack is placed on the joined stack's card whose id equals its
            // first prevID. msg.selectedStack.prevID must hold at least one id. If no card
            // matches, the stack stays where CreateStack put it.
            if (child.GetComponent<CardController>().card.cardID == msg.selectedStack.prevID[0]) {
                selectedStack.transform.position = child.position;
            }
        }

        // instantiate stacks from join 'to' data
        GameObject otherStack = CreateStack(msg.otherStack);
        otherStack.transform.position = joinedStack.transform.position;
        // The other stack copies the joined stack's expand list minus its last entry, which is the
        // entry the join added.
        otherStack.GetComponent<Stack>().cardsToExpand = new List<List<int>>(joinedStack.GetComponent<Stack>().cardsToExpand);
        otherStack.GetComponent<Stack>().cardsToExpand.RemoveAt(otherStack.GetComponent<Stack>().cardsToExpand.Count - 1);
        // no need to remove the last join data of the other stack since it is populated in 'Join' function

        // set previous positions
        Destroy(joinedStack.gameObject);
        selectedStack.transform.SetSiblingIndex(msg.previousIndex);
        otherStack.transform.SetSiblingIndex(msg.previousIndexOther);

        // reorder the stacks
        StartCoroutine(DelayReorderCentre());
        actionManagerScript.numberOfActions--;
        centreCardsScript.ReorderStacks();
    }

    // create stack from stackState data
    private GameObject CreateStack (StackState stackValues)
    {
        // Builds a centre stack from a snapshot: the starting and current operation and value are
        // equal, the expand list is cleared, and one played, non-interactive card copy is added
        // per id.
        GameObject go = Instantiate(stackPrefab, centre, true);
        Stack newStack = go.GetComponent<Stack>();
        newStack.startingOperation = stackValues.operation;
        newStack.operation = stackValues.operation;
        newStack.startingValue = stackValues.value;
        newStack.value = stackValues.value;
        newStack.cardsToExpand.Clear();
        // can be cardID or prevID
        int[] idArray = stackValues.prevID != null && stackValues.prevID.Length > 0 ? stackValues.prevID : stackValues.currentID;
        foreach (int id in idArray)
        {
            GameObject originalCard = Instantiate(playerManagerScript.GetCard(id), go.transform);
            originalCard.GetComponent<CardController>().wasPlayed = true;
            originalCard.GetComponent<BoxCollider>().enabled = false;
        }
        return go;
    }

    // used in multiplayer
    public void DisplayEndGamePanel(EndGameMessage msg, bool isWinner)
    {
        // The message always holds winner and loser values. The "my" variables keep the winner's
        // side, and the loser's branch swaps them. With winnerScore 40 and loserScore 25, the
        // loser sees 25 as their own score and 40 as the opponent's.
        endGamePanel.SetActive(true);

        string myScore, opponentScore;
        string penalties = "Penalty: ";


        // In cards mode the counts of won cards are shown and the bonus line is hidden. Any other
        // victory condition shows points.
        if (msg.victoryConditions.Equals("cards"))
        {
            // display based on cards won
            myScore = msg.winnerCards.ToString();
            opponentScore = msg.loserCards.ToString();
            // hide unrelated message
            bonusWrapUpText.gameObject.SetActive(false);
        }
        else
        {
            // display based on points
            myScore = msg.winnerScore.ToString();
            opponentScore = msg.loserScore.ToString();
        }

        // set up data for penalties
        penalties += msg.penaltyScore != 0 ?
            "-" + msg.penaltyScore.ToString() + " applied to " + msg.penaltyName :
            "No penalties applied";

        // set wrapup text
        centreCardsWrapUpText.text = "Centre cards: " + msg.lastTakeScore.ToString()
                                    + " added to " + msg.lastTakeName;
        penaltiesWrapUpText.text = penalties;
        bonusWrapUpText.text = "Bonus: 10 added to " + msg.bonusName;

        // set points table depending on who won
        if (isWinner)
        {
            endGameMessageText.text = "You won!";
            myScoreText.text = myScore;
            opponentScoreText.text = opponentScore;

            // opponent surrendered
            if (msg.matchSurrendered)
            {
                wrapUpPanel.SetActive(false);
                myScoreText.text = "Your Opponent Conceded";
                victoryConditionsText.text = "";
            }
        }
        else
        {
            endGameMessageText.text = "Better Luck \nNext Time!";
            myScoreText.text = opponentScore;
            opponentScoreText.text = myScore;
            // player surrendered
            if (msg.matchSurrendered)
            {
                wrapUpPanel.SetActive(false);
                myScoreText.text = "You Conceded";
                victoryConditionsText.text = "";
            }
        }

        // After a surrender the wrap-up is hidden, the player's score field shows the concession
        // text and the condition text is blanked. Otherwise the condition comes from
        // ServerCommunication.
        if (!msg.matchSurrendered)
        {
            victoryConditionsText.text = ServerCommunication.victoryConditions;
        }
    }
    
    // used in multiplayer
    public void DisplayTieGamePanel(TieMessage msg)
    {
        // Both score fields show the one shared tie score.
        endGamePanel.SetActive(true);
        endGameMessageText.text = "Tie Game!";
        myScoreText.text = msg.score.ToString();
        opponentScoreText.text = msg.score.ToString();
    }

    // used in multiplayer
    public void ResyncGame(ResumeGameMessage msg, string warningMessage)
    {
        // clear all the cards in each area
        ClearChildren(playerHand);
        // Rebuilds the whole table from the server snapshot: the four areas are emptied,
        // turn-local flags and counters reset, both hands redealt, scores and the indicator
        // refreshed, and the centre stacks recreated.
        ClearChildren(opponentHand);
        ClearChildren(centre);
        ClearChildren(takeArea);

        // set all the other values equal the values sent with resuming message
        dragDropManagerScript.hasPlayedNumberCard = false;
        playerManagerScript.ResetDiscardedWildCards();
        actionManagerScript.hasAnswerInTakeArea = false;
        actionManagerScript.isTaking = false;
        actionManagerScript.ClearHistoryEntryList();
        // The action count and take values start from zero, so later undos cannot reach actions
        // made before the resync.
        actionManagerScript.numberOfActions = 0;
        actionManagerScript.stackValues.Clear();

        // populate cards in hands
        playerManagerScript.DrawCards(msg.playerCards);
        playerManagerScript.DealCardsToOpponent(msg.opponentCards);
        playerManagerScript.isMyTurn = msg.isMyTurn;

        // update scores
        playerScore.text = msg.playerScore.ToString();
        opponentScore.text = msg.opponentScore.ToString();
        // update turn indicator
        UpdateTurnIndicator(playerManagerScript.isMyTurn);
        opponentNameLabel.text = msg.opponentName;

        // populate stacks int centre area
        foreach(StackState stack in msg.centrePiles)
        {
            CreateStack(stack);
        }

        // The popup offers only the hide button and turns the spinner off, reversing the state
        // shown by PauseGameOnDisconnection.
        popupWarning.SetActive(true);
        popupMessage.text = warningMessage;
        popupWarningHideButton.SetActive(true);
        popupWarningReturnButton.SetActive(false);
        abandonGameButton.SetActive(false);
        spinner.SetActive(false);
        // set disconnection status to false
        ServerCommunication.resumingDisconnection = false;

        // re order the stacks
        StartCoroutine(DelayReorderCentre());
    }

    // used to clear cards in each area
    private void ClearChildren(Transform parent)
    {
        // Walks from the last child to the first, destroying each one.
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// The popup keeps the spinner and the abandon button but no hide or return button, so the game
    /// stays blocked until a resync or a cancel arrives.
    /// </summary>
    public void PauseGameOnDisconnection()
    { 
        // UI
        popupWarning.SetActive(true);
        popupMessage.text = @"Waiting for other player to reconnect...";
        popupWarningHideButton.SetActive(false);
        popupWarningReturnButton.SetActive(false);
        abandonGameButton.SetActive(true);
        spinner.SetActive(true);
    }

    /// <summary>
    /// The hide button is left as it was. Clearing sessionID drops the session the server has
    /// ended.
    /// </summary>
    public void ExistingGameCancelled()
    {
        // UI
        popupWarning.SetActive(true);
        popupMessage.text = @"Other player cancelled the game.";
        popupWarningReturnButton.SetActive(true);
        abandonGameButton.SetActive(false);
        spinner.SetActive(false);
        // clear invalid data
        ServerCommunication.sessionID = "";
    }
    /// <summary>
    /// Uses the reference set by GetServerHandler (or in the inspector) to cancel the game, then
    /// loads the main menu scene.
    /// </summary>
    public void PromptAbandonGameConfirm()
    {
        serverCommunicationScript.CancelExistingGame();
        cameraTransitionManagerScript.LoadScene("MainMenu");
    }
    public void PromptAbandonGameCancel()
    {
        promptAbandonGameConfirmPanel.SetActive(false);
    }
    /// <summary>
    /// Only opens the confirm panel. PromptAbandonGameConfirm and PromptAbandonGameCancel then act
    /// on or close it.
    /// </summary>
    public void AbandonGame()
    {
        promptAbandonGameConfirmPanel.SetActive(true);
    }
    public void HidePopupWarningHelper()
    {
        actionManagerScript.HidePopupWarning();
    }

    /// <summary>
    /// Flipped together with the options menu and set to true by EndSolitareGame.
    /// </summary>
    public bool isPaused;
    [SerializeField]
    private GameObject optionsMenuPanel;
    public void ToggleOptionsMenu()
    {
        // The panel and the flag are each toggled, not set, so they stay in step only if they
        // start in step.
        optionsMenuPanel.SetActive(!optionsMenuPanel.activeInHierarchy);
        isPaused = !isPaused;
    }
    public void AddOpponentHistoryEntry(HistoryEntryMessage msg)
    {
        HistoryManagerScript.AddNewEntry(msg.playerName, msg.actions, msg.details);
    }

    /// <summary>
    /// Builds a text snapshot of card ids. A hand holding 3 and 5, a centre holding a stack [1,2]
    /// and a lone card 9, and an empty take area give "P:(3,5)|C:((1,2),(9))|T:(())".
    /// </summary>
    public string GenerateChecksum()
    {
        string[] areaCards = new string[3];
        areaCards[0] = ChecksumEntry(playerHand);
        areaCards[1] = ChecksumEntry(centre);
        areaCards[2] = ChecksumEntry(takeArea);

        string formattedData = string.Format("P:({0})|C:(({1}))|T:(({2}))", areaCards[0], areaCards[1], areaCards[2]);

        return formattedData;
    }

    private string ChecksumEntry(Transform parent)
    {
        string entry = "";
        
        // A parent whose name contains "Player" is read as a flat list of cards. Any other parent
        // is read as groups, with each child stack's cards joined by commas.
        if (parent.name.Contains("Player"))
        {
            int count = parent.childCount;
            for (int i = 0; i < count; i++)
            {
                CardController cardScript = parent.GetChild(i).GetComponent<CardController>();
                entry += cardScript.card.cardID;
                if (i < count - 1)
                {
                    entry += ",";
                }
            }
        }
        else
        {
            foreach (Transform card in parent)
            {
                if (card.name.Contains("Stack"))
                {
                    for (int i = 0; i < card.childCount; i++)
                    {

                        CardController cardScript = card.GetChild(i).GetComponent<CardController>();
                        entry += cardScript.card.cardID;
                        if (i < card.childCount - 1)
                        {
                            entry += ",";
                        }
                    }
                }
                else
                {
                    CardController cardScript = card.GetComponent<CardController>();
                    entry += cardScript.card.cardID;
                }

                // "),(" separates groups, and it is skipped after the last sibling so the format
                // string's outer brackets close the list.
                if(card.GetSiblingIndex() < parent.childCount - 1)
                {
                    entry += "),(";
                }
            }
        }


        return entry;
    }

    public void EndSolitareGame(bool hasWon = true)
    {
        // Shows the result in the player score area and sets isPaused so input waits for the
        // popup.
        playerScoreArea.SetActive(true);
        string message = "You won";
        greenTick.SetActive(true);
        // stop input actions till the user see the popup
        isPaused = true;
        // On failure the tick becomes a cross and the condition and score texts are hidden, though
        // their text is still filled in below.
        if (!hasWon)
        {
            message = "This is not a valid Take.\r\n\r\nPlease try again";
            greenTick.SetActive(false);
            redCross.SetActive(true);
            victoryConditionsText.gameObject.SetActive(false);
            myScoreText.gameObject.SetActive(false);
        }
        endGameMessageText.text = message;
        // set the correct score condetions and their scores
        victoryConditionsText.text = scoreManagerScript.isForPoints ? "points" : "cards";
        // For example, isForPoints true with totalPoints 12 shows "points" and "12". Otherwise the
        // win pile card count is shown.
        myScoreText.text = (scoreManagerScript.isForPoints ? scoreManagerScript.totalPoints : scoreManagerScript.totalCardsInWinPile).ToString();
    }

    public bool IsPopupOpen()
    {
        // In multiplayer, true while any blocking panel is visible. In every other scene it always
        // returns false.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("Multiplayer"))
        {
            return popupWarning.activeInHierarchy
                || promptAbandonGameConfirmPanel.activeInHierarchy
                || promptAbandonGameConfirmPanel.activeInHierarchy
                || endGamePanel.activeInHierarchy
                || optionsMenuPanel.activeInHierarchy;
        }
        // important to set false by default
        return false;
    }

    public void SaveGameState()
    {
        List<int> handIDs = new List<int>();
        List<int> centreIDs = new List<int>();
        
        // Hand ids are saved in child order.
        foreach (Transform child in playerHand) {
            handIDs.Add(child.GetComponent<CardController>().card.cardID);
        }
        // GetComponentInChildren searches the child itself first, then its descendants, so each
        // centre stack gives one id. For example, hand cards 4 and 8 are stored as "4,8", and an
        // empty area is stored as "".
        foreach (Transform child in centre) {
            centreIDs.Add(child.transform.GetComponentInChildren<CardController>().card.cardID);
        }
        PlayerPrefsHandler.SetStringValue(HAND_IDS_KEY, string.Join(',', handIDs));
        PlayerPrefsHandler.SetStringValue(CENTRE_IDS_KEY, string.Join(',', centreIDs));
    }

    public void ClearStateAndLoadScene(string sceneName) {
        // The saved ids are deleted before the scene change begins.
        ClearState();
        cameraTransitionManagerScript.LoadScene(sceneName);
    }

    public void ClearState() { 
        PlayerPrefsHandler.DeleteKey(HAND_IDS_KEY);
        PlayerPrefsHandler.DeleteKey(CENTRE_IDS_KEY);
    }
}
