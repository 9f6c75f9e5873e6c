/*
 * On the server, spawns one shark at a start point and then, at a fixed interval, randomly adds
 * sharks near that point, with lower odds as the population grows. Every shark spawned here goes
 * into activeSharks and gets a watcher coroutine. When the shark's object is destroyed, the
 * watcher waits respawnDelay and spawns a replacement at the shark's original position and
 * rotation if the count is below maxSharks.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SharkSpawner : NetworkBehaviour
{
    [Header("Prefab")]
    [SerializeField] Shark sharkPrefab;

    [Header("Spawn aléatoire")]
    [SerializeField] float spawnCheckInterval = 30f;
    [SerializeField] float baseSpawnChance = 0.8f;
    [SerializeField] int maxSharks = 5;
    [SerializeField] float spawnRadius = 50f;

    [Header("Respawn")]
    [SerializeField] float respawnDelay = 120f;

    [Header("Spawn initial")]
    [SerializeField] Transform initialSpawnPoint;

    [Header("Spawn manuel (coordonnées)")]
    [SerializeField] List<Transform> manualSpawnPoints = new List<Transform>();

    List<Shark> activeSharks = new List<Shark>();

    public override void OnStartServer()
    {
        if (initialSpawnPoint != null)
            SpawnSharkAt(initialSpawnPoint.position, initialSpawnPoint.rotation);
        else
            SpawnSharkAt(transform.position, transform.rotation);

        StartCoroutine(SpawnLoop());
    }

    IEnumerator SpawnLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(spawnCheckInterval);

            // Destroyed sharks compare equal to null in Unity, so this purges them before
            // counting.
            activeSharks.RemoveAll(s => s == null);

            if (activeSharks.Count >= maxSharks) continue;

            // The chance falls linearly with the population. For example, with base 0.8, a cap of
            // 5 and 2 alive, 0.8 × (1 − 2/5) = 0.48.
            float spawnChance = baseSpawnChance * (1f - (activeSharks.Count / (float)maxSharks));

            if (Random.value <= spawnChance)
            {
                Vector3 spawnPos = GetRandomSpawnPosition();
                SpawnSharkAt(spawnPos, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
            }
        }
    }

    /// <summary>
    /// Returns null without spawning when no prefab is assigned; otherwise the shark is registered
    /// on the network and tracked.
    /// </summary>
    Shark SpawnSharkAt(Vector3 position, Quaternion rotation)
    {
        if (sharkPrefab == null) return null;

        Debug.Log($"[SharkSpawner] Spawn requin à {position}");

        Shark shark = Instantiate(sharkPrefab, position, rotation);
        NetworkServer.Spawn(shark.gameObject);
        activeSharks.Add(shark);
        StartCoroutine(WatchShark(shark));
        return shark;
    }

    IEnumerator WatchShark(Shark shark)
    {
        // The pose is captured at spawn so a respawn reuses where this shark first appeared, not
        // where it was destroyed.
        Vector3 spawnPos = shark.transform.position;
        Quaternion spawnRot = shark.transform.rotation;

        // Polls once a second until the object is destroyed.
        while (shark != null)
            yield return new WaitForSeconds(1f);

        activeSharks.RemoveAll(s => s == null);

        Debug.Log($"[SharkSpawner] Requin mort, respawn dans {respawnDelay}s");

        yield return new WaitForSeconds(respawnDelay);

        // The cap is checked only at respawn time; manual and position spawns never check it.
        if (activeSharks.Count < maxSharks)
        {
            SpawnSharkAt(spawnPos, spawnRot);
        }
    }

    [ContextMenu("Spawn Shark At Manual Point 0")]
    public void SpawnAtManualPoint(int index)
    {
        if (!isServer) return;

        if (index < 0 || index >= manualSpawnPoints.Count)
        {
            Debug.LogWarning($"[SharkSpawner] Index {index} invalide");
            return;
        }

        Transform point = manualSpawnPoints[index];
        if (point == null) return;

        SpawnSharkAt(point.position, point.rotation);
    }

    public void SpawnAtPosition(Vector3 position, float yRotation = 0f)
    {
        if (!isServer) return;
        SpawnSharkAt(position, Quaternion.Euler(0f, yRotation, 0f));
    }

    Vector3 GetRandomSpawnPosition()
    {
        Vector3 origin = initialSpawnPoint != null
            ? initialSpawnPoint.position
            : transform.position;

        Vector2 circle = Random.insideUnitCircle * spawnRadius;
        // The offset is horizontal only, so spawn height is the origin's height.
        return origin + new Vector3(circle.x, 0f, circle.y);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0f, 0.5f, 1f, 0.3f);
        Gizmos.DrawWireSphere(transform.position, spawnRadius);

        if (initialSpawnPoint != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(initialSpawnPoint.position, 1f);
        }

        Gizmos.color = Color.yellow;
        foreach (Transform point in manualSpawnPoints)
        {
            if (point != null)
                Gizmos.DrawSphere(point.position, 0.8f);
        }
    }
}
