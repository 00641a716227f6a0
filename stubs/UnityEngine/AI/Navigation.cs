// Stand-in for UnityEngine.AI (NavMeshAgent, NavMeshPath, NavMeshObstacle) and Unity.AI.Navigation.NavMeshSurface:
// every path is the straight line from the agent to the target, and an agent walks its path at its speed.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public sealed class NavMeshPath
    {
        Vector3[] _corners = new Vector3[0];

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        public Vector3[] corners => (Vector3[])_corners.Clone();

        internal void Set(Vector3[] corners, NavMeshPathStatus pathStatus)
        {
            _corners = (Vector3[])corners.Clone();
            status = pathStatus;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        [SerializeField] float m_Speed = 3.5f;
        Vector3[] _corners = new Vector3[0];
        int _next;

        public float speed { get => m_Speed; set => m_Speed = value; }
        public bool isStopped { get; set; }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            // Always reports a complete two-corner path and returns true, even with nothing baked;
            // Unity searches the baked NavMesh and returns false or a partial path when the target
            // can't be reached.
            path.Set(new[] { transform.position, targetPosition }, NavMeshPathStatus.PathComplete);
            return true;
        }

        public bool SetDestination(Vector3 target)
        {
            Follow(new[] { transform.position, target });
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (path.status == NavMeshPathStatus.PathInvalid) return false;
            Follow(path.corners);
            return true;
        }

        void Follow(Vector3[] corners)
        {
            _corners = corners;
            _next = corners.Length > 1 ? 1 : corners.Length;
        }

        // Called by the frame loop while enabled: moves along the corners by speed * deltaTime.
        void Update()
        {
            if (isStopped || _next >= _corners.Length) return;
            // The agent moves at full speed from its first frame, with no acceleration, braking or
            // avoidance, unlike Unity's agent.
            float step = m_Speed * Time.deltaTime;
            Vector3 pos = transform.position;
            while (_next < _corners.Length && step > 0)
            {
                Vector3 target = _corners[_next];
                float dist = Vector3.Distance(pos, target);
                if (dist <= step)
                {
                    pos = target;
                    step -= dist;
                    _next++;
                }
                else
                {
                    pos = Vector3.MoveTowards(pos, target, step);
                    step = 0;
                }
            }
            transform.position = pos;
        }
    }

    public enum NavMeshObstacleShape { Capsule, Box }

    /// <summary>
    /// These settings are only stored: nothing here carves a path or makes agents steer around the
    /// obstacle, as Unity's obstacle does.
    /// </summary>
    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Capsule;
        public Vector3 size { get; set; } = Vector3.one;
        public bool carving { get; set; }
        public bool carveOnlyStationary { get; set; } = true;
        public float carvingMoveThreshold { get; set; } = 0.1f;
        public float carvingTimeToStationary { get; set; } = 0.5f;
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : UnityEngine.MonoBehaviour
    {
        // Nothing to bake: paths are straight lines.
        public void BuildNavMesh() { }
    }
}
