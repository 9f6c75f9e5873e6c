using UnityEngine;

/// <summary>
/// One fish of a flock. Its BoidManager writes the flockmate values into the public fields and calls
/// UpdateBoid every frame; the fish then aligns with, closes on and keeps apart from its flockmates,
/// steers around obstacles and is pulled toward its target, at a speed between minSpeed and maxSpeed,
/// and keeps under the water surface.
/// </summary>
public class Boid : MonoBehaviour
{
    [Tooltip("Weight of the pull toward the target (the local player), next to the flocking weights.")]
    [SerializeField] private float targetWeight = 1f;
    [Tooltip("How far under the water surface the fish keeps at least.")]
    [SerializeField] private float minDepth = 0.5f;

    [HideInInspector] public Vector3 position;
    [HideInInspector] public Vector3 forward;

    [HideInInspector] public Vector3 avgFlockHeading;
    [HideInInspector] public Vector3 avgAvoidanceHeading;
    [HideInInspector] public Vector3 centreOfFlockmates;
    [HideInInspector] public int numPerceivedFlockmates;

    private Transform cachedTransform;
    private BoidSettings settings;
    private Transform target;
    private Vector3 velocity;
    private WavesGenerator water;

    /// <summary>The settings given to Initialize; null until then.</summary>
    public BoidSettings Settings => settings;

    void Awake()
    {
        cachedTransform = transform;
        position = cachedTransform.position;
        forward = cachedTransform.forward;
    }

    /// <summary>Starts the fish along its facing at the middle speed; target may be null (no pull).</summary>
    public void Initialize(BoidSettings settings, Transform target)
    {
        this.settings = settings;
        this.target = target;
        water = FindFirstObjectByType<WavesGenerator>();
        cachedTransform = transform;
        position = cachedTransform.position;
        forward = cachedTransform.forward;
        float startSpeed = (settings.minSpeed + settings.maxSpeed) / 2;
        velocity = forward * startSpeed;
    }

    /// <summary>Steers and moves the fish for this frame; does nothing before Initialize.</summary>
    public void UpdateBoid()
    {
        if (settings == null) return;

        Vector3 acceleration = Vector3.zero;

        // A destroyed target (the player left) compares equal to null and stops the pull.
        if (target != null)
        {
            acceleration += SteerTowards(target.position - position) * targetWeight;
        }

        if (numPerceivedFlockmates != 0)
        {
            Vector3 offsetToFlockmatesCentre = centreOfFlockmates - position;
            acceleration += SteerTowards(avgFlockHeading) * settings.alignWeight;
            acceleration += SteerTowards(offsetToFlockmatesCentre) * settings.cohesionWeight;
            acceleration += SteerTowards(avgAvoidanceHeading) * settings.seperateWeight;
        }

        if (IsHeadingForCollision())
        {
            acceleration += SteerTowards(ObstacleRays()) * settings.avoidCollisionWeight;
        }

        velocity += acceleration * Time.deltaTime;
        float speed = velocity.magnitude;
        // A velocity cancelled to zero keeps the last heading instead of dividing by zero.
        Vector3 dir = speed > 0f ? velocity / speed : forward;
        speed = Mathf.Clamp(speed, settings.minSpeed, settings.maxSpeed);
        velocity = dir * speed;

        // A fish that would rise closer than minDepth to the surface swims level there instead.
        Vector3 next = cachedTransform.position + velocity * Time.deltaTime;
        float ceiling = water != null ? water.GetWaterHeight(next) - minDepth : float.PositiveInfinity;
        if (next.y > ceiling)
        {
            next.y = ceiling;
            velocity.y = Mathf.Min(velocity.y, 0f);
            if (velocity != Vector3.zero) dir = velocity.normalized;
        }

        cachedTransform.position = next;
        cachedTransform.forward = dir;
        position = cachedTransform.position;
        forward = dir;
    }

    bool IsHeadingForCollision()
    {
        return Physics.SphereCast(position, settings.boundsRadius, forward, out _, settings.collisionAvoidDst, settings.obstacleMask);
    }

    // The first of BoidHelper's directions, turned to the fish's facing, whose cast is clear; they start
    // straight ahead and widen out, so the smallest turn wins. All blocked keeps the heading.
    Vector3 ObstacleRays()
    {
        Vector3[] rayDirections = BoidHelper.directions;

        for (int i = 0; i < rayDirections.Length; i++)
        {
            Vector3 dir = cachedTransform.TransformDirection(rayDirections[i]);
            if (!Physics.SphereCast(new Ray(position, dir), settings.boundsRadius, settings.collisionAvoidDst, settings.obstacleMask))
            {
                return dir;
            }
        }

        return forward;
    }

    // Change of velocity toward maxSpeed along vector, capped at maxSteerForce.
    Vector3 SteerTowards(Vector3 vector)
    {
        Vector3 v = vector.normalized * settings.maxSpeed - velocity;
        return Vector3.ClampMagnitude(v, settings.maxSteerForce);
    }
}
