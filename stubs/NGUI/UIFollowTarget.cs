// Replacement for NGUI's UIFollowTarget (HUD Text add-on): keeps this UI object over a 3D target, mapped from the game camera's view to the UI camera's.
using UnityEngine;

public class UIFollowTarget : MonoBehaviour
{
    public Transform target;
    public Camera gameCamera;
    public Camera uiCamera;

    void LateUpdate()
    {
        if (target == null || gameCamera == null || uiCamera == null) return;
        Vector3 pos = uiCamera.ViewportToWorldPoint(gameCamera.WorldToViewportPoint(target.position));
        pos.z = transform.position.z;
        transform.position = pos;
    }
}
