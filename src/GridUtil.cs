/*
 * Helpers for the in-cell offset of a position, where each axis runs from 0 to 1: wrapping an
 * offset back into the cell, clamping or testing it against a margin band at the cell edges, and
 * checking a straight line across a floor layer.
 */
using System;
using UnityEngine;

public static class GridUtil
{
    public static Vector2 WrapSubCell(Vector2 v)
    {
        // Subtracting the floor of each component leaves values in [0, 1), so (1.3, -0.2) becomes
        // (0.3, 0.8).
        var difference = new Vector2(Mathf.Floor(v.x), Mathf.Floor(v.y));

        return v - difference;
    }

    public static float ClampToCellWithMargin(float f, float marginSize)
    {
        return Mathf.Clamp(f, marginSize, 1.0f - marginSize);
    }

    /// <summary>
    /// This caps only the upper side: with a margin of 0.2, 0.95 becomes 0.8, while 0.05 is
    /// unchanged.
    /// </summary>
    public static float ClampToHighMargin(float f, float marginSize)
    {
        return Math.Min(f, 1.0f - marginSize);
    }

    public static float ClampToLowMargin(float f, float marginSize)
    {
        return Math.Max(f, marginSize);
    }

    public static Vector2 ClampToCellWithMargin(Vector2 v, float marginSize)
    {
        return new Vector2(
            Mathf.Clamp(v.x, marginSize, 1.0f - marginSize), 
            Mathf.Clamp(v.y, marginSize, 1.0f - marginSize)
        );
    }

    public static bool ClearOfMargin(float f, float marginSize)
    {
        // Both bounds are inclusive, so with a margin of 0.2, exactly 0.2 or 0.8 counts as clear.
        return marginSize <= f && f <= 1.0f - marginSize;
    }

    public static bool ClearOfMargins(Vector2 v, float marginSize)
    {
        return ClearOfMargin(v.x, marginSize) && ClearOfMargin(v.y, marginSize);
    }

    /// <summary>
    /// From <paramref name="src"/> to <paramref name="dst"/> we check to see if any possible grid square that the
    /// user could move between has any blocks that would stop the user.
    /// </summary>
    public static bool HasStraightLinePath(Vector2 src, Vector2 dst, int floorHeight, TerrainDb tdb)
    {
        // A tile fails if it is not flat at floorHeight or anything occupies the cell above it,
        // and the first failure returns false.
        foreach (var tilePos in MathUtil.SegmentTiles(src, dst))
        {
            var cell = new Cell3(tilePos.x, floorHeight, tilePos.y);

            if (!tdb.IsFlat(cell))
                return false;

            if (tdb.Has(cell.up))
                return false;
        }

        return true;
    }
}
