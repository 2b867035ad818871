/*
 * Popup that stays across scene loads until DestroyThisPopup destroys its object.
 */
using UnityEngine;

public class DestroyPopup : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(this);
    }

    public void DestroyThisPopup()
    {
        Destroy(this.gameObject);
    }
}
