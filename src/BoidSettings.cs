using UnityEngine;

/// <summary>
/// Tuning shared by a flock: speeds, steering weights, the neighbour radii and the obstacle casts. Used by
/// the fish boids (Boid, BoidManager) and the seagulls (BoidSeagull, SeagullBoidManager).
/// </summary>
[CreateAssetMenu(fileName = "BoidSettings", menuName = "Data/BoidSettings")]
public class BoidSettings : ScriptableObject
{
    [Header("Speed")]
    public float minSpeed = 2f;
    public float maxSpeed = 5f;
    [Tooltip("Largest change of velocity one steering force may ask for.")]
    public float maxSteerForce = 3f;

    [Header("Neighbours")]
    [Tooltip("Other boids within this distance are flockmates: they are aligned with and drawn to.")]
    public float perceptionRadius = 2.5f;
    [Tooltip("Flockmates within this distance are pushed away from.")]
    public float avoidanceRadius = 1f;

    [Header("Weights")]
    public float alignWeight = 1f;
    public float cohesionWeight = 1f;
    public float seperateWeight = 1f;
    public float avoidCollisionWeight = 10f;

    [Header("Collisions")]
    [Tooltip("Layers the boids steer around.")]
    public LayerMask obstacleMask;
    [Tooltip("Radius of the sphere cast ahead of a boid: about the boid's size.")]
    public float boundsRadius = 0.27f;
    [Tooltip("How far ahead the sphere casts look for obstacles.")]
    public float collisionAvoidDst = 5f;
}
