/*
 * Keeps a population of boids around the local networked player on a client. Update retries
 * AttachToPlayer until Mirror reports an active client whose local player has a Player component.
 * After that, each frame it despawns boids beyond despawnRadius and, every spawnInterval seconds,
 * spawns one while BoidManager holds fewer than maxBoids.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    [Header("Spawn")]
    [SerializeField] private int   maxBoids = 50;
    [SerializeField] private float spawnRadius    = 20f;
    [SerializeField] private float despawnRadius  = 35f;
    [SerializeField] private float spawnInterval  = 0.5f;
    [SerializeField] private float minSpawnDist = 10f;

    [Header("Profondeur spawn")]
    [SerializeField] private float minDepthOffset = -1f;
    [SerializeField] private float maxDepthOffset = -6f;

    [Header("Références")]
    [SerializeField] private BoidManager  boidManager;
    [SerializeField] private GameObject  boidPrefab;
    [SerializeField] private BoidSettings settings;
    [SerializeField] private Transform   boidsParent;       

    private Transform attachedPlayer;
    private float spawnTimer;

    void Start()
    {
        AttachToPlayer();
    }

    void AttachToPlayer()
    {
        if (!NetworkClient.active) 
            return;

        attachedPlayer = NetworkClient.localPlayer != null &&
            NetworkClient.localPlayer.GetComponent<Player>() != null
            ? NetworkClient.localPlayer.transform
            : null;
    }


    void Update()
    {
        if (attachedPlayer == null) 
            { AttachToPlayer();
            return; }


        Vector3 playerPos = attachedPlayer.position;

        DespawnFarBoids(playerPos);

        spawnTimer += Time.deltaTime;
        if (spawnTimer >= spawnInterval)
        {
            // The timer resets even at the cap, so at most one boid spawns per interval. With 0.5
            // s that is 2 per second, reaching 50 in about 25 s.
            spawnTimer = 0f;
            if (boidManager.BoidCount < maxBoids)
                SpawnBoid(playerPos);
        }
    }

    void SpawnBoid(Vector3 playerPos)
    {
        // A random horizontal direction scaled to between minSpawnDist and spawnRadius places
        // spawns in a ring, 10 to 20 units out by default. Depth is offset from the player's own
        // y, by -6 to -1.
        Vector2 circleOffset = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(minSpawnDist,spawnRadius);
        float spawnDepth = UnityEngine.Random.Range(maxDepthOffset, minDepthOffset);
        Vector3 spawnPos = new Vector3(playerPos.x + circleOffset.x, playerPos.y + spawnDepth, playerPos.z + circleOffset.y);

        GameObject go   = Instantiate(boidPrefab, spawnPos, UnityEngine.Random.rotation, boidsParent);
        Boid boid       = go.GetComponent<Boid>();
        // An instance without a Boid component stays in the scene unregistered, so DespawnFarBoids
        // never removes it.
        if (boid != null)
        {
            boid.Initialize(settings, attachedPlayer);
            boidManager.AddBoid(boid);
        }
    }

    void DespawnFarBoids(Vector3 playerPos)
    {
        List<Boid> toRemove = new List<Boid>();

        foreach (Boid boid in boidManager.GetBoids())
        {
            // Destroyed boids compare equal to null in Unity and are only unregistered. Removal
            // runs in a second pass, after the enumeration of GetBoids ends.
            if (boid == null) { toRemove.Add(boid); continue; }

            float dist = Vector3.Distance(boid.position, playerPos);
            if (dist > despawnRadius)
                toRemove.Add(boid);
        }

        foreach (Boid boid in toRemove)
        {
            boidManager.RemoveBoid(boid);
            if (boid != null)
                Destroy(boid.gameObject);
        }
    }

    void OnDrawGizmosSelected()
    {
        if (attachedPlayer == null) return;

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(attachedPlayer.position, spawnRadius);

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(attachedPlayer.position, despawnRadius);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(attachedPlayer.position, minSpawnDist);
    }
}
