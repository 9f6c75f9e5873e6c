/*
 * Builds a wind map on the GPU from a list of influencers plus a uniform global wind, using seed,
 * jump-flood and fill compute kernels. Start looks up the kernels, creates float render textures
 * and starts a loop that rebuilds the target map in windTexB every updateInterval seconds. After
 * each rebuild, Update blends from the previously displayed field toward the target into
 * windDisplay over transitionDuration seconds. Influencer edits re-upload the buffer and wait for
 * the next loop tick. CPU code fetches windDisplay through RequestReadback and samples the
 * returned array with GetWindAtWorld.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;


public class WindJFAProcessor : MonoBehaviour
{
    [Header("Compute")]
    public ComputeShader windShader;

    [Header("Config")]
    public int windTexSize = 200;
    public float updateInterval = 7f;
    public float transitionDuration = 3f;
    
    [Header("Debug")]
    public Material testWind;

    [Header("Global wind")]
    [Range(0f, 360f)]
    public float globalWindAngleDeg = 45f;
    [Range(0f, 20f)]
    public float globalWindStrength = 0.15f;

    // Influencers
    public enum WindType { Cyclone, Tempete }

    /// <summary>
    /// The struct is uploaded as raw bytes, and Marshal.SizeOf of it (ten 4-byte fields, 40 bytes)
    /// sets the buffer stride, so field order and types decide what each shader element holds; type
    /// holds the WindType cast to int.
    /// </summary>
    [System.Serializable]
    public struct WindInfluencerData
    {
        public Vector2 worldPos;
        public float radius;
        public float strength;
        public float angle;
        public int type;
        public float rotationBias;
        public float spin;
        public Vector2 scale;   // ← X = horizontal scale, Y = vertical scale
    }

    [SerializeField] private List<WindInfluencerData> influencers = new();
    private ComputeBuffer influencerBuffer;
    
    /// <summary>
    /// The world is a square of this side centred on the origin; with 20000 the offset is -10000 on
    /// both axes, so world (0,0) lands at the map centre.
    /// </summary>
    public float worldSizeMeters = 20000f;
    
    // --- Internal ---
    private int k_SeedGen, k_JFA, k_Fill, k_Interp;
    private RenderTexture jfaPing, jfaPong, jfaWindPing, jfaWindPong;
    private RenderTexture windTexA, windTexB;
    public RenderTexture windDisplay;
    /// <summary>
    /// Starting at 1 keeps Update idle until the first rebuild sets it to 0.
    /// </summary>
    private float lerpT = 1f; // 1 = final, 0 = start
    /// <summary>
    /// Starting true makes the loop's first iteration build the map immediately.
    /// </summary>
    private bool windDirty = true;

    public RenderTexture WindTexture => windDisplay;
    
    Vector2 worldOffset;
    
    Vector4[] cachedData;
    
    void Start()
    {
        int texW = windTexSize;
        int texH = windTexSize;
        
        worldOffset = new Vector2(
            -worldSizeMeters / 2f, 
            -worldSizeMeters / 2f
        );
        
        k_SeedGen = windShader.FindKernel("WindSeedGen");
        k_JFA = windShader.FindKernel("WindJFA");
        k_Fill = windShader.FindKernel("FillWindMap");
        k_Interp = windShader.FindKernel("WindInterpolate");
        
        jfaPing = CreateRT(texW, texH);
        jfaPong = CreateRT(texW, texH);
        jfaWindPing = CreateRT(texW, texH);
        jfaWindPong = CreateRT(texW, texH);
        windTexA = CreateRT(texW, texH);
        windTexB = CreateRT(texW, texH);
        windDisplay = CreateRT(texW, texH);

        // The buffer must exist before the loop's first DispatchWindJFA, which writes into it.
        UpdateBuffer();
        StartCoroutine(WindUpdateLoop());
    }
    void Update()
    {
        if (lerpT < 1f)
        {
            // With transitionDuration 3, lerpT rises by deltaTime/3 per frame and reaches 1 after
            // about 3 seconds; a zero duration gives an infinite step and jumps straight to 1.
            lerpT = Mathf.MoveTowards(lerpT, 1f, Time.deltaTime / transitionDuration);
            DispatchInterpolate();
            if(testWind != null) testWind.SetTexture("_TestWind", WindTexture);
            UpdateBuffer();
        }
    }
    System.Collections.IEnumerator WindUpdateLoop()
    {
        while (true)
        {
            if (windDirty)
            {
                DispatchWindJFA();
                // The field currently shown becomes the blend start in windTexA, while
                // DispatchWindJFA has just written the new target to windTexB.
                Graphics.Blit(windDisplay, windTexA);
                lerpT = 0f;
                windDirty = false;
            }
            yield return new WaitForSeconds(updateInterval);
                // The flag is set after every wait, so the map is rebuilt each interval even
                // without changes, and edits made between ticks take effect only at the next tick.
                windDirty = true;
        }
    }

    // --- Public API ---
    
    public void RequestReadback(System.Action<Vector4[]> onComplete)
    {
        // Reads mip 0 of windDisplay asynchronously, one Vector4 per texel; on error onComplete is
        // never invoked.
        AsyncGPUReadback.Request(WindTexture, 0, (request) =>
        {
            if (request.hasError)
            {
                Debug.LogError("Wind readback failed");
                return;
            }
            var nativeData = request.GetData<Vector4>(0);
            // Each successful readback allocates a new array, so arrays already passed to callers
            // are not overwritten.
            cachedData = new Vector4[nativeData.Length];
            nativeData.CopyTo(cachedData);
            onComplete?.Invoke(cachedData);
        });
    }
    
    /// <summary>
    /// Expects data from RequestReadback with windTexSize squared entries. With defaults, world
    /// (0,0) gives local (10000,10000), uv 0.5, texel (100,100) and index 100*200+100 = 20100.
    /// </summary>
    public Vector4 GetWindAtWorld(Vector2 worldPos, Vector4[] data)
    {
        Vector2 localPos = worldPos - worldOffset;
        Vector2 uv = localPos / worldSizeMeters;

        int texSize = windTexSize;
        // Positions outside the world square are clamped to the nearest edge texel.
        int x = Mathf.Clamp((int)(uv.x * texSize), 0, texSize - 1);
        int y = Mathf.Clamp((int)(uv.y * texSize), 0, texSize - 1);

        int index = y * texSize + x;
        Vector4 packed = data[index];

        // Stored direction components in 0..1 are remapped to -1..1.
        Vector2 dir = new Vector2(packed.x, packed.y) * 2f - Vector2.one;
        float strength = packed.z;
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

        // Returns (angle in degrees 0..360, direction x, direction y, strength).
        return new Vector4(angle < 0 ? angle + 360f : angle, dir.x, dir.y, strength);
    }
    
    public void AddInfluencer(Vector2 pos, float radius, float strength, float angle, WindType type, float rotationBias, Vector2 scale = default)
    {
        var infl = new WindInfluencerData
        {
            worldPos = pos,
            radius = radius,
            strength = strength,
            angle = angle,
            type = (int)type,
            rotationBias = rotationBias,
            spin = 1f,
            scale = scale == default ? Vector2.one : scale  // default scale if not provided
        };

        influencers.Add(infl);
        UpdateBuffer();
        windDirty = true;
    }
    
    public void RemoveInfluencer(int index)
    {
        // Out-of-range indices are ignored without error.
        if (index < 0 || index >= influencers.Count) return;
        influencers.RemoveAt(index);
        UpdateBuffer();
        windDirty = true;
    }

    public void ClearInfluencers()
    {
        influencers.Clear();
        UpdateBuffer();
        windDirty = true;
    }
    
    void UpdateBuffer()
    {
        influencerBuffer?.Release();
        // A compute buffer cannot have zero elements, so an empty list still gets one placeholder
        // element, left unset.
        int count = Mathf.Max(influencers.Count, 1);
        influencerBuffer = new ComputeBuffer(count, System.Runtime.InteropServices.Marshal.SizeOf(typeof(WindInfluencerData)));
        if (influencers.Count > 0)
            influencerBuffer.SetData(influencers);
    }

    // --- Simulation ---
    void DispatchWindJFA()
    {
        int texW = windTexSize, texH = windTexSize;
        int groupsX = Mathf.CeilToInt(texW / 8f);
        int groupsY = Mathf.CeilToInt(texH / 8f);

        // Holds texture-space copies so the stored list stays in world units.
        WindInfluencerData[] localInfluencers = new WindInfluencerData[Mathf.Max(influencers.Count, 1)];
        for (int i = 0; i < influencers.Count; i++)
        {
            var infl = influencers[i];
            
            // Convert worldPos to local coords, then scale by texSize
            Vector2 localPos = infl.worldPos - worldOffset;
            // With defaults, a position of (0,0) becomes texel (100,100), and a 2000 m radius
            // becomes 2000/20000*200 = 20 texels.
            infl.worldPos = (localPos / worldSizeMeters) * windTexSize;
            infl.radius = (infl.radius / worldSizeMeters) * windTexSize;

            localInfluencers[i] = infl;
        }
        influencerBuffer.SetData(localInfluencers);
        
        windShader.SetInt("Width", texW);
        windShader.SetInt("Height", texH);
        windShader.SetFloat("GlobalWindAngle", globalWindAngleDeg * Mathf.Deg2Rad);
        windShader.SetFloat("GlobalWindStrength", globalWindStrength);

        // Shared across all kernels that use influencers
        windShader.SetBuffer(k_SeedGen, "Influencers", influencerBuffer);
        // The real count is passed, so it is 0 when only the placeholder element is present.
        windShader.SetInt("InfluencerCount", influencers.Count);

        // Seed
        windShader.SetTexture(k_SeedGen, "Source", jfaPing);
        windShader.SetTexture(k_SeedGen, "SourceWind", jfaWindPing);
        windShader.Dispatch(k_SeedGen, groupsX, groupsY, 1);

        // JFA passes
        int maxDim = Mathf.Max(texW, texH);
        // For 200 texels, log2 is about 7.64, giving 8 passes.
        int passes = Mathf.CeilToInt(Mathf.Log(maxDim, 2f));

        RenderTexture read = jfaPing;
        RenderTexture write = jfaPong;
        RenderTexture readWind = jfaWindPing;
        RenderTexture writeWind = jfaWindPong;

        for (int i = 0; i < passes; i++)
        {
            // Steps halve from 2^(passes-1) down to 1, e.g. 128, 64, ..., 1 for 8 passes.
            int step = 1 << (passes - i - 1);
            windShader.SetInt("Step", step);
            windShader.SetTexture(k_JFA, "Source", read);
            windShader.SetTexture(k_JFA, "SourceWind", readWind);
            windShader.SetTexture(k_JFA, "Result", write);
            windShader.SetTexture(k_JFA, "ResultWind", writeWind);
            windShader.Dispatch(k_JFA, groupsX, groupsY, 1);
            (read, write) = (write, read);
            (readWind, writeWind) = (writeWind, readWind);
        }

        // Fill into target (writes to windTexTarget)
        windShader.SetTexture(k_Fill, "Source", read);
        // After the final swap, read and readWind hold the last pass's output.
        windShader.SetTexture(k_Fill, "SourceWind", readWind);
        windShader.SetTexture(k_Fill, "WindTexTarget", windTexB);
        windShader.Dispatch(k_Fill, groupsX, groupsY, 1);
    }

    void DispatchInterpolate()
    {
        // 200/8 gives 25 groups per axis, assuming 8x8 thread groups as in DispatchWindJFA.
        int groupsX = Mathf.CeilToInt(windTexSize / 8f);
        int groupsY = Mathf.CeilToInt(windTexSize / 8f);

        windShader.SetFloat("LerpT", lerpT);
        windShader.SetTexture(k_Interp, "WindTexCurrent", windTexA);
        windShader.SetTexture(k_Interp, "WindTexTarget", windTexB);
        windShader.SetTexture(k_Interp, "WindTexDisplay", windDisplay);
        windShader.Dispatch(k_Interp, groupsX, groupsY, 1);
    }

    // --- Helpers ---

    RenderTexture CreateRT(int w, int h)
    {
        // Float channels keep direction and strength unquantised, and random write lets the
        // compute kernels write into the textures.
        var rt = new RenderTexture(w, h, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear)
        {
            enableRandomWrite = true
        };
        rt.Create();
        return rt;
    }

    void OnDestroy()
    {
        // Releases the GPU buffer and every render texture created in Start.
        influencerBuffer?.Release();
        foreach (var rt in new[] { jfaPing, jfaPong, jfaWindPing, jfaWindPong, windTexA, windTexB, windDisplay })
            rt?.Release();
    }
}
