/*
 * Gives a highlight object its own material and fades it: enabling it raises alpha from 0 to 1 by
 * 0.01 per frame, DisableHighlight lowers it from 1 by 0.1 per frame, and HighlightEffect ramps
 * the shader's _FresnelPower.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HighlightCardEffect : MonoBehaviour
{
    //fade highlight
    private Renderer effectRenderer;

	private void Awake()
	{
		effectRenderer = GetComponent<Renderer>();
        // After this copy, material and sharedMaterial both refer to this renderer's own instance,
        // so changes leave other objects alone.
        effectRenderer.material = new Material(effectRenderer.material);
	}

	private void OnEnable()
	{
		StartCoroutine(FadeIn());
	}

	public void DisableHighlight()
    {
		StartCoroutine(FadeOut());
	}

    /// <summary>
    /// With turnOn false the step is negative, so the loop runs down while current is at or above
    /// target.
    /// </summary>
    public IEnumerator HighlightEffect(bool turnOn, float start, float target) {
        float current = start;
        float step = 0.04f;

        if (!turnOn) {
            step *= -1f;
        }

        while (turnOn ? current <= target : current >= target) {
            effectRenderer.sharedMaterial.SetFloat("_FresnelPower", current);
            current += step;
            yield return null;
        }

        yield return null;

        if (!turnOn) {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// FadeOut leaves the object active; only HighlightEffect with turnOn false deactivates it.
    /// </summary>
    private IEnumerator FadeOut()
    {
		Color c = effectRenderer.material.color;
		for (float alpha = 1f; alpha >= 0f; alpha -= 0.1f)
		{
			c.a = alpha;
			effectRenderer.material.color = c;
			yield return null;
		}
	}

	private IEnumerator FadeIn() 
	{
		Color c = effectRenderer.material.color;
		for (float alpha = 0f; alpha <= 1f; alpha += 0.01f)
		{
			c.a = alpha;
			effectRenderer.material.color = c;
			yield return null;
		}
	}
}
