/*
 * Converts the four compass directions between flag, vector, rotation, angle and letter forms,
 * with North as +Z in 3D and +Y in 2D. Flag is a bitmask, so one value can hold several sides, as
 * OrthogonalSides, Enumerate and the corner and bridge splitters use. Most conversions accept only
 * a single direction, some also None, and throw on a combined mask. All lists the single
 * directions in N, S, W, E order, and Enumerate and RandomDir depend on that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Dir
{
    [Flags]
    public enum Flag { None = 0, North = 1, South = 2, West = 4, East = 8 }

    public static readonly Flag[] All = { Flag.North, Flag.South, Flag.West, Flag.East };

    /// <summary>
    /// In each ramp normal the up component has the same size as one horizontal component, and the
    /// horizontal sign flips between opposite facings: South uses +Z, North uses −Z.
    /// </summary>
    private static readonly Vector3 rampNormalSouth = new(0f, MathUtil.InverseRoot2, MathUtil.InverseRoot2);
    private static readonly Vector3 rampNormalNorth = new(0f, MathUtil.InverseRoot2, -MathUtil.InverseRoot2);
    private static readonly Vector3 rampNormalWest = new(MathUtil.InverseRoot2, MathUtil.InverseRoot2, 0f);
    private static readonly Vector3 rampNormalEast = new(-MathUtil.InverseRoot2, MathUtil.InverseRoot2, 0f);

    /// <summary>
    /// Yaw about Y. Rotating Vector3.forward by each gives that direction's ToVec3 vector; for
    /// example, RotE at 90° turns +Z into +X.
    /// </summary>
    private static readonly Quaternion RotN = Quaternion.identity;
    private static readonly Quaternion RotE = Quaternion.Euler(0, 90, 0);
    private static readonly Quaternion RotS = Quaternion.Euler(0, 180, 0);
    private static readonly Quaternion RotW = Quaternion.Euler(0, 270, 0);

    /// <summary>
    /// True when every bit of flagOrFlags is set, so passing None is always true.
    /// </summary>
    public static bool AllFlagsEnabled(this Flag bitmask, Flag flagOrFlags) => (bitmask & flagOrFlags) == flagOrFlags;

    /// <summary>
    /// True when at least one bit overlaps, so passing None is always false.
    /// </summary>
    public static bool AnyFlagEnabled(Flag bitmask, Flag flagOrFlags) => (bitmask & flagOrFlags) != Flag.None;

    /// <summary>
    /// None maps to zero, but a combined mask such as North|West reaches the throw rather than
    /// giving a diagonal.
    /// </summary>
    public static Vector3 ToVec3(Flag df) => df switch
    {
        Flag.None => Vector3.zero,
        Flag.North => Vector3.forward,
        Flag.South => Vector3.back,
        Flag.West => Vector3.left,
        Flag.East => Vector3.right,
        _ => throw new Exception($"invalid flag {df}; make sure you're passing actual enum values and not a bitmask"),
    };

    public static Vector3Int ToVec3Int(Flag df) => df switch
    {
        Flag.None => Vector3Int.zero,
        Flag.North => Vector3Int.forward,
        Flag.South => Vector3Int.back,
        Flag.West => Vector3Int.left,
        Flag.East => Vector3Int.right,
        _ => throw new Exception($"invalid flag {df}; make sure you're passing actual enum values and not a bitmask"),
    };

    public static Vector2 ToVec2(Flag df) => df switch
    {
        Flag.None => Vector2.zero,
        Flag.North => Vector2.up,
        Flag.South => Vector2.down,
        Flag.West => Vector2.left,
        Flag.East => Vector2.right,
        _ => throw new Exception($"invalid flag {df}; make sure you're passing actual enum values and not a bitmask"),
    };

    public static Flag Opposite(Flag df) => df switch
    {
        Flag.North => Flag.South,
        Flag.South => Flag.North,
        Flag.West => Flag.East,
        Flag.East => Flag.West,
        _ => throw new Exception($"invalid flag {df}; make sure you're passing actual enum values and not a bitmask"),
    };

    /// <summary>
    /// Returns a two-bit mask; for example, North gives West|East. Pass it to Enumerate to get the
    /// sides one at a time.
    /// </summary>
    public static Flag OrthogonalSides(Flag df) =>
        df switch
        {
            Flag.North => Flag.West | Flag.East,
            Flag.South => Flag.West | Flag.East,
            Flag.West => Flag.North | Flag.South,
            Flag.East => Flag.North | Flag.South,
            _ => throw new Exception($"invalid flag {df}; make sure you're passing actual enum values and not a bitmask")
        };

    /// <summary>
    /// Lazily filters All, so the output order is N, S, W, E whatever the bit order: East|North
    /// yields North then East, and None yields nothing.
    /// </summary>
    public static IEnumerable<Flag> Enumerate(Flag df)
    {
        return All.Where(d => AllFlagsEnabled(df, d));
    }

    /// <summary>
    /// The integer Random.Range excludes its upper bound, so each of the four entries has an equal
    /// chance.
    /// </summary>
    public static Flag RandomDir() => All[UnityEngine.Random.Range(0, All.Length)];

    public static Quaternion ToRotation(Flag df) => df switch
    {
        Flag.North => RotN,
        Flag.South => RotS,
        Flag.West => RotW,
        Flag.East => RotE,
        _ => throw new Exception($"invalid flag {df}; make sure you're passing actual enum values and not a bitmask"),
    };

    public static Flag RotateCW(Flag df) => df switch
    {
        Flag.North => Flag.East,
        Flag.East => Flag.South,
        Flag.South => Flag.West,
        Flag.West => Flag.North,
        _ => throw new Exception($"invalid flag {df}; make sure you're passing actual enum values and not a bitmask"),
    };

    /// <summary>
    /// Reversing a clockwise turn gives a counter-clockwise turn, for example North → East → West.
    /// </summary>
    public static Flag RotateCCW(Flag df)
    {
        return Opposite(RotateCW(df));
    }

    public static string ToAbbreviated(Flag df) => df switch
    {
        Flag.North => "N",
        Flag.East => "E",
        Flag.South => "S",
        Flag.West => "W",
        _ => throw new Exception($"invalid flag {df}; make sure you're passing actual enum values and not a bitmask"),
    };

    /// <summary>
    /// Tests the four yaw constants with a tolerance of 0.01 in N, S, W, E order, and returns null
    /// when none match.
    /// </summary>
    public static Flag? FromRotation(Quaternion rot)
    {
        const float tol = 0.01f;
        if (rot.ApproximatelyEquals(RotN, tol)) return Flag.North;
        if (rot.ApproximatelyEquals(RotS, tol)) return Flag.South;
        if (rot.ApproximatelyEquals(RotW, tol)) return Flag.West;
        if (rot.ApproximatelyEquals(RotE, tol)) return Flag.East;
        return null;
    }

    public static Flag MustFromRotation(Quaternion rot)
    {
        var maybe = FromRotation(rot);
        if (maybe == null)
        {
            throw new Exception($"could not derive direction from rotation {rot}");
        }
        return maybe.Value;
    }

    /// <summary>
    /// Re-expresses dir after turning the frame so that effectiveNorth lands on North. With
    /// effectiveNorth East, East → North, North → West, West → South and South → East; with South
    /// every direction flips; with North dir is unchanged. None in either slot throws.
    /// </summary>
    public static Flag Reorient(Flag dir, Flag effectiveNorth) => (dir, effectiveNorth) switch
    {
        (Flag.North, Flag.North) => Flag.North,
        (Flag.North, Flag.South) => Flag.South,
        (Flag.North, Flag.West) => Flag.East,
        (Flag.North, Flag.East) => Flag.West,

        (Flag.South, Flag.North) => Flag.South,
        (Flag.South, Flag.South) => Flag.North,
        (Flag.South, Flag.West) => Flag.West,
        (Flag.South, Flag.East) => Flag.East,

        (Flag.West, Flag.North) => Flag.West,
        (Flag.West, Flag.South) => Flag.East,
        (Flag.West, Flag.West) => Flag.North,
        (Flag.West, Flag.East) => Flag.South,

        (Flag.East, Flag.North) => Flag.East,
        (Flag.East, Flag.South) => Flag.West,
        (Flag.East, Flag.West) => Flag.South,
        (Flag.East, Flag.East) => Flag.North,

        _ => throw new Exception($"invalid direction pair ({dir}, {effectiveNorth})"),
    };

    /// <summary>
    /// Accepts only one North/South bit plus one West/East bit, and returns the North/South part
    /// first. Opposite pairs, single flags and None all throw.
    /// </summary>
    public static (Flag, Flag) CornerComponents(Flag cornerFlags) => cornerFlags switch
    {
        Flag.North | Flag.West => (Flag.North, Flag.West),
        Flag.North | Flag.East => (Flag.North, Flag.East),
        Flag.South | Flag.West => (Flag.South, Flag.West),
        Flag.South | Flag.East => (Flag.South, Flag.East),
        _ => throw new Exception($"invalid corner flag {cornerFlags}")
    };

    /// <summary>
    /// Accepts only the two straight-through pairs; West|East comes back as (East, West).
    /// </summary>
    public static (Flag, Flag) BridgeComponents(Flag cornerFlags) => cornerFlags switch
    {
        Flag.North | Flag.South => (Flag.North, Flag.South),
        Flag.West | Flag.East => (Flag.East, Flag.West),
        _ => throw new Exception($"invalid corner flag {cornerFlags}")
    };

    public static Vector3 RampFacingToNormal(Flag dir) => dir switch
    {
        Flag.South => rampNormalSouth,
        Flag.North => rampNormalNorth,
        Flag.West => rampNormalWest,
        Flag.East => rampNormalEast,
        _ => throw Util.InvalidEnumValue(dir)
    };

    /// <summary>
    /// Checks North (π/2), West (π), South (3π/2) and then East (0) in that order, so when
    /// tolerances overlap the earlier direction wins.
    /// </summary>
    public static bool TryFromVec(Vector2 v, float toleranceRads, out Flag res)
    {
        // Atan2 returns a value in (−π, π], and negative values are shifted into [0, 2π). For
        // example, (0, −1) gives −π/2, which becomes 3π/2, which is South. A zero vector gives 0
        // and so counts as East.
        var rad = Mathf.Atan2(v.y, v.x);
        if (rad < 0)
        {
            rad += MathUtil.TwoPi;
        }

        if (MathUtil.WithinRangeOf(rad, Mathf.PI / 2, toleranceRads))
        {
            res = Flag.North;
            return true;
        }

        if (MathUtil.WithinRangeOf(rad, Mathf.PI, toleranceRads))
        {
            res = Flag.West;
            return true;
        }

        if (MathUtil.WithinRangeOf(rad, Mathf.PI * 3 / 2, toleranceRads))
        {
            res = Flag.South;
            return true;
        }

        // East straddles the 0 and 2pi wrap, so both ends are checked, each with half the range as above.
        if (rad >= MathUtil.TwoPi - toleranceRads / 2 || rad <= toleranceRads / 2)
        {
            res = Flag.East;
            return true;
        }

        res = Flag.None;
        return false;
    }

    /// <summary>
    /// Angles here run counter-clockwise from North: 0 is North, 90 West, 180 South and 270 East.
    /// ToRotation's yaw turns the other way, with 90° meaning East.
    /// </summary>
    public static bool TryFromAngleDeg(float angleDeg, float toleranceDeg, out Flag res)
    {
        angleDeg = MathUtil.NormalizeDegPositive(angleDeg);

        // The check is inclusive, so with a tolerance of 45 an angle exactly between two
        // directions goes to whichever is tested first.
        if (Mathf.Abs(MathUtil.DiffDeg(0, angleDeg)) <= toleranceDeg)
        {
            res = Flag.North;
            return true;
        }

        if (Mathf.Abs(MathUtil.DiffDeg(90, angleDeg)) <= toleranceDeg)
        {
            res = Flag.West;
            return true;
        }

        if (Mathf.Abs(MathUtil.DiffDeg(180, angleDeg)) <= toleranceDeg)
        {
            res = Flag.South;
            return true;
        }

        if (Mathf.Abs(MathUtil.DiffDeg(270, angleDeg)) <= toleranceDeg)
        {
            res = Flag.East;
            return true;
        }

        res = Flag.None;
        return false;
    }
}
