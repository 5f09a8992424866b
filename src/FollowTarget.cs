/*
 * Each LateUpdate places this object at distance behind the target along the target's yaw plus
 * lookAtAngle, at the target's height plus height, then turns it to look at the target. The move
 * is immediate, with no easing. While the target is unset, the object stays where it is.
 */
using UnityEngine;

[ExecuteInEditMode, AddComponentMenu("Camera-Control/Follow Target")]
public class FollowTarget : MonoBehaviour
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
       
        float wantedRotationAngle = this.target.eulerAngles.y + this.lookAtAngle;
        float wantedHeight = this.target.position.y + this.height;
        float y = base.transform.position.y;
        y = wantedHeight;
        Quaternion rotation = Quaternion.Euler(0f, wantedRotationAngle, 0f);
        Vector3 position = this.target.position;
        // Subtracts the rotated forward vector to step behind the target. Example: target at the
        // origin, target yaw 0, lookAtAngle 0, distance 2.75 gives x 0, z -2.75, and height then
        // sets y.
        position -= (rotation * Vector3.forward) * this.distance;
        position.y = y;
        base.transform.position = position;
        base.transform.LookAt(this.target);
    }
}
