// Stand-in for the Unity engine's rendering types: they hold their values and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> enabledCameras = new List<Camera>();
        float? aspectOverride;
        Matrix4x4? projectionOverride;

        public static Camera main => enabledCameras.FirstOrDefault(c => c != null && c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public float depth { get; set; }
        public CameraType cameraType { get; set; } = CameraType.Game;

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get => aspectOverride ?? (float)pixelWidth / Math.Max(1, pixelHeight); set => aspectOverride = value; }
        public void ResetAspect() => aspectOverride = null;

        public Matrix4x4 projectionMatrix { get => projectionOverride ?? BuildProjection(); set => projectionOverride = value; }
        public void ResetProjectionMatrix() => projectionOverride = null;

        // View space looks down -z, as the engine's does.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
                return m;
            }
        }
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        Matrix4x4 BuildProjection()
        {
            float n = nearClipPlane, f = farClipPlane;
            var m = Matrix4x4.zero;
            if (orthographic)
            {
                m.m00 = 1f / (orthographicSize * aspect);
                m.m11 = 1f / orthographicSize;
                m.m22 = -2f / (f - n);
                m.m23 = -(f + n) / (f - n);
                m.m33 = 1f;
            }
            else
            {
                float c = 1f / MathF.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                m.m00 = c / aspect;
                m.m11 = c;
                m.m22 = -(f + n) / (f - n);
                m.m23 = -2f * f * n / (f - n);
                m.m32 = -1f;
            }
            return m;
        }

        // Moves the near plane onto clipPlane (given in camera space), keeping the far plane's role.
        public Matrix4x4 CalculateObliqueMatrix(Vector4 clipPlane)
        {
            var p = projectionMatrix;
            var q = p.inverse * new Vector4(Mathf.Sign(clipPlane.x), Mathf.Sign(clipPlane.y), 1f, 1f);
            var c = clipPlane * (2f / Vector4.Dot(clipPlane, q));
            p.m20 = c.x - p.m30; p.m21 = c.y - p.m31; p.m22 = c.z - p.m32; p.m23 = c.w - p.m33;
            return p;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var v = worldToCameraMatrix.MultiplyPoint3x4(position);
            var clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = clip.w == 0f ? 1e-7f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var (near, far) = Unproject(position.x, position.y);
            float t = Math.Abs(far.z - near.z) < 1e-12f ? 0f : (-position.z - near.z) / (far.z - near.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(near + (far - near) * t);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
            => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var (near, far) = Unproject(pos.x / pixelWidth, pos.y / pixelHeight);
            var toWorld = cameraToWorldMatrix;
            var a = toWorld.MultiplyPoint3x4(near);
            return new Ray(a, toWorld.MultiplyPoint3x4(far) - a);
        }

        // The view-space points on the near and far planes under a viewport point.
        (Vector3, Vector3) Unproject(float vx, float vy)
        {
            var inv = projectionMatrix.inverse;
            float x = vx * 2f - 1f, y = vy * 2f - 1f;
            return (inv.MultiplyPoint(new Vector3(x, y, -1f)), inv.MultiplyPoint(new Vector3(x, y, 1f)));
        }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; cullingMask = other.cullingMask;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; targetTexture = other.targetTexture;
            depth = other.depth; aspectOverride = other.aspectOverride; projectionOverride = other.projectionOverride;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
            gameObject.layer = other.gameObject.layer;
        }

        // Nothing is drawn; a solid-colour clear still reaches the target texture.
        public void Render()
        {
            if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor) targetTexture.Fill(backgroundColor);
        }

        void OnEnable() { if (!enabledCameras.Contains(this)) enabledCameras.Add(this); }
        void OnDisable() => enabledCameras.Remove(this);
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float ambientIntensity { get; set; } = 1f;
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        /// <summary>
        /// True whenever the renderer is enabled and its object is active in the hierarchy, unlike
        /// Unity, where isVisible is true only while some camera actually sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }
        // The first read of material(s) gives this renderer its own copies, as the engine does.
        public Material material { get => OwnMaterial(0); set => sharedMaterial = value; }
        public Material[] materials
        {
            get { for (int i = 0; i < shared.Length; i++) OwnMaterial(i); return (Material[])shared.Clone(); }
            set => sharedMaterials = value;
        }
        Material OwnMaterial(int i)
        {
            if (i >= shared.Length) return null;
            var m = shared[i];
            if (m != null && !ReferenceEquals(m.instanceOwner, this))
            {
                m = new Material(m) { name = m.name + " (Instance)", instanceOwner = this };
                shared[i] = m;
            }
            return m;
        }

        public Bounds bounds => WorldBounds();
        internal virtual Bounds WorldBounds()
        {
            var mesh = LocalMesh();
            return TransformBounds(mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one), transform.localToWorldMatrix);
        }
        internal virtual Mesh LocalMesh() { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; }

        internal static Bounds TransformBounds(Bounds b, Matrix4x4 m)
        {
            var e = b.extents;
            var size = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z) * 2f;
            return new Bounds(m.MultiplyPoint3x4(b.center), size);
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] boneList = new Transform[0];
        public Transform[] bones { get => (Transform[])boneList.Clone(); set => boneList = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        public Transform rootBone { get; set; }
        public Mesh sharedMesh { get; set; }
        internal override Mesh LocalMesh() => sharedMesh;
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError($"LineRenderer.SetPosition index {index} is out of bounds (positionCount {points.Length})."); return; }
            points[index] = position;
        }
        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError($"LineRenderer.GetPosition index {index} is out of bounds (positionCount {points.Length})."); return Vector3.zero; }
            return points[index];
        }
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));

        internal override Bounds WorldBounds()
        {
            if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
            var m = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(points[0]), Vector3.zero);
            foreach (var p in points) b.Encapsulate(m.MultiplyPoint3x4(p));
            return b;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public bool autodestruct { get; set; }
        /// <summary>
        /// The trail never records points here: positionCount is fixed at 0 and Clear does nothing,
        /// unlike Unity, where points build up as the object moves and Clear removes them.
        /// </summary>
        public int positionCount => 0;
        public void Clear() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        // Reading mesh gives this filter its own copy of a shared mesh, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !ReferenceEquals(sharedMesh.instanceOwner, this))
                {
                    sharedMesh = sharedMesh.Copy(sharedMesh.name + " Instance");
                    sharedMesh.instanceOwner = this;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; if (value != null) value.instanceOwner = this; }
        }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct BoneWeight
    {
        public float weight0, weight1, weight2, weight3;
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        BoneWeight[] weights = new BoneWeight[0];
        int[] indices = new int[0];
        MeshTopology topology = MeshTopology.Triangles;
        internal Component instanceOwner;

        public Mesh() { name = ""; }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        public int vertexCount => verts.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set
            {
                verts = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                if (indexFormat == IndexFormat.UInt16 && verts.Length > 65536) Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65535 vertices with a 16 bit index buffer.");
                RecalculateBounds();
            }
        }
        public int[] triangles { get => topology == MeshTopology.Triangles ? (int[])indices.Clone() : new int[0]; set => SetIndices(value, MeshTopology.Triangles, 0); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = PerVertex(value, norms, "normals"); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = PerVertex(value, uvs, "uv"); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = PerVertex(value, cols, "colors"); }
        public BoneWeight[] boneWeights { get => (BoneWeight[])weights.Clone(); set => weights = PerVertex(value, weights, "boneWeights"); }

        // A per-vertex array must match the vertex count; a wrong size is refused with an error, as the engine does.
        T[] PerVertex<T>(T[] value, T[] old, string what)
        {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length == verts.Length) return (T[])value.Clone();
            Debug.LogError($"Mesh.{what} is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return old;
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh);
        public void SetTriangles(List<int> triangles, int submesh) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            indices ??= new int[0];
            // Only submesh 0 exists in this stub, so any other index is refused, unlike Unity,
            // where indices below subMeshCount are accepted.
            if (submesh != 0) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
            if (topology == MeshTopology.Triangles && indices.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
            if (indices.Any(i => i < 0 || i >= verts.Length)) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
            this.indices = (int[])indices.Clone();
            this.topology = topology;
            RecalculateBounds();
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored and everything is emptied either way, unlike Unity, where
        /// true keeps the vertex attribute layout for data set later.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0]; cols = new Color[0];
            weights = new BoneWeight[0]; indices = new int[0];
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted face normals summed at each vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            if (topology == MeshTopology.Triangles)
                for (int i = 0; i + 2 < indices.Length; i += 3)
                {
                    int a = indices[i], b = indices[i + 1], c = indices[i + 2];
                    var face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        internal Mesh Copy(string copyName) => new Mesh
        {
            name = copyName, indexFormat = indexFormat, bounds = bounds, topology = topology,
            verts = (Vector3[])verts.Clone(), norms = (Vector3[])norms.Clone(), uvs = (Vector2[])uvs.Clone(),
            cols = (Color[])cols.Clone(), weights = (BoneWeight[])weights.Clone(), indices = (int[])indices.Clone(),
        };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        Shader(string name) { this.name = name; }
        /// <summary>
        /// Every shader reports a fixed render queue of 2000, unlike Unity, where the queue comes
        /// from the shader's own Queue tag.
        /// </summary>
        public int renderQueue => 2000;

        public static Shader Find(string name)
        {
            // Any name gives a shader, made on first request and cached, unlike Unity, where Find
            // returns null for a shader that does not exist.
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader(name);
            return s;
        }
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        readonly HashSet<string> keywords = new HashSet<string>();
        int queue = -1;
        internal Renderer instanceOwner;

        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<int, float>(source.floats);
            vectors = new Dictionary<int, Vector4>(source.vectors);
            textures = new Dictionary<int, Texture>(source.textures);
            keywords = new HashSet<string>(source.keywords);
            queue = source.queue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get => queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; set => queue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        static int Id(string name) => Shader.PropertyToID(name);

        public void SetFloat(string name, float value) => floats[Id(name)] = value;
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Id(name));
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out var v) ? v : 0f;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public void SetColor(string name, Color value) => vectors[Id(name)] = value;
        public void SetColor(int nameID, Color value) => vectors[nameID] = value;
        public Color GetColor(string name) => GetVector(name);
        public Color GetColor(int nameID) => GetVector(nameID);
        public void SetVector(string name, Vector4 value) => vectors[Id(name)] = value;
        public void SetVector(int nameID, Vector4 value) => vectors[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Id(name));
        public Vector4 GetVector(int nameID) => vectors.TryGetValue(nameID, out var v) ? v : Vector4.zero;
        public void SetTexture(string name, Texture value) => textures[Id(name)] = value;
        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Id(name));
        public Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out var t) ? t : null;
        // No shader source is read: a property exists once it has been set on this material.
        public bool HasProperty(string name) => HasProperty(Id(name));
        public bool HasProperty(int nameID) => floats.ContainsKey(nameID) || vectors.ContainsKey(nameID) || textures.ContainsKey(nameID);

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public string[] shaderKeywords
        {
            get => keywords.ToArray();
            set { keywords.Clear(); if (value != null) keywords.UnionWith(value); }
        }
    }

    public static class Graphics
    {
        // A plain copy of the texels (nearest sample when the sizes differ); no shader runs.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null) return;
            if (source is RenderTexture rs && rs.pixels == null) { dest.Fill(rs.clearColor); return; }
            var src = source.ReadColors();
            int sw = source.width, sh = source.height, dw = dest.width, dh = dest.height;
            var dst = new Color[dw * dh];
            for (int y = 0; y < dh; y++)
                for (int x = 0; x < dw; x++)
                    dst[y * dw + x] = src[Math.Min(sh - 1, y * sh / dh) * sw + Math.Min(sw - 1, x * sw / dw)];
            dest.pixels = dst;
        }
    }

    public sealed class ComputeShader : Object
    {
        readonly List<string> kernels = new List<string>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<(int, string), object> bound = new Dictionary<(int, string), object>();

        public int FindKernel(string name)
        {
            int i = kernels.IndexOf(name);
            // An unknown kernel name is added and given the next index, unlike Unity, where
            // FindKernel throws when the shader has no kernel of that name.
            if (i < 0) { kernels.Add(name); i = kernels.Count - 1; }
            return i;
        }
        public void SetInt(string name, int val) => values[name] = val;
        public void SetFloat(string name, float val) => values[name] = val;
        public void SetFloats(string name, params float[] vals) => values[name] = vals?.Clone();
        public void SetVector(string name, Vector4 val) => values[name] = val;
        public void SetTexture(int kernelIndex, string name, Texture texture) => bound[(kernelIndex, name)] = texture;
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => bound[(kernelIndex, name)] = buffer;
        /// <summary>
        /// Dispatch runs nothing here, so bound buffers and textures keep their contents, unlike
        /// Unity, which runs the kernel on the GPU.
        /// </summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public sealed class ComputeBuffer : IDisposable
    {
        byte[] data;

        public ComputeBuffer(int count, int stride)
        {
            if (count <= 0) throw new ArgumentException("Attempting to create a zero length compute buffer", nameof(count));
            if (stride <= 0) throw new ArgumentException("Attempting to create a compute buffer with zero stride", nameof(stride));
            this.count = count;
            this.stride = stride;
            data = new byte[count * stride];
        }

        public int count { get; }
        public int stride { get; }
        public bool IsValid() => data != null;
        public void Release() => data = null;
        public void Dispose() => Release();

        public void SetData(Array data) => Copy(data, true);
        public void SetData<T>(List<T> data) where T : struct => Copy(data.ToArray(), true);
        public void GetData(Array data) => Copy(data, false);

        // Copies the array's bytes in or out, as far as both the buffer and the array reach.
        void Copy(Array array, bool into)
        {
            if (data == null) throw new InvalidOperationException("The ComputeBuffer has been released.");
            int size = array.Length * Marshal.SizeOf(array.GetType().GetElementType());
            int n = Math.Min(size, this.data.Length);
            var handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                if (into) Marshal.Copy(handle.AddrOfPinnedObject(), this.data, 0, n);
                else Marshal.Copy(this.data, 0, handle.AddrOfPinnedObject(), n);
            }
            finally { handle.Free(); }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// None of the Gizmos draw calls draws anything, unlike Unity, where they draw into the
        /// scene view while gizmos are shown.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
