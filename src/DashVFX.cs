using UnityEngine;

/// <summary>
/// The burst shown where a dash starts, facing the way it goes; played for the dashing player and, through
/// Sword's Rpc, for the others.
/// </summary>
public class DashVFX : MonoBehaviour
{
    public void PlayDashVFX(Vector3 position, Vector3 direction)
    {
        transform.position = position;
        if (direction != Vector3.zero)
        {
            transform.rotation = Quaternion.LookRotation(direction);
        }
        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.Clear();
            particles.Play();
        }
    }
}
