using UnityEngine;

// This camera smoothes out rotation around the y-axis and height.
// Horizontal Distance to the target is always fixed.

// There are many different ways to smooth the rotation but doing it this way gives you a lot of control over how the camera behaves.

// For every of those smoothed values we calculate the wanted value and the current value.
// Then we smooth it using the Lerp function.
// Then we apply the smoothed values to the transform's position.

[ExecuteInEditMode, AddComponentMenu("Camera-Control/Smooth Follow")]
public class SmoothFollow : MonoBehaviour
{
    public Transform target;
    public float rotationDamping;
    public float lookAtAngle;

    public float distance = 2.75f;
    public float height = 2.5f;
    public float heightDamping = 2f;
    
    private void Start()
    {
    }

    
    private void Update()
    {

    }

    [ContextMenu("Execute")]
    private void LateUpdate()
    {
        if (!this.target)
        {
            return;
        }

        // Each frame the yaw and the height ease from the camera's current ones toward the target's.
        float wantedRotationAngle = this.target.eulerAngles.y;
        float wantedHeight = this.target.position.y + this.height;
        float currentRotationAngle = base.transform.eulerAngles.y;
        float currentHeight = base.transform.position.y;
        // The Lerp factor is damping × deltaTime. For example, damping 2 at 60 fps moves about 3%
        // of the gap per frame. A zero rotationDamping keeps the camera's yaw.
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, this.rotationDamping * Time.deltaTime);
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, this.heightDamping * Time.deltaTime);
        Quaternion rotation = Quaternion.Euler(0f, currentRotationAngle, 0f);
        Vector3 position = this.target.position;
        // The horizontal distance always equals distance; only the yaw and height are smoothed.
        position -= (rotation * Vector3.forward) * this.distance;
        position.y = currentHeight;
        base.transform.position = position;
        // LookAt runs after the move so the camera aims from its new position.
        base.transform.LookAt(this.target);
    }
}
