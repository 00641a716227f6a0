// Stand-in for UnityEngine.Collider and its shapes (Box, Sphere, Capsule, Mesh) and Rigidbody: world bounds
// are the axis-aligned box around the shape's corners put through the transform (position, rotation, scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        // Every collider made, so Physics can query them; destroyed ones are dropped when met.
        internal static readonly List<Collider> All = new List<Collider>();

        static Collider() { Engine.Resetting += () => All.Clear(); }

        public Collider() { All.Add(this); }

        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

        public Bounds bounds => WorldBox(LocalCenter, LocalSize);

        // The shape's box in local space; a plain Collider is a unit box.
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;

        // Whether this collider takes part in queries: enabled, alive and on an active object.
        internal bool IsLive => this != null && m_Enabled && gameObject != null && gameObject.activeInHierarchy;

        Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            Vector3 h = size * 0.5f;
            Vector3 first = t.TransformPoint(center - h);
            var b = new Bounds(first, Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
                b.Encapsulate(t.TransformPoint(center + corner));
            }
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        internal override Vector3 LocalCenter => m_Center;
        internal override Vector3 LocalSize => m_Size;
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }

        internal override Vector3 LocalCenter => m_Center;
        internal override Vector3 LocalSize => Vector3.one * (m_Radius * 2);
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public int direction { get => m_Direction; set => m_Direction = value; }

        internal override Vector3 LocalCenter => m_Center;
        internal override Vector3 LocalSize
        {
            get
            {
                float d = m_Radius * 2, h = Mathf.Max(m_Height, d);
                return m_Direction == 0 ? new Vector3(h, d, d) : m_Direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d);
            }
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] Mesh m_SharedMesh;

        public Mesh sharedMesh { get => m_SharedMesh; set => m_SharedMesh = value; }

        internal override Vector3 LocalCenter => m_SharedMesh != null ? m_SharedMesh.bounds.center : Vector3.zero;
        internal override Vector3 LocalSize => m_SharedMesh != null ? m_SharedMesh.bounds.size : Vector3.one;
    }

    // Only named by [RequireComponent(typeof(Rigidbody))]; no dynamics.
    public class Rigidbody : Component
    {
    }
}
