/*
 * Serializable pair of a scene asset's GUID and path; the scene name is derived from the path, and
 * both serialization callbacks do nothing.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public struct SceneRef : ISerializationCallbackReceiver {
    public string assetGuid;
    public string assetPath;

    public readonly string GetSceneName() {
        return SceneAssetPathToName(assetPath);
    }

    /// <summary>
    /// Takes the last '/' segment and drops a trailing ".unity", e.g. "Assets/Levels/Intro.unity"
    /// gives "Intro".
    /// </summary>
    public static string SceneAssetPathToName(string assetPath) {
        return assetPath.Split("/").LastOrDefault()?.StripSuffix(".unity");
    }

    public void OnBeforeSerialize() {
    }

    public void OnAfterDeserialize() {
    }
}
