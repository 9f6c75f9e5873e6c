/*
 * Renders a mirrored view of the scene into a render texture that the water materials sample as
 * "_PlanarReflectionTexture". On enable it builds a hidden, disabled camera and subscribes to
 * URP's per-camera begin event. Before each game or scene camera draws, it reads the wave height
 * under that camera and picks a renderer and clear mode depending on whether the camera is below
 * the surface. It then copies the camera's lens, mirrors its pose across the water height and
 * submits a render.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Planar reflection for the local water surface.
///
/// A hidden reflection camera mirrors the active game or scene camera across the water and renders
/// into a shared texture assigned to both water materials. When the main camera is below the surface,
/// the reflection camera switches renderer and clears to the underwater fog color of the scene Volume.
/// </summary>
public class LocalPlanarReflection : MonoBehaviour
{
    [Header("Reflection Settings")]
    [SerializeField] private Material waterMaterial;
    [SerializeField] private Material waterMaterial1;
    [SerializeField] private LayerMask reflectionLayers = ~0;
    [SerializeField] private int textureSize = 512;
    [SerializeField] private float clipPlaneOffset = 0.07f;
    [Header("Quality Settings")]
    [SerializeField] private bool reflectSkybox = true;
    [SerializeField] private Color clearColor = new Color(0.5f, 0.7f, 0.9f, 1f);


    [Header("Underwater Post-Process")]
    [SerializeField] private Volume underwaterVolume;

    private Camera reflectionCamera;
    private RenderTexture reflectionTexture;
    private GameObject reflectionCameraObject;
    private bool isRendering;

    [SerializeField] private WavesGeneratorLocal wavesGenerator;

    // -------------------------------------------------------------------------
    // Unity lifecycle
    // -------------------------------------------------------------------------

    private void OnEnable()
    {
        CreateReflectionCamera();
        RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
        // These lookups replace any references assigned in the inspector with the first matching
        // object found, including inactive ones.
        underwaterVolume = FindFirstObjectByType<Volume>(FindObjectsInactive.Include);
        wavesGenerator = FindFirstObjectByType<WavesGeneratorLocal>(FindObjectsInactive.Include);
    }

    private void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
        CleanupReflectionCamera();
    }

    // -------------------------------------------------------------------------
    // Setup
    // -------------------------------------------------------------------------

    private void CreateReflectionCamera()
    {
        if (reflectionCameraObject == null)
        {
            reflectionCameraObject = new GameObject("Water Reflection Camera");
            // The camera object is neither saved nor shown in the hierarchy, so it lives until
            // CleanupReflectionCamera destroys it explicitly.
            reflectionCameraObject.hideFlags = HideFlags.HideAndDontSave;
            reflectionCamera = reflectionCameraObject.AddComponent<Camera>();

            var cameraData = reflectionCameraObject.AddComponent<UniversalAdditionalCameraData>();
            cameraData.renderShadows = false;
            cameraData.requiresColorOption = CameraOverrideOption.Off;
            cameraData.requiresDepthOption = CameraOverrideOption.Off;
        }

        // The texture is rebuilt only when missing or when its width no longer matches
        // textureSize, for example after OnValidate runs.
        if (reflectionTexture == null || reflectionTexture.width != textureSize)
        {
            if (reflectionTexture != null) reflectionTexture.Release();
            reflectionTexture = new RenderTexture(textureSize, textureSize, 16, RenderTextureFormat.ARGB32);
            reflectionTexture.name = "WaterReflectionTexture";
            reflectionTexture.isPowerOfTwo = true;
            reflectionTexture.hideFlags = HideFlags.HideAndDontSave;
            reflectionTexture.autoGenerateMips = false;
        }

        // Disabled so that Unity never renders it on its own; it draws only when RenderReflection
        // requests it.
        reflectionCamera.enabled = false;
        reflectionCamera.clearFlags = reflectSkybox ? CameraClearFlags.Skybox : CameraClearFlags.SolidColor;
        reflectionCamera.backgroundColor = clearColor;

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

    // -------------------------------------------------------------------------
    // Render loop
    // -------------------------------------------------------------------------

    private void OnBeginCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        // isRendering stays true while a reflection render is in progress, so the begin event
        // raised for that nested render exits here.
        if (isRendering) return;
        if (camera.cameraType != CameraType.Game && camera.cameraType != CameraType.SceneView) return;
        if (camera == reflectionCamera) return;
        // Both materials must be assigned, otherwise no reflection is rendered for this camera.
        if (reflectionCamera == null || waterMaterial == null || waterMaterial1 == null) return;

        float waterHeight = wavesGenerator.GetWaterHeight(camera.transform.position);
        // Underwater means the camera sits below the wave height sampled at its own XZ position,
        // not below a flat plane.
        bool mainCameraIsUnderwater = camera.transform.position.y - waterHeight < 0;

        if (mainCameraIsUnderwater)
        {
            // Renderer indices refer to the renderer list of the active URP asset: index 1 is used
            // below the surface and index 2 above it.
            reflectionCamera.GetUniversalAdditionalCameraData().SetRenderer(1);
            reflectionCamera.clearFlags = CameraClearFlags.SolidColor;

            WaterSplitScreenEffectVolumeComponent splitScreenEffect;
            if (underwaterVolume != null && underwaterVolume.profile.TryGet<WaterSplitScreenEffectVolumeComponent>(out splitScreenEffect))
            {
                // If no volume is found or its profile lacks the component, the previous
                // background colour stays in place.
                reflectionCamera.backgroundColor = splitScreenEffect.underwaterFogColor.value;
            }
        }
        else
        {
            reflectionCamera.GetUniversalAdditionalCameraData().SetRenderer(2);
            // Above water the clear mode and colour chosen at setup come back.
            reflectionCamera.clearFlags = reflectSkybox ? CameraClearFlags.Skybox : CameraClearFlags.SolidColor;
            reflectionCamera.backgroundColor = clearColor;
        }

        UpdateUnderwaterPostProcess(mainCameraIsUnderwater);

        // Update camera parameters to mirror the game camera
        UpdateReflectionCamera(camera, waterHeight);
        RenderReflection(context);

    }

    private void UpdateUnderwaterPostProcess(bool mainCameraIsUnderwater)
    {
        if (underwaterVolume == null || reflectionCamera == null) return;

        var cameraData = reflectionCamera.GetComponent<UniversalAdditionalCameraData>();
        if (cameraData == null) return;
    }


    /// <summary>
    /// Updates reflection (mirror) camera parameters to mirror the source camera.
    /// Calculates reflected position, rotation, and applies oblique near-clip plane for water surface clipping.
    /// </summary>
    private void UpdateReflectionCamera(Camera sourceCamera, float waterHeight)
    {
        // Copy all camera properties from source
        reflectionCamera.farClipPlane = sourceCamera.farClipPlane;
        reflectionCamera.nearClipPlane = sourceCamera.nearClipPlane;
        reflectionCamera.orthographic = sourceCamera.orthographic;
        reflectionCamera.fieldOfView = sourceCamera.fieldOfView;
        reflectionCamera.aspect = sourceCamera.aspect;
        reflectionCamera.orthographicSize = sourceCamera.orthographicSize;
        reflectionCamera.cullingMask = reflectionLayers;

        // Determine which side of the water the camera is on and mirror accordingly.
        Vector3 cameraPosition = sourceCamera.transform.position;
        // The normal points toward the side the camera is on, so the oblique clip plane removes
        // geometry on the far side of the water.
        Vector3 mirrorNormal = cameraPosition.y > waterHeight ? Vector3.up : Vector3.down;

        // Mirrored about the water's height.
        Vector3 newPosition = cameraPosition;
        // Reflects the height about the water, e.g. water at 1 and camera at 5 gives -3, the same
        // distance on the other side.
        newPosition.y = 2f * waterHeight - cameraPosition.y;
        reflectionCamera.transform.position = newPosition;

        Vector3 eulerAngles = sourceCamera.transform.eulerAngles;
        // Negating pitch and roll turns a downward view into a matching upward view, as seen in a
        // horizontal mirror.
        reflectionCamera.transform.eulerAngles = new Vector3(-eulerAngles.x, eulerAngles.y, -eulerAngles.z);

        // The clip plane goes through this component's own transform position, not through the
        // sampled water height.
        Vector4 clipPlane = CameraSpacePlane(reflectionCamera, transform.position, mirrorNormal, 1f);

        // The oblique matrix is built from the source camera's projection, so its near plane lies
        // on the clip plane and keeps the copied field of view.
        Matrix4x4 obliqueProjection = sourceCamera.CalculateObliqueMatrix(clipPlane);
        reflectionCamera.projectionMatrix = obliqueProjection;
    }

    /// <summary>
    /// Renders the reflection scene using the Universal Render Pipeline SingleCameraRequest API,
    /// falling back to a manual render into the reflection texture. An isRendering guard stops the nested
    /// beginCameraRendering call from re-entering this method.
    /// </summary>
    private void RenderReflection(ScriptableRenderContext context)
    {
        isRendering = true;

        var request = new UniversalRenderPipeline.SingleCameraRequest();
        request.destination = reflectionTexture;

        // If URP cannot handle the request, the camera renders straight into its target texture
        // instead.
        if (RenderPipeline.SupportsRenderRequest(reflectionCamera, request))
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
    /// Calculates a camera-space clip plane for oblique near-clip projection.
    /// </summary>
    private Vector4 CameraSpacePlane(Camera cam, Vector3 pos, Vector3 normal, float sideSign)
    {
        // Shifting the plane by clipPlaneOffset (0.07 by default) along the normal moves the cut
        // slightly off the surface.
        Vector3 offsetPos = pos + normal * clipPlaneOffset;
        Matrix4x4 worldToCameraMatrix = cam.worldToCameraMatrix;
        Vector3 cameraPosition = worldToCameraMatrix.MultiplyPoint(offsetPos);
        Vector3 cameraNormal = worldToCameraMatrix.MultiplyVector(normal).normalized * sideSign;
        // A plane in camera space as (n, d) with d = -dot(p, n), so points p' on it satisfy dot(n,
        // p') + d = 0.
        return new Vector4(cameraNormal.x, cameraNormal.y, cameraNormal.z,
                          -Vector3.Dot(cameraPosition, cameraNormal));
    }

    // -------------------------------------------------------------------------
    // Validation
    // -------------------------------------------------------------------------

    private void OnValidate()
    {
        // Runs when inspector values change; a new texture size tears down and rebuilds both the
        // camera object and the texture, and the materials are then reassigned.
        if (reflectionTexture != null && reflectionTexture.width != textureSize)
        {
            CleanupReflectionCamera();
            CreateReflectionCamera();
        }
    }
}
