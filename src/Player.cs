using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The player. Health and oxygen are synced and changed on the server, by sea creatures and by the Cmd
/// methods; the local HUD reads them every frame. Under water oxygen runs down, and once it is out health
/// drains. At no health, or on CmdDie, the player dies: it is hidden and a Barrel with its name takes its
/// place as the connection's player, until another player uses the barrel and CmdRespawn brings it back.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Player : NetworkBehaviour
{
    [Header("Health and oxygen")]
    [SyncVar] public float hp = 100f;
    [SyncVar] public int oxygene = 100;
    [SerializeField] private float maxHp = 100f;
    [SerializeField] private int maxOxygen = 100;
    [Tooltip("Seconds under water for each point of oxygen lost.")]
    [SerializeField] private float oxygenLossInterval = 0.5f;
    [Tooltip("Health lost each second once oxygen is out.")]
    [SerializeField] private float drowningDamagePerSecond = 10f;
    [Tooltip("Height of the head above the player's origin: depth is measured there.")]
    [SerializeField] private float headHeight = 1.6f;

    [Header("Walking")]
    [SerializeField] private float walkSpeed = 5f;
    [SerializeField] private float acceleration = 30f;
    [Tooltip("Deceleration toward the walking speed, or to a stop when no direction is held.")]
    [SerializeField] private float braking = 20f;
    [SerializeField] private float groundCheckDistance = 0.2f;

    [Header("Looking")]
    [Tooltip("Degrees turned for each pixel the mouse moves.")]
    [SerializeField] private float lookSensitivity = 0.1f;
    [Tooltip("How far the camera tilts up or down, in degrees.")]
    [SerializeField] private float maxPitch = 80f;

    [Header("Death")]
    [SerializeField] private GameObject barrelPrefab;

    /// <summary>Height of the head above the water surface: below 0 is under water.</summary>
    public float depth { get; private set; }
    public bool IsGrounded { get; private set; }
    /// <summary>True while a menu holds the cursor.</summary>
    [HideInInspector] public bool inMenu;
    /// <summary>True while holding the tiller.</summary>
    [HideInInspector] public bool isInteracting;

    private Rigidbody rb;
    private PlayerBoatFollower boatFollower;
    private WavesGenerator waves;
    private InputAction moveAction, lookAction;
    private Transform view;
    private PauseMenu pauseMenu;
    private float brakingSilencedUntil;
    private bool brakingSilencedUntilGrounded;
    private float oxygenTimer;
    private Barrel barrel;
    private Vector3? aboardAt;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        boatFollower = GetComponent<PlayerBoatFollower>();
    }

    void Start()
    {
        waves = FindFirstObjectByType<WavesGenerator>();
        moveAction = InputSystem.actions.FindAction("Move");
        lookAction = InputSystem.actions.FindAction("Look");
        view = GetComponentInChildren<Camera>(true)?.transform;
        pauseMenu = FindFirstObjectByType<PauseMenu>(FindObjectsInactive.Include);
        // Another machine's player is moved and floated by that machine (its swimming is local, see
        // ToggleNetworkedBehaviours): here its body only follows.
        if (!isLocalPlayer) rb.isKinematic = true;
    }

    // The pause menu's object being active is what paused means (see PauseMenu).
    private bool Paused => pauseMenu != null && pauseMenu.gameObject.activeSelf;

    public override void OnStartLocalPlayer()
    {
        // The first-person view holds the cursor; menus free it.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Update()
    {
        // Aboard, the fake player walks the boat's still copy and this player stands at the same place on the boat;
        // moved off that place since (a teleport), it has left the boat.
        if (!Aboard(out Rigidbody fake)) aboardAt = null;
        else if (aboardAt.HasValue && transform.position != aboardAt.Value) { boatFollower.ClearBoatParent(); aboardAt = null; }
        else aboardAt = transform.position = boatFollower.PositionToBoat(fake.position, true);
        depth = waves != null ? transform.position.y + headHeight - waves.GetWaterHeight(transform.position) : headHeight;
        IsGrounded = Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, 0.1f + groundCheckDistance,
            ~LayerMask.GetMask("Player"), QueryTriggerInteraction.Ignore);
        if (IsGrounded) brakingSilencedUntilGrounded = false;
        if (isServer) Breathe();
        if (isLocalPlayer && !inMenu && !Paused) Look();
    }

    void FixedUpdate()
    {
        if (isLocalPlayer && !inMenu && !isInteracting && !Paused) Walk();
    }

    // The Look action turns the player left and right and tilts its camera, within maxPitch: a look up
    // (y above 0) tilts it up. Without a look the camera keeps its tilt.
    private void Look()
    {
        Vector2 look = lookAction != null ? lookAction.ReadValue<Vector2>() * lookSensitivity : Vector2.zero;
        if (look == Vector2.zero || view == null) return;
        transform.Rotate(0f, look.x, 0f, Space.World);
        float pitch = Mathf.DeltaAngle(0f, view.localEulerAngles.x) - look.y;
        view.localRotation = Quaternion.Euler(Mathf.Clamp(pitch, -maxPitch, maxPitch), 0f, 0f);
    }

    // Moves toward the walking velocity the Move action asks for, relative to where the player faces.
    private void Walk()
    {
        Vector2 input = moveAction != null ? Vector2.ClampMagnitude(moveAction.ReadValue<Vector2>(), 1f) : Vector2.zero;
        Rigidbody body = Aboard(out Rigidbody fake) ? fake : rb;
        Quaternion facing = fake != null ? boatFollower.RotationToBoat(transform.rotation, false) : transform.rotation;
        Vector3 target = facing * new Vector3(input.x, 0f, input.y) * walkSpeed;
        target.y = 0f;
        Vector3 velocity = body.linearVelocity;
        Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
        bool slowingDown = horizontal.magnitude > target.magnitude;
        if (slowingDown && (Time.time < brakingSilencedUntil || brakingSilencedUntilGrounded)) return;
        float rate = slowingDown ? braking : acceleration;
        horizontal = Vector3.MoveTowards(horizontal, target, rate * Time.fixedDeltaTime);
        body.linearVelocity = new Vector3(horizontal.x, velocity.y, horizontal.z);
    }

    private bool Aboard(out Rigidbody fake)
    {
        fake = boatFollower != null && boatFollower.IsOnBoat && boatFollower.fakePlayer != null ? boatFollower.fakePlayer.GetComponent<Rigidbody>() : null;
        return fake != null;
    }

    [Server]
    private void Breathe()
    {
        if (barrel != null) return;
        if (depth < 0f)
        {
            oxygenTimer += Time.deltaTime;
            for (; oxygenTimer >= oxygenLossInterval; oxygenTimer -= oxygenLossInterval)
                oxygene = Mathf.Max(0, oxygene - 1);
            if (oxygene == 0) hp -= drowningDamagePerSecond * Time.deltaTime;
        }
        else oxygenTimer = 0f;
        if (hp <= 0f) Die();
    }

    /// <summary>Lets momentum carry the player (a dash) without braking, for the given time.</summary>
    public void SilenceBraking(float seconds)
    {
        brakingSilencedUntil = Mathf.Max(brakingSilencedUntil, Time.time + seconds);
    }

    /// <summary>The swing's momentum carries the player until it lands.</summary>
    public void OnGrappleReleased()
    {
        brakingSilencedUntilGrounded = true;
    }

    [Command]
    public void CmdLoseLife(int amount) => hp = Mathf.Max(0f, hp - amount);

    [Command]
    public void CmdLoseOxygen(int amount) => oxygene = Mathf.Max(0, oxygene - amount);

    [Command]
    public void CmdGainLife(int amount) => hp = Mathf.Min(maxHp, hp + amount);

    [Command]
    public void CmdGainOxygen(int amount) => oxygene = Mathf.Min(maxOxygen, oxygene + amount);

    /// <summary>Sent by another player's weapon, hence no authority needed.</summary>
    [Command(requiresAuthority = false)]
    public void CmdDealDamage(float damage) => hp -= damage;

    [Command]
    public void CmdDie() => Die();

    // The barrel is owned by this player's connection and becomes its player, so its name and the
    // revive reach this player.
    [Server]
    private void Die()
    {
        if (barrel != null) return;
        hp = 0f;
        GameObject barrelObject = Instantiate(barrelPrefab, transform.position, Quaternion.identity);
        barrel = barrelObject.GetComponent<Barrel>();
        barrel.player = this;
        if (connectionToClient != null) NetworkServer.ReplacePlayerForConnection(connectionToClient, barrelObject, ReplacePlayerOptions.KeepAuthority);
        else NetworkServer.Spawn(barrelObject);
        RpcSetVisible(false);
        GameEventsManager.instance?.miscEvents.SomeoneDeath();
        FindFirstObjectByType<GameOver>()?.PlayerDie(barrel.playerName);
    }

    /// <summary>Sent from this player's own client when its barrel is used: back where the barrel is.</summary>
    [Command]
    public void CmdRespawn()
    {
        if (barrel == null) return;
        hp = maxHp;
        oxygene = maxOxygen;
        transform.position = barrel.transform.position + Vector3.up;
        rb.linearVelocity = Vector3.zero;
        RpcSetVisible(true);
        if (connectionToClient != null) NetworkServer.ReplacePlayerForConnection(connectionToClient, gameObject, ReplacePlayerOptions.KeepAuthority);
        NetworkServer.Destroy(barrel.gameObject);
        barrel = null;
    }

    [ClientRpc]
    private void RpcSetVisible(bool visible) => gameObject.SetActive(visible);
}
