/*
 * Moves DragObj to the pointer position mapped proportionally from the screen onto LimitRect's
 * size; nothing happens without LimitRect.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("HY/公用函数/拖动UIDragPanel")]
public class HUIDragPanel : MonoBehaviour, IDragHandler
{
    [Header("限制区域")]
    public RectTransform LimitRect;

    public RectTransform DragObj;

    Vector2 vec;
    public void OnDrag(PointerEventData data)
    {
        if (LimitRect != null)
        {
            // With a 1920-wide screen and the mouse at x 960, the fraction is 0.5, so an 800-wide
            // LimitRect puts DragObj at x 400; positions beyond the screen clamp to 0 or the full
            // size.
            vec = new Vector2(Input.mousePosition.x / (Screen.width * 1.0f), Input.mousePosition.y / (Screen.height * 1.0f));

            DragObj.anchoredPosition = new Vector2(LimitRect.sizeDelta.x * vec.x, LimitRect.sizeDelta.y * vec.y);
            DragObj.anchoredPosition = new Vector2(Mathf.Clamp(DragObj.anchoredPosition.x, 0, LimitRect.sizeDelta.x), Mathf.Clamp(DragObj.anchoredPosition.y, 0, LimitRect.sizeDelta.y));
        }
    }
}
