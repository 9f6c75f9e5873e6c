/*
 * Plays FMOD footstep sounds for a grounded, moving player. The sound comes from the terrain layer
 * underfoot, or is a fixed wood sound while on a boat. Start caches each terrain's layer-to-index
 * table and preloads the wood event's sample data, which OnDestroy unloads. Update gates each step
 * first on a timer whose interval is re-randomised after every step, then on horizontal speed. It
 * then looks up the dominant layer under the player.
 */
using UnityEngine;
using Mirror;
using FMODUnity;
using System.Collections.Generic;

public class GroundSounds : MonoBehaviour
{
    [SerializeField] private TerrainLayer[] layers;
    /// <summary>
    /// Paired with layers by index: references[i] is played for layers[i].
    /// </summary>
    [SerializeField] private EventReference[] references;
    [SerializeField] private EventReference woodWalkRef;
    
    [SerializeField] private float minTime = 0.25f;
    [SerializeField] private float maxTime = 0.5f;

    private Dictionary<Terrain, Dictionary<TerrainLayer, int>> terrainLayers = new();
    private float stepTimer;
    private float stepTimeout = 0.5f;

    private Player player;
    private Rigidbody rb;
    private PlayerBoatFollower boatFollow;

    private FMOD.Studio.EventDescription eventDescription;

    void Start()
    {
        player = GetComponent<Player>();
        rb = GetComponent<Rigidbody>();
        boatFollow = GetComponent<PlayerBoatFollower>();

        // Load the sample
        eventDescription = RuntimeManager.GetEventDescription(woodWalkRef);
        eventDescription.loadSampleData();

        // Terrain detection
        Terrain[] terrains = FindObjectsByType<Terrain>(FindObjectsSortMode.None);
        foreach (Terrain terrain in terrains)
        {
            var map = new Dictionary<TerrainLayer, int>();
            TerrainLayer[] layersData = terrain.terrainData.terrainLayers;

            // Each layer ends up mapped to its position in the terrain's layer list, which is the
            // index GetAlphamaps uses for its third dimension. A layer listed twice keeps its last
            // position.
            for (int t = 0; t < layersData.Length; t++)
            {
                foreach (TerrainLayer layer in layersData)
                {
                    if (layersData[t] == layer)
                    {
                        map[layer] = t;
                    }
                }
            }
            terrainLayers[terrain] = map;
        }
    }

    void Update()
    {
        stepTimer += Time.deltaTime;

        // The timer keeps running while airborne, so the first step after landing can sound at
        // once.
        if (stepTimer < stepTimeout || !player.IsGrounded)
            return;

        // Only the horizontal speed counts, so falling or rising in place is silent.
        if (!boatFollow.IsOnBoat && Vector3.ProjectOnPlane(rb.linearVelocity, Vector3.up).magnitude < 1f)
            return;

        // Stop the playback if the player doesn't move
        if (boatFollow.IsOnBoat && Vector3.ProjectOnPlane(boatFollow.fakePlayer.GetComponent<Rigidbody>().linearVelocity, Vector3.up).magnitude < 1f)
            return;

        stepTimer = 0f;
        // Float Random.Range includes both ends, so with the defaults steps fall 0.25 to 0.5
        // seconds apart.
        stepTimeout = Random.Range(minTime, maxTime);

        if (boatFollow.IsOnBoat)
        {
            RuntimeManager.PlayOneShot(woodWalkRef, transform.position);
            return;
        }

        TerrainLayer currentLayer = GetLayerAtPosition(transform.position);

        if (currentLayer == null)
        {
            return;
        }

        int index = System.Array.IndexOf(layers, currentLayer);

        // No sound is assigned to this terrain layer
        if (index < 0 || index >= references.Length)
        {
            return;
        }

        RuntimeManager.PlayOneShot(references[index], transform.position);
    }

    void OnDestroy()
    {
        eventDescription.unloadSampleData();
    }

    TerrainLayer GetLayerAtPosition(Vector3 worldPos)
    {
        Terrain terrain = null;

        // Raycast vers le bas pour trouver le terrain
        if (Physics.Raycast(worldPos + Vector3.up, Vector3.down, out RaycastHit hit, 5f))
        {
            terrain = hit.collider.GetComponent<Terrain>();
        }

        if (terrain == null || !terrainLayers.TryGetValue(terrain, out var map))
        {
            return null;
        }

        TerrainData data = terrain.terrainData;
        Vector3 local = worldPos - terrain.transform.position;

        // Converts the terrain-local position to alphamap cells. For example, local x 250 on a
        // 1000-wide terrain with a 512 alphamap gives floor(0.25 x 512) = 128. Clamping keeps
        // positions past the edges on the border cells.
        int mapX = Mathf.Clamp(Mathf.FloorToInt((local.x / data.size.x) * data.alphamapWidth), 0, data.alphamapWidth - 1);
        int mapZ = Mathf.Clamp(Mathf.FloorToInt((local.z / data.size.z) * data.alphamapHeight), 0, data.alphamapHeight - 1);

        var maps = data.GetAlphamaps(mapX, mapZ, 1, 1);

        TerrainLayer currentLayer = null;
        float max = 0f;

        // Picks the layer with the largest blend weight. Ties keep the first layer found, and
        // all-zero weights return null.
        foreach (var pair in map)
        {
            float weight = maps[0, 0, pair.Value];
            if (weight > max)
            {
                max = weight;
                currentLayer = pair.Key;
            }
        }

        return currentLayer;
    }
}
