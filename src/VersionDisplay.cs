/*
 * Shows an environment tag followed by the application version. The tag is UAT or DEV, depending
 * on what the hostUrl environment variable contains. When environmentalIndicator is set and
 * neither tag matches, the whole object is destroyed.
 */
using TMPro;
using UnityEngine;

public class VersionDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI versionNumber;
    [SerializeField] private bool environmentalIndicator;
    private string buildEnvironment = "";
    
    // Start is called before the first frame update
    void Start()
    {
        // "uat" is checked first, so a host containing both strings is labelled UAT.
        if (System.Environment.GetEnvironmentVariable(EnvKeys.hostUrl.ToString()).Contains("uat"))
        {
            buildEnvironment = "UAT";
        }
        else if (System.Environment.GetEnvironmentVariable(EnvKeys.hostUrl.ToString()).Contains("dev"))
        {
            buildEnvironment = "DEV";
        }

        if (environmentalIndicator && buildEnvironment == "") {
            Destroy(gameObject);
        }

        // With no tag, the text starts with a space before "v".
        versionNumber.text = buildEnvironment + " v " + Application.version;
    }
}
