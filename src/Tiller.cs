/*
 * Steers a boat's tiller from the Move action of the holding player and passes the result on to
 * the rudder. OnEnable finds the BoatController, and UpdateBoat caches its Rudder and the children
 * lying furthest forward and back; Interact toggles holding; FixedUpdate moves, limits and
 * recentres the synced angle, then turns the tiller mesh and the rudder from it. The server keeps
 * the synced value, which the holder updates through a command.
 */
using Mirror;
using UnityEngine.InputSystem;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Turns while a player within 5 units holds it, springs back to centre otherwise, and sends each
/// angle the holder changes to the server.
/// </summary>
public class Tiller : NetworkBehaviour, IInteractable
{
    [Header("Boat")]
    BoatController boatController;
    
    Rigidbody rb;

    [SerializeField] GameObject tiller;
    public GameObject front, back; // front and back of the boat, used to do tests for rotation

    [Header("Tiller Values")]

    [SyncVar]
    public float currentRotation;
    public float CurrentRotation { get { return currentRotation; } }

    [Header("Interaction")]
    bool interact = false;

    InputAction moveInput;

    Player interactingPlayer;

    Rudder rudder;

    void Start()
    {
        if (GetComponentInParent<FakeBoat>())
        {
            Destroy(this);
            return;
        }

        moveInput = InputSystem.actions.FindAction("Move");
    }

    /// <summary>
    /// Clears the holder's flag so the player is not left marked as interacting when this component
    /// goes away.
    /// </summary>
    void OnDestroy()
    {
        interact = false;
        if (interactingPlayer != null)
            interactingPlayer.isInteracting = false;
    }

    void OnEnable()
    {
        // Inactive objects are included, so a disabled boat is still found; a BoatController must
        // exist whenever this is enabled.
        boatController = FindFirstObjectByType<BoatController>(FindObjectsInactive.Include);
        rb = boatController.GetComponent<Rigidbody>();

        UpdateBoat();
    }

    public void UpdateBoat()
    {
        rudder = boatController.GetComponentInChildren<Rudder>();

        float biggestValue = float.MinValue;
        float smallestValue = float.MaxValue;

        front = null;
        back = null;

        // Only direct children are compared, by their z in the tiller's local space: with children
        // at local z 3, -1 and -4, front is the first and back the last.
        foreach (Transform child in boatController.transform)
        {
            var localPosition = transform.InverseTransformPoint(child.position);

            if (localPosition.z > biggestValue)
            {
                biggestValue = localPosition.z;
                front = child.gameObject;
            }

            if (localPosition.z < smallestValue)
            {
                smallestValue = localPosition.z;
                back = child.gameObject;
            }
        }
    }

    public void Interact(Player player)
    {
        // If they are previously interacting, set it to false, if not do the opposite
        interact = !interact;
        player.isInteracting = interact;
        // Kept even on release so OnDestroy can still clear this player's flag.
        interactingPlayer = player;
    }

    public string GetLabel(Player player)
    {
        if (!interact)
            return "Take the wheel";
        else
            return "Let go";
    }

    void FixedUpdate()
    {
        float prevRot = currentRotation;

        Vector2 moveValue = Vector2.zero;
        if (interact)
        {
            // A holder more than 5 units away drops the tiller without having to interact again.
            if (Vector3.Distance(interactingPlayer.transform.position, transform.position) > 5.0f)
            {
                interact = false;
                interactingPlayer.isInteracting = false;
            }
            else
            {
                
                moveValue = moveInput.ReadValue<Vector2>();

                // Input is scaled by speed and step time: x = 1, speed 60 and a 0.02 step add 1.2
                // degrees before the clamp.
                currentRotation += moveValue.x * boatController.tillerRotationSpeed * Time.deltaTime;
                currentRotation = Mathf.Clamp(currentRotation, -boatController.tillerMaxRotationAngle, boatController.tillerMaxRotationAngle);
            }
        }


        // The angle springs back when this step left it unchanged, which includes not being held
        // and being pushed against a clamp limit, or when the holder gives no sideways input.
        if (currentRotation == prevRot || (interact && moveValue.x == 0.0f))
        {
            float magnitude = boatController.tillerBackRotationSpeed * Time.deltaTime;

            // Snaps to zero once within one step, so the angle does not overshoot and swing back
            // and forth around centre.
            if (math.abs(currentRotation) < magnitude)
                currentRotation = 0.0f;
            else if (currentRotation > 0.0f)
                currentRotation -= magnitude;
            else
                currentRotation += magnitude;
        }

        // Only the holder sends its angle; the others spring back their own copy until it syncs.
        if(interact && currentRotation != prevRot)
            CmdSetCurrentRotation(currentRotation);

        Quaternion eulerRotation = Quaternion.Euler(new Vector3(-currentRotation, -90.0f, 0.0f));
        tiller.transform.localRotation = eulerRotation; // Rotate for visual rotation

        if (!rudder)
            return;

        // Maps the tiller range onto the rudder range with the opposite sign: a maximum of 30 for
        // the tiller and 45 for the rudder turn a tiller angle of 10 into a rudder angle of -15.
        float rudderRotation = (-currentRotation / boatController.tillerMaxRotationAngle) * boatController.rudderMaxRotationAngle;
        rudder.UpdateRotation(rudderRotation);
    }

    /// <summary>
    /// Any client may call this, so the server drops NaN or infinite angles and clamps the rest
    /// before the SyncVar carries the value to clients.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdSetCurrentRotation(float angle)
    {
        if (float.IsNaN(angle) || float.IsInfinity(angle))
            return;

        currentRotation = Mathf.Clamp(angle, -boatController.tillerMaxRotationAngle, boatController.tillerMaxRotationAngle);
    }
}
