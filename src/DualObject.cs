/*
 * Runs a three-state machine that lets a block teleport to its dual position on the other half of
 * the world once hits have drained its health. Update moves between states each frame by checking
 * Util.TerrainCanTeleport at the block's cell. ChangeState resets health and sets invincibility,
 * the emission keyword and the shadow effect on every transition. While the block can teleport,
 * UpdateVFX turns remaining health into a charge level and glow. OnTakeDamage undoes hits that
 * should not count.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

[RequireComponent(typeof(Damageable))]
public class DualObject : MonoBehaviour {
    public MMF_Player teleportFeedback;
    public DualObjectCharge chargeEffect;
    public DualObjectCharge shadowEffect;

    private enum State {
        CannotTeleport,
        CanTeleport,
        Teleporting,
    }

    private const string MaterialOn = "Materials/DualObjectOn";
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

    private Material _materialOn;
    private Color _chargeEmissionColor;
    private Renderer _renderer;
    private TerrainBlock _block;
    private Damageable _damageable;
    private Pushable _pushable;
    private State _state;
    private float _stateTime;

    private void Awake() {
        _materialOn = Resources.Load<Material>(MaterialOn);
        // The loaded material's emission colour is the base glow that UpdateVFX scales.
        _chargeEmissionColor = _materialOn.GetColor(EmissionColor);
        _renderer = GetComponentInChildren<Renderer>();
        _block = GetComponent<TerrainBlock>();
        _damageable = GetComponent<Damageable>();
        TryGetComponent(out _pushable);
    }

    void Start() {
        // The first state goes through ChangeState so its health, invincibility and effect
        // settings are applied from the start.
        var initState = CanTeleport() ? State.CanTeleport : State.CannotTeleport;
        ChangeState(initState);
    }

    void Update() {
        switch (_state) {
            case State.CannotTeleport: {
                if (CanTeleport()) {
                    ChangeState(State.CanTeleport);
                }
                break;
            }
            case State.CanTeleport: {
                if (!CanTeleport()) {
                    ChangeState(State.CannotTeleport);
                } else {
                    UpdateVFX();
                    // Health is used as a charge counter: reaching zero here starts the teleport.
                    if (_damageable.currentHealth <= 0) {
                        ChangeState(State.Teleporting);
                    }
                }

                break;
            }
            case State.Teleporting: {
                const float teleportTime = 0.1f;
                // After 0.1 s the block moves and returns to CanTeleport without checking terrain.
                // If the new cell refuses teleports, the next frame's check drops it to
                // CannotTeleport.
                if (_stateTime >= teleportTime) {
                    transform.position =
                        Util.GetDualPos(transform.position, CameraController.Get().worldhalfOffsetX);
                    ChangeState(State.CanTeleport);
                }
                break;
            }
            default:
                throw Util.InvalidEnumValue(_state);
        }

        // The timer advances after the switch, and ChangeState resets it to zero, so a new state's
        // time counts from the following frame.
        _stateTime += Time.deltaTime;
    }

    private void ChangeState(State nextState) {
        switch (nextState) {
            case State.CannotTeleport: {
                _damageable.invincible = true;
                _damageable.ResetHealth();
                chargeEffect.SetLevel(DualObjectCharge.Level.None);
                shadowEffect.gameObject.SetActive(false);
                _renderer.material.DisableKeyword("_EMISSION");
                break;
            }
            case State.CanTeleport: {
                _damageable.invincible = false;
                _damageable.ResetHealth();
                shadowEffect.gameObject.SetActive(true);
                _renderer.material.EnableKeyword("_EMISSION");
                UpdateVFX();
                break;
            }
            case State.Teleporting: {
                _damageable.invincible = true;
                _damageable.ResetHealth();
                SfxManager.Get().Play("sfxTeleportDual");
                teleportFeedback.PlayFeedbacks();
                break;
            }
            default:
                throw Util.InvalidEnumValue(_state);
        }

        _state = nextState;
        _stateTime = 0;
    }

    private void UpdateVFX() {
        // Example mapping: health 3 or more gives Level None at 1×, health 2 gives Level A at
        // 1.5×, and health 1 or less gives Level B at 2×.
        var (chargeLevel, emissionScale) = _damageable.currentHealth switch {
            <= 1 => (DualObjectCharge.Level.B, 2f),
            2 => (DualObjectCharge.Level.A, 1.5f),
            _ => (DualObjectCharge.Level.None, 1f)
        };
        
        chargeEffect.SetLevel(chargeLevel);
        shadowEffect.SetLevel(chargeLevel);
        
        // The shadow effect marks where the block will land, using the same dual-position rule as
        // the teleport itself.
        shadowEffect.transform.position =
            Util.GetDualPos(transform.position, CameraController.Get().worldhalfOffsetX);
        
        _renderer.material.SetColor(EmissionColor, _chargeEmissionColor * emissionScale);
    }

    /// <summary>
    /// Ramp blocks pass isRamp, so the ramp cell they stand in does not refuse them.
    /// </summary>
    private bool CanTeleport() {
        return Util.TerrainCanTeleport(transform.position.ToCell3(), 
            telefollow: false, isRamp: _block.IsRamp());
    }

    public void OnTakeDamage(int prevHealth, int curHealth, float _invicibilityTime) {
        // Restoring prevHealth keeps Update's zero-health check from firing. Hits are undone
        // outside CanTeleport, and also when the block is moving or grabbed and the hit would
        // bring health to exactly zero.
        if (_state != State.CanTeleport || (curHealth == 0 && _pushable != null && (_pushable.moving || _pushable.isGrabbed))) {
            // block pushes don't count towards damage.
            _damageable.currentHealth = prevHealth;
        }
    }
}
