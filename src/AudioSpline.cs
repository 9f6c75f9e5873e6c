/*
 * Places an FMOD sound emitter at the point on a shoreline spline nearest the local networked
 * player, and keeps a group of seagull boids parented under this object while that player is
 * close. Start creates the event instance, schedules UpdatePosition every 0.1 s and, if a
 * SeagullBoidManager exists, spawns the first boids. UpdatePosition restarts the event when it has
 * ended, stores the nearest spline point as targetPos, and then either removes every child boid or
 * tops them back up to seagullCount, depending on the player's distance. Update eases the emitter
 * toward targetPos each frame and sends its 3D attributes to FMOD. OnDestroy stops and releases
 * the instance.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Splines;

public class AudioSpline : MonoBehaviour
{
    [SerializeField]
    private EventReference eventReference;
    [SerializeField]
    private GameObject source;

    [Header("Seagull Boids")]
    [SerializeField]
    private int seagullCount;
    [SerializeField]
    private GameObject seagullBoidPrefab;

    private FMOD.Studio.EventInstance eventInstance;
    private SplineContainer shoreSpline;

    private Vector3 currentPos;
    private Vector3 targetPos;

    private SeagullBoidManager seagullBoidManager;

    /// <summary>
    /// Distance in world units between the player and the nearest spline point; beyond it, all
    /// child boids are removed.
    /// </summary>
    private const float MAX_DISTANCE = 200f;


    void Start()
    {
        shoreSpline = GetComponent<SplineContainer>();

        eventInstance = RuntimeManager.CreateInstance(eventReference);

        // The nearest-point search runs ten times a second, and Update smooths the emitter's
        // movement between those results.
        InvokeRepeating(nameof(UpdatePosition), 0f, 0.1f);

        if (seagullCount > 0)
        {
            seagullBoidManager = FindFirstObjectByType<SeagullBoidManager>();
            if (seagullBoidManager == null)
            {
                Debug.LogError("Tried to spawn seagulls but SeagullBoidManager not found in the scene.");
                return;
            }
            for (int i = 0; i < seagullCount; i++)
            {
                SpawnBoid();
            }
        }
    }

    void Update()
    {
        // Moves 10% of the remaining gap each frame, which depends on frame rate: at 60 fps a
        // 10-unit jump shrinks to about 0.02 units within a second.
        currentPos = Vector3.Lerp(currentPos, targetPos, 0.1f);
        source.transform.position = currentPos;
        eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(source.transform));
    }

    private void UpdatePosition()
    {
        // The nearest point is measured from the local player, so nothing happens until a client
        // is connected and has spawned that player.
        if (!NetworkClient.active || NetworkClient.localPlayer == null)
            return;
        var localPlayer = NetworkClient.localPlayer.gameObject;
        eventInstance.getPlaybackState(out var playbackState);
        // Starts the event again whenever it has stopped or is stopping, so it keeps replaying.
        if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED||playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPING)
        {
            eventInstance.start();
        }

        // Bakes the spline into world space with Temp allocation; the using block disposes the
        // native copy before the method returns.
        using (var spline = new NativeSpline(shoreSpline.Spline, shoreSpline.transform.localToWorldMatrix, Unity.Collections.Allocator.Temp))
        {
            // Get nearest point
            SplineUtility.GetNearestPoint(spline, localPlayer.transform.position, out var nearest, out float t);
            targetPos = nearest;

            // Check distance threshold
            var boids = GetComponentsInChildren<BoidSeagull>();
            // For example, a player 250 units from the nearest shore point is out of range, so the
            // existing seagulls are removed.
            bool wasInRange = Vector3.Distance(localPlayer.transform.position, nearest) <= MAX_DISTANCE;

            if (!wasInRange)
            {
                foreach (var b in boids)
                {
                    seagullBoidManager.RemoveBoid(b);
                    if (b != null) Destroy(b.gameObject);
                }
                return;
            }
            if (boids.Length < seagullCount)
            {
                // Spawns only the shortfall: with seagullCount 8 and 3 children left, i runs from
                // 3 to 7 and adds 5 boids.
                for (int i = boids.Length; i < seagullCount; i++)
                {
                    SpawnBoid();
                }
            }

        }
    }

    private void OnDestroy()
    {
        // Skips cleanup when no valid instance exists, such as when Start never ran.
        if (eventInstance.isValid())
        {
            eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            eventInstance.release();
            eventInstance.clearHandle();
        }
    }

    private void SpawnBoid()
    {
        // Picks a random direction in the XZ plane at a distance of 0–20 units, plus a height of
        // 1–6 units.
        Vector2 offset2D = Random.insideUnitCircle.normalized * Random.Range(0f, 20f);
        float height = Random.Range(1f, 6f);

        // Each boid spawns around the spline's start (t = 0), not near the player.
        Vector3 splinePoint = shoreSpline.EvaluatePosition(0);
        Vector3 spawnPos = new Vector3(splinePoint.x + offset2D.x, splinePoint.y + height, splinePoint.z + offset2D.y);

        GameObject boidObj = Instantiate(seagullBoidPrefab, spawnPos, Random.rotation);
        // Parenting matters in two places: UpdatePosition counts boids with
        // GetComponentsInChildren, and BoidSeagull.Initialize finds the spline with
        // GetComponentInParent.
        boidObj.transform.SetParent(transform, true);

        BoidSeagull boid = boidObj.GetComponent<BoidSeagull>();
        if (boid != null)
        {
            seagullBoidManager.AddBoid(boid);
            boid.Initialize(seagullBoidManager.settings);
        }
    }
}
