/*
 * Drives one card object in the scene. Awake finds the game manager and marks the card blank from
 * its name, and Start copies the Card asset's two materials onto the front and back objects. Other
 * code then runs its coroutines to slide it, parents it under a hand, and switches its highlight
 * based on the card that the drag-and-drop manager currently holds.
 */
using UnityEngine;
using System.Collections;

public class CardController : MonoBehaviour
{
    private DragDropManager dragDropManagerScript;
    private GameManager gameManagerScript;

    public Card card;

    public GameObject frontImage;
    public GameObject backImage;
    public GameObject highlightEffect;

    public Animation animationController;

    public bool wasPlayed;
    public bool isInWinStack;

    public bool isAnimating;
    public bool isDragging;
    public bool isHighlihted;

    private bool isBlankCard;

    void Awake()
    {
        // Searches upward from this object, so the Animation component can sit on a parent.
        animationController = GetComponentInParent<Animation>();
        gameManagerScript = GameObject.Find("Game Manager").GetComponent<GameManager>();
        // Blankness comes from the object name containing "Blank", not from the Card asset.
        if (name.Contains("Blank"))
        {
            isBlankCard = true;
        }
    }

    void Start()
    {
        dragDropManagerScript = GameObject.Find("DragDrop Manager").GetComponent<DragDropManager>();
        // Start runs after every Awake, so card must already be assigned by this point.
        frontImage.GetComponent<MeshRenderer>().material = card.frontImage;
        backImage.GetComponent<MeshRenderer>().material = card.backImage;
    }

    /// <summary>
    /// The lerp fraction is elapsed time over waitTime, so 0.25 s into a 0.5 s move puts the card
    /// halfway. The last frame usually stops short, so the card is snapped to targetPos. The
    /// closing 0.5 s wait runs in both branches.
    /// </summary>
    public IEnumerator UpdatePosition(float waitTime, Vector3 currentPos, Vector3 targetPos)
    {

        if (!isAnimating)
        {
            float elapsedTime = 0;
            while (elapsedTime < waitTime)
            {
                transform.position = Vector3.Lerp(currentPos, targetPos, (elapsedTime / waitTime));
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            transform.position = targetPos;
            isAnimating = false;
        }

        yield return new WaitForSeconds(0.5f);
    }

    public void ParentCard()
    {
        // Blank-named cards go under the opponent's hand and all others under the player's hand.
        if (name.Contains("Blank"))
        {
            transform.SetParent(GameObject.Find("Opponent Hand").transform);
        }
        else
        {
            transform.SetParent(GameObject.Find("Player Hand").transform);
        }
        isAnimating = false;
    }

    public void HighlightCard(bool state)
    {
        // Turning the highlight on is filtered by the dragged card; turning it off always hides
        // the effect.
        if (state)
        {
            // Stack cards shouldn't be "highlighted without operation" if dragged card has operation 
            if (dragDropManagerScript.selectedCard.name.Contains("Stack"))
            {
                highlightEffect.SetActive(state);
            }
            // Stack cards shouldn't be highlighted if dragged card is a noperation card
            else if (dragDropManagerScript.selectedCard.GetComponent<CardController>().card.operation != "")
            {
                highlightEffect.SetActive(state);
            }
            // number card shouldn't be highlighted if a number card was already played 
            else if (!dragDropManagerScript.hasPlayedNumberCard)
            {
                highlightEffect.SetActive(state);
            }

        }
        else
        {
            highlightEffect.SetActive(state);
        }
    }

    public IEnumerator MoveToWinStack(Transform winStack)
    {

        float elapsedTime = 0;
        float waitTime = 0.15f;



        Vector3 currentPos = this.transform.localPosition;
        Vector3 targetPos = new Vector3();

        // Only y is set, so the card slides toward its parent's local origin, lifted by 0.03.
        targetPos.y = 0.03f;

        Vector3 currentRot = transform.rotation.eulerAngles;
        Vector3 targetRot = new Vector3(0, 0, 180);

        // Short pause before the 0.15-second slide starts.
        yield return new WaitForSeconds(0.1f);

        while (elapsedTime < waitTime)
        {
            this.transform.localPosition = Vector3.Lerp(currentPos, targetPos, (elapsedTime / waitTime));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

    }
}
