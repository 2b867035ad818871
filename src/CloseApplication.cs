/*
 * Exit confirmation: one method shows the panel, and the other quits when confirmed or hides the
 * panel again.
 */
using UnityEngine;

public class CloseApplication : MonoBehaviour
{
    [SerializeField]
    private GameObject exitPanel;

    public void PromptCloseApplication()
    {
        exitPanel.SetActive(true);
    }

    public void ConfirmExit(bool isExit)
    {
        if (isExit)
        {
            Application.Quit();
        }
        else
        {
            exitPanel.SetActive(false);
        }
    }
}
