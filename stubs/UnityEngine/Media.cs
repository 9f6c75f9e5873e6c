// Stand-in for the Unity engine's audio, animation, particle and terrain types: they keep their values and timing, and nothing is heard or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create needs positive lengthSamples, channels and frequency.");
            // The stream argument is ignored and no sample data is kept, unlike the engine's clip,
            // which holds samples that can be read and written.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    // Plays silently: isPlaying holds for the clip's length (scaled by pitch) after Play, or after PlayOneShot for that clip.
    public sealed class AudioSource : Behaviour
    {
        bool playing, paused;
        float position;
        float[] oneShotsLeft = new float[0];

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float spatialBlend { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => !paused && (playing || oneShotsLeft.Length > 0);
        public float time
        {
            get => position;
            set => position = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f;
        }

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            paused = false;
            position = 0f;
        }
        public void Stop() { playing = paused = false; position = 0f; oneShotsLeft = new float[0]; }
        public void Pause() => paused = true;
        public void UnPause() => paused = false;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (clip.length > 0f) oneShotsLeft = oneShotsLeft.Append(clip.length).ToArray();
        }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() => Stop();

        void Update()
        {
            if (paused) return;
            float dt = Time.deltaTime * Math.Abs(pitch);
            if (playing)
            {
                position += dt;
                float len = clip != null ? clip.length : 0f;
                if (position >= len)
                {
                    if (loop && len > 0f) position %= len;
                    else { playing = false; position = 0f; }
                }
            }
            if (oneShotsLeft.Length > 0) oneShotsLeft = oneShotsLeft.Select(t => t - dt).Where(t => t > 0f).ToArray();
        }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; } = "";
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public SendMessageOptions messageOptions { get; set; } = SendMessageOptions.RequireReceiver;
    }

    public class AnimationClip : Object
    {
        AnimationEvent[] clipEvents = new AnimationEvent[0];

        public AnimationClip() { name = ""; }

        // Settable here (the engine derives it from the clip's curves, which this stand-in does not keep).
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }

        public AnimationEvent[] events
        {
            get => (AnimationEvent[])clipEvents.Clone();
            set => clipEvents = (value ?? new AnimationEvent[0]).OrderBy(e => e.time).ToArray();
        }
        public void AddEvent(AnimationEvent evt) => events = clipEvents.Append(evt).ToArray();
    }

    // Legacy animation: plays a clip for its length (forever when it loops) and sends the clip's events to the object's scripts.
    public sealed class Animation : Behaviour
    {
        (string name, AnimationClip clip)[] clips = new (string, AnimationClip)[0];
        AnimationClip current;
        float playTime;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => current != null;

        public bool Play() => clip != null && Begin(clip);
        public bool Play(string animation)
        {
            var c = GetClip(animation);
            return c != null && Begin(c);
        }
        bool Begin(AnimationClip c) { current = c; playTime = 0f; return true; }
        public void Stop() { current = null; playTime = 0f; }
        public void Stop(string name) { if (current != null && current == GetClip(name)) Stop(); }

        public void AddClip(AnimationClip clip, string newName)
        {
            clips = clips.Where(c => c.name != newName).Append((newName, clip)).ToArray();
        }
        public AnimationClip GetClip(string name)
        {
            foreach (var c in clips) if (c.name == name) return c.clip;
            return clip != null && clip.name == name ? clip : null;
        }

        void OnEnable() { if (playAutomatically && clip != null) Play(); }
        void OnDisable() => Stop();

        void Update()
        {
            if (current == null) return;
            var c = current;
            var mode = c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode;
            bool repeats = (mode == WrapMode.Loop || mode == WrapMode.PingPong) && c.length > 0f;
            float from = playTime, to = playTime + Time.deltaTime;
            playTime = to;
            bool ends = !repeats && mode != WrapMode.ClampForever && to >= c.length;
            foreach (var e in c.events)
            {
                if (repeats)
                {
                    for (float k = MathF.Floor(from / c.length) * c.length; k <= to; k += c.length)
                        if (k + e.time >= from && k + e.time < to) Send(e);
                }
                else if (e.time >= from && (e.time < to || (ends && e.time <= c.length))) Send(e);
                if (current != c) return;
            }
            if (ends) Stop();
        }

        // The event goes to every script on the object with a method of that name, with the argument its parameter asks for.
        void Send(AnimationEvent e)
        {
            bool received = false;
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                var m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == e.functionName && x.GetParameters().Length <= 1);
                if (m == null) continue;
                received = true;
                var ps = m.GetParameters();
                object arg = null;
                if (ps.Length == 1)
                {
                    var t = ps[0].ParameterType;
                    arg = t == typeof(AnimationEvent) ? e : t == typeof(string) ? e.stringParameter : t == typeof(float) ? e.floatParameter
                        : t == typeof(int) ? e.intParameter : t.IsEnum ? Enum.ToObject(t, e.intParameter) : (object)e.objectReferenceParameter;
                }
                try { m.Invoke(mb, ps.Length == 0 ? null : new[] { arg }); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            }
            if (!received && e.messageOptions == SendMessageOptions.RequireReceiver)
                Debug.LogError($"AnimationEvent '{e.functionName}' on animation '{current?.name}' has no receiver! Are you missing a component?");
        }
    }

    public class RuntimeAnimatorController : Object
    {
        // Settable here, so a scene can give a controller its clips.
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal int hash, fullHash;
        internal float len, t, spd;

        public int shortNameHash => hash;
        public int fullPathHash => fullHash;
        public float length => len;
        public float normalizedTime => len > 0f ? t / len : 0f;
        public float speed => spd;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == hash || h == fullHash; }
    }

    // Holds its parameters and the state last played; no state machine runs, so triggers stay set until reset.
    public class Animator : Behaviour
    {
        Dictionary<int, object> parameters = new Dictionary<int, object>();
        string stateName = "";
        float stateTime;

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // A stable hash (FNV-1a) per name.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char ch in name ?? "") h = (h ^ ch) * 16777619;
                return (int)h;
            }
        }

        /// <summary>
        /// Any name is stored, and an unknown one reads back as the type's default with no message;
        /// the engine knows only the controller's parameters and warns on a name it lacks.
        /// </summary>
        T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void SetTrigger(int id) => parameters[id] = true;
        public void ResetTrigger(string name) => parameters[StringToHash(name)] = false;
        public void ResetTrigger(int id) => parameters[id] = false;
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => parameters[id] = value;
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime)
        {
            this.stateName = stateName ?? "";
            float len = StateClip()?.length ?? 0f;
            stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * len;
        }

        AnimationClip StateClip() => runtimeAnimatorController?.animationClips?.FirstOrDefault(c => c != null && c.name == stateName);

        /// <summary>
        /// layerIndex is ignored and the layer prefix is fixed, so every layer reports the one
        /// state last passed to Play.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            hash = StringToHash(stateName),
            fullHash = StringToHash("Base Layer." + stateName),
            len = StateClip()?.length ?? 0f,
            t = stateTime,
            spd = speed,
        };

        // A clone must not share its parameters with the original.
        void Awake() => parameters = new Dictionary<int, object>(parameters);
        void Update() => stateTime += Time.deltaTime * speed;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    // Nothing is simulated: a played system emits until stopped (or until its duration ends when it does not loop),
    // and stays playing one start-lifetime longer while its last particles would live.
    public sealed class ParticleSystem : Component
    {
        float duration = 5f;
        bool loop = true, playOnAwake = true, emissionEnabled = true;
        MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, rateOverTime = 10f;
        MinMaxGradient startColor = Color.white;
        ParticleSystemSimulationSpace simulationSpace;
        bool launched;
        float startedAt, stoppedAt = float.PositiveInfinity;

        float EmitEnd => Math.Min(stoppedAt, loop ? float.PositiveInfinity : startedAt + duration);
        float Lifetime => startLifetime.mode == ParticleSystemCurveMode.Constant || startLifetime.mode == ParticleSystemCurveMode.TwoConstants
            ? startLifetime.constantMax : startLifetime.curveMultiplier;

        public bool isEmitting => launched && Time.time < EmitEnd;
        public bool isPlaying => launched && Time.time < EmitEnd + Lifetime;
        public bool isStopped => !isPlaying;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
                if (!ps.isEmitting) { ps.launched = true; ps.startedAt = Time.time; ps.stoppedAt = float.PositiveInfinity; }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (ps.isEmitting) ps.stoppedAt = Time.time;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.launched = false;
            }
        }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
                if (!ps.isEmitting) ps.launched = false;
        }
        /// <summary>
        /// Empty body: no particles are made and isPlaying does not change, while the engine emits
        /// count particles at once.
        /// </summary>
        public void Emit(int count) { }

        void Awake() { if (playOnAwake) Play(false); }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.simulationSpace; set => ps.simulationSpace = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public AnimationCurve curve { get; set; }
            public float curveMultiplier { get; set; }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Color color { get => colorMax; set => colorMax = value; }
            public Gradient gradient { get; set; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
    }

    public sealed class TerrainLayer : Object
    {
        public TerrainLayer() { name = ""; }
        public Texture2D diffuseTexture { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15f, 15f);
        public Vector2 tileOffset { get; set; }
    }

    // Heights are kept normalized (0..1 of size.y) as [y, x]; splat weights as [y, x, layer], all on layer 0 until set.
    public sealed class TerrainData : Object
    {
        int resolution = 33, splatResolution = 512;
        float[,] heights = new float[33, 33];
        float[,,] splat;
        TerrainLayer[] layers = new TerrainLayer[0];

        public TerrainData() { name = ""; }

        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
        public int heightmapResolution
        {
            get => resolution;
            // Any value from 33 to 4097 is kept as given, whereas the engine snaps the resolution
            // to a power of two plus one.
            set { resolution = Math.Clamp(value, 33, 4097); heights = new float[resolution, resolution]; }
        }
        public float GetHeight(int x, int y) => heights[Math.Clamp(y, 0, resolution - 1), Math.Clamp(x, 0, resolution - 1)] * size.y;
        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Mathf.Clamp01(x) * (resolution - 1), fy = Mathf.Clamp01(y) * (resolution - 1);
            int x0 = (int)fx, y0 = (int)fy, x1 = Math.Min(x0 + 1, resolution - 1), y1 = Math.Min(y0 + 1, resolution - 1);
            float tx = fx - x0, ty = fy - y0;
            float bottom = heights[y0, x0] + (heights[y0, x1] - heights[y0, x0]) * tx;
            float top = heights[y1, x0] + (heights[y1, x1] - heights[y1, x0]) * tx;
            return (bottom + (top - bottom) * ty) * size.y;
        }
        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0); y++)
                for (int x = 0; x < heights.GetLength(1); x++)
                    if (yBase + y < resolution && xBase + x < resolution) this.heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
        }

        public TerrainLayer[] terrainLayers
        {
            get => (TerrainLayer[])layers.Clone();
            set { layers = value == null ? new TerrainLayer[0] : (TerrainLayer[])value.Clone(); splat = null; }
        }
        public int alphamapResolution { get => splatResolution; set { splatResolution = Math.Clamp(value, 16, 2048); splat = null; } }
        public int alphamapWidth => splatResolution;
        public int alphamapHeight => splatResolution;
        public int alphamapLayers => layers.Length;

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            var result = new float[height, width, layers.Length];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < layers.Length; l++)
                        result[j, i, l] = splat != null ? splat[y + j, x + i, l] : l == 0 ? 1f : 0f;
            return result;
        }
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            if (map.GetLength(2) != layers.Length) throw new ArgumentException("The alphamap's layer count must match terrainLayers.");
            if (splat == null)
            {
                splat = new float[splatResolution, splatResolution, layers.Length];
                if (layers.Length > 0)
                    for (int j = 0; j < splatResolution; j++)
                        for (int i = 0; i < splatResolution; i++) splat[j, i, 0] = 1f;
            }
            for (int j = 0; j < map.GetLength(0); j++)
                for (int i = 0; i < map.GetLength(1); i++)
                    for (int l = 0; l < layers.Length; l++) splat[y + j, x + i, l] = map[j, i, l];
        }
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }

        // As the engine does: the height under a world position, relative to the terrain's own position.
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            var local = worldPosition - transform.position;
            var size = terrainData.size;
            return terrainData.GetInterpolatedHeight(size.x != 0f ? local.x / size.x : 0f, size.z != 0f ? local.z / size.z : 0f);
        }
    }
}
