/*
 * Runs the main menu's solitaire setup panel. Five operation toggles and two scoring toggles are
 * restored from DataHandler storage, edited by the player, and written back under fixed keys when
 * solitaire is started. Start restores the toggles and then attaches listeners that keep the
 * ticked operations a contiguous run from index 0 upward. LoadLastSavedLevel writes a
 * server-supplied level into the same keys that DisplaySavedLevel later shows, and a hamburger
 * menu is opened and closed through animator parameters.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MainMenuManager : MonoBehaviour
{
    /// <summary>
    /// Index order matches the storage keys: 0 subtraction, 1 multiplicationAndDivision, 2
    /// simpleFraction, 3 complexFraction, 4 indices. Start, SaveConfig, PlaySolitaire and
    /// DisplaySavedLevel all rely on this order and on there being five entries.
    /// </summary>
    [SerializeField] private Toggle[] wildcardsToggles = new Toggle[5];
    [SerializeField] private Toggle[] scoringToggles = new Toggle[2];
    [SerializeField] private Toggle additionToggle;
    [SerializeField] private ToggleGroup victoryConditionsToggleGroup;
    
    /// <summary>
    /// ChangeCheckboxImages reads indices 0 to 5: entry 0 goes to additionToggle and entries 1 to 5
    /// to wildcardsToggles 0 to 4. wildcardCheckboxTextures uses the same layout.
    /// </summary>
    [SerializeField] private Texture[] levelCheckboxTextures;
    [SerializeField] private Texture[] wildcardCheckboxTextures;

    [Header("Hamburger Panel")] [SerializeField]
    private GameObject hamburgerMenuPanel;
    [SerializeField] private TextMeshProUGUI userDisplayName;

    [Header("Wild Card Selection Panel")] [SerializeField]
    private GameObject wildCardSelectionPanel;
    [SerializeField] private GameObject wildCardSelectionBackButton;
    [SerializeField] private GameObject playSolitaireButton;
    [SerializeField] private TextMeshProUGUI headerMessage;
    [SerializeField] private TextMeshProUGUI cardsToIncludeHeader;

    [SerializeField] private CameraTransitionManager cameraTransitionManagerScript;

    private void Start()
    {
        // Only "subtraction" is tested; the other six keys are read without their own check,
        // matching SaveConfig, which writes all seven together.
        if (PlayerPrefs.HasKey("subtraction"))
        {
            wildcardsToggles[0].isOn = DataHandler.GetData("subtraction");
            wildcardsToggles[1].isOn = DataHandler.GetData("multiplicationAndDivision");
            wildcardsToggles[2].isOn = DataHandler.GetData("simpleFraction");
            wildcardsToggles[3].isOn = DataHandler.GetData("complexFraction");
            wildcardsToggles[4].isOn = DataHandler.GetData("indices");
            
            scoringToggles[0].isOn = DataHandler.GetData("mostCards");
            scoringToggles[1].isOn = DataHandler.GetData("points");
       }
       
        // Listeners are attached only after the restore above, so restored values are applied as
        // saved without passing through the cascade in OnWildcardToggleValueChanged.
        for (int i = 0; i < wildcardsToggles.Length; i++)
        {
            // Copying i into a per-iteration local gives each lambda its own index. Capturing i
            // directly would leave every listener with the loop's final value, 5, which is past
            // the end of the array.
            int toggleIndex = i;
            wildcardsToggles[i].onValueChanged.AddListener((bool isSelected) => OnWildcardToggleValueChanged(toggleIndex, isSelected));
        }
    }

    public void ShowSolitairePanel()
    {
        // Runs before DisplaySavedLevel, so the defaults from ResetToggles (nothing ticked,
        // most-cards scoring) are then overwritten by the saved values, which do go through the
        // now-live cascade.
        ResetWildCardSelectionPanel();
        wildCardSelectionPanel.SetActive(true);
        playSolitaireButton.SetActive(true);
        DisplaySavedLevel();
    }

    public void HidePopupPanels()
    {
        wildCardSelectionPanel.SetActive(false);
    }

    public void SaveConfig()
    {
        DataHandler.SaveData("subtraction", wildcardsToggles[0].isOn);
        DataHandler.SaveData("multiplicationAndDivision", wildcardsToggles[1].isOn);
        DataHandler.SaveData("simpleFraction", wildcardsToggles[2].isOn);
        DataHandler.SaveData("complexFraction", wildcardsToggles[3].isOn);
        DataHandler.SaveData("indices", wildcardsToggles[4].isOn);
        DataHandler.SaveData("mostCards", scoringToggles[0].isOn);
        DataHandler.SaveData("points", scoringToggles[1].isOn);
    }

    private void ResetWildCardSelectionPanel()
    {
        ResetToggles();
        wildCardSelectionBackButton.SetActive(true);
        SetWildCardSelectionToggles(true);
    }

    private void SetWildCardSelectionToggles(bool areTogglesActive)
    {
        foreach (Toggle toggle in wildcardsToggles)
        {
            toggle.interactable = areTogglesActive;
        }
        foreach (Toggle toggle in scoringToggles)
        {
            toggle.interactable = areTogglesActive;
        }
    }

    public void PlaySolitaire()
    {
        cameraTransitionManagerScript.LoadScene("Solitaire");
        DataHandler.SaveData("subtraction", wildcardsToggles[0].isOn);
        DataHandler.SaveData("multiplicationAndDivision", wildcardsToggles[1].isOn);
        DataHandler.SaveData("simpleFraction", wildcardsToggles[2].isOn);
        DataHandler.SaveData("complexFraction", wildcardsToggles[3].isOn);
        DataHandler.SaveData("indices", wildcardsToggles[4].isOn);
        // Only the points toggle is stored; when it is off, "isForPoints" is false, which
        // ScoreManager and OptionsMenuManager treat as card-count scoring.
        DataHandler.SaveData("isForPoints", scoringToggles[1].isOn);
    }

    void ResetToggles()
    {
        foreach (Toggle toggle in wildcardsToggles)
        {
            toggle.isOn = false;
        }
        
        scoringToggles[0].isOn = true;
    }

    /// <summary>
    /// Writes only to storage and leaves the toggles alone; the values appear when
    /// DisplaySavedLevel next runs, for example from ShowSolitairePanel.
    /// </summary>
    public void LoadLastSavedLevel(LastSavedLevel msg)
    {
        DataHandler.SaveData("subtraction", msg.subtraction);
        DataHandler.SaveData("multiplicationAndDivision", msg.multAndDiv);
        DataHandler.SaveData("simpleFraction", msg.simpleFraction);
        DataHandler.SaveData("complexFraction", msg.complexFraction);
        DataHandler.SaveData("indices", msg.index);
        // A victoryConditions string containing "cards" (case-sensitive) gives card-count scoring;
        // any other string, empty included, stores true.
        bool isForPoints = !msg.victoryConditions.Contains("cards");
        DataHandler.SaveData("isForPoints", isForPoints);
    }
    
    public void DisplaySavedLevel()
    {
        wildcardsToggles[0].isOn = DataHandler.GetData("subtraction");
        wildcardsToggles[1].isOn = DataHandler.GetData("multiplicationAndDivision");
        wildcardsToggles[2].isOn = DataHandler.GetData("simpleFraction");
        wildcardsToggles[3].isOn = DataHandler.GetData("complexFraction");
        wildcardsToggles[4].isOn = DataHandler.GetData("indices");
        
        // Only the matching scoring toggle is switched on; the other one is not switched off here.
        if (DataHandler.GetData("isForPoints"))
        {
            scoringToggles[1].isOn = true;
        }
        else
        {
            scoringToggles[0].isOn = true;
        }
    }

    public void ToggleHamburgerMen()
    {
        Animator animator = hamburgerMenuPanel.GetComponent<Animator>();
        // A normalizedTime of 1 or more means the current layer-0 state has played through at
        // least once, so clicks that arrive mid-animation are ignored.
        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
        {
            if (!animator.GetBool("isOpen"))
            {
                animator.SetTrigger("Open");
                animator.SetBool("isOpen", true);
            }
            else
            {
                animator.SetTrigger("Close");
                animator.SetBool("isOpen", false);
            }
        }
    }

    /// <summary>
    /// Keeps the ticked toggles a contiguous run from index 0: ticking index 3 also ticks 2, 1 and
    /// 0, and unticking index 1 also unticks 2, 3 and 4. Setting isOn here can fire this handler
    /// again for that toggle, but those nested calls push in the same direction and leave the same
    /// result.
    /// </summary>
    private void OnWildcardToggleValueChanged(int selectedToggleIndex, bool isSelected)
    {
        if (isSelected)
        {
            for (int i = selectedToggleIndex - 1; i >= 0; i--)
            {
                wildcardsToggles[i].isOn = true;
            }
        }
        else
        {
            for (int i = selectedToggleIndex + 1; i < wildcardsToggles.Length; i++)
            {
                wildcardsToggles[i].isOn = false;
            }
        }
    }

    private void ChangeCheckboxImages(bool isForLevels)
    {
        if (isForLevels)
        {
            cardsToIncludeHeader.text = "Select your level";
            
            additionToggle.GetComponent<RawImage>().texture = levelCheckboxTextures[0];
            wildcardsToggles[0].GetComponent<RawImage>().texture = levelCheckboxTextures[1];
            wildcardsToggles[1].GetComponent<RawImage>().texture = levelCheckboxTextures[2];
            wildcardsToggles[2].GetComponent<RawImage>().texture = levelCheckboxTextures[3];
            wildcardsToggles[3].GetComponent<RawImage>().texture = levelCheckboxTextures[4];
            wildcardsToggles[4].GetComponent<RawImage>().texture = levelCheckboxTextures[5];
        }
        else
        {
            cardsToIncludeHeader.text = "Cards to include";
            
            additionToggle.GetComponent<RawImage>().texture = wildcardCheckboxTextures[0];
            wildcardsToggles[0].GetComponent<RawImage>().texture = wildcardCheckboxTextures[1];
            wildcardsToggles[1].GetComponent<RawImage>().texture = wildcardCheckboxTextures[2];
            wildcardsToggles[2].GetComponent<RawImage>().texture = wildcardCheckboxTextures[3];
            wildcardsToggles[3].GetComponent<RawImage>().texture = wildcardCheckboxTextures[4];
            wildcardsToggles[4].GetComponent<RawImage>().texture = wildcardCheckboxTextures[5];
        }
    }
}
