/*
 * Renders a mirrored view of the scene into a square render texture that both water materials
 * sample as _PlanarReflectionTexture. OnEnable builds a hidden, disabled camera and hooks the
 * pipeline's beginCameraRendering event. From then on, every game or scene-view camera about to
 * render triggers one pass. The pass reads the wave height under that camera, picks an underwater
 * or above-water renderer and clear colour, mirrors the camera's pose and projection, and renders
 * the reflection camera once. The isRendering flag and an identity check stop the reflection
 * camera's own render from starting another pass, and OnDisable unhooks the event before
 * destroying the camera and texture.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class PlanarReflection : MonoBehaviour
{
    [Header("Reflection Settings")]
    [SerializeField] private Material waterMaterial;
    [SerializeField] private Material waterMaterial1;
    /// <summary>
    /// -1 sets every bit of the mask, so by default the reflection camera draws all layers; the
    /// mask is copied to cullingMask on each pass.
    /// </summary>
    [SerializeField] private LayerMask reflectionLayers = -1;
    /// <summary>
    /// Width and height in pixels of the square reflection texture; a texture whose width differs
    /// is rebuilt in CreateReflectionCamera, and OnValidate triggers that when this value is
    /// edited.
    /// </summary>
    [SerializeField] private int textureSize = 512;
    /// <summary>
    /// World distance the clip plane is pushed along the water normal in CameraSpacePlane: with
    /// water at y 2 and the side facing up, clipping happens at y 2.07.
    /// </summary>
    [SerializeField] private float clipPlaneOffset = 0.07f;
    
    [Header("Quality Settings")]
    [SerializeField] private bool reflectSkybox = true;
    /// <summary>
    /// Background for above-water passes when reflectSkybox is off; underwater passes replace it
    /// with the volume's fog colour.
    /// </summary>
    [SerializeField] private Color clearColor = new Color(0.5f, 0.7f, 0.9f, 1f);
    
    [Header("Underwater Post-Process")]
    [SerializeField] private Volume underwaterVolume;

    private Camera reflectionCamera;
    private RenderTexture reflectionTexture;
    private GameObject reflectionCameraObject;
    /// <summary>
    /// True only for the span of RenderReflection; OnBeginCameraRendering returns at once while it
    /// is set, so a render started from inside a pass doesn't start another.
    /// </summary>
    public bool isRendering = false;
    [SerializeField] private WavesGenerator wavesGenerator;

    void OnEnable()
    {
        CreateReflectionCamera();
        RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
        
        // Both lookups replace whatever was assigned in the inspector, include inactive objects
        // and take the first match found.
        underwaterVolume = FindFirstObjectByType<Volume>(FindObjectsInactive.Include);
        
        wavesGenerator = FindFirstObjectByType<WavesGenerator>(FindObjectsInactive.Include);
    }

    void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
        CleanupReflectionCamera();
    }

    private void CreateReflectionCamera()
    {
        // The camera object is made once and kept across calls, while the texture is rebuilt only
        // when its size changes; DontSave keeps the object out of saved scenes.
        if (reflectionCameraObject == null)
        {
            reflectionCameraObject = new GameObject("Water Reflection Camera");
            reflectionCameraObject.hideFlags = HideFlags.DontSave;
            
            reflectionCamera = reflectionCameraObject.AddComponent<Camera>();
            
            UniversalAdditionalCameraData cameraData = reflectionCameraObject.AddComponent<UniversalAdditionalCameraData>();
            cameraData.renderShadows = false;
            cameraData.requiresColorOption = CameraOverrideOption.Off;
            cameraData.requiresDepthOption = CameraOverrideOption.Off;
        }
        
        // Release frees the old texture's GPU memory before the field moves to a new one.
        if (reflectionTexture == null || reflectionTexture.width != textureSize)
        {
            if (reflectionTexture != null)
                reflectionTexture.Release();
                
            // Square ARGB32 colour with a 16-bit depth buffer and no mipmaps.
            reflectionTexture = new RenderTexture(textureSize, textureSize, 16, RenderTextureFormat.ARGB32);
            reflectionTexture.name = "WaterReflectionTexture";
            reflectionTexture.isPowerOfTwo = true;
            reflectionTexture.hideFlags = HideFlags.DontSave;
            reflectionTexture.autoGenerateMips = false;
        }
        
        // Disabled so it never renders by itself, only when RenderReflection asks it to.
        reflectionCamera.enabled = false;
        reflectionCamera.clearFlags = reflectSkybox ? CameraClearFlags.Skybox : CameraClearFlags.SolidColor;
        reflectionCamera.backgroundColor = clearColor;
        
        // Both materials are given the same texture, so one render per pass feeds both.
        if (waterMaterial != null)
        {
            waterMaterial.SetTexture("_PlanarReflectionTexture", reflectionTexture);
        }
        if (waterMaterial1 != null)
        {
            waterMaterial1.SetTexture("_PlanarReflectionTexture", reflectionTexture);
        }
    }

    private void CleanupReflectionCamera()
    {
        if (reflectionTexture != null)
        {
            reflectionTexture.Release();
            // DestroyImmediate removes the texture and camera at once rather than at frame end, so
            // when OnValidate rebuilds straight after, the old objects are already gone.
            DestroyImmediate(reflectionTexture);
            reflectionTexture = null;
        }
        
        if (reflectionCameraObject != null)
        {
            DestroyImmediate(reflectionCameraObject);
            reflectionCameraObject = null;
            reflectionCamera = null;
        }
    }

    private void OnBeginCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        if (isRendering)
            return;

        // Only render reflections for game and scene view cameras
        if (camera.cameraType != CameraType.Game && camera.cameraType != CameraType.SceneView)
            return;
        // The reflection camera's own render raises this event too; this check and isRendering
        // keep it from reflecting itself.
        if (camera == reflectionCamera)
            return;
        // Both materials must be assigned, not just one, or no reflection is drawn for any camera.
        if (reflectionCamera == null || waterMaterial == null || waterMaterial1 == null)
            return;

        // Get the main camera's water height at its current position
        float waterHeight = wavesGenerator.GetWaterHeight(camera.transform.position);
        
        // Check if main camera is underwater
        bool mainCameraIsUnderwater = camera.transform.position.y - waterHeight < 0;
        
        // Set camera renderer to render without ground plane when underwater
        if (mainCameraIsUnderwater)
        {
            //Setup reflection camera rendering
            reflectionCamera.GetUniversalAdditionalCameraData().SetRenderer(1);
            // Underwater the reflection clears to a flat colour; if the volume's profile holds no
            // WaterSplitScreenEffectVolumeComponent, the background keeps whatever colour was set
            // last.
            reflectionCamera.clearFlags = CameraClearFlags.SolidColor;
               // Get the vision fog color from your volume
            if (underwaterVolume.profile.TryGet<WaterSplitScreenEffectVolumeComponent>(out var visionFog))
            {
                reflectionCamera.backgroundColor = visionFog.underwaterFogColor.value;
            }
        }
        else
        {
            //Remove render object from underwater camera to avoid double camera layers
            reflectionCamera.GetUniversalAdditionalCameraData().SetRenderer(2);
            // Above water the clear mode and colour chosen at setup come back.
            reflectionCamera.clearFlags = reflectSkybox ? CameraClearFlags.Skybox : CameraClearFlags.SolidColor;
            reflectionCamera.backgroundColor = clearColor;
        }

        UpdateUnderwaterPostProcess(mainCameraIsUnderwater);
        // UpdateReflectionCamera has to run before RenderReflection so the render uses the pose
        // and oblique matrix derived from this camera and this wave height.
        UpdateReflectionCamera(camera, waterHeight);
        RenderReflection(context);
    }

    private void UpdateUnderwaterPostProcess(bool mainCameraIsUnderwater)
    {
        if (underwaterVolume == null || reflectionCamera == null)
            return;
            
        // Get the UniversalAdditionalCameraData component
        UniversalAdditionalCameraData cameraData = reflectionCamera.GetComponent<UniversalAdditionalCameraData>();
        
        if (cameraData == null)
        {
             return;
        }
    }

    /// <summary>
    /// Copies the source camera's lens settings and culling layers, mirrors its pose, and gives the
    /// reflection camera an oblique projection whose near plane follows the water surface under the
    /// source camera.
    /// </summary>
    private void UpdateReflectionCamera(Camera sourceCamera, float waterHeight)
    {
        reflectionCamera.farClipPlane = sourceCamera.farClipPlane;
        reflectionCamera.nearClipPlane = sourceCamera.nearClipPlane;
        reflectionCamera.orthographic = sourceCamera.orthographic;
        reflectionCamera.fieldOfView = sourceCamera.fieldOfView;
        reflectionCamera.aspect = sourceCamera.aspect;
        reflectionCamera.orthographicSize = sourceCamera.orthographicSize;
        reflectionCamera.cullingMask = reflectionLayers;
        
        // Mirror the camera position across the water plane
        Vector3 sourcePos = sourceCamera.transform.position;
        
        // Determine which side of water the camera is on
        Vector3 reflectionSide = sourcePos.y > waterHeight ? Vector3.up : Vector3.down;
        
        // Calculate water plane in world space with dynamic reflection side
        float dist = -Vector3.Dot(reflectionSide, transform.position);
        Vector4 worldPlane = new Vector4(reflectionSide.x, reflectionSide.y, reflectionSide.z, dist);

        // Mirror camera position across height zero
        Vector3 mirrorPos = sourcePos;
        // Only y is flipped, and it flips around zero rather than waterHeight: a camera at y 5 is
        // placed at y -5 whatever the wave height.
        mirrorPos.y = (-sourcePos.y) + 0;
        reflectionCamera.transform.position = mirrorPos;

        // Mirror camera rotation across the water plane
        Vector3 eulerA = sourceCamera.transform.eulerAngles;
        // Negating pitch and roll while keeping yaw mirrors the view direction across a horizontal
        // plane; a camera tilted 20° down becomes one tilted 20° up.
        reflectionCamera.transform.eulerAngles = new Vector3(-eulerA.x, eulerA.y, -eulerA.z);

        // Setup oblique projection matrix
        Vector4 clipPlane = CameraSpacePlane(reflectionCamera, 
            new Vector3(sourcePos.x, waterHeight, sourcePos.z), reflectionSide, 1.0f);
        // CameraSpacePlane reads reflectionCamera.worldToCameraMatrix, so the position and
        // rotation must already be set above; the oblique matrix itself is built from the source
        // camera's projection.
        Matrix4x4 projection = sourceCamera.CalculateObliqueMatrix(clipPlane);
        reflectionCamera.projectionMatrix = projection;
    }

  private void RenderReflection(ScriptableRenderContext context)
    {
        // The flag is raised around both render paths, so any beginCameraRendering fired during
        // them returns immediately.
        isRendering = true;

        var request = new UniversalRenderPipeline.SingleCameraRequest();
        request.destination = reflectionTexture;

        // Pipelines that accept a single-camera request render straight into the texture;
        // otherwise the camera's target is set and it renders directly.
        if (RenderPipeline.SupportsRenderRequest<UniversalRenderPipeline.SingleCameraRequest>(reflectionCamera, request))
        {
            RenderPipeline.SubmitRenderRequest(reflectionCamera, request);
        }
        else
        {
            reflectionCamera.targetTexture = reflectionTexture;
            reflectionCamera.Render();
        }

        isRendering = false;
    }

    /// <summary>
    /// Turns a world plane, given by a point and normal, into camera space as (nx, ny, nz, d) with
    /// d = -dot(point, normal), so points on the plane give zero. The point is first pushed
    /// clipPlaneOffset along the normal, and sideSign flips which side faces forward.
    /// </summary>
    private Vector4 CameraSpacePlane(Camera cam, Vector3 pos, Vector3 normal, float sideSign)
    {
        Vector3 offsetPos = pos + normal * clipPlaneOffset;
        Matrix4x4 m = cam.worldToCameraMatrix;
        Vector3 camPos = m.MultiplyPoint(offsetPos);
        Vector3 camNormal = m.MultiplyVector(normal).normalized * sideSign;
        
        return new Vector4(camNormal.x, camNormal.y, camNormal.z, -Vector3.Dot(camPos, camNormal));
    }
    /// <summary>
    /// Editing textureSize in the inspector rebuilds camera and texture, but only once a texture
    /// exists, that is after OnEnable has run.
    /// </summary>
    void OnValidate()
    {
        if (reflectionTexture != null && reflectionTexture.width != textureSize)
        {
            CleanupReflectionCamera();
            CreateReflectionCamera();
        }
    }
}
