/*
 * Keeps the list of seagull boids and drives them every frame. Boids join through the Start scan
 * or AddBoid, and leave through RemoveBoid or when destroyed entries are pruned. Every 20th frame,
 * the manager packs each boid's position and heading into a ComputeBuffer and dispatches kernel 0
 * of the compute shader with the perception and avoidance radii. It then reads the buffer back and
 * writes averaged flock data onto each boid. UpdateBoid then runs on every live boid.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SeagullBoidManager : MonoBehaviour
{
    private List<BoidSeagull> boidList = new();
    public struct BoidData
    {
        public Vector3 position;
        public Vector3 direction;

        public Vector3 flockHeading;
        public Vector3 flockCentre;
        public Vector3 avoidanceHeading;
        public int numFlockmates;

        /// <summary>
        /// Five Vector3 fields of 3 floats each (60 bytes) plus one int (4 bytes) make 64 bytes;
        /// this stride and the field order must match the buffer layout the shader reads.
        /// </summary>
        public static int Size => sizeof(float) * 3 * 5 + sizeof(int);
    }

    public BoidSettings settings;
    public ComputeShader compute;
    BoidSettings runtimeSettings;

    BoidData[] boidData;
    ComputeBuffer boidBuffer;
    /// <summary>
    /// Used to compute the number of thread groups: 1500 boids need 2 groups.
    /// </summary>
    const int threadGroupSize = 1024;

    int frameCounter = 0;
    const int updateEveryNFrames = 20;
    /// <summary>
    /// Starting at -1 forces the buffer to be allocated on the first compute pass.
    /// </summary>
    int lastBoidCount = -1;
    public BoidSettings RuntimeSettings => runtimeSettings;
    public int BoidCount => boidList.Count;
    public IEnumerable<BoidSeagull> GetBoids() => boidList;

    void Start()
    {
        // Works on a copy, so OR-ing in the Default layer does not change the shared settings
        // asset.
        runtimeSettings = Instantiate(settings);
        runtimeSettings.obstacleMask |= LayerMask.GetMask("Default");
        foreach (var boid in FindObjectsByType<BoidSeagull>(FindObjectsSortMode.None))
        {
            boid.Initialize(runtimeSettings);
            boidList.Add(boid);
        }
    }

    public void AddBoid(BoidSeagull b)
    {
        // Prevents duplicates when the Start scan and a later AddBoid register the same boid.
        if (!boidList.Contains(b))
            boidList.Add(b);
    }

    public void RemoveBoid(BoidSeagull b)
    {
        boidList.Remove(b);
    }
    void OnDestroy()
    {
        // The GPU buffer isn't collected with the manager.
        boidBuffer?.Release();
    }

    void Update()
    {
        // Prunes destroyed boids before taking the count, so list indices line up with buffer
        // slots.
        boidList.RemoveAll(b => b == null);
        int boidCount = boidList.Count;
        if (boidCount == 0) return;

        // The counter starts at 0, so the first Update runs a compute pass; in between, boids
        // reuse the last flock values.
        if (frameCounter % updateEveryNFrames == 0)
        {
            // The buffer is reallocated only when the count changes, and the old one is released
            // first.
            if (boidCount != lastBoidCount)
            {
                boidBuffer?.Release();
                boidData = new BoidData[boidCount];
                boidBuffer = new ComputeBuffer(boidCount, BoidData.Size);
                lastBoidCount = boidCount;
            }

            for (int i = 0; i < boidCount; i++)
            {
                boidData[i].position = boidList[i].position;
                boidData[i].direction = boidList[i].forward;

                // The accumulators are cleared before upload so the shader starts each pass from
                // zero.
                boidData[i].flockHeading = Vector3.zero;
                boidData[i].flockCentre = Vector3.zero;
                boidData[i].avoidanceHeading = Vector3.zero;
                boidData[i].numFlockmates = 0;
            }

            boidBuffer.SetData(boidData);

            compute.SetBuffer(0, "boids", boidBuffer);
            compute.SetInt("numBoids", boidCount);
            compute.SetFloat("viewRadius", runtimeSettings.perceptionRadius);
            compute.SetFloat("avoidRadius", runtimeSettings.avoidanceRadius);

            int threadGroups = Mathf.CeilToInt(boidCount / (float)threadGroupSize);
            compute.Dispatch(0, threadGroups, 1, 1);

            // GetData waits for the dispatch to finish before it returns the results.
            boidBuffer.GetData(boidData);

            for (int i = 0; i < boidCount; i++)
            {
                if (boidList[i] == null) continue;

                boidList[i].avgFlockHeading = boidData[i].flockHeading;
                // The shader returns a sum of positions; it is divided here by the neighbour
                // count, and a count of zero gives the zero vector.
                boidList[i].centreOfFlockmates = boidData[i].numFlockmates > 0
                    ? boidData[i].flockCentre / boidData[i].numFlockmates
                    : Vector3.zero;
                boidList[i].avgAvoidanceHeading = boidData[i].avoidanceHeading;
                boidList[i].numPerceivedFlockmates = boidData[i].numFlockmates;
            }
        }

        for (int i = 0; i < boidCount; i++)
        {
            if (boidList[i] == null) continue;
            boidList[i].UpdateBoid();
        }

        frameCounter++;
    }
}
