/*
 * Turns mouse input into dragging of hand cards and centre stacks, one frame at a time. A press
 * casts a ray from the camera to pick an object. While the button is held, the object follows the
 * mouse and a ray cast straight down finds what lies beneath it. That sets ActionManager's
 * isOverTakeStack, isOverTable and isColliding flags and can swap the card's place in the hand. On
 * release those flags, the game mode and the turn decide whether the card is built, taken,
 * discarded or sent back to startPosition. All input waits until GetPlayerInfo has found the
 * PlayerManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragDropManager : MonoBehaviour
{

    /// <summary>
    /// Its isOverTakeStack, isOverTable and isColliding flags are written while dragging, read on
    /// release and then cleared.
    /// </summary>
    [SerializeField]
    private ActionManager actionManagerScript;
    [SerializeField]
    private GameManager gameManagerScript;
    [SerializeField]
    private CentreCards centreCardsScript;
    [SerializeField]
    private TakeArea takeAreaScript;
    /// <summary>
    /// Not serialized; it stays null until GetPlayerInfo runs, and Update ignores all input until
    /// then.
    /// </summary>
    private PlayerManager playerManagerScript;

    [SerializeField]
    private Transform playerHand;
    private int numCardsInHand;
    [SerializeField]
    private LayerMask ignoredLayer;
    [SerializeField]
    private Canvas mainCanvas;

    /// <summary>
    /// Null when nothing is held. It can be a hand card or a stack, and the code tells them apart
    /// only by whether the name contains "Stack".
    /// </summary>
    public GameObject selectedCard;
    private GameObject targetParent;
    /// <summary>
    /// World position that a rejected card is sent back to. Hand reordering moves it to the slot
    /// the card has taken over.
    /// </summary>
    private Vector3 startPosition;
    private Vector3 targetPosition;
    private Vector3 otherTransformOldPosition;
    private Camera mainCamera;
    public bool isDragging;

    public bool isHoveringStack;
    public bool isExpandingStack;

    [SerializeField]
    private float smooth = 5.0f;
    [SerializeField]
    private float tiltAngle = 60.0f;

    /// <summary>
    /// Set when a number card, one with an empty operation, is built, put in the take area or
    /// discarded. It stops a second number card from being played.
    /// </summary>
    public bool hasPlayedNumberCard;
    public int playedCardID;

    /// <summary>
    /// Counts how long a stack has been held nearly still. It is reset when the stack moves and on
    /// every release.
    /// </summary>
    public float secondsHeld;

    // Start is called before the first frame update
    void Start()
    {
        // The Player Manager object is looked up after one second, so it may not exist at Start.
        // Input waits until then.
        Invoke("GetPlayerInfo",1f);

        mainCamera = Camera.main;
    }
    void GetPlayerInfo()
    {
        playerManagerScript = GameObject.Find("Player Manager").GetComponent<PlayerManager>();

    }
    // Update is called once per frame
    void Update()
    {
        // The canvas switches to camera space only while a stack is expanded, and this is
        // re-applied every frame.
        if (isExpandingStack)
        {
            mainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        }
        else
        {
            mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;

        }
        // Blocks picking, dragging and dropping while paused, while anything is animating, while a
        // popup is open, or before the PlayerManager has been found.
        if (!gameManagerScript.isPaused && !gameManagerScript.isAnythingAnimating && !gameManagerScript.IsPopupOpen() && playerManagerScript != null)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // A new pick is only made when nothing is held and no stack is expanded.
                if (selectedCard == null && !isExpandingStack && !gameManagerScript.isPaused)
                {
                    RaycastHit hitInfo = CastRay();

                    if (hitInfo.collider != null)
                        Debug.Log(hitInfo.collider.name);

                    // Hits on the Environment layer are not picked. A name containing "Blank"
                    // returns from Update at once, which skips the hold and release handling for
                    // that frame as well.
                    if (hitInfo.collider != null && hitInfo.collider.gameObject.layer != LayerMask.NameToLayer("Environment"))
                    {
                        if (hitInfo.collider.name.Contains("Blank"))
                        {
                            return;
                        }

                        selectedCard = hitInfo.collider.gameObject;
                        // Recorded here so a rejected drop can send the card back.
                        startPosition = selectedCard.transform.position;

                        numCardsInHand = playerHand.childCount;
                    }
                }
            }

            // GetMouseButton is also true on the frame of the press, so a card picked above starts
            // moving in that same frame.
            if (Input.GetMouseButton(0))
            {
                if (selectedCard != null)
                {
                    // Casts straight down from the dragged object and uses only the last hit in
                    // the returned array. RaycastAll does not sort its hits, so they are sorted
                    // farthest first, and the last is what lies right under the card.
                    RaycastHit[] allHits = Physics.RaycastAll(new Ray(selectedCard.transform.position, Vector3.down));
                    System.Array.Sort(allHits, (a, b) => b.distance.CompareTo(a.distance));

                    if (allHits.Length != 0 && playerManagerScript.isMyTurn)
                    {
                        // After the farthest-first sort, the last entry is the nearest hit. If
                        // that hit is the held object itself, nothing below changes and the flags
                        // keep their values from the last frame.
                        int index = allHits.Length - 1;
                        if (allHits[index].collider.gameObject != selectedCard)
                        {
                            // Only a number card, or a stack with an empty operation, marks the
                            // take area as the target. Any other card leaves the flags as they
                            // were.
                            if (allHits[index].collider.CompareTag("Take Area"))
                            {
                                if (!selectedCard.name.Contains("Stack"))
                                {
                                    if (selectedCard.GetComponent<CardController>().card.operation == "")
                                    {
                                        actionManagerScript.isOverTakeStack = true;
                                        actionManagerScript.isColliding = false;
                                        actionManagerScript.isOverTable = false;
                                    }
                                }
                                else
                                {
                                    if (selectedCard.GetComponent<Stack>().operation == "")
                                    {
                                        actionManagerScript.isOverTakeStack = true;
                                        actionManagerScript.isColliding = false;
                                        actionManagerScript.isOverTable = false;
                                    }
                                }


                            }
                            else if (allHits[index].collider.CompareTag("Stack"))
                            {

                                // The card and the stack under it go to Colliding before the
                                // highlight rules run, so highlighting never affects the drop.
                                actionManagerScript.Colliding(selectedCard, allHits[index].collider.gameObject);

                                actionManagerScript.isOverTakeStack = false;
                                actionManagerScript.isOverTable = false;

                                // Highlighting is refused in four cases: an operation card over a
                                // stack that already has an operation, any hand card on the last
                                // turn, a stack with an operation over another stack with an
                                // operation, and a number card in SOLITAIRE.
                                bool canHighlight = true;

                                if (!selectedCard.name.Contains("Stack") && selectedCard.GetComponent<CardController>().card.operation != ""
                                   && allHits[index].collider.GetComponent<Stack>().operation != "")
                                {
                                    canHighlight = false;
                                }
                                else if (selectedCard.name.Contains("Stack") == false && gameManagerScript.isLastTurn)
                                {
                                    canHighlight = false;
                                }
                                else if (selectedCard.name.Contains("Stack") && selectedCard.GetComponent<Stack>().operation != "" &&
                                        allHits[index].collider.GetComponent<Stack>().operation != "")
                                {
                                    canHighlight = false;
                                }
                                else if (selectedCard.name.Contains("Stack") == false && selectedCard.GetComponent<CardController>().card.operation == "" && gameManagerScript.currentScene == currentScene.SOLITAIRE)
                                {
                                    canHighlight = false;
                                }

                                if (canHighlight)
                                {
                                    // Highlights every child of the stack under the card, so each
                                    // child needs a CardController.
                                    foreach (Transform cardTransform in allHits[index].transform)
                                    {
                                        cardTransform.GetComponent<CardController>().HighlightCard(true);
                                    }
                                }

                            }
                            else if (allHits[index].collider.CompareTag("Centre"))
                            {
                                actionManagerScript.isOverTable = true;
                                actionManagerScript.isOverTakeStack = false;
                                actionManagerScript.isColliding = false;
                            }

                        }
                    }
                    else
                    {
                        // Runs when nothing is beneath the card or it is not the player's turn.
                        // Clearing every flag and highlight means a drop here falls through to the
                        // final else branch.
                        centreCardsScript.CancelAllHighlights();
                        actionManagerScript.isOverTakeStack = false;
                        actionManagerScript.isOverTable = false;
                        actionManagerScript.isColliding = false;

                    }

                    // A stack held within 1 unit of where it was picked up builds up secondsHeld.
                    // From 0.5 seconds on, the expanded view helper is called on every frame it
                    // stays held, and any larger move restarts the count.
                    if (selectedCard.name.Contains("Stack"))
                    {
                        if (Vector3.Distance(selectedCard.transform.position, startPosition) < 1f)
                        {
                            secondsHeld += Time.deltaTime;
                            if (secondsHeld >= 0.5f)
                            {
                                selectedCard.GetComponent<Stack>().ShowExpandedStacksHelper();

                            }
                        }
                        else
                        {
                            secondsHeld = 0;
                        }

                    }

                    // When it is not the player's turn a stack stays where it is, but hand cards
                    // can still be dragged and reordered below.
                    if (selectedCard.name.Contains("Stack") && !playerManagerScript.isMyTurn)
                    {
                        return;
                    }

                    isDragging = true;

                    // Store the z position of the object we are dragging so we can maintain it at this position.
                    Vector3 cameraSpacePosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Camera.main.WorldToScreenPoint(selectedCard.transform.position).z);

                    // Convert the cameraSpacePosition to world position and make our dragged object instantly move there. 
                    Vector3 newPosition = Camera.main.ScreenToWorldPoint(cameraSpacePosition);

                    Vector3 moveToVelocity = Vector3.zero;

                    // Stacks always hover at height 0.5. A hand card with local z above 1.2 uses
                    // 0.5 and any other uses 1.5, so local z 2.0 gives 0.5 and local z 0.3 gives
                    // 1.5.
                    float yPosition = 0.5f;

                    if (selectedCard.name.Contains("Stack") == false)
                    {
                        yPosition = selectedCard.transform.localPosition.z > 1.20f ? 0.5f : 1.5f; // lift the card if its in the centre
                    }

                    // The velocity starts at zero each frame and the smooth time is only 0.02, so
                    // no motion carries over and the card closes nearly all of the gap in one
                    // step.
                    selectedCard.transform.position = Vector3.SmoothDamp(selectedCard.transform.position, new Vector3(newPosition.x, yPosition, newPosition.z), ref moveToVelocity, 0.02f);

                    // Horizontal mouse movement is negated before scaling. With tiltAngle 60, an
                    // axis value of 0.5 gives −30° and a value of 2 gives −120°, which is clamped
                    // to −60°.
                    float movementX = Mathf.Clamp(-Input.GetAxis("Mouse X") * tiltAngle, -tiltAngle, tiltAngle);
                    float movementY = Mathf.Clamp(Input.GetAxis("Mouse Y") * tiltAngle, -tiltAngle, tiltAngle);

                    // Vertical mouse movement tilts the card around x and horizontal movement
                    // tilts it around z, with no turn around y.
                    Quaternion target = Quaternion.Euler(movementY, 0, movementX);

                    // Dampen towards the target rotation
                    selectedCard.transform.rotation = Quaternion.Slerp(selectedCard.transform.rotation, target, Time.deltaTime * smooth);

                    if (!selectedCard.name.Contains("Stack"))
                    {
                        // Reorders the hand while dragging. A card that has not been played and
                        // comes within 0.5 units of another hand card, measured flat with height
                        // ignored, trades places with it. This only happens while neither card is
                        // animating and the held card is over no target.
                        for (int i = 0; i < playerHand.childCount; i++)
                        {
                            if (!selectedCard.GetComponent<CardController>().wasPlayed && i != selectedCard.transform.GetSiblingIndex())
                            {
                                Transform otherTransform = playerHand.GetChild(i);

                                // Uses the other card's own height, so only the horizontal gap
                                // counts.
                                Vector3 selectedCardPos = new Vector3(selectedCard.transform.position.x, otherTransform.position.y, selectedCard.transform.position.z);

                                float distanceBetween = Vector3.Distance(selectedCardPos, otherTransform.position);

                                // Saved before UpdateCardPosition moves the other card, because
                                // the held card's return spot becomes this old position.
                                otherTransformOldPosition = otherTransform.position;

                                if (distanceBetween <= 0.5f)
                                {

                                    if (otherTransform.GetComponent<CardController>().isAnimating == false && !actionManagerScript.isOverTable && !actionManagerScript.isOverTakeStack && !actionManagerScript.isColliding)
                                    {

                                        // The other card moves to the held card's starting x,
                                        // keeps its height and takes the hand's z. Sibling indices
                                        // are then swapped to match.
                                        playerHand.GetComponent<PlayerHand>().UpdateCardPosition(otherTransform, new Vector3(startPosition.x, otherTransform.position.y, playerHand.position.z));

                                        int oldSiblingIndex = selectedCard.transform.GetSiblingIndex();
                                        selectedCard.transform.SetSiblingIndex(otherTransform.GetSiblingIndex());
                                        otherTransform.SetSiblingIndex(oldSiblingIndex);
                                        startPosition = otherTransformOldPosition;

                                    }
                                }

                            }
                        }
                    }


                    // Keeps physics from pulling the object while it is being moved by hand.
                    selectedCard.GetComponent<Rigidbody>().isKinematic = true;

                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                if (selectedCard != null)
                {
                    // Clears the drag tilt before any placement code runs.
                    selectedCard.transform.rotation = Quaternion.identity;

                    if (playerManagerScript.isMyTurn)
                    {
                        
                        // Dropped on a stack. A number card needs hasPlayedNumberCard to be false,
                        // is refused outright in SOLITAIRE and otherwise goes to Act. Its ID is
                        // recorded only when Act succeeds. An operation card goes to Act whatever
                        // has been played, and a failed Act sends it back to startPosition.
                        if (actionManagerScript.isColliding)
                        {
                            if (selectedCard.name.Contains("Stack") == false)
                            {
                                if (selectedCard.GetComponent<CardController>().card.operation == "" && hasPlayedNumberCard == false)
                                {
                                    if (gameManagerScript.currentScene == currentScene.SOLITAIRE)
                                    {
                                        Debug.Log("No BUILDs allowed on Solitaire mode.");
                                        playerHand.GetComponent<PlayerHand>().UpdateCardPosition(selectedCard.transform, startPosition);

                                    }
                                    else if (actionManagerScript.Act() == false)
                                    {
                                        playerHand.GetComponent<PlayerHand>().UpdateCardPosition(selectedCard.transform, startPosition);
                                    }
                                    else
                                    {
                                        hasPlayedNumberCard = true;
                                        playedCardID = selectedCard.GetComponent<CardController>().card.cardID;
                                    }
                                }
                                else if (selectedCard.GetComponent<CardController>().card.operation != "")
                                {
                                    if (actionManagerScript.Act() == false)
                                    {
                                        playerHand.GetComponent<PlayerHand>().UpdateCardPosition(selectedCard.transform, startPosition);
                                    }
                                }
                            }
                            else
                            {
                                // A dragged stack that cannot combine is not moved back by hand;
                                // the centre layout is rebuilt instead.
                                if (actionManagerScript.Act() == false)
                                {
                                    centreCardsScript.ReorderStacks();
                                    
                                }


                            }

                        }
                        else if (actionManagerScript.isOverTakeStack)
                        {
                            // The first number card dropped here becomes the answer: it is marked
                            // as played, goes into the take area and shows the submit button.
                            // Stacks are always added. A second number card goes back to the hand.
                            if (selectedCard.name.Contains("Stack") == false && hasPlayedNumberCard == false)
                            {
                                hasPlayedNumberCard = true;
                                playedCardID = selectedCard.GetComponent<CardController>().card.cardID;
                                actionManagerScript.hasAnswerInTakeArea = true;
                                actionManagerScript.AddToTake(selectedCard, true);
                                actionManagerScript.submitButton.SetActive(true);
                            }
                            else if (selectedCard.name.Contains("Stack"))
                            {
                                actionManagerScript.AddToTake(selectedCard, true);
                            }
                            else
                            {
                                playerHand.GetComponent<PlayerHand>().UpdateCardPosition(selectedCard.transform, startPosition);
                            }

                        }
                        else if (actionManagerScript.isOverTable)
                        {
                            // Discards are only allowed in SPEEDMATHS, never on the last turn, and
                            // only while parentedStacks is below 12. A number card can be
                            // discarded only if none has been played yet. An operation card can be
                            // discarded any number of times and also calls DiscardWildCard.
                            if (selectedCard.name.Contains("Stack") == false)
                            {
                                if (gameManagerScript.currentScene == currentScene.SPEEDMATHS)
                                {
                                    if (gameManagerScript.isLastTurn)
                                    {
                                        playerHand.GetComponent<PlayerHand>().UpdateCardPosition(selectedCard.transform, startPosition);
                                        Debug.Log("No discards in the final play...");
                                    }
                                    else
                                    {
                                        if (selectedCard.GetComponent<CardController>().card.operation == "")
                                        {
                                            //You can only play one number card
                                            if (hasPlayedNumberCard)
                                            {
                                                playerHand.GetComponent<PlayerHand>().UpdateCardPosition(selectedCard.transform, startPosition);
                                            }
                                            else if (centreCardsScript.parentedStacks < 12)
                                            {

                                                hasPlayedNumberCard = true;
                                                playedCardID = selectedCard.GetComponent<CardController>().card.cardID;
                                                // Starts the card's "BottomFirst" animation on its
                                                // first child before handing the card to
                                                // DiscardCard.
                                                selectedCard.transform.GetChild(0).GetComponent<Animation>().Play("BottomFirst");
                                                actionManagerScript.DiscardCard(selectedCard, selectedCard.transform.position);


                                            }
                                            else
                                            {
                                                actionManagerScript.ShowPopupWarning("No more discards allowed");
                                            }

                                        }
                                        else if (centreCardsScript.parentedStacks < 12)
                                        {
                                            selectedCard.transform.GetChild(0).GetComponent<Animation>().Play("BottomFirst");
                                            actionManagerScript.DiscardCard(selectedCard, selectedCard.transform.position);
                                            playerManagerScript.DiscardWildCard();
                                        }
                                        else
                                        {
                                            actionManagerScript.ShowPopupWarning("No more discards allowed");
                                        }

                                    }
                                }
                                else
                                {
                                    selectedCard.GetComponent<Rigidbody>().isKinematic = true;
                                    //Not dealer, both other scenes dont have this as an option and dealer has operations on BUILD cards
                                    playerHand.GetComponent<PlayerHand>().UpdateCardPosition(selectedCard.transform, startPosition);
                                }


                            }
                            else
                            {
                                // A stack dropped on the table gets physics back and the centre
                                // layout is rebuilt.
                                selectedCard.GetComponent<Rigidbody>().isKinematic = false;
                                centreCardsScript.ReorderStacks();
                            }
                        }
                        else
                        {
                            // Dropped over nothing. No card is moved back here, so a hand card is
                            // left for the ReorderCards call scheduled below.
                            if (gameManagerScript.currentScene == currentScene.SOLITAIRE)
                            {
                                Debug.Log("No discards allowed on solitaire mode");
                            }
                            else{
                                centreCardsScript.ReorderStacks();
                            }
                        }


                        // Started after every drop made on the player's own turn, whatever the
                        // outcome.
                        StartCoroutine(actionManagerScript.DelaySubmitButtonInteractable());

                    }
                    else if(!selectedCard.name.Contains("Stack"))
                    {
                        selectedCard.GetComponent<Rigidbody>().isKinematic = true;
                        playerHand.GetComponent<PlayerHand>().UpdateCardPosition(selectedCard.transform, startPosition);
                    }
                    else
                    {
                        selectedCard.GetComponent<Rigidbody>().isKinematic = false;
                    }


                    // Clearing the selection and all three flags here keeps state from one drag
                    // out of the next.
                    isDragging = false;
                    selectedCard = null;
                    targetParent = null;

                    actionManagerScript.isOverTable = false;
                    actionManagerScript.isOverTakeStack = false;
                    actionManagerScript.isColliding = false;

                    // Calls PlayerHand.ReorderCards by name half a second after the drop.
                    playerHand.GetComponent<PlayerHand>().Invoke("ReorderCards", 0.5f);

                }
                // Runs on every release, even when nothing was held.
                secondsHeld = 0;
                // Any exception from the take area is swallowed, so the centre highlights on the
                // next line are still cleared.
                try {
                    takeAreaScript.CancelAllHighlights();
                }
                catch { }
                centreCardsScript.CancelAllHighlights();
            }


        }
    }
    /// <summary>
    /// Casts from the mouse point on the near clip plane towards the same point on the far clip
    /// plane, but no further than 20 units, and skips the ignoredLayer layers. On a miss the
    /// returned hit has a null collider, which is what the caller checks.
    /// </summary>
    RaycastHit CastRay()
    {

        Vector3 screenMousePosFar = new Vector3(
            Input.mousePosition.x,
            Input.mousePosition.y,
            Camera.main.farClipPlane);

        Vector3 screenMousePosNear = new Vector3(
            Input.mousePosition.x,
            Input.mousePosition.y,
            Camera.main.nearClipPlane);

        Vector3 worldMousePosFar = Camera.main.ScreenToWorldPoint(
            screenMousePosFar);

        Vector3 worldMousePosNear = Camera.main.ScreenToWorldPoint(
            screenMousePosNear);

        RaycastHit hit;
        Physics.Raycast(
            worldMousePosNear,
            worldMousePosFar - worldMousePosNear,
            out hit, 20.0f, ~ignoredLayer);

        // Debug.DrawLine draws only while running in the editor and has no effect in a build.
        Debug.DrawLine(
            worldMousePosNear,
            worldMousePosNear + (worldMousePosFar * 100),
            Color.red);

        return hit;
    }
}
