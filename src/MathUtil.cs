using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Angle constants in radians; Pi_1_4 is pi/4, Pi_1_2 is pi/2, Pi_3_2 is 3pi/2 and TwoPi is 2pi.
/// </summary>
public static class MathUtil {
    public const float Root2 = 1.41421356237f;
    public const float InverseRoot2 = 0.7071067811865475f;
    public const float Pi = 3.14159265358979f;
    public const float Pi_1_4 = 0.7853981634f;
    public const float Pi_1_2 = 1.5707963267949f;
    public const float Pi_3_2 = 4.71238898038469f;
    public const float TwoPi = 6.28318530717959f;

    /// <summary>
    /// The range is centered on pivot and closed at both ends, so pivot 10 with range 4 accepts
    /// values from 8 through 12.
    /// </summary>
    public static bool WithinRangeOf(this float v, float pivot, float range) {
        float half_range = 0.5f * range;
        return (pivot - half_range <= v && v <= pivot + half_range);
    }

    public static bool SegmentSegmentIntersection(Vector2 srcA, Vector2 dstA, Vector2 srcB, Vector2 dstB) {
        Vector2 doA = (dstA - srcA);
        Vector2 doB = (dstB - srcB);
        float cross = VecUtil.Vector2Cross(doA, doB);
        float cross2 = VecUtil.Vector2Cross(srcB-srcA, doA);
        // Parallel segments only touch when they are also collinear; in that case the answer falls
        // back to an overlap test of their bounding boxes.
        if (Mathf.Approximately(cross, 0)) {
            if (!Mathf.Approximately(cross2, 0)) {
                return false;
            }
            return Aabb2.Overlap(Aabb2.FromSegment(srcA, dstA), Aabb2.FromSegment(srcB, dstB));
        } else {
            // s and t are the parameters along A and B at the crossing point; both must lie in [0,
            // 1] for the crossing to sit on both segments.
            float s = VecUtil.Vector2Cross(srcB - srcA, doB) / cross;
            float t = cross2 / cross;
            return (0 <= t && t <= 1 && 0 <= s && s <= 1);
        }
    }

    /// <summary>
    /// Returns the crossing parameters, or null when the segments are parallel or do not reach each
    /// other. Unlike SegmentSegmentIntersection, collinear overlap gives null.
    /// </summary>
    public static (float t, float s)? SegmentSegmentCrossing(Vector2 srcA, Vector2 dstA, Vector2 srcB, Vector2 dstB) {
        Vector2 doA = (dstA - srcA);
        Vector2 doB = (dstB - srcB);
        float cross = VecUtil.Vector2Cross(doA, doB);
        float cross2 = VecUtil.Vector2Cross(srcB-srcA, doA);
        if (Mathf.Approximately(cross, 0)) {
            return null;
        } else {
            float s = VecUtil.Vector2Cross(srcB - srcA, doB) / cross;
            float t = cross2 / cross;
            if (0 <= t && t <= 1 && 0 <= s && s <= 1) {
                return (t, s);
            } else {
                return null;
            }
        }
    }

    public static bool ApproximatelyEquals(this Quaternion q1, Quaternion q2, float epsilon = 0.01f) {
        // |dot| treats q and -q as the same rotation, so the test never depends on the
        // quaternion's sign.
        float angle = 1 - Mathf.Abs(Quaternion.Dot(q1, q2));
        return angle < epsilon;
    }

    /// <summary>
    /// The absolute dot means opposite vectors also count as equal. With inputs that are not unit
    /// length, the result also depends on their lengths.
    /// </summary>
    public static bool ApproximatelyEquals(this Vector3 a, Vector3 b, float epsilon = 0.01f) {
        // `epsilon` is derived from `angle`:
        // ```
        // let angle = 1f - Vector3.Dot(a, b);
        // angle < epsilon
        // ```
        // The commonly used `epsilon` is `0.01`. Therefore,
        // the angle is interpreted as `8.11831...` degree
        // added/subtracted by the given values from the two vectors.
        return 1 - Mathf.Abs(Vector3.Dot(a, b)) < epsilon;
    }

    public static Vector3 WorldToViewportPointOrtho(Vector3 worldPos, Vector3 cameraPos, Quaternion cameraRot, float orthoSize, float aspect) {
        // The camera transform is inverted to bring the point into camera space. The ortho
        // half-height and aspect then map it to [-1, 1] before the shift to [0, 1].
        Matrix4x4 worldToCamera = Matrix4x4.TRS(cameraPos, cameraRot, Vector3.one);
        Vector4 camera = worldToCamera.inverse * new Vector4(worldPos.x, worldPos.y, worldPos.z, 1);
        Vector3 ndc = new Vector3(camera.x / (orthoSize * aspect), camera.y / orthoSize, camera.z);
        return new Vector3((ndc.x + 1) / 2, (ndc.y + 1) / 2, ndc.z);
    }

    public static bool SameSign(this float a, float b) {
        return Mathf.Sign(a) == Mathf.Sign(b);
    }

    /// <summary>
    /// Yields each grid tile the segment passes through, in order, from floor(src) to floor(dst),
    /// moving exactly one axis per step.
    /// </summary>
    public static IEnumerable<Vector2Int> SegmentTiles(Vector2 src, Vector2 dst) {
        // start with an iterator version of Bresenham's line algorithm, adapted from
        // https://stackoverflow.com/a/12914192
        Vector2 delta = dst - src;
        Vector2Int tile = Vector2Int.FloorToInt(src);
        Vector2Int dstTile = Vector2Int.FloorToInt(dst);
        // With zero delta on an axis the step is -1, but when both endpoints share a tile the loop
        // body never runs.
        int horzStep = delta.x > 0 ? 1 : -1;
        int vertStep = delta.y > 0 ? 1 : -1;
        yield return tile; // the first tile is always the starting tile
        while (tile != dstTile) {
            // horzIntersect is the line between (tile.x + 1) and (tile.x + 1) + 1
            // vertIntersect is the line between (tile.y + 1) and (tile.y + 1) + 1
            //  only if moving to the right do the +1 positions matter;
            //  otherwise the bounds are still tile.x and tile.y (since those are floor positions)
            int horzBound = delta.x > 0 ? (tile.x + 1) : tile.x;
            Vector2 horzIntersect1 = new Vector2(horzBound, tile.y);
            Vector2 horzIntersect2 = new Vector2(horzBound, tile.y + 1);
            // If the segment crosses the tile's exit edge on the x side, step horizontally;
            // otherwise step vertically. An exact corner crossing therefore takes the x step
            // first. A vertical segment never steps x, even when it lies on the edge itself.
            if (delta.x != 0 && SegmentSegmentIntersection(src, dst, horzIntersect1, horzIntersect2)) {
                tile.x += horzStep;
            } else {
                tile.y += vertStep;
            }
            yield return tile;
        }
    }

    // move angles into the range [-pi, pi)
    public static float NormalizeRad(float rad) {
        // C# % keeps the sign of the dividend, so the result is in (-2pi, 2pi) and one correction
        // brings it into range.
        rad %= TwoPi;
        if (rad < -Pi) {
            rad += TwoPi;
        } else if (rad >= Pi) {
            rad -= TwoPi;
        }
        return rad;
    }

    /// <summary>
    /// Signed shortest difference a - b in [-180, 180); for example DiffDeg(170, -170) gives -20.
    /// </summary>
    public static float DiffDeg(this float a, float b) {
        a = NormalizeDeg(a);
        b = NormalizeDeg(b);
        float diff = a - b;
        return NormalizeDeg(diff);
    }

    // move angles into the range [-180, 180)
    public static float NormalizeDeg(this float deg) {
        deg %= 360;
        if (deg < -180) {
            deg += 360;
        } else if (deg >= 180) {
            deg -= 360;
        }
        return deg;
    }

    // Move angles into the range [0, 360)
    public static float NormalizeDegPositive(float deg) {
        deg = NormalizeDeg(deg);
        if (deg < 0) {
            deg += 360;
        }
        return deg;
    }

    public static float LerpDeg(float a, float b, float t) {
        a = NormalizeDeg(a);
        b = NormalizeDeg(b);
        // When the two angles are more than 180 apart, both are moved into [0, 360) so the lerp
        // takes the short way round. For example, 170 to -170 lerps through 180 rather than
        // through 0.
        if (Mathf.Abs(a - b) > 180) {
            if (a < 0) {
                a += 360;
            }
            if (b < 0) {
                b += 360;
            }
        }
        return NormalizeDeg(Mathf.Lerp(a, b, t));
    }

    /// <summary>
    /// Returns the angles of the outermost corners of a rotated box as seen from `from`, one on
    /// each side of the direction to its center. Any side with no corner leaves its angle at 0.
    /// </summary>
    public static (float minRot, float tgtRot, float maxRot) GetAngularRangeRad(Vector2 from, Vector2 areaCenter, Vector2 areaExtents, float rotRad) {
        // compute the four corners of the target cell/entity
        Vector2[] corners = new Vector2[] {
            VecUtil.RotateAroundRad(areaCenter, areaCenter + areaExtents, rotRad),
            VecUtil.RotateAroundRad(areaCenter, areaCenter + areaExtents.FlipX(), rotRad),
            VecUtil.RotateAroundRad(areaCenter, areaCenter + areaExtents.FlipY(), rotRad),
            VecUtil.RotateAroundRad(areaCenter, areaCenter + areaExtents.FlipY().FlipX(), rotRad),
        };
        Vector2 tgtDir = (areaCenter - from).normalized;
        float tgtRot = NormalizeRad(VecUtil.RotRad(tgtDir));
        // We want to compute a minRot and maxRot,
        // which are the largest/smallest angle directions which are along the bounds of the coverage area.
        float minDelta = float.MinValue;
        float maxDelta = float.MinValue;
        float minRot = 0;
        float maxRot = 0;
        foreach (Vector2 pos in corners) {
            Vector2 posDir = pos - from;
            float posRot = NormalizeRad(VecUtil.RotRad(posDir));
            float delta = Mathf.Abs(DeltaAngleRad(posRot, tgtRot));
            float cross = VecUtil.Vector2Cross(tgtDir, posDir);
            // The sign of the cross product decides which side of the center line a corner lies
            // on; each side keeps its widest corner.
            if (cross > 0) {
                if (delta > minDelta) {
                    minDelta = delta;
                    minRot = posRot;
                }
            } else {
                if (delta > maxDelta) {
                    maxDelta = delta;
                    maxRot = posRot;
                }
            }
        }
        return (minRot, tgtRot, maxRot);
    }

    /// <summary>
    /// Tests whether an angle lies on the arc running from left to right in increasing angle,
    /// including the case where that arc wraps past pi.
    /// </summary>
    public static bool BetweenRad(float angleRad, float leftRad, float rightRad) {
        angleRad = NormalizeRad(angleRad);
        leftRad = NormalizeRad(leftRad);
        rightRad = NormalizeRad(rightRad);
        if (rightRad < leftRad) {
            rightRad += TwoPi;
        }
        if (angleRad < leftRad) {
            angleRad += TwoPi;
        }
        return (leftRad <= angleRad && angleRad <= rightRad);
    }

    /// <summary>
    /// Length of the arc from left to right in increasing angle, in [0, 2pi). Equal inputs give 0,
    /// not a full circle.
    /// </summary>
    public static float ArcSizeRad(float left, float right) {
        left = NormalizeRad(left);
        right = NormalizeRad(right);
        if (right < left) {
            right += TwoPi;
        }
        return right - left;
    }

    public static float InverseLerpArcRad(float left, float right, float v) {
        left = NormalizeRad(left);
        right = NormalizeRad(right);
        v = NormalizeRad(v);
        if (right < left) {
            right += TwoPi;
        }
        if (v < left) {
            v += TwoPi;
        }
        return Mathf.InverseLerp(left, right, v);
    }

    public static float LerpArcRad(float left, float right, float t) {
        left = NormalizeRad(left);
        right = NormalizeRad(right);
        if (right < left) {
            right += TwoPi;
        }
        return NormalizeRad(Mathf.Lerp(left, right, t));
    }

    public static float DeltaAngleRad(float a, float b) {
        // Signed shortest difference from a to b, in radians.
        return Mathf.DeltaAngle(a * Mathf.Rad2Deg, b * Mathf.Rad2Deg) * Mathf.Deg2Rad;
    }

    /// <summary>
    /// Mathf.Sign returns 1 for zero, so SignInt(0) is 1.
    /// </summary>
    public static int SignInt(float f) {
        return (int)Mathf.Sign(f);
    }

    public static float TwoSegmentLerp(float min, float mid, float max, float a) {
        // ensure that input 0 => min, 0.5 => mid, 1 => max
        // standard lerp would give input 0.5 => (mid + max) / 2
        if (a < 0.5f) {
            return Mathf.Lerp(min, mid, 2 * a);
        } else if (a > 0.5f) {
            return Mathf.Lerp(mid, max, 2 * a - 1);
        } else {
            return mid;
        }
    }

    public static float TwoSegmentInverseLerp(float min, float mid, float max, float val) {
        // ensure that val = min => 0, val = mid => 0.5, val = max => 1
        // standard inverse lerp would give: val = mid => (mid - min) / (max - min)
        if (val < mid) {
            return Mathf.InverseLerp(min, mid, val) * 0.5f;
        } else if (val > mid) {
            return 0.5f + Mathf.InverseLerp(mid, max, val) * 0.5f;
        } else {
            return 0.5f;
        }
    }

    /// <summary>
    /// Returns a value in [0, mod) for negative v as well, for example WrapInt(-1, 5) is 4. mod
    /// must be positive and nonzero.
    /// </summary>
    public static int WrapInt(this int v, int mod) {
        int zm = v % mod; // [-(mod-1), 0, mod-1]
        return (zm < 0) ? (mod + zm) : (zm);
    }

    public static int GCD(int a, int b) {
        while (a != 0 && b != 0) {
            if (a > b) {
                a %= b;
            } else {
                b %= a;
            }
        }
        // One operand is 0 at this point, so the OR yields the other one. GCD(0, 0) is 0.
        return a | b;
    }
}
