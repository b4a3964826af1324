/*
 * Scales this object's transform evenly so that layout built for a 640x1136 screen fits the
 * current aspect ratio; Start and Update cache the screen size and recompute only when it changes.
 */
using UnityEngine;

public class ScreenScaleFactor : MonoBehaviour
{
    float LastScreenX;
    float LastScreenY;
    // Use this for initialization
    void Start()
    {
        LastScreenX = Screen.width;
        LastScreenY = Screen.height;
        ResetScale();
    }

    // Update is called once per frame
    void Update()
    {
        if (LastScreenX != Screen.width || LastScreenY != Screen.height)
        {
            LastScreenX = Screen.width;
            LastScreenY = Screen.height;

            ResetScale();
        }
    }

    void ResetScale()
    {
        Vector2 projectScreenSize = new Vector2(640, 1136);
        Vector2 maxScale = new Vector2(758, 1136);
        float width = Screen.width;
        float height = Screen.height;
        if (1.0 * width / height > 1.0 * projectScreenSize.x / projectScreenSize.y)
        {
            // Screen aspect over design aspect; for example, 768x1024 gives 768*1136/(1024*640) =
            // 1.33125.
            double scale = 1.0 * (width * projectScreenSize.y) / (height * projectScreenSize.x);
            this.transform.localScale = Vector3.one * (float)scale;
        }
        else if (1.0 * width / height < 1.0 * maxScale.x / maxScale.y)
        {
            // The 1136/1136 factor is 1, so for example 720x1600 gives 1600*640/(720*1136) ≈
            // 1.252.
            double scale = 1.0 * projectScreenSize.y / maxScale.y * (height * projectScreenSize.x) / (width * projectScreenSize.y);
            this.transform.localScale = Vector3.one * (float)scale;
        }
        else
        {
            this.transform.localScale = Vector3.one;
        }
    }
}
