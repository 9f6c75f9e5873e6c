using Mirror;
using UnityEngine;

/// <summary>
/// This script follows the rules of using a boat, which is mainly controlling the player's movement to start control.
/// A fake boat will be spawned when the player is on the boat to make the player has the same movement at the boat. 
/// When the player exits the boat the player will have a small delay to exit the boat with a momentum.
/// </summary>
public class PlayerBoatFollower : NetworkBehaviour
{
    [SerializeField] float rayStartOffset = 0.5f;
    [SerializeField] float raycastDistance = 2f;
    public GameObject fakePlayerPrefab;

    public float boatExitTimeout = 0.5f;
    /// <summary>
    /// Starting at -1 delays the first boarding check by 1 + boatExitTimeout seconds, which is 1.5
    /// s with the defaults.
    /// </summary>
    float boatExitTimer = -1f;

    [SerializeField] LayerMask groundMask;

    /////Position of all value/////

    bool isOnBoat = false;
    public bool IsOnBoat
    {
        get { return isOnBoat; }
    }
    public bool enterInBoat = false;

    //Script reference.
    BoatManager boatManager;
    FakeBoat fakeBoat;

    //Gameobject real and fake.
    public GameObject fakePlayer;
    Rigidbody rb;

    //Network
    [SyncVar(hook = nameof(OnCollisionTriggerChanged))]
    bool isCollisionTrigger = false;

    private void Start()
    {
        boatManager = FindFirstObjectByType<BoatManager>(FindObjectsInactive.Include);
        fakeBoat = FindFirstObjectByType<FakeBoat>(FindObjectsInactive.Include);

        rb = GetComponent<Rigidbody>();

        // The fake boat's colliders stay off until someone boards, so nothing collides with it
        // while it is unused.
        Collider[] childColliders = fakeBoat.GetComponentsInChildren<Collider>();

        foreach (Collider childCollider in childColliders)
        {
            childCollider.enabled = false;
        }
    }

    private void Update()
    {
        // Update the exit boat timer if it's not already at the timeout value.
        if (boatExitTimer != boatExitTimeout && boatExitTimer < boatExitTimeout)
        {
            boatExitTimer += Time.deltaTime;

            if (boatExitTimer >= boatExitTimeout)
            {
                boatExitTimer = boatExitTimeout;
            }
        }

        // If the boat exit timer hasn't reached the timeout value, return.
        if (boatExitTimer != boatExitTimeout) return;

        if (!isOnBoat)
        {
            RaycastHit hit;

            // Perform a raycast to detect if the player is near a boat.
            if (Physics.Raycast(rb.transform.position + (Vector3.up * rayStartOffset), Vector3.down, out hit, raycastDistance, groundMask))
            {
                // If the raycast hits a boat and the player is the local player, set the boat parent.
                if (hit.collider.gameObject.GetComponentInParent<Boat>() && isLocalPlayer)
                {
                    Debug.Log("Enter in boat!");
                    SetBoatParent();
                }
            }
        }
        else
        {
            RaycastHit hit;
            // While aboard, the check uses the fake player, because the real rigidbody is
            // kinematic. Leaving the FakeBoat, or having nothing below, ends the ride.
            bool rayCast = Physics.Raycast(fakePlayer.transform.position + (Vector3.up * rayStartOffset), Vector3.down, out hit, raycastDistance, groundMask);
            bool clear = false;

            // If the raycast hits something, check if it's the fake boat. If not, clear the boat parent.
            if (rayCast)
            {
                if (!hit.collider.gameObject.GetComponentInParent<FakeBoat>())
                {
                    clear = true;
                }
            } else clear = true;

            if (clear && isLocalPlayer)
            {
                ClearBoatParent();
            }
        }
    }

    /// <summary>
    /// Sets the player's parent object to the boat and teleports the player to the boat's seat.
    /// </summary>
    public void SetBoatParent()
    {   
        if (isOnBoat) return;

        // Set isOnBoat flag to true and enterInBoat flag to true.
        isOnBoat = true;
        enterInBoat = true;

        // Calculate the new position and rotation of the fake player based on the boat's position and rotation.
        Vector3 otherPosition = PositionToBoat(transform.position, false);
        Quaternion otherRotation = RotationToBoat(transform.rotation, false);

        // Set the rigidbody to kinematic to prevent physics interactions.
        rb.isKinematic = true;

        // Instantiate the fake player prefab at the new position and rotation.
        fakePlayer = Instantiate(fakePlayerPrefab, otherPosition, otherRotation);

        // Set the fake player's velocity and angular velocity to match the original player.
        fakePlayer.GetComponent<Rigidbody>().linearVelocity = rb.linearVelocity;
        fakePlayer.GetComponent<Rigidbody>().angularVelocity = rb.angularVelocity;

        // Enable the collision trigger.
        isCollisionTrigger = true;

        // Enable the colliders on the fake boat.
        Collider[] childColliders = fakeBoat.GetComponentsInChildren<Collider>();
        foreach (Collider childCollider in childColliders)
        {
            childCollider.enabled = true;
        }
    }

    /// <summary>
    /// Clears the boat parent for the player.
    /// </summary>
    public void ClearBoatParent()
    {
        // The reset happens even when not aboard, so every call postpones the next boarding check
        // by boatExitTimeout.
        boatExitTimer = 0;
        Debug.Log("Exit boat!");

        // Return if the player is not currently on a boat.
        if (!isOnBoat) return;

        isOnBoat = false;

        // Destroy the fake player object.
        if (fakePlayer != null)
        {
            // Re-enable physics interactions for the player rigidbody.
            rb.isKinematic = false;

            isCollisionTrigger = false;

            // Set the player's linear and angular velocity to match the fake player's.
            rb.linearVelocity = fakePlayer.GetComponent<Rigidbody>().linearVelocity;
            rb.angularVelocity = fakePlayer.GetComponent<Rigidbody>().angularVelocity;
            Destroy(fakePlayer);
            fakePlayer = null;
        }

        // Disable the colliders on the fake boat.
        Collider[] childColliders = fakeBoat.GetComponentsInChildren<Collider>();
        foreach (Collider childCollider in childColliders)
        {
            childCollider.enabled = false;
        }
    }

    /// <summary>
    /// Forces the player to exit the boat after a certain amount of time has passed since they entered it.
    /// </summary>
    /// <param name="timer">The amount of time that has passed since the player entered the boat.</param>
    public void ForceExitBaot(float timer)
    {
        ClearBoatParent();
        // The wait before boarding again equals timer. For example, timeout 0.5 and timer 0.2
        // start at 0.3, which reaches 0.5 after 0.2 s. A negative timer puts the value above the
        // timeout, where it never counts again, and Update returns early from then on.
        boatExitTimer = (boatExitTimeout - timer);
    }

    /// <summary>
    /// Converts a position from one space to another.
    /// </summary>
    /// <param name="_position">The position to convert.</param>
    /// <param name="_toBoat">True if the position is being converted to boat space, false if it's being converted to world space.</param>
    /// <returns>The converted position.</returns>
    public Vector3 PositionToBoat(Vector3 _position, bool _toBoat)
    {
        Vector3 position;

        // Convert the position from one space to another
        if (_toBoat)
        {
            // With _toBoat true, a point in FakeBoat space maps to the same local offset on the
            // real boat. With false, the mapping goes the other way.
            Vector3 localPosition = fakeBoat.transform.InverseTransformPoint(_position);
            position = boatManager.GetBoat().transform.TransformPoint(localPosition);
        }
        else
        {
            Vector3 localPosition = boatManager.GetBoat().transform.InverseTransformPoint(_position);
            position = fakeBoat.transform.TransformPoint(localPosition);
        }

        return position;
    }

    /// <summary>
    /// Convert a Quaternion rotation to a new rotation that is relative to the boat.
    /// </summary>
    /// <param name="_rotation">The original rotation to convert.</param>
    /// <param name="_toBoat">Whether the rotation is being converted to the boat's orientation or not.</param>
    /// <returns>The converted rotation relative to the boat.</returns>
    public Quaternion RotationToBoat(Quaternion _rotation, bool _toBoat)
    {
        Quaternion rotation;

        // Convert the rotation to boat space if _toBoat is true.
        if (_toBoat)
        {
            // The rotation relative to one boat is reapplied to the other, mirroring
            // PositionToBoat.
            Quaternion relativeRotation = Quaternion.Inverse(fakeBoat.transform.rotation) * _rotation;
            rotation = boatManager.GetBoat().transform.rotation * relativeRotation;
        }
        // Convert the rotation to world space if _toBoat is false.
        else
        {
            Quaternion relativeRotation = Quaternion.Inverse(boatManager.GetBoat().transform.rotation) * _rotation;
            rotation = fakeBoat.transform.rotation * relativeRotation;
        }

        return rotation;
    }

    // Called when the isCollisionTrigger value changes.
    public void OnCollisionTriggerChanged(bool oldValue, bool newValue)
    {
        GetComponent<CapsuleCollider>().isTrigger = newValue;
    }

}
