/*
 * Runs a stationary turret that turns toward the player, fires single bullets and returns to its
 * starting heading when idle. Queued state changes are applied at the top of Update before the
 * current state's logic runs. Idle looks for the player and, on sight, queues Startled;
 * StartleComplete then picks Aggro or Idle. In Aggro the turret shoots when it is aimed within 5
 * degrees and a shot is allowed. Each shot clears that flag until rechargeComplete sets it again,
 * and Awake tunes the timing of the recharge feedback's beam scaling.
 */
using System.Linq;
using MoreMountains.Feedbacks;
using UnityEngine;

public class Turret: MonoBehaviour
{
    enum State { Idle, Startled, Aggro }

    public MeshRenderer turretBody;

    State _state;
    State? _nextState;

    Player _target;
    Quaternion _startingDir;
    /// <summary>
    /// Last known player position; after Aggro ends, Idle turns toward it and clears it once the
    /// aim is within MinShotAngle.
    /// </summary>
    private Vector3? _lastTargetPos;
    /// <summary>
    /// Time.time of the latest sighting, compared against aggroTimeout.
    /// </summary>
    private float _lastTargetSeenTime;

    const float TurretRotSpeed = 210f;
    /// <summary>
    /// Allowed aim error in degrees for a shot, and also the point at which Idle stops tracking the
    /// last seen position.
    /// </summary>
    const float MinShotAngle = 5f;
    /// <summary>
    /// Cleared by each shot and set again by rechargeComplete.
    /// </summary>
    private bool _shotAllowed = true;

    public Transform firePos;

    [Header("Starte/Aggro")]
    public MMF_Player startledFeedback;
    public MeshRenderer turretBeam;
    public float aggroTimeout;
    [Header("Recharge")]
    public MMF_Player rechargeFeedback;
    [Header("Damage")]
    public MMF_Player damagedFeedback;
    public ParticleSystem damage1effect;
    public ParticleSystem damage2effect;

    public Material idleMaterial;
    public Material aggroMaterial;

    protected void Awake() {
        const float duration = 2.75f;

        _startingDir = turretBody.transform.rotation;

        // Needs at least two MMF_Scale feedbacks in the recharge player, used in list order.
        var scaleFeedbacks = rechargeFeedback.FeedbacksList.OfType<MMF_Scale>().ToList();
        
        // The first scale lasts 0.3 s and maps curve value 0 to the beam's authored z scale; the
        // second lasts 2.75 - 0.6 = 2.15 s and maps curve value 1 to that scale.
        scaleFeedbacks[0].AnimateScaleDuration = 0.3f;
        scaleFeedbacks[0].RemapCurveZero = turretBeam.transform.localScale.z;
        
        scaleFeedbacks[1].AnimateScaleDuration = duration - 0.6f;
        scaleFeedbacks[1].RemapCurveOne = turretBeam.transform.localScale.z;
    }


    protected void Update() {

        if (_nextState != null) {
            _state = (State)_nextState;
            _nextState = null;

            switch (_state) {
                case State.Idle:
                    SetGlowMaterial(idleMaterial);
                    break;
                case State.Startled:
                    startledFeedback.PlayFeedbacks();
                    break;
                case State.Aggro:
                    SetGlowMaterial(aggroMaterial);
                    // The aggro timeout counts from entering Aggro, not from an earlier sighting.
                    _lastTargetSeenTime = Time.time;
                    break;
            }
        }

        switch(_state) {
            case State.Idle:
                // The target is looked up each frame until a player exists; without one, Idle does
                // nothing.
                if (_target == null) {
                    _target = Player.TryGet(false);
                    if (_target == null) break;
                }
                
                // After Aggro times out, the turret first faces the last known position, then
                // returns to its starting heading.
                if (_lastTargetPos != null) {
                    if (TurnTowardsTarget((Vector3)_lastTargetPos) < MinShotAngle) {
                        _lastTargetPos = null;
                    }
                }
                else {
                    TurnTowardsStartingDir();
                }

                if (CanSeePlayer()) {
                    _nextState = State.Startled;
                    // Remembered so the turret can keep facing this spot later.
                    _lastTargetPos = _target.transform.position;
                }
                break;

            case State.Aggro:
                if (CanSeePlayer()) {
                    _lastTargetSeenTime = Time.time;
                    _lastTargetPos = _target.transform.position;
                    AttackPlayer();
                }
                else {
                    // Relies on _lastTargetPos having been set when the player was spotted in Idle
                    // or on an earlier Aggro frame.
                    TurnTowardsTarget((Vector3)_lastTargetPos);
                    // Example: with aggroTimeout 3 and the player last seen at t=10, the turret
                    // returns to Idle at t=13.01.
                    if (Time.time - _lastTargetSeenTime > aggroTimeout) {
                        _nextState = State.Idle;
                    }
                }
                break;
        }

    }

    /// <summary>
    /// Health 2 starts the first damage effect, and health 1 swaps it for the second; other values
    /// only play the hit feedback.
    /// </summary>
    public void onTakeDamage(int prevHealth, int currentHealth, float gracePeriod) {
        damagedFeedback.PlayFeedbacks();
        if (currentHealth == 2) {
            damage1effect.Play();
        }
        if (currentHealth == 1) {
            damage1effect.Stop();
            damage2effect.Play();
        }
    }

    public void rechargeComplete() {
        _shotAllowed = true;
    }

    float TurnTowardsTarget(Vector3 targetPos) {
        var lookVec = targetPos - transform.position;
        // Flattened to the horizontal plane so the turret only yaws.
        lookVec.y = 0;
        var lookRot = Quaternion.LookRotation(lookVec, Vector3.up);
        turretBody.transform.rotation = Quaternion.RotateTowards(turretBody.transform.rotation, lookRot, TurretRotSpeed * Time.deltaTime);

        // Returns the angle still remaining after this frame's step of at most 210 degrees per
        // second.
        return Quaternion.Angle(lookRot, turretBody.transform.rotation);
    }

    void TurnTowardsStartingDir() {
        turretBody.transform.rotation = Quaternion.RotateTowards(turretBody.transform.rotation, _startingDir, TurretRotSpeed * Time.deltaTime);
    }

    void AttackPlayer() {

        // No aiming or firing at a destroyed player.
        if (_target.state == Player.State.Destroyed) return;

        // Turning happens before the recharge check, so the turret keeps tracking while
        // recharging.
        if (TurnTowardsTarget(_target.transform.position) > MinShotAngle) return;

        if (!_shotAllowed) return;

        _shotAllowed = false;
        var targetPos = _target.transform.position;
        var origin = ShotOrigin();

        Bullet.Create(GameManager.Get().prefabs.bulletTurret, origin, (targetPos - origin).Vec3ToGroundPlane(), gameObject);
        rechargeFeedback.PlayFeedbacks();
    }

    void SetGlowMaterial(Material m) {
        // The beam and the body's second material slot share the glow material.
        turretBeam.material = m;
        var mats = turretBody.materials;
        mats[1] = m;
        turretBody.materials = mats;
    }

    bool CanSeePlayer() {
        if (_target == null) return false;
        var pos1 = transform.position;
        var pos2 = _target.transform.position;
        if (!Util.IsInSameWorld(pos1, pos2)) return false;
        return Util.HasFlatLineOfSight(ShotOrigin(), _target.gameObject, Util.EnemyTargetingLayers());
    }

    public void StartleComplete() {
        // Sight is rechecked at the end of the startle, so a player who has moved out of view
        // sends the turret back to Idle.
        if (CanSeePlayer()) _nextState = State.Aggro;
        else _nextState = State.Idle;
    }

     Vector3 ShotOrigin() {
        return Util.ToGroundHeight(firePos.position).AddY(Util.ShotHeightOffset);
    }
}
