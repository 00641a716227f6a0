/*
 * On Awake, adds a dropdown decal under each terrain block for every direction set in its
 * dropdowns bitmask. Each decal is rotated to face that direction.
 */
using UnityEngine;

public class SceneDecorator : MonoBehaviourSingleton<SceneDecorator> {
    void Awake() {
        AddDropdownDecals();
    }

    static void AddDropdownDecals() {
        var dropdownProto = GameManager.Get().prefabs.dropdownDecal;
        foreach (var tb in TerrainDb.Get().Objects()) {
            // A zero bitmask has no directions, so the block is skipped before its directions are
            // scanned.
            if (tb.dropdowns == 0) {
                continue;
            }
            var tbTransform = tb.transform;
            foreach (var dir in Dir.All) {
                if (Dir.AllFlagsEnabled(tb.dropdowns, dir)) {
                    var dropdown = Instantiate(dropdownProto, tbTransform);
                    // The world rotation is set, so the parent block's own rotation does not turn
                    // the decal.
                    dropdown.transform.rotation = Dir.ToRotation(dir);
                }
            }
        }
    }
}
