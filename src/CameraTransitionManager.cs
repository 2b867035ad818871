using UnityEngine;
using System.Collections;

public class CameraTransitionManager : MonoBehaviour
{
    public Animator transitionAnimator;
    [SerializeField] private float transitionTime = 1f;

    public void LoadScene(string scene)
    {
        StartCoroutine(PlayTransitionAndLoad(scene));
    }

    /// <summary>
    /// The "Start" trigger plays before the load, so transitionTime should match the length of the
    /// animation.
    /// </summary>
    IEnumerator PlayTransitionAndLoad(string scene)
    {
        transitionAnimator.SetTrigger("Start");
        yield return new WaitForSeconds(transitionTime);
        SceneController.LoadSelectedScene(scene);
    }

    /// <summary>
    /// A guest pays one try when replaying Solitaire from Solitaire; reaching zero sends them to
    /// the Guest scene.
    /// </summary>
    public void LoadSceneFromSolitaire(string scene) {
        //if user is guest, do the counter things first
        if(DataHandler.GetData("isGuest")) {
            //this method is only called from Solitaire, but the weird thing about both solitaire and score scene,
                //we don't have a separate scene, but throughout its life, if it's a guest, it's supposed to be solitaire + score
                //so have to make sure it satisfies both conditions
            if(SceneController.GetLoadedScene().Equals("Solitaire") && scene.Equals("Solitaire")) {
                int availableTries = DataHandler.GetAvailableTries();
                // The decrement is saved before the check, so the try is used even when this load
                // goes to Guest.
                --availableTries;
                DataHandler.SetAvailableTries(availableTries);
                if(availableTries <= 0) {
                    StartCoroutine(PlayTransitionAndLoad("Guest"));
                }
                else {
                    StartCoroutine(PlayTransitionAndLoad(scene));
                }
            }
            else {
                //that means player is now supposed to choose the options on their preference
                StartCoroutine(PlayTransitionAndLoad("Guest"));
            }
        }
        else {
            StartCoroutine(PlayTransitionAndLoad(scene));
        }
    }
}
