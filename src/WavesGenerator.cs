using System;
using UnityEngine;

/// <summary>
/// The ocean. The surface is a sum of a few waves running the way the wind blows, higher with a stronger
/// wind, around the sea level given by this object's height. physicsReadback holds the displacements
/// last sampled for physics on a grid around this object; it stays null until the first frame has
/// sampled them, and buoyancy waits for it.
/// </summary>
public class WavesGenerator : MonoBehaviour
{
    [Serializable]
    public class LocalSettings
    {
        /// <summary>Where the wind comes from, in degrees: 0 is +X, turning toward +Z.</summary>
        public float windDirection = 0f;
        public float windSpeed = 5f;
    }

    [Serializable]
    public class WavesSettings
    {
        public LocalSettings local = new LocalSettings();
    }

    public WavesSettings wavesSettings = new WavesSettings();

    [Header("Waves")]
    [Tooltip("Length of the longest wave, in metres; the others are shorter.")]
    [SerializeField] private float waveLength = 24f;
    [Tooltip("Height of the longest wave for each metre per second of wind.")]
    [SerializeField] private float heightPerWindSpeed = 0.04f;
    [Range(0f, 1f)] [Tooltip("How sharp the crests are (horizontal pull toward them).")]
    [SerializeField] private float steepness = 0.4f;

    [Header("Physics read-back")]
    [SerializeField] private int readbackResolution = 16;
    [SerializeField] private float readbackSize = 64f;

    /// <summary>Displacement (x, y, z) of each grid cell of the last sample; null until sampled.</summary>
    [HideInInspector] public Vector4[] physicsReadback;

    // Three waves: relative length, relative height, and angle away from the wind.
    static readonly Vector3[] Waves = { new Vector3(1f, 1f, 0f), new Vector3(0.61f, 0.5f, 25f), new Vector3(0.37f, 0.3f, -35f) };

    /// <summary>Height of the water surface above (or below) the given point.</summary>
    public float GetWaterHeight(Vector3 worldPos) => GetWaterDisplacement(worldPos).y;

    /// <summary>Where the surface point above worldPos's x and z is moved to; y is the surface height.</summary>
    public Vector3 GetWaterDisplacement(Vector3 worldPos)
    {
        var local = wavesSettings.local;
        float blowing = (local.windDirection + 180f) * Mathf.Deg2Rad;
        Vector3 result = new Vector3(0f, transform.position.y, 0f);
        foreach (var wave in Waves)
        {
            float angle = blowing + wave.z * Mathf.Deg2Rad;
            Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            float k = 2f * Mathf.PI / Mathf.Max(0.01f, waveLength * wave.x);
            float omega = Mathf.Sqrt(9.81f * k);
            float amplitude = heightPerWindSpeed * local.windSpeed * wave.y;
            float phase = k * (dir.x * worldPos.x + dir.y * worldPos.z) - omega * Time.time;
            float pull = steepness * amplitude * Mathf.Cos(phase);
            result += new Vector3(dir.x * pull, amplitude * Mathf.Sin(phase), dir.y * pull);
        }
        return result;
    }

    void Update()
    {
        int n = Mathf.Max(1, readbackResolution);
        var samples = physicsReadback != null && physicsReadback.Length == n * n ? physicsReadback : new Vector4[n * n];
        Vector3 origin = transform.position - new Vector3(readbackSize, 0f, readbackSize) * 0.5f;
        float cell = readbackSize / n;
        for (int z = 0; z < n; z++)
            for (int x = 0; x < n; x++)
                samples[z * n + x] = GetWaterDisplacement(origin + new Vector3((x + 0.5f) * cell, 0f, (z + 0.5f) * cell));
        physicsReadback = samples;
    }
}
