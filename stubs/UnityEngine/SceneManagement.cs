// Stand-in for the Unity engine's scene management: a scene is what its registered builder makes (see Engine).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        static int nextHandle = 1;
        public readonly string name;
        public readonly int handle = nextHandle++;
        public readonly List<GameObject> roots = new List<GameObject>();
        public bool isLoaded;
        public SceneData(string name, bool loaded) { this.name = name; isLoaded = loaded; }
    }

    public struct Scene
    {
        readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public int handle => data?.handle ?? 0;
        public bool isLoaded => data != null && data.isLoaded;
        public bool IsValid() => data != null;
        public int rootCount => data?.roots.Count ?? 0;
        public GameObject[] GetRootGameObjects() => data?.roots.Where(g => !g.destroyed).ToArray() ?? new GameObject[0];
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => Engine.scenes.Count(s => s.isLoaded);
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);
        public static Scene GetSceneByName(string name) => new Scene(Engine.scenes.FirstOrDefault(s => s.name == name));

        // Loads at the end of the current frame, as the engine does.
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName, null);
        /// <summary>
        /// The mode is ignored, so Additive still replaces the scene, unlike Unity, which keeps the
        /// loaded scenes.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.RequestScene(sceneName, null);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Engine.RequestScene(sceneName, op);
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            // Completes at once without unloading anything or raising sceneUnloaded, unlike Unity,
            // which removes the named scene.
            op.Complete();
            return op;
        }

        internal static void RaiseLoaded(Scene previous, Scene scene)
        {
            activeSceneChanged?.Invoke(previous, scene);
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }
        internal static void RaiseUnloaded(Scene scene) => sceneUnloaded?.Invoke(scene);
    }
}
