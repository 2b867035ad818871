/*
 * Scales the sprite once at start so that it exactly fills the main orthographic camera's view.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScaleToFitScreen : MonoBehaviour 
{
    private SpriteRenderer sr;

    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
        float worldScreenHeight = Camera.main.orthographicSize * 2f;
        // For example, orthographicSize 5 on a 1920×1080 screen gives a height of 10 and a width
        // of 17.78.
        float worldScreenWidth = worldScreenHeight / Screen.height * Screen.width;
        transform.localScale = new Vector3(worldScreenWidth / sr.sprite.bounds.size.x, worldScreenHeight / sr.sprite.bounds.size.y, 1);
    }
}
