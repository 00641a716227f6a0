/*
 * Adds a seeded random core piece to wall, low wall and high wall tiling, after the base
 * components. The block's seed drives a shuffled direction order and one roll, so a block gets the
 * same result each time. Corner cuts are tried before edge cuts, and a plain surrounded core is
 * the fallback.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "CrumblingSkinConfig", menuName = "BlockSkins/SkinConfig - Crumbling", order = 1)]
public class CrumblingSkinConfig : SkinConfig
{
    [Header("Edge Flourishes")]
    public float edgeCutChance;
    public float cornerCutChance;

    public override List<BlockComponent> DoWallAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        List<BlockComponent> components = base.DoWallAutotiling(block, tdb);
        components.Add(GetCrumblingCore(block, tdb));
        return components;
    }

    public override List<BlockComponent> DoLowWallAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        List<BlockComponent> components = base.DoLowWallAutotiling(block, tdb);
        components.Add(GetCrumblingCore(block, tdb));
        return components;
    }

    public override List<BlockComponent> DoHighWallAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        List<BlockComponent> components = base.DoHighWallAutotiling(block, tdb);
        components.Add(GetCrumblingCore(block, tdb));
        return components;
    }

    private BlockComponent GetCrumblingCore(TerrainBlock block, TerrainDb tdb)
    {
        Cell3 pos = block.CellPos();
        BlockComponent? tgtComp = null;
        int randomVal = RandomSeq.Next(block.randomSeed);
        // Each key call advances randomVal, so after ToArray it holds the last value of the chain,
        // and that single value is the roll used by every chance check below.
        Dir.Flag[] dirs = Dir.All.OrderBy(_ => randomVal = RandomSeq.Next(randomVal)).ToArray();

        foreach (Dir.Flag d in dirs)
        {
            // A corner qualifies only when neither of its two sides has a dropdown flag and the
            // cell above and both side cells are empty; the HasValue guard keeps the first
            // qualifying direction in shuffled order.
            if (!tgtComp.HasValue && !Dir.AnyFlagEnabled(block.dropdowns, d | Dir.RotateCW(d)) && IsEmpty(pos + Vector3Int.up, tdb) && IsEmpty(pos.Neighbor(d), tdb) && IsEmpty(pos.Neighbor(Dir.RotateCW(d)), tdb))
            {
                // With cornerCutChance 0.25 the roll passes when randomVal % 100 is below 25.
                if (randomVal % 100 < cornerCutChance * 100)
                {
                    tgtComp = BlockComponent.ExternalCornerCore(d | Dir.RotateCW(d));
                }
            }
        }

        foreach (Dir.Flag d in dirs)
        {
            if (!tgtComp.HasValue && !Dir.AllFlagsEnabled(block.dropdowns, d) && IsEmpty(pos + Vector3Int.up, tdb) && IsEmpty(pos.Neighbor(d), tdb))
            {
                if (randomVal % 100 < edgeCutChance * 100)
                {
                    tgtComp = BlockComponent.ExternalEdgeCore(d);
                }
            }
        }

        if (!tgtComp.HasValue)
        {
            tgtComp = BlockComponent.CoreSurrounded();
        }

        return tgtComp.Value;
    }
}
