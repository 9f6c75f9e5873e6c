// Stand-in for Unity's render pipeline core volumes: profiles of components with overridable parameters, which only hold values headless.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        protected T m_Value;
        public bool overrideState;

        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// Matches subclasses of T too, where the package's TryGet matches only the exact type.
        /// </summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        /// <summary>
        /// There is no sharedProfile here, so a profile made on first use starts empty; the package
        /// fills it with copies of the shared profile's components.
        /// </summary>
        VolumeProfile own;

        // Made on first use, as the package makes a volume's own profile.
        public VolumeProfile profile { get => own ??= ScriptableObject.CreateInstance<VolumeProfile>(); set => own = value; }
    }
}
