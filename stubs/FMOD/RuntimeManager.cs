// Stand-in for the sound engine's Unity integration: runtime manager, 3D helpers and event references, nothing is heard.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public Guid Guid;
        public string Path;
        public bool IsNull => Guid == Guid.Empty;
    }

    // Without banks every event reference and every VCA path is taken as existing.
    public static class RuntimeManager
    {
        static readonly Dictionary<string, VCA> vcas = new Dictionary<string, VCA>();
        // The lengths (ms) the banks would give the events, by path; an event not listed has none.
        public static readonly Dictionary<string, int> EventLengths = new Dictionary<string, int>();

        public static FMOD.System CoreSystem => default;

        public static EventInstance CreateInstance(EventReference eventReference) => EventInstance.Create(eventReference.Path, Length(eventReference));
        public static EventDescription GetEventDescription(EventReference eventReference) => new EventDescription(true, Length(eventReference));
        static int Length(EventReference eventReference) => eventReference.Path != null ? EventLengths.GetValueOrDefault(eventReference.Path) : 0;

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
            var instance = CreateInstance(eventReference);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            instance.start();
            instance.release();
        }

        public static VCA GetVCA(string path)
        {
            if (!vcas.TryGetValue(path, out var vca)) vcas[path] = vca = VCA.Create();
            return vca;
        }
    }

    public static class RuntimeUtils
    {
        static FMOD.VECTOR V(Vector3 v) => new FMOD.VECTOR { x = v.x, y = v.y, z = v.z };

        public static FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 position) =>
            new FMOD.ATTRIBUTES_3D { position = V(position), forward = V(Vector3.forward), up = V(Vector3.up) };

        public static FMOD.ATTRIBUTES_3D To3DAttributes(Transform transform) =>
            new FMOD.ATTRIBUTES_3D { position = V(transform.position), forward = V(transform.forward), up = V(transform.up) };

        public static FMOD.ATTRIBUTES_3D To3DAttributes(GameObject gameObject) => To3DAttributes(gameObject.transform);
    }
}
