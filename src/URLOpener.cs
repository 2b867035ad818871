/*
 * Passes a given URL to Unity's Application.OpenURL for opening.
 */
using UnityEngine;

public class URLOpener : MonoBehaviour
{
    public void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }
}
