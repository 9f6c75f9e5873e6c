// Stand-in for Unity's visual effect graph component: keeps the exposed values it is given, by name, and draws nothing.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        readonly Dictionary<string, Vector3> vectors = new Dictionary<string, Vector3>();

        public void SetVector3(string name, Vector3 value) => vectors[name] = value;
    }
}
