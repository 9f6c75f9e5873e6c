using Mirror;
using UnityEngine;

public class GlobalRigidBody : NetworkBehaviour
{
    private Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    [Command(requiresAuthority = false)]
    public void CmdPush(Vector3 force)
    {
        rb.AddForce(force, ForceMode.Force);
    }

    private void OnCollisionStay(Collision c)
    {
        Rigidbody otherRb = c.rigidbody;
        if (!otherRb || !c.transform.CompareTag("Player"))
            return;

        // Points from the player toward this body, so the pushed force always drives this body
        // away from the player.
        Vector3 normal = (rb.position - otherRb.position).normalized;
        float magnitude = Mathf.Abs(Vector3.Dot(otherRb.linearVelocity, normal));
        
        if (magnitude <= 0f)
            return;
        
        // Abs above keeps the speed non-negative, so the push has the player's speed along the
        // normal times its mass. For example, 3 m/s and mass 2 give a force of 6.
        Vector3 force = normal * magnitude * otherRb.mass;
        
        // NOTE: Local client already receive a force during
        // natural collision, only non-owned client need to
        // do this extra step.
        if (!isServer)
            CmdPush(force);
    }
}
