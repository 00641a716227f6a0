using System.Runtime.CompilerServices;
using System;
using System.Numerics;
using UnityEngine;
using UnityEngine.AI;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Drawing;
using UnityEngine.Rendering;
using Unity.Mathematics;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Vector2Int = UnityEngine.Vector2Int;
using Vector3Int = UnityEngine.Vector3Int;


/// <summary>
/// Registers itself in the TerrainDb under its cell on enable and unregisters on disable, so at
/// most one block may occupy a cell at a time.
/// </summary>
public class TerrainBlock : MonoBehaviour {
    public Shape shape;
    public Presence presence;
    public Traversability traversability;
    public Dir.Flag dropdowns;
    
    [Header("Skin")]
    public BlockSkin.Type skinType;
    public int randomSeed;

    private TerrainDb _terrainDb;

    public NavMeshObstacle navMeshObstacle { get; private set; }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Cell3 CellPos() => transform.position.ToCell3();


    private void OnEnable() {
        if (_terrainDb == null) {
            _terrainDb = TerrainDb.Get();
        }

        if (_terrainDb != null) {
            // The registry indexer uses Dictionary.Add, so enabling a block on a cell that is
            // already occupied throws.
            _terrainDb[CellPos()] = this;
        }

        // Movable and Openable blocks carve the navmesh, while Static blocks are left to the baked
        // mesh. The obstacle and the mover are added on the first enable only.
        if (presence != Presence.Static && navMeshObstacle == null) {
            navMeshObstacle = gameObject.AddComponent<NavMeshObstacle>();
            navMeshObstacle.shape = NavMeshObstacleShape.Box;
            navMeshObstacle.size = Vector3.one;
            navMeshObstacle.carving = true;
            // to make up for brief floating errors in x and z positions, we amortize carving calculations
            navMeshObstacle.carveOnlyStationary = true;
            // Movement under 0.1 units is ignored, so small position drift does not trigger a
            // re-carve.
            navMeshObstacle.carvingMoveThreshold = 0.1f;
            // how long the object must remain in place after moving before the navmesh is updated
            navMeshObstacle.carvingTimeToStationary = 0.2f;
        }
        if (presence == Presence.Movable && GetComponent<MovableTerrainBlock>() == null) {
            gameObject.AddComponent<MovableTerrainBlock>();
        }
    }

    /// <summary>
    /// Clears the old cell before filling the new one, so a move onto a cell that is still
    /// registered to another block throws.
    /// </summary>
    public void UpdatePosition(Cell3 oldPos, Cell3 newPos) {
        _terrainDb[oldPos] = null;
        _terrainDb[newPos] = this;
    }

    /// <summary>
    /// Registers under the current transform position, so the block must already sit on its final
    /// cell when this is called.
    /// </summary>
    public void AddSelfToGrid() {
        _terrainDb[CellPos()] = this;
        if (navMeshObstacle != null) {
            navMeshObstacle.enabled = true;
        }
    }

    public void RemoveSelfFromGrid() {
        _terrainDb[CellPos()] = null;
        if (navMeshObstacle != null) {
            navMeshObstacle.enabled = false;
        }
    }

    private void OnDisable() {
        _handleRemoval();
    }
    
    /// <summary>
    /// _terrainDb is set only in OnEnable, so it is null here when that lookup found no TerrainDb.
    /// </summary>
    private void _handleRemoval() {
        if (_terrainDb == null) {
            // occurs on game quit
            return;
        }
        // A block that already left the grid must not remove another block now in its cell.
        if (_terrainDb[CellPos()] == this) {
            _terrainDb[CellPos()] = null;
        }
    }

    public Dir.Flag GetDir() {
        // Dir.FromRotation returns null for rotations that do not map to a direction, and those
        // throw here.
        var dir = Dir.FromRotation(transform.rotation);
        if (dir == null) {
            throw new Exception($"couldn't derive direction from rotation {transform.rotation}");
        }

        return dir.Value;
    }

    public bool IsFlat() => traversability == Traversability.Flat;

    public bool IsRamp() => traversability == Traversability.Ramp;
    
    public bool WillAlwaysBlockTeleport() => presence == Presence.Static;

    /// <summary>
    /// Returns true only when every flag in dir is set, so a combined flag needs all of its
    /// directions to have dropdowns.
    /// </summary>
    public bool HasDropdown(Dir.Flag dir) => dropdowns.AllFlagsEnabled(dir);


    public enum Presence {
        Static,
        Movable,
        Openable,
    }

    public enum Shape {
        Other,
        Wall,
        Ramp,
        NegativeRamp,
        LowWall,
        HighWall,
    }

    public enum Traversability {
        NonTraversable,
        Flat,
        Ramp,
    }
    
    public enum Variant {
        Default,
        HighlightWalkable,
        HighlightNonWalkable,
    }
}
