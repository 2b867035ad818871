/// <summary>
/// Names of the environment variables that hold the env file's URLs, one for each field of
/// EnvFile.
/// </summary>
public enum EnvKeys
{
    hostUrl,
    baseApiUrl,
    stripeUrl,
    androidUpdateUrl,
    iosUpdateUrl,
    webUpdateUrl
}
