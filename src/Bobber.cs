/*
 * A networked fishing bobber that measures its height above the wave surface. While it sits within
 * one unit of that surface it enables buoyancy, and on the owning client it repeatedly runs a
 * skill check during which the bobber zigzags toward the player. Success and fail events from
 * ProgressionManager briefly raise or lower the approach speed. On the server, a collision with a
 * networked rigidbody is sent to every client, and each client pins the bobber to that object
 * through a local offset applied in LateUpdate until CmdPullHookedObject releases it with an
 * impulse.
 */
using System;
using System.Collections;
using Mirror;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.VFX;
using UnityEngine.InputSystem;

public class Bobber : NetworkBehaviour
{
    NetworkIdentity hookedIdentity;
    [SerializeField] WavesGenerator wavesGenerator;
    Rigidbody myRb;
    Transform hookedTransform;
    FixedJoint fixedJoint;
    /// <summary>
    /// Set when the hooked body carries a Player or Barrel; such targets get no FixedJoint and are
    /// pushed through TargetAddForce on their owner's client instead of a server impulse.
    /// </summary>
    bool _hookedPlayer;
    /// <summary>
    /// Bobber position in the hooked object's local space, so LateUpdate keeps it attached while
    /// that object moves and rotates.
    /// </summary>
    Vector3 _localOffset;
    [SerializeField] Canvas canva;
    /// <summary>
    /// Height of the rigidbody above the wave surface beneath it, negative when below; the band
    /// [-1, 1] counts as in the water.
    /// </summary>
    public float depth;
    Transform _playerTransform;

    // --- Zigzag Settings ---
    [Header("Zigzag Settings")]
    [SerializeField] float zigzagAmplitude = 2.5f;
    [SerializeField] float zigzagFrequency = 1.2f;
    [SerializeField] float approachSpeed = 5f;
    [SerializeField] float pullBonus = 1.5f;
    [SerializeField] float pushPenalty = 0.8f;

    // Synced to all clients so remote players see correct constraints
    [SyncVar(hook = nameof(OnZigzagActiveChanged))]
    bool _zigzagActive = false;

    /// <summary>
    /// Latched by Update so the enter and leave branches run once per transition; ZigzagCoroutine
    /// also loops only while it holds.
    /// </summary>
    bool _isUnderwater = false;
    Coroutine _skillCheckCoroutine;
    Coroutine _zigzagCoroutine;

    InputAction actionAttack;

    void Awake()
    {
        myRb = GetComponent<Rigidbody>();
        // Buoyancy stays off until Update first finds the bobber inside the water band.
        GetComponent<BuoyancyFourPoint>().enabled = false;
        wavesGenerator = FindFirstObjectByType<WavesGenerator>();
        if (wavesGenerator == null) Debug.LogWarning("Failed to find WavesGenerator!");
        actionAttack = InputSystem.actions.FindAction("Attack");
        canva.enabled = false;
    }

    void Start()
    {
        // Subscriptions are undone in OnDestroy, where the manager instance is null-checked before
        // unsubscribing.
        ProgressionManager.Instance.OnSuccessRegistered += OnFishingSuccess;
        ProgressionManager.Instance.OnFailRegistered += OnFishingFail;
    }

    void OnDestroy()
    {
        if (ProgressionManager.Instance != null)
        {
            ProgressionManager.Instance.OnSuccessRegistered -= OnFishingSuccess;
            ProgressionManager.Instance.OnFailRegistered -= OnFishingFail;
        }
    }

    void LateUpdate()
    {
        // Runs only while hooked and overwrites the physics position every frame, after Update.
        if (hookedTransform == null) return;
        transform.position = hookedTransform.TransformPoint(_localOffset);
    }

    void Update()
    {
        if (wavesGenerator != null)
            depth = myRb.position.y - wavesGenerator.GetWaterDisplacement(transform.position).y;
        else
            depth = 1f;

        if (depth >= -1f && depth <= 1f)
        {
            if (!_isUnderwater)
            {
                _isUnderwater = true;
                GetComponent<BuoyancyFourPoint>().enabled = true;
                // Only the owner schedules skill checks; other clients follow the zigzag through
                // the SyncVar hook.
                if (isOwned)
                    _skillCheckCoroutine = StartCoroutine(RandomSkillCheckTimer());
            }
        }
        else
        {
            if (_isUnderwater)
            {
                _isUnderwater = false;
                if (_skillCheckCoroutine != null)
                {
                    StopCoroutine(_skillCheckCoroutine);
                    _skillCheckCoroutine = null;
                }
                // Leaving the water cancels a pending skill check and any zigzag, and StopZigzag
                // still sends the command even if no zigzag was running.
                StopZigzag();
            }
        }
    }

    public void SetPlayerTransform(Transform player)
    {
        _playerTransform = player;
    }

    // Called on all clients when _zigzagActive changes
    void OnZigzagActiveChanged(bool oldValue, bool newValue)
    {
        // Owner already handled locally in StartZigzag/StopZigzag
        if (isOwned) return;

        // The owner returns before reaching here. Remote clients mirror the owner's zigzag, and
        // writing _zigzagActive locally keeps the coroutine's loop condition in step with the
        // synced value.
        if (newValue)
        {
            // Remote clients: freeze rotation and run the same movement
            _zigzagActive = true;
            myRb.constraints = RigidbodyConstraints.FreezeRotation;
            _zigzagCoroutine = StartCoroutine(ZigzagCoroutine());
        }
        else
        {
            _zigzagActive = false;
            if (_zigzagCoroutine != null)
            {
                StopCoroutine(_zigzagCoroutine);
                _zigzagCoroutine = null;
            }
            if (myRb != null)
                myRb.linearVelocity = new Vector3(0f, myRb.linearVelocity.y, 0f);
        }
    }

    [Command]
    void CmdSetZigzagActive(bool value)
    {
        _zigzagActive = value;
    }

    // --- Zigzag Mode ---

    void StartZigzag()
    {
        // Prevents a second coroutine from being started while one is already running.
        if (_zigzagActive) return;

        // Set locally immediately
        _zigzagActive = true;
        // The owner sets the value first, and the command lets the server propagate it to the
        // other clients through the SyncVar.
        CmdSetZigzagActive(true);
        myRb.constraints = RigidbodyConstraints.FreezeRotation;
        _zigzagCoroutine = StartCoroutine(ZigzagCoroutine());
    }

    void StopZigzag()
    {
        _zigzagActive = false;
        CmdSetZigzagActive(false);
        if (_zigzagCoroutine != null)
        {
            StopCoroutine(_zigzagCoroutine);
            _zigzagCoroutine = null;
        }
        if (myRb != null)
            myRb.linearVelocity = new Vector3(0f, myRb.linearVelocity.y, 0f);
    }

    IEnumerator ZigzagCoroutine()
    {
        // Ensure rotation is always frozen while zigzagging
        myRb.constraints = RigidbodyConstraints.FreezeRotation;

        // The approach is paced so the gap beyond 5 units closes within 15 seconds.
        float totalDuration = 15f;
        float elapsed = 0f;
        float nextBurstTime = UnityEngine.Random.Range(0.8f, 1.5f);
        float burstElapsed = 0f;
        float burstDuration = 0.6f;
        bool inBurst = false;

        while (_zigzagActive && _isUnderwater)
        {
            if (_playerTransform == null)
            {
                yield return null;
                continue;
            }

            Vector3 toPlayer = _playerTransform.position - myRb.position;
            toPlayer.y = 0f;
            float dist = toPlayer.magnitude;

            // Within 5 horizontal units, sideways motion is cancelled but the loop keeps waiting
            // rather than ending.
            if (dist <= 5f)
            {
                myRb.linearVelocity = new Vector3(0f, myRb.linearVelocity.y, 0f);
                yield return null;
                continue;
            }

            Vector3 approachDir = toPlayer.normalized;
            // The horizontal axis at right angles to the approach direction, used for the sideways
            // jolts.
            Vector3 perpendicular = Vector3.Cross(Vector3.up, approachDir);

            float remaining = Mathf.Max(0.1f, totalDuration - elapsed);
            // Example: dist 25 at elapsed 5 gives remaining 10, so speed = 20/10 + 5/3 ≈ 3.67.
            // After 15 seconds, remaining is held at 0.1, so the speed grows large for any
            // leftover distance.
            float effectiveSpeed = Mathf.Max(0f, dist - 5f) / remaining + (approachSpeed / 3);

            // --- Zigzag Burst Logic ---
            float burstOffset = 0f;
            if (inBurst)
            {
                // Sideways jolts
                burstOffset = UnityEngine.Mathf.Sin(burstElapsed * zigzagFrequency * Mathf.PI * 2f) * zigzagAmplitude;
                burstElapsed += Time.deltaTime;
                if (burstElapsed >= burstDuration)
                {
                    inBurst = false;
                    burstElapsed = 0f;
                    // Each pause between bursts is drawn anew from 0.8–1.5 s.
                    nextBurstTime = UnityEngine.Random.Range(0.8f, 1.5f);
                }
            }
            else
            {
                nextBurstTime -= Time.deltaTime;
                if (nextBurstTime <= 0f) { inBurst = true; burstElapsed = 0f; }
            }

            // Horizontal velocity is replaced outright, while vertical velocity from buoyancy is
            // kept but clamped to ±2.
            myRb.linearVelocity = new Vector3(
                (approachDir.x * effectiveSpeed) + (perpendicular.x * burstOffset),
                UnityEngine.Mathf.Clamp(myRb.linearVelocity.y, -2f, 2f),
                (approachDir.z * effectiveSpeed) + (perpendicular.z * burstOffset));

            elapsed += Time.deltaTime;
            yield return null;
        }

        // On exit, horizontal motion stops, and rotation stays frozen rather than being restored.
        myRb.linearVelocity = new Vector3(0f, myRb.linearVelocity.y, 0f);
        myRb.constraints = RigidbodyConstraints.FreezeRotation;
    }

    // --- Speed Nudge from Skill Check ---

    void OnFishingSuccess()
    {
        // Nudges apply only during an active zigzag with a known player.
        if (!_zigzagActive || myRb == null || _playerTransform == null) return;
        // Speed boost toward player
        StartCoroutine(SpeedBoost(pullBonus, 1f));
    }

    void OnFishingFail()
    {
        if (!_zigzagActive || myRb == null || _playerTransform == null) return;
        // Boost feels heavier, but no teleport
        StartCoroutine(SpeedBoost(-pushPenalty, 1f));
    }

    IEnumerator SpeedBoost(float amount, float duration)
    {
        // Each call adds its amount and later subtracts it, so overlapping boosts stack; the speed
        // is held at no less than 0.5 after each change.
        approachSpeed += amount;
        approachSpeed = Mathf.Max(0.5f, approachSpeed);
        yield return new WaitForSeconds(duration);
        approachSpeed -= amount;
        approachSpeed = Mathf.Max(0.5f, approachSpeed);
    }

    // --- Skill Check Triggers ---

    IEnumerator RandomSkillCheckTimer()
    {
        // Waits 5–10 s before the check, then gives up silently if the bobber left the water
        // meanwhile.
        float waitTime = UnityEngine.Random.Range(5f, 10f);
        yield return new WaitForSeconds(waitTime);

        if (!_isUnderwater) yield break;

        StartZigzag();
        
        // Trigger a skill check
        SkillCheckManager.Instance.ForceSkillCheck();
        canva.enabled = true;

        // Suspends until SkillCheckManager reports no active check; the canvas is shown for that
        // whole span.
        yield return new WaitUntil(() => !SkillCheckManager.Instance.IsSkillCheckActive);

        canva.enabled = false;
        
        StopZigzag();

        // Reschedules only while still in the water and unhooked, so hooking something ends the
        // cycle.
        if (_isUnderwater && hookedIdentity == null)
            _skillCheckCoroutine = StartCoroutine(RandomSkillCheckTimer());
    }

    // --- Hook / Pull ---

    void OnCollisionEnter(Collision collision)
    {
        // Hooks are detected only on the server, and the first hook holds until it is released.
        if (isServer == false) return;
        if (hookedTransform != null) return;

        // Falls back to a parent rigidbody for colliders on child objects.
        Rigidbody rb = collision.rigidbody ?? collision.gameObject.GetComponentInParent<Rigidbody>();
        if (rb == null) return;

        NetworkIdentity hookedNetIdentity = rb.GetComponent<NetworkIdentity>()
                                         ?? rb.GetComponentInParent<NetworkIdentity>();
        if (hookedNetIdentity == null) return;
        bool isPlayer = rb.GetComponent<Player>() != null
                     || rb.GetComponent<Barrel>() != null;

        // Send position offset in the target's LOCAL space
        Vector3 localOffset = rb.transform.InverseTransformPoint(transform.position);

        RpcHook(hookedNetIdentity.netId, localOffset, isPlayer);
    }

    [ClientRpc]
    void RpcHook(uint hookedNetId, Vector3 localOffset, bool isPlayer)
    {
        // Clients that have not spawned the target ignore the hook.
        if (!NetworkClient.spawned.TryGetValue(hookedNetId, out NetworkIdentity netHooked))
            return;

        hookedTransform = netHooked.transform;
        hookedIdentity = netHooked;
        _localOffset = localOffset;
        _hookedPlayer = isPlayer;

        // Kinematic plus trigger lets the bobber follow the target's transform without colliding
        // with it.
        myRb.isKinematic = true;
        GetComponent<BoxCollider>().isTrigger = true;

        if (isServer && !isPlayer)
        {
            // Non-player targets are also joined on the server, which makes the bobber's rigidbody
            // follow the hooked body.
            fixedJoint = gameObject.AddComponent<FixedJoint>();
            fixedJoint.connectedBody = netHooked.GetComponent<Rigidbody>();
        }
    }

    [Command]
    public void CmdPullHookedObject(float pullForce, Vector3 spawnPosition)
    {
        if (fixedJoint != null)
        {
            Destroy(fixedJoint);
            fixedJoint = null;
        }
        // The joint is removed and physics restored before the null checks, so this happens even
        // when nothing is hooked.
        myRb.isKinematic = false;

        if (hookedIdentity == null) return;
        Rigidbody hookedRb = hookedIdentity.GetComponent<Rigidbody>();
        if (hookedRb == null) return;

        Vector3 dirToPos = (spawnPosition - hookedRb.position).normalized;
        float distance = Mathf.Max(Vector3.Distance(spawnPosition, hookedRb.position), 1f);
        // Example: pullForce 10, mass 2 and distance 16 give a magnitude of 10·2·4 = 80; any
        // distance under 1 is treated as 1.
        Vector3 pullVector = dirToPos * (pullForce * hookedRb.mass * Mathf.Sqrt(distance));

        if (_hookedPlayer)
        {
            // Players receive triple the vector, applied on the connection that owns the hooked
            // object.
            TargetAddForce(hookedIdentity.connectionToClient, pullVector*3);
        }
        else
            hookedRb.AddForce(pullVector, ForceMode.Impulse);

        hookedIdentity = null;
        hookedTransform = null;
        _hookedPlayer = false;
        // Every client was hooked too (RpcHook), so every client lets go.
        RpcUnhook();
    }

    [ClientRpc]
    void RpcUnhook()
    {
        hookedIdentity = null;
        hookedTransform = null;
        _hookedPlayer = false;
        myRb.isKinematic = false;
    }

    [TargetRpc]
    public void TargetAddForce(NetworkConnection target, Vector3 force)
    {
        // Acts on the receiving client's local player; PlayerBoatFollower's ClearBoatParent is
        // called before the impulse is added.
        Rigidbody localRb = NetworkClient.localPlayer.GetComponent<Rigidbody>();
        if (localRb != null)
        {
            if(localRb.GetComponent<PlayerBoatFollower>())
            {
                localRb.GetComponent<PlayerBoatFollower>().ClearBoatParent();
            }
            localRb.AddForce(force, ForceMode.Impulse);
        }
    }
}
