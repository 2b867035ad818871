using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerHand : MonoBehaviour
{
    [SerializeField] private float cardOffset = 0.85f;
    [SerializeField] private float waitTime = 1f;
    public List<GameObject> cardsInHand = new List<GameObject>();
    private int numCards;


    // Update is called once per frame
    void Update()
    {
        // only if we have more or less cards than 
        // we currently have
        if (numCards != transform.childCount)
        {
            ReorderCards();
        }

        // Destroy takes effect at the end of the frame, so the count still reads six here. On a
        // later frame the count no longer matches numCards and the hand is laid out again.
        if(transform.childCount > 5)
        {
            // destroy card if the opponent tries to add another
            // it is possible when a discard results in a win
            Destroy(transform.GetChild(transform.childCount - 1).gameObject);
        }
    }


    // prepares the pose and starts the card update coroutine
    public void ReorderCards()
    {
        // numCards is stored even when nothing is laid out, which is the case for more than five
        // cards.
        numCards = transform.childCount;

        // for 5, 4 or 3 cards
        if (numCards <= 5)
        {
            // With 5 cards the gap is 2, giving offsets -2 to 2, so x is offset × 0.85 - 0.83:
            // -2.53, -1.68, -0.83, 0.02 and 0.87.
            float gapToSide = ((float)numCards - 1) / 2;
            for(int i = 0; i < numCards; i++)
            {
                float offset = i - gapToSide;
                float xPos = offset * cardOffset - 0.83f;
                UpdateCardPosition(transform.GetChild(i), new Vector3(xPos, transform.position.y, transform.position.z));
                // The integer Random.Range returns 2 to 4, so the centre card with offset 0 never
                // turns, and outer cards of a five-card hand turn up to ±8 degrees.
                StartCoroutine(JiggleCard(transform.GetChild(i), Random.Range(2, 5) * offset));
            }
        }
    }


    public void UpdateCardPosition(Transform card, Vector3 targetPos)
    {
        // The coroutine is started on the hand, so it stops if the hand is disabled.
        StartCoroutine(card.GetComponent<CardController>().UpdatePosition(waitTime, card.position, targetPos));
        card.GetComponent<CardController>().isAnimating = true;
    }


    // turns the card left then right a little
    private IEnumerator JiggleCard(Transform card, float value)
    {
        float elapsedTime = 0;
        float waitTime = 0.1f;

        // if the hand is the opponent's hand,
        // rotate cards on another direction as they will be displayed on their sides
        float zRot = 0;
        if (transform.name.Contains("Opponent"))
        {
            zRot = 180;
        }

        // rotate to the side a little
        while(elapsedTime < waitTime)
        {
            elapsedTime += Time.deltaTime;
            card.rotation = Quaternion.Slerp(Quaternion.Euler(card.rotation.eulerAngles.x, 0, zRot), Quaternion.Euler(card.rotation.eulerAngles.x, value, zRot), elapsedTime / waitTime);

            yield return new WaitForEndOfFrame();
        }

        elapsedTime = 0;

        // rotate to the other side
        while (elapsedTime < waitTime)
        {
            elapsedTime += Time.deltaTime;
            card.rotation = Quaternion.Slerp(Quaternion.Euler(card.rotation.eulerAngles.x, value, zRot), Quaternion.Euler(card.rotation.eulerAngles.x, value / 2 * -1, zRot), elapsedTime / waitTime);

            yield return new WaitForEndOfFrame();
        }

        elapsedTime = 0;

        // go to original rotation
        while (elapsedTime < waitTime)
        {
            elapsedTime += Time.deltaTime;
            card.rotation = Quaternion.Slerp(Quaternion.Euler(card.rotation.eulerAngles.x, value / 2 * -1, zRot), Quaternion.Euler(card.rotation.eulerAngles.x, 0, zRot), elapsedTime / waitTime);

            yield return new WaitForEndOfFrame();
        }
    }
}
