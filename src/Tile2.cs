/*
 * Represents a square on a 2D integer grid as a value type wrapping a Vector2Int, converting from
 * floating vectors by flooring and into 3D cells by supplying a height. Equality, hashing and
 * string formatting all pass through to the wrapped vector, so tiles compare by coordinates and
 * work as dictionary keys.
 */
using System.Runtime.CompilerServices;
using System;
using System.Numerics;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Drawing;
using UnityEngine.Rendering;
using Unity.Mathematics;
using Color = UnityEngine.Color;

public struct Tile2 : IEquatable<Tile2>, IFormattable {
    private Vector2Int _pos;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile2 FromVec2(Vector2 pos) => new Tile2 { _pos = Vector2Int.FloorToInt(pos) };

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile2 FromVec2Int(Vector2Int pos) => new Tile2 { _pos = pos };

    public static readonly Tile2 Zero = new Tile2(0, 0);
    
    public int x {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _pos.x;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => _pos.x = value;
    }
    
    public int y {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _pos.y;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => _pos.y = value;
    }
    
    /// <summary>
    /// Midpoint of the unit square, so tile (2, -1) has center (2.5, -0.5).
    /// </summary>
    public Vector2 center {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => new Vector2(x + 0.5f, y + 0.5f);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector2Int ToVector2Int() {
        return _pos;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector2 ToVector2() {
        return _pos;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Cell3 ToCell3(int yVal) {
        return new Cell3(_pos.x, yVal, _pos.y);
    }
    

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Tile2(int x, int y) {
        _pos = new Vector2Int(x, y);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2Int operator -(Tile2 a, Tile2 b) {
        return a._pos - b._pos;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile2 operator +(Vector2Int lhs, Tile2 rhs) {
        return new Tile2{_pos = lhs + rhs._pos};
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile2 operator +(Tile2 lhs, Vector2Int rhs) {
        return new Tile2{_pos = lhs._pos + rhs};
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(Tile2 lhs, Tile2 rhs) => lhs._pos == rhs._pos;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(Tile2 lhs, Tile2 rhs) => lhs._pos != rhs._pos;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Equals(object other) {
        // Boxed values of other types compare unequal instead of throwing.
        return other is Tile2 t && Equals(t);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string ToString(string format, IFormatProvider formatProvider) {
        return _pos.ToString(format, formatProvider);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override string ToString() {
        return _pos.ToString();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string ToString(string format) {
        return _pos.ToString(format);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode() {
        return _pos.GetHashCode();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(Tile2 other) => this == other;
}

public static class Tile2VectorExtensions {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile2 ToTile2(this Vector2 v) => Tile2.FromVec2(v);
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile2 ToTile2(this Vector2Int v) => Tile2.FromVec2Int(v);
    
    /// <summary>
    /// Floors the two components that ToXZ returns, the same way as FromVec2.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Tile2 ToTile2(this Vector3 v) => Tile2.FromVec2(v.ToXZ());
}
