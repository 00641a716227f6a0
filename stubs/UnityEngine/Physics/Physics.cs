// Stand-in for UnityEngine.Physics, RaycastHit and LayerMask: raycasts against the world bounds of enabled colliders
// on active objects, honouring layer masks and queriesHitBackfaces, and trigger messages from overlapping bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal float m_Distance;

        public Collider collider => m_Collider;
        public float distance => m_Distance;
    }

    public struct LayerMask
    {
        // The project's layers by number; unnamed numbers are empty.
        static readonly string[] Names = new string[32];

        static LayerMask()
        {
            Names[0] = "Default"; Names[1] = "TransparentFX"; Names[2] = "Ignore Raycast"; Names[4] = "Water"; Names[5] = "UI";
            Names[8] = "Player"; Names[9] = "Terrain"; Names[10] = "NonStaticTerrain"; Names[11] = "MovingEnemy";
            Names[12] = "StationaryEnemy"; Names[13] = "Projectile"; Names[14] = "Mover";
        }

        [SerializeField] int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

        public static int NameToLayer(string layerName) => System.Array.IndexOf(Names, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] ?? "" : "";

        // Unknown names are left out of the mask.
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool queriesHitBackfaces { get; set; }

        // Collider pairs whose bounds overlapped on the last fixed step (first, second) with first made before second.
        static HashSet<(Collider, Collider)> s_Overlaps = new HashSet<(Collider, Collider)>();

        static Physics()
        {
            Engine.Resetting += () => { s_Overlaps.Clear(); queriesHitBackfaces = false; };
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hits = CastAll(origin, direction, maxDistance, layerMask);
            hitInfo = default;
            if (hits.Count == 0) return false;
            hitInfo = hits[0];
            foreach (var h in hits)
                if (h.m_Distance < hitInfo.m_Distance) hitInfo = h;
            return true;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        // Hits in the order the colliders were made (not by distance), at most results.Length of them.
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask)
        {
            var hits = CastAll(origin, direction, maxDistance, layerMask);
            int n = System.Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len == 0) return hits;
            Vector3 dir = direction / len;
            foreach (var c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (HitBox(c.bounds, origin, dir, c is MeshCollider && queriesHitBackfaces, out float dist) && dist <= maxDistance)
                    hits.Add(new RaycastHit { m_Collider = c, m_Distance = dist });
            }
            return hits;
        }

        // Slab test against an axis-aligned box. A ray starting strictly inside the box misses it, unless backfaces
        // count (a mesh collider with queriesHitBackfaces on): then it hits where it leaves the box. One starting on
        // a face counts as outside.
        static bool HitBox(Bounds b, Vector3 o, Vector3 d, bool backfaces, out float dist)
        {
            dist = 0;
            Vector3 min = b.min, max = b.max;
            bool inside = o.x > min.x && o.x < max.x && o.y > min.y && o.y < max.y && o.z > min.z && o.z < max.z;
            if (inside && !backfaces) return false;

            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (da == 0)
                {
                    if (oa < lo || oa > hi) return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tNear) tNear = t1;
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar || tFar < 0) return false;
            }
            dist = inside ? tFar : tNear;
            return dist >= 0;
        }

        static List<Collider> LiveColliders()
        {
            Collider.All.RemoveAll(c => c == null);
            return Collider.All.FindAll(c => c.IsLive);
        }

        // Called by the frame loop on each fixed step: OnTriggerEnter on the first step two bounds overlap (at least one
        // collider being a trigger) and OnTriggerStay on every step they overlap (the first included); sent to both objects.
        internal static void RunTriggers()
        {
            var live = LiveColliders();
            var bounds = new Bounds[live.Count];
            for (int i = 0; i < live.Count; i++) bounds[i] = live[i].bounds;

            var now = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var a = live[i];
                    var b = live[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.gameObject == b.gameObject) continue;
                    if (Overlap(bounds[i], bounds[j])) now.Add((a, b));
                }

            var previous = s_Overlaps;
            s_Overlaps = new HashSet<(Collider, Collider)>(now);
            foreach (var (a, b) in now)
            {
                if (!previous.Contains((a, b))) Send(a, b, "OnTriggerEnter");
                Send(a, b, "OnTriggerStay");
            }
        }

        // A receiver may disable or destroy either collider, so each send checks again.
        static void Send(Collider a, Collider b, string message)
        {
            if (a.IsLive && b.IsLive) a.gameObject.SendMessage(message, b);
            if (a.IsLive && b.IsLive) b.gameObject.SendMessage(message, a);
        }

        // Open boxes overlap: boxes that only touch on a face (grid neighbours) do not.
        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x < bmax.x && bmin.x < amax.x && amin.y < bmax.y && bmin.y < amax.y && amin.z < bmax.z && bmin.z < amax.z;
        }
    }
}
