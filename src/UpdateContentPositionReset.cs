/*
 * Each frame, sets the content's pivot to its top edge when it is taller than its parent viewport
 * and to its center otherwise, so content that overflows the viewport is positioned from its top.
 */
using UnityEngine;

public class UpdateContentPositionReset : MonoBehaviour
{
    void Update()
    {
        RectTransform content = GetComponent<RectTransform>();
        RectTransform viewPort = content.parent.GetComponent<RectTransform>();
        if (content.rect.height > viewPort.rect.height)
        {
            content.pivot = new Vector2(0.5f, 1);
        }
        else
        {
            content.pivot = new Vector3(0.5f, 0.5f);
        }
    }
}
