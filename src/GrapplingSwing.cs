using Mirror;
using UnityEngine;

public class GrapplingSwing : NetworkBehaviour
{
    [Header("Swing Settings")]
    public float springForce = 10f;
    public float damper = 4f;
    public float minDistance = 2f;

    private SpringJoint joint;
    private Rigidbody rb;
    private GameObject currentAnchor;

    public bool IsHooked => joint != null;

    void Awake()
    {
        // Cache the rigidbody now so it's ready when we hook
        rb = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Applies a spring joint. If the server provides a target Rigidbody the joint will
    /// connect to it so the rope tracks the object as it moves. Otherwise it falls back
    /// to creating a kinematic anchor at the world point (static case).
    /// </summary>
    public void ApplyHook(Vector3 hookedPoint, Rigidbody targetRb)
    {
        // Physics is applied only on the owning client; other clients get the RPC but do not add a
        // joint.
        if (!isOwned) return;

        // Clears any earlier joint and anchor so hooking again never stacks joints.
        CleanupJoint();

        // Calculate how far the player is (for momentum scaling)
        float distance = Vector3.Distance(transform.position, hookedPoint);

        // Calculate direction from player to hook point
        Vector3 directionToHook = (hookedPoint - transform.position).normalized;

        // Apply an instant "pull" force to get momentum moving. 
        // A velocity of 3-8 feels good for a "snappy" launch.
        float initialVelocityMagnitude = Mathf.Lerp(8f, 3f, Mathf.Clamp01(distance / 10f));
        rb.AddForce(directionToHook * initialVelocityMagnitude, ForceMode.Impulse);

        joint = gameObject.AddComponent<SpringJoint>();
        joint.autoConfigureConnectedAnchor = false;

        // If the player is on a moving platform/boat, don't parent them during a grapple —
        // detach so the player is free to swing.
        PlayerBoatFollower follower = GetComponent<PlayerBoatFollower>();
        // Assumes a PlayerBoatFollower on the same object; if it is missing this line throws.
        if (follower.IsOnBoat)
        {
            follower.ClearBoatParent();
        }

        if (targetRb != null)
        {
            // Connect to the other rigidbody and convert the world hit point into that object's local space
            joint.connectedBody = targetRb;
            joint.connectedAnchor = targetRb.transform.InverseTransformPoint(hookedPoint);
        }
        else
        {
            // Create a temporary kinematic anchor at the world point for static hits
            currentAnchor = new GameObject("GrapplingAnchor");
            currentAnchor.transform.position = hookedPoint;
            Rigidbody anchorRb = currentAnchor.AddComponent<Rigidbody>();
            anchorRb.isKinematic = true;

            joint.connectedBody = anchorRb;
            joint.connectedAnchor = Vector3.zero;
        }

        // Adjust force based on distance: closer = stiffer
        float dynamicForce = Mathf.Lerp(springForce * 3f, springForce, Mathf.Clamp01(distance / 10f));

        // With both limits at zero the spring keeps pulling toward the anchor, so the rope only
        // shortens.
        joint.maxDistance = 0f;
        joint.minDistance = 0f; // Allow rope to shorten
        joint.spring = dynamicForce;
        joint.damper = damper;
        joint.massScale = 4.5f;
    }
    
    public void RemoveHook()
    {
        if (!isOwned) return;

        if (joint != null && rb != null)
        {
            // 1. Get the current velocity from the hook swing
            Vector3 currentVelocity = rb.linearVelocity; 
    
            // 2. Flatten the Y axis to get horizontal "Forward" momentum
            // This ensures even if they were swinging down, they leap out horizontally
            Vector3 horizontalDirection = new Vector3(currentVelocity.x, 0, currentVelocity.z).normalized;
    
            // 3. Calculate a "Jump" force based on how fast they were swinging
            float jumpSpeed = currentVelocity.magnitude * 0.5f; // 50% of swing speed becomes jump
    
            // 4. Apply the impulse
            rb.AddForce(horizontalDirection * jumpSpeed, ForceMode.Impulse);

            var player = GetComponent<Player>();
            if (player != null)
            {
                player.OnGrappleReleased();
            }
        }
        
        CleanupJoint();
    }

    private void CleanupJoint()
    {
        if (joint != null)
        {
            if (currentAnchor != null) Destroy(currentAnchor);
            // Removed at once so that IsHooked and a new AddComponent in the same frame never see
            // the old joint.
            DestroyImmediate(joint);
            joint = null;
        }
    }
}
