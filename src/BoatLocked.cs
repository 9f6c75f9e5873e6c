/*
 * Frees the networked boat on the server when it sits still on terrain. Each server frame measures
 * how long the rigidbody has stayed slow. Once the check period has passed and the boat has been
 * slow long enough, downward raycasts from the buoyancy bottom points look for nearby terrain. A
 * hit starts a coroutine that moves the boat to random nearby poses and lets a physics step run
 * after each move. It keeps the first pose with no terrain close below or anywhere above the
 * bottom points, and restores the previous pose after each failure.
 */
using UnityEngine;
using Mirror;
using System.Collections;

public class BoatLocked : NetworkBehaviour
{
    [Header("References")]
    private BoatManager boatManager;
    private Rigidbody boatRigidbody;

    [Header("Check")]
    [SerializeField] private float checkDistance = 5f;
    [SerializeField] private float stuckVelocityThreshold = 0.2f;
    [SerializeField] private float stuckDurationThreshold = 5f;
    [SerializeField] private LayerMask raycastIgnoreLayer;

    [Header("Respawn")]
    [SerializeField] private int nbAttempt = 10;
    [SerializeField] private float respawnRadius = 50f;
    [SerializeField] private float respawnHeightOffset = 2f;

    [Header("Timer")]
    [SerializeField] private float timerBetweenCheck = 300f;
    public float timer = 0;
    /// <summary>
    /// Seconds of continuous slow movement; any frame at or above the speed threshold resets it, so
    /// with the defaults the boat must stay under 0.2 m/s for 5 s in a row.
    /// </summary>
    public float stuckTimer = 0f;

    void Start()
    {
        boatManager = FindFirstObjectByType<BoatManager>();
    }

    void Update()
    {
        if (!isServer) return;

        Boat boat = boatManager.GetBoat();
        if (boat == null) return;

        if (boatRigidbody == null)
            boatRigidbody = boat.GetComponent<Rigidbody>();

        if (boatRigidbody != null && boatRigidbody.linearVelocity.magnitude < stuckVelocityThreshold)
            stuckTimer += Time.deltaTime;
        else
            stuckTimer = 0f;

        timer += Time.deltaTime;
        if (timer >= timerBetweenCheck && stuckTimer >= stuckDurationThreshold)
        {
            if (IsLocked(boat))
            {
                Debug.Log("Boat Locked");
                StartCoroutine(TryRespawn(boat));
            }
            // If the boat is not stuck when the period ends, the timer keeps growing and the check
            // runs on the first stuck frame after that; the next check is a full period later.
            timer = 0f;
        }
    }

    bool IsLocked(Boat boat)
    {
        bool isOnTerrain = PointsOnTerrain(boat);
        return stuckTimer >= stuckDurationThreshold && isOnTerrain;
    }

    bool PointsOnTerrain(Boat boat)
    {
        BuoyancyFourPoint buoyancy = boat.GetComponent<BuoyancyFourPoint>();
        if (buoyancy == null) return false;
        foreach (Vector3 point in buoyancy.floatPointsBottom)
        {
            Vector3 worldPoint = boat.transform.TransformPoint(point);
            // Inverting the mask casts against every layer except the ignored ones; the first
            // collider within checkDistance must be a Terrain, so another collider in between
            // hides the ground, and the first point that finds terrain ends the loop.
            if (Physics.Raycast(worldPoint, Vector3.down, out RaycastHit hit, checkDistance, ~raycastIgnoreLayer))
                if (hit.collider.GetComponent<Terrain>() != null)
                    return true;
        }
        return false;
    }

    bool UnderMap(Boat boat)
    {
        BuoyancyFourPoint buoyancy = boat.GetComponent<BuoyancyFourPoint>();
        if (buoyancy == null) return false;
        foreach (Vector3 point in buoyancy.floatPointsBottom)
        {
            Vector3 worldPoint = boat.transform.TransformPoint(point);
            // An upward ray of unlimited length that reaches terrain means that bottom point lies
            // below the terrain surface.
            if (Physics.Raycast(worldPoint, Vector3.up, out RaycastHit hit, float.MaxValue, ~raycastIgnoreLayer))
                if (hit.collider.GetComponent<Terrain>() != null)
                    return true;
        }
        return false;
    }

    IEnumerator TryRespawn(Boat boat)
    {
        Rigidbody rb = boat.GetComponent<Rigidbody>();

        for (int attempt = 0; attempt < nbAttempt; attempt++)
        {
            // Saved so a failed attempt can put the boat back, which makes every attempt sample
            // around the same starting pose.
            Vector3 lastPosition = boat.transform.position;
            Quaternion lastRotation = boat.transform.rotation;
            // A random point on a disk of respawnRadius around that pose, raised by
            // respawnHeightOffset, so with the defaults up to 50 m sideways and 2 m up, with a
            // random yaw.
            Vector2 randomOffset = Random.insideUnitCircle * respawnRadius;
            Vector3 spawnPosition = boat.transform.position + new Vector3(randomOffset.x, respawnHeightOffset, randomOffset.y);
            Quaternion spawnRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);

            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            CmdMoveBoat(spawnPosition, spawnRotation);

            // Lets a physics step run after the move, before the raycasts test the new pose.
            yield return new WaitForFixedUpdate();

            if (!PointsOnTerrain(boat) && !UnderMap(boat))
            {
                boatManager.GetBoat().GetComponent<BoatController>().ForceAnchorLaunch();
                stuckTimer = 0f;
                Debug.Log($"BoatLocked good Respawn at {attempt + 1}");
                yield break;
            }

            CmdMoveBoat(lastPosition, lastRotation);
        }

        // After nbAttempt failures, 10 by default, the boat is left at its restored pose.
        Debug.LogWarning("BoatLocked Respawn echec");
    }

    [Server]
    void CmdMoveBoat(Vector3 position, Quaternion rotation)
    {
        boatManager.GetBoat().transform.position = position;
        boatManager.GetBoat().transform.rotation = rotation;
    }
}
