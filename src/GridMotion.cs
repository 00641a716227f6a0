using System;
using System.Collections.Generic;
using UnityEngine;
using static Dir;
using static GridUtil;
using static MathUtil;

/// <summary>
/// Grid movement for a player over flat floor tiles and ramp tiles; all sub-cell positions are in
/// cell units, so one tile spans 0..1 on each axis.
/// </summary>
public static class GridMotion
{
    /// <summary>
    /// The user's position in the world. <para/>
    /// 
    /// Cell size is 1. For XZ components, the distance from 0.0 to 1.0, in which <see cref="cell"/> represents the
    /// base position.<para/>
    /// 
    /// Y is more complicated, as the cell where the player is located might not be the cell containing their current 
    /// floor. Think of the player walking up a ramp - the player's cell is on the ramp block, yet its Y-value may be 
    /// anywhere in the [0.0, 1.0] range, depending on its XZ cell subset. <para/>
    /// 
    /// Thus, all positions are expressed as the sum of two pieces: a <see cref="Cell3"/> tile coordinate, and an
    /// offset into that tile, with its elements in the [0, 1] range.
    /// </summary>
    public struct Pos
    {
        public Cell3 cell;
        public Vector2 subXZ;
        public float subY;

        public Vector3 ToWorldPos()
        {
            return new Vector3(
                cell.x + subXZ.x,
                cell.y + subY,
                cell.z + subXZ.y
            );
        }

        public static Pos FromWorldPos(Vector3 p)
        {
            // The cell comes from the world position and the remainder becomes the sub-offset, so
            // ToWorldPos reverses this for in-range offsets.
            var cell = p.ToCell3();
            var subPos = p - cell.ToVector3();

            return new Pos
            {
                cell = cell,
                subXZ = new(subPos.x, subPos.z),
                subY = subPos.y,
            };
        }
    }

    /// <summary>
    /// Contains state that can change as a result of player input or movement updates. It dictates how the player will
    /// move in the next frame. It also tells you if the player is mid-air.
    /// 
    /// This class is deep-copyable.
    /// </summary>
    public struct State
    {
        public const float Gravity = 30;

        public static readonly Vector2 StdMarginMin = new(0.2f, 0.2f);
        public static readonly Vector2 StdMarginMax = new(0.8f, 0.8f);
        public const float MarginSize = 0.20f;

        public enum Mode
        {
            Grounded,
            Falling,
        }

        public Pos pos;
        public Mode mode;

        // set by triggers, invoked after next physics update
        public Mode? nextMode;

        // falling substate
        public float fallSpeed;
        public float fallDistance;
        public Vector2 fallMarginMin;
        public Vector2 fallMarginMax;

        public Action onFallStart;
        public Action onFallLand;

        public void Update(
            Vector2 xzDisp,
            float deltaTime,
            TerrainDb tdb
        ){
            // on mode change, update falling margins to value at time of jump/fall to solve corner-jump rocket exploit
            if (nextMode != null)
            {
                // Speed resets on every mode switch, so each fall begins from rest even if the
                // last one ended moments earlier.
                fallSpeed = 0;
                mode = nextMode.Value;
                nextMode = null;

                if (mode == Mode.Falling)
                {
                    fallDistance = 0;
                    // The fall box is widened to include where the player stood, so a jump from
                    // inside a corner margin isn't snapped outward at once; e.g. subXZ (0.05, 0.5)
                    // gives min (0.05, 0.2).
                    fallMarginMin = Vector2.Min(pos.subXZ, StdMarginMin);
                    fallMarginMax = Vector2.Max(pos.subXZ, StdMarginMax);
                }
            }

            switch (mode)
            {
                // Pending mode changes are applied above, before movement, so a trigger set this
                // frame takes effect on the next Update.
                case Mode.Grounded: UpdateGrounded(xzDisp, tdb); break;
                case Mode.Falling:  UpdateFalling(xzDisp, deltaTime, tdb); break;
                default: throw Util.InvalidEnumValue(mode);
            }
        }

        public void SnapToCell(Cell3 cell, TerrainDb terrainDb)
        {
            // position to floor center
            var pos = new Vector3(
                cell.x + 0.5f,
                cell.y,
                cell.z + 0.5f
            );
            SnapToPos(pos, terrainDb, snapToRamp: true);
        }

        public void SnapToPos(Vector3 worldPos, TerrainDb tdb, bool snapToRamp, bool disableFalling = false)
        {
            pos = GridMotion.Pos.FromWorldPos(worldPos);
            // A null height means no floor block here, which sends the player into the falling
            // branch below.
            var floorHeight = GetFloorHeight(pos.cell, pos.subXZ, tdb);

            // if standing on a ramp, or if ramps are handled as flat, we can just snap there, OR if standing on flat
            // ground
            if (floorHeight != null && (floorHeight == 0.0f || snapToRamp))
            {
                pos.subY = floorHeight.Value;
                nextMode = Mode.Grounded;
            }
            else
            {
                // either standing on nothing, or a ramp with snapToRamp off - either way fall into the correct cell
                pos.subY = 0;

                if (!disableFalling)
                    nextMode = Mode.Falling;
            }
        }

        public bool ClearOfMarginArea()
        {
            return ClearOfMargins(pos.subXZ, MarginSize);
        }

        public bool FallingOrAboutToFall()
        {
            return mode == Mode.Falling || nextMode == Mode.Falling;
        }

        private void UpdateGrounded(Vector2 dispXZ, TerrainDb tdb)
        {
            // Tiny inputs are dropped so resting still never runs margin or cell-step logic.
            if (dispXZ.sqrMagnitude < 0.0001f)
                return;

            var totalPlaneDisp = pos.subXZ + dispXZ;

            var floor = GetFloorBlock(pos.cell, tdb);
            var margins = GetMarginInfo(floor, tdb);

            // first, if the player is potentially to go out of their current floor boundaries in a cardinal direction,
            // then we cap it with a margin
            if (dispXZ.x < 0 && Dir.AllFlagsEnabled(margins.edgeMargins, Flag.West))
                totalPlaneDisp.x = ClampToLowMargin(totalPlaneDisp.x, MarginSize);
            if (dispXZ.x > 0 && Dir.AllFlagsEnabled(margins.edgeMargins, Flag.East))
                totalPlaneDisp.x = ClampToHighMargin(totalPlaneDisp.x, MarginSize);
            if (dispXZ.y < 0 && Dir.AllFlagsEnabled(margins.edgeMargins, Flag.South))
                totalPlaneDisp.y = ClampToLowMargin(totalPlaneDisp.y, MarginSize);
            if (dispXZ.y > 0 && Dir.AllFlagsEnabled(margins.edgeMargins, Flag.North))
                totalPlaneDisp.y = ClampToHighMargin(totalPlaneDisp.y, MarginSize);

            // now cap to cell margins for corners taken up by walls
            if (margins.cornerFills != 0)
            {
                // Corner clamping runs after the edge clamp and tests the already edge-clamped
                // target against the fill squares.
                var hit = GetCornerHit(pos.subXZ, totalPlaneDisp, margins.cornerFills, MarginSize);

                switch (hit)
                {
                    case CornerHit.Vertical: totalPlaneDisp.x = ClampToCellWithMargin(totalPlaneDisp.x, MarginSize); break;
                    case CornerHit.Horizontal: totalPlaneDisp.y = ClampToCellWithMargin(totalPlaneDisp.y, MarginSize); break;
                }
            }

            var steppedCell = ((Cell3, bool)?)(pos.cell, false);
            // Floor of sub-coordinates gives -1, 0 or +1 per axis; e.g. subXZ.x 0.9 plus 0.3 gives
            // 1.2, so the step is +1 east.
            var cellStep = VecUtil.FloorToInt(totalPlaneDisp) - VecUtil.FloorToInt(pos.subXZ);

            if (cellStep.x != 0 && cellStep.y != 0)
            {
                // A step on both axes tries both orders of the two moves, so a diagonal passes if
                // either L-shaped route is open.
                steppedCell = GetDiagonalCell(pos.cell, cellStep.x < 0 ? Flag.West : Flag.East, cellStep.y < 0 ? Flag.South : Flag.North, tdb);
            }
            else if (cellStep.x != 0)
            {
                steppedCell = GetNextCell(floor, cellStep.x < 0 ? Flag.West : Flag.East, tdb);
            }
            else if (cellStep.y != 0)
            {
                steppedCell = GetNextCell(floor, cellStep.y < 0 ? Flag.South : Flag.North, tdb);
            }

            if (steppedCell == null)
                throw new Exception($"cannot move to XZ {totalPlaneDisp} from {pos.cell}-{pos.subXZ}");

            var (nextCell, falling) = steppedCell.Value;

            pos.cell = nextCell;
            // The offset is wrapped back into 0..1 of the new cell; 1.2 becomes 0.2.
            pos.subXZ = WrapSubCell(totalPlaneDisp);

            if (falling)
            {
                pos.subY = 0;
                // The fall only begins on the next Update, when the mode switch sets up the fall
                // margins.
                nextMode = Mode.Falling;

                onFallStart?.Invoke();
            }
            else
            {
                var floorHeight = GetFloorHeight(nextCell, pos.subXZ, tdb);

                if (floorHeight == null)
                    throw new Exception($"no floor height available below cell {nextCell}, XZ {pos.subXZ}");

                pos.subY = floorHeight.Value;
            }
        }

        private void UpdateFalling(Vector2 xzDisp, float deltaTime, TerrainDb tdb)
        {
            float step = Mathf.Min(
                deltaTime * (fallSpeed + Gravity * deltaTime),
                deltaTime * 12.5f,
                0.99f // fractional part means landing off the floor
            );

            fallDistance += step;
            fallSpeed = Mathf.Min(12.5f, fallSpeed + Gravity * deltaTime);

            // need to restrict x/y disp based on up-close margins set up at time of fall start
            float fallT = Mathf.InverseLerp(0.0f, 1.0f, fallDistance);
            var fallMarginMin = Vector2.Lerp(this.fallMarginMin, StdMarginMin, fallT);
            var fallMarginMax = Vector2.Lerp(this.fallMarginMax, StdMarginMax, fallT);

            pos.subXZ = VecUtil.Clamp(pos.subXZ + xzDisp, fallMarginMin, fallMarginMax);

            var nextY = pos.subY - step;

            // see if we've landed on the floor, and if so, clip exactly to its height
            var floorHeight = GetFloorHeight(pos.cell, pos.subXZ, tdb);

            if (floorHeight != null)
            {
                // Landing is checked only against the floor of the current cell; a step below zero
                // moves to the cell beneath and is checked next frame.
                if (nextY <= floorHeight)
                {
                    // On landing the player is pushed out of the margins, so grounded movement
                    // always starts from inside them; the height is taken where it ends up.
                    pos.subXZ = ClampToCellWithMargin(pos.subXZ, MarginSize);
                    pos.subY = GetFloorHeight(pos.cell, pos.subXZ, tdb).Value;
                    nextMode = Mode.Grounded;

                    onFallLand?.Invoke();
                    return;
                }
            }

            // if we haven't landed, drop the cell if needed
            if (nextY < 0.0f)
            {
                pos.cell.y -= 1;
                // Dropping one cell adds 1 back to keep the world Y; nextY -0.3 becomes cell y-1
                // with subY 0.7.
                pos.subY = nextY + 1;
            }
            else
            {
                pos.subY = nextY;
            }
        }
    }

    /// <summary>
    /// Bit flags for the four tile corners; several may be set at once.
    /// </summary>
    [Flags]
    private enum Corner
    {
        NW = 1,
        NE = 2,
        SW = 4,
        SE = 8
    }

    private enum CornerHit
    {
        None, Vertical, Horizontal
    }

    private struct MarginInfo
    {
        public Dir.Flag edgeMargins;
        public Corner cornerFills;
    }

    public static TerrainBlock GetFloorBlock(Cell3 cell, TerrainDb tdb)
    {
        // A ramp is the floor of its own cell, while a flat block is the floor of the cell above
        // it; any other occupant of the cell blocks it.
        var at = tdb[cell];

        if (at != null)
        {
            if (!at.IsRamp())
            {
                return null;
            }

            return at;
        }

        var below = tdb[cell.down];
        if (below != null && below.IsFlat())
            return below;

        return null;
    }

    /// <summary>
    /// Works out which edges of the floor are blocked and which corner squares must be kept clear,
    /// given the neighbouring tiles.
    /// </summary>
    private static MarginInfo GetMarginInfo(TerrainBlock floorBlock, TerrainDb tdb)
    {
        var result = new MarginInfo();
        var cell = floorBlock.CellPos();

        Corner toRemove = 0;
        
        foreach (var dir in Dir.All)
        {
            var next = GetNextCell(floorBlock, dir, tdb);

            if (next == null)
            {
                result.edgeMargins |= dir;
                continue;
            }

            var (adjCell, isDropdown) = next.Value;

            if (isDropdown)
            {
                foreach (var perpDir in Dir.Enumerate(Dir.OrthogonalSides(dir)))
                {
                    var dropPos = cell.Neighbor(perpDir);

                    // A corner next to a dropdown is cleared only when the side cell also permits
                    // the same dropdown; otherwise it is filled so the player can't cut through
                    // the diagonal.
                    if (HasValidDropdown(dropPos, dir, tdb))
                        toRemove |= CornerFromDirs(dir, perpDir);
                    else
                        result.cornerFills |= CornerFromDirs(dir, perpDir);
                }
            }
            else
            {
                var adjFloor = GetFloorBlock(adjCell, tdb);

                if (adjFloor == null)
                {
                    throw new Exception($"expected to locate floor for cell {adjCell}");
                }

                foreach (var perpDir in Dir.Enumerate(Dir.OrthogonalSides(dir)))
                {
                    var adjPerpNext = GetNextCell(adjFloor, perpDir, tdb);

                    // A neighbour that can't be left sideways, or only by dropping, leaves that
                    // corner as a fill to stop a diagonal slip.
                    if (adjPerpNext == null || adjPerpNext.Value.Item2)
                    {
                        result.cornerFills |= CornerFromDirs(dir, perpDir);
                    }
                }
            }
        }

        // corners on a side already covered by an edge margin need no fill
        if (Dir.AllFlagsEnabled(result.edgeMargins, Flag.West))
        {
            result.cornerFills &= ~(Corner.NW | Corner.SW);
        }

        if (Dir.AllFlagsEnabled(result.edgeMargins, Flag.East))
        {
            result.cornerFills &= ~(Corner.NE | Corner.SE);
        }

        if (Dir.AllFlagsEnabled(result.edgeMargins, Flag.South))
        {
            result.cornerFills &= ~(Corner.SW | Corner.SE);
        }

        if (Dir.AllFlagsEnabled(result.edgeMargins, Flag.North))
        {
            result.cornerFills &= ~(Corner.NW | Corner.NE);
        }

        // Dropdown clears are applied last, so they override fills set by other directions.
        result.cornerFills &= ~toRemove;

        return result;
    }

    private static (Cell3, bool)? GetDiagonalCell(Cell3 src, Dir.Flag horzDir, Dir.Flag vertDir, TerrainDb terrainDb)
    {
        return
            GetSequenceDestination(src, new Dir.Flag[] { horzDir, vertDir }, terrainDb) ??
            GetSequenceDestination(src, new Dir.Flag[] { vertDir, horzDir }, terrainDb);
    }

    private static (Cell3, bool)? GetSequenceDestination(Cell3 src, IReadOnlyCollection<Dir.Flag> moves, TerrainDb tdb)
    {
        if (moves.Count == 0)
            return null;

        var cell = src;
        var falling = false;

        foreach (var mv in moves)
        {
            // A move that starts a fall ends the sequence, so a fall is only allowed as the last
            // leg.
            if (falling)
                return null;

            var floorBlock = GetFloorBlock(cell, tdb);

            if (floorBlock == null)
                throw new Exception($"GetFloorBlock() failed for {cell}");

            var next = GetNextCell(floorBlock, mv, tdb);

            if (next == null)
                return null;

            cell = next.Value.Item1;
            falling = next.Value.Item2;
        }

        return (cell, falling);
    }

    private static (Cell3, bool)? GetNextCell(TerrainBlock floor, Dir.Flag dir, TerrainDb tdb)
    {
        if (floor.IsFlat())
        {
            return GetNextCellFromWallFloor(floor, dir, tdb);
        }

        if (floor.IsRamp())
        {
            var dest = GetNextCellFromRampFloor(floor, dir, tdb);

            if (dest == null)
                return null;

            return (dest.Value, false);
        }

        throw new Exception($"unxepected floor cell {floor.name} at {floor.CellPos()}");
    }

    private static float GetRampHeight(TerrainBlock ramp, Vector2 xzSub)
    {
        var dir = ramp.GetDir();

        return dir switch
        {
            Flag.North => xzSub.y,
            Flag.South => 1 - xzSub.y,
            Flag.East => xzSub.x,
            Flag.West => 1 - xzSub.x,
            _ => throw Util.InvalidEnumValue(dir),
        };
    }

    private static (Cell3, bool)? GetNextCellFromWallFloor(TerrainBlock wall, Dir.Flag moveDir, TerrainDb tdb)
    {
        // The target cell is taken from the block's transform position, not from the player's
        // cell.
        var wallPos = wall.transform.position.ToCell3();
        var atCell = wallPos.Neighbor(moveDir);

        // check if we can step up
        var up = atCell.up;
        var onUp = tdb[up];

        if (onUp != null)
        {
            if (IsTraversableRamp(onUp, moveDir, tdb))
                return (up, false);

            return null;
        }

        var go = tdb[atCell];

        if (go == null)
        {
            if (Dir.AnyFlagEnabled(wall.dropdowns, moveDir))
            {
                // A dropdown gives the cell above the empty space, the level the player stands at,
                // and flags it as a fall.
                return (up, true);
            }

            return null;
        }

        // A flat block is a floor; the player stands in the cell above it.
        if (go.IsFlat())
            return (up, false);

        var opp = Dir.Opposite(moveDir);

        // A ramp rising back toward the player is walked down into, staying in the ramp's own
        // cell.
        if (IsTraversableRamp(go, opp, tdb))
            return (atCell, false);
        
        // wall block
        return null;
    }

    /// <summary>
    /// Return the cell reached from the ramp in the given direction, or null if there is no standable terrain there.
    /// </summary>
    private static Cell3? GetNextCellFromRampFloor(TerrainBlock ramp, Dir.Flag moveDir, TerrainDb tdb)
    {
        var rampPos = ramp.transform.position.ToCell3();
        var dir = ramp.GetDir();

        var neighbor = rampPos.Neighbor(moveDir);

        // 1. we've stepped in the same direction as the ramp
        if (dir == moveDir)
        {
            var up = neighbor.up;
            var onUp = tdb[up];

            if (onUp != null)
            {
                // we could maintain the ramp's height, so adding it doesn't break anything
                if (IsTraversableRamp(onUp, moveDir, tdb))
                    return up;

                return null;
            }

            var atCell = tdb[neighbor];

            if (atCell != null && atCell.IsFlat())
                return up;
            
            return null;
        }

        // 2. we're stepping against the ramp
        if (Dir.Opposite(dir) == moveDir)
        {
            // Against the slope the neighbour cell must be empty; the next floor is then a flat
            // block or a matching ramp one level down.
            if (tdb[neighbor] == null)
            {
                var down = neighbor.down;
                var below = tdb[down];

                if (below == null)
                    return null;

                if (below.IsFlat())
                    return neighbor;

                if (IsTraversableRamp(below, dir, tdb))
                    return down;

                return null;
            }

            return null;
        }

        // 3. we're stepping perpendicular to the ramp
        var forward = tdb[neighbor];

        // Sideways off a ramp only works onto another ramp facing the same way at the same level.
        if (forward != null && IsTraversableRamp(forward, dir, tdb))
            return neighbor;

        return null;
    }

    private static float? GetFloorHeight(Cell3 cell, Vector2 subXZ, TerrainDb tdb)
    {
        var block = GetFloorBlock(cell, tdb);

        if (block == null)
            return null;

        return GetFloorHeight(block, subXZ);
    }

    private static float GetFloorHeight(TerrainBlock floor, Vector2 subXZ)
    {
        if (!floor.IsRamp())
        {
            return 0.0f;
        }

        return GetRampHeight(floor, subXZ);
    }

    private static bool IsTraversableRamp(TerrainBlock obj, Dir.Flag wantDir, TerrainDb tdb)
    {
        if (!obj.IsRamp())
            return false;

        var rampCell = obj.CellPos();
        var above = rampCell.up;

        // above-check
        if (tdb.Has(above))
            return false;

        return obj.GetDir() == wantDir;
    }

    private static Corner CornerFromDirs(Dir.Flag a, Dir.Flag b)
    {
        return (a, b) switch
        {
            (Flag.North, Flag.West) or (Flag.West, Flag.North) => Corner.NW,
            (Flag.North, Flag.East) or (Flag.East, Flag.North) => Corner.NE,
            (Flag.South, Flag.West) or (Flag.West, Flag.South) => Corner.SW,
            (Flag.South, Flag.East) or (Flag.East, Flag.South) => Corner.SE,
            _ => throw new Exception($"invalid Dir.Flag corner pair: {(a, b)}"),
        };
    }

    private static bool IncludesCorners(Corner bitmask, Corner flagOrFlags)
    {
        return (bitmask & flagOrFlags) == flagOrFlags;
    }

    private static CornerHit GetCornerHit(Vector2 src, Vector2 dst, Corner corners, float marginSize)
    {
        foreach (var c in new Corner[] { Corner.NW, Corner.NE, Corner.SW, Corner.SE })
        {
            if (IncludesCorners(corners, c))
            {
                var ((h1, h2), (v1, v2)) = CornerSegments(c, marginSize);
                var hCrossing = SegmentSegmentCrossing(src, dst, h1, h2);
                var vCrossing = SegmentSegmentCrossing(src, dst, v1, v2);

                if (hCrossing != null && vCrossing != null)
                {
                    // When both segments are crossed, the one hit earlier along the path decides
                    // which axis gets clamped.
                    return hCrossing.Value.Item1 < vCrossing.Value.Item1
                        ? CornerHit.Horizontal
                        : CornerHit.Vertical;
                }

                if (hCrossing != null)
                    return CornerHit.Horizontal;

                if (vCrossing != null)
                    return CornerHit.Vertical;
            }
        }

        return CornerHit.None;
    }

    /// <summary>
    /// Each corner square is bounded by a horizontal and a vertical segment at the margin line; for
    /// NW with margin 0.2 they meet at (0.2, 0.8).
    /// </summary>
    private static ((Vector2, Vector2), (Vector2, Vector2)) CornerSegments(Corner c, float marginSize)
    {
        return c switch
        {
            Corner.NW => ((new Vector2(0.0f, 1.0f - marginSize), new Vector2(marginSize, 1.0f - marginSize)),
                          (new Vector2(marginSize, 1.0f - marginSize), new Vector2(marginSize, 1.0f))),
            Corner.NE => ((new Vector2(1.0f - marginSize, 1.0f - marginSize), new Vector2(1.0f, 1.0f - marginSize)),
                          (new Vector2(1.0f - marginSize, 1.0f - marginSize), new Vector2(1.0f - marginSize, 1.0f))),
            Corner.SW => ((new Vector2(0.0f, marginSize), new Vector2(marginSize, marginSize)),
                          (new Vector2(marginSize, 0.0f), new Vector2(marginSize, marginSize))),
            Corner.SE => ((new Vector2(1.0f - marginSize, marginSize), new Vector2(1.0f, marginSize)),
                          (new Vector2(1.0f - marginSize, 0.0f), new Vector2(1.0f - marginSize, marginSize))),
            _ => throw Util.InvalidEnumValue(c),
        };
    }

    private static bool HasValidDropdown(Cell3 pos, Dir.Flag dir, TerrainDb tdb)
    {
        var obj = tdb[pos];

        if (obj == null)
            return false;
        if (!obj.HasDropdown(dir))
            return false;

        // above-check
        if (tdb.Has(pos.up))
            return false;

        // in front check
        if (tdb.Has(pos.Neighbor(dir)))
            return false;

        return true;
    }
}
