/*
 * Precomputes 300 unit vectors spread almost evenly over a sphere along a golden-ratio spiral. The
 * static constructor fills the shared array once, before first use.
 */
using UnityEngine;

/// <summary>
/// Helper functions for boids algorithm.
/// </summary>
public static class BoidHelper
{
    private const int numViewDirections = 300;
    public static readonly Vector3[] directions;

    static BoidHelper()
    {
        directions = new Vector3[BoidHelper.numViewDirections];

        float goldenRatio = (1 + Mathf.Sqrt(5)) / 2;
        float angleIncrement = Mathf.PI * 2 * goldenRatio;

        for (int i = 0; i < numViewDirections; i++) 
        {
            float t = (float)i / numViewDirections;
            // Inclination grows from 0 toward pi as t runs from 0 to 299/300, so entry 0 is
            // (0,0,1) and later entries approach -z.
            float inclination = Mathf.Acos(1 - 2 * t);
            float azimuth = angleIncrement * i;

            float x = Mathf.Sin(inclination) * Mathf.Cos(azimuth);
            float y = Mathf.Sin(inclination) * Mathf.Sin(azimuth);
            float z = Mathf.Cos(inclination);
            directions[i] = new Vector3(x, y, z);
        }
    }
}
