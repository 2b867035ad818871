using UnityEngine;

public class CameraAspectRatioScale : MonoBehaviour
{
    void Start()
    {
        ConfigCameraPos();
    }

    
    /// <summary>
    /// Only the camera's y is changed, and aspect ratios below 1.2 leave it untouched.
    /// </summary>
    void Update()
    {
        // we need to update this in case the user changes WxH mid-game
        ConfigCameraPos();
    }

    private void ConfigCameraPos()
    {
        float ratio = Camera.main.aspect;
        Vector3 originalPos = transform.position;

        // Thresholds are tested from high to low, so their order decides the branch. Examples:
        // 2340×1080 (2.17) gives 8, 1920×1080 (1.78) gives 7.8, 16:10 (1.6) gives 8.86, 3:2 (1.5)
        // gives 9.3, and 4:3 (1.33) gives 10.5.
        if(ratio >= 1.6f)
        {
            // capri and small sleek tabs and mobiles
            if (ratio >= 2f)
            {
                originalPos.y = 8f;
            }
            // some 17:9 phones
            else if(ratio >= 1.7f)
            {
                originalPos.y = 7.8f;
            }
            else
            {
                // for 16:10 devices
                originalPos.y = 8.86f;
            }
        }
        else if(ratio >= 1.3f)
        {
            // for 4:3 tablets
            if (ratio >= 1.5f)
            {
                originalPos.y = 9.3f;
            }
            else
            {
                originalPos.y = 10.5f;
            }
        }
        else if(ratio >= 1.2f)
        {
            // for some ipad aspect rations
            originalPos.y = 11.3f;
        }

        transform.position = originalPos;
    }
}
