/*
 * Indexes scene objects by the grid cell of their position, one object per cell, and finds
 * BlockMap components among the active scene's root objects so a map can be looked up by its
 * BlockMapType.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class BlockMap : MonoBehaviour {
    public BlockMapType type;

    /// <summary>
    /// Keyed by cell and filled only through Add, so a map starts empty.
    /// </summary>
    readonly Dictionary<Cell3, GameObject> _db = new Dictionary<Cell3, GameObject>();

    public void Add(GameObject obj) {
        // A second object at the same cell replaces the first rather than throwing.
        _db[obj.transform.position.ToCell3()] = obj;
    }

    public GameObject Get(Cell3 position) {
        // Gives null for an empty cell.
        return _db.TryGetValue(position, out var result) ? result : null;
    }

    public bool Has(Cell3 position) {
        return _db.ContainsKey(position);
    }

    public static BlockMap Create(GameObject prefab, BlockMapType type) {
        // The copy is placed at the world origin with no rotation, whatever the prefab's own
        // transform.
        var instance = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        var blockMap = instance.GetComponent<BlockMap>();
        if (blockMap == null) {
            throw new System.Exception($"prefab {prefab.name} has no BlockMap component");
        }

        instance.name = $"Block Map - {type}";
        blockMap.type = type;
        return blockMap;
    }

    public static List<BlockMap> GetAll() {
        var result = new List<BlockMap>();
        var scene = SceneManager.GetActiveScene();
        // Only root objects are checked, so a BlockMap on a child object is not returned.
        foreach (var root in scene.GetRootGameObjects()) {
            if (root.TryGetComponent<BlockMap>(out var map)) {
                result.Add(map);
            }
        }

        return result;
    }

    public static BlockMap GetForType(BlockMapType t) {
        // List.Find gives the first match in root order, or null when no map has that type.
        return GetAll().Find(m => m.type == t);
    }
}

public enum BlockMapType {
    Entrance,
}
