using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the fish boids of a flock. Each frame it finds every boid's flockmates (the others within its
/// perceptionRadius, pushed away from inside its avoidanceRadius), writes them into the boid, then has
/// every boid steer and move. A destroyed boid keeps its slot, and counts in BoidCount, until it is
/// given to RemoveBoid.
/// </summary>
public class BoidManager : MonoBehaviour
{
    private readonly List<Boid> boids = new List<Boid>();

    public int BoidCount => boids.Count;

    /// <summary>The live list, destroyed (null) boids included: don't add or remove while enumerating.</summary>
    public IEnumerable<Boid> GetBoids() => boids;

    public void AddBoid(Boid boid)
    {
        if (boid != null && !boids.Contains(boid))
            boids.Add(boid);
    }

    /// <summary>Drops the boid, destroyed or not; a plain null drops one destroyed boid.</summary>
    public void RemoveBoid(Boid boid)
    {
        // Matched by reference: every destroyed boid compares equal to null, and so to each other.
        int index = boids.FindIndex(b => ReferenceEquals(b, boid));
        if (index < 0 && boid == null)
            index = boids.FindIndex(b => b == null);
        if (index >= 0)
            boids.RemoveAt(index);
    }

    void Update()
    {
        int boidCount = boids.Count;

        // Every boid's flockmates come from the positions of this frame, before any boid moves.
        for (int i = 0; i < boidCount; i++)
        {
            Boid boid = boids[i];
            if (boid == null || boid.Settings == null) continue;

            float viewRadiusSqr = boid.Settings.perceptionRadius * boid.Settings.perceptionRadius;
            float avoidRadiusSqr = boid.Settings.avoidanceRadius * boid.Settings.avoidanceRadius;
            Vector3 flockHeading = Vector3.zero;
            Vector3 flockCentre = Vector3.zero;
            Vector3 avoidanceHeading = Vector3.zero;
            int numFlockmates = 0;

            for (int j = 0; j < boidCount; j++)
            {
                Boid other = boids[j];
                if (j == i || other == null) continue;

                Vector3 offset = other.position - boid.position;
                float sqrDst = offset.sqrMagnitude;
                if (sqrDst >= viewRadiusSqr) continue;

                numFlockmates++;
                flockHeading += other.forward;
                flockCentre += other.position;

                // Closer neighbours push harder (1 / distance); one at the very same spot gives no direction.
                if (sqrDst < avoidRadiusSqr && sqrDst > 0f)
                    avoidanceHeading -= offset / sqrDst;
            }

            boid.avgFlockHeading = flockHeading;
            boid.centreOfFlockmates = numFlockmates > 0 ? flockCentre / numFlockmates : Vector3.zero;
            boid.avgAvoidanceHeading = avoidanceHeading;
            boid.numPerceivedFlockmates = numFlockmates;
        }

        for (int i = 0; i < boidCount; i++)
        {
            if (boids[i] == null) continue;
            boids[i].UpdateBoid();
        }
    }
}
