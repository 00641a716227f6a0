/*
 * Integer grid cell coordinates wrapped around a Vector3Int, with conversions to and from world
 * positions. World points become cells by flooring each axis, so a cell covers the unit cube from
 * its corner to one unit beyond, and center and SubPos work from that same corner. Equality,
 * hashing and string output all defer to the wrapped vector, which keeps them consistent with each
 * other. The extension class forwards Vector3 and Vector3Int to the two factory methods.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using UnityEngine;

/// <summary>
/// The <see cref="Cell3"/> struct represents 3-dimensional cell coordinates.
/// </summary>
public struct Cell3 : IEquatable<Cell3>, IFormattable
{
    /// <summary>
    /// Equal to default(Cell3), since an unset Vector3Int field is all zeros.
    /// </summary>
    public static readonly Cell3 Zero = new Cell3(0, 0, 0);

    private Vector3Int _pos;

    /*
     * ENUMERATORS & COMPOSITORS
     */
    #region Enumerators & Compositors
    public IEnumerable<Cell3> Neighbors()
    {
        // Walks a 3x3x3 block around the cell with dx outermost and dz innermost, so the first
        // result is (x-1, y-1, z-1) and the last is (x+1, y+1, z+1); 26 cells in all, produced
        // lazily.
        for (var dx = -1; dx <= 1; dx++)
        {
            for (var dy = -1; dy <= 1; dy++)
            {
                for (var dz = -1; dz <= 1; dz++)
                {
                    // Skipping the zero offset keeps the cell itself out of its own neighbors.
                    if (dx == 0 && dy == 0 && dz == 0) continue;
                    yield return new Cell3(x + dx, y + dy, z + dz);
                }
            }
        }
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Cell3 Neighbor(Dir.Flag dir)
    {
        return this + Dir.ToVec3Int(dir);
    }
    #endregion


    /*
     * NON-MUTATING ACCESSORS
     */
    #region Accessors

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static (Vector2, float) SubPos(Vector3 pos)
    {
        var cell = Cell3.FromVec3(pos);
        // Returns the position relative to the cell's minimum corner, split into horizontal (x, z)
        // and vertical y; e.g. (2.25, -0.5, 3.75) floors to cell (2, -1, 3) and gives ((0.25,
        // 0.75), 0.5).
        return (new Vector2(pos.x - cell.x, pos.z - cell.z), pos.y - cell.y);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Cell3 FromVec3(Vector3 pos)
    {
        // FloorToInt rounds toward negative infinity, so -0.1 maps to -1, not 0; truncating
        // instead would merge cells -1 and 0.
        return new Cell3 { _pos = Vector3Int.FloorToInt(pos) };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Cell3 FromVec3Int(Vector3Int pos)
    {
        return new Cell3 { _pos = pos };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3Int ToVector3Int()
    {
        return _pos;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3 ToVector3()
    {
        // The implicit conversion yields the minimum corner; use center for the middle of the
        // cell.
        return _pos;
    }

    #endregion


    /*
     * PROPERTIES
     */
    #region Properties
    public int x
    {
        // Setters change only the Cell3 value they are called on; copies held elsewhere keep the
        // old coordinate.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _pos.x;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => _pos.x = value;
    }

    public int y
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _pos.y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => _pos.y = value;
    }

    public int z
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _pos.z;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => _pos.z = value;
    }

    public Vector3 center
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => new Vector3(x + 0.5f, y + 0.5f, z + 0.5f);
    }

    public Cell3 up
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => new Cell3(x, y + 1, z);
    }

    public Cell3 down
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => new Cell3(x, y - 1, z);
    }
    #endregion


    /*
     * CONSTRUCTORS
     */
    #region Constructors
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Cell3(int x, int y, int z)
    {
        this._pos = new Vector3Int(x, y, z);
    }
    #endregion


    /*
     * OPERATOR OVERLOADS
     */
    #region Operator Overloads
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector3Int operator -(Cell3 a, Cell3 b)
    {
        // Yields the offset from b to a, so b + (a - b) == a.
        return a._pos - b._pos;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Cell3 operator +(Vector3Int lhs, Cell3 rhs)
    {
        return new Cell3 { _pos = lhs + rhs._pos };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Cell3 operator +(Cell3 lhs, Vector3Int rhs)
    {
        return new Cell3 { _pos = lhs._pos + rhs };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(Cell3 lhs, Cell3 rhs)
    {
        return lhs._pos == rhs._pos;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(Cell3 lhs, Cell3 rhs)
    {
        return lhs._pos != rhs._pos;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Equals(object other)
    {
        // A null or non-Cell3 argument fails the pattern and returns false.
        return other is Cell3 v && Equals(v);

    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string ToString(string format, IFormatProvider formatProvider)
    {
        return _pos.ToString(format, formatProvider);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override string ToString()
    {
        return _pos.ToString();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string ToString(string format)
    {
        return _pos.ToString(format);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode()
    {
        return _pos.GetHashCode();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(Cell3 other)
    {
        // Routing through == keeps IEquatable, object Equals and the operators in agreement, and
        // GetHashCode matches because it hashes the same field.
        return this == other;
    }
    #endregion
}

public static class Cell3VectorExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Cell3 ToCell3(this Vector3 v)
    {
        return Cell3.FromVec3(v);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Cell3 ToCell3(this Vector3Int v)
    {
        return Cell3.FromVec3Int(v);
    }
}
