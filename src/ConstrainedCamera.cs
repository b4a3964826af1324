/*
 * Each frame after updates, eases the camera toward the target plus offset, clamped per axis to
 * the min and max box.
 */
using UnityEngine;

public class ConstrainedCamera : MonoBehaviour
{
    public Transform target;
    public Vector3 offset;
    public Vector3 min;
    public Vector3 max;
    public float smoothing = 5f;
    void LateUpdate()
    {
        Vector3 targetCamPos = target.position + offset;
        targetCamPos.x = Mathf.Clamp(targetCamPos.x, min.x, max.x);
        targetCamPos.y = Mathf.Clamp(targetCamPos.y, min.y, max.y);
        targetCamPos.z = Mathf.Clamp(targetCamPos.z, min.z, max.z);

        // The lerp factor is smoothing times frame time: with smoothing 5 and a 0.02 s frame, the
        // camera covers 10% of the remaining gap.
        transform.position = Vector3.Lerp(transform.position, targetCamPos, smoothing * Time.deltaTime);
    }
}
