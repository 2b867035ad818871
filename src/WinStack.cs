/*
 * Keeps won cards stacked at world x = 0 and animates cards onto the pile. A repeating check snaps
 * back any card that drifted sideways. GetCards moves the last numCards children one after another
 * to rising heights and flips each one to a 180° z rotation.
 */
using System.Collections;
using UnityEngine;

public class WinStack : MonoBehaviour
{
    [SerializeField] private float verticalGap = 0.01f;


    private void Start()
    {
        // Starts the first check after 10 s and repeats every 5 s. The method is found by its name
        // string, so renaming it stops the checks.
        InvokeRepeating("CheckCardsPosition", 10f, 5f);
    }


    private void CheckCardsPosition()
    {
        if(AnyCardOutOfPlace())
        {
            ReorganizeWinStack();
        }
    }


    private bool AnyCardOutOfPlace()
    {
        foreach (Transform card in transform)
        {
            // This is an exact float comparison, so any nonzero x, however small, triggers a
            // reorganize.
            if (card.position.x != 0)
            {
                return true;
            }
        }

        return false;
    }


    public void ReorganizeWinStack()
    {
        foreach (Transform card in transform)
        {
            Vector3 pos = card.position;
            // Only world x is reset; each card's y and z are kept.
            pos.x = 0;
            card.transform.position = pos;
        }
    }


    public IEnumerator GetCards(int numCards)
    {
        // Works from the last child backwards. For example, with 10 children and numCards 3, it
        // animates children 9, 8 and 7, each in turn.
        int limit = transform.childCount - numCards;
        int counter = transform.childCount - 1;
        while (counter >= limit)
        {
            Transform card = transform.GetChild(counter);
            float elapsedTime = 0f;
            float waitTime = 0.1f;
            Vector3 currentPos = card.localPosition;
            Vector3 targetPos = Vector3.zero;
            // Height grows with the sibling index. For example, index 4 with a gap of 0.01 gives y
            // = 0.05.
            targetPos.y = verticalGap + (verticalGap * card.GetSiblingIndex());

            Quaternion startingRot = card.transform.rotation;
            Quaternion targetRot = Quaternion.Euler(new Vector3(0, 0, 180));

            while (elapsedTime < waitTime)
            {
                card.localPosition = Vector3.Lerp(currentPos, targetPos, (elapsedTime / waitTime));
                card.transform.rotation = Quaternion.Slerp(startingRot, targetRot, (elapsedTime / waitTime));
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // Snaps to the exact target, since the loop stops short of a factor of 1.
            card.localPosition = targetPos;
            card.rotation = targetRot;

            counter--;
        }
    }
}
