/*
 * Arranges this object's child stacks into two centred rows spread over 80% of its collider width.
 * ReorderStacks works out each stack's slot and starts one RearrangeStacks coroutine per stack.
 * Each coroutine waits for that stack's Animation to stop, then slides it into place. The
 * coroutines set GameManager's shared isAnythingAnimating flag and this object's isAnimating flag
 * while they run.
 */
using System.Collections;
using UnityEngine;

public class CentreCards : MonoBehaviour
{
    [SerializeField] private GameManager gameManagerScript;
    [SerializeField] private float cardOffset = 0.55f;
    [SerializeField] private float waitTime = 1f;
    [SerializeField] private int maxRowCount = 6;

    public int parentedStacks;
    private float centreWidth;
    public bool isAnimating = false;


    // Start is called before the first frame update
    void Start()
    {
        // 80% of the centreCards space
        centreWidth = GetComponent<BoxCollider>().bounds.size.x;
        // Stacks are spaced centreWidth / maxRowCount apart, so this must run before ReorderStacks
        // is first called.
        centreWidth *= 0.8f;
    }


    // Update is called once per frame
    void Update()
    {
    }


    public void ReorderStacks()
    {
        // The slot loop reads the child count once, so stacks added or removed during the loop are
        // not laid out until the next call.
        int stackNum = transform.childCount;
        // we save current stacks
        parentedStacks = transform.childCount;

        // rearrange all the stacks inside
        for(int i = 0; i < stackNum; i++)
        {
            // Each row is centred on its own count. For example, with 8 stacks and maxRowCount 6,
            // the first row gets gapToSide 2.5 (offsets -2.5 to 2.5) and the second row gets
            // (8-6-1)/2 = 0.5 (offsets -0.5 and 0.5).
            float gapToSide = i < maxRowCount ? 
                (Mathf.Clamp(stackNum, 0, maxRowCount) - 1) / 2f :     // 6 when >6 and stackNum when <6
                (stackNum - maxRowCount - 1) / 2f;

            float offset = i < maxRowCount ? i - gapToSide : i - maxRowCount - gapToSide;

            float xPos = offset * (centreWidth / maxRowCount);
            // The first row sits at local z 3 and the second at local z -1.5.
            float zPos = i < maxRowCount ? 3f : -1.5f;
            Vector3 targetPos = new Vector3(xPos, 0, zPos);

            StartCoroutine(RearrangeStacks(transform.GetChild(i), targetPos));
        }
    }


    private IEnumerator RearrangeStacks(Transform stack, Vector3 targetPos)
    {
        gameManagerScript.isAnythingAnimating = true;
        isAnimating = true;
        // wait until current anim finsihes
        yield return new WaitUntil(() => !stack.GetComponent<Animation>().isPlaying);

        if(stack != null)
        {
            float elapsedTime = 0;
            // This local 0.15 s duration hides the serialized waitTime field, so the field does
            // not affect this slide.
            float waitTime = 0.15f;
            Vector3 currentPos = stack.localPosition;
            // The target is lifted 0.05 above y = 0, and rotation is reset before sliding.
            targetPos.y += 0.05f;
            stack.rotation = Quaternion.Euler(Vector3.zero);

            while (elapsedTime < waitTime)
            {
                stack.localPosition = Vector3.Lerp(currentPos, targetPos, (elapsedTime / waitTime));
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // The loop ends before the lerp factor reaches 1, so the stack is snapped exactly onto
            // the target.
            stack.localPosition = targetPos;
        }

        isAnimating = false;

        // once all are finished
        yield return new WaitForSeconds(0.5f);
        // Each coroutine clears the shared GameManager flag half a second after its own slide
        // ends.
        gameManagerScript.isAnythingAnimating = false;
    }


    public void CancelAllHighlights()
    {
        foreach (Transform row in transform)
        {
            // Walks each child's own children and turns off the highlight on every CardController
            // it finds.
            foreach (Transform stack in row)
            {
                stack.GetComponent<CardController>().HighlightCard(false);
            }
        }
    }
}
