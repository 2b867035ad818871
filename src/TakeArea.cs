using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TakeArea : MonoBehaviour
{
    [SerializeField] private GameManager gameManagerScript;
    [SerializeField] private int maxColumnCount = 3;

    private int parentedStacks;
    private float takeAreaWidth;

    
    // Start is called before the first frame update
    void Start()
    {
        // parent's width
        takeAreaWidth = GetComponent<BoxCollider>().bounds.size.x;
        // The layout width is 1.8 times the collider's width, wider than the area itself.
        takeAreaWidth *= 1.8f;
    }


    // Update is called once per frame
    void Update()
    {
        // parentedStacks is only updated after the fixed-update wait, so this check can start more
        // than one reorder before then.
        if(parentedStacks != transform.childCount)
        {
            StartCoroutine(ReorderStacks());
        }
    }
    

    /// <summary>
    /// Lays out up to maxColumnCount stacks in a back row at z 3.1 and the rest in a front row at z
    /// -1. With 5 stacks, the back offsets are -1, 0 and 1, and the front gap is (5-3-1)/2 = 0.5,
    /// giving offsets -0.5 and 0.5. Each offset is scaled by takeAreaWidth / 3.
    /// </summary>
    public IEnumerator ReorderStacks()
    {
        // wait until physics frame to avoid
        // the jarring card appearance when building with another card automatically
        yield return new WaitForFixedUpdate();

        gameManagerScript.isAnythingAnimating = true;
        // we save current stacks
        parentedStacks = transform.childCount;

        // arrange all the stacks inside
        for (int i = 0; i < parentedStacks; i++)
        {
            float gapToSide = i < maxColumnCount ?
                (Mathf.Clamp(parentedStacks, 0, maxColumnCount) - 1) / 2f :
                (parentedStacks - maxColumnCount - 1) / 2f;

            float offset = i < maxColumnCount ? i - gapToSide : i - maxColumnCount - gapToSide;

            float xPos = offset * (takeAreaWidth / maxColumnCount);
            float zPos = i < maxColumnCount ? 3.1f : -1f;
            Vector3 targetPos = new Vector3(xPos, 0, zPos);

            StartCoroutine(RearrangeStacks(transform.GetChild(i), targetPos));
        }

        yield return new WaitForSeconds(0.5f);
        gameManagerScript.isAnythingAnimating = false;
    }


    private IEnumerator RearrangeStacks(Transform stack, Vector3 targetPos)
    {
        // wait until current anim finsihes
        yield return new WaitUntil(() => !stack.GetComponent<Animation>().isPlaying);

        float elapsedTime = 0;
        float waitTime = 0.15f;
        Vector3 currentPos = stack.localPosition;

        while (elapsedTime < waitTime)
        {
            stack.localPosition = Vector3.Lerp(currentPos, targetPos, (elapsedTime / waitTime));
            elapsedTime += Time.deltaTime;
            yield return null;
        }


        // Snaps to the exact target, since the loop ends before t reaches 1.
        stack.localPosition = targetPos;
    }


    public void CancelAllHighlights()
    {
        foreach (Transform row in transform)
        {
            foreach (Transform stack in row)
            {
                try
                {
                    stack.GetComponent<CardController>().HighlightCard(false);
                }
                catch
                {
                    // we need to interead the exception since
                    // sometimes there could be nothing in the stack, so it can't get the component

                }
            }
        }
    }
}
