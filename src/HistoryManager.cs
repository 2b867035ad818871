/*
 * Adds rows to a move history list: each entry is instantiated under historyContent and moved to
 * sibling index 1, so the newest row sits just below the first child. Action names are joined with
 * newlines. Each detail row is joined into one line and given a colour tag taken from hexColors,
 * where entries 0 to 3 stand for the words Blue, Green, Orange and Red.
 */
using System.Collections.Generic;
using UnityEngine;

public class HistoryManager : MonoBehaviour
{
    [SerializeField]
    private GameObject entryPrefab;
    [SerializeField]
    private Transform historyContent;
    [SerializeField]
    private string[] hexColors;
    public void AddNewEntry(string playerName, List<string> actionsList, List<List<string>> detailsList)
    {
        GameObject go = Instantiate(entryPrefab, historyContent);
        HistoryEntry historyEntry = go.GetComponent<HistoryEntry>();

        string actions = FormatString(actionsList, null);
        string details = FormatString(null, detailsList);

        historyEntry.SetPlayerName(playerName);
        historyEntry.SetActions(actions);
        historyEntry.SetDetails(details);
        // Index 1 keeps child 0 at the top and puts each new entry above the older ones.
        go.transform.SetSiblingIndex(1);
    }


    /// <summary>
    /// Reads actionsList if it is not null and otherwise detailsList, so passing both as null
    /// throws. For example, actions ["Build","Take"] become "Build\nTake".
    /// </summary>
    private string FormatString(List<string> actionsList = null, List<List<string>> detailsList = null)
    {
        string formattedString = "";

        if (actionsList != null)
        {
            for (int i = 0; i < actionsList.Count; i++)
            {
                formattedString += actionsList[i];
                if (i < actionsList.Count - 1)
                {
                    formattedString += "\n";
                }
            }
        }
        else
        {


            for (int i = 0; i < detailsList.Count; i++)
            {
                List<string> row = detailsList[i];
                formattedString += ColoredString(row);
                if (i < detailsList.Count - 1)
                {
                    formattedString += "\n";
                }
            }
        }

        return formattedString;
    }

    /// <summary>
    /// Joins the non-null strings of a row with no separator. In each string only the first
    /// matching colour word, checked in the order Blue, Green, Orange, Red, gets an opening colour
    /// tag inserted before it. For example, "Blue 5" becomes "&lt;color=" + hexColors[0] +
    /// "&gt;Blue 5". No closing tag is added here.
    /// </summary>
    private string ColoredString(List<string> details)
    {
        string coloredDetails = "";
        
        foreach (string detail in details)
        {
            if (detail != null)
            {
                if (detail.Contains("Blue"))
                {
                    int insertIndex = detail.IndexOf("Blue");
                    coloredDetails += detail.Insert(insertIndex, "<color=" + hexColors[0] + ">");
                }
                else if (detail.Contains("Green"))
                {
                    int insertIndex = detail.IndexOf("Green");
                    coloredDetails += detail.Insert(insertIndex, "<color=" + hexColors[1] + ">");
                }
                else if (detail.Contains("Orange"))
                {
                    int insertIndex = detail.IndexOf("Orange");
                    coloredDetails += detail.Insert(insertIndex, "<color=" + hexColors[2] + ">");
                }
                else if (detail.Contains("Red"))
                {
                    int insertIndex = detail.IndexOf("Red");
                    coloredDetails += detail.Insert(insertIndex, "<color=" + hexColors[3] + ">");
                }
                else
                {
                    coloredDetails += detail;
                }
            }
        }

        return coloredDetails;
    }
}
