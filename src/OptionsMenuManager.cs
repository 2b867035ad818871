/*
 * Returns its animator to the first panel whenever the menu is disabled, and on start hides the
 * scoring checklist when the game is scored by card count. SelectPanel only forwards the target
 * panel number to the animator.
 */
using UnityEngine;

public class OptionsMenuManager : MonoBehaviour
{
    [SerializeField] private int currentPanel = 1;
    
    [SerializeField] private Animator animator;
    [SerializeField] private GameObject checklistPanel;
    [SerializeField] private GameObject checklistHeader;
    
    private void OnDisable()
    {
        if (animator != null)
        {
            animator.SetInteger("AnimToPlay", 1);
            animator.SetInteger("BigAnim", -1);
            animator.SetInteger("SideToSide", -1);

            currentPanel = 1;
        }
    }
    
    void Start()
    {
        // disables checklist if cards gamemode
        if (SceneController.GetLoadedScene().Contains("Solitaire"))
        {
            if (!DataHandler.GetData("isForPoints"))
            {
                checklistPanel.SetActive(false);
                checklistHeader.SetActive(false);
            }
        }
        else if (ServerCommunication.victoryConditions.Contains("cards"))
        {
            // Outside solitaire, card-count mode comes from the server's victoryConditions string,
            // not from saved settings.
            checklistPanel.SetActive(false);
            checklistHeader.SetActive(false);
        }
    }

    public void SelectPanel(int targetPanel)
    {
        animator.SetInteger("SelectedPanel", targetPanel);
    }
}
