// Stand-in for Unity's universal render pipeline: the camera data, post-process components and render request the scripts set, headless.
namespace UnityEngine.Rendering.Universal
{
    public enum CameraOverrideOption { Off, On, UsePipelineSettings }

    [DisallowMultipleComponent, RequireComponent(typeof(Camera))]
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] int m_RendererIndex = -1;

        public bool renderShadows { get; set; } = true;
        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public void SetRenderer(int index) => m_RendererIndex = index;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
            => camera.gameObject.TryGetComponent(out UniversalAdditionalCameraData data) ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    public sealed class UniversalRenderPipeline : RenderPipeline
    {
        public class SingleCameraRequest
        {
            public RenderTexture destination;
        }
    }

    /// <summary>
    /// URP's ColorAdjustments also has a hueShift parameter; this stub holds only these four.
    /// </summary>
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ColorParameter colorFilter = new ColorParameter(Color.white);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }
}
