using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Persists across scene loads and opens the Login scene when the app link's query is exactly
/// "Login".
/// </summary>
public class DeepLinkManager : MonoBehaviour
{
    public string deeplinkURL;
    public static DeepLinkManager Instance { get; private set; }

    private void Awake()
    {
        Debug.Log("absolute url: " + Application.absoluteURL);
        if (Instance == null)
        {
            Instance = this;
            Application.deepLinkActivated += onDeepLinkActivated;
            // A link that launches the app is not raised through deepLinkActivated, so it is read
            // from absoluteURL here.
            if (!string.IsNullOrEmpty(Application.absoluteURL))
            {
                // Cold start and Application.absoluteURL not null so process Deep Link.
                onDeepLinkActivated(Application.absoluteURL);
            }
            // Initialize DeepLink Manager global variable.
            else deeplinkURL = "[none]";
            DontDestroyOnLoad(gameObject);
        }
        else Destroy(gameObject);
    }
    private void onDeepLinkActivated(string url)
    {
        // Update DeepLink Manager global variable, so URL can be accessed from anywhere.
        deeplinkURL = url;

        // Decode the URL to determine action. 
        string[] urlParts = url.Split('?');
        // Takes the text between the first and second '?'. For "app?Login" this gives "Login". A
        // URL without '?' yields an empty name and loads nothing.
        string sceneName = urlParts.Length > 1 ? urlParts[1] : "";
        if (sceneName == "Login")
            SceneManager.LoadScene(sceneName);
    }
}
