/*
 * Opens a paused overlay that shows each list of card ids as one column, with a plus sign between
 * columns. ShowExpandedStacks sets the drag manager's isExpandingStack flag and sets timeScale to
 * 0, so later calls do nothing. HideStackDetailsPanel restores time, destroys the tagged panels
 * and clears the flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExpandStackController : MonoBehaviour
{
    [SerializeField]
    private GameObject detailsPanelPrefab;
    [SerializeField]
    private GameObject detailsPanel;

    [SerializeField]
    private Transform cardsHolder;
    [SerializeField]
    private Button returnButton;

    [SerializeField]
    private float cardXOffset = 0.55f;
    [SerializeField]
    private float cardZOffset;

    [SerializeField]
    private GameObject plusSignPrefab;

    private DragDropManager dragDropScript;
    private PlayerManager playerManagerScript;

    void Start()
    {
        dragDropScript = GameObject.Find("DragDrop Manager").GetComponent<DragDropManager>();
        playerManagerScript = GameObject.Find("Player Manager").GetComponent<PlayerManager>();
    }

    public void ShowExpandedStacks(List<List<int>> stackToExpand)
    {
        if (!dragDropScript.isExpandingStack)
        {
            dragDropScript.isExpandingStack = true;
            Time.timeScale = 0f;

            detailsPanel = Instantiate(detailsPanelPrefab);
            // Relies on the prefab's child order: child 1 holds the cards and child 2 is the
            // return button.
            cardsHolder = detailsPanel.transform.GetChild(1);
            returnButton = detailsPanel.transform.GetChild(2).GetComponent<Button>();
            returnButton.onClick.AddListener(HideStackDetailsPanel);

            float totalCards = stackToExpand.Count;
            // Centres the columns: with 3 stacks the middle index is 1, so the columns sit at -1,
            // 0 and +1 spacings.
            float columnMiddleIndex = (totalCards - 1) / 2;

            // Iterate through each column 
            for (int columnIndex = 0; columnIndex < totalCards; columnIndex++)
            {
                float columnOffset = (columnIndex - columnMiddleIndex) * CalculateSpacing(totalCards);

                if(columnIndex != 0)
                {
                    // Instantiate division between stacks 
                    float plusXPos = columnOffset - CalculateSpacing(totalCards)/2;
                    Vector3 plusPos = new Vector3(plusXPos, 0, 0.5f);
                    GameObject plusObj = Instantiate(plusSignPrefab, cardsHolder);
                    plusObj.transform.localPosition = plusPos;
                }

                // Calculate card gap depending on how many cards are in the stack 
                float zCardOffset = cardZOffset / Mathf.Max(1,stackToExpand[columnIndex].Count);

                // Iterate through each row 
                for (int rowIndex = 0; rowIndex < stackToExpand[columnIndex].Count; rowIndex++)
                {
                    GameObject canvasCard = Instantiate(playerManagerScript.GetCard(stackToExpand[columnIndex][rowIndex]), cardsHolder);
                    canvasCard.transform.localScale = new Vector3(1, 1, 1);
                    canvasCard.transform.localRotation = Quaternion.Euler(-90, 0, 0);

                    // Each row steps down by the per-card gap; a gap of 0.5 puts row 2 at -1.
                    float posY = -(rowIndex * zCardOffset);
                    // Apply little offset for the card above so that we can read both numbers and operation 
                    float posZ = (this.transform.position.y) - (rowIndex * 0.02f);

                    canvasCard.transform.localPosition = new Vector3(columnOffset, posY, posZ);
                    // With their colliders off, the displayed copies register no physics hits.
                    canvasCard.GetComponent<BoxCollider>().enabled = false;
                }

            }
        }
    }

    private float CalculateSpacing(float numberOfCards)
    {
        // Spacing shrinks as stacks are added but never goes below 1.6: 4 stacks give 2.5, and 8
        // stacks give 1.6 instead of 1.25.
        return Mathf.Max(10 / numberOfCards, 1.6f);
    }

    public void HideStackDetailsPanel()
    {
        Time.timeScale = 1f;

        // Destroys by tag rather than by the stored reference, so every open panel is removed.
        GameObject[] panels = GameObject.FindGameObjectsWithTag("Expanded Stacks Panel");
        foreach (GameObject panel in panels)
        {
            Destroy(panel);
        }
        dragDropScript.isExpandingStack = false;
    }
}
