/*
 * Runs a player's turn on the card table. Act turns a drag collision into a take, join or build.
 * DiscardCard opens a new centre stack from a hand card, and AddToTake gathers cards and stacks
 * into the take area, logging each value in stackValues. Steps are saved as Moves through the
 * state manager for undo (take and join only in solitaire) and, in multiplayer, sent to the
 * server. Commit checks the take values and the bluff rule, then EndTurn scores a valid take,
 * resets per-turn state and flushes the history lines queued through PopulateEntry. Popup warnings
 * pause the game by setting Time.timeScale to 0 until HidePopupWarning restores it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


public class ActionManager : MonoBehaviour
{
    [Header("-- Reference to other scripts --")]
    public DragDropManager dragDropScript;
    public DeckManager deckManagerScript;
    public TakeArea takeAreaScript;
    public CentreCards centreCardsScript;
    public WinStack winStackScript;
    public GameManager gameManagerScript;
    public PlayerManager playerManagerScript;
    public CameraTransitionManager cameraTransitionManagerScript;
    public HistoryManager historyManagerScript;
    public ScoreManager scoreManagerScript;
    public StateManager stateManagerScript;

    [Header("-- Cards in action --")]
    public GameObject otherStack;
    public GameObject selectedStack;
    /// <summary>
    /// One value per object added to the take area, in the order added; Commit requires all of them
    /// to match the last one, and SendToWinStack and EndTurn clear it.
    /// </summary>
    public List<float> stackValues = new List<float>();
    /// <summary>
    /// Each entry holds the cardsToExpand of a stack consumed by Join this turn; EndTurn clears the
    /// list.
    /// </summary>
    public List<List<List<int>>> joinedStacksData = new List<List<List<int>>>();

    [Header("-- Reference to in-game objects --")]
    public GameObject centre;
    public GameObject playerHand;
    public GameObject winStack;
    public GameObject takeArea;
    public GameObject stackPrefab;
    public GameObject popupWarning;
    public TMP_Text popupMessage;

    [Header("-- Reference to buttons --")]
    public GameObject undoButton;
    public GameObject submitButton;
    public GameObject returnButton;
    public GameObject popupWarningHideButton;
    public GameObject popupWarningReturnButton;

    //Flags for cards
    [Header("-- Flags for cards --")]
    public bool isColliding;
    public bool isOverTakeStack;
    public bool isOverTable;
    public bool hasAnswerInTakeArea;
    /// <summary>
    /// True when Commit accepted the take area as a take; EndTurn scores only when this, isMatch
    /// and hasValue are all true.
    /// </summary>
    public bool isTaking;
    public bool isGameOver;

    /// <summary>
    /// Counts moves made this turn by Act, AddToTake and DiscardCard; Update hides the undo button
    /// and zeroes the count once it falls to zero or the turn passes.
    /// </summary>
    public int numberOfActions;

    public bool isAnythingAnimating;
    /// <summary>
    /// Set by Commit only when every take value matched; EndTurn needs it true to score.
    /// </summary>
    private bool isMatch;

    //History Entry
    [Header("History Entry")]
    private List<string> actionsList = new List<string>();
    /// <summary>
    /// Parallel to actionsList: index i holds the one or two detail strings of action i.
    /// </summary>
    private List<List<string>> detailsList = new List<List<string>>();

    /// <summary>
    /// Outcome of Commit's bluff check; false makes EndTurn show the bluff popup and return before
    /// resetting the turn.
    /// </summary>
    private bool hasValue = true;

    private void Awake()
    {
        // Time.timeScale is global and survives scene loads, so a scene left while a popup had it
        // at 0 would otherwise start frozen.
        Time.timeScale = 1;
    }

    void Update()
    {
        // Without a live collision the last hovered stack is un-highlighted; the references stay
        // set until the next Colliding call.
        if (!isColliding)
        {
            if (selectedStack != null && otherStack != null)
            {
                foreach (Transform o in otherStack.transform)
                {
                    o.GetComponent<CardController>().HighlightCard(false);
                }
            }
        }
        // Leaving the turn or undoing back to no moves hides undo, and zeroing drops any count
        // carried past the turn.
        if (numberOfActions <= 0 || !playerManagerScript.isMyTurn)
        {
            undoButton.SetActive(false);
            numberOfActions = 0;
        }

        // On the last turn submit stays visible whether or not any move was made.
        if (gameManagerScript.isLastTurn)
        {
            submitButton.SetActive(true);
        }
    }

    /// <summary>
    /// With two or more take values, an answer card from the hand must be in the take area and
    /// every value must match the last within IsEqual's tolerance; a single value is rejected with
    /// a warning, and none means the turn ends without a take.
    /// </summary>
    public void Commit()
    {
        if (stackValues.Count > 1)
        {
            if (!hasAnswerInTakeArea)
            {
                Debug.Log("Invalid TAKE");
                ShowPopupWarning("An answer card is required (number card directly from your hand).");
                return;
            }

            // Example: values [0.5, 0.5, 0.75] fail on the first comparison (0.5 against 0.75), so
            // HandleInvalidTake ends the turn and reports the solitaire game as lost.
            foreach (float stackValue in stackValues)
            {
                if (IsEqual(stackValue, stackValues[stackValues.Count - 1]))
                {
                    isMatch = true;
                }
                else
                {
                    HandleInvalidTake();
                    return;
                }
            }

            isTaking = true;
        }
        else if (stackValues.Count == 1)
        {
            Debug.Log("At least two cards necessary in the take stack");
            ShowPopupWarning("At least two cards necessary in the take stack.");
            isTaking = true;
            return;
        }
        else
        {
            isTaking = false;
        }

        // Reset before the check so a false result left by an earlier bluff cannot carry over.
        hasValue = true;
        // For each stack changed this turn, the hand must hold a plain number card of the same
        // value; otherwise hasValue turns false, stays false for the stacks after it, and EndTurn
        // treats it as a bluff.
        foreach (Transform child in centre.transform)
        {
            Stack cardStack = child.GetComponent<Stack>();
            if (cardStack.hasChangedThisTurn && hasValue)
            {
                foreach (Transform cardInHand in playerHand.transform)
                {
                    CardController cardControllerInHand = cardInHand.GetComponent<CardController>();
                    if (cardControllerInHand.card.operation == "" && IsEqual(cardStack.value, cardControllerInHand.card.value))
                    {
                        hasValue = true;
                        break;
                    }
                    else
                    {
                        hasValue = false;
                    }
                }
            }
        }
        // Per-turn stack flags are reset after the check that reads hasChangedThisTurn, unless it
        // found a bluff: that turn is undone and submitted again.
        if (hasValue)
        {
            foreach (Transform child in centre.transform)
            {
                Stack cardStack = child.GetComponent<Stack>();
                cardStack.newCards.Clear();
                cardStack.hasNewCards = false;
                cardStack.hasChangedThisTurn = false;
                // The current value becomes the stack's baseline for the next turn.
                cardStack.startingValue = cardStack.value;
            }
        }
        // EndTurn reads hasValue, isMatch and isTaking before it resets them.
        EndTurn();

        // A bluff keeps the turn open behind its warning.
        if (hasValue)
        {
            gameManagerScript.EndSolitareGame(true);
        }
    }

    private IEnumerator DelayEndGame() {
        yield return new WaitForSeconds(1.3f);
        gameManagerScript.EndSolitareGame(true);
    }

    /// <summary>
    /// A bluff returns early, leaving the action count, buttons and take flags as they were so the
    /// player can undo.
    /// </summary>
    public void EndTurn()
    {
        if (hasValue && isMatch && isTaking)
        {
            Debug.Log("Valid TAKE");
            scoreManagerScript.CalculateScore();
        }
        else if (!hasValue) 
        {
            HandleBluff();
            return;
        }
        else if (!isTaking)
        {
            Debug.Log("discarded and ended");
        }

        numberOfActions = 0;
        undoButton.SetActive(false);
        submitButton.SetActive(false);

        dragDropScript.hasPlayedNumberCard = false;

        stackValues.Clear();
        // An empty hand after the turn marks the game over.
        if (playerHand.transform.childCount == 0)
        {
            isGameOver = true;
        }
        // The history flush waits 0.6 s, so this turn's buffered lines are still queued when it
        // starts.
        StartCoroutine(AddHistoryEntry(false));
        centreCardsScript.ReorderStacks();
        playerManagerScript.ResetDiscardedWildCards();
        joinedStacksData.Clear();

        hasAnswerInTakeArea = false;
        isTaking = false;
        isMatch = false;
        hasValue = true;
    }

    /// <summary>
    /// Ends the turn first so per-turn state is reset, then reports the solitaire game as lost.
    /// </summary>
    public void HandleInvalidTake() 
    {
        EndTurn();
        gameManagerScript.EndSolitareGame(false);
    }

    public void HandleBluff() 
    {
        Debug.Log("No bluffing...");
        popupWarning.SetActive(true);
        popupMessage.text = "You don't have the answer in your hand! \nPlease undo your actions and try again.";
        // Freezes scaled time, including WaitForSeconds coroutines and MoveAndAnimate, until
        // HidePopupWarning sets it back to 1; unlike ShowPopupWarning it leaves isPaused
        // unchanged.
        Time.timeScale = 0;
    }

    /// <summary>
    /// Stores the pair from a drag collision in whichever order it arrives; Act later swaps them so
    /// selectedStack is the dragged object.
    /// </summary>
    public void Colliding(GameObject card1, GameObject card2)
    {
        isColliding = true;
        selectedStack = card1;
        otherStack = card2;
    }

    /// <summary>
    /// With shouldSendMessage false, a multiplayer add sends no server message but still updates
    /// stackValues and moves the object.
    /// </summary>
    public void AddToTake(GameObject objectToAdd, bool shouldSendMessage)
    {
        AddStackToTakeAreaMessage stackMessageToAdd = new AddStackToTakeAreaMessage();
        AddCardToTakeAreaMessage cardMessageToAdd = new AddCardToTakeAreaMessage();

        Move move = new Move();
        if (gameManagerScript.currentScene == currentScene.SOLITAIRE)
        {
            move.moveType = moveType.TO_TAKE_AREA;
            move.previousIndex = objectToAdd.transform.GetSiblingIndex();
            move.previousParent = objectToAdd.transform.parent.name;
            // The object will become the take area's last child, so its index is the current child
            // count: with two items already there it lands at index 2.
            move.currentIndex = takeArea.transform.childCount;

            stateManagerScript.SaveMove(move);
        }
        else if (shouldSendMessage && objectToAdd.name.Contains("Stack"))
        {
            stackMessageToAdd.stackIndexInCentre = objectToAdd.transform.GetSiblingIndex();
            gameManagerScript.serverCommunicationScript.SendMessageToServer("addStackToTakeArea", stackMessageToAdd);
        }
        else if (shouldSendMessage)
        {
            cardMessageToAdd.cardID = objectToAdd.GetComponent<CardController>().card.cardID;
            cardMessageToAdd.cardPositionInHand = objectToAdd.transform.GetSiblingIndex();
            gameManagerScript.serverCommunicationScript.SendMessageToServer("addCardToTakeArea", cardMessageToAdd);
        }

        // Objects are told apart by name: a name containing "Stack" is handled as a centre stack,
        // anything else as a card.
        if (objectToAdd.name.Contains("Stack"))
        {
            stackValues.Add(objectToAdd.GetComponent<Stack>().value);
            // The Animation sits on child 0 of each card in the stack.
            for (int i = objectToAdd.transform.childCount - 1; i >= 0; i--) {
                objectToAdd.transform.GetChild(i).GetChild(0).GetComponent<Animation>().Play("PlayCard3");
            }
        }
        else
        {
            stackValues.Add(objectToAdd.GetComponent<CardController>().card.value);
            objectToAdd.transform.GetChild(0).GetComponent<Animation>().Play("BendRight");
        }

        // Reparenting happens only after the 0.15 s glide, so for a few frames the object stays
        // under its old parent.
        StartCoroutine(MoveAndAnimate(objectToAdd.transform, takeArea.transform, true));
        // With the collider off and the body kinematic, the moved object takes no further drops or
        // physics.
        objectToAdd.GetComponent<BoxCollider>().enabled = false;

        numberOfActions++;
        undoButton.SetActive(true);
        isOverTakeStack = false;
        objectToAdd.GetComponent<Rigidbody>().isKinematic = true;
    }

    /// <summary>
    /// Returns whether a move was made; false leaves the action count and undo button untouched.
    /// Two stacks join unless both carry an operation; otherwise the dragged object is built onto
    /// the target, subject to the checks below.
    /// </summary>
    public bool Act()
    {
        // Colliding may have stored the pair either way round.
        if (selectedStack != dragDropScript.selectedCard)
        {
            var spare = selectedStack;
            selectedStack = otherStack;
            otherStack = spare;
        }

        if (otherStack.CompareTag("Take Area"))
        {
            // Reparents at once, without AddToTake's glide, value tracking or undo record.
            selectedStack.transform.SetParent(takeArea.transform);
            Debug.Log(selectedStack.name + " to take stack");
            DelaySubmitButton();
        }
        else if (selectedStack.name.Contains("Stack") && otherStack.name.Contains("Stack"))
        {
            // Two stacks may join only if at least one has an empty operation.
            if (selectedStack.GetComponent<Stack>().operation != "" && otherStack.GetComponent<Stack>().operation != "")
            {
                Debug.Log("Invalid JOIN");
                return false;
            }
            else
            {
                Join(selectedStack, otherStack, true);
            }
        }
        else
        {
            if (gameManagerScript.isLastTurn)
            {
                Debug.Log("No builds in the final play...");
                return false;
            }
            else if (selectedStack.name.Contains("Stack") && !otherStack.name.Contains("Stack"))
            {
                // A stack cannot be dropped onto a single card.
                return false;
            }
            else if (selectedStack.GetComponent<CardController>().card.color.Contains("WILD"))
            {
                // A wild card may go only on a stack whose operation is empty.
                if (otherStack.GetComponent<Stack>().operation != "")
                {
                    Debug.Log("Invalid BUILD");
                    return false;
                }
            }
            else
            {
                // A card already on the table may not be moved onto a card that is still unplayed.
                if (selectedStack.GetComponent<CardController>().wasPlayed && !otherStack.GetComponent<CardController>().wasPlayed)
                {
                    Debug.Log("Invalid movement");
                    return false;
                }
                // Among builds, only a non-wild card shows the submit button.
                DelaySubmitButton();
            }
            //Play a card on a stack
            Build(selectedStack, otherStack, true);
        }

        // Reached only after a successful take, join or build.
        numberOfActions++;
        undoButton.SetActive(true);
        // Clearing the flag lets Update un-highlight the target on the next frame.
        isColliding = false;

        return true;
    }

    /// <summary>
    /// Submit appears at once but stays non-interactable for 0.5 s of scaled time, so it cannot be
    /// pressed right after the move.
    /// </summary>
    private void DelaySubmitButton()
    {
        StartCoroutine(DelaySubmitButtonInteractable());
        submitButton.SetActive(true);
    }

    public IEnumerator DelaySubmitButtonInteractable()
    {
        submitButton.GetComponent<Button>().interactable = false;
        yield return new WaitForSeconds(0.5f);
        submitButton.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// Opens a new centre stack from a hand card; finalPosition is used only in the multiplayer
    /// message.
    /// </summary>
    public void DiscardCard(GameObject cardToPlay, Vector3 finalPosition)
    {
        gameManagerScript.isAnythingAnimating = true;
        DiscardMessage discardMessage = new DiscardMessage();
        Move move = new Move();

        if (gameManagerScript.currentScene == currentScene.MULTIPLAYER)
        {
            discardMessage.cardID = cardToPlay.GetComponent<CardController>().card.cardID;
            discardMessage.cardPositionInHand = cardToPlay.transform.GetSiblingIndex();
            discardMessage.targetPosX = finalPosition.x;
            discardMessage.targetPosY = finalPosition.y;
            discardMessage.targetPosZ = finalPosition.z;
            gameManagerScript.serverCommunicationScript.SendMessageToServer("discard", discardMessage);
        }        
        else
        {
            move.moveType = moveType.DISCARD;
            move.cardID = cardToPlay.GetComponent<CardController>().card.cardID;
            move.previousIndex = cardToPlay.transform.GetSiblingIndex();
        }

        GameObject newStack = Instantiate(stackPrefab, centre.transform);
        newStack.transform.position = cardToPlay.transform.position;

        cardToPlay.GetComponent<CardController>().wasPlayed = true;
        cardToPlay.GetComponent<BoxCollider>().enabled = false;
        // The card becomes the new stack's only child at local zero, which is its own old world
        // position because the stack was placed there.
        cardToPlay.transform.SetParent(newStack.transform);
        cardToPlay.transform.localPosition = Vector3.zero;

        // As the stack's only child the card has index 0 here.
        move.currentIndex = cardToPlay.transform.GetSiblingIndex();
        stateManagerScript.SaveMove(move);

        // Submit is offered only when the discarded card has no operation.
        if (cardToPlay.GetComponent<CardController>().card.operation == "")
        {
            DelaySubmitButton();
        }
        numberOfActions++;
        undoButton.SetActive(true);

        Debug.Log("DISCARD");

        string cardName;
        // Names containing "--" are fractions rendered by CreateFractionString; other names drop
        // Unity's "(Clone)" suffix and get a closing colour tag.
        if (cardToPlay.name.Contains("--"))
        {
            cardName = CreateFractionString(cardToPlay.name);
        }
        else
        {
            cardName = cardToPlay.name.Replace("(Clone)", "") + "</color>";
        }
        PopulateEntry("Discard", cardName);
        // The centre is reordered after 1 s.
        StartCoroutine(gameManagerScript.DelayReorderCentre(1f));
    }

    /// <summary>
    /// Saves the target's state and card IDs before and after the card is added, for undo, and
    /// queues a history line of the form "card on X = new value".
    /// </summary>
    public void Build(GameObject cardToPlay, GameObject otherStack, bool shouldSendMessage)
    {
        BuildMessage buildMessage = new BuildMessage();
        Move move = new Move();
        move.moveType = moveType.BUILD;
        move.cardID = cardToPlay.GetComponent<CardController>().card.cardID;
        move.currentIndex = otherStack.transform.GetSiblingIndex();

        move.otherStack = stateManagerScript.CreateStackState(otherStack);
        move.otherStack.prevID = stateManagerScript.GetIDs(otherStack);

        // Only builds with shouldSendMessage set mark the stack as changed for Commit's bluff
        // check; a build without it clears the mark.
        if (shouldSendMessage)
        {
            otherStack.GetComponent<Stack>().hasChangedThisTurn = true;
        }
        else
        {
            otherStack.GetComponent<Stack>().hasChangedThisTurn = false;
        }

        if (shouldSendMessage && gameManagerScript.currentScene == currentScene.MULTIPLAYER)
        {
            buildMessage.cardID = move.cardID;
            buildMessage.cardPositionInHand = cardToPlay.transform.GetSiblingIndex();
            buildMessage.stackIndexInCentre = move.currentIndex;
            gameManagerScript.serverCommunicationScript.SendMessageToServer("build", buildMessage);
        }

        string cardName;
        if (cardToPlay.name.Contains("--"))
        {
            cardName = CreateFractionString(cardToPlay.name) + " on ";
        }
        else
        {
            cardName = cardToPlay.name.Replace("(Clone)", "") + "</color> on ";
        }

        string details;
        // A single-card stack is described by its card, a larger one by its value, read before
        // CalculateStackValue changes it.
        if (otherStack.transform.childCount == 1)
        {
            string card = otherStack.transform.GetChild(0).name;

            if (card.Contains("--"))
            {
                details = CreateFractionString(card);
            }
            else
            {
                details = otherStack.transform.GetChild(0).name.Replace("(Clone)", "") + "</color>";
            }
        }
        else
        {
            details = otherStack.GetComponent<Stack>().value.ToString();
        }

        StartCoroutine(MoveAndAnimate(cardToPlay.transform, otherStack.transform, true));
        cardToPlay.transform.GetChild(0).GetComponent<Animation>().Play("TopFirst");

        // The value is recalculated with the played card before the history text reads it.
        otherStack.GetComponent<Stack>().CalculateStackValue(cardToPlay);

        details += " = " + otherStack.GetComponent<Stack>().value.ToString();

        PopulateEntry("Build", cardName, details);
        cardToPlay.GetComponent<BoxCollider>().enabled = false;
        Debug.Log(otherStack.GetComponent<Stack>().value);
        Debug.Log("BUILD");

        // IDs are captured again after the update, paired with prevID for undo.
        move.otherStack.currentID = stateManagerScript.GetIDs(otherStack);
        stateManagerScript.SaveMove(move);
    }

    /// <summary>
    /// Merges selectedStack into otherStack: the target's value is recalculated, the source's cards
    /// glide over, and DelayDestroyOnJoin later destroys the emptied source and, in solitaire,
    /// saves the move.
    /// </summary>
    public void Join(GameObject selectedStack, GameObject otherStack, bool shouldSendMessage)
    {
        JoinMessage join = new JoinMessage();

        Move move = new Move();
        if (gameManagerScript.currentScene == currentScene.MULTIPLAYER)
        {
            join.selectedStackIndexInCentre = selectedStack.transform.GetSiblingIndex();
            join.otherStackIndexInCentre = otherStack.transform.GetSiblingIndex();
            if (shouldSendMessage)
            {
                gameManagerScript.serverCommunicationScript.SendMessageToServer("join", join);
            }
        }                
        else
        {
            move.moveType = moveType.JOIN;
            move.previousIndex = selectedStack.transform.GetSiblingIndex();
            move.previousIndexOther = otherStack.transform.GetSiblingIndex();

            // Both stacks' states and card IDs are captured before the merge; in multiplayer no
            // Move is filled.
            move.selectedStack = stateManagerScript.CreateStackState(selectedStack);
            move.selectedStack.prevID = stateManagerScript.GetIDs(selectedStack);
            move.otherStack = stateManagerScript.CreateStackState(otherStack);
            move.otherStack.prevID = stateManagerScript.GetIDs(otherStack);
        }

        if (shouldSendMessage)
        {
            otherStack.GetComponent<Stack>().hasChangedThisTurn = true;
        }
        else
        {
            otherStack.GetComponent<Stack>().hasChangedThisTurn = false;
        }

        string fromDetails;
        if (selectedStack.transform.childCount == 1)
        {
            GameObject card = selectedStack.transform.GetChild(0).gameObject;

            if (card.name.Contains("--"))
            {
                fromDetails = CreateFractionString(card.name) + " on ";
            }
            else
            {
                fromDetails = card.name.Replace("(Clone)", "") + "</color> on ";
            }
        }
        else
        {
            fromDetails = selectedStack.GetComponent<Stack>().value.ToString() + " on ";
        }

        string toDetails;
        if (otherStack.transform.childCount == 1)
        {
            string card = otherStack.transform.GetChild(0).name;

            if (card.Contains("--"))
            {
                toDetails = CreateFractionString(card);
            }
            else
            {
                toDetails = card.Replace("(Clone)", "") + "</color>";
            }
        }
        else
        {
            toDetails = otherStack.GetComponent<Stack>().value.ToString();
        }

        otherStack.GetComponent<Stack>().CalculateStackValue(selectedStack);
        Debug.Log(otherStack.GetComponent<Stack>().value);

        // Captured before any card leaves, since the loops below change the child list.
        int childCountFrom = selectedStack.transform.childCount;

        toDetails += " = " + otherStack.GetComponent<Stack>().value.ToString();

        PopulateEntry("Join", fromDetails, toDetails);
        // Only the outer list is copied; its inner lists are shared with the source stack.
        joinedStacksData.Add(new List<List<int>>(selectedStack.GetComponent<Stack>().cardsToExpand));

        // Moving each child to the end, from the last index down, reverses the order: A, B, C
        // becomes C, B, A.
        for (int i = childCountFrom - 1; i >= 0; i--) {
            selectedStack.transform.GetChild(i).SetAsLastSibling();
        }

        for (int i = childCountFrom - 1; i >= 0; i--) {
            // A multi-card stack plays the stack animation on each card, while a lone card bends
            // like a hand card.
            if (childCountFrom > 1) {
                selectedStack.transform.GetChild(i).GetChild(0).GetComponent<Animation>().Play("PlayCard3");
            }
            else {
                selectedStack.transform.GetChild(i).GetChild(0).GetComponent<Animation>().Play("BendRight");
            }
            StartCoroutine(MoveAndAnimate(selectedStack.transform.GetChild(i), otherStack.transform, true));
        }

        // The 0.2 s wait before Destroy is longer than the 0.15 s glide after which MoveAndAnimate
        // reparents the cards.
        StartCoroutine(DelayDestroyOnJoin(selectedStack, move, otherStack.transform));

        Debug.Log("JOIN");
    }

    /// <summary>
    /// Builds rich text from fixed character positions, so the name must be at least five
    /// characters: numerator at index 0, denominator at index 3 plus index 4 unless that is '('.
    /// "3--4(Clone)" gives 3 over 4; "1--12(Clone)" gives 1 over 12.
    /// </summary>
    public string CreateFractionString(string cardName)
    {
        var sub = cardName.ToCharArray();
        return "<sup>" + sub[0] + "</sup>⁄<sub>" + sub[3] + (sub[4] != '(' ? sub[4].ToString() : "") + "</sub>";
    }

    /// <summary>
    /// Saves the join with the other stack's sibling index as it stands after the source is
    /// destroyed, then reorders the centre.
    /// </summary>
    private IEnumerator DelayDestroyOnJoin(GameObject stackToDestroy, Move joinMove, Transform otherStack) {
        yield return new WaitForSeconds(0.2f);
        Destroy(stackToDestroy);
        
        yield return new WaitForSeconds(0.5f);
        if (gameManagerScript.currentScene == currentScene.SOLITAIRE) {
            joinMove.currentIndex = otherStack.transform.GetSiblingIndex();
            stateManagerScript.SaveMove(joinMove);
        }
        centreCardsScript.ReorderStacks();
    }

    /// <summary>
    /// Empties the take area into the win stack: stacks are split into their cards and destroyed,
    /// loose cards move as they are, and WinStack.GetCards is told how many cards arrived.
    /// </summary>
    public void SendToWinStack(Transform fromParent, Transform toParent)
    {
        if (gameManagerScript.currentScene == currentScene.SOLITAIRE)
        {
            scoreManagerScript.CalculateScore();
        }

        // Counts every child but one as a pile; with two stacks of 3 and 2 cards plus one card,
        // this reads "2 pile(s)" and childCountTo ends at 6.
        string firstDetailsPart = (fromParent.childCount - 1).ToString() + "</color> pile(s)";
        string secondDetailsPart = "";

        int childCountFrom = fromParent.childCount - 1;
        int childCountTo = 0;

        // We want to convert all Stacks into individual pile
        for (int i = childCountFrom; i >= 0; i--) {
            GameObject child = fromParent.GetChild(i).gameObject;
            if (child.name.Contains("Stack")) {
                //expand stack
                //move the extended cards & destroy the stack
                for (int j = child.transform.childCount - 1; j >= 0; j--) {
                    child.transform.GetChild(j).gameObject.transform.SetParent(toParent, true);
                    childCountTo++;
                }
                Destroy(child);
            }
            else {
                child.transform.SetParent(toParent, true);
                // Only the loose card at the lowest index ends up named, since the loop runs
                // downward and each one overwrites this.
                secondDetailsPart = " with " + child.name.Replace("(Clone)", "") + "</color>";
                childCountTo++;
            }
        }
        stackValues.Clear();
        takeAreaScript.StopAllCoroutines();
        StartCoroutine(toParent.GetComponent<WinStack>().GetCards(childCountTo));
        PopulateEntry("Take", firstDetailsPart + secondDetailsPart);
    }

    public void RestartGame(string sceneName)
    {
        SceneController.LoadSelectedScene(sceneName);
    }

    /// <summary>
    /// Values within 0.001 count as equal: 0.5 and 0.5008 match, 0.5 and 0.502 do not.
    /// </summary>
    public bool IsEqual(float x, float y, float precision = 0.001f)
    {
        return Mathf.Abs(x - y) <= precision;
    }

    public void HidePopupWarning()
    { 
        popupWarning.SetActive(false);
        gameManagerScript.isPaused = false;
        Time.timeScale = 1;
    }

    /// <summary>
    /// Pauses scaled time behind the message; HidePopupWarning clears isPaused and restores the
    /// time scale.
    /// </summary>
    public void ShowPopupWarning(string message)
    {
        popupWarning.SetActive(true);
        popupWarningHideButton.SetActive(true);
        popupMessage.text = message;
        gameManagerScript.isPaused = true;
        Time.timeScale = 0;
    }

    /// <summary>
    /// Glides movingObject toward targetParent over 0.15 s at table height y = 0.005, then
    /// reparents it, keeping world position and optionally setting siblingIndex, or destroys it; it
    /// is then snapped to the target because the lerp never reaches a factor of 1.
    /// </summary>
    public IEnumerator MoveAndAnimate(Transform movingObject, Transform targetParent, bool shouldParent, string animation = null, int? siblingIndex = null)
    {
        gameManagerScript.isAnythingAnimating = true;

        float elapsedTime = 0;
        float waitTime = 0.15f;
        Vector3 currentPos = movingObject.position;
        Vector3 targetPos = targetParent.position;
        targetPos.y = 0.005f;

        while (elapsedTime < waitTime)
        {
            movingObject.position = Vector3.Lerp(currentPos, targetPos, (elapsedTime / waitTime));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        if (shouldParent)
        {
            movingObject.SetParent(targetParent, true);
            if (siblingIndex.HasValue)
            {
                movingObject.SetSiblingIndex(siblingIndex.Value);
            }
        }
        else
        {
            Destroy(movingObject.gameObject);
        }

        if (animation != null)
        {
            movingObject.GetChild(0).GetComponent<Animation>().Play(animation);
        }

        movingObject.position = targetPos;

        // isAnythingAnimating is cleared 0.5 s after landing, by whichever running coroutine
        // finishes.
        yield return new WaitForSeconds(0.5f);
        gameManagerScript.isAnythingAnimating = false;
    }

    public void EndGame()
    {
        cameraTransitionManagerScript.LoadScene("MainMenu");
    }

    /// <summary>
    /// Buffers one history line; secondPart stays null for one-part entries such as Discard and
    /// Take.
    /// </summary>
    public void PopulateEntry(string action, string firstPart, string secondPart = null)
    {
        List<string> details = new List<string>()
        {
            firstPart, secondPart
        };

        actionsList.Add(action);
        detailsList.Add(details);
    }

    /// <summary>
    /// After 0.6 s, sends all buffered lines as one entry under the player's or opponent's name and
    /// empties both buffers; nothing is sent when none are queued.
    /// </summary>
    public IEnumerator AddHistoryEntry(bool isOpponents)
    {
        yield return new WaitForSeconds(0.6f);
        if (actionsList.Count > 0)
        {
            if (isOpponents)
            {
                historyManagerScript.AddNewEntry(ServerCommunication.opponentName, actionsList, detailsList);
            }            
            else
            {
                historyManagerScript.AddNewEntry(ServerCommunication.playerName, actionsList, detailsList);
            }
            actionsList.Clear();
            detailsList.Clear();
        }
    }

    /// <summary>
    /// Undo is blocked for 1 s after each press. The last move type is read before UndoMove removes
    /// it: take-area moves queue no history line, so undoing one must not drop one.
    /// </summary>
    public void UndoAction()
    {
        undoButton.GetComponent<Button>().interactable = false;
        StartCoroutine(DelayUndoButton());
        bool removeFromHistory = true;
        if (gameManagerScript.currentScene == currentScene.SOLITAIRE)
        {
            if(stateManagerScript.GetLastMoveType() == moveType.TO_TAKE_AREA) {
                removeFromHistory = false;
            }
        }
        stateManagerScript.UndoMove();
        if(removeFromHistory)
            ClearHistoryEntryList();
        
    }

    /// <summary>
    /// Drops the newest buffered line, and does nothing when the buffer is empty.
    /// </summary>
    public void ClearHistoryEntryList()
    {
        if (actionsList.Count > 0)
        {
            actionsList.RemoveAt(actionsList.Count - 1);
            detailsList.RemoveAt(detailsList.Count - 1);
        }
    }

    IEnumerator DelayUndoButton()
    {
        yield return new WaitForSeconds(1f);
        undoButton.GetComponent<Button>().interactable = true;
    }

    void EndSolitaireTurn() {
        playerManagerScript.NewSolitaireTurn();
    }
}
