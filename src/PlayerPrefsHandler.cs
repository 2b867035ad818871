/*
 * Static wrapper around PlayerPrefs that holds the key names for token data and for the stored
 * subscription record. SaveSubscriptionData and GetSubcriptionData write and read the same five
 * string keys. The remaining methods pass flags and single strings straight through.
 */
using UnityEngine;

public class PlayerPrefsHandler
{
    // Token Info 
    public static string ID_TOKEN = "IdToken";
    public static string REFRESH_TOKEN = "RefreshToken";
    public static string UUID = "UUID";
    public static string DISPLAY_NAME = "displayName";
    public static string EMAIL = "email";

    // Subscription Info 
    private static string typeKey = "type";
    private static string emailKey = "email";
    private static string displayNameKey = "display_name";
    private static string packageNameKey = "package_name";
    private static string subscriptionIDKey = "subscription_id";

    /**
        can be used with token info or other information 
    */
    public static void SaveData(string keyName, bool value)
    {
        // Flags are stored as ints, 1 for true and 0 for false, which GetData reads back.
        int intValue = value ? 1 : 0;
        PlayerPrefs.SetInt(keyName, intValue);
    }

    public static void SaveSubscriptionData(string type, string email, string displayName, string packageName, string annualSubscriptionProductId)
    {
        PlayerPrefs.SetString(typeKey, type);
        PlayerPrefs.SetString(emailKey, email);
        PlayerPrefs.SetString(displayNameKey, displayName);
        PlayerPrefs.SetString(packageNameKey, packageName);
        PlayerPrefs.SetString(subscriptionIDKey, annualSubscriptionProductId);
    }

    public static bool GetData(string keyName)
    {
        // An unset key reads as 0 and therefore as false.
        if (PlayerPrefs.GetInt(keyName) == 0)
        {
            return false;
        }
        else
        {
            return true;
        }

    }

    public static UserInfo GetSubcriptionData()
    {
        // Keys that were never saved come back as empty strings, so an unsaved record gives a
        // UserInfo with empty fields.
        return new UserInfo
        {
            display_name = PlayerPrefs.GetString(displayNameKey),
            email = PlayerPrefs.GetString(emailKey),
            type = PlayerPrefs.GetString(typeKey),
            package_name = PlayerPrefs.GetString(packageNameKey),
            subscription_id = PlayerPrefs.GetString(subscriptionIDKey)
        };
    }

    public static bool HasValueSaved(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static string GetStringValue(string key)
    {
        return PlayerPrefs.GetString(key);
    }

    public static void SetStringValue(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }
}
