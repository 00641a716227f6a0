/*
 * Holds one skin's prefab lists and builds, for each block shape, the list of pieces that make up
 * a block from its same-skin neighbors. The wall and negative ramp builders start with a core,
 * choose between a cap and an upward joint from the cell above, then add horizontal joints toward
 * matching neighbors. Subclasses extend or replace the virtual builders and may redefine IsEmpty.
 * Neighbors of another skin are treated as absent through GetCompatibleNeighbor.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "SkinConfig", menuName = "ScriptableObjects/BlockSkins/SkinConfig", order = 1)]
public class SkinConfig : ScriptableObject
{
    public bool showInPalette;
    public BlockSkin.Type skinType;
    public Material paletteMaterial;
    public GameObject[] wallPrefabs;
    public GameObject[] rampPrefabs;
    public GameObject[] negativeRampPrefabs;
    public GameObject[] lowWallPrefabs;
    public GameObject[] highWallPrefabs;

    /// <summary>
    /// Picks the prefab array for the shape and indexes it by the variant's integer value; a
    /// variant past the end falls back to index 0, e.g. variant 3 with two prefabs gives
    /// prefabs[0]. Shapes with no array return null.
    /// </summary>
    public GameObject GetPrefab(TerrainBlock.Shape shape, TerrainBlock.Variant variant)
    {
        GameObject[] prefabs;
        switch (shape)
        {
            case TerrainBlock.Shape.Wall:
                prefabs = wallPrefabs;
                break;
            case TerrainBlock.Shape.Ramp:
                prefabs = rampPrefabs;
                break;
            case TerrainBlock.Shape.NegativeRamp:
                prefabs = negativeRampPrefabs;
                break;
            case TerrainBlock.Shape.LowWall:
                prefabs = lowWallPrefabs;
                break;
            case TerrainBlock.Shape.HighWall:
                prefabs = highWallPrefabs;
                break;
            default:
                prefabs = null;
                break;
        }
        if (prefabs == null)
        {
            return null;
        }
        int i = (int)variant;
        if (i >= prefabs.Length)
        {
            i = 0;
        }
        return prefabs[i];
    }

    public virtual List<BlockComponent> DoWallAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        Cell3 pos = block.CellPos();
        List<BlockComponent> components = new List<BlockComponent>();
        components.Add(BlockComponent.Core());

        // A cap is used when nothing of this skin sits above or a negative ramp does; otherwise
        // the wall joins upward and uses the capless core.
        bool shouldUseCap = ShouldUseCap(pos, block.skinType, tdb);
        if (shouldUseCap)
        {
            components.Add(BlockComponent.Cap());
            components.Add(BlockComponent.CoreBelowCap());
        }
        else
        {
            components.Add(BlockComponent.WallJointVert(BlockComponent.Elevation.Above));
            components.Add(BlockComponent.CoreNoCap());
        }
        // Joints are added only toward North and East, so between two adjacent walls only one of
        // the pair adds the shared joint.
        TerrainBlock north = GetCompatibleNeighbor(pos.Neighbor(Dir.Flag.North), block.skinType, tdb);
        if (north != null && north.shape == TerrainBlock.Shape.Wall)
        {
            components.Add(BlockComponent.WallJointHorz(Dir.Flag.North));

            // The diagonal joint is added only for a capless wall, where the wall continues
            // upward.
            if (shouldUseCap == false)
            {
                components.Add(BlockComponent.WallJointDiagonal(Dir.Flag.North, BlockComponent.Elevation.Above));
            }
        }
        TerrainBlock east = GetCompatibleNeighbor(pos.Neighbor(Dir.Flag.East), block.skinType, tdb);
        if (east != null && east.shape == TerrainBlock.Shape.Wall)
        {
            components.Add(BlockComponent.WallJointHorz(Dir.Flag.East));

            if (shouldUseCap == false)
            {
                components.Add(BlockComponent.WallJointDiagonal(Dir.Flag.East, BlockComponent.Elevation.Above));
            }
        }
        return components;
    }

    /// <summary>
    /// Low walls always get a core and cap with no joints, whatever their neighbors.
    /// </summary>
    public virtual List<BlockComponent> DoLowWallAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        return new List<BlockComponent>()
        {
            BlockComponent.Core(),
            BlockComponent.Cap()
        };
    }

    public virtual List<BlockComponent> DoHighWallAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        List<BlockComponent> components = new List<BlockComponent>();
        components.Add(BlockComponent.Core());
        components.Add(BlockComponent.Cap());
        Cell3 pos = block.CellPos();
        foreach (Dir.Flag dir in Dir.All)
        {
            TerrainBlock target = GetCompatibleNeighbor(pos.Neighbor(dir), block.skinType, tdb);
            if (target == null) { continue; }
            // A high wall joins a same-skin wall on any side, a ramp whose direction is opposite
            // to that side, or a negative ramp whose direction matches that side.
            if (target.shape == TerrainBlock.Shape.Wall ||
                (target.shape == TerrainBlock.Shape.Ramp && target.GetDir() == Dir.Opposite(dir)) ||
                (target.shape == TerrainBlock.Shape.NegativeRamp && target.GetDir() == dir))
            {
                components.Add(BlockComponent.WallJointHorz(dir));
            }
        }
        return components;
    }

    public virtual List<BlockComponent> DoRampAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        Cell3 pos = block.CellPos();
        Dir.Flag dir = block.GetDir();
        List<BlockComponent> components = new List<BlockComponent>();
        components.Add(BlockComponent.Core());
        components.Add(BlockComponent.Cap());
        // North is turned into the ramp's frame to find the neighbor, while the joint itself is
        // tagged with the unturned North.
        Cell3 targetCell = pos.Neighbor(Dir.Reorient(Dir.Flag.North, dir));
        TerrainBlock target = GetCompatibleNeighbor(targetCell, block.skinType, tdb);
        if (target != null && target.skinType == block.skinType && target.shape == TerrainBlock.Shape.Wall)
        {
            components.Add(BlockComponent.WallJointHorz(Dir.Flag.North));
        }
        return components;
    }

    public virtual List<BlockComponent> DoNegativeRampAutotiling(TerrainBlock block, TerrainDb tdb)
    {
        Cell3 pos = block.CellPos();
        Dir.Flag dir = block.GetDir();
        List<BlockComponent> components = new List<BlockComponent>();
        components.Add(BlockComponent.Core());
        if (ShouldUseCap(pos, block.skinType, tdb))
        {
            components.Add(BlockComponent.Cap());
            components.Add(BlockComponent.CoreBelowCap());
        }
        else
        {
            components.Add(BlockComponent.WallJointVert(BlockComponent.Elevation.Above));
            components.Add(BlockComponent.CoreNoCap());
        }
        // Same as the ramp case, but looking toward the ramp's reoriented South.
        Cell3 targetCell = pos.Neighbor(Dir.Reorient(Dir.Flag.South, dir));
        TerrainBlock target = GetCompatibleNeighbor(targetCell, block.skinType, tdb);
        if (target != null && target.shape == TerrainBlock.Shape.Wall)
        {
            components.Add(BlockComponent.WallJointHorz(Dir.Flag.South));
        }
        return components;
    }

    /// <summary>
    /// Base emptiness is just an unoccupied cell; among the shown code only subclasses call it.
    /// </summary>
    protected virtual bool IsEmpty(Cell3 pos, TerrainDb tdb)
    {
        return tdb[pos] == null;
    }

    /// <summary>
    /// Only a block of the same skin above counts, so a different skin above still gives a cap.
    /// </summary>
    protected bool ShouldUseCap(Cell3 cell, BlockSkin.Type skinType, TerrainDb tdb)
    {
        TerrainBlock above = GetCompatibleNeighbor(cell + Vector3Int.up, skinType, tdb);
        return above == null || above.shape == TerrainBlock.Shape.NegativeRamp;
    }

    /// <summary>
    /// Returns null for an empty cell or a block of another skin, so callers treat both alike.
    /// </summary>
    private TerrainBlock GetCompatibleNeighbor(Cell3 pos, BlockSkin.Type skinType, TerrainDb tdb)
    {
        TerrainBlock neighbor = tdb[pos];
        if (neighbor == null || neighbor.skinType != skinType) return null;
        return neighbor;
    }
}
