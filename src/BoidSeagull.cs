/*
 * Steers one seagull. Initialize must run first, because it sets the settings, the spline link and
 * the starting velocity. Each UpdateBoid call, made every frame by SeagullBoidManager, moves a
 * parameter t back and forth along the parent spline. The gull steers toward a point high above
 * the spline just ahead, adds alignment, cohesion and separation from the flock fields the manager
 * writes, and turns away from obstacles found by sphere casts. Speed is held between minSpeed and
 * maxSpeed.
 */
using UnityEngine;
using UnityEngine.Splines;

public class BoidSeagull : MonoBehaviour
{
    /// <summary>
    /// Read by SeagullBoidManager to fill the GPU buffer.
    /// </summary>
    [HideInInspector]public Vector3 position;
    [HideInInspector]public Vector3 forward;

    /// <summary>
    /// Written by SeagullBoidManager after each compute pass, which happens every 20 frames, so
    /// these fields can be stale in between.
    /// </summary>
    [HideInInspector]public Vector3 avgFlockHeading;
    [HideInInspector]public Vector3 avgAvoidanceHeading;
    [HideInInspector]public Vector3 centreOfFlockmates;
    [HideInInspector]public int numPerceivedFlockmates;

    Transform cachedTransform;
    private SplineContainer spline;
    private BoidSettings settings;
    private float splineLength;
    /// <summary>
    /// Either +1 or -1; it flips at the ends of the spline so that t moves back and forth.
    /// </summary>
    private float direction = 1f;
    private Vector3 velocity;

    private float t;

    void Awake()
    {
        cachedTransform = transform;
    }

    public void Initialize(BoidSettings settings)
    {
        this.settings = settings;
        spline = GetComponentInParent<SplineContainer>();
        // Falls back to 1 when there is no spline; UpdateBoid then skips spline steering
        // altogether.
        splineLength = spline != null ? spline.CalculateLength() : 1f;
        position = transform.position;
        forward = transform.forward;
        // Starts at the midpoint of the speed range: minSpeed 2 and maxSpeed 6 give 4.
        float startSpeed = (settings.minSpeed + settings.maxSpeed) / 2;
        velocity = transform.forward * startSpeed;

        // A coarse search over 21 samples, so t starts within 0.05 of the true nearest point.
        t = GetNearestT(position, 20);
    }

    public void UpdateBoid()
    {
        Vector3 acceleration = Vector3.zero;

        if (spline != null)
        {
            // Advances t at minSpeed world units per second along the spline: minSpeed 5 on a
            // 500-unit spline gives 0.01 per second, or 100 s from end to end.
            t += direction * (settings.minSpeed / splineLength) * Time.deltaTime;
            if (t >= 1f)
            {
                t = 1f;
                direction = -1f;
            }
            else if (t <= 0f)
            {
                t = 0f;
                direction = 1f;
            }

            // Looks 2% of the spline ahead in the direction of travel; clamping keeps the value
            // inside [0, 1] at the ends.
            float lookAheadT = Mathf.Clamp01(t + direction * 0.02f);
            Vector3 targetPoint = spline.EvaluatePosition(lookAheadT);
            targetPoint.y += 50;
            Vector3 moveDir = spline.EvaluateTangent(t) * direction;
            Vector3 toTarget = targetPoint - position;
            // These weights of 3 and 1.5 are fixed here and do not come from the settings.
            Vector3 steerTowardsTarget = SteerTowards(toTarget) * 3f;
            Vector3 steerTowardsDir = SteerTowards(moveDir) * 1.5f;

            acceleration += steerTowardsTarget;
            acceleration += steerTowardsDir;
        }

        // Flock forces apply only when the last compute pass found neighbours.
        if (numPerceivedFlockmates != 0)
        {
            Vector3 offsetToFlockmatesCentre = (centreOfFlockmates - position);
            var alignmentForce = SteerTowards(avgFlockHeading) * settings.alignWeight;
            var cohesionForce = SteerTowards(offsetToFlockmatesCentre) * settings.cohesionWeight;
            var seperationForce = SteerTowards(avgAvoidanceHeading) * settings.seperateWeight;

            acceleration += alignmentForce;
            acceleration += cohesionForce;
            acceleration += seperationForce;
        }

        if (IsHeadingForCollision())
        {
            Vector3 collisionAvoidDir = ObstacleRays();
            Vector3 collisionAvoidForce = SteerTowards(collisionAvoidDir) * settings.avoidCollisionWeight;
            acceleration += collisionAvoidForce;
        }

        velocity += acceleration * Time.deltaTime;
        // The direction is taken before clamping, so only the length changes: a speed of 10 with
        // maxSpeed 6 becomes 6 in the same direction.
        float speed = velocity.magnitude;
        Vector3 dir = velocity / speed;
        speed = Mathf.Clamp(speed, settings.minSpeed, settings.maxSpeed);
        velocity = dir * speed;

        cachedTransform.position += velocity * Time.deltaTime;
        cachedTransform.forward = dir;
        position = cachedTransform.position;
        forward = dir;
    }

    bool IsHeadingForCollision()
    {
        RaycastHit hit;
        // Sweeps a sphere of radius boundsRadius along forward, up to collisionAvoidDst, against
        // obstacleMask.
        if (Physics.SphereCast(position, settings.boundsRadius, forward, out hit, settings.collisionAvoidDst, settings.obstacleMask))
        {
            return true;
        }
        else { return false; }
    }

    Vector3 ObstacleRays()
    {
        // Tries BoidHelper.directions in array order, converted to world space, and returns the
        // first clear one; if all are blocked, it keeps the current forward.
        Vector3[] rayDirections = BoidHelper.directions;

        for (int i = 0; i < rayDirections.Length; i++)
        {
            Vector3 dir = cachedTransform.TransformDirection(rayDirections[i]);
            Ray ray = new Ray(position, dir);
            if (!Physics.SphereCast(ray, settings.boundsRadius, settings.collisionAvoidDst, settings.obstacleMask))
            {
                return dir;
            }
        }

        return forward;
    }

    Vector3 SteerTowards(Vector3 vector)
    {
        // The desired velocity at maxSpeed minus the current velocity, capped at maxSteerForce, so
        // no single force can turn the gull instantly.
        Vector3 v = vector.normalized * settings.maxSpeed - velocity;
        return Vector3.ClampMagnitude(v, settings.maxSteerForce);
    }

    float GetNearestT(Vector3 pos, int resolution = 20)
    {
        float bestT = 0f;
        float closestDistSqr = float.MaxValue;
        if (spline == null) {

            Debug.LogWarning($"Spline was null on {transform.parent.name}");
            return 0f;
        }
        // Samples resolution + 1 evenly spaced values (0, 0.05, …, 1 for 20); on a tie, the
        // earlier t wins.
        for (int i = 0; i <= resolution; i++)
        {
            float t = (float)i / resolution;
            Vector3 splinePoint = spline.EvaluatePosition(t);
            float distSqr = (pos - splinePoint).sqrMagnitude;

            if (distSqr < closestDistSqr)
            {
                closestDistSqr = distSqr;
                bestT = t;
            }
        }

        return bestT;
    }
}
