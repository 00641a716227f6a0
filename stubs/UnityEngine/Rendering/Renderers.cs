// Stand-in for UnityEngine.Renderer, MeshRenderer, LineRenderer, MeshFilter, Light, Skybox, ParticleSystem, Gizmos and
// ScreenCapture: values are stored, nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        bool _instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = (Material[])value.Clone(); _instanced = false; }
        }

        // Like Unity, the first read gives this renderer its own copies of the shared materials.
        public Material material
        {
            get { Instance(); return m_Materials[0]; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); _instanced = true; }
        }

        void Instance()
        {
            if (m_Materials.Length == 0) m_Materials = new Material[] { new Material() };
            if (_instanced) return;
            for (int i = 0; i < m_Materials.Length; i++)
                m_Materials[i] = m_Materials[i] != null ? new Material(m_Materials[i]) : new Material();
            _instanced = true;
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];

        [SerializeField] float m_StartWidth = 1f;
        [SerializeField] float m_EndWidth = 1f;

        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }

        public int positionCount
        {
            get => m_Positions.Length;
            set => System.Array.Resize(ref m_Positions, value);
        }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i];
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh mesh { get => m_Mesh ??= new Mesh(); set => m_Mesh = value; }
    }

    public class Light : Behaviour
    {
        [SerializeField] float m_Intensity = 1f;
        [SerializeField] float m_ShadowStrength = 1f;

        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public float shadowStrength { get => m_ShadowStrength; set => m_ShadowStrength = value; }
    }

    public class Skybox : Behaviour
    {
        [SerializeField] Material m_Material;

        public Material material { get => m_Material; set => m_Material = value; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }

    // Plays on awake (Unity's default) and from Play until Stop; nothing is emitted. A system that does not loop stops by
    // itself once its duration plus start lifetime have passed (scaled time). Stopping with stop action Callback sends
    // OnParticleSystemStopped to the GameObject.
    public class ParticleSystem : Component
    {
        [SerializeField] float m_Duration = 5f;
        [SerializeField] float m_StartLifetime = 5f;
        [SerializeField] bool m_Looping = true;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] ParticleSystemStopAction m_StopAction;
        float _time;

        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);

        void Awake() { if (m_PlayOnAwake) Play(); }

        void Update()
        {
            if (!isPlaying || m_Looping) return;
            _time += Time.deltaTime;
            if (_time + Engine.Eps >= m_Duration + m_StartLifetime) Stop();
        }

        public void Play() { if (!isPlaying) _time = 0f; isPlaying = true; }

        public void Stop()
        {
            if (!isPlaying) return;
            isPlaying = false;
            if (m_StopAction == ParticleSystemStopAction.Callback) SendMessage("OnParticleSystemStopped");
        }

        /// <summary>
        /// Both arguments are ignored, so child particle systems keep playing. Unity stops them
        /// when withChildren is true.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => Stop();

        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            /// <summary>
            /// These are read-only here. Unity's main module also lets them be set.
            /// </summary>
            public float duration => _system.m_Duration;
            public float startLifetimeMultiplier => _system.m_StartLifetime;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// No file is written here, while Unity saves a screenshot under filename.
        /// </summary>
        public static void CaptureScreenshot(string filename) { }
    }
}
