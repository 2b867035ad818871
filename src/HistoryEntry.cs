/*
 * Sets the player name, action and detail text of one history row on three TextMeshPro labels
 * assigned in the inspector.
 */
using UnityEngine;
using TMPro;

public class HistoryEntry : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI playerName, actions, details;

    public void SetPlayerName(string playerName)
    {
        this.playerName.text = playerName;
    }

    public void SetActions(string actions) 
    {
        this.actions.text = actions;
    }

    public void SetDetails(string details)
    {
        this.details.text = details;
    }
}
