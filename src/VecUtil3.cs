/*
 * Extension helpers in the same partial `VecUtil` for `Vector3`, `Vector2Int` and `Vector3Int`.
 * They convert between 2D and 3D, replace or offset one component, do per-component arithmetic,
 * test tolerance and direction, and map 2D ground motion onto a slope.
 */
using System;
using UnityEngine;

public static partial class VecUtil {
    public static int Manhattan(this Vector2Int v) {
        return Math.Abs(v.x) + Math.Abs(v.y);
    }

    public static Vector2 ToXY(this Vector3 v) {
        return new Vector2(v.x, v.y);
    }

    public static Vector2 ToXZ(this Vector3 v) {
        return new Vector2(v.x, v.z);
    }

    public static Vector3 WithY(this Vector3 v, float y) {
        return new Vector3(v.x, y, v.z);
    }

    public static Vector3 WithZ(this Vector3 v, float z) {
        return new Vector3(v.x, v.y, z);
    }

    public static Vector3 AddX(this Vector3 v, float dx) {
        return new Vector3(v.x + dx, v.y, v.z);
    }

    public static Vector3 AddY(this Vector3 v, float dy) {
        return new Vector3(v.x, v.y + dy, v.z);
    }

    public static Vector3 AddZ(this Vector3 v, float dz) {
        return new Vector3(v.x, v.y, v.z + dz);
    }

    /// <summary>
    /// E.g. (3,0,0) with 2 gives (5,0,0) and with -5 gives (-2,0,0); a zero vector stays zero.
    /// </summary>
    public static Vector3 AddMagnitude(this Vector3 v, float magAdjust) {
        return v + v.normalized * magAdjust;
    }

    public static bool ApproximatelyEquals(this Vector3 a, Vector3 b) {
        // The tolerance is 1e-5 on the distance, as for Unity's Vector3 ==, so vectors that differ
        // only by rounding pass. This differs from the dot-based overload in MathUtil.
        return (a - b).sqrMagnitude <= 1e-5f * 1e-5f;
    }

    /// <summary>
    /// Only direction counts: the dot must exceed 0.99, about 8.1 degrees. Unlike `MathUtil`'s dot
    /// test, opposite vectors fail, and a zero vector fails too.
    /// </summary>
    public static bool SameDirAs(this Vector3 a, Vector3 b, float epsilon = 0.01f) {
        return 1 - Vector3.Dot(a.normalized, b.normalized) < epsilon;
    }

    public static Vector3 OnlyX(this Vector3 v) {
        return new Vector3(v.x, 0, 0);
    }

    public static Vector3 OnlyZ(this Vector3 v) {
        return new Vector3(0, 0, v.z);
    }

    /// <summary>
    /// `a` is a struct copy, so the caller's vector is untouched.
    /// </summary>
    public static Vector3 Mul(this Vector3 a, Vector3 b) {
        a.x *= b.x;
        a.y *= b.y;
        a.z *= b.z;
        return a;
    }

    public static Vector3 Div(this Vector3 a, Vector3 b) {
        a.x /= b.x;
        a.y /= b.y;
        a.z /= b.z;
        return a;
    }

    public static string FormatPrecise(this Vector3 v, int decimals = 8) {
        return $"({Util.FormatFloat(v.x, decimals)}, {Util.FormatFloat(v.y, decimals)}, {Util.FormatFloat(v.z, decimals)})";
    }

    public static Vector3 Floor(this Vector3 v) {
        return new Vector3(Mathf.Floor(v.x), Mathf.Floor(v.y), Mathf.Floor(v.z));
    }

    public static Vector3 Plus(Vector3 v, float f) {
        v.x += f;
        v.y += f;
        v.z += f;
        return v;
    }

    public static Vector3 Vec3ToGroundPlane(this Vector3 v) {
        return new Vector3(v.x, 0.0f, v.z);
    }

    /// <summary>
    /// Maps motion x to X and y to Z, then keeps its length along the plane with the given normal.
    /// Crossing with up gives a flat tangent, and crossing the normal with it gives the in-plane
    /// direction. With normal up, motion (0,1) gives (0,0,1).
    /// </summary>
    public static Vector3 GroundMotionToPlane(Vector2 motion, Vector3 normal) {
        Vector3 toRightTangent = Vector3.Cross(new Vector3(motion.x, 0, motion.y), Vector3.up);
        Vector3 alongSlope = Vector3.Cross(normal, toRightTangent);
        return motion.magnitude * alongSlope.normalized;
    }

    public static int Manhattan(this Vector3Int v) {
        return Math.Abs(v.x) + Math.Abs(v.y) + Math.Abs(v.z);
    }

    public static Vector2Int ToXZ(this Vector3Int v) {
        return new Vector2Int(v.x, v.z);
    }
}
