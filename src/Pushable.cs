/*
 * A grid block the player can grab and push, carrying along any pushable blocks stacked directly
 * above it, and falling when nothing lies beneath it. Each Pushable registers in a scene list that
 * PushableManager reads. While the block is grabbed, indicators show every direction that IsPushOk
 * allows. A push calls StartPush, then UpdatePush with the new x/z, then FinishPush, which either
 * settles the stack or starts it falling. The moving flag is set on every block in the stack, and
 * it suppresses the floor check and the indicators until the push or fall ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Interactable))]
public class Pushable : MonoBehaviour {
  public PushableDirectionIndicators indicators;

  public bool moving { get; private set; }
  public bool isGrabbed { get; private set; }

  private TerrainDb _tdb;
  /// <summary>
  /// Fetches TerrainDb on first use and reuses the cached reference after that.
  /// </summary>
  private TerrainDb tdb => _tdb != null ? _tdb : (_tdb = TerrainDb.Get());

  /// <summary>
  /// This is the stack captured by StartPush or StartFalling. The later push and fall steps move
  /// this list rather than scanning again, so the blocks stay together while their cells change.
  /// </summary>
  private List<Pushable> _stack = new List<Pushable>();

  /// <summary>
  /// The corners lie 0.6 out on x and z, one in each quadrant, and GetMagnetRayTargets traces them
  /// in this order.
  /// </summary>
  readonly Vector3 corner1 = new Vector3(0.6f, 0, 0.6f);
  readonly Vector3 corner2 = new Vector3(0.6f,0,-0.6f);
  readonly Vector3 corner3 = new Vector3(-0.6f, 0, -0.6f);
  readonly Vector3 corner4 = new Vector3(-0.6f, 0, 0.6f);

  private MovableTerrainBlock _movableTerrainBlock;

  public bool falling { get; private set; }
  
  void Awake() {
    var sceneCompList = SceneComponentList<PushableManager, Pushable>.Get();
    sceneCompList.Add(this);
    GetComponent<Interactable>().interactText = Lang.T("Grab");

    _movableTerrainBlock = GetComponent<MovableTerrainBlock>();
  }

  void OnDestroy() {
    SceneComponentList<PushableManager, Pushable>.TryRemove(this);
  }

  void Update() {
    if (isGrabbed) {
      DrawMoveTrack();
    } else {
      HideMoveTrack();
    }
  }

  void LateUpdate() {
    CheckFloor();
  }

  /// <summary>
  /// A push is allowed only when the player can push that way and the block itself can move that
  /// way.
  /// </summary>
  public static bool IsPushOk(Player player, Pushable pushable, Dir.Flag dir) {
    return player.CanPushInDirection(dir) &&
           pushable.CanMoveInDirection(dir);
  }

  public void OnGrab() {
    isGrabbed = true;
  }

  public void OnUngrab() {
    isGrabbed = false;
  }

  /// <summary>
  /// The checks run in order. The block must rest on a flat floor, and the target cell must hold no
  /// interactable or exit door. The floor ahead must be flat, or else missing with a dropdown from
  /// the current floor in that direction. Finally, no block in the stack may have terrain in the
  /// cell it would move into.
  /// </summary>
  public bool CanMoveInDirection(Dir.Flag dir) {
    var srcCell = transform.position.ToCell3();
    var floorCell = srcCell.down;
    var floorBlock = tdb[floorCell];
    if (floorBlock == null || !floorBlock.IsFlat()) {
      // not on a floor
      return false;
    }

    var destCell = srcCell.Neighbor(dir);
    if (Interactable.Exists(destCell)
      || SceneComponentList<ExitDoorList, ExitDoor>.Get().Exists(destCell)
    ) {
      return false;
    }

    var floorDestCell = floorCell.Neighbor(dir);
    var floorDestBlock = tdb[floorDestCell];
    if (floorDestBlock == null) {
      if (!floorBlock.HasDropdown(dir)) {
        return false;
      }
    } else {
      if (!floorDestBlock.IsFlat()) {
        return false;
      }
    }

    var stack = GetPushableStack();
    foreach (var pushable in stack) {
      // Each stacked block checks its own neighbour, so a wall that only an upper block would hit
      // still blocks the push.
      var aboveDest = pushable.transform.position.ToCell3().Neighbor(dir);
      if (tdb.Has(aboveDest)) {
        return false;
      }
    }

    return true;
  }

  public void StartPush() {
    _stack = GetPushableStack();
    foreach (var pushable in _stack) {
      // Every block in the stack is paused and marked moving; FinishPush resumes them.
      pushable.GetComponent<MovableTerrainBlock>().Pause();
      pushable.moving = true;
    }
  }

  /// <summary>
  /// xz.y is written to z and y is left untouched, so each stacked block keeps its height.
  /// </summary>
  public void UpdatePush(Vector2 xz) {
    foreach (var pushable in _stack) {
      var pos = pushable.transform.position;
      pos.x = xz.x;
      pos.z = xz.y;
      pushable.transform.position = pos;
    }
  }

  public void FinishPush() {
    foreach (var pushable in _stack) {
      pushable.GetComponent<MovableTerrainBlock>().Resume();
    }
    // Only the bottom block's floor is checked. With no floor, moving stays true until
    // StartFalling lands the stack.
    var floorCell = transform.position.ToCell3().down;
    if (!TerrainDb.Get().Has(floorCell)) {
      StartCoroutine(StartFalling());
    } else {
      foreach (var pushable in _stack) {
        pushable.moving = false;
      }
      DrawMoveTrack();
    }
  }

  /// <summary>
  /// Skipped while moving, so a push or fall already under way is not interrupted by a second fall.
  /// </summary>
  void CheckFloor() {
    if (moving) {
      return;
    }
    var cell = transform.position.ToCell3();
    if (!tdb.Has(cell.down)) {
      // Setting moving before the coroutine starts keeps next frame's check from starting another
      // fall.
      moving = true;
      StartCoroutine(StartFalling());
    }
  }

  private IEnumerator StartFalling() {
    _stack = GetPushableStack();
    isGrabbed = false;
    // The fall distance is measured once from this block's cell; targetY is where the bottom block
    // must land.
    float distance = TerrainDb.Get().ElevationFromFloor(transform.position.ToCell3());
    var targetY = transform.position.y - distance;
    // The stack falls at 15 units per second.
    var fallSpeed = new Vector3(0, -15, 0);
    foreach (var pushable in _stack) {
      pushable.falling = true;
      pushable.GetComponent<Interactable>().enabled = false;
      // Falling blocks cannot be interacted with and are non-traversable until they land.
      pushable.GetComponent<TerrainBlock>().traversability = TerrainBlock.Traversability.NonTraversable;
    }
    // A step is taken only while it fits in the remaining distance. At a 0.25 step from distance
    // 1.0, it steps to 0.75, 0.5, 0.25 and 0, then stops; the snap below covers any remainder.
    while (distance + (fallSpeed * Time.deltaTime).y >= 0) {
      foreach (var pushable in _stack) {
        // Each frame's move is wrapped in Pause and Resume on every block. A DupeOnResume during
        // the fall is logged rather than ending the coroutine.
        pushable._movableTerrainBlock.Pause();
      }
      distance += (fallSpeed * Time.deltaTime).y;
      foreach (var pushable in _stack) {
        pushable.transform.position += fallSpeed * Time.deltaTime;
      }

      foreach (var pushable in _stack) {
        try {
          pushable._movableTerrainBlock.Resume();
        }
        catch (MovableTerrainBlock.DupeOnResume e) {
          Debug.LogError($"falling terrain block DupeOnResume: {e.Message}");
        }
      }
      
      yield return null;
    }

    foreach (var pushable in _stack) {
      pushable._movableTerrainBlock.Pause();
    }
    // Each block snaps to an exact height: the bottom one at targetY and each one above it a unit
    // higher, so a landing at 2 puts the next block at 3.
    foreach (var pushable in _stack) {
      var pos = pushable.transform.position;
      pos.y = targetY;
      pushable.transform.position = pos;
      targetY++; // for the next one
      pushable.moving = false;
      pushable.falling = false;
      pushable.GetComponent<Interactable>().enabled = true;
      pushable.GetComponent<TerrainBlock>().traversability = TerrainBlock.Traversability.Flat;
    }
    foreach (var pushable in _stack) {
      pushable._movableTerrainBlock.Resume();
    }

    SfxManager.Get().Play("sfxFallLandPushable");
  }

  /// <summary>
  /// The indicators show the union of every direction in Dir.All that passes IsPushOk; with no
  /// player, none are shown.
  /// </summary>
  void DrawMoveTrack() {
    Player player;
    if (moving) {
      return;
    }
    var okDirs = Dir.Flag.None;
    if (Player.TryGet(out player)) {
      okDirs = Dir.All
        .Where(dir => IsPushOk(player, this, dir))
        .Aggregate(okDirs, (accum,dir) => accum | dir);
    }

    indicators.EnableForDir(okDirs);
  }

  void HideMoveTrack() {
    if (indicators == null) {
      // this can happen on application quit.
      return;
    }

    indicators.HideAll();
  }

  /** Rays are cast to align magnets when player is magnetic or pushing */
  public List<Vector3> GetMagnetRayTargets() {
    var pos = transform.position;
    return new List<Vector3>() {
      pos + corner1,
      pos + corner2,
      pos + corner3,
      pos + corner4,
      // ending in first point to return to the start of the previous "line."
      pos + corner1,
    };
  }

  /** Includes self */
  private List<Pushable> GetPushableStack() {
    // Walks up one cell at a time, adding each pushable it finds, and stops at the first empty
    // cell or non-pushable block, so the list runs bottom to top.
    var stack = new List<Pushable> { this };
    var searchCell = transform.position.ToCell3();
    while (true) {
      searchCell = searchCell.up;
      var block = tdb[searchCell];
      if (block == null || !(block.TryGetComponent<Pushable>(out var aboveBlock))) {
        break;
      }
      stack.Add(aboveBlock);
    }
    return stack;
  }
}
