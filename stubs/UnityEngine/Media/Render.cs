// Stand-in for Unity's rendering objects as data: Shader, Material, Mesh, Renderer, MeshRenderer, MeshFilter, SpriteRenderer, TextMesh, Camera (Unity is not on this machine).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum CullMode { Off = 0, Front = 1, Back = 2 }
}

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        // No shader is compiled: any name gives one shader object of that name.
        public static Shader Find(string name)
        {
            Shader s;
            // Unity returns null for a shader name it does not know, but here every name is cached
            // and returns the same Shader object on later calls.
            if (!s_Shaders.TryGetValue(name, out s))
            {
                s = new Shader { name = name };
                s_Shaders[name] = s;
            }
            return s;
        }
    }

    // The properties a shader would read, kept by name.
    public class Material : Object
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector4[]> m_Arrays = new Dictionary<string, Vector4[]>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public void SetInt(string name, int value) { m_Floats[name] = value; }
        public void SetVector(string name, Vector4 value) { m_Vectors[name] = value; }
        public void SetColor(string name, Color value) { m_Vectors[name] = new Vector4(value.r, value.g, value.b, value.a); }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public void SetVectorArray(string name, Vector4[] values) { m_Arrays[name] = (Vector4[])values.Clone(); }

        public float GetFloat(string name)
        {
            float v;
            return m_Floats.TryGetValue(name, out v) ? v : 0f;
        }

        public Vector4 GetVector(string name)
        {
            Vector4 v;
            return m_Vectors.TryGetValue(name, out v) ? v : Vector4.zero;
        }

        // A colour never set reads white, as a shader's default _Color.
        public Color GetColor(string name)
        {
            Vector4 v;
            return m_Vectors.TryGetValue(name, out v) ? new Color(v.x, v.y, v.z, v.w) : Color.white;
        }

        public Texture GetTexture(string name)
        {
            Texture t;
            return m_Textures.TryGetValue(name, out t) ? t : null;
        }
    }

    public sealed class Mesh : Object
    {
        private readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

        public Rendering.IndexFormat indexFormat { get; set; }
        /// <summary>
        /// These properties store and return the caller's own array, so writing into
        /// mesh.vertices[i] changes the mesh here; Unity's getters return copies.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count < value)
                {
                    m_SubMeshes.Add(new int[0]);
                }
                if (value < m_SubMeshes.Count)
                {
                    m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
                }
            }
        }

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            colors = new Color[0];
            m_SubMeshes.Clear();
            m_SubMeshes.Add(new int[0]);
            bounds = new Bounds();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                throw new IndexOutOfRangeException("Mesh.SetTriangles: submesh " + submesh + " of " + m_SubMeshes.Count);
            }
            foreach (int i in triangles)
            {
                if (i < 0 || i >= vertices.Length)
                {
                    throw new ArgumentException("Mesh.SetTriangles: index " + i + " out of bounds (" + vertices.Length + " vertices)");
                }
            }
            m_SubMeshes[submesh] = (int[])triangles.Clone();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        /// <summary>
        /// This body is empty, so the mesh stays readable here; in Unity, passing true makes the
        /// mesh data unreadable from script afterwards.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
        }
    }

    public class Renderer : Component
    {
        private Material[] m_Materials;

        public bool enabled { get; set; } = true;

        // Unity makes a renderer's own copy of its default material on first use.
        public Material material
        {
            get
            {
                if (m_Materials == null || m_Materials.Length == 0)
                {
                    m_Materials = new[] { new Material(Shader.Find(this is SpriteRenderer ? "Sprites/Default" : "Standard")) };
                }
                // Once materials have been assigned, the same Material object is returned and
                // shared with whoever set it; Unity gives the renderer its own copy on first
                // access.
                return m_Materials[0];
            }
            set { m_Materials = new[] { value }; }
        }

        public Material[] materials
        {
            get { return m_Materials != null ? (Material[])m_Materials.Clone() : new[] { material }; }
            set { m_Materials = (Material[])value.Clone(); }
        }

        protected virtual Bounds LocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null)
            {
                return filter.mesh.bounds;
            }
            TextMesh text = GetComponent<TextMesh>();
            return text != null ? text.LocalBounds() : new Bounds();
        }

        // World-space bounds: the local bounds moved and scaled with the object (rotation is not applied).
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                Vector3 s = transform.lossyScale;
                Vector3 size = Vector3.Scale(local.size, s);
                return new Bounds(transform.position + Vector3.Scale(local.center, s),
                    new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;

        public Mesh mesh
        {
            get { return m_Mesh ?? (m_Mesh = new Mesh()); }
            set { m_Mesh = value; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        public Vector2 size
        {
            get { return sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero; }
        }

        protected override Bounds LocalBounds()
        {
            return sprite != null ? sprite.bounds : new Bounds();
        }
    }

    // Text in the world; it brings its MeshRenderer, as in Unity.
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
        public Color color { get; set; } = Color.white;

        // A line is a tenth of the font size (13 when unset) high, a character half as wide.
        internal Bounds LocalBounds()
        {
            float line = (fontSize > 0 ? fontSize : 13) * 0.1f;
            string[] lines = (text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines)
            {
                longest = Math.Max(longest, l.Length);
            }
            return new Bounds(Vector3.zero, new Vector3(longest * line * 0.5f, lines.Length * line, 0f));
        }
    }

    public sealed class Camera : Behaviour
    {
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        // Screen pixels to world (the camera's rotation is not applied): orthographic spans orthographicSize
        // each side of the centre vertically; perspective spans the field of view at distance position.z.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfH = pixelHeight * 0.5f, halfW = pixelWidth * 0.5f;
            float extent = orthographic ? orthographicSize : position.z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            Vector3 p = transform.position;
            return new Vector3(
                p.x + (position.x - halfW) / halfH * extent,
                p.y + (position.y - halfH) / halfH * extent,
                p.z + position.z);
        }
    }
}
