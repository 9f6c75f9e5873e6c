/*
 * Drives an underwater predator as a four-state machine: it roams between random waypoints,
 * patrols by orbiting a detected swimmer, lunges to attack, then retreats before patrolling or
 * roaming again. DetectPlayer writes the inherited player and isChasing fields, and the state
 * methods read them to decide transitions. Every state except Attack moves through MoveTo, which
 * blends raycast obstacle avoidance into the heading and keeps the body between the sea floor and
 * half a unit below the wave surface. attackTimer counts down every update in all states, so the
 * attack cooldown keeps running during roaming and retreat.
 */
using Mirror;
using UnityEngine;

public class Shark : SeaCreature
{
    [Header("Roam")]
    [SerializeField] float roamSpeed = 2f;
    [SerializeField] float roamWaypointRadius = 20f;
    [SerializeField] float roamWaypointReach = 3f;
    [SerializeField] float roamMinDepth = -3f;
    [SerializeField] float roamMaxDepth = -12f;
    [SerializeField] float roamCurvature = 0.3f;
    [SerializeField] float roamCurveSpeed = 0.5f;

    [Header("Patrol (joueur détecté)")]
    [SerializeField] float patrolSpeed = 4f;
    [SerializeField] float patrolOrbitRadius = 12f;
    [SerializeField] float patrolOrbitSpeed = 0.4f;
    [SerializeField] float patrolDepthOffset = -2f;
    [SerializeField] float patrolDuration = 4f;

    [Header("Attaque")]
    [SerializeField] float attackSpeed = 10f;
    [SerializeField] float attackTriggerDist = 5f;
    [SerializeField] float attackHitDist = 2f;
    [SerializeField] float timeBetweenAttacks = 5f;

    [Header("Retreat")]
    [SerializeField] float retreatSpeed = 7f;
    [SerializeField] float retreatDistance = 14f;
    [SerializeField] float retreatCooldown = 3f;

    [Header("Rotation")]
    [SerializeField] float rotationSpeed = 2f;
    [SerializeField] float attackRotSpeed = 8f;

    [Header("Collision")]
    [SerializeField] float offsetFond = 1f;
    [SerializeField] float avoidDist = 5f;
    [SerializeField] float avoidanceForce = 3f;
    [SerializeField] float avoidSmoothSpeed = 5f;

    /// <summary>
    /// stuckThreshold is a fraction of the distance one frame at roamSpeed covers, not a distance
    /// in world units.
    /// </summary>
    [SerializeField] float stuckTimeout = 1.5f;
    [SerializeField] float stuckThreshold = 0.3f;

    /// <summary>
    /// solLayer masks the downward floor rays and murLayer the waypoint line-of-sight ray; most
    /// rays also include the Default layer.
    /// </summary>
    [SerializeField] LayerMask solLayer;
    [SerializeField] LayerMask murLayer;

    enum State { Roam, Patrol, Attack, Retreat }

    State currentState = State.Roam;

    Vector3 roamTarget;
    Vector3 roamCurveOffset;
    Vector3 retreatTarget;
    /// <summary>
    /// Smoothed avoidance offset that persists across frames, so steering away from walls ramps in
    /// and out instead of snapping.
    /// </summary>
    Vector3 avoidVelocity;

    float patrolAngle;
    float patrolTimer;
    float attackTimer;
    float retreatTimer;
    /// <summary>
    /// When true, the next entry into Patrol re-aims the orbit angle at the shark's current bearing
    /// from the player.
    /// </summary>
    bool firstPatrol = true;

    float stuckTimer = 0f;
    float roamCurveTimer;

    bool hasHitThisAttack = false;

    /// <summary>
    /// Position at the end of the previous CheckStuck call, used to measure movement per frame.
    /// </summary>
    Vector3 lastPos;

    protected override void OnCreatureStart()
    {
        // Swimming is driven by writing the transform directly, so gravity is turned off and
        // physics rotation is frozen to keep collisions from tipping the body.
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.useGravity = false;
            rb.linearDamping = 3f;
            rb.angularDamping = 5f;
            rb.constraints =
                RigidbodyConstraints.FreezeRotationX |
                RigidbodyConstraints.FreezeRotationY |
                RigidbodyConstraints.FreezeRotationZ;
        }

        // Starting the cooldown full means the first attack can happen no sooner than
        // timeBetweenAttacks seconds after spawn.
        attackTimer = timeBetweenAttacks;
        roamTarget = PickRoamWaypoint();
        roamCurveOffset = Vector3.zero;
    }

    protected override void OnCreatureEnd() { }

    /// <summary>
    /// Only a player who is below the local wave height, with a 0.1 margin, and not on a boat is
    /// chased; in every other case both fields are cleared, so leaving the water ends the chase on
    /// the next check.
    /// </summary>
    protected override void DetectPlayer()
    {
        Player closest = FindClosestPlayer();
        if (closest != null)
        {
            // Ignore the player if they're on a boat
            PlayerBoatFollower follower = closest.GetComponent<PlayerBoatFollower>();
            if (follower != null && follower.IsOnBoat)
            {
                player = null;
                isChasing = false;
                return;
            }

            // With no wave generator the surface is taken as y = 0.
            float waterHeight = wavesGenerator != null
                ? wavesGenerator.GetWaterHeight(closest.transform.position)
                : 0f;

            if (closest.transform.position.y < waterHeight - 0.1f)
            {
                player = closest.transform;
                isChasing = true;
            }
            else
            {
                player = null;
                isChasing = false;
            }
        }
        else
        {
            player = null;
            isChasing = false;
        }
    }

    protected override void UpdateBehavior()
    {
        // Stuck detection runs before the state step, so a nudge and a new waypoint apply in the
        // same frame.
        CheckStuck();

        // No floor is applied, so the timer goes negative while waiting; the states only test for
        // <= 0.
        attackTimer -= Time.deltaTime;

        switch (currentState)
        {
            case State.Roam: DoRoam(); break;
            case State.Patrol: DoPatrol(); break;
            case State.Attack: DoAttack(); break;
            case State.Retreat: DoRetreat(); break;
        }
    }

    void DoRoam()
    {
        // Detection overrides roaming immediately, before any waypoint work.
        if (isChasing && player != null)
        {
            EnterPatrol();
            return;
        }

        float distToWaypoint = Vector3.Distance(transform.position, roamTarget);
        if (distToWaypoint < roamWaypointReach)
        {
            roamTarget = PickRoamWaypoint();
            roamCurveOffset = Vector3.zero;
        }

        // The sideways offset swings as a sine across the direction to the waypoint, so the path
        // weaves. For example, with roamCurvature 0.3 the aim point drifts up to 0.3 units to
        // either side.
        roamCurveTimer += Time.deltaTime * roamCurveSpeed;
        Vector3 toTarget = (roamTarget - transform.position).normalized;
        Vector3 lateral = Vector3.Cross(toTarget, Vector3.up);
        roamCurveOffset = lateral * Mathf.Sin(roamCurveTimer) * roamCurvature;

        Vector3 curvedTarget = roamTarget + roamCurveOffset;
        MoveTo(curvedTarget, roamSpeed, true, rotationSpeed);
    }

    /// <summary>
    /// Tries up to 10 random points in a horizontal circle around the shark, sets a depth band for
    /// each, and accepts the first one with no wall between it and the shark. If all 10 fail, the
    /// last candidate is returned anyway.
    /// </summary>
    Vector3 PickRoamWaypoint()
    {
        Vector3 result = transform.position;
        bool found = false;
        int tries = 0;

        while (!found && tries < 10)
        {
            tries++;
            Vector2 r = Random.insideUnitCircle * roamWaypointRadius;
            result = transform.position + new Vector3(r.x, 0f, r.y);

            if (wavesGenerator != null)
            {
                float waterH = wavesGenerator.GetWaterHeight(result);
                // Without a floor hit, the floor is assumed 100 units below the surface.
                float floorY = waterH - 100f;

                if (Physics.Raycast(new Vector3(result.x, waterH, result.z),
                        Vector3.down, out RaycastHit fhit, 500f, solLayer | LayerMask.GetMask("Default")))
                {
                    floorY = fhit.point.y + offsetFond + 2f;
                }

                // Worked example with water at 0 and the floor hit at -8 (floorY -5): min =
                // max(-12, -5) = -5 and max = max(-3, -5) = -3, so y is drawn from -5 to -3. In
                // shallow water, with floorY -1, both bounds become -1, capped at -0.5.
                float fixedMinY = Mathf.Max(waterH + roamMaxDepth, floorY);
                float fixedMaxY = Mathf.Max(waterH + roamMinDepth, floorY);

                // Make sure fixedMaxY stays below the water surface
                fixedMaxY = Mathf.Min(fixedMaxY, waterH - 0.5f);
                // And fixedMinY <= fixedMaxY
                fixedMinY = Mathf.Min(fixedMinY, fixedMaxY);

                result.y = Random.Range(fixedMinY, fixedMaxY);
            }
            else
            {
                // Without waves, the height is only capped at -0.5, so the shark's current y
                // carries over.
                result.y = Mathf.Min(result.y, -0.5f);
            }

            // Line of sight from the current position; a blocked path rejects the candidate and
            // draws another.
            Vector3 dir = (result - transform.position);
            float dist = dir.magnitude;
            if (!Physics.Raycast(transform.position, dir.normalized,
                    dist, murLayer | LayerMask.GetMask("Default")))
            {
                found = true;
            }
        }

        // A random phase keeps the weave from starting on the same side after every new waypoint.
        roamCurveTimer = Random.Range(0f, Mathf.PI * 2f);
        return result;
    }

    void EnterPatrol()
    {
        currentState = State.Patrol;
        patrolTimer = 0f;

        if (firstPatrol)
        {
            // The angle is the bearing from the player to the shark, so the orbit point starts on
            // the shark's side of the player rather than across it.
            patrolAngle = Mathf.Atan2(
                transform.position.z - player.position.z,
                transform.position.x - player.position.x);
            firstPatrol = false;
        }
    }

    void DoPatrol()
    {
        if (!isChasing || player == null)
        {
            currentState = State.Roam;
            firstPatrol = true;
            return;
        }

        patrolTimer += Time.deltaTime;
        patrolAngle += patrolOrbitSpeed * Time.deltaTime;

        // Below 60% of the trigger distance (3 units with the defaults), the shark dives away at
        // 1.5 times patrol speed instead of orbiting. The dive point is placed 4 to 8 units under
        // the surface with the default depth offset.
        float dist = Vector3.Distance(transform.position, player.position);

        // Déjà très proche → plonge directement
        if (dist < attackTriggerDist * 0.6f)
        {
            Vector3 dirAway = (transform.position - player.position).normalized;
            Vector3 plongePoint = transform.position + dirAway * patrolOrbitRadius;
            plongePoint = ClampToWater(plongePoint, patrolDepthOffset - 2f, patrolDepthOffset - 6f);
            MoveTo(plongePoint, patrolSpeed * 1.5f, true, rotationSpeed);
            return;
        }

        // The orbit is kept at least 3 units outside the trigger distance. With the defaults that
        // is max(12, 8) = 12, so orbiting alone never reaches the attack range.
        float orbitR = Mathf.Max(patrolOrbitRadius, attackTriggerDist + 3f);
        float bellOscillation = Mathf.Sin(patrolAngle * 1.5f) * 1.5f;

        Vector3 offsetRaw = new Vector3(
            Mathf.Cos(patrolAngle) * orbitR,
            patrolDepthOffset + bellOscillation,
            Mathf.Sin(patrolAngle) * orbitR);

        Vector3 patrolPoint = player.position + offsetRaw;

        float waterY = wavesGenerator != null
            ? wavesGenerator.GetWaterHeight(patrolPoint) : 0f;
        // The orbit point is held at least 0.5 below the surface first, then raised above the
        // floor. The floor clamp wins when the two conflict.
        patrolPoint.y = Mathf.Min(patrolPoint.y, waterY - 0.5f);

        if (Physics.Raycast(new Vector3(patrolPoint.x, waterY, patrolPoint.z),
                Vector3.down, out RaycastHit hit, 500f, solLayer | LayerMask.GetMask("Default")))
        {
            patrolPoint.y = Mathf.Max(patrolPoint.y, hit.point.y + offsetFond + 2f);
        }

        // The attack starts either when the player is inside trigger range or after patrolDuration
        // seconds of orbiting, at any distance. Both cases require the cooldown to have run out,
        // and both reset the hit flag.
        if (dist <= attackTriggerDist && attackTimer <= 0f)
        {
            hasHitThisAttack = false;
            currentState = State.Attack;
        }
        else
        {
            MoveTo(patrolPoint, patrolSpeed, true, rotationSpeed);
            if (patrolTimer >= patrolDuration && attackTimer <= 0f)
            {
                hasHitThisAttack = false;
                currentState = State.Attack;
            }
        }
    }

    void DoAttack()
    {
        // Every exit from Attack clears the IsAttacking animator flag before changing state.
        Animator anim = GetComponentInChildren<Animator>();
        if (player == null) { if (anim != null) anim.SetBool("IsAttacking", false); currentState = State.Roam; return; }

        if (anim != null) anim.SetBool("IsAttacking", true);

        // Arrête l'attaque si le joueur monte en surface
        if (wavesGenerator != null)
        {
            // A player at or above the surface aborts the lunge. This retreat arms only half the
            // cooldown, so the next attack comes sooner than after a hit.
            float waterH = wavesGenerator.GetWaterHeight(player.position);
            if (player.position.y >= waterH - 0.1f)
            {
                attackTimer = timeBetweenAttacks * 0.5f;
                if (anim != null) anim.SetBool("IsAttacking", false);
                retreatTarget = transform.position - transform.forward * retreatDistance;
                retreatTarget = ClampToWater(retreatTarget, -2f, -8f);
                retreatTimer = 0f;
                currentState = State.Retreat;
                return;
            }
        }

        // Attack steers the transform directly with the faster attackRotSpeed and bypasses MoveTo,
        // so ray avoidance does not apply here.
        Vector3 dirToPlayer = (player.position - transform.position).normalized;
        if (dirToPlayer != Vector3.zero)
        {
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                Quaternion.LookRotation(dirToPlayer),
                attackRotSpeed * Time.deltaTime);
        }

        transform.position += transform.forward * attackSpeed * Time.deltaTime;

        // Descend jusqu'au fond sans passer à travers
        float floorY = transform.position.y;
        // The new height is raised to 1 unit above offsetFond over the floor, which is lower than
        // the 2 units MoveTo keeps, and then capped 0.5 under the water. The water cap is applied
        // last, so it wins.
        if (Physics.Raycast(transform.position, Vector3.down,
                out RaycastHit floorHit, 50f, solLayer | LayerMask.GetMask("Default")))
        {
            floorY = Mathf.Max(floorY, floorHit.point.y + offsetFond + 1f);
        }

        // Clamp sous l'eau
        if (wavesGenerator != null)
        {
            float waterH = wavesGenerator.GetWaterHeight(transform.position);
            floorY = Mathf.Min(floorY, waterH - 0.5f);
        }

        transform.position = new Vector3(transform.position.x, floorY, transform.position.z);

        // dirToPlayer was taken before the move, so a negative dot product means the lunge carried
        // the shark past the player.
        float distAfterMove = Vector3.Distance(transform.position, player.position);
        bool passedPlayer = Vector3.Dot(transform.forward, dirToPlayer) < 0f;

        if (!hasHitThisAttack)
        {
            // A hit counts within attackHitDist, or within three times that (6 units with the
            // defaults) once the shark has overshot. This keeps a fast pass through the player
            // from missing the hit.
            if (distAfterMove < attackHitDist ||
                (passedPlayer && distAfterMove < attackHitDist * 3f))
            {
                hasHitThisAttack = true;
                attackTimer = timeBetweenAttacks;
                retreatTarget = transform.position - transform.forward * retreatDistance;
                retreatTarget = ClampToWater(retreatTarget, -2f, -8f);
                retreatTimer = 0f;

                // Damage goes to whichever player is closest at the moment of the hit, found again
                // rather than taken from the tracked target.
                Player closest = FindClosestPlayer();
                if (closest != null)
                {
                    closest.hp -= 20f;
                    PlayHitVFX(closest.transform.position);
                }

                if (anim != null) anim.SetBool("IsAttacking", false);
                currentState = State.Retreat;
            }
        }
    }

    void DoRetreat()
    {
        retreatTimer += Time.deltaTime;

        // During the first 0.1 seconds, the retreat target is re-aimed directly away from the
        // player, replacing the behind-the-shark target set on the way in.
        if (retreatTimer < 0.1f && player != null)
        {
            Vector3 fleeDir = (transform.position - player.position).normalized;
            retreatTarget = transform.position + fleeDir * retreatDistance;
            retreatTarget = ClampToWater(retreatTarget, -2f, -8f);
        }

        MoveTo(retreatTarget, retreatSpeed, true, rotationSpeed);

        // Retreat ends within 3 units of the target or after retreatCooldown seconds, whichever
        // comes first.
        if (Vector3.Distance(transform.position, retreatTarget) < 3f ||
            retreatTimer >= retreatCooldown)
        {
            // Set false so returning to Patrol keeps the current orbit angle; back to Roam, the next
            // detection re-bearings the orbit, as in DoPatrol.
            firstPatrol = !(isChasing && player != null);
            currentState = (isChasing && player != null) ? State.Patrol : State.Roam;
            patrolTimer = 0f;
        }
    }

    void CheckStuck()
    {
        // Example with the defaults: at 50 fps the frame distance is 2 × 0.02 = 0.04, so moving
        // less than 0.012 units in a frame counts as stuck. After 1.5 seconds of that, the shark
        // is pushed back and up and given a new waypoint.
        float frameRoamDistance = roamSpeed * Time.deltaTime;
        if (Vector3.Distance(transform.position, lastPos) < stuckThreshold * frameRoamDistance)
        {
            stuckTimer += Time.deltaTime;
            if (stuckTimer >= stuckTimeout)
            {
                stuckTimer = 0f;
                Vector3 nudge = -transform.forward + Vector3.up * 0.5f;
                nudge += new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)) * 0.5f;
                transform.position += nudge.normalized * roamSpeed * 0.5f;
                roamTarget = PickRoamWaypoint();
            }
        }
        else
        {
            stuckTimer = 0f;
        }
        lastPos = transform.position;
    }

    /// <summary>
    /// Builds the heading from the target direction plus smoothed avoidance, limits its vertical
    /// part near the surface and the floor, moves, adds a small bob, and then re-clamps the height.
    /// Rotation eases toward the final heading at rotSpeed.
    /// </summary>
    void MoveTo(Vector3 target, float speed, bool clampWater, float rotSpeed)
    {
        Vector3 dir = (target - transform.position).normalized;

        // Évitement par raycasts
        Vector3 rayAvoid = ComputeAvoidance(dir);
        // Lerping toward the fresh avoidance vector rather than using it directly lets
        // avoidVelocity carry over between calls.
        avoidVelocity = Vector3.Lerp(avoidVelocity, rayAvoid, avoidSmoothSpeed * Time.deltaTime);
        dir = (dir + avoidVelocity).normalized;

        // Empêche de plonger au-dessus de l'eau
        if (clampWater && wavesGenerator != null)
        {
            float waterHeight = wavesGenerator.GetWaterHeight(transform.position);
            // A predicted step that would come within 0.5 of the surface loses any upward part of
            // the heading.
            float nextY = transform.position.y + dir.y * speed * Time.deltaTime;
            if (nextY > waterHeight - 0.5f)
            {
                dir.y = Mathf.Min(dir.y, 0f);
            }
        }

        // Détection du fond — ne descend pas sous le sol
        float floorY = float.NegativeInfinity;
        if (Physics.Raycast(transform.position, Vector3.down,
                out RaycastHit floorHit, 50f, solLayer | LayerMask.GetMask("Default")))
        {
            floorY = floorHit.point.y + offsetFond + 2f;
        }

        // Si on descend et qu'on irait dans le sol, on interdit la descente
        if (floorY > float.NegativeInfinity && dir.y < 0f)
        {
            float nextY = transform.position.y + dir.y * speed * Time.deltaTime;
            if (nextY < floorY)
            {
                // Limits the downward part of the heading so this frame's step lands on the floor
                // line rather than below it. The vector is not renormalized, so the step can be
                // shorter.
                dir.y = Mathf.Max(dir.y, (floorY - transform.position.y) / (speed * Time.deltaTime));
            }
        }

        transform.position += dir * speed * Time.deltaTime;

        // A bob of at most 0.5 × dt per frame, oscillating with time.
        float newY = transform.position.y + Mathf.Sin(Time.time * 2f) * 0.5f * Time.deltaTime;

        // Clamp fond d'abord (priorité sur le clamp eau)
        newY = Mathf.Max(newY, floorY > float.NegativeInfinity ? floorY : newY);

        // Clamp surface ensuite
        float clampedY = newY;
        // With clampWater false, the surface limit is skipped here but still enforced by the
        // unconditional clamp below.
        if (clampWater && wavesGenerator != null)
        {
            float waterHeight = wavesGenerator.GetWaterHeight(transform.position);
            clampedY = Mathf.Min(clampedY, waterHeight - 0.5f);
        }
        if (floorY > float.NegativeInfinity)
            clampedY = Mathf.Max(clampedY, floorY);

        // Clamp surface toujours à la fin — aucune exception
        if (wavesGenerator != null)
        {
            // This final clamp runs whenever waves exist, so the surface limit overrides the floor
            // limit when the water is shallower than the floor margin.
            float waterAtPos = wavesGenerator.GetWaterHeight(transform.position);
            clampedY = Mathf.Min(clampedY, waterAtPos - 0.5f);
        }
        transform.position = new Vector3(transform.position.x, clampedY, transform.position.z);

        if (dir != Vector3.zero)
        {
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                Quaternion.LookRotation(dir),
                rotSpeed * Time.deltaTime);
        }
    }

    Vector3 ComputeAvoidance(Vector3 moveDir)
    {
        Vector3 avoidance = Vector3.zero;

        // Seven probes: straight ahead, ±30° and ±60° around the vertical axis, and tilted up and
        // down. The straight probe reaches 1.2 × avoidDist and the others 0.8 ×.
        Vector3[] directions = {
            moveDir,
            Quaternion.Euler(0, 30, 0) * moveDir,
            Quaternion.Euler(0, -30, 0) * moveDir,
            Quaternion.Euler(0, 60, 0) * moveDir,
            Quaternion.Euler(0, -60, 0) * moveDir,
            (moveDir + Vector3.up * 0.5f).normalized,
            (moveDir + Vector3.down * 0.5f).normalized
        };

        float[] weights = { 2f, 1f, 1f, 0.5f, 0.5f, 0.7f, 0.7f };

        for (int i = 0; i < directions.Length; i++)
        {
            float checkDist = avoidDist * (i == 0 ? 1.2f : 0.8f);
            if (Physics.Raycast(transform.position, directions[i],
                    out RaycastHit hit, checkDist, murLayer | solLayer | LayerMask.GetMask("Default")))
            {
                // Closer hits push harder. For example, a forward hit at 3 of 6 units gives
                // strength 0.5, times weight 2 and avoidanceForce 3, which is a push of 3 along
                // the surface normal.
                float strength = 1f - (hit.distance / checkDist);
                avoidance += hit.normal * strength * weights[i];
            }
        }

        return avoidance * avoidanceForce;
    }

    Vector3 ClampToWater(Vector3 point, float minOffset, float maxOffset)
    {
        if (wavesGenerator == null) return point;

        float waterH = wavesGenerator.GetWaterHeight(point);
        // Random.Range takes the deeper offset first, so with (-2, -8) the depth is drawn between
        // 8 and 2 units below the surface. It is then raised to 2 units above offsetFond over the
        // floor.
        float defaultTarget = waterH + Random.Range(maxOffset, minOffset);

        // Only solLayer is tested here, without the Default layer that the other floor rays
        // include.
        if (Physics.Raycast(new Vector3(point.x, waterH, point.z),
                Vector3.down, out RaycastHit hit, 500f, solLayer))
        {
            defaultTarget = Mathf.Max(defaultTarget, hit.point.y + offsetFond + 2f);
        }

        point.y = defaultTarget;
        return point;
    }

    void OnDrawGizmos()
    {
        // Yellow marks the roam waypoint, blue the patrol orbit, red the attack trigger range, and
        // the last lines show the three forward avoidance probes.
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(roamTarget, 0.5f);
        Gizmos.DrawLine(transform.position, roamTarget);

        if (player != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(player.position, patrolOrbitRadius);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(player.position, attackTriggerDist);
            Debug.DrawLine(transform.position, player.position, Color.red);
            Debug.DrawLine(player.position, player.position + Vector3.up * 3f, Color.green);
        }

        Gizmos.color = currentState == State.Attack ? Color.red : Color.cyan;
        Vector3 forward = transform.forward;
        Gizmos.DrawLine(transform.position, transform.position + forward * avoidDist);
        Gizmos.DrawLine(transform.position, transform.position + Quaternion.Euler(0, 30, 0) * forward * avoidDist * 0.8f);
        Gizmos.DrawLine(transform.position, transform.position + Quaternion.Euler(0, -30, 0) * forward * avoidDist * 0.8f);
    }
}
