/*
 * Popup that stays across scene loads and shows a message. Three seconds after HidePopup starts,
 * it fires the animator's "Hide" trigger. DestroyPopup removes the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GeneralErrorAnimation : MonoBehaviour
{
    private Animator anim;
    public TextMeshProUGUI popupMessage;

    // Start is called before the first frame update
    void Start()
    {
        DontDestroyOnLoad(this);
        anim = this.GetComponent<Animator>();
    }

    public IEnumerator HidePopup()
    {
        // Start must have run first, since anim is assigned there.
        yield return new WaitForSeconds(3);
        anim.SetTrigger("Hide");
    }

    public void DestroyPopup()
    {
        Destroy(this.gameObject);
    }

    public void SetMessageText(string message)
    {
        popupMessage.text = message;
    }

}
