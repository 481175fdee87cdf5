// Stand-in for Unity's meshes, materials, shaders, textures, cameras, colliders and lights: data only, no rendering or physics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's mesh, material, shader, texture, camera, collider, light and animation
    /// classes as plain data: meshes keep copied arrays and per-submesh triangle lists, renderer
    /// and collider bounds are local bounds boxed under the transform's matrix, and nothing is
    /// drawn or simulated.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum LightType { Spot, Directional, Point, Area }

    [Serializable]
    public class SubMeshData
    {
        public int[] triangles = new int[0];
    }

    public sealed class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] Vector3[] m_Normals = new Vector3[0];
        [SerializeField] Vector2[] m_UV = new Vector2[0];
        [SerializeField] List<SubMeshData> m_SubMeshes = new List<SubMeshData> { new SubMeshData() };
        [SerializeField] Bounds m_Bounds;

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        public Vector3[] vertices { get => Copy(m_Vertices); set => m_Vertices = Copy(value); }
        public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = Copy(value); }
        public Vector2[] uv { get => Copy(m_UV); set => m_UV = Copy(value); }
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new SubMeshData());
                if (value >= 0 && m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
            }
        }

        public int[] triangles
        {
            get => m_SubMeshes.SelectMany(s => s.triangles).ToArray();
            set { m_SubMeshes = new List<SubMeshData> { new SubMeshData { triangles = Copy(value) } }; RecalculateBounds(); }
        }

        /// <summary>
        /// An out-of-range submesh throws here; Unity logs an error and returns an empty array.
        /// </summary>
        public int[] GetTriangles(int submesh) => Copy(m_SubMeshes[submesh].triangles);
        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds = true) => SetTriangles(tris.ToArray(), submesh, calculateBounds);
        /// <summary>
        /// Triangle indices are not checked against the vertex count here; Unity logs an error for
        /// indices out of range.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds = true)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            m_SubMeshes[submesh].triangles = Copy(tris);
            if (calculateBounds) RecalculateBounds();
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = new Vector2[0];
            m_SubMeshes = new List<SubMeshData> { new SubMeshData() }; m_Bounds = default;
        }

        public void RecalculateBounds()
        {
            var b = new Bounds(m_Vertices.FirstOrDefault(), Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }

        /// <summary>A cube (or a quad/plane) as Unity builds it: four vertices per face.</summary>
        static readonly Dictionary<PrimitiveType, Mesh> Primitives = new Dictionary<PrimitiveType, Mesh>();
        internal static Mesh Primitive(PrimitiveType type) =>
            Primitives.TryGetValue(type, out var m) && m != null ? m : Primitives[type] = BuildPrimitive(type);

        static Mesh BuildPrimitive(PrimitiveType type)
        {
            var flat = type == PrimitiveType.Quad || type == PrimitiveType.Plane;
            // Every type except Quad and Plane gets the six cube faces, so Sphere, Capsule and
            // Cylinder come out as unit cubes here, unlike Unity's rounded meshes.
            var faces = type == PrimitiveType.Quad ? new[] { Vector3.back } : type == PrimitiveType.Plane ? new[] { Vector3.up }
                : new[] { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.right, Vector3.left };
            var size = type == PrimitiveType.Plane ? 10f : 1f;
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>(); var tris = new List<int>();
            foreach (var n in faces)
            {
                var u = Math.Abs(n.y) > 0.5f ? Vector3.right : Vector3.Cross(Vector3.up, n);
                var v = Vector3.Cross(n, u);
                var c = flat ? Vector3.zero : n * 0.5f;
                int s = verts.Count;
                foreach (var (a, b) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) })
                {
                    verts.Add((c + u * (a * 0.5f) + v * (b * 0.5f)) * size);
                    norms.Add(n);
                    uvs.Add(new Vector2((a + 1) / 2, (b + 1) / 2));
                }
                tris.AddRange(new[] { s, s + 2, s + 1, s, s + 3, s + 2 });
            }
            return new Mesh { name = type.ToString(), vertices = verts.ToArray(), normals = norms.ToArray(), uv = uvs.ToArray(), triangles = tris.ToArray() };
        }

        /// <summary>The world-space box around local bounds under a matrix.</summary>
        internal static Bounds WorldBounds(Bounds local, Matrix4x4 m)
        {
            var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh mesh { get => m_Mesh ??= new Mesh(); set => m_Mesh = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Materials.FirstOrDefault(); set => m_Materials = new[] { value }; }
        /// <summary>
        /// Returns the shared material itself here; Unity's material getter makes and assigns a
        /// copy for this renderer on first use.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
        public Bounds bounds => Mesh.WorldBounds(BoundsMesh != null ? BoundsMesh.bounds : new Bounds(), transform.localToWorldMatrix);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        internal override Mesh BoundsMesh => m_Mesh;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name gives a shader, created and cached on first request; Unity returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (Known)
                return Known.TryGetValue(name, out var s) && s != null ? s : Known[name] = new Shader { name = name };
        }
    }

    public class Material : Object
    {
        [SerializeField] Shader m_Shader;
        [SerializeField] Color m_Color = Color.white;
        static Material s_Default;
        internal static Material Default => s_Default ??= new Material(Shader.Find("Standard")) { name = "Default-Material" };
        public Material(Shader shader) { m_Shader = shader; }
        public Material(Material source) { m_Shader = source.m_Shader; m_Color = source.m_Color; name = source.name; }
        Material() { }
        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class Texture : Object
    {
        [SerializeField] protected int m_Width;
        [SerializeField] protected int m_Height;
        public int width { get => m_Width; set => m_Width = value; }
        public int height { get => m_Height; set => m_Height = value; }
    }

    /// <summary>A blank placeholder image: named and sized; its pixels live in memory only.</summary>
    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height) { }
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) : this(width, height) { }
        Texture2D() { }
        Color[] Pixels => m_Pixels != null && m_Pixels.Length == m_Width * m_Height ? m_Pixels : m_Pixels = new Color[Math.Max(0, m_Width * m_Height)];
        bool Inside(int x, int y) => x >= 0 && y >= 0 && x < m_Width && y < m_Height;
        public void SetPixel(int x, int y, Color c) { if (Inside(x, y)) Pixels[y * m_Width + x] = c; }
        public void Apply() { }

        /// <summary>Nothing is rendered, so reading pixels leaves the placeholder as it is.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth) { }
        RenderTexture() { }
        /// <summary>
        /// Allocates nothing and always reports success here, unlike Unity, which creates the
        /// texture on the GPU.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => (byte[])m_Bytes.Clone();
        public override string ToString() => text;
    }

    public class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000;
        [SerializeField] RenderTexture m_TargetTexture;
        float? m_Aspect;
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public int pixelWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
        public int pixelHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
        public float aspect { get => m_Aspect ?? (float)pixelWidth / Math.Max(1, pixelHeight); set => m_Aspect = value; }
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        /// <summary>Pixel position (x, y) and camera-space depth (z) of a world point, perspective or orthographic.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // The viewport rect is ignored here: x and y span the full pixel size, while Unity
            // offsets and scales them by rect.
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = m_Orthographic ? m_OrthographicSize : Mathf.Tan(m_FieldOfView * Mathf.Deg2Rad / 2) * local.z;
            if (Math.Abs(halfH) < 1e-9f) halfH = 1e-9f;
            float nx = local.x / (halfH * aspect), ny = local.y / halfH;
            return new Vector3((nx + 1) / 2 * pixelWidth, (ny + 1) / 2 * pixelHeight, local.z);
        }

        /// <summary>No rendering: the target texture stays blank.</summary>
        public void Render() { }

        public static float HorizontalToVerticalFieldOfView(float horizontalFOV, float aspectRatio) =>
            2f * Mathf.Atan(Mathf.Tan(horizontalFOV * Mathf.Deg2Rad / 2f) / aspectRatio) * Mathf.Rad2Deg;
        public static float VerticalToHorizontalFieldOfView(float verticalFOV, float aspectRatio) =>
            2f * Mathf.Atan(Mathf.Tan(verticalFOV * Mathf.Deg2Rad / 2f) * aspectRatio) * Mathf.Rad2Deg;
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        internal virtual Bounds LocalBounds => new Bounds();
        public Bounds bounds => Mesh.WorldBounds(LocalBounds, transform.localToWorldMatrix);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        internal override Bounds LocalBounds => new Bounds(m_Center, m_Size);
    }

    public class Light : Behaviour
    {
        [SerializeField] LightType m_Type = LightType.Point;
        [SerializeField] Color m_Color = Color.white;
        public LightType type { get => m_Type; set => m_Type = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public sealed class AnimationClip : Object
    {
        [SerializeField] float m_Length;
        public float length { get => m_Length; set => m_Length = value; }

        /// <summary>No curves are kept: sampling leaves the object as it is.</summary>
        public void SampleAnimation(GameObject go, float time) { }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 4, R8G8B8A8_SRGB = 8, D24_UNorm_S8_UInt = 92 }
    [Flags] public enum TextureCreationFlags { None = 0, MipChain = 1 }
}
