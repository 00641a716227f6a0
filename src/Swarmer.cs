using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(Collider))]
public class Swarmer : MonoBehaviour
{
    public MeshRenderer swarmerBody;

    public MoreMountains.Feedbacks.MMF_Player startledFeedback;

    public NavMeshAgent navAgent;
    public Material idleMaterial;
    public Material aggroMaterial;

    private enum State { Init, Idle, Startled, Aggro, AggroBlindPursuit, PreRetreat, Retreat}
    private State _state;
    /// <summary>
    /// Pending transition, applied at the start of the next Update so that entry actions run in one
    /// place.
    /// </summary>
    private State? _nextState;
    /// <summary>
    /// Time.time when the current state was entered; read by the timed states.
    /// </summary>
    private float _enterStateTime;
    private Vector3 _initialPos;
    /// <summary>
    /// This frame's path to the player, or null when the player is not visible or the route is
    /// incomplete or too long; when set, it is the same object as _scratchPath.
    /// </summary>
    private NavMeshPath _path;
    /// <summary>
    /// Reused by every CalculatePath call so no new path is allocated each frame.
    /// </summary>
    private NavMeshPath _scratchPath;
    private Vector3 _prevPlayerPos;


    const float ApproachSpeed = 1.25f;
    const float RetreatSpeed = 0.875f;
    /// <summary>
    /// Limits on an accepted path: at most 8 corners and 12 units of total length.
    /// </summary>
    const float MaxApproachDistance = 12f;
    const int MaxPathCorners = 8;

    const float AggroPursuitTime = 1f;
    const float PreRetreatTime = 1f;

    void Awake() {
        // Joins the manager's list so the manager can consider it for aggro; OnDestroy removes it
        // again.
        SceneComponentList<SwarmerManager, Swarmer>.Get().Add(this);
        _initialPos = transform.position;
        // Takes the agent from this object, replacing any value assigned in the inspector.
        navAgent = GetComponent<NavMeshAgent>();
        _scratchPath = new NavMeshPath();
    }

    void OnDestroy() {
        SceneComponentList<SwarmerManager, Swarmer>.TryRemove(this);
    }

    void Update() {

        // Entry actions for the queued state; the timestamp restarts the timers that
        // AggroBlindPursuit and PreRetreat read.
        if (_nextState != null) {
            _state = (State)_nextState;
            _nextState = null;
            _enterStateTime = Time.time;

            switch (_state) {
                case State.Idle: 
                    navAgent.isStopped = true; 
                    SetGlowMaterial(idleMaterial);
                    break;
                case State.Retreat:
                    SetGlowMaterial(idleMaterial);
                    navAgent.isStopped = false;
                    navAgent.SetDestination(_initialPos);
                    navAgent.speed = RetreatSpeed;
                    break;
                case State.Startled:
                    navAgent.isStopped = true; 
                    // The swarmer stays Startled until StartleComplete queues Aggro.
                    startledFeedback.PlayFeedbacks();
                    break;
                case State.Aggro:
                    SetGlowMaterial(aggroMaterial);
                    navAgent.isStopped = false;
                    navAgent.speed = ApproachSpeed;
                    break;
                case State.PreRetreat:
                    SetGlowMaterial(idleMaterial);
                    navAgent.isStopped = true;
                    break;
            }
        }

        // No path is computed during Init, because the agent is not yet enabled.
        if (_state != State.Init) {
            UpdatePath();
        }

        switch (_state) {
            case State.Init:
                // Waits until the navmesh has been built before enabling the agent.
                if (!SwarmerNavMesh.Get().ready) return;
                navAgent.enabled = true;
                _nextState = State.Idle;
                break;
            case State.Startled:
                // The agent is stopped in this state, so setting the path here only keeps it
                // current.
                if (_path == null) return;
                navAgent.SetPath(_path);
                break;

            case State.Aggro:
                // When the path is lost, the swarmer switches to blind pursuit, and the agent
                // keeps whatever path it already had.
                if (_path == null) {
                    _nextState = State.AggroBlindPursuit;
                    break;
                }
                navAgent.SetPath(_path);
                break;
            case State.AggroBlindPursuit:
                if (_path != null) {
                    navAgent.SetPath(_path);
                    _nextState = State.Aggro;
                } else if (Time.time - _enterStateTime > AggroPursuitTime) {
                    _nextState = State.PreRetreat;
                }
                break;
            case State.PreRetreat:
                if (Time.time - _enterStateTime > PreRetreatTime) {
                    _nextState = State.Retreat;
                }
                break;
            case State.Retreat:
                // A squared distance under 0.1, about 0.32 units, counts as having arrived home.
                if ((transform.position - _initialPos).sqrMagnitude < 0.1f) {
                    _nextState = State.Idle;
                }
                break;
      
        }


    }

    void UpdatePath() {
        // Cleared first so that every early return leaves no path.
        _path = null;
        if (!PlayerVisible()) {
            return;
        }

        var playerPos = Player.Get().transform.position;
        if (navAgent.CalculatePath(playerPos, _scratchPath)) {
            var corners = _scratchPath.corners;
            // Accepts only complete paths; for example, corners (0,0,0), (3,0,4), (3,0,10) measure
            // 5 + 6 = 11 units, which is under the 12 limit.
            if (_scratchPath.status == NavMeshPathStatus.PathComplete && corners.Length <= MaxPathCorners && PathLength(corners) <= MaxApproachDistance) {
                _path = _scratchPath;
            }
        }
    }

    
    


    bool PlayerVisible() {
        if (!Player.TryGet(out var player, false)) {
            return false;
        }
        if (!Util.IsInSameWorld(transform.position, player.transform.position)) {
            return false;
        }
        // Other moving enemies are removed from the mask so they don't block the sight line.
        int layerMask = Util.shootableMask & ~LayerMask.GetMask("MovingEnemy");
        // The sight ray starts at shot height above the ground below this swarmer.
        return Util.HasFlatLineOfSight(Util.ToGroundHeight(transform.position).AddY(Util.ShotHeightOffset), player.gameObject, layerMask);
    }

    void SetGlowMaterial(Material m) {
        var mats = swarmerBody.materials;
        // Only the second material slot changes, so the body needs at least two materials; the
        // array is written back because materials returns a copy.
        mats[1] = m;
        swarmerBody.materials = mats;
    }

    static float PathLength(Vector3[] corners) {
        float length = 0f;
        // Sums the segment lengths; fewer than two corners gives 0.
        for (int i = 1; i < corners.Length; i++) {
            length += (corners[i] - corners[i - 1]).magnitude;
        }
        return length;
    }

    public void StartleComplete() {
        _nextState = State.Aggro;
    }

    /// <summary>
    /// A path is required this frame, so only a swarmer with a reachable, visible player can be
    /// startled, and only from Idle, PreRetreat or Retreat.
    /// </summary>
    public bool TryStartAggro() {
        if (_path == null) {
            return false;
        }

        switch (_state) {
            case State.Idle:
            case State.PreRetreat:
            case State.Retreat:
                _nextState = State.Startled; 
                return true;
        }
        return false;
    }

}
