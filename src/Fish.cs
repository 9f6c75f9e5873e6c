/*
 * Drives a fish that circles a roaming center below the water surface and flees when the closest
 * player comes within detectionRadius. DetectPlayer chooses the state and destroys the fish beyond
 * despawnDistance. UpdateBehavior hands off to Roam or Flee. Each of those builds a target point,
 * sets its height through ApplyRandomDepth and tests it with DetectObstacle. MoveTowards then
 * steps toward that point, steering around walls and clamping height between the ground and the
 * water surface.
 */
using UnityEngine;

public class Fish : SeaCreature
{
    public float roamSpeed = 2f;
    public float fleeSpeed = 6f;
    public float rotationSpeed = 3f;
    public float roamRadius = 10f;
    public float roamDepth = -5f;
    public float fleeDistance = 15f;
    public float safeDistance = 20f;

    public LayerMask groundLayer;
    public LayerMask wallLayer;
    public float offsetFromGround = 1f;
    public float obstacleDetectionDistance = 3f;

    [SerializeField] private float despawnDistance = 80f;
    /// <summary>
    /// minDepth is the shallower bound and maxDepth the deeper one, both relative to water height,
    /// so the defaults allow offsets from -8 to -2.
    /// </summary>
    [SerializeField] private float minDepth = -2f;
    [SerializeField] private float maxDepth = -8f;
    [SerializeField] private float depthChangeInterval = 3f;
    private float currentDepthOffset;
    private float targetDepthOffset;
    private float depthChangeTimer;

    private enum FishState { Roaming, Fleeing }

    private FishState currentState = FishState.Roaming;
    private Vector3 roamCenter;
    private float roamAngle;
    private Vector3 targetPoint;
    private Vector3 fleeDirection;

    protected override void OnCreatureStart()
    {
        roamAngle = Random.Range(0f, Mathf.PI * 2f);
        roamCenter = transform.position;

        currentDepthOffset = Random.Range(maxDepth, minDepth);
        targetDepthOffset = currentDepthOffset;

         if (wavesGenerator != null)
        {
        float initialHeight = wavesGenerator.GetWaterHeight(roamCenter);
        roamCenter.y = initialHeight + currentDepthOffset;
        }
    }

    /// <summary>
    /// Returns point with y set to the local water height plus a drifting offset; without a waves
    /// generator, point comes back unchanged. The timer and easing advance on every call, so a
    /// frame that calls this several times, as Roam and Flee can, moves the depth several steps.
    /// </summary>
    private Vector3 ApplyRandomDepth(Vector3 point)
    {
        depthChangeTimer += Time.deltaTime;
        if (depthChangeTimer >= depthChangeInterval)
        {
            // The upper bound is capped at -0.5, so a new target stays at least half a unit under
            // the surface even if minDepth is set higher.
            targetDepthOffset = Random.Range(maxDepth, Mathf.Min(minDepth, -0.5f));
            depthChangeTimer = 0f;
        }
        // A factor of deltaTime*0.5 closes about 0.8% of the remaining gap per call at 60 fps, so
        // depth glides rather than jumps.
        currentDepthOffset = Mathf.Lerp(currentDepthOffset, targetDepthOffset, Time.deltaTime * 0.5f);
        if (wavesGenerator != null)
        {
            float waterHeight = wavesGenerator.GetWaterHeight(point);
            point.y = waterHeight + currentDepthOffset;
        }
        return point;
    }

    protected override void DetectPlayer()
    {
        Player closestPlayer = FindClosestPlayer();
        
        if (closestPlayer != null)
        {
            float distanceToClosest = GetDistanceToPlayer(closestPlayer.transform);
            if (distanceToClosest > despawnDistance)
            {
                Destroy(gameObject);
                return;
            }
            if (distanceToClosest <= detectionRadius)
            {
                player = closestPlayer.transform;
                isChasing = false;
                
                if (currentState != FishState.Fleeing)
                {
                    currentState = FishState.Fleeing;
                    fleeDirection = (transform.position - player.position).normalized;
                }
            }
            else if (distanceToClosest > safeDistance && currentState == FishState.Fleeing)
            {
                // Reached only beyond safeDistance. Between detectionRadius and safeDistance the
                // state is kept, so a fleeing fish keeps fleeing until the gap widens past 20
                // units by default.
                currentState = FishState.Roaming;
                player = null;
            }
        }
        else if (currentState == FishState.Fleeing)
        {
            currentState = FishState.Roaming;
            player = null;
        }
    }

    protected override void UpdateBehavior()
    {
        switch (currentState)
        {
            case FishState.Roaming:
                Roam();
                break;
            case FishState.Fleeing:
                Flee();
                break;
        }
    }

    private void Roam()
    {
        // An angular step of roamSpeed/roamRadius makes the speed along the circle equal
        // roamSpeed. With 2 and 10 that is 0.2 rad/s, about 31 s per lap.
        roamAngle += Time.deltaTime * (roamSpeed / roamRadius);
        
        Vector3 offset = new Vector3(Mathf.Cos(roamAngle) * roamRadius, 0, Mathf.Sin(roamAngle) * roamRadius);
        targetPoint = roamCenter + offset;
        targetPoint = ApplyRandomDepth(targetPoint);

        RaycastHit hit;
        // The ray starts 50 units above the target and reaches 100 units down. A target below
        // ground plus offsetFromGround is lifted 2 units above that minimum.
        if (Physics.Raycast(new Vector3(targetPoint.x, targetPoint.y + 50f, targetPoint.z), Vector3.down, out hit, 100f, groundLayer))
        {
            float minHeight = hit.point.y + offsetFromGround;
            if (targetPoint.y < minHeight)
            {
                targetPoint.y = minHeight + 2f;
            }
        }

        if (DetectObstacle(targetPoint))
        {
            // A blocked target skips a quarter turn along the circle. 30% of the time it also
            // recenters the circle within half a radius of the fish on x and z.
            roamAngle += Mathf.PI / 2f;
            
            if (Random.value < 0.3f)
            {
                Vector3 newCenter = transform.position + new Vector3(
                    Random.Range(-roamRadius * 0.5f, roamRadius * 0.5f),
                    0,
                    Random.Range(-roamRadius * 0.5f, roamRadius * 0.5f)
                );
                newCenter = ApplyRandomDepth(newCenter);
                roamCenter = newCenter;
            }
        }
        MoveTowards(targetPoint, roamSpeed);
        // About a 0.1% chance per call moves the circle center to the fish's x and z. Its y stays
        // 0 unless a waves generator exists.
        if (Random.value < 0.001f)
        {
            Vector3 newCenter = new Vector3(transform.position.x, 0, transform.position.z);
            newCenter = ApplyRandomDepth(newCenter);
            roamCenter = newCenter;
        }
    }

    private void Flee()
    {
        if (player == null)
        {
            currentState = FishState.Roaming;
            return;
        }

        // The target is fleeDistance straight away from the player. If that is blocked, 60 degrees
        // to one side is tried, then 60 to the other, and the last choice is used even if it is
        // also blocked.
        fleeDirection = (transform.position - player.position).normalized;
        targetPoint = transform.position + fleeDirection * fleeDistance;
        targetPoint = ApplyRandomDepth(targetPoint);

        if (DetectObstacle(targetPoint))
        {
            Vector3 alternative1 = Quaternion.Euler(0, 60, 0) * fleeDirection;
            targetPoint = transform.position + alternative1 * fleeDistance;
            targetPoint = ApplyRandomDepth(targetPoint);
            
            if (DetectObstacle(targetPoint))
            {
                alternative1 = Quaternion.Euler(0, -60, 0) * fleeDirection;
                targetPoint = transform.position + alternative1 * fleeDistance;
                targetPoint = ApplyRandomDepth(targetPoint);
            }
        }

        MoveTowards(targetPoint, fleeSpeed);
    }

    /// <summary>
    /// True when a wall ray toward the target hits within the shorter of the target distance and
    /// obstacleDetectionDistance. Also true when either ray 30 degrees to each side hits within 70%
    /// of obstacleDetectionDistance.
    /// </summary>
    private bool DetectObstacle(Vector3 target)
    {
        Vector3 direction = (target - transform.position).normalized;
        float distance = Vector3.Distance(transform.position, target);

        if (Physics.Raycast(transform.position, direction, Mathf.Min(distance, obstacleDetectionDistance), wallLayer))
        {
            return true;
        }

        Vector3 leftDirection = Quaternion.Euler(0, 30, 0) * direction;
        Vector3 rightDirection = Quaternion.Euler(0, -30, 0) * direction;
        
        if (Physics.Raycast(transform.position, leftDirection, obstacleDetectionDistance * 0.7f, wallLayer) ||
            Physics.Raycast(transform.position, rightDirection, obstacleDetectionDistance * 0.7f, wallLayer))
        {
            return true;
        }

        return false;
    }

    private void MoveTowards(Vector3 target, float speed)
    {
        Vector3 direction = (target - transform.position).normalized;

        // A wall within 2 units ahead makes the fish try 45 degrees to one side, then the other.
        // If both are blocked it reverses along its current facing.
        if (Physics.Raycast(transform.position, direction, 2f, wallLayer))
        {
            Vector3 leftTest = Quaternion.Euler(0, 45, 0) * direction;
            if (!Physics.Raycast(transform.position, leftTest, 2f, wallLayer))
            {
                direction = leftTest;
            }
            else
            {
                Vector3 rightTest = Quaternion.Euler(0, -45, 0) * direction;
                if (!Physics.Raycast(transform.position, rightTest, 2f, wallLayer))
                {
                    direction = rightTest;
                }
                else
                {
                    direction = -transform.forward;
                }
            }
        }

        // If a downward-tilted probe meets wall or ground within 2 units, an upward tilt of 0.3 is
        // added before renormalizing, so the fish climbs over slopes.
        Vector3 probeDirection = direction + Vector3.down * 0.5f;
        if (Physics.Raycast(transform.position, probeDirection.normalized, 2f, wallLayer | groundLayer))
        {
            direction = (direction + Vector3.up * 0.3f).normalized;
        }

        transform.position += direction * speed * Time.deltaTime;

        if (direction != Vector3.zero)
        {
            Quaternion targetRotation = Quaternion.LookRotation(direction);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
        }

        float oscillation = Mathf.Sin(Time.time * 3f) * 0.3f;
        // The oscillation is multiplied by deltaTime, so the per-frame bob is at most
        // 0.3*deltaTime, about 0.005 at 60 fps.
        float targetDepth = transform.position.y + (oscillation * Time.deltaTime);


        RaycastHit groundHit;
        if (Physics.Raycast(transform.position, Vector3.down, out groundHit, 50f, groundLayer))
        {
            float minCreatureHeight = groundHit.point.y + offsetFromGround + 1f;
            targetDepth = Mathf.Max(targetDepth, minCreatureHeight);
        }

        // The water cap is applied after the ground floor, so where they conflict the fish stays
        // 0.5 under the surface. For example, ground at -10 and water at 0 give a height range of
        // -8 to -0.5 with default offsets.
        if (wavesGenerator != null)
        {
            float waterHeight = wavesGenerator.GetWaterHeight(transform.position);
            targetDepth = Mathf.Min(targetDepth, waterHeight - 0.5f);
        }

        transform.position = new Vector3(transform.position.x, targetDepth, transform.position.z);
    }

    protected override void OnCreatureEnd()
    {
    }

    private void OnDrawGizmos()
    {
        if (currentState == FishState.Fleeing)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(transform.position, transform.position + fleeDirection * 5f);
        }

        Gizmos.color = Color.blue;
        Vector3 forward = transform.forward;
        Gizmos.DrawLine(transform.position, transform.position + forward * obstacleDetectionDistance);
        
        Vector3 left = Quaternion.Euler(0, 30, 0) * forward;
        Vector3 right = Quaternion.Euler(0, -30, 0) * forward;
        Gizmos.DrawLine(transform.position, transform.position + left * obstacleDetectionDistance * 0.7f);
        Gizmos.DrawLine(transform.position, transform.position + right * obstacleDetectionDistance * 0.7f);
    }
}
