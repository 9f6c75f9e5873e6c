using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public Transform target; // The object the camera should follow
    public Vector3 offset;   // Distance between the camera and target
    public float smoothSpeed = 5f;

    void LateUpdate()
    {
        if (target == null) return; // Safety check if no target is assigned

        // Follow the target on X and Z, keep the offset's Y as a fixed height
        Vector3 desiredPosition = new Vector3(
            target.position.x + offset.x,
            offset.y,
            target.position.z + offset.z
        );

        // Vector3.Lerp clamps its factor to 1, so smoothSpeed 5 at 60 fps closes about 8% of the
        // remaining gap each frame.
        transform.position = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed * Time.deltaTime);
    }
}
