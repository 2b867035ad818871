/*
 * Drives a mute toggle button. On start it reads the saved "isMuted" flag, or saves false on first
 * run. It then applies that flag to the button sprite, the on/off label and the AudioSource. Each
 * click flips the flag, refreshes all three and saves it again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SoundManager : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private Button soundToggleButton;
    [SerializeField] private TextMeshProUGUI soundToggleText;
    /// <summary>
    /// Index 0 is shown when sound is on and index 1 when it is muted.
    /// </summary>
    [SerializeField] private Sprite[] state;
    private bool isMuted;


    private void Start()
    {
        soundToggleButton.onClick.AddListener(ToggleSound);

        if(PlayerPrefsHandler.HasValueSaved("isMuted"))
        {
            isMuted = PlayerPrefsHandler.GetData("isMuted");
        }
        else 
        {
            PlayerPrefsHandler.SaveData("isMuted", false);
            isMuted = false;
        }
        // sets the button image and text depending on if sound is on or off
        soundToggleButton.image.sprite = isMuted ? state[1] : state[0];
        soundToggleText.text = isMuted ? "off" : "on";
        // changes audio source's mute state depending on isMuted
        audioSource.mute = isMuted;
    }


    public void ToggleSound()
    {
        isMuted = !isMuted;
        soundToggleButton.image.sprite = isMuted ? state[1] : state[0];
        soundToggleText.text = isMuted ? "off" : "on";
        audioSource.mute = isMuted;
        // Saving on every toggle keeps the choice across sessions.
        PlayerPrefsHandler.SaveData("isMuted", isMuted);
    }
}
