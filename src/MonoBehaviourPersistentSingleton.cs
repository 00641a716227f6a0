/*
 * Keeps one instance of a component type across scene loads. The first copy to wake is cached and
 * marked DontDestroyOnLoad, and later copies destroy their whole GameObject. Get and TryGet fall
 * back to a scene search when nothing is cached, and OnDestroy clears the cache.
 */
using System;
using UnityEngine;

public class MonoBehaviourPersistentSingleton<T> : MonoBehaviour where T : MonoBehaviourPersistentSingleton<T>
{
    private static T _instance;

    /// <summary>
    /// Returns false and creates nothing when an instance is already cached. The new copy is not
    /// stored here, because its own Awake caches it.
    /// </summary>
    public static bool InitWithPrefab(GameObject prefab)
    {
        if (_instance != null)
        {
            return false;
        }

        var instance = GameObject.Instantiate(prefab);

        if (instance.GetComponent<T>() == null)
        {
            throw new Exception("prefab does not contain component of type " + typeof(T).Name);
        }

        return true;
    }

    /// <summary>
    /// Throws when no instance can be found, while TryGet reports the same case by returning false.
    /// </summary>
    public static T Get()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<T>();

            if (_instance == null)
            {
                throw new Exception("singleton instance of " + typeof(T).Name + " does not exist");
            }
        }

        return _instance;
    }

    public static bool TryGet(out T res)
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<T>();
        }

        res = _instance;

        return res != null;
    }

    /// <summary>
    /// Duplicates are destroyed here; the first instance is cached here, so a later copy finds it.
    /// </summary>
    protected virtual void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            _instance = (T)this;
            DontDestroyOnLoad(gameObject);
        }
    }

    protected virtual void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
