using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The order of these values matters if a move type is ever stored as a number.
/// </summary>
public enum moveType
{
    // move type for very first move, before any saved moves
    FIRST_MOVE,
    // move type for move to return to players hand
    DISCARD,
    // move type for move to return to take area
    TO_TAKE_AREA,
    // move type for move to build on another stack
    BUILD,
    // move type for move to release stack back to centre
    RELEASE,
    // move type for move to join two stacks
    JOIN
}

/// <summary>
/// CreateStackState never fills the id arrays, so they stay null unless the caller sets them from
/// GetIDs.
/// </summary>
[System.Serializable]
public class StackState
{
    // ids will be used to check whether a stack has more cards
    public int[] currentID;
    public int[] prevID;
    public bool hasChangedThisTurn;
    public string operation;
    public string startingOperation;
    public float startingValue;
    public float value;
    public bool hasNewCards;
}


/// <summary>
/// A plain record of one move, holding only the fields its move type needs.
/// </summary>
public class Move
{
    public moveType moveType;
    // cardID to be used for discard and build type actions
    public int cardID;
    public int currentIndex;
    public int previousIndex;
    public int previousIndexOther;  // used for join to recall the other component and bring it to its origin
    public string previousParent; // parent of card before moving to take area
    public StackState selectedStack;  // selectedObject from joins and releases
    public StackState otherStack;  // state of the other object when needed
}


public class StateManager : MonoBehaviour
{
    /// <summary>
    /// Used as a stack: SaveMove appends and UndoMove always takes the last entry.
    /// </summary>
    private List<Move> moves = new List<Move>();
    [SerializeField] private GameManager gameManagerScript;

    // Start is called before the first frame update
    void Start()
    {
        
    }


    // Update is called once per frame
    void Update()
    {
        
    }


    /// <summary>
    /// Requires at least one saved move. Each handled case hands a message to the GameManager first
    /// and only then drops the move, so the move stays recorded if that call throws. Any other move
    /// type only logs and keeps the move in the list.
    /// </summary>
    public void UndoMove()
    {
        int currentIndex = moves.Count - 1;
        switch (moves[currentIndex].moveType)
        {
            case moveType.DISCARD:
                UndoDiscardMessage undoDiscardMessage = new UndoDiscardMessage();
                undoDiscardMessage.cardID = moves[currentIndex].cardID;
                undoDiscardMessage.currentIndex = moves[currentIndex].currentIndex;
                undoDiscardMessage.previousIndex = moves[currentIndex].previousIndex;
                gameManagerScript.UndoDiscard(undoDiscardMessage);
                moves.RemoveAt(currentIndex);
                break;
            case moveType.TO_TAKE_AREA:
                UndoAddToTakeAreaMessage undoAddToTakeAreaMessage = new UndoAddToTakeAreaMessage();
                undoAddToTakeAreaMessage.currentIndex = moves[currentIndex].currentIndex;
                undoAddToTakeAreaMessage.previousIndex = moves[currentIndex].previousIndex;
                undoAddToTakeAreaMessage.previousParent = moves[currentIndex].previousParent;
                gameManagerScript.UndoAddToTakeArea(undoAddToTakeAreaMessage);
                moves.RemoveAt(currentIndex);
                break;
            case moveType.BUILD:
                UndoBuildMessage undoBuildMessage = new UndoBuildMessage();
                undoBuildMessage.cardID = moves[currentIndex].cardID;
                undoBuildMessage.currentIndex = moves[currentIndex].currentIndex;
                undoBuildMessage.previousIndex = moves[currentIndex].previousIndex;
                undoBuildMessage.otherStack = moves[currentIndex].otherStack;
                gameManagerScript.UndoBuild(undoBuildMessage);
                moves.RemoveAt(currentIndex);
                break;
            case moveType.JOIN:
                UndoJoinMessage undoJoinMessage = new UndoJoinMessage();
                undoJoinMessage.currentIndex = moves[currentIndex].currentIndex;
                undoJoinMessage.previousIndex = moves[currentIndex].previousIndex;
                undoJoinMessage.previousIndexOther = moves[currentIndex].previousIndexOther;
                undoJoinMessage.selectedStack = moves[currentIndex].selectedStack;
                undoJoinMessage.otherStack = moves[currentIndex].otherStack;
                gameManagerScript.UndoJoin(undoJoinMessage);
                moves.RemoveAt(currentIndex);
                break;
            default:
                Debug.Log("invalid action");
                break;
        }
    }


    public void SaveMove(Move move)
    {
        moves.Add(move);
    }


    /// <summary>
    /// Copies the stack's scalar fields so a later undo can restore them. Card ids are taken
    /// separately with GetIDs.
    /// </summary>
    public StackState CreateStackState(GameObject stack)
    {
        StackState stackState = new StackState();
        Stack stackScript = stack.GetComponent<Stack>();
        stackState.hasChangedThisTurn = stackScript.hasChangedThisTurn;
        stackState.operation = stackScript.operation;
        stackState.startingOperation = stackScript.startingOperation;
        stackState.startingValue = stackScript.startingValue;
        stackState.value = stackScript.value;
        stackState.hasNewCards = stackScript.hasNewCards;

        return stackState;
    }


    /// <summary>
    /// Every child of the stack must carry a CardController. Ids follow sibling order, and an empty
    /// stack gives an empty array.
    /// </summary>
    public int[] GetIDs(GameObject stack)
    {
        Transform stackTransform = stack.transform;
        int[] currentID = new int[stackTransform.childCount];
        for (int i = 0; i < currentID.Length; i++)
        {
            currentID[i] = stackTransform.GetChild(i).GetComponent<CardController>().card.cardID;
        }

        return currentID;
    }


    /// <summary>
    /// Requires at least one saved move.
    /// </summary>
    public moveType GetLastMoveType()
    {
        return moves[moves.Count - 1].moveType;
    }
}
