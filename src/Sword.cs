/*
 * Networked sword that runs a three-step attack combo, a sphere hitbox that is open between
 * animation events, a blade trail and a dash on cooldown. Start adds trail start and end events to
 * the attack clips, and those events open and close the hitbox and toggle the trail. Only the
 * owning client reads input, detects hits and sends damage commands. Attack animation, trail and
 * dash effects reach the other clients through commands whose RPCs leave out the owner, which has
 * already applied them locally.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public class Sword : ItemTool
{
    InputAction actionAttack;
    InputAction actionDash;
    InputAction actionMove;
    
    /// <summary>
    /// Blocks a new dash until the cooldown runs out; set in Dash and cleared in Update.
    /// </summary>
    bool dashActive = false;
    float dashCooldown;

    public float dashImpulse = 150;
    float dashCooldownValue = 4;
    float dashDuration = 0.25f;

    [Header("Hitbox")]
    [SerializeField] float hitboxRadius = 1.2f;
    [SerializeField] float damage = 20f;

    /// <summary>
    /// Colliders already damaged this swing, cleared at each trail start and end so each collider
    /// is hit at most once per swing.
    /// </summary>
    HashSet<Collider> alreadyHitThisSwing = new HashSet<Collider>();
    bool hitboxActive;

    bool comboActive = false;
    /// <summary>
    /// Attacks made in the current combo, 1 to 3 right after Attack; set back to 0 when the combo
    /// ends.
    /// </summary>
    int currentIndexCombo;       
    /// <summary>
    /// Seconds left to chain the next attack; each attack sets it to 1.5.
    /// </summary>
    float comboTimer = 0f;

    [SerializeField] private DashVFX dashVFX;

    [SerializeField] TrailRenderer trailRenderer;

    Animator anim;

    public void Start()
    {
        if (trailRenderer != null)
            trailRenderer.emitting = false;

        anim = GetComponentInParent<Animator>();
        if (anim == null) return;
        
        // Times are seconds into each clip. AddEventByName skips a function and time pair that is
        // already on the clip, so running Start again does not stack duplicate events on the clip.
        AddEventByName("attack1", 3.83f, "OnAttackTrailStart");
        AddEventByName("attack1", 5.33f,  "OnAttackTrailEnd");

        AddEventByName("attack2", 2.9f, "OnAttackTrailStart");
        AddEventByName("attack2", 5.33f,  "OnAttackTrailEnd");

        AddEventByName("attack3", 1.57f, "OnAttackTrailStart");
        AddEventByName("attack3", 4.27f,  "OnAttackTrailEnd");
    }
    
    public override void OnStartAuthority()
    {
        // Only the owning client looks up actions; Update and LateUpdate check isOwned before
        // reading them. The dash uses the action named Aim.
        actionAttack = InputSystem.actions.FindAction("Attack");
        actionDash   = InputSystem.actions.FindAction("Aim");
        actionMove   = InputSystem.actions.FindAction("Move");
        
    }
    void Update()
    {
        if (isOwned && actionAttack.WasPressedThisFrame())
        {
            // Example: three presses within 1.5 s of each other give CurrentAttack 1, 2 and 3. The
            // third attack closes the combo, so the next press starts over at 1.
            if (!comboActive)
            {
                StartCombo();
            }
            else if (comboActive && currentIndexCombo < 3)
            {
                Attack();
            }
        }
        // When the chaining window runs out, the combo resets and the next press starts again at
        // attack 1.
        if (comboTimer > 0f)
        {
            comboTimer -= Time.deltaTime;
            if (comboTimer <= 0f)
            {
                comboActive = false;
                currentIndexCombo = 0;
            }
        }

        // dashActive stays true for the whole cooldown Dash sets, 4 s by default.
        if (dashCooldown > 0)
        {
            dashCooldown -= Time.deltaTime;
            if(dashCooldown <= 0)
            {
                dashActive = false;
                dashCooldown = 0;
            }
        }
        
        if (isOwned && hitboxActive)
        {
            DetectHits();
        }
    }
    void LateUpdate()
    {
        if (isOwned && actionDash.WasPressedThisFrame() && !dashActive)
        {
            Dash();
        } 
    }
    
    void StartCombo()
    {
        currentIndexCombo = 0;   
        Attack();
    }

    /// <summary>
    /// The combo count advances before the checks for a local player and animator, so it moves on
    /// even when no animation is played.
    /// </summary>
    void Attack()
    {
        comboActive = true;
        comboTimer = 1.5f;
        currentIndexCombo++;
        
        NetworkIdentity player = NetworkClient.localPlayer;
        if (player == null) return;

        Animator anim = player.GetComponentInChildren<Animator>();
        if (anim == null) return;
        
        if (player.isOwned)
        {
            anim.SetTrigger("HasAttacked");
            anim.SetInteger("CurrentAttack", currentIndexCombo);
            CmdSyncAttack(currentIndexCombo);
        }
        
        // After the third attack the combo closes at once instead of waiting out the timer.
        if (currentIndexCombo == 3)
        {
            comboTimer = 0f;
            comboActive = false;
            currentIndexCombo = 0;
        }
    }
    
    [Command]
    void CmdSyncAttack(int comboIndex)
    {
        RpcSyncAttack(comboIndex);
    }

    /// <summary>
    /// The owner is excluded because Attack already set its animator.
    /// </summary>
    [ClientRpc(includeOwner = false)]
    void RpcSyncAttack(int comboIndex)
    {
        Animator anim = GetComponentInParent<Animator>();
        if (anim == null) return;
        anim.SetInteger("CurrentAttack", comboIndex);
        anim.SetTrigger("HasAttacked");
    }

    
    
    /// <summary>
    /// Runs each frame while the hitbox is open. Colliders under the local player's root are
    /// skipped, and the first of Player, Kraken or Shark found on a parent decides which damage
    /// command is sent.
    /// </summary>
    void DetectHits()
    {
        if (NetworkClient.localPlayer == null) return;

        Transform bladeCenter = GetBladeCenter();
        Collider[] hits = Physics.OverlapSphere(bladeCenter.position, hitboxRadius);

        foreach (Collider hit in hits)
        {
            if (alreadyHitThisSwing.Contains(hit)) continue;
            if (hit.transform.root == NetworkClient.localPlayer.transform.root) continue;

            // Recorded before the type checks, so a collider with none of the three components is
            // not examined again this swing.
            alreadyHitThisSwing.Add(hit);

            // Player
            Player target = hit.GetComponentInParent<Player>();
            if (target != null)
            {
                target.CmdDealDamage(damage);
                continue;
            }

            // Kraken
            Kraken kraken = hit.GetComponentInParent<Kraken>();
            if (kraken != null)
            {
                kraken.CmdTakeDamage(damage);
                continue;
            }

            // Shark
            Shark shark = hit.GetComponentInParent<Shark>();
            if (shark != null)
            {
                shark.CmdTakeDamage(damage);
                continue;
            }
        }
    }

    Transform GetBladeCenter()
    {
        // A child named lam marks the blade; without it the sword's own position is the hitbox
        // center.
        Transform blade = transform.Find("lam");
        return blade != null ? blade : transform;
    }

    void OnDrawGizmosSelected()
    {
        Vector3 bladeCenter = GetBladeCenter() != null 
            ? GetBladeCenter().position 
            : transform.position;

        // Red while the hitbox is open, translucent orange otherwise.
        Gizmos.color = hitboxActive ? Color.red : new Color(1f, 0.5f, 0f, 0.4f);
        Gizmos.DrawWireSphere(bladeCenter, hitboxRadius);
    }


    /// <summary>
    /// Called by the clip events added in Start on every client animating the sword, so only the
    /// owner sends the command, and only the owner's Update acts on hitboxActive.
    /// </summary>
    public void OnAttackTrailStart()
    {
        Debug.Log("Trail Start");
        EnableTrail();

        if (isOwned)
            CmdEnableTrail();

        hitboxActive = true;
        alreadyHitThisSwing.Clear();
    }

    public void OnAttackTrailEnd()
    {
        Debug.Log("Trail End");
        DisableTrail();

        if (isOwned)
            CmdDisableTrail();

        hitboxActive = false;
        alreadyHitThisSwing.Clear();
    }
    
    private void EnableTrail()
    {
        if (trailRenderer == null) return;
        trailRenderer.Clear();
        trailRenderer.emitting = true;
    }

    private void DisableTrail()
    {
        if (trailRenderer == null) return;
        trailRenderer.emitting = false;
    }

    /// <summary>
    /// Server relays the trail state to the other clients.
    /// </summary>
    [Command]
    private void CmdEnableTrail()
    {
        RpcEnableTrail();
    }

    [ClientRpc(includeOwner = false)]
    private void RpcEnableTrail()
    {
        EnableTrail();
    }

    [Command]
    private void CmdDisableTrail()
    {
        RpcDisableTrail();
    }

    [ClientRpc(includeOwner = false)]
    private void RpcDisableTrail()
    {
        DisableTrail();
    }
    
    /// <summary>
    /// Adds the event to the first clip with that name unless an event with the same function and
    /// exactly the same time is already there; logs a warning if no clip matches.
    /// </summary>
    void AddEventByName(string clipName, float time, string functionName)
    {
        foreach (AnimationClip clip in anim.runtimeAnimatorController.animationClips)
        {
            if (clip.name == clipName)
            {
                foreach (AnimationEvent existing in clip.events)
                {
                    if (existing.functionName == functionName && existing.time == time)
                        return;
                }

                AnimationEvent evt = new AnimationEvent();
                evt.functionName = functionName;
                evt.time = time;
                clip.AddEvent(evt);
                return;
            }
        }
        
        Debug.LogWarning($"Clip '{clipName}' non trouvé !");
    }

    void Dash()
    {
        Debug.Log("Dash!");
        GameObject player = NetworkClient.localPlayer.gameObject;
        Rigidbody rb = player.GetComponent<Rigidbody>();
        Player p = player.GetComponent<Player>();

        if (rb == null) return;
        Debug.Log("rb non null");

        if (dashActive) return;
        Debug.Log("dashActive");

        dashActive = true;
        // With the default of 4, Update clears dashActive 4 s later.
        dashCooldown = dashCooldownValue;

        Transform camTransform = Camera.main.transform;
        Vector3 dashDirection = GetDashDirection(camTransform);

        Debug.Log($"rb: {rb} | direction: {dashDirection} | dashImpulse: {dashImpulse}");
        
        if (dashVFX != null)
            dashVFX.PlayDashVFX(player.transform.position, dashDirection);
        // The effect plays locally first, then the command shows it to the other clients, because
        // the RPC leaves out the owner.
        CmdPlayDashVFX(player.transform.position, dashDirection);

        // Braking is silenced for the dash plus 0.15 s, which is 0.4 s with the defaults.
        if (p != null) p.SilenceBraking(dashDuration + 0.15f);
        PlayerBoatFollower aboard = player.GetComponent<PlayerBoatFollower>();
        // On a boat the force goes to the fake player's rigidbody, with the direction rotated by
        // the boat follower's RotationToBoat.
        if (aboard != null && aboard.IsOnBoat && aboard.fakePlayer != null) { rb = aboard.fakePlayer.GetComponent<Rigidbody>(); dashDirection = aboard.RotationToBoat(Quaternion.identity, false) * dashDirection; }
        
        StartCoroutine(DashRoutine(rb, dashDirection));
    }
    /// <summary>
    /// With no move input the dash follows the camera's full forward, including its vertical part.
    /// Otherwise the input is laid onto the flattened camera forward and right, so input (1, 1)
    /// dashes halfway between them.
    /// </summary>
    Vector3 GetDashDirection(Transform camTransform)
    {
        Vector2 move = actionMove?.ReadValue<Vector2>() ?? Vector2.zero;

        float inputX = move.x;
        float inputY = move.y;

        if (inputX == 0f && inputY == 0f)
            return camTransform.forward;

        Vector3 forward = new Vector3(camTransform.forward.x, 0f, camTransform.forward.z).normalized;
        Vector3 right   = new Vector3(camTransform.right.x,   0f, camTransform.right.z).normalized;

        return (forward * inputY + right * inputX).normalized;
    }

    /// <summary>
    /// Force follows a sine curve, near zero at the start, full at mid-dash and falling again. With
    /// the 0.25 s default, elapsed 0.125 s gives sin(0.5π) = 1, the full 150 impulse.
    /// </summary>
    System.Collections.IEnumerator DashRoutine(Rigidbody rb, Vector3 dashDirection)
    {
        float elapsed = 0f;
        while (elapsed < dashDuration)
        {
            // After WaitForFixedUpdate, Time.deltaTime returns the fixed step, so elapsed counts
            // physics steps; at a 0.02 s step that is about 13 impulses.
            elapsed += Time.deltaTime;
            float progress = Mathf.Sin((elapsed / dashDuration) * Mathf.PI);

            rb.AddForce(dashDirection * dashImpulse * progress, ForceMode.Impulse);
            // One impulse a physics step, so the dash is as long at any frame rate.
            yield return new WaitForFixedUpdate();
        }
    }
    
    
    [Command]
    void CmdPlayDashVFX(Vector3 position, Vector3 direction)
    {
        RpcPlayDashVFX(position, direction);
    }

    [ClientRpc(includeOwner = false)]
    void RpcPlayDashVFX(Vector3 position, Vector3 direction)
    {
        if (dashVFX != null)
            dashVFX.PlayDashVFX(position, direction);
    }
}
