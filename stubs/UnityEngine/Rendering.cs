// Engine stand-in: renderers, meshes, materials, sprites, textures, canvas, gizmos, animator (values are held; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material m_Material;
        [System.NonSerialized] bool m_Instanced;
        // Like the engine, the first read of material gives this renderer its own copy.
        public Material material
        {
            get
            {
                if (!m_Instanced) { m_Material = m_Material != null ? new Material(m_Material) : new Material((Shader)null); m_Instanced = true; }
                return m_Material;
            }
            set { m_Material = value; m_Instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Unlike Unity, whose mesh getter gives this filter its own copy of the shared mesh on
        /// first access, this returns sharedMesh itself. A new mesh is made only when sharedMesh is
        /// null, so edits through mesh change every filter sharing it.
        /// </summary>
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
        public void SetVertices(List<Vector3> v) { vertices = v.ToArray(); }
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) uv = v.ToArray(); }
        public void SetColors(List<Color> v) { colors = v.ToArray(); }
        /// <summary>
        /// The submesh argument is ignored and bounds are left as they were. In Unity, SetTriangles
        /// keeps one index list per submesh and recalculates the bounds by default. Here only
        /// RecalculateBounds updates them.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) { triangles = t.ToArray(); }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 mn = vertices[0], mx = vertices[0];
            foreach (var v in vertices)
            {
                mn = new Vector3(System.Math.Min(mn.x, v.x), System.Math.Min(mn.y, v.y), System.Math.Min(mn.z, v.z));
                mx = new Vector3(System.Math.Max(mx.x, v.x), System.Math.Max(mx.y, v.y), System.Math.Max(mx.z, v.z));
            }
            bounds = new Bounds((mn + mx) * 0.5f, mx - mn);
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name gives a shader, created on first request and cached, whereas Unity's
        /// Shader.Find returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!s_Shaders.TryGetValue(name, out s)) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            m_Floats = new Dictionary<string, float>(source.m_Floats); m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
            m_Keywords = new HashSet<string>(source.m_Keywords);
        }

        public void SetFloat(string n, float v) { m_Floats[n] = v; }
        public void SetVector(string n, Vector4 v) { m_Vectors[n] = v; }
        public void EnableKeyword(string k) { m_Keywords.Add(k); }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot and pixelsPerUnit arguments are not stored, whereas a Unity sprite keeps both
        /// and uses them for its pivot and world size.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }

    public class RenderTexture : Texture
    {
        public int depth, antiAliasing = 1;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public void Release() { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public struct UIVertex
    {
        public Vector3 position, normal;
        public Color32 color;
        public Vector2 uv0;
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();

        public void SetBool(string n, bool v) { m_Params[n] = v; }
        public void SetTrigger(string n) { m_Params[n] = true; }
        public void SetFloat(string n, float v) { m_Params[n] = v; }
    }
}
