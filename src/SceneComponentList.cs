/*
 * Generic per-scene singleton holding a plain list of items. Get finds an existing instance or
 * creates one on a new GameObject, while TryGet and TryRemove never create one, so removals during
 * teardown don't spawn a fresh list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SceneComponentList<T, TItem> : MonoBehaviour
    where T : SceneComponentList<T, TItem>
{
    public static T Get()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<T>();
            
            if (_instance == null)
            {
                var go = new GameObject();
                _instance = go.AddComponent<T>();
                // For DamageableList this names the object DamageableList_GlobalInstance.
                _instance.name = typeof(T).Name + "_GlobalInstance";
            }
        }

        return _instance;
    }

    public static bool TryGet(out T res)
    {
        res = _instance;
        return _instance != null;
    }

    public static void TryRemove(TItem obj)
    {
        if (_instance != null)
        {
            _instance.Remove(obj);
        }
    }

    private static T _instance;

    private readonly List<TItem> _items = new();

    public void Add(TItem obj)
    {
        _items.Add(obj);
    }

    public void Remove(TItem obj)
    {
        _items.Remove(obj);
    }

    public IEnumerable<TItem> Items()
    {
        return _items;
    }

    public int Count()
    {
        return _items.Count;
    }

    private void OnDestroy()
    {
        // Clearing the static lets the next Get find or create a new instance.
        _instance = null;
    }
}
