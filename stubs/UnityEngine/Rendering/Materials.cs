// Stand-in for UnityEngine.Material, Shader, Texture, Texture2D, Sprite, Mesh: property stores, no drawing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [SerializeField] Color m_Color = new Color(1, 1, 1, 1);
        readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        readonly HashSet<string> _keywords = new HashSet<string>();

        public Material() { }

        // A copy of another material's values.
        public Material(Material source)
        {
            name = source.name;
            m_Color = source.m_Color;
            _colors = new Dictionary<int, Color>(source._colors);
            _keywords = new HashSet<string>(source._keywords);
        }

        /// <summary>
        /// The color is kept apart from the SetColor values here. In Unity it reads and writes the
        /// shader's main color property, so GetColor on that property would see it.
        /// </summary>
        public Color color { get => m_Color; set => m_Color = value; }

        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
        public void SetColor(string propertyName, Color value) => SetColor(Shader.PropertyToID(propertyName), value);
        public Color GetColor(int nameID) => _colors.TryGetValue(nameID, out var c) ? c : default;

        /// <summary>
        /// The texture is dropped here. Unity's Material keeps it, and GetTexture can read it back.
        /// </summary>
        public void SetTexture(string propertyName, Texture value) { }

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        // A stable id per property name for the life of the process.
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        /// <summary>
        /// Nothing is stored. In Unity, Shader.GetGlobalFloat reads the value back.
        /// </summary>
        public static void SetGlobalFloat(int nameID, float value) { }
        public static void SetGlobalFloat(string name, float value) { }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Sprite : Object { }

    public class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] Bounds m_Bounds;

        // Setting vertices recomputes the bounds around them.
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) { }
        public void SetUVs(int channel, List<Vector2> uvs) { }
        public void SetTriangles(List<int> triangles, int submesh) { }
        public void RecalculateNormals() { }

        void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }
    }
}
