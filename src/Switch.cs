/*
 * A floor switch that turns on while an object on a triggering layer sits in its own grid cell.
 * OnTriggerStay records a trigger type for each qualifying collider. FixedUpdate raises a flag,
 * and the next Update runs the state machine over the collected types and then clears them. A
 * normal occupant drives the switch On, while a patroller that is not stuck counts as Partial. A
 * permaswitch instead latches On at its first trigger. The switch stays registered in the scene's
 * SwitchList while enabled.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Rigidbody))]
public class Switch : MonoBehaviour
{
    /// <summary>
    /// Hashing the parameter name once avoids looking up the string on every SetBool call.
    /// </summary>
    private static readonly int SwitchOn = Animator.StringToHash("SwitchOn");
    public bool permaswitch;
    public State state;
    public List<RemoteDoor> remoteDoors;
    public Animator animator;
    public GameObject indicator;
    public Material indicatorOn;
    public Material indicatorOff;

    /// <summary>
    /// Raised each fixed step, so the state machine runs once in the following Update, after that
    /// step's OnTriggerStay calls have filled _currentTriggers.
    /// </summary>
    private bool _postprocessTriggerState;
    private Renderer _indicatorRenderer;
    /// <summary>
    /// May hold duplicates; only Contains and Count are read, so duplicates do not change the
    /// outcome.
    /// </summary>
    private readonly List<TriggerType> _currentTriggers = new();

    /// <summary>
    /// Nothing sets this back to false, so a latched permaswitch ignores all later trigger
    /// processing.
    /// </summary>
    public bool permatriggered { get; private set; }

    private void Awake()
    {
        // Overrides whatever state was set in the inspector.
        state = State.Off;
        _indicatorRenderer = indicator.GetComponent<Renderer>();
    }

    private void OnEnable()
    {
        SceneComponentList<SwitchList, Switch>.Get().Add(this);
    }

    private void OnDisable()
    {
        SceneComponentList<SwitchList, Switch>.TryRemove(this);
    }

    private void FixedUpdate()
    {
        // post-process after trigger behavior is OnTriggerStay 
        _postprocessTriggerState = true;
    }

    private void Update()
    {
        if (_postprocessTriggerState)
        {
            PostprocessTriggerState();
            _postprocessTriggerState = false;
        }
    }

    private void PostprocessTriggerState()
    {
        // A latched permaswitch skips the whole state machine, so OffEffects never runs for it.
        if (permaswitch && permatriggered) return;

        switch (state)
        {
            case State.Off:
                if (_currentTriggers.Contains(TriggerType.Normal))
                {
                    state = State.On;
                    OnEffects();
                }
                else if (_currentTriggers.Contains(TriggerType.Partial))
                {
                    state = State.PartialStart;
                    OnEffects();
                }

                break;
            case State.On:
                // Only an empty cell turns On back to Off. A partial occupant alone moves it to
                // PartialStay, which keeps the on visuals.
                if (_currentTriggers.Count == 0)
                {
                    state = State.Off;
                    OffEffects();
                }
                else if (!_currentTriggers.Contains(TriggerType.Normal))
                {
                    state = State.PartialStay;
                }

                break;
            // OnEffects already played when entering PartialStart, so moving to On or PartialStay
            // here plays nothing new.
            case State.PartialStart:
                if (_currentTriggers.Contains(TriggerType.Normal))
                    state = State.On;
                else if (_currentTriggers.Contains(TriggerType.Partial))
                    state = State.PartialStay;
                else
                {
                    state = State.Off;
                    OffEffects();
                }

                break;
            case State.PartialStay:
                if (_currentTriggers.Contains(TriggerType.Normal))
                    state = State.On;
                else if (_currentTriggers.Count == 0)
                {
                    state = State.Off;
                    OffEffects();
                }

                break;
        }

        // Each pass therefore sees only the triggers reported since the previous pass.
        _currentTriggers.Clear();
    }

    private void OnTriggerStay(Collider other)
    {
        if (!IsTriggeringCollider(other)) return;

        // Compares grid cells rather than raw overlap, so a collider that merely grazes the
        // trigger from a neighbouring cell is ignored.
        var t = other.transform.position.ToCell3();
        var s = transform.position.ToCell3();
        if (t != s) return;

        if (permaswitch)
        {
            state = State.On;
            OnEffects();
            permatriggered = true;
            return;
        }

        // A moving patroller crossing the switch gives PartialStart, then PartialStay. If the
        // patroller gets stuck on the switch it counts as Normal and the switch goes On.
        var triggerType = other.TryGetComponent<Patroller>(out var p) && !p.IsStuck()
            ? TriggerType.Partial
            : TriggerType.Normal;
        _currentTriggers.Add(triggerType);
    }

    private bool IsTriggeringCollider(Collider other)
    {
        return Util.IsInLayerMask(other.gameObject, TriggeringLayers());
    }

    private void OnEffects()
    {
        animator.SetBool(SwitchOn, true);
        _indicatorRenderer.material = indicatorOn;
    }

    private void OffEffects()
    {
        animator.SetBool(SwitchOn, false);
        _indicatorRenderer.material = indicatorOff;
    }

    private LayerMask TriggeringLayers()
    {
        return LayerMask.GetMask("MovingEnemy", "NonStaticTerrain", "Player");
    }

    // ReSharper disable once UnusedMember.Global (called in animation event)
    public void TestStateChange(State s)
    {
        Debug.Log($"switch state changed: {s}");
    }

    public enum State
    {
        On,
        Off,
        PartialStart,
        PartialStay
    }

    private enum TriggerType
    {
        Normal,
        Partial
    }
}
