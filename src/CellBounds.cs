/*
 * Tests whether a cell lies in an inclusive box of cells; both min and max count as inside, and a
 * world point is floored first.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public struct CellBounds
{
    public Cell3 min;
    public Cell3 max;

    public bool Contains(Cell3 cell)
    {
        return min.x <= cell.x && cell.x <= max.x &&
               min.y <= cell.y && cell.y <= max.y &&
               min.z <= cell.z && cell.z <= max.z;
    }

    public bool Contains(Vector3 v)
    {
        return Contains(v.ToCell3());
    }
}
