/*
 * A door driven by every switch that lists it, run as a state machine in Update. A state change is
 * requested through _nextState and applied at the start of the next Update. Applying it resets the
 * frame counter, sets traversability and runs entry actions such as collision, light colour,
 * animation and sound. The rest of Update checks the current state's exit condition. A matching
 * switch starts opening, and opening completes after openDelay. An open door closes once no switch
 * matches and nothing occupies it, and Closing or OpenFailed return to Closed when their clip
 * ends.
 */
using System;
using System.Linq;
using UnityEngine;

public class RemoteDoor : MonoBehaviour {
  enum State {
    Init,
    Closed,
    Opening,
    Open,
    Closing,
    OpenFailed,
  }

  public Switch.State opensOnSwitchState;
  public float openDelay = 0.75f;
  public bool startOpen;

  public Animator animator;
  public MeshRenderer lightRenderer;
  public MoreMountains.Feedbacks.MMF_Player wiggleFeedback;

  private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
  private readonly Color _closedColor = new Color(1.75f,0,0);
  private readonly Color _openColor = new Color(0,1.75f,0);

  /// <summary>
  /// The Closing and OpenFailed checks need this counter above zero, so the animator is not polled
  /// in the same frame the clip was requested.
  /// </summary>
  private State _state;
  private int _stateFrames;
  private State? _nextState;

  private float _openTimer;
  private Collider _collider;
  private TerrainBlock _block;

  void Awake() {
    _collider = GetComponent<Collider>();
    _block = GetComponent<TerrainBlock>();
    // The starting state is applied on the first Update. Until then _state stays Init, which is
    // why Closed and Open play their idle clip only on that first entry.
    _nextState = startOpen ? State.Open : State.Closed;
  }

  void Update() {
    if (_nextState != null) {
      var prevState = _state;
      _state = _nextState.Value;
      _nextState = null;
      _stateFrames = 0;
      // A closed door, or one whose open attempt failed, is flat ground that can be walked on;
      // while opening, open or closing it is non-traversable.
      _block.traversability = 
        _state switch {
          State.Closed => TerrainBlock.Traversability.Flat,
          State.Opening => TerrainBlock.Traversability.NonTraversable,
          State.Open => TerrainBlock.Traversability.NonTraversable,
          State.Closing => TerrainBlock.Traversability.NonTraversable,
          State.OpenFailed => TerrainBlock.Traversability.Flat,
          _ => throw new Exception($"traversability undefined for state {_state}"),
        };
      // Closed and Open play an idle clip only when entered from Init; entered from another state,
      // they leave the current clip running.
      switch (_state) {
        case State.Closed:
          EnableCollision(true);
          lightRenderer.material.SetColor(EmissionColor, _closedColor);
          if (prevState == State.Init) animator.Play("IdleClosed");
          break;
        case State.Opening:
          _openTimer = 0;
          animator.Play("ToOpen");
          lightRenderer.material.SetColor(EmissionColor, _openColor);
          PlaySfx("sfxRemoteDoorOpen");
          break;
        case State.Open:
          // Collision is removed only on reaching Open, after openDelay, not when Opening starts.
          EnableCollision(false);
          if (prevState == State.Init) animator.Play("IdleOpen");
          break;
        case State.Closing:
          // Collision returns at the start of Closing, before the close animation ends.
          EnableCollision(true);
          animator.Play("ToClosed");
          lightRenderer.material.SetColor(EmissionColor, _closedColor);
          PlaySfx("sfxRemoteDoorClose");
          break;
        case State.OpenFailed:
          animator.Play("OpenFailed");
          wiggleFeedback.PlayFeedbacks();
          break;
      }
    }

    switch (_state) {
      case State.Closed:
        // When both checks pass in the same frame, the second assignment wins, so a partial start
        // overrides a matching switch.
        if (AnySwitchActive()) 
          _nextState = State.Opening;
        // Only doors waiting for On react to PartialStart, with a failed-open wiggle.
        if (opensOnSwitchState == Switch.State.On && AnySwitchPartialStart()) 
          _nextState = State.OpenFailed;
        break;
      case State.Opening:
        _openTimer += Time.deltaTime;
        if (_openTimer >= openDelay) 
          _nextState = State.Open;
        break;
      case State.Open:
        // The door stays open while its cell holds another block or the player stands in it.
        if (!AnySwitchActive() && !Blocked()) 
          _nextState = State.Closing;
        break;
      case State.Closing:
        if (_stateFrames > 0 && !animator.GetCurrentAnimatorStateInfo(0).IsName("ToClosed")) 
          _nextState = State.Closed;
        break;
      case State.OpenFailed:
        if (_stateFrames > 0 && !animator.GetCurrentAnimatorStateInfo(0).IsName("OpenFailed")) 
          _nextState = State.Closed;
        break;
    }

    _stateFrames++;
  }

  /// <summary>
  /// Door sounds are skipped unless the level manager is in its Gameplay state.
  /// </summary>
  private void PlaySfx(string sfx) {
    if (LevelManager.Get().state == LevelManager.State.Gameplay) {
      SfxManager.Get().Play(sfx);
    }
  }

  /// <summary>
  /// The link is stored on the switch side: every switch in the scene is scanned for this door in
  /// its remoteDoors, on each call.
  /// </summary>
  private System.Collections.Generic.IEnumerable<Switch> Switches() {
    var switchList = SceneComponentList<SwitchList, Switch>.Get();
    return switchList.Items().Where(s => s.remoteDoors.Contains(this));
  }

  bool AnySwitchActive() {
    return Switches().Any(s => s.state == opensOnSwitchState);
  }

  bool AnySwitchPartialStart() {
    return Switches().Any(s => s.state == Switch.State.PartialStart);
  }

  bool Blocked() {
    // terrain blocks have been added to the grid by now, so is it occupied by anything but us?
    var block = TerrainDb.Get()[transform.position.ToCell3()];
    if (block != null && block.gameObject != gameObject) {
      return true;
    }
    // check if player is standing in the door
    Player player;
    if (Player.TryGet(out player)) {
      var plrPos = player.transform.position;
      var plrCell = plrPos.ToCell3();
      var doorCell = transform.position.ToCell3();
      // The player counts only when standing on the same grid layer as the door.
      if (doorCell.y != plrCell.y) {
        return false;
      }
      // The offset is measured from the door cell's centre, and only x and z are tested.
      var plrOffset = plrPos - doorCell.center;
      return plrOffset.x.WithinRangeOf(0, 1) && plrOffset.z.WithinRangeOf(0, 1);
    }

    return false;
  }

  /// <summary>
  /// Keeps the collider and the grid entry in step; the early return stops the block from being
  /// added to or removed from the grid twice.
  /// </summary>
  void EnableCollision(bool enable) {
    if (_collider.enabled == enable) {
      // already set - do nothing
      return;
    }

    if (enable) {
      _collider.enabled = true;
      _block.AddSelfToGrid();
    }
    else {
      _collider.enabled = false;
      _block.RemoveSelfFromGrid();
    }
  }
}
