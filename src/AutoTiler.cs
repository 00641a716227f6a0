/*
 * Builds the directional variants of terrain tile pieces by cloning a prototype child object.
 * BlockComponent turns a piece type, with optional direction and elevation, into a child name.
 * EdgeUtil and JointUtil pass the name of a North-facing (or North–East) prototype, each variant's
 * name and that variant's Dir rotation to AutoTilerUtil.BackfillComponent. That method creates a
 * renamed, rotated copy under the same parent unless one already exists. AutoTiler itself only
 * caches its TerrainBlock and the TerrainDb.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(TerrainBlock))]
public class AutoTiler : MonoBehaviour {
    private TerrainBlock _block;
    private TerrainDb _tdb;

    /// <summary>
    /// Fetched lazily. Unity's bool test on _block also treats a destroyed component as missing, so
    /// it is looked up again.
    /// </summary>
    private TerrainBlock block {
        get {
            if (!_block) {
                _block = GetComponent<TerrainBlock>();
            }
            return _block;
        }
    }

    private TerrainDb tdb {
        get { return _tdb ? _tdb : _tdb = TerrainDb.Get(); }
    }

}

public static class AutoTilerUtil {
    /// <summary>
    /// Returns null and creates nothing when the parent has no child whose name starts with
    /// protoPrefix. Otherwise it returns the existing or newly made variant.
    /// </summary>
    public static GameObject BackfillComponent(GameObject parent, string protoPrefix, string newPrefix,
        Vector3 scale, Quaternion rot) {
        var proto = parent.FindChildWithNamePrefix(protoPrefix);
        if (proto == null) {
            return null;
        }
        return BackfillComponent(parent, proto, protoPrefix, newPrefix, scale, rot);
    }
    
    /// <summary>
    /// Requires a non-null proto. The target name is proto's name with protoPrefix replaced by
    /// newPrefix. If a child of that name is already found, it is returned untouched, so repeated
    /// backfills do not stack duplicates.
    /// </summary>
    public static GameObject BackfillComponent(GameObject parent, GameObject proto, string protoPrefix, string newPrefix,
        Vector3 scale, Quaternion rot) {
        var name = proto.name.ReplacePrefix( protoPrefix, newPrefix);
        var found = parent.FindChildByName(name);
        if (found) {
            return found;
        }
        // Instantiating under parent.transform keeps the prototype's local position, rotation and
        // scale as the starting point for the adjustments below.
        var go = UnityEngine.Object.Instantiate(proto, parent.transform);
        go.name = proto.name.ReplacePrefix(protoPrefix, newPrefix);
        var s = go.transform.localScale;
        go.transform.localScale = scale.Mul(s);
        var r = go.transform.localRotation;
        // rot multiplies from the left, so the prototype's own local rotation applies first and
        // rot then turns it in the parent's space. For example, a North prototype with
        // Dir.ToRotation(East) ends up facing as East.
        go.transform.localRotation = rot * r;
        return go;
    }
}

/// <summary>
/// A default instance has type Core and no direction or elevation, so its Name() is "Core".
/// </summary>
public struct BlockComponent {
    private enum Type {
        Core,
        CoreBelowCap,
        CoreNoCap,
        Cap,
        WallJoint,
        CoreSurrounded,
        ExternalEdgeCore,
        ExternalCornerCore,
        ExternalBridgeCore,
        ExternalPeninsulaCore,
        ExternalAllCore,
        ExternalRampBoth,
        ExternalRampLeft,
        ExternalRampRight,
    }

    public enum Elevation {
        Above,
        Below,
    }

    private Type _type;
    /// <summary>
    /// Only the corner and bridge factories set _secondaryDir. Name() writes it only when
    /// _primaryDir is also set.
    /// </summary>
    private Dir.Flag? _primaryDir;
    private Dir.Flag? _secondaryDir;
    private Elevation? _elevation;

    /// <summary>
    /// The name is the type name, plus an underscore and a suffix when a direction or elevation is
    /// set. For example, WallJointVert(Below) gives "WallJoint_B", and WallJointDiagonal(North,
    /// Above) gives "WallJoint_", then North's abbreviation, then "A".
    /// </summary>
    public string Name() {
        var result = _type.ToString();
        if (!_primaryDir.HasValue && !_elevation.HasValue) {
            return result;
        }
        result += "_";
        if (_primaryDir.HasValue) {
            result += Dir.ToAbbreviated(_primaryDir.Value);
            if (_secondaryDir.HasValue) {
                result += Dir.ToAbbreviated(_secondaryDir.Value);
            }
        }
        if (_elevation.HasValue) {
            result += _elevation switch {
                Elevation.Above => "A",
                Elevation.Below => "B",
                _ => throw Util.InvalidEnumValue(_elevation)
            };
        }
        return result;
    }

    public static BlockComponent Core() {
        return new BlockComponent { _type = Type.Core };
    }

    public static BlockComponent CoreBelowCap() {
        return new BlockComponent { _type = Type.CoreBelowCap };
    }

    public static BlockComponent CoreNoCap() {
        return new BlockComponent { _type = Type.CoreNoCap };
    }

    public static BlockComponent CoreSurrounded() {
        return new BlockComponent { _type = Type.CoreSurrounded };
    }

    public static BlockComponent Cap() {
        return new BlockComponent { _type = Type.Cap };
    }

    public static BlockComponent WallJointHorz(Dir.Flag dir) {
        return new BlockComponent { _type = Type.WallJoint, _primaryDir = dir };
    }

    public static BlockComponent WallJointVert(Elevation e) {
        return new BlockComponent { _type = Type.WallJoint, _elevation = e };
    }

    public static BlockComponent WallJointDiagonal(Dir.Flag dir, Elevation e) {
        return new BlockComponent { _type = Type.WallJoint, _primaryDir = dir, _elevation = e };
    }

    public static BlockComponent ExternalEdgeCore(Dir.Flag dir) {
        return new BlockComponent { _type = Type.ExternalEdgeCore, _primaryDir = dir };
    }

    public static BlockComponent ExternalPeninsulaCore(Dir.Flag dir) {
        return new BlockComponent { _type = Type.ExternalPeninsulaCore, _primaryDir = dir };
    }

    public static BlockComponent ExternalAllCore() {
        return new BlockComponent { _type = Type.ExternalAllCore };
    }

    /// <summary>
    /// The combined flags are split by Dir.CornerComponents. The two directions go into the name in
    /// primary-then-secondary order.
    /// </summary>
    public static BlockComponent ExternalCornerCore(Dir.Flag cornerFlags) {
        var (primary, secondary) = Dir.CornerComponents(cornerFlags);
        return new BlockComponent { _type = Type.ExternalCornerCore, _primaryDir = primary, _secondaryDir = secondary };
    }

    public static BlockComponent ExternalBridgeCore(Dir.Flag cornerFlags) {
        var (primary, secondary) = Dir.BridgeComponents(cornerFlags);
        return new BlockComponent { _type = Type.ExternalBridgeCore, _primaryDir = primary, _secondaryDir = secondary };
    }
    
    public static BlockComponent ExternalRampBoth() {
        return new BlockComponent { _type = Type.ExternalRampBoth };
    }
    
    public static BlockComponent ExternalRampLeft() {
        return new BlockComponent { _type = Type.ExternalRampLeft };
    }
    
    public static BlockComponent ExternalRampRight() {
        return new BlockComponent { _type = Type.ExternalRampRight };
    }
}

public static class EdgeUtil {
    public static void BackfillExternalEdgeCore(GameObject parent) {
        // Copies for South, East and West come from the North prototype, each with its own
        // rotation. The prototype is looked up on every call, and if it is absent nothing is
        // created.
        var prototype = BlockComponent.ExternalEdgeCore(Dir.Flag.North);
        foreach (var dir in new[] { Dir.Flag.South, Dir.Flag.East, Dir.Flag.West }) {
            AutoTilerUtil.BackfillComponent(
                parent, prototype.Name(), BlockComponent.ExternalEdgeCore(dir).Name(), Vector3.one, Dir.ToRotation(dir));
        }
    }
    
    public static void BackfillExternalCornerCore(GameObject parent) {
        var prototype = BlockComponent.ExternalCornerCore(Dir.Flag.North | Dir.Flag.East);
        var protoName = prototype.Name();
        // The prototype is looked up once, and the method returns early when it is missing.
        var go = parent.FindChildWithNamePrefix(protoName);
        if (go == null) {
            return;
        }

        foreach (var dir in new[] { Dir.Flag.South, Dir.Flag.East, Dir.Flag.West }) {
            // The prototype pairs North with East. Each copy pairs dir with RotateCW(dir) and is
            // turned by dir's rotation.
            var cwDir = Dir.RotateCW(dir);
            AutoTilerUtil.BackfillComponent(
                parent, go, protoName, BlockComponent.ExternalCornerCore(dir | cwDir).Name(), Vector3.one, Dir.ToRotation(dir));
        }
    }
    
    public static void BackfillExternalBridgeCore(GameObject parent) {
        var prototype = BlockComponent.ExternalBridgeCore(Dir.Flag.North | Dir.Flag.South);
        var protoName = prototype.Name();
        var go = parent.FindChildWithNamePrefix(protoName);
        if (go == null) {
            return;
        }

        // Only one copy is made: the West–East bridge, turned from the North–South prototype by
        // the East rotation.
        AutoTilerUtil.BackfillComponent(
            parent, go, protoName, BlockComponent.ExternalBridgeCore(Dir.Flag.West | Dir.Flag.East).Name(), Vector3.one, Dir.ToRotation(Dir.Flag.East));
    }
    
    public static void BackfillExternalPeninsulaCore(GameObject parent) {
        var prototype = BlockComponent.ExternalPeninsulaCore(Dir.Flag.North);
        foreach (var dir in new[] { Dir.Flag.South, Dir.Flag.East, Dir.Flag.West }) {
            AutoTilerUtil.BackfillComponent(
                parent, prototype.Name(), BlockComponent.ExternalPeninsulaCore(dir).Name(), Vector3.one, Dir.ToRotation(dir));
        }
    }
}

public static class JointUtil {
    /// <summary>
    /// Plain walls get only the East horizontal and East Above diagonal joints.
    /// BackfillWallJointForHighWall also adds West and South.
    /// </summary>
    public static void BackfillWallJointHorzForWall(GameObject parent) {
        AutoTilerUtil.BackfillComponent(
            parent, 
            BlockComponent.WallJointHorz(Dir.Flag.North).Name(),
            BlockComponent.WallJointHorz(Dir.Flag.East).Name(),
            Vector3.one,
            Dir.ToRotation(Dir.Flag.East));
    }
    
    public static void BackfillWallJointDiagonalForWall(GameObject parent) {
        AutoTilerUtil.BackfillComponent(
            parent, 
            BlockComponent.WallJointDiagonal(Dir.Flag.North, BlockComponent.Elevation.Above).Name(),
            BlockComponent.WallJointDiagonal(Dir.Flag.East, BlockComponent.Elevation.Above).Name(),
            Vector3.one,
            Dir.ToRotation(Dir.Flag.East));
    }

    public static void BackfillWallJointForHighWall(GameObject parent) {
        foreach (var dir in new [] { Dir.Flag.East, Dir.Flag.West, Dir.Flag.South}) {
            AutoTilerUtil.BackfillComponent(
                parent,
                BlockComponent.WallJointHorz(Dir.Flag.North).Name(),
                BlockComponent.WallJointHorz(dir).Name(),
                Vector3.one,
                Dir.ToRotation(dir));
        }
    }
}
