/*
 * Lights up wall, low wall, high wall and ramp tiling by choosing an external core or ramp piece
 * from which sides of the block are open. GetLitCore goes from most exposed to least exposed
 * shapes and returns the first match. Ramps choose their piece from whether the cells to their
 * left and right are occupied. Sides are judged by IsEmptyOrRampEdge, the cell above by the
 * overridden IsEmpty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "HighTechSkinConfig", menuName = "BlockSkins/SkinConfig - High Tech", order = 1)]
public class HighTechSkinConfig : SkinConfig
{

    public override List<BlockComponent> DoWallAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        List<BlockComponent> components = base.DoWallAutotiling(block, tdb);
        components.Add(GetLitCore(block, tdb));
        return components;
    }

    public override List<BlockComponent> DoRampAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        return new List<BlockComponent>() { GetLitRamp(block, tdb) };
    }

    /// <summary>
    /// Replaces the base list entirely: a covered negative ramp gets only a plain core, an
    /// uncovered one a single lit ramp piece.
    /// </summary>
    public override List<BlockComponent> DoNegativeRampAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        List<BlockComponent> components = new List<BlockComponent>();
        if (!IsEmpty(block.CellPos() + Vector3Int.up, tdb))
        {
            components.Add(BlockComponent.Core());
        }
        else
        {
            components.Add(GetLitRamp(block, tdb));
        }
        return components;
    }

    public override List<BlockComponent> DoLowWallAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        List<BlockComponent> components = base.DoLowWallAutotiling(block, tdb);
        components.Add(GetLitCore(block, tdb));
        return components;
    }

    public override List<BlockComponent> DoHighWallAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        List<BlockComponent> components = base.DoHighWallAutotiling(block, tdb);
        components.Add(GetLitCore(block, tdb));
        return components;
    }

    private BlockComponent GetLitCore(TerrainBlock block, TerrainDb tdb)
    {
        if (!IsEmpty(block.CellPos() + (Vector3Int.up), tdb))
        {
            return BlockComponent.CoreSurrounded();
        }

        // High walls skip the all-sides piece even when every side is open and fall through to the
        // peninsula check.
        if (block.shape != TerrainBlock.Shape.HighWall && Array.TrueForAll(Dir.All, dir => IsEmptyOrRampEdge(block, dir, tdb)))
        {
            return BlockComponent.ExternalAllCore();
        }

        // Three open sides, d and both sides next to it, give a peninsula pointing toward d.
        foreach (Dir.Flag d in Dir.All)
        {
            if (IsEmptyOrRampEdge(block, d, tdb) && IsEmptyOrRampEdge(block, Dir.RotateCW(d), tdb) && IsEmptyOrRampEdge(block, Dir.RotateCCW(d), tdb))
            {
                return BlockComponent.ExternalPeninsulaCore(d);
            }
        }
        foreach (Dir.Flag d in Dir.All)
        {
            if (IsEmptyOrRampEdge(block, d, tdb) && IsEmptyOrRampEdge(block, Dir.RotateCW(d), tdb))
            {
                return BlockComponent.ExternalCornerCore(d | Dir.RotateCW(d));
            }
        }
        // Two clockwise steps from d give the side across from it, so starting from North and East
        // covers the two crossing pairs.
        foreach (Dir.Flag d in new Dir.Flag[] { Dir.Flag.North, Dir.Flag.East })
        {
            Dir.Flag d2 = Dir.RotateCW(Dir.RotateCW(d));
            if (IsEmptyOrRampEdge(block, d, tdb) && IsEmptyOrRampEdge(block, d2, tdb))
            {
                return BlockComponent.ExternalBridgeCore(d | d2);
            }
        }
        foreach (Dir.Flag d in Dir.All)
        {
            if (IsEmptyOrRampEdge(block, d, tdb))
            {
                return BlockComponent.ExternalEdgeCore(d);
            }
        }

        return BlockComponent.CoreSurrounded();
    }

    private BlockComponent GetLitRamp(TerrainBlock block, TerrainDb tdb)
    {
        Dir.Flag dir = block.GetDir();
        Cell3 p1 = block.CellPos().Neighbor(Dir.RotateCCW(dir));
        Cell3 p2 = block.CellPos().Neighbor(Dir.RotateCW(dir));
        // Any block counts here, whatever its shape or skin; only a missing neighbor leaves that
        // side of the ramp exposed.
        TerrainBlock adjacentRamp1 = tdb[p1];
        TerrainBlock adjacentRamp2 = tdb[p2];
        if (adjacentRamp1 == null && adjacentRamp2 == null)
        {
            return BlockComponent.ExternalRampBoth();
        }
        if (adjacentRamp1 == null)
        {
            return BlockComponent.ExternalRampLeft();
        }
        if (adjacentRamp2 == null)
        {
            return BlockComponent.ExternalRampRight();
        }
        return BlockComponent.CoreSurrounded();
    }

    protected bool IsEmptyOrRampEdge(TerrainBlock block, Dir.Flag dir, TerrainDb tdb)
    {
        Cell3 cell = block.CellPos().Neighbor(dir);
        TerrainBlock target = tdb[cell];

        // A side counts as open when the neighbor is missing, or is a low wall beside a block that
        // is not itself a low wall.
        bool emptyCase = (target == null || (block.shape != target.shape && target.shape == TerrainBlock.Shape.LowWall));
        bool rampEdgeCase = false;
        if (target != null)
        {
            // A ramp beside this block also opens the side unless its direction is the opposite of
            // dir.
            rampEdgeCase = (target && target.shape == TerrainBlock.Shape.Ramp && !(target.GetDir() == Dir.Opposite(dir)));
        }

        return emptyCase | rampEdgeCase;
    }

    protected override bool IsEmpty(Cell3 pos, TerrainDb tdb)
    {
        // Damageable blocks, high walls and movable blocks count as empty here, so a lit core is
        // not treated as hidden under them.
        return tdb[pos] == null || tdb[pos].GetComponent<Damageable>() != null || tdb[pos].shape == TerrainBlock.Shape.HighWall || tdb[pos].presence == TerrainBlock.Presence.Movable;
    }
}
