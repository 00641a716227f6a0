/*
 * Lists the block skin kinds and finds the child object named "Skin" under a block.
 */
using System;
using UnityEngine;

public static class BlockSkin {
    /// <summary>
    /// Members take their numbers from position, so inserting or removing one changes the numeric
    /// value of every later member.
    /// </summary>
    public enum Type {
        Default,
        DEPRECATED_Alabaster,
        DEPRECATED_Obsidian,
        DEPRECATED_Rock,
        DEPRECATED_Grass,
        DEPRECATED_Temple,
        DEPRECATED_Ground,
        DEPRECATED_Zion,
        DEPRECATED_Space,
        DEPRECATED_Tower,
        Marble,
        DEPRECATED_TanStone,
        DEPRECATED_GraniteBrick,
        DEPRECATED_ZionBrick,
        CappedCubesA,
        DEPRECATED_Concrete,
        Island,
        Polar,
        Stone,
        Facility,
        Lab,
    }

    public const string SkinObjectName = "Skin";

    public static GameObject FindSkinObject(GameObject parent) {
        // With a plain name, Transform.Find checks direct children only, and this returns null
        // when none matches.
        var skin = parent.transform.Find(SkinObjectName);
        return skin != null ? skin.gameObject : null;
    }
}
