/*
 * Vector2 helpers for 2D cross products, per-axis and two-segment interpolation, stepping toward a
 * target, axis conversion and rotation. Angles run clockwise from +Y, and `RotRad`, `FromRotDeg`
 * and `RotateRad` share that convention. `SerializableVector2` copies a `Vector2` into plain float
 * fields, and `VecUtilTest` feeds a table of inputs through the two-segment functions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class VecUtil {
    /// <summary>
    /// The z of the 3D cross product: positive when b is counterclockwise of a and zero when they
    /// are parallel; e.g. (1,0) x (0,1) = 1.
    /// </summary>
    public static float Vector2Cross(Vector2 a, Vector2 b) {
        return a.x * b.y - a.y * b.x;
    }

    public static float Manhattan(this Vector2 v) {
        return Math.Abs(v.x) + Math.Abs(v.y);
    }

    /// <summary>
    /// Each axis goes through `Mathf.InverseLerp`, which clamps to [0, 1] and gives 0 on an axis
    /// where a equals b.
    /// </summary>
    public static Vector2 InverseLerp(Vector2 a, Vector2 b, Vector2 val) {
        return new Vector2(Mathf.InverseLerp(a.x, b.x, val.x), Mathf.InverseLerp(a.y, b.y, val.y));
    }

    public static Vector2 TwoSegmentLerp(Vector2 min, Vector2 mid, Vector2 max, Vector2 t) {
        return new Vector2(MathUtil.TwoSegmentLerp(min.x, mid.x, max.x, t.x), MathUtil.TwoSegmentLerp(min.y, mid.y, max.y, t.y));
    }

    public static Vector2 TwoSegmentInverseLerp(Vector2 min, Vector2 mid, Vector2 max, Vector2 val) {
        return new Vector2(MathUtil.TwoSegmentInverseLerp(min.x, mid.x, max.x, val.x), MathUtil.TwoSegmentInverseLerp(min.y, mid.y, max.y, val.y));
    }

    /// <summary>
    /// From (0,0) to (3,4) with `maxDist` 10 this gives ((3,4), 5); with `maxDist` 2 it gives
    /// ((1.2,1.6), 0). Reaching the target returns `to` exactly and never divides by a zero
    /// magnitude.
    /// </summary>
    public static (Vector2 res, float remaining) Approach(this Vector2 from, Vector2 to, float maxDist) {
        Vector2 diff = to - from;
        float mag = diff.magnitude;
        if (mag <= maxDist) {
            return (to, maxDist - mag);
        } else {
            return (from + maxDist / mag * diff, 0);
        }
    }

    /// <summary>
    /// Returns -1 when `to` is counterclockwise of `from` and 1 when clockwise; an exactly zero
    /// cross, as with opposite or zero vectors, returns `onParallel`.
    /// </summary>
    public static float RotSign(this Vector2 from, Vector2 to, float onParallel = 1) {
        float cross = Vector2Cross(from, to);
        if (cross == 0) {
            return onParallel;
        }
        return -Mathf.Sign(cross);
    }

    public static Vector2Int FloorToInt(this Vector2 v) {
        return new Vector2Int(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y));
    }

    public static Vector3 XZToXYZ(this Vector2 v, float y = 0) {
        return new Vector3(v.x, y, v.y);
    }

    public static Vector3 XYToXYZ(this Vector2 v, float z = 0) {
        return new Vector3(v.x, v.y, z);
    }

    public static Vector2 OnlyX(this Vector2 v) {
        return new Vector2(v.x, 0);
    }

    public static Vector2 OnlyY(this Vector2 v) {
        return new Vector2(0, v.y);
    }

    public static Vector2 FlipX(this Vector2 v) {
        return new Vector2(-v.x, v.y);
    }

    public static Vector2 FlipY(this Vector2 v) {
        return new Vector2(v.x, -v.y);
    }

    public static Vector2 AddY(this Vector2 v, float dy) {
        return new Vector2(v.x, v.y + dy);
    }

    public static Vector2 Clamp(this Vector2 v, Vector2 min, Vector2 max) {
        return new Vector2(Mathf.Clamp(v.x, min.x, max.x), Mathf.Clamp(v.y, min.y, max.y));
    }

    /// <summary>
    /// `Vector2.Equals` compares components exactly, while Unity's `==` tolerates tiny differences.
    /// </summary>
    public static bool ExactlyEquals(this Vector2 a, Vector2 b) {
        return a.Equals(b);
    }

    /// <summary>
    /// (0,1) gives 0, (1,0) gives pi/2, (0,-1) gives pi and (-1,0) gives 3pi/2; results lie in
    /// [-pi/2, 3pi/2].
    /// </summary>
    public static float RotRad(this Vector2 v)
        => Mathf.Atan2(-v.y, v.x) + Mathf.PI / 2;

    public static float RotDeg(this Vector2 v)
        => Mathf.Rad2Deg * v.RotRad();

    /// <summary>
    /// Yaw about Y turns forward toward +X, so 0 gives (0,1) and 90 gives (1,0), the inverse of
    /// `RotDeg`.
    /// </summary>
    public static Vector2 FromRotDeg(this float rot)
        => (Quaternion.Euler(0, rot, 0) * Vector3.forward).ToXZ();

    /// <summary>
    /// Positive `rad` turns clockwise, e.g. (0,1) by pi/2 becomes (1,0).
    /// </summary>
    public static Vector2 RotateRad(this Vector2 offset, float rad) {
        rad *= -1; // undo unity computing all rotations as clockwise instead of counterclockwise
        return new Vector2(offset.x * Mathf.Cos(rad) - offset.y * Mathf.Sin(rad),
                           offset.x * Mathf.Sin(rad) + offset.y * Mathf.Cos(rad));
    }

    public static Vector2 RotateAroundRad(Vector2 center, Vector2 other, float rad) {
        Vector2 offset = other - center;
        return center + RotateRad(offset, rad);
    }

    [Serializable]
    public struct SerializableVector2 {
        public float x;
        public float y;
        public SerializableVector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public Vector2 ToVector2() {
            return new Vector2(x, y);
        }

        public static SerializableVector2 FromVector2(Vector2 v) {
            return new SerializableVector2(v.x, v.y);
        }
    }
}

public static class VecUtilTest {
    public static void TestVector2TwoSegmentLerp() {
        Vector2 min = new Vector2(1, 2);
        Vector2 mid = new Vector2(2, 3);
        Vector2 max = new Vector2(6, 7);
        // Each pair is an input t and its expected output; e.g. x = 0.75 maps to Lerp(2, 6, 0.5) =
        // 4.
        List<(Vector2 lerpIn, Vector2 lerpOut)> lerpPoss = new List<(Vector2 lerpIn, Vector2 lerpOut)>() {
            (new Vector2(0, 0), new Vector2(1, 2)),
            (new Vector2(0.25f, 0.25f), new Vector2(1.5f, 2.5f)),
            (new Vector2(0.5f, 0.5f), new Vector2(2, 3)),
            (new Vector2(0.75f, 0.75f), new Vector2(4, 5)),
            (new Vector2(1, 1), new Vector2(6, 7)),

            (new Vector2(0, 0.25f), new Vector2(1, 2.5f)),
            (new Vector2(0, 0.5f), new Vector2(1, 3)),
            (new Vector2(0, 0.75f), new Vector2(1, 5)),
            (new Vector2(0, 1), new Vector2(1, 7)),

            (new Vector2(0.25f, 0), new Vector2(1.5f, 2)),
            (new Vector2(0.5f, 0), new Vector2(2, 2)),
            (new Vector2(0.75f, 0), new Vector2(4, 2)),
            (new Vector2(1, 0), new Vector2(6, 2)),
        };

        foreach ((Vector2 lerpIn, Vector2 lerpOut) in lerpPoss) {
            Vector2 resOut = VecUtil.TwoSegmentLerp(min, mid, max, lerpIn);
            Vector2 resIn = VecUtil.TwoSegmentInverseLerp(min, mid, max, lerpOut);
        }
    }
}
