using UnityEngine;

// indicates which type of action was performed
public enum ActionType
{
    MOVED_CARD,
    MOVED_STACK
}


/// <summary>
/// Serializable so it can show in the inspector. Only the value fields serialize, so selectedObject
/// and the Transform reference are not kept as data.
/// </summary>
[System.Serializable]
public class UndoAction
{
    // indicates the type of action that was performed
    public ActionType actionType;

    public Transform previousParent;
    // used for ordering inside the stack
    public int previousSiblingIndex;

    // will cast the object 
    public object selectedObject;
    public Vector3 previousPosition;
    public Vector3 newPosition;

    // second parameter used for joins and builds
    public StackState otherObject;
}


public class CardState
{
    public int cardID;
}
