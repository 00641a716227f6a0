/*
 * Keeps a singleton map from each occupied cell to the terrain block in it, so other code can look
 * up blocks, traversability and the drop to the floor below a cell by position. Writing null
 * through the indexer frees a cell, and writing a block claims it.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Math = System.Math;

public class TerrainDb : MonoBehaviourSingleton<TerrainDb> {
    private readonly Dictionary<Cell3, TerrainBlock> _db = new Dictionary<Cell3, TerrainBlock>();

    private const int MaxFallDistance = 10;

    public TerrainBlock this[Cell3 cell] {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _db.TryGetValue(cell, out var got) ? got : null;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set {
            if (value == null) {
                _db.Remove(cell);
            }
            else {
                // Dictionary.Add throws if the cell already holds a block, so a cell must be
                // cleared before another block is written to it.
                _db.Add(cell, value);
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Has(Cell3 cell) => _db.ContainsKey(cell);

    public void Clear() {
        _db.Clear();
    }

    public IEnumerable<Cell3> Cells() {
        return _db.Keys;
    }
    
    public IEnumerable<TerrainBlock> Objects() {
        foreach (var b in _db.Values) {
            yield return b;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TerrainBlock.Traversability TraversabilityAt(Cell3 pos) {
        if (_db.TryGetValue(pos, out var got)) {
            return got.traversability;
        }

        // An empty cell reads as non-traversable.
        return TerrainBlock.Traversability.NonTraversable;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsFlat(Cell3 pos) {
        return TraversabilityAt(pos) == TerrainBlock.Traversability.Flat;
    }

    /// <summary>
    /// Counts the cells between cellPos and the first flat cell below it, searching at most 10
    /// cells down; ramps do not count as floor. A flat cell directly below gives 0, one two below
    /// gives 1, and none within 10 gives -1.
    /// </summary>
    public int ElevationFromFloor(Cell3 cellPos) {
        var offset = Vector3Int.down;
        var foundFloor = false;
        while (!foundFloor) {
            var testAtPos = cellPos + offset;
            if (TraversabilityAt(testAtPos) == TerrainBlock.Traversability.Flat) {
                foundFloor = true;
                break;
            }
            else {
                offset += Vector3Int.down;
            }

            if (Math.Abs(offset.y) > MaxFallDistance) {
                return -1;
            }
        }

        return Math.Abs(offset.y) - 1;
    }
    
    public void DebugDraw() {
        foreach (var (cell, _) in _db) {
            Drawing.Draw.WireBox(cell.center, Vector3.one, Color.white);
        }
    }
}
