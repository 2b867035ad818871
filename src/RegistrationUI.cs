/*
 * Shows the license registration panel on start unless the school name saved in PlayerPrefs
 * matches a valid stored activation. RegisterGame verifies the entered name and key through
 * LicenseManager, and on success saves the name for the next startup check.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RegistrationUI : MonoBehaviour
{
    public GameObject registrationPanel;
    public GameObject registrationSuccessPanel;
    public TMP_InputField schoolNameInput;    
    public TMP_InputField accessKeyInput;     
    public TMP_Text resultText;               

    void Start()
    {
        CheckActivation();
    }

    void CheckActivation()
    {
        // With nothing saved, the empty name fails verification, so an existing activation file
        // still reports ActivatedInvalid and the panel appears.
        string storedName = PlayerPrefs.GetString("LicenseUserName", "");
        
        LicenseManager.LicensePayload payload;
        var status = LicenseManager.CheckActivationWithName(storedName, out payload);

        if (status == LicenseManager.ActivationStatus.ActivatedValid)
        {
            Debug.Log($"License valid for {payload.name} (version {payload.version})");
            registrationPanel.SetActive(false);
        }
        else
        {
            
            Debug.Log("License not activated. Prompting user...");
            registrationPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Called by RegisterButton.onClick
    /// </summary>
    public void RegisterGame()
    {
        // Both inputs are trimmed here; LicenseManager also lowercases the name when comparing it
        // with the signed payload.
        string enteredName    = schoolNameInput.text.Trim();
        string enteredLicense = accessKeyInput.text.Trim();

        LicenseManager.LicensePayload payload;
        bool ok = LicenseManager.TryActivateFromNameAndLicense(
                      enteredName, enteredLicense, out payload);

        if (ok)
        {
            // Debug log on success
            Debug.Log($"Activation SUCCESS for {payload.name}");
            
            // Save the user’s name so we can reuse it on startup
            PlayerPrefs.SetString("LicenseUserName", enteredName);

            // Optional on‑screen message
            resultText.text = $"Activated: {payload.name}, version {payload.version}";
            // The registration panel stays active under the success panel until
            // CloseRegistrationPanels hides both.
            registrationSuccessPanel.SetActive(true);
        }
        else
        {
            // Debug log on failure
            Debug.LogError("Activation FAILED. Invalid license.");
            resultText.text = "Activation FAILED. Invalid license.";
        }
    }

    public void CloseRegistrationPanels()
    {
        registrationSuccessPanel.SetActive(false);
        registrationPanel.SetActive(false);
    }
}
