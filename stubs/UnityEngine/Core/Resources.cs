// Stand-in for UnityEngine.Resources: loads plain files from the folder "Resources" next to the running assembly
// (or $GAME_RESOURCES_DIR; $GAME_RESOURCES_OVERLAY, when set, is searched first). Load(path) matches the file path + any extension. Loaded assets are cached (the same
// object is returned on repeat loads until Engine.Reset). What a file becomes depends on the type asked for:
//  - TextAsset: the file's text.
//  - GameObject (or a component type: that component on the prefab root): a prefab, described in JSON below. It is an
//    inactive "asset" GameObject, in no scene, that never gets messages; Instantiate clones it into the scene.
//  - ScriptableObject subtypes: CreateInstance, then the serialized fields (public, or [SerializeField]) are set from
//    the JSON object in the file; OnAfterDeserialize runs when the type implements ISerializationCallbackReceiver.
//  - any other UnityEngine.Object type (Sprite, Material, AudioClip, ...): a blank instance named after the file (the
//    file may be empty; a JSON object in it populates the instance's serialized fields like a ScriptableObject).
//  - untyped (LoadAsync(path)): audio files -> AudioClip, images -> Texture2D, JSON with "components"/"children" ->
//    GameObject, JSON with "$type": "TypeName" -> that type, anything else -> TextAsset.
// Missing file -> null.
//
// Prefab JSON: one node per GameObject; every key is optional.
//   {"name": "GameManager", "active": true, "layer": 0, "tag": "Untagged",
//    "position": [0, 0, 0], "rotation": [0, 90, 0], "scale": [1, 1, 1],
//    "components": [
//      {"type": "GameManager", "enabled": true,
//       "fields": {"prefabs": {"$res": "Settings/PrefabList"},
//                  "screenFade": {"$ref": "Fade", "type": "ScreenFade"},
//                  "speed": 2.5, "offset": [0, 1, 0], "tint": {"r": 1, "g": 0, "b": 0, "a": 1}}}],
//    "children": [{"name": "Fade", "components": [{"type": "ScreenFade"}]}]}
// - position/rotation/scale are local (relative to the parent node); rotation is Euler degrees [x, y, z] or a
//   quaternion [x, y, z, w]. The root's name defaults to the file name, a child's to "GameObject".
// - "type" is a component type by simple or full name (game types live in the global namespace). "Transform" or
//   "RectTransform" entries address the object's transform (a RectTransform replaces the plain one).
//   [RequireComponent] types not listed are added after the listed ones.
// - "fields" go through Newtonsoft with Unity's field rules (public, or [SerializeField]; not [NonSerialized]):
//   numbers, strings, enums (name or number), nested [Serializable] objects, arrays and lists. Math structs take
//   [x, y, z(, w)] arrays or {"x": ...} objects (Color: [r, g, b(, a)]; Quaternion: 3 numbers = Euler degrees).
// - A UnityEngine.Object value is {"$res": "Other/Path"} (a Resources path; for a component-typed field, that
//   component on the loaded prefab's root) or {"$ref": "Child/Grandchild", "type": "Comp"}: a '/'-separated path of
//   child names from the prefab root ("" = the root); "type" picks a component on it; without "type" the field's
//   own type decides (GameObject -> the object, a component type -> that component on it). null for none.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>Loads at once; the request is already done.</summary>
        public static ResourceRequest LoadAsync(string path) =>
            new ResourceRequest { asset = Load(path, typeof(Object)), doneFrame = 0 };

        internal static void ResetState() => Cache.Clear();

        internal static Object Load(string path, Type type)
        {
            var file = FindFile(path);
            if (file == null) return null;
            var key = file + "|" + type.FullName;
            if (Cache.TryGetValue(key, out var cached) && cached) return cached;
            var asset = LoadFile(path, file, type);
            if (asset != null) Cache[key] = asset;
            return asset;
        }

        // A folder named by $GAME_RESOURCES_OVERLAY is searched first: a run's own assets (e.g. a BuildConfig) over the
        // shipped ones.
        private static string FindFile(string path)
        {
            var overlay = Environment.GetEnvironmentVariable("GAME_RESOURCES_OVERLAY");
            if (!string.IsNullOrEmpty(overlay) && FindFile(overlay, path) is string found) return found;
            var root = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(AppContext.BaseDirectory, "Resources");
            return FindFile(root, path);
        }

        private static string FindFile(string root, string path)
        {
            var rel = path.Replace('\\', '/').Trim('/');
            int slash = rel.LastIndexOf('/');
            var dir = slash < 0 ? root : Path.Combine(root, rel.Substring(0, slash));
            var stem = rel.Substring(slash + 1);
            if (!Directory.Exists(dir)) return null;
            string best = null;
            foreach (var f in Directory.GetFiles(dir))
            {
                var fn = Path.GetFileName(f);
                if (fn.EndsWith(".meta")) continue;
                if (!fn.Equals(stem, StringComparison.OrdinalIgnoreCase) && !fn.StartsWith(stem + ".", StringComparison.OrdinalIgnoreCase)) continue;
                if (best == null || fn.Length < Path.GetFileName(best).Length ||
                    (fn.Length == Path.GetFileName(best).Length && string.CompareOrdinal(fn, Path.GetFileName(best)) < 0))
                    best = f;
            }
            return best;
        }

        private static Object LoadFile(string path, string file, Type type)
        {
            var name = Path.GetFileName(path);
            var text = File.ReadAllText(file);
            JObject json = null;
            if (text.TrimStart().StartsWith("{"))
                try { json = JObject.Parse(text); }
                catch (Newtonsoft.Json.JsonException) { json = null; }
            var declared = (string)json?["$type"];
            var declaredType = declared != null ? AssetJson.ResolveType(declared) : null;
            if (declaredType != null && type.IsAssignableFrom(declaredType)) type = declaredType;
            else if (type == typeof(Object)) type = GuessType(file, json);

            if (typeof(TextAsset).IsAssignableFrom(type)) return new TextAsset(text) { name = name };
            if (type == typeof(GameObject))
                return json != null ? LoadPrefab(json, name) : null;
            if (typeof(Component).IsAssignableFrom(type))
                return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
            if (type.IsAbstract) return null;
            var asset = typeof(ScriptableObject).IsAssignableFrom(type)
                ? ScriptableObject.CreateInstance(type)
                : (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            if (json != null) AssetJson.Populate(json, asset);
            return asset;
        }

        private static Type GuessType(string file, JObject json)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".wav": case ".ogg": case ".mp3": case ".aif": case ".aiff":
                    return AssetJson.ResolveType("AudioClip") ?? typeof(TextAsset);
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd":
                    return AssetJson.ResolveType("Texture2D") ?? typeof(TextAsset);
            }
            if (json != null && (json["components"] != null || json["children"] != null)) return typeof(GameObject);
            return typeof(TextAsset);
        }

        private static GameObject LoadPrefab(JObject json, string name)
        {
            var fills = new List<(Component, JObject)>();
            var root = BuildNode(json, null, name, fills);
            var prev = AssetJson.currentPrefab;
            AssetJson.currentPrefab = root;
            try
            {
                foreach (var (c, fields) in fills) AssetJson.Populate(fields, c);
            }
            finally { AssetJson.currentPrefab = prev; }
            return root;
        }

        private static GameObject BuildNode(JObject node, Transform parent, string defaultName, List<(Component, JObject)> fills)
        {
            var go = new GameObject((string)node["name"] ?? defaultName, true)
            {
                layer = (int?)node["layer"] ?? 0,
                tag = (string)node["tag"] ?? "Untagged",
            };
            go.activeSelfFlag = (bool?)node["active"] ?? true;
            var t = go.transform;
            if (parent != null)
            {
                t.parentT = parent;
                parent.children.Add(t);
            }
            if (node["position"] is JArray p) t.localPosition = new Vector3((float)p[0], (float)p[1], (float)p[2]);
            if (node["rotation"] is JArray r)
                t.localRotation = r.Count == 4
                    ? new Quaternion((float)r[0], (float)r[1], (float)r[2], (float)r[3])
                    : Quaternion.Euler((float)r[0], (float)r[1], (float)r[2]);
            if (node["scale"] is JArray s) t.localScale = new Vector3((float)s[0], (float)s[1], (float)s[2]);

            var added = new List<Type>();
            if (node["components"] is JArray comps)
                foreach (JObject entry in comps)
                {
                    var typeName = (string)entry["type"];
                    var type = typeName != null ? AssetJson.ResolveType(typeName) : null;
                    if (type == null)
                    {
                        Debug.LogError($"prefab JSON: unknown component type '{typeName}' on '{go.name}'");
                        continue;
                    }
                    var c = go.AddComponentInternal(type, false, false);
                    if (c == null) continue;
                    if (entry["enabled"] != null && c is Behaviour b) b.SetEnabledSilently((bool)entry["enabled"]);
                    added.Add(type);
                    fills.Add((c, entry["fields"] as JObject));
                }
            foreach (var type in added) go.AddRequired(type, false);
            if (node["children"] is JArray children)
                foreach (JObject child in children) BuildNode(child, go.transform, "GameObject", fills); // t may have been replaced by a RectTransform
            return go;
        }
    }
}
