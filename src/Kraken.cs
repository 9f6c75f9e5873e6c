/*
 * Drives a networked sea monster that wanders in a small volume below the water surface and swings
 * a tentacle bone at a nearby player or boat, sometimes grabbing and throwing the player.
 * UpdateBehavior advances a timer-driven state machine that runs Idle, Anticipating, Attacking,
 * Staying, Returning and Cooldown in turn, and Staying can branch into Grabbing. Every state
 * except Attacking and Staying also runs the idle wander that moves the body. All state changes go
 * through ChangeState, which resets stateTimer and the per-attack flags and releases a held
 * player. Bone rotation, grabbing-bone position and rig weight are copied into SyncVars each
 * update, and the grabbed player's own client moves its rigidbody through TargetRpc calls.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class Kraken : SeaCreature
{
    /// <summary>
    /// Grabbing is entered only from Staying, and every way out of it leads to Returning or Idle.
    /// </summary>
    private enum TState { Idle, Anticipating, Attacking, Staying, Returning, Cooldown, Grabbing }

    [Header("Idle")]
    [SerializeField] private float idleMovementRadius = 0.5f;
    [SerializeField] private float idleMovementSpeed = 0.8f;
    [SerializeField] private float idleMinDepth = -10f;
    [SerializeField] private float idleWanderJitter = 0.6f;
    /// <summary>
    /// Degrees per second. RunIdle converts it to radians per frame for Vector3.RotateTowards.
    /// </summary>
    [SerializeField] private float idleWanderAngularSpeed = 1500f;
    [SerializeField] private float idleCenterPull = 2f;
    /// <summary>
    /// World height of the surface. The idle position is kept at least 0.3 below it and no lower
    /// than idleMinDepth.
    /// </summary>
    [SerializeField]
    private float waterSurfaceY;

    [Header("Attack")]
    [SerializeField] private float attackRadius = 10f;
    /// <summary>
    /// Seconds a chase must last before the first automatic attack, counted in UpdateBehavior.
    /// </summary>
    [SerializeField] private float firstAttackDelay = 2f;
    /// <summary>
    /// Each duration is compared against stateTimer, which ChangeState resets to zero on every real
    /// state change.
    /// </summary>
    [SerializeField] private float anticipationDuration = 0.8f;
    [SerializeField] private float attackDuration = 0.45f;
    [SerializeField] private float stayDuration = 0.6f;
    [SerializeField] private float returnDuration = 1.4f;
    [SerializeField] private float attackCooldown = 4f;

    [Header("Boat Attack")]
    [SerializeField] private float boatDamageRadius = 5f;

    [Header("Player Damage")]
    [SerializeField] private float playerDamageRadius = 3f;
    /// <summary>
    /// Subtracted once per attack, directly from the Player component's hp.
    /// </summary>
    [SerializeField] private float playerDamageAmount = 20f;
    [SerializeField] private float attackRotateSpeed = 5f;

    [SerializeField]
    private Vector3 attackOrientationOffsetEuler = Vector3.zero;
    /// <summary>
    /// With the default phase lengths the throw happens at 2.2 s, so a 3 s grabDuration ends a grab
    /// that has already thrown its player.
    /// </summary>
    [SerializeField] private float grabDuration = 3f;
    [SerializeField] private float grabDamagePerSec = 5f;
    /// <summary>
    /// Multiplies the bone-to-player offset to give the pull velocity, which is then capped at 15.
    /// </summary>
    [SerializeField] private float grabPullSpeed = 8f;
    /// <summary>
    /// Within this distance of the bone a Staying hit rolls grabChance. It is checked before
    /// playerDamageRadius, so with both at 3 the plain-damage branch is never reached.
    /// </summary>
    [SerializeField] private float grabHitRadius = 3f;
    [SerializeField] private float grabLiftHeight = 8f;
    [SerializeField] private float grabLiftSpeed = 6f;
    [SerializeField] private float grabHoldDuration = 2f;
    [SerializeField] private float grabThrowForce = 40f;
    
    [Header("Grab Phases")]
    [SerializeField] private float grabPullPhaseDuration    = 0.6f;
    [SerializeField] private float grabHoldPhaseDuration    = 1f;
    [SerializeField] private float grabWindupDuration        = 0.25f;
    [SerializeField] private float grabWhipDuration          = 0.2f;
    [SerializeField] private float grabReleaseDuration       = 0.15f;

    [Header("Grab Release")]
    [SerializeField] private float grabMaxDuration           = 30f;
    /// <summary>
    /// The grab is dropped once the kraken's hp falls this far below its value at grab start.
    /// </summary>
    [SerializeField] private float grabReleaseHpThreshold    = 10f;

    [Header("Throw")]
    [SerializeField] private float throwHorizontalBias       = 0.15f;

    [Header("Grab Chance")]
    [SerializeField] private float grabChance = 0.3f;

    [Header("Attack Bone")]
    [SerializeField] private DampedTransform dampedTransform;
    [SerializeField] private Transform attackBone;

    [Header("Grab")]
    [SerializeField] private Transform GrabbingBone;

    /// <summary>
    /// Stays at MaxValue until ChangeState records the kraken's hp on entering Grabbing.
    /// </summary>
    private float grabKrakenHpAtStart = float.MaxValue;

    /// <summary>
    /// Picked near the start of the windup phase and reused for the whip and the release.
    /// </summary>
    private Vector3 throwDirection = Vector3.forward;
    /// <summary>
    /// True while the player is pinned to the bone. It gates per-frame grab damage and the position
    /// RPC in LateUpdate.
    /// </summary>
    private bool grabPlayerSnapped;
    private bool grabThrowApplied;

    public GameObject root;
    /// <summary>
    /// Client connection of the grabbed player. It is cleared after each release or throw so the
    /// RPC is sent once; when it is null, the rigidbody is changed here instead.
    /// </summary>
    private NetworkConnection grabbedPlayerConn;

    private TState state = TState.Idle;
    private float stateTimer;
    private Vector3 idleBasePosition;
    private Vector3 idleCurrentPosition;
    private Vector3 idleDirection = Vector3.forward;
    private float firstAttackTimer;
    /// <summary>
    /// Set by UpdateBehavior once firstAttackTimer reaches firstAttackDelay. Cleared on each new
    /// chase and on losing the player.
    /// </summary>
    private bool firstAttackReady;

    private bool bossForceAttack;
    private bool hasDealtBoatDamage;
    private bool hasDealtPlayerDamage;

    private Boat boatTarget;

    /// <summary>
    /// While set, Idle never starts an attack on its own; attacks come from ForceAttack or
    /// ForceAttackBoat.
    /// </summary>
    private TriggerZoneKraken boss;

    /// <summary>
    /// Set by ForceAttack and cleared by ChangeState when an attack ends.
    /// </summary>
    private bool wantsToGrab;

    /// <summary>
    /// Local rotation captured at start. Returning and ChangeState put the bone back to it.
    /// </summary>
    private Quaternion attackBoneRestRotation;
    public void SetBoatTarget(Boat boat) => boatTarget = boat;

    /// <summary>
    /// With the defaults these start times are 0.6, 1.6, 1.85 and 2.05 s, and the last phase ends
    /// at 2.2 s.
    /// </summary>
    private float PhaseHoldStart      => grabPullPhaseDuration;
    private float PhaseWindupStart    => grabPullPhaseDuration + grabHoldPhaseDuration;
    private float PhaseWhipStart      => PhaseWindupStart + grabWindupDuration;
    private float PhaseReleaseStart   => PhaseWhipStart   + grabWhipDuration;
    private float PhaseEnd            => PhaseReleaseStart + grabReleaseDuration;

    /// <summary>
    /// Written by UpdateBehavior and pushed to clients. LateUpdate on non-server instances slerps
    /// the attack bone toward syncAttackBoneRot.
    /// </summary>
    [SyncVar]
    private Quaternion syncAttackBoneRot = Quaternion.identity;
    [SyncVar]
    private Vector3 syncGrabbingBonePos = Vector3.zero;
    [SyncVar]
    private float syncDampedWeight = 1f;

    public float AttackRadius => attackRadius;

    /// <summary>
    /// The player must be out of the water by IsPlayerUnderwater for any attack to start or
    /// continue.
    /// </summary>
    private bool CanAttack() => player != null && !IsPlayerUnderwater(player);
    private bool InRange() => player != null && GetDistanceToPlayer(player) <= attackRadius;

    public void SetBoss(TriggerZoneKraken b) => boss = b;

    /// <summary>
    /// Runs on the grabbed player's client and acts on that client's local player rigidbody. It
    /// turns gravity and the Player component off while grabbed.
    /// </summary>
    [TargetRpc]
    private void TargetSetGrabbed(NetworkConnection target, bool grabbed)
    {
        Rigidbody rb = GetLocalPlayerRb();
        if (rb == null) return;
        rb.useGravity = !grabbed;
        if (grabbed) rb.linearVelocity = Vector3.zero;
        Player p = rb.GetComponent<Player>();
        if (p != null) p.enabled = !grabbed;
    }
    [TargetRpc]
    private void TargetMoveToPosition(NetworkConnection target, Vector3 position)
    {
        Rigidbody rb = GetLocalPlayerRb();
        if (rb == null) return;
        rb.MovePosition(position);
    }

    [TargetRpc]
    private void TargetSetPullVelocity(NetworkConnection target, Vector3 velocity)
    {
        Rigidbody rb = GetLocalPlayerRb();
        if (rb == null) return;
        rb.useGravity = false;
        rb.linearVelocity = velocity;
    }

    [TargetRpc]
    private void TargetApplyThrow(NetworkConnection target, Vector3 velocity)
    {
        Rigidbody rb = GetLocalPlayerRb();
        if (rb == null) return;
        rb.useGravity = true;
        rb.linearVelocity = velocity;
        Player p = rb.GetComponent<Player>();
        if (p != null) p.enabled = true;
    }

    [TargetRpc]
    private void TargetReleaseGrab(NetworkConnection target)
    {
        Rigidbody rb = GetLocalPlayerRb();
        if (rb == null) return;
        rb.useGravity = true;
        rb.linearVelocity = Vector3.zero;
        Player p = rb.GetComponent<Player>();
        if (p != null) p.enabled = true;
    }

    /// <summary>
    /// Returns null when this client has no local player yet.
    /// </summary>
    private Rigidbody GetLocalPlayerRb()
    {
        NetworkIdentity localPlayerIdentity = NetworkClient.localPlayer;
        if (localPlayerIdentity == null) return null;
        return localPlayerIdentity.GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Returns null when there is no target or it has no NetworkIdentity. The grab code then works
    /// on the rigidbody directly.
    /// </summary>
    private NetworkConnection GetPlayerConnection()
    {
        if (player == null) return null;
        NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
        if (identity != null)
            return identity.connectionToClient;
        return null;
    }

    public void ForceNormalBehavior()
    {
        bossForceAttack = false;
        ChangeState(TState.Idle);
    }

    /// <summary>
    /// Skips firstAttackDelay, the range check and the boss check. It can still fire only from Idle
    /// or Cooldown, so it can cut a cooldown short.
    /// </summary>
    public void ForceAttack(bool tryGrab = false)
    {
        if (state != TState.Idle && state != TState.Cooldown) return;
        if (!isChasing || !CanAttack()) return;
        bossForceAttack = false;
        wantsToGrab = tryGrab;
        ChangeState(TState.Anticipating);
    }

    protected override void OnCreatureStart()
    {
        idleBasePosition              = transform.position;
        idleCurrentPosition           = idleBasePosition;
        // A random heading with its vertical part clamped to plus or minus 0.2 before normalizing,
        // so the first wander is mostly level.
        idleDirection                 = UnityEngine.Random.onUnitSphere;
        idleDirection.y               = Mathf.Clamp(idleDirection.y, -0.2f, 0.2f);
        idleDirection.Normalize();

        if (attackBone != null)
        {
            attackBoneRestRotation   = attackBone.localRotation;
        }

    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        if (!isServer && dampedTransform != null)
            dampedTransform.weight = 0f;
    }

    protected override void OnCreatureEnd()
    {
        // Ending mid-grab releases the held player's machine too, as leaving the grab does.
        if (state == TState.Grabbing)
            ChangeState(TState.Idle);
        // Gravity is also restored on this instance's copy of the player rigidbody.
        if (player != null)
        {
            Rigidbody playerRb = player.GetComponent<Rigidbody>();
            if (playerRb != null)
                playerRb.useGravity = true;
        }

        grabPlayerSnapped = false;
    }
    protected override void DetectPlayer()
    {
        // Detection starts within detectionRadius, keeps the nearest player while within
        // chaseRadius, and drops the chase beyond it.
        Player nearest = FindClosestPlayer();

        if (nearest != null)
        {
            float dist = GetDistanceToPlayer(nearest.transform);

            if (!isChasing && dist <= detectionRadius)
            {
                isChasing             = true;
                player                = nearest.transform;
                // Each new chase restarts the first-attack delay.
                firstAttackTimer      = 0f;
                firstAttackReady      = false;
            }
            else if (isChasing && dist <= chaseRadius)
            {
                // The held player stays the target until the grab ends.
                if (state != TState.Grabbing)
                    player = nearest.transform;
            }
            else if (isChasing && dist > chaseRadius)
            {
                LosePlayer();
            }

            // A wind-up or strike is cut off if the player is underwater. Staying and later states
            // run to their end.
            if (isChasing && !CanAttack() &&
                (state == TState.Anticipating || state == TState.Attacking))
            {
                ChangeState(TState.Returning);
            }
        }
        else
        {
            if (isChasing) LosePlayer();
        }
    }

    private void LosePlayer()
    {
        // The state changes first, while the player is still known, so a grab releases them.
        ChangeState(TState.Idle);
        isChasing        = false;
        player           = null;
        firstAttackReady = false;
    }

    protected override void UpdateBehavior()
    {
        if (isChasing && !firstAttackReady)
        {
            firstAttackTimer += Time.deltaTime;
            if (firstAttackTimer >= firstAttackDelay)
                firstAttackReady = true;
        }

        stateTimer += Time.deltaTime;
        RunStateMachine();

        if (attackBone != null)
        {
            syncAttackBoneRot = attackBone.rotation;
        }
        if (GrabbingBone != null)
        {
            syncGrabbingBonePos = GrabbingBone.position;
        }

        if(dampedTransform!= null)
        {
            syncDampedWeight = dampedTransform.weight;
        }

    }
    private void LateUpdate()
    {
        if (isServer)
        {
            if (state == TState.Grabbing && grabPlayerSnapped && GrabbingBone != null && grabbedPlayerConn != null)
            {
                TargetMoveToPosition(grabbedPlayerConn, GrabbingBone.position);
            }
        }
        else
        {
            if (attackBone != null)
                attackBone.rotation = Quaternion.Slerp(attackBone.rotation, syncAttackBoneRot, 1f - Mathf.Exp(-15f * Time.deltaTime));
        }
    }

    private void AimBoneAt(Vector3 targetPos, float speed)
    {
        if (attackBone == null) return;
        Vector3 dir = targetPos - attackBone.position;
        // LookRotation needs a non-zero direction, so targets on top of the bone are ignored.
        if (dir.sqrMagnitude < 0.0001f) return;
        Quaternion targetRot = Quaternion.LookRotation(dir.normalized, Vector3.up)
                             * Quaternion.Euler(attackOrientationOffsetEuler);
        attackBone.rotation = Quaternion.Slerp(attackBone.rotation, targetRot, speed * Time.deltaTime);
    }

    void SnapPlayerToBone(Rigidbody rb)
    {
        if (rb == null || GrabbingBone == null) return;
        if (dampedTransform != null) dampedTransform.weight = 0f;

        if (!grabPlayerSnapped && grabbedPlayerConn != null)
            TargetSetGrabbed(grabbedPlayerConn, true);

        rb.useGravity = false;
        rb.linearVelocity = Vector3.zero;
        grabPlayerSnapped = true;
    }

    private void RunStateMachine()
    {
        switch (state)
        {
            case TState.Idle:
            case TState.Anticipating:
            case TState.Cooldown:
            case TState.Returning:
            case TState.Grabbing:
                RunIdle();
                break;
        }

        switch (state)
        {
            case TState.Idle:
                // Automatic attacks need no boss, an active chase, the first-attack delay spent, a
                // player above water and the player within attackRadius.
                if (boss == null && isChasing && firstAttackReady && CanAttack() && InRange())
                    ChangeState(TState.Anticipating);
                break;

            case TState.Cooldown:
                if (stateTimer >= attackCooldown)
                    ChangeState(TState.Idle);
                break;

            case TState.Anticipating:
                if (dampedTransform != null)
                    dampedTransform.weight = 0f;
                // A player target takes priority over a boat. Attacking aims at the same target
                // twice as fast.
                if (player != null)
                    AimBoneAtPlayer(attackRotateSpeed);
                else if (boatTarget != null)
                    AimBoneAt(boatTarget.transform.position, attackRotateSpeed);
                if (stateTimer >= anticipationDuration)
                    ChangeState(TState.Attacking);
                break;

            case TState.Attacking:
                if (player != null)
                    AimBoneAtPlayer(attackRotateSpeed * 2f);
                else if (boatTarget != null)
                    AimBoneAt(boatTarget.transform.position, attackRotateSpeed * 2f);
                if (stateTimer >= attackDuration)
                    ChangeState(TState.Staying);
                break;

            case TState.Staying:
                // Damage is checked every frame of the stay until it lands. The flags reset only
                // on entering Anticipating, so each attack hurts the boat and the player at most
                // once.
                if (boatTarget != null && !hasDealtBoatDamage)
                {
                    Vector3 boneWorldPos = attackBone != null ? attackBone.position : transform.position;
                    if (Vector3.Distance(boneWorldPos, boatTarget.transform.position) <= boatDamageRadius)
                    {
                        boatTarget.TakeDamage(transform.position);
                        hasDealtBoatDamage = true;
                    }
                }
                if (!hasDealtPlayerDamage && player != null)
                {
                    Vector3 boneWorldPos = attackBone != null ? attackBone.position : transform.position;
                    float d = Vector3.Distance(boneWorldPos, player.position);

                    // A forced grab grabs on any hit inside playerDamageRadius. The break leaves
                    // the switch, so the stay timer is not checked that frame.
                    if (wantsToGrab && d <= playerDamageRadius)
                    {
                        hasDealtPlayerDamage = true;
                        ChangeState(TState.Grabbing);
                        break;
                    }
                    else if (d <= grabHitRadius)
                    {
                        hasDealtPlayerDamage = true;

                        // On a failed roll the hit deals normal damage and the kraken stays in
                        // Staying until stayDuration passes.
                        if (UnityEngine.Random.value < grabChance)
                        {
                            ChangeState(TState.Grabbing);
                        }
                        else
                        {
                            Player p = player.GetComponent<Player>();
                            if (p != null) p.hp -= playerDamageAmount;
                        }
                        break;
                    }
                    else if (d <= playerDamageRadius)
                    {
                        Player p = player.GetComponent<Player>();
                        if (p != null) p.hp -= playerDamageAmount;
                        hasDealtPlayerDamage = true;
                    }
                }
                if (stateTimer >= stayDuration)
                    ChangeState(TState.Returning);
                break;

            case TState.Returning:
                // The rig weight eases back to 1 and the bone to its rest pose, and both are set
                // exactly when returnDuration is reached.
                if (dampedTransform != null)
                    dampedTransform.weight = Mathf.Lerp(dampedTransform.weight, 1f, Time.deltaTime * 2f);
                if (attackBone != null)
                    attackBone.localRotation = Quaternion.Slerp(
                        attackBone.localRotation, attackBoneRestRotation, Time.deltaTime * 3f);
                if (stateTimer >= returnDuration)
                {
                    if (dampedTransform != null) dampedTransform.weight = 1f;
                    if (attackBone != null) attackBone.localRotation = attackBoneRestRotation;
                    ChangeState(TState.Cooldown);
                }
                break;

            case TState.Grabbing:
                // Losing the target mid-grab ends the grab through Returning.
                if (player == null)
                {
                    ChangeState(TState.Returning);
                    break;
                }

                dampedTransform.weight = Mathf.Lerp(dampedTransform.weight, 1f, Time.deltaTime * 2f);

                Rigidbody grabRb    = player.GetComponent<Rigidbody>();
                Player    grabbedPl = player.GetComponent<Player>();

                // Runs every grab frame to keep the player detached from any boat.
                player.GetComponent<PlayerBoatFollower>().ClearBoatParent();

                if (stateTimer >= grabMaxDuration)
                {
                    ThrowPlayer(grabRb);
                    ChangeState(TState.Returning);
                    break;
                }

                // With 100 hp at grab start and a threshold of 10, the player is dropped once the
                // kraken's hp is 90 or less.
                if (grabKrakenHpAtStart - this.hp >= grabReleaseHpThreshold)
                {
                    Debug.Log("Kraken: tentacule frappee pendant le grab, release !");
                    ReleaseGrab(grabRb);
                    ChangeState(TState.Returning);
                    break;
                }

                // Pull phase: the velocity is the offset times grabPullSpeed, capped at 15. At 1 m
                // it is 8 m/s; at 3 m it would be 24 and is capped.
                if (stateTimer < PhaseHoldStart)
                {
                    if (GrabbingBone != null)
                        AimBoneAt(GrabbingBone.position, attackRotateSpeed);

                    if (GrabbingBone != null && grabbedPlayerConn != null)
                    {
                        Vector3 offset = GrabbingBone.position - player.position;
                        TargetSetPullVelocity(grabbedPlayerConn,
                            Vector3.ClampMagnitude(offset * grabPullSpeed, 15f));
                    }
                }
                else if (stateTimer < PhaseWindupStart)
                {
                    if (GrabbingBone != null)
                        AimBoneAt(GrabbingBone.position, attackRotateSpeed * 0.5f);
                    SnapPlayerToBone(grabRb);
                }
                else if (stateTimer < PhaseWhipStart)
                {
                    // The throw direction is taken only in the first frame or two of the windup.
                    // It points from the kraken's body to the player, flattened by
                    // throwHorizontalBias.
                    if (!grabThrowApplied && stateTimer < PhaseWindupStart + Time.deltaTime * 2f)
                    {
                        throwDirection = (player.position - transform.position).normalized;
                        throwDirection.y = throwHorizontalBias;
                        throwDirection.Normalize();
                    }

                    if (attackBone != null)
                    {
                        // Windup aims the bone at a point 4 m behind the throw direction and
                        // slightly up, at six times the attack rotation speed.
                        Vector3 backBoneWorldPos = attackBone.position
                                                 + (-throwDirection + Vector3.up * 0.4f) * 4f;
                        AimBoneAt(backBoneWorldPos, attackRotateSpeed * 6f);
                    }

                    SnapPlayerToBone(grabRb);
                }
                else if (stateTimer < PhaseReleaseStart)
                {
                    if (attackBone != null)
                    {
                        // Whip swings the bone to a point 8 m along the throw direction at twelve
                        // times the speed.
                        Vector3 boneWorldPos = attackBone.position + throwDirection * 8f;
                        AimBoneAt(boneWorldPos, attackRotateSpeed * 12f);
                    }

                    SnapPlayerToBone(grabRb);
                }
                else if (stateTimer < PhaseEnd)
                {
                    // Runs once. Clearing grabPlayerSnapped stops grab damage and the per-frame
                    // position RPC, and the player leaves at grabThrowForce, 40 m/s by default.
                    if (!grabThrowApplied)
                    {
                        grabThrowApplied  = true;
                        grabPlayerSnapped = false;

                        if (grabbedPlayerConn != null)
                        {
                            TargetApplyThrow(grabbedPlayerConn, throwDirection * grabThrowForce);
                            grabbedPlayerConn = null;
                        }
                        else if (grabRb != null)
                        {
                            grabRb.useGravity     = true;
                            grabRb.linearVelocity = throwDirection * grabThrowForce;
                        }
                    }
                }

                // Damage applies only while snapped: from 0.6 to 2.05 s with the defaults, about
                // 1.45 s at 5 per second, or roughly 7 hp.
                if (grabbedPl != null && grabPlayerSnapped)
                    grabbedPl.hp -= grabDamagePerSec * Time.deltaTime;

                // After a throw the connection is already null, so this reaches the else branch
                // and only restores gravity.
                if (stateTimer >= grabDuration)
                {
                    grabPlayerSnapped = false;
                    if (grabbedPlayerConn != null)
                    {
                        TargetReleaseGrab(grabbedPlayerConn);
                        grabbedPlayerConn = null;
                    }
                    else
                    {
                        if (grabRb != null) grabRb.useGravity = true;
                    }
                    ChangeState(TState.Returning);
                }
                break;
        }
    }

    private void ThrowPlayer(Rigidbody rb)
    {
        grabPlayerSnapped = false;
        Vector3 dir = player != null
            ? (player.position - transform.position).normalized
            : transform.forward;
        dir.y = throwHorizontalBias;
        dir.Normalize();

        if (grabbedPlayerConn != null)
        {
            TargetApplyThrow(grabbedPlayerConn, dir * grabThrowForce);
            grabbedPlayerConn = null;
        }
        else if (rb != null)
        {
            rb.useGravity     = true;
            rb.linearVelocity = Vector3.zero;
            // Zeroing velocity first makes the VelocityChange impulse end with the same velocity
            // the RPC path sets directly.
            rb.AddForce(dir * grabThrowForce, ForceMode.VelocityChange);
        }
    }

    private void ReleaseGrab(Rigidbody rb)
    {
        grabPlayerSnapped = false;

        if (grabbedPlayerConn != null)
        {
            TargetReleaseGrab(grabbedPlayerConn);
            grabbedPlayerConn = null;
        }
        else if (rb != null)
        {
            rb.useGravity     = true;
            rb.linearVelocity = Vector3.zero;
        }
    }

    private void AimBoneAtPlayer(float speed)
    {
        if (player == null || attackBone == null) return;
        Vector3 dir = player.position - attackBone.position;
        if (dir.sqrMagnitude < 0.0001f) return;
        Quaternion target = Quaternion.LookRotation(dir.normalized, Vector3.up)
                          * Quaternion.Euler(attackOrientationOffsetEuler);
        attackBone.rotation = Quaternion.Slerp(attackBone.rotation, target, speed * Time.deltaTime);
    }

    private void RunIdle()
    {
        float dt = Time.deltaTime;

        Vector3 jitter   = new Vector3(
            UnityEngine.Random.Range(-1f, 1f), 0f,
            UnityEngine.Random.Range(-1f, 1f)) * idleWanderJitter;
        Vector3 targetHorizontal = new Vector3(idleDirection.x, 0f, idleDirection.z).normalized;
        Vector3 newHorizontal    = Vector3.RotateTowards(
            targetHorizontal, (new Vector3(idleDirection.x, 0f, idleDirection.z) + jitter).normalized,
            idleWanderAngularSpeed * Mathf.Deg2Rad * dt, 0f);

        // The vertical heading eases toward a slow sine, peaking at 0.15, with a period of about
        // 21 s.
        float verticalTarget     = Mathf.Sin(Time.time * 0.3f) * 0.15f;
        float newVertical        = Mathf.Lerp(idleDirection.y, verticalTarget, dt * 1.5f);
        idleDirection            = new Vector3(newHorizontal.x, newVertical, newHorizontal.z).normalized;

        Vector3 delta = idleBasePosition - idleCurrentPosition;
        float distFromCenter = new Vector3(delta.x, 0f, delta.z).magnitude;
        // Past 60% of the radius, the heading bends back toward the start point. With radius 0.5
        // the pull grows from 0 at 0.3 to full at 0.5.
        if (distFromCenter > idleMovementRadius * 0.6f)
        {
            float pull = Mathf.InverseLerp(idleMovementRadius * 0.6f, idleMovementRadius, distFromCenter);
            idleDirection = Vector3.Slerp(idleDirection, delta.normalized, idleCenterPull * pull * dt).normalized;
        }

        idleCurrentPosition += idleDirection * idleMovementSpeed * dt;

        Vector3 offsetFromBase = idleCurrentPosition - idleBasePosition;
        // Horizontal offset is capped to the radius, and height to between idleMinDepth and 0.3
        // below the surface, in world terms.
        Vector3 clampedHorizontal = Vector3.ClampMagnitude(new Vector3(offsetFromBase.x, 0f, offsetFromBase.z), idleMovementRadius);
        float minY = idleMinDepth - idleBasePosition.y;
        float maxY = (waterSurfaceY - 0.3f) - idleBasePosition.y;
        float clampedVertical = Mathf.Clamp(offsetFromBase.y, minY, maxY);

        idleCurrentPosition = idleBasePosition + clampedHorizontal + Vector3.up * clampedVertical;

        idleCurrentPosition.y = Mathf.Clamp(idleCurrentPosition.y, idleMinDepth, waterSurfaceY - 0.3f);

        transform.position = idleCurrentPosition;

        // Pitch is damped to 30% so the body faces mostly level while the heading bobs.
        Vector3 faceDir = new Vector3(idleDirection.x, idleDirection.y * 0.3f, idleDirection.z);
        if (faceDir.sqrMagnitude > 0.001f)
            transform.rotation = Quaternion.Slerp(
                transform.rotation, Quaternion.LookRotation(faceDir), dt);
    }

    public void ForceAttackBoat(Boat boat)
    {
        boatTarget = boat;
        if (state != TState.Idle && state != TState.Cooldown) return;
        ChangeState(TState.Anticipating);
    }

    private void ChangeState(TState next)
    {
        if (state == next) return;

        TState old = state;

        // Leaving Grabbing for any state restores gravity and sends the release RPC if the
        // connection is still held.
        if (old == TState.Grabbing && player != null)
        {
            Rigidbody playerRb = player.GetComponent<Rigidbody>();
            if (playerRb != null) playerRb.useGravity = true;
            if (grabbedPlayerConn != null)
            {
                TargetReleaseGrab(grabbedPlayerConn);
                grabbedPlayerConn = null;
            }
            grabPlayerSnapped = false;
        }

        bool wasAttacking = old == TState.Anticipating ||
                            old == TState.Attacking    ||
                            old == TState.Staying      ||
                            old == TState.Grabbing;
        bool nowReturning = next == TState.Returning  ||
                            next == TState.Cooldown   ||
                            next == TState.Idle;

        // The bone snaps back to rest when an attack ends. Returning still lerps the damped weight
        // back to 1. A forced grab is for its own attack only.
        if (wasAttacking && nowReturning)
        {
            if (attackBone != null)
                attackBone.localRotation = attackBoneRestRotation;
            wantsToGrab = false;
        }

        state      = next;
        stateTimer = 0f;

        // Damage flags reset only here, at the start of a new attack.
        if (next == TState.Anticipating)
        {
            hasDealtBoatDamage   = false;
            hasDealtPlayerDamage = false;
        }

        // Records the kraken's hp for the release threshold, clears the phase flags and looks up
        // the player's connection for the grab RPCs.
        if (next == TState.Grabbing)
        {
            grabKrakenHpAtStart = this.hp;
            grabPlayerSnapped   = false;
            grabThrowApplied    = false;
            grabbedPlayerConn = GetPlayerConnection();
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, chaseRadius);
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, attackRadius);

        if (player != null)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(player.position, playerDamageRadius);
        }

        if (Application.isPlaying)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(idleBasePosition, idleMovementRadius);
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(
                new Vector3(idleBasePosition.x, waterSurfaceY, idleBasePosition.z) - Vector3.right * 2f,
                new Vector3(idleBasePosition.x, waterSurfaceY, idleBasePosition.z) + Vector3.right * 2f);
            Gizmos.DrawLine(
                new Vector3(idleBasePosition.x, idleMinDepth, idleBasePosition.z) - Vector3.right * 2f,
                new Vector3(idleBasePosition.x, idleMinDepth, idleBasePosition.z) + Vector3.right * 2f);

            if (GrabbingBone != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawWireSphere(GrabbingBone.position, 0.4f);
            }
        }
    }
}
