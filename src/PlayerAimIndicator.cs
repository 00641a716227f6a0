/*
 * Shows and animates the aim indicator while the player charges a shot. Each frame, Update copies
 * the model's rotation and applies any pending transition: it stops the exited state's particles
 * and starts the entered state's effects, sounds and fades. It then reads the player's aiming and
 * shot power to choose the next state. Transitions are stored in _nextState, so their effects run
 * at the start of the following frame. Two loop handles are shared between the charge state
 * entries, Invisible's entry and OnDisable.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class PlayerAimIndicator : MonoBehaviour
{
    public MMF_Player fadeInFeedback;
    public MMF_Player fadeOutFeedback;
    public Player player;
    public Transform playerRot;
    public Transform laserSight;
    public GameObject fxChargeLight;
    public GameObject fxChargeHeavy;
    public GameObject fxChargeFull;

    enum State
    {
        Init,
        Invisible,
        ChargeLight,
        ChargeHeavy,
        FullyCharged
    }

    private State _state;
    /// <summary>
    /// Pending transition. Null means stay in the current state. Update consumes it at most once
    /// per frame.
    /// </summary>
    private State? _nextState;
    /// <summary>
    /// Set by PlayLoop when ChargeLight is entered. FullyCharged lowers this loop's volume, and
    /// SilenceAllSfxLoops stops it along with the full-charge loop.
    /// </summary>
    private long _chargeShotLoopHandle;
    private long _chargeFullLoopHandle;

    private void Awake()
    {
        // Stop every effect up front so nothing plays before the first state entry starts it.
        Util.StopParticles(fxChargeLight);
        Util.StopParticles(fxChargeHeavy);
        Util.StopParticles(fxChargeFull);
    }

    private void Start()
    {
        // Init is never a transition target. It exists so the first entry into Invisible jumps the
        // fade-out to its end instead of animating it.
        _state = State.Init;
        _nextState = State.Invisible;
    }

    private void OnDisable()
    {
        // Loops would otherwise keep playing while the indicator is disabled, since only
        // Invisible's enter step stops them. Going back to Invisible lets a charge that is still
        // held start its loops again once re-enabled.
        SilenceAllSfxLoops();
        _nextState = State.Invisible;
    }

    // Update is called once per frame
    protected void Update()
    {
        // regardless of state just follow the player model rot,
        // using the real player rotation makes the aim indicator's
        // animation too jittery so for now we'll just copy the
        // model transform
        transform.rotation = playerRot.rotation;

        if (_nextState != null)
        {
            // Clearing _nextState before the entry effects keeps a transition from repeating. A
            // state set below then takes effect next frame.
            var exitState = _state;
            _state = _nextState.Value;
            _nextState = null;

            // Only the three charge states own particles, so leaving Init or Invisible stops
            // nothing.
            switch (exitState)
            {
                case State.ChargeLight: Util.StopParticles(fxChargeLight); break;
                case State.ChargeHeavy: Util.StopParticles(fxChargeHeavy); break;
                case State.FullyCharged: Util.StopParticles(fxChargeFull); break;
            }

            switch (_state)
            {
                case State.Invisible:
                    SilenceAllSfxLoops();
                    if (exitState == State.Init)
                    {
                        // Skip if we're entering from init
                        fadeOutFeedback.SkipToTheEnd();
                    }
                    else
                    {
                        fadeOutFeedback.PlayFeedbacks();
                    }
                    break;
                case State.ChargeLight:
                    Util.PlayParticles(fxChargeLight);
                    _chargeShotLoopHandle =
                        SfxManager.Get().PlayLoop("sfxChargeShot", new SfxManager.WarmupOptions
                        {
                            duration = 0.5f, startScale = 0.25f, ease = Ease.Type.InQuad
                        });
                    fadeInFeedback.PlayFeedbacks();
                    break;
                case State.ChargeHeavy:
                    SfxManager.Get().Play("sfxChargeNotchLight");
                    Util.PlayParticles(fxChargeHeavy);
                    break;
                case State.FullyCharged:
                    SfxManager.Get().Play("sfxChargeNotchHeavy");
                    // Duck the charge loop under the full-charge loop rather than stopping it.
                    SfxManager.Get().ScaleLoopVolume(_chargeShotLoopHandle, 0.75f);
                    _chargeFullLoopHandle = SfxManager.Get().PlayLoop("sfxChargeFull");
                    Util.PlayParticles(fxChargeFull);
                    break;
                default:
                    // Reached only if _nextState were set to Init.
                    throw Util.InvalidEnumValue(_state);
            }
        }

        // The charge states advance in order with at least one frame each: aiming enters
        // ChargeLight, Light power enters ChargeHeavy, and Heavy power enters FullyCharged.
        // Releasing aim from any charge state returns to Invisible.
        var shotPower = player.GetShotPower();
        switch (_state)
        {
            case State.Invisible:
                if (player.IsAiming())
                {
                    _nextState = State.ChargeLight;
                }
                break;
            case State.ChargeLight:
                UpdateLaserSight();
                if (!player.IsAiming())
                {
                    _nextState = State.Invisible;
                }
                else if (shotPower == Player.ShotPower.Light)
                {
                    _nextState = State.ChargeHeavy;
                }
                break;
            case State.ChargeHeavy:
                UpdateLaserSight();
                if (!player.IsAiming())
                {
                    _nextState = State.Invisible;
                }
                else if (shotPower == Player.ShotPower.Heavy)
                {
                    _nextState = State.FullyCharged;
                }
                break;
            case State.FullyCharged:
                UpdateLaserSight();
                if (!player.IsAiming())
                {
                    _nextState = State.Invisible;
                }
                break;
            default:
                throw Util.InvalidEnumValue(_state);
        }
    }

    private void UpdateLaserSight()
    {
        // Beam length when the ray hits nothing. It matches the raycast's maximum distance.
        float wallHitDist = 100f;
        float shotOriginY = player.GetShotOrigin().y;
        // Starts at the indicator's position, lifted to the height of the player's shot origin.
        Vector3 shotOrigin = transform.position.WithY(shotOriginY);
        Ray ray = new Ray(shotOrigin, playerRot.rotation * Vector3.forward);
        // Every layer except Projectile, so projectiles in flight don't cut the beam short.
        LayerMask mask = ~(1 << LayerMask.NameToLayer("Projectile"));
        if (Physics.Raycast(ray, out var hit, 100, mask))
        {
            // Move back a little bit to make the beam end slightly short, so it looks like the player isn't
            // actually facing the wall; never below zero, which would flip the beam
            wallHitDist = Mathf.Max(hit.distance - 0.5f, 0f);
        }

        Vector3 laserScale = laserSight.transform.localScale;
        // The beam's z scale is its length. For example, a wall hit at 3.2 gives 2.7.
        laserScale.z = wallHitDist;
        laserSight.transform.localScale = laserScale;
        laserSight.transform.position = laserSight.transform.position.WithY(shotOriginY);
    }

    private void SilenceAllSfxLoops()
    {
        // TryGet lets this skip silently when no SfxManager is available, since OnDisable also
        // calls it.
        if (SfxManager.TryGet(out SfxManager soundFx))
        {
            soundFx.StopLoop(_chargeShotLoopHandle);
            soundFx.StopLoop(_chargeFullLoopHandle);
        }
    }
}
