/*
 * Static helpers over PlayerPrefs for boolean flags, a try counter and a card offset, plus thin
 * Newtonsoft JSON serialize and deserialize wrappers.
 */
using Newtonsoft.Json;
using UnityEngine;

public class DataHandler : MonoBehaviour
{
    public static void SaveData(string keyName, bool value)
    {
        // Booleans are stored as the ints 1 and 0.
        int intValue = value ? 1 : 0;
        PlayerPrefs.SetInt(keyName, intValue);
    }

    public static bool GetData(string keyName)
    {
        // A missing key reads as 0, so a flag that was never set is false.
        if (PlayerPrefs.GetInt(keyName) == 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public static int GetAvailableTries()
    {
        // Returns 10 tries when nothing has been stored.
        return PlayerPrefs.GetInt("availableTries", 10);
    }

    public static void SetAvailableTries(int tries)
    {
        PlayerPrefs.SetInt("availableTries", tries);
    }


    public static float GetCardOffset()
    {
        // Returns 0 when no offset has been saved.
        return PlayerPrefs.GetFloat("card offset");
    }

    public static void SaveCardOffset(float value)
    {
        PlayerPrefs.SetFloat("card offset", value);
    }

    // JSON STUFF 

    public static string CreateJsonMessage(string sessionID, string message, object data, string checksum)
    {
        // The anonymous type's property names become the JSON keys, so renaming them changes the
        // message format.
        var jsonObject = new
        {
            sessionID = sessionID,
            message = message,
            data = data,
            checksum = checksum
        };

        return JsonConvert.SerializeObject(jsonObject);
    }

    public static string WriteJsonMessage<T>(T messageObject)
    {
        return JsonConvert.SerializeObject(messageObject);
    }

    public static T ReadJsonMessage<T>(string message)
    {
        return JsonConvert.DeserializeObject<T>(message);
    }
}
