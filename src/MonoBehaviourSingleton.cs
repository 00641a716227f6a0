/*
 * Provides one instance per scene for a component type, found lazily with FindObjectOfType and
 * then cached. With noLookup set, only the cached value is returned. OnDestroy clears the cache so
 * the next Get searches again, and SetInstance lets subclasses assign it directly.
 */
using System;
using UnityEngine;

public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
{
    private static T _instance;

    public static T Get()
    {
        var res = TryGet();

        if (res == null)
        {
            throw new Exception("singleton instance of " + typeof(T).Name + " does not exist");
        }

        return res;
    }

    public static T TryGet(bool noLookup = false)
    {
        if (_instance != null)
        {
            return _instance;
        }

        if (noLookup)
        {
            return null;
        }

        _instance = FindObjectOfType<T>();

        if (_instance != null)
        {
            return _instance;
        }

        return null;
    }

    public static bool TryGet(out T res, bool noLookup = false)
    {
        if (_instance == null && !noLookup)
        {
            _instance = FindObjectOfType<T>();
        }

        res = _instance;

        return _instance != null;
    }

    protected virtual void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    protected static void SetInstance(T instance)
    {
        _instance = instance;
    }
}
