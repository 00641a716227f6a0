/*
 * A singleton that owns two low-wall terrain blocks, created disabled. EnableBlockers moves each
 * blocker to its given cell and enables it only when the cell below is flat. Enabling twice
 * without DisableBlockers in between throws, so each enable must be paired with a disable.
 */
using UnityEngine;

public class PushableHelper : MonoBehaviourSingleton<PushableHelper> {
  private TerrainBlock _blockerA;
  private TerrainBlock _blockerB;

  private bool _blockersEnabled;

  private void Awake() {
    MonoBehaviourSingleton<PushableHelper>.SetInstance(this);

    var obj = new GameObject("PushableHelperBlockA");
    _blockerA = obj.AddComponent<TerrainBlock>();
    _blockerA.shape = TerrainBlock.Shape.LowWall;
    _blockerA.enabled = false;

    obj = new GameObject("PushableHelperBlockB");
    _blockerB = obj.AddComponent<TerrainBlock>();
    _blockerB.shape = TerrainBlock.Shape.LowWall;
    _blockerB.enabled = false;
  }

  public void EnableBlockers(Cell3 a, Cell3 b) {
    if (_blockersEnabled) {
      throw new System.Exception("PushableHelper blockers already enabled");
    }
    _blockersEnabled = true;

    var tdb = TerrainDb.Get();
    // When the ground is not flat, that blocker stays disabled at its previous position.
    if (tdb.IsFlat(a.down)) {
      _blockerA.transform.position = a.center;
      _blockerA.enabled = true;
    }
    if (tdb.IsFlat(b.down)) {
      _blockerB.transform.position = b.center;
      _blockerB.enabled = true;
    }
  }

  /// <summary>
  /// Also clears the guard flag, so the next EnableBlockers call is accepted whether or not either
  /// blocker was placed.
  /// </summary>
  public void DisableBlockers() {
    _blockerA.enabled = false;
    _blockerB.enabled = false;
    _blockersEnabled = false;
  }
}
