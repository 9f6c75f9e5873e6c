using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Owner-side tool: the owning client raycasts and sends commands, the server sets the SyncVars,
/// and every client runs the RPCs to show the line and swing.
/// </summary>
public class GrapplingLauncher : ItemTool
{
    [Header("Settings")]
    public float maxRange = 50f;
    public LayerMask grappableLayer;

    [Header("Line Settings")]
    public int lineSegments = 25; // Number of points in the line
    public float lineSag = 2f;    // How much "sag" or spring-like motion the line has
    public Transform shootPoint;

    private LineRenderer lineRenderer;
    private InputAction actionAttack;

    private GrapplingSwing playerSwing;
    /// <summary>
    /// Written only inside commands, so clients see the server's value; the owner may read it as
    /// false for a short while after hooking.
    /// </summary>
    [SyncVar] private bool isHooked;
    [SyncVar] private Vector3 hookedPoint; // Store the point where we hooked
    private Rigidbody hookedRigidbody; // track the contacted rigidbody for dynamic hooks
    private Vector3 hookedLocalPoint;   // stores the hook point in the target's local-space

    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = lineSegments;
        lineRenderer.enabled = false;
    }
    
    public override void OnStartAuthority()
    {
        actionAttack = InputSystem.actions.FindAction("Attack");
        playerSwing = transform.root.GetComponent<GrapplingSwing>();
    }

    void Update()
    {
        UpdateLine();
    }

    void LateUpdate()
    {
        // Only the owner reads input, since actionAttack is assigned in OnStartAuthority and stays
        // null on other clients.
        if (!isOwned) return;

        if (actionAttack.WasPressedThisFrame())
        {
            if (!isHooked)
            {
                TryHook();
            }
            else
            {
                // This is the second click: Request the server to stop the hook
                CmdUnhook();
            }
        }
    }

    public override void OnUnequip()
    {
        if (!isOwned) return;
        if (playerSwing == null)
        {
            playerSwing = transform.root.GetComponent<GrapplingSwing>();
        }
        // Runs before the unhook command so the owner's joint is gone at once, without waiting for
        // the RPC round trip.
        playerSwing?.RemoveHook();
        if (isHooked)
        {
            CmdUnhook();
        }
    }

    void TryHook()
    {
        Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);

        if (Physics.Raycast(ray, out RaycastHit hit, maxRange, grappableLayer))
        {
            Rigidbody hitRb = hit.rigidbody;
            // If we hit a rigidbody that is the player itself (ignore) skip hooking
            if (hitRb != null && hitRb == transform.root.GetComponent<Rigidbody>())
            {
                return;
            }

            // Send both the point and the hit object (may be null if static)
            CmdHook(hit.point, hitRb != null ? hitRb.gameObject : null);
        }
    }
    
    [Command]
    void CmdHook(Vector3 point, GameObject targetObject)
    {
        // SyncVars updated on Server
        hookedPoint = point;
        isHooked = true;

        // Pass target object to clients so they can setup their line/swing similarly
        RpcHook(point, targetObject);
    }
    
    [ClientRpc]
    void RpcHook(Vector3 point, GameObject targetObject)
    {
        lineRenderer.enabled = true;

        if (playerSwing == null)
        {
            playerSwing = transform.root.GetComponent<GrapplingSwing>();
        }

        if (targetObject != null)
        {
            hookedRigidbody = targetObject.GetComponent<Rigidbody>();
            // A target without a Rigidbody gives a zero local point; hookedRigidbody is then null,
            // so UpdateLine never uses that point.
            hookedLocalPoint = hookedRigidbody != null
                ? hookedRigidbody.transform.InverseTransformPoint(point)
                : Vector3.zero;
        }
        else
        {
            hookedRigidbody = null;
        }

        Rigidbody targetRb = targetObject != null ? targetObject.GetComponent<Rigidbody>() : null;
        playerSwing?.ApplyHook(point, targetRb);
    }
    
    [Command]
    public void CmdUnhook()
    {
        isHooked = false;
        hookedPoint = Vector3.zero; // Clear the point
        RpcUnhook();
    }
    
    [ClientRpc]
    void RpcUnhook()
    {
        lineRenderer.enabled = false;
        hookedRigidbody = null;

        if (playerSwing == null)
        {
            playerSwing = transform.root.GetComponent<GrapplingSwing>();
        }
        // Fallback for the case where the swing is not on the root object.
        if (playerSwing == null)
        {
            playerSwing = GetComponentInParent<GrapplingSwing>();
        }

        playerSwing?.RemoveHook();
    }
    
    void UpdateLine()
    {
        if (!lineRenderer) return;

        // If hooked to a rigidbody we keep the endpoint updated by transforming the local point.
        if (isHooked && hookedRigidbody != null)
        {
            // Runs on every client and overwrites the synced point locally, so the line tracks the
            // moving body between server updates.
            hookedPoint = hookedRigidbody.transform.TransformPoint(hookedLocalPoint);
        }

        if (!isHooked)
        {
            // When unhooked, all points sit on the muzzle so that a line shown again has no stale
            // shape.
            for (int i = 0; i < lineSegments; i++)
            {
                lineRenderer.SetPosition(i, shootPoint.position);
            }
            return;
        }
    
        // Calculate points along a line between the muzzle and the hook point
        for (int i = 0; i < lineSegments; i++)
        {
            // Needs at least two segments; with lineSegments = 1 this divides zero by zero. With
            // 25 segments, t goes 0, 1/24, ... 1.
            float t = (float)i / (lineSegments - 1);

            // Linearly interpolate between muzzle (gun) and hookedPoint
            Vector3 pos = Vector3.Lerp(shootPoint.position, hookedPoint, t);

            lineRenderer.SetPosition(i, pos);
        }
    }
}
