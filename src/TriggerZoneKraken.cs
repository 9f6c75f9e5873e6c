/*
 * On the server, watches a rectangle around this object until the boat, or the first connected
 * player when requireBoatInZone is off, enters it. It then spawns a ring of Kraken tentacles
 * around the boat as networked objects and starts an attack loop. Each tick the loop takes the
 * next tentacle in turn, which attacks a player within its AttackRadius or else the boat if close
 * enough. bossActive, tentacles, currentAttacker and the cached boat are shared by Update and both
 * coroutines.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class TriggerZoneKraken : NetworkBehaviour
{
    [SerializeField] private Kraken krakenPrefab;
    [SerializeField] private int tentacleCount = 4;
    [SerializeField] private float spawnRadius = 15f;
    [SerializeField] private float spawnDepthOffset = -3f;
    [SerializeField] private float spawnAngleOffset = 0f;
    /// <summary>
    /// x bounds local X and y bounds local Z; height is not checked.
    /// </summary>
    [SerializeField] private Vector2 triggerHalfExtents = new Vector2(30f, 30f);
    [SerializeField] private bool requireBoatInZone = true;

    [Header("Séquence d'attaque")]
    [SerializeField] private float delayBetweenAttacks = 2f;

    [Header("Grab")]
    [Range(0f, 1f)]
    [SerializeField] private float grabChance = 0.1f;

    private Kraken[] tentacles;
    private Boat boat;
    /// <summary>
    /// Only ever set to true in this class, so the trigger fires at most once per component.
    /// </summary>
    private bool bossActive;
    private int currentAttacker = 0;

    [SerializeField] private BoatManager boatManager;

    private void Start()
    {
        tentacles = new Kraken[0];
        if (boatManager == null)
        {
            boatManager = FindFirstObjectByType<BoatManager>();
        }
    }

    void Update()
    {
        if (!isServer) return;

        if (boat == null && boatManager != null)
            boat = boatManager.GetBoat();

        if (!bossActive)
        {
            CheckTriggerZone();
        }
    }

    private void CheckTriggerZone()
    {
        if (requireBoatInZone && boat == null) return;

        Vector3 targetPos = requireBoatInZone
            ? boat.transform.position
            : FindAnyPlayerPosition();

        // Vector3.zero doubles as "no player found", so a target exactly at the world origin is
        // skipped too.
        if (targetPos == Vector3.zero) return;

        // Local space lets the rectangle follow this transform's rotation and scale; with half
        // extents 30, a local point at (25, y, -31) is outside because |z| exceeds 30.
        Vector3 localPos = transform.InverseTransformPoint(targetPos);

        if (Mathf.Abs(localPos.x) <= triggerHalfExtents.x && Mathf.Abs(localPos.z) <= triggerHalfExtents.y)
        {
            // StartCoroutine runs the coroutine up to its first yield at once, so bossActive is
            // already true by the next Update and the trigger does not start twice.
            StartCoroutine(SpawnTentaclesNextFrame());
        }
    }

    private Vector3 FindAnyPlayerPosition()
    {
        foreach (var conn in NetworkServer.connections.Values)
        {
            if (conn.identity != null && conn.identity.GetComponent<Player>() != null)
                return conn.identity.transform.position;
        }
        return Vector3.zero;
    }

    private IEnumerator SpawnTentaclesNextFrame()
    {
        if (bossActive) yield break;

        bossActive = true;
        yield return null;

        // Without a prefab the boss stays marked active but nothing spawns and no attacks start.
        if (krakenPrefab == null) yield break;

        tentacles = new Kraken[tentacleCount];

        // Read once, so tentacles ring the boat's position at trigger time.
        Vector3 center = boat != null ? boat.transform.position : transform.position;

        for (int i = 0; i < tentacleCount; i++)
        {
            // Even spacing on the XZ plane: four tentacles with no offset sit at 0, 90, 180 and
            // 270 degrees, spawnRadius out and spawnDepthOffset below the centre.
            float angle = (spawnAngleOffset + (360f / tentacleCount) * i) * Mathf.Deg2Rad;

            Vector3 spawnPos = new Vector3(
                center.x + Mathf.Cos(angle) * spawnRadius,
                center.y + spawnDepthOffset,
                center.z + Mathf.Sin(angle) * spawnRadius
            );

            Vector3 dirToCenter = center - spawnPos;
            // Flattening Y keeps tentacles upright while facing the centre; the zero check avoids
            // LookRotation on a zero vector when spawnRadius is 0.
            dirToCenter.y = 0f;

            Quaternion rotation = dirToCenter != Vector3.zero
                ? Quaternion.LookRotation(dirToCenter.normalized)
                : Quaternion.identity;

            Kraken tentacle = Instantiate(krakenPrefab, spawnPos, rotation);
            tentacle.SetBoss(this);
            tentacle.gameObject.SetActive(true);
            NetworkServer.Spawn(tentacle.gameObject);

            tentacles[i] = tentacle;

            yield return new WaitForSeconds(0.1f);
        }

        foreach (var tentacle in tentacles)
        {
            if (tentacle != null)
                tentacle.ForceNormalBehavior();
        }

        StartCoroutine(AttackSequence());
    }

    private IEnumerator AttackSequence()
    {
        while (bossActive)
        {
            if (tentacles == null || tentacles.Length == 0) yield break;

            if (boat == null && boatManager != null)
                boat = boatManager.GetBoat();

            // The modulo keeps the index in range; a destroyed tentacle simply loses its turn.
            Kraken attacker = tentacles[currentAttacker % tentacles.Length];

            if (attacker != null)
            {
                Player playerInRange = FindPlayerInRange(attacker);

                if (playerInRange != null)
                {
                    // Random.value lies in [0, 1], so a grabChance of 0.1 grabs on about one
                    // player attack in ten.
                    float chance = Random.value;
                    bool doGrab = chance <= grabChance;
                    attacker.ForceAttack(doGrab);
                }
                else if (boat != null && Vector3.Distance(attacker.transform.position, boat.transform.position) <= attacker.AttackRadius)
                {
                    // Reached only when no player is within this tentacle's radius.
                    attacker.ForceAttackBoat(boat);
                }
            }

            currentAttacker = (currentAttacker + 1) % tentacles.Length;

            yield return new WaitForSeconds(delayBetweenAttacks);
        }
    }

    /// <summary>
    /// Returns the first player in connection order inside the radius, not the nearest.
    /// </summary>
    private Player FindPlayerInRange(Kraken tentacle)
    {
        foreach (var conn in NetworkServer.connections.Values)
        {
            if (conn == null || conn.identity == null) continue;

            Player player = conn.identity.GetComponent<Player>();
            if (player == null) continue;

            float dist = Vector3.Distance(tentacle.transform.position, player.transform.position);
            if (dist <= tentacle.AttackRadius)
                return player;
        }

        return null;
    }

    public int GetPlayersOnBoat()
    {
        // Returns 0 until the boat has been found.
        if (boat == null) return 0;

        int count = 0;
        foreach (var conn in NetworkServer.connections.Values)
        {
            if (conn == null || conn.identity == null) continue;

            var follower = conn.identity.GetComponent<PlayerBoatFollower>();
            if (follower != null && follower.IsOnBoat)
                count++;
        }

        return count;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(1f, 0.5f, 0f, 0.3f);
        // Draws the trigger box in local space through the Gizmos matrix, then restores it; the
        // 10-unit height is for display only.
        Matrix4x4 oldMatrix = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(Vector3.zero, new Vector3(triggerHalfExtents.x * 2f, 10f, triggerHalfExtents.y * 2f));
        Gizmos.matrix = oldMatrix;

        Vector3 center = Application.isPlaying && boat != null
            ? boat.transform.position
            : transform.position;

        Gizmos.color = Color.cyan;
        for (int i = 0; i < tentacleCount; i++)
        {
            float angle = (spawnAngleOffset + (360f / tentacleCount) * i) * Mathf.Deg2Rad;
            Vector3 pos = new Vector3(
                center.x + Mathf.Cos(angle) * spawnRadius,
                center.y + spawnDepthOffset,
                center.z + Mathf.Sin(angle) * spawnRadius
            );
            Gizmos.DrawSphere(pos, 0.5f);
            Gizmos.DrawLine(center, pos);
        }
    }
}
