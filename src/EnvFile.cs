/*
 * Plain data holder for a host URL, an API base URL and update URLs.
 */
using TMPro;
using UnityEngine;

public class EnvFile
{
    public string hostUrl;
    public string baseApiUrl;
    public string stripeUrl;
    public string androidUpdateUrl;
    public string iosUpdateUrl;
    public string webUpdateUrl;
}
