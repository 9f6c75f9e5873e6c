// Stand-in for the input library's actions: bindings read from the devices the host sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static InputActionAsset projectWide;

        // The project-wide actions: read once from the shipped file and enabled, as the engine does at start.
        public static InputActionAsset actions
        {
            get
            {
                if (ReferenceEquals(projectWide, null))
                {
                    // A missing or malformed file throws on first use, while the library gives
                    // null when no project-wide asset is set.
                    var file = Path.Combine(AppContext.BaseDirectory, "Resources", "InputSystem_Actions.inputactions");
                    projectWide = InputActionAsset.FromJson(File.ReadAllText(file));
                    projectWide.Enable();
                }
                return projectWide;
            }
        }

        internal static void Forget() => projectWide = null;
    }

    public struct InputBinding
    {
        internal Guid id;
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string effectivePath => overridePath ?? path;
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();
        public IReadOnlyList<InputActionMap> actionMaps => maps;

        /// <summary>
        /// Maps match by name only here, while the library also finds a map by its ID; the same
        /// holds for both FindAction methods.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
            => maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase))
               ?? (throwIfNotFound ? throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'") : (InputActionMap)null);

        // "Action" looks in every map in turn, "Map/Action" in that map only.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            var action = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action named '{actionNameOrId}' could be found in asset '{name}'");
            return action;
        }

        public void Enable() { foreach (var m in maps) m.Enable(); }
        public void Disable() { foreach (var m in maps) m.Disable(); }

        // {"bindings":[{"action":"Map/Action","id":"<binding id>","path":"<override path>"}, ...]}, the overridden bindings only.
        public string SaveBindingOverridesAsJson()
            => new JObject(new JProperty("bindings", new JArray(
                from m in maps
                from a in m.list
                from b in a.bindingArray
                where b.overridePath != null
                select new JObject(new JProperty("action", m.name + "/" + a.name), new JProperty("id", b.id.ToString()), new JProperty("path", b.overridePath)))))
               .ToString(Formatting.None);

        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            if (removeExisting) foreach (var m in maps) m.RemoveAllBindingOverrides();
            foreach (var o in JObject.Parse(json)["bindings"] ?? new JArray())
            {
                var action = FindAction((string)o["action"] ?? "");
                if (action == null || !Guid.TryParse((string)o["id"], out var id)) continue;
                int i = Array.FindIndex(action.bindingArray, b => b.id == id);
                if (i >= 0) action.bindingArray[i].overridePath = (string)o["path"];
            }
        }

        // The .inputactions layout: maps with their actions and their bindings, each binding naming its action.
        internal static InputActionAsset FromJson(string json)
        {
            var root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? "";
            foreach (var jm in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)jm["name"]);
                asset.maps.Add(map);
                var jbindings = (jm["bindings"] ?? new JArray()).ToList();
                foreach (var ja in jm["actions"] ?? new JArray())
                {
                    // Only "Button" is told apart, so a "PassThrough" action acts like a "Value"
                    // one here. The file's interactions, processors and groups are ignored, though
                    // the library applies them.
                    var action = new InputAction((string)ja["name"], (string)ja["type"] ?? "Value") { actionMap = map };
                    action.bindingArray = jbindings.Where(jb => string.Equals((string)jb["action"], action.name, StringComparison.OrdinalIgnoreCase))
                        .Select((jb, i) => new InputBinding
                        {
                            id = Guid.TryParse((string)jb["id"], out var id) ? id : new Guid(MD5.HashData(Encoding.UTF8.GetBytes($"{map.name}/{action.name}/{i}"))),
                            name = (string)jb["name"] ?? "",
                            path = (string)jb["path"] ?? "",
                            isComposite = (bool?)jb["isComposite"] ?? false,
                            isPartOfComposite = (bool?)jb["isPartOfComposite"] ?? false,
                        }).ToArray();
                    map.list.Add(action);
                }
            }
            return asset;
        }
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> list = new List<InputAction>();
        internal InputActionMap(string name) { this.name = name; }

        public string name { get; }
        public IReadOnlyList<InputAction> actions => list;

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
            => list.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase))
               ?? (throwIfNotFound ? throw new ArgumentException($"No action named '{actionNameOrId}' in action map '{name}'") : (InputAction)null);

        public void Enable() { foreach (var a in list) a.Enable(); }
        public void Disable() { foreach (var a in list) a.Disable(); }
        public void RemoveAllBindingOverrides()
        {
            foreach (var a in list)
                for (int i = 0; i < a.bindingArray.Length; i++) a.bindingArray[i].overridePath = null;
        }
    }

    public sealed class InputAction
    {
        const float PressPoint = 0.5f;
        readonly bool isButton;
        internal InputBinding[] bindingArray = Array.Empty<InputBinding>();
        Vector2 value;
        bool down;
        int pressedFrame = -1, releasedFrame = -1, performedFrame = -1;

        internal InputAction(string name, string type) { this.name = name; isButton = type == "Button"; }

        public string name { get; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => bindingArray;
        public bool enabled { get; private set; }
        public event Action<CallbackContext> started, performed, canceled;

        public bool IsPressed() => enabled && down;
        public bool WasPressedThisFrame() => enabled && pressedFrame == InputRuntime.frame;
        public bool WasReleasedThisFrame() => enabled && releasedFrame == InputRuntime.frame;
        public bool triggered => enabled && performedFrame == InputRuntime.frame;

        public T ReadValue<T>() where T : struct
        {
            var v = enabled ? value : Vector2.zero;
            // Only Vector2, float and bool are given, all from one stored Vector2: a float is its
            // length and a bool is whether that length reaches 0.5. The library reads the bound
            // control's own value type and throws for a T that does not match it.
            object result = typeof(T) == typeof(Vector2) ? v : typeof(T) == typeof(float) ? v.magnitude : typeof(T) == typeof(bool) ? v.magnitude >= PressPoint : (object)null;
            return result is T t ? t : throw new InvalidOperationException($"Cannot read value of type '{typeof(T).Name}' from action '{name}'");
        }

        // Enabling takes the controls' current state as it is, without a press.
        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            value = Sample(out _);
            down = value.magnitude >= PressPoint;
            InputRuntime.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            InputRuntime.enabledActions.Remove(this);
            bool active = value != Vector2.zero;
            value = Vector2.zero;
            down = false;
            if (active) Fire(canceled, 3);
        }

        // Once a frame, after the devices: a button action is started and performed on press and canceled on release;
        // a value action is started when it leaves zero, performed on each change and canceled back at zero.
        internal void Update()
        {
            int frame = InputRuntime.frame;
            var old = value;
            value = Sample(out bool again);
            bool was = down;
            down = value.magnitude >= PressPoint;
            again &= was && down;
            if (down && (!was || again)) pressedFrame = frame;
            if (was && (!down || again)) releasedFrame = frame;
            if (isButton)
            {
                if (was && (!down || again)) Fire(canceled, 3);
                if (down && (!was || again)) { Fire(started, 1); performedFrame = frame; Fire(performed, 2); }
            }
            else if (value != old)
            {
                if (old == Vector2.zero) Fire(started, 1);
                if (value == Vector2.zero) Fire(canceled, 3);
                else { performedFrame = frame; Fire(performed, 2); }
            }
        }

        // The binding with the largest value wins; a composite adds up its up/down/left/right parts.
        Vector2 Sample(out bool again)
        {
            again = false;
            var best = Vector2.zero;
            for (int i = 0; i < bindingArray.Length; i++)
            {
                if (bindingArray[i].isPartOfComposite) continue;
                Vector2 v = Vector2.zero;
                if (!bindingArray[i].isComposite) v = Read(bindingArray[i].effectivePath, ref again);
                else
                {
                    for (int j = i + 1; j < bindingArray.Length && bindingArray[j].isPartOfComposite; j++)
                    {
                        float f = Read(bindingArray[j].effectivePath, ref again).x;
                        // Only up/down/left/right parts count, so the negative/positive parts of a
                        // 1D axis composite add nothing here, while the library reads them.
                        switch (bindingArray[j].name.ToLowerInvariant())
                        {
                            case "up": v.y += f; break;
                            case "down": v.y -= f; break;
                            case "left": v.x -= f; break;
                            case "right": v.x += f; break;
                        }
                    }
                    if (v.magnitude > 1f) v = v.normalized;
                }
                if (v.magnitude > best.magnitude) best = v;
            }
            return best;
        }

        // "again": a button was released and pressed again between two frames.
        static Vector2 Read(string path, ref bool again)
        {
            switch (InputRuntime.Find(path))
            {
                case ButtonControl button:
                    again |= button.wasPressedThisFrame && button.wasReleasedThisFrame;
                    return new Vector2(button.ReadValue(), 0f);
                case Vector2Control vector:
                    return vector.ReadValue();
                default:
                    return Vector2.zero;
            }
        }

        // An exception in one callback is logged and the others still run, as the library does.
        void Fire(Action<CallbackContext> handlers, int phase)
        {
            if (handlers == null) return;
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(new CallbackContext(this, phase)); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public struct CallbackContext
        {
            readonly int phase;
            internal CallbackContext(InputAction action, int phase) { this.action = action; this.phase = phase; }
            public InputAction action { get; }
            public bool started => phase == 1;
            public bool performed => phase == 2;
            public bool canceled => phase == 3;
            public T ReadValue<T>() where T : struct => action.ReadValue<T>();
        }
    }
}
