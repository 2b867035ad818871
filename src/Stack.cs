/*
 * Keeps a stack of card objects that are children of this transform: the first child is the base
 * card and every later child is fanned out above it. Update notices new children, records them,
 * and schedules a restructure that waits for the centre cards' animation to finish before moving
 * any card. CalculateStackValue folds a merged card or stack into value using a pending operator
 * string, and records each merged group's card IDs in cardsToExpand, which the expand controller
 * later displays. Start looks up scene objects by name, so they must exist under those names.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Stack : MonoBehaviour
{
    /// <summary>
    /// Every child counted so far; Update compares its size with childCount to detect added cards.
    /// </summary>
    public List<GameObject> stackedCards = new List<GameObject>();
    public List<GameObject> newCards = new List<GameObject>();
    private GameObject detailsPanel;
    /// <summary>
    /// One list of card IDs per merged group; Start seeds it with the base card's ID when it is
    /// empty.
    /// </summary>
    public List<List<int>> cardsToExpand = new List<List<int>>();
    [SerializeField] private float lerpDuration = 0.1f;
    /// <summary>
    /// Per-card step in world units: each card sits this much further back in z and 4% of it higher
    /// in y.
    /// </summary>
    public float cardOffset = 35;
    private Vector3 hiddenPosition;
    private Vector3 shownPosition;

    private ExpandStackController expandStackControllerScript;
    private ActionManager actionManagerScript;
    private DragDropManager dragDropScript;
    private PlayerManager playerManagerScript;
    private ParticleSystem contactFX;
    private CentreCards centreCardsScript;

    public bool hasChangedThisTurn;
    /// <summary>
    /// Pending operator for the next merge; an empty string means plain addition, and
    /// CalculateStackValue clears it after each merge.
    /// </summary>
    public string operation;
    public string startingOperation;
    public float startingValue;
    public float value;


    public bool hasNewCards = false;
    public bool isExpanded;

    public GameObject blankCardPrefab;
    public bool isRestructuring = false;

    void Start()
    {
        expandStackControllerScript = GetComponent<ExpandStackController>();
        actionManagerScript = GameObject.Find("Action Manager").GetComponent<ActionManager>();
        dragDropScript = GameObject.Find("DragDrop Manager").GetComponent<DragDropManager>();
        playerManagerScript = GameObject.Find("Player Manager").GetComponent<PlayerManager>();
        contactFX = GameObject.Find("ContactFX").GetComponent<ParticleSystem>();
        centreCardsScript = GameObject.Find("Centre").GetComponent<CentreCards>();

        // With only the base card, the stack's operation and value come straight from that card
        // and are also kept as the starting values.
        if (transform.childCount <= 1)
        {
            operation = transform.GetChild(0).GetComponent<CardController>().card.operation;
            startingOperation = operation;
            value = transform.GetChild(0).GetComponent<CardController>().card.value;
            startingValue = value;
        }

        StartCoroutine(DelayedRestructureStack());

        if (cardsToExpand.Count < 1) 
        {
            List<int> identityCard = new List<int>();
            identityCard.Add(transform.GetChild(0).GetComponent<CardController>().card.cardID);
            cardsToExpand.Add(identityCard);
        }
    }

    
    void Update()
    {
        // A child count above the tracked list's size means cards were added since the last check.
        if(stackedCards.Count < transform.childCount)
        {
            foreach(Transform card in transform){
                if(!stackedCards.Contains(card.gameObject))
                {
                    stackedCards.Add(card.gameObject);
                }

                // The base card at sibling index 0 is never counted as new.
                if(transform.childCount > 1 && !newCards.Contains(card.gameObject) && card.GetSiblingIndex() != 0)
                {
                    newCards.Add(card.gameObject);
                }
            }
            // Each detection starts another delayed restructure, and hasNewCards is left set.
            StartCoroutine(DelayedRestructureStack());
            hasNewCards = true;
        }
    }

    private IEnumerator DelayedRestructureStack()
    {
        // Together with RestructureStack's own wait, cards start moving at least 0.7 s after a
        // change, and only once the centre cards stop animating.
        yield return new WaitForSeconds(0.35f);
        yield return new WaitUntil(() => centreCardsScript.isAnimating == false);
        StartCoroutine(RestructureStack());
    }

    
    public IEnumerator RestructureStack()
    {
        yield return new WaitForSeconds(0.35f);
        yield return new WaitUntil(() => centreCardsScript.isAnimating == false);
        isRestructuring = true;
        Vector3 targetPosition = transform.position;
        // Offsets accumulate. With cardOffset 35, the second card sits at z -35 and y +1.4
        // relative to the stack, and the third at z -70 and y +2.8.
        foreach(Transform card in transform)
        {
            if(card.GetSiblingIndex() != 0)
            {
                targetPosition.z -= cardOffset;
                targetPosition.y += cardOffset * 0.04f;
                // During a drag, cards jump straight into place. Otherwise each card keeps its x
                // and z, starts at the target height and animates to the target over 0.1 s.
                if(dragDropScript.isDragging)
                {
                    card.position = targetPosition;
                }
                else
                {
                    Vector3 initialPos = new Vector3(card.position.x, targetPosition.y, card.position.z);
                    StartCoroutine(card.GetComponent<CardController>().UpdatePosition(0.1f, initialPos, targetPosition));
                }
            }       
        }
        // This is cleared as soon as the animations have been started, not when they end.
        isRestructuring = false;
    }

    /// <summary>
    /// Uses the same layout steps as RestructureStack, but sets only y and does it immediately,
    /// leaving x and z as they are.
    /// </summary>
    void SnapReorder()
    {
        Vector3 targetPosition = transform.position;
        foreach(Transform card in transform)
        {
            if(card.GetSiblingIndex() != 0)
            {
                targetPosition.z -= cardOffset;
                targetPosition.y += cardOffset * 0.04f;
                card.position = new Vector3(card.position.x, targetPosition.y, card.position.z);
            }       
        }
    }
    
    public void CalculateStackValue(GameObject stackToMerge)
    {
        float total = 0;
        float stackToMergeValue;
        
        // The merged object is treated as a stack when its name contains Stack, and as a single
        // card otherwise.
        if(stackToMerge.name.Contains("Stack"))
        {
            Stack stackScript = stackToMerge.GetComponent<Stack>();
            
            stackToMergeValue = stackScript.value;
            // With an empty pending operator, the incoming object's operator is adopted and its
            // value becomes the right operand. Otherwise the operands swap and the incoming
            // operator is ignored: an own value of 2 with a pending ^ and an incoming 3 gives 3 ^
            // 2 = 9.
            if(operation == "")
            {
                operation = stackScript.operation;
            }
            else
            {
                stackToMergeValue = value;
                value = stackScript.value;
            }

            List<int> mergedCardIDs = new List<int>();
            
            // All children of the merged stack form one group in cardsToExpand.
            foreach(Transform card in stackToMerge.transform)
            {
                mergedCardIDs.Add(card.GetComponent<CardController>().card.cardID);
            }
            cardsToExpand.Add(mergedCardIDs);
        }
        // if you add a single card
        else
        {
            CardController cardScript = stackToMerge.GetComponent<CardController>();
            
            stackToMergeValue = cardScript.card.value;
            // The same rule applies as for stacks: an own value of 2 with no pending operator and
            // an incoming card 3 with * gives 2 * 3 = 6.
            if(operation == "")
            {
                operation = cardScript.card.operation;
            }
            else
            {
                stackToMergeValue = value;
                value = cardScript.card.value;
            }

            List<int> mergedCardIDs = new List<int>();
            mergedCardIDs.Add(cardScript.card.cardID);
            Debug.Log("new cards " + mergedCardIDs.Count);
            cardsToExpand.Add(mergedCardIDs);
            Debug.Log("cards to expand " + cardsToExpand.Count);
        }
        
        switch (operation)
        {
                case "^":
                    total = Mathf.Pow(value, stackToMergeValue);
                    break;
                case "root":
                    total = Mathf.Pow(value, 1/stackToMergeValue);
                    break;
                case "*":
                    total = value * stackToMergeValue;
                    break;
                case "frac":
                    // The right operand's first two digits are read as numerator and denominator,
                    // so 34 gives value / 4 * 3.
                    char[] fracChars = stackToMergeValue.ToString().ToCharArray();
                    int firstFracValue = (int) char.GetNumericValue(fracChars[0]);
                    int secondFracValue = (int) char.GetNumericValue(fracChars[1]);
                    total = value / secondFracValue * firstFracValue;
                    break;
                case "/":
                    total = value / stackToMergeValue;
                    break;
                case "-":
                    total = value - stackToMergeValue;
                    break;
                // With no operator the two values are added.
                case "":
                    total = value + stackToMergeValue;
                    break;
                // An unknown operator leaves total at 0, so value becomes 0.
                default:
                    Debug.Log("Wrong operator");
                    break;
        }
        value = total;
        // With the operator cleared, the next merge takes its operator from the incoming object.
        operation = "";
    }

    // RESULT PANEL

    public IEnumerator DelayShowDetailsPanel()
    {
        // A drag in progress leaves isExpanded unchanged. If the flag is false after the 1.5 s
        // wait, nothing is shown.
        if(!dragDropScript.isDragging)
        {
            isExpanded = true;
        }
        yield return new WaitForSeconds(1.5f);
        if(isExpanded)
        {
            expandStackControllerScript.ShowExpandedStacks(cardsToExpand);
        }
    }

    public void ShowExpandedStacksHelper()
    {
        // Stacks under a parent whose name contains Take Stack, and single-card stacks, are not
        // expanded.
        if(!transform.parent.name.Contains("Take Stack") && transform.childCount > 1)
        {
            expandStackControllerScript.ShowExpandedStacks(cardsToExpand);
        }
    }

    private IEnumerator HideDetailsPanel()
    {
        StopCoroutine(DelayShowDetailsPanel());
        Vector3 startingPos = detailsPanel.transform.position;
        Vector3 endingPos = hiddenPosition;
        float timeElapsed = 0;
        // Moves the panel toward hiddenPosition over lerpDuration seconds. The end position is
        // then set exactly, because the last fraction stays below 1.
        while(timeElapsed < lerpDuration)
        {
            detailsPanel.transform.position = Vector3.Lerp(startingPos, endingPos, timeElapsed/lerpDuration);
            timeElapsed += Time.deltaTime;
            yield return null;
        }
        detailsPanel.transform.position = endingPos;
    }

    public void PlayContactFX()
    {
        // The single shared particle system is moved to this stack before it plays.
        contactFX.transform.position = transform.position;
        contactFX.Play();
    }

}
