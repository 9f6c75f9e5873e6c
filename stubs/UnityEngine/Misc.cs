// Stand-in for the Unity engine's Time, Debug, Application, Resources, ScriptableObject, JsonUtility and LayerMask, headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Gives headless versions of the engine's clock, log, application facts, asset loading, JSON
    /// and layer masks. Resources.Load and JsonUtility call each other: a JSON asset file is read
    /// into a new ScriptableObject through FromJsonOverwrite, and asset fields given as path
    /// strings are loaded back through Resources.Load. Time values change only through internal
    /// setters and are zeroed by Reset.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Unity smooths the frame time over several frames, but this stub returns the last
        /// deltaTime unchanged.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = realtimeSinceStartup = timeSinceLevelLoad = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// This stub always gives true, while Unity gives true only in the editor and in
        /// development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>
        /// These draw calls do nothing here, while Unity draws the lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        // Settings: PERSISTENT_DATA_PATH (default: a folder under the user's local data; made when missing, as the engine does) and APP_VERSION (default 1.0).
        public static string persistentDataPath
            => Directory.CreateDirectory(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
               ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "sailing-game")).FullName;
        public static string dataPath => AppContext.BaseDirectory;
        public static string version => Environment.GetEnvironmentVariable("APP_VERSION") ?? "1.0";

        public static void Quit() => Engine.QuitRequested = true;
        /// <summary>
        /// This stub ignores the exit code, while Unity passes it to the process when it exits.
        /// </summary>
        public static void Quit(int exitCode) => Quit();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Engine.CallAwake(so);
            return so;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        /// <summary>Not part of Unity's API: makes an asset loadable under a path, as a file under a Resources folder would be; the asset it replaces is unloaded.</summary>
        public static void Register(string path, Object asset) { if (registered.TryGetValue(path, out var old) && !ReferenceEquals(old, asset)) old.destroyed = true; registered[path] = asset; }

        // Registered assets first, then the shipped data: Resources/<path>.json next to the program,
        // read into a ScriptableObject of the asked type (or given as a TextAsset).
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out var asset) && asset && type.IsInstanceOfType(asset)) return asset;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            var json = File.ReadAllText(file);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                // A file may name its script, as the engine's asset files do ("m_Script"): a subclass of the asked type.
                var script = Newtonsoft.Json.Linq.JObject.Parse(json)["m_Script"]?.ToString();
                var scripted = script == null ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(script)).FirstOrDefault(t => t != null);
                var so = ScriptableObject.CreateInstance(scripted != null && type.IsAssignableFrom(scripted) ? scripted : type);
                so.name = Path.GetFileName(path);
                registered[path] = so; // before it is read, so assets that name each other by path resolve
                JsonUtility.FromJsonOverwrite(json, so);
                return so;
            }
            return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(json) { name = Path.GetFileName(path) } : null;
        }
        /// <summary>
        /// Only registered assets are returned, and the path is matched as a plain string prefix.
        /// Unlike Unity, no files are read from disk, so a JSON file under Resources is found here
        /// only after Load has loaded it once.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => registered.Where(p => p.Key.StartsWith(path)).Select(p => p.Value).OfType<T>().ToArray();
    }

    // Serializes what the engine serializes: public fields and [SerializeField] ones, no properties.
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
                    fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
                return fields;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new AssetByPath() },
        };

        // Not Unity's: where a field holds an asset, the JSON may give its Resources path, loaded as Resources.Load does.
        sealed class AssetByPath : JsonConverter
        {
            public override bool CanWrite => false;
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s)
                => r.TokenType == JsonToken.String ? Resources.Load((string)r.Value, t) : r.TokenType == JsonToken.Null ? null
                   : throw new JsonSerializationException($"An asset of type {t.Name} is given by its Resources path.");
            public override void WriteJson(JsonWriter w, object value, JsonSerializer s) => throw new NotSupportedException();
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
        public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, Settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
    }

    [Serializable]
    public struct LayerMask
    {
        // The fixed layer table of this project.
        static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Player" };

        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName) is int i && i >= 0 && layerName != "" ? i : -1;
        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
