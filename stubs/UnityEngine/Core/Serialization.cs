// Stand-in for Unity's serialization, as used by Instantiate and the Resources loader. Serialized fields follow
// Unity: instance fields that are public or [SerializeField], not [NonSerialized], not readonly, on the type and its
// base types (the core classes Object/Component/Behaviour/MonoBehaviour/Transform/ScriptableObject excluded).
// Instantiate copies those fields deep (plain [Serializable] classes/structs, arrays, List<T>); for stand-in types
// (declared in this Stubs assembly) every non-readonly instance field is copied, since their state is "native".
// Delegates, dictionaries and other non-serializable values are not copied (the clone keeps its own initial value).
// UnityEngine.Object references that lead inside the cloned tree are pointed at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] flags are what Unity reads

namespace UnityEngine
{
    internal static class SerializedFields
    {
        internal static readonly Assembly StubAssembly = typeof(Object).Assembly;
        private static readonly HashSet<Type> CoreTypes = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform),
            typeof(ScriptableObject), typeof(GameObject), typeof(ValueType), typeof(object),
        };
        private static readonly Dictionary<(Type, bool), FieldInfo[]> Cache = new Dictionary<(Type, bool), FieldInfo[]>();

        /// <summary>Unity's serialized fields (clone = false), or the fields Instantiate copies (clone = true).</summary>
        internal static FieldInfo[] Of(Type type, bool clone)
        {
            if (Cache.TryGetValue((type, clone), out var found)) return found;
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && !CoreTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    bool stub = clone && t.Assembly == StubAssembly;
                    if (stub || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                }
            return Cache[(type, clone)] = list.ToArray();
        }

        /// <summary>Like Unity's serializer on a new object: null serialized strings, arrays, lists and plain
        /// [Serializable] class fields get empty values.</summary>
        internal static void FillDefaults(object obj, int depth = 0)
        {
            if (obj == null || depth > 7) return;
            foreach (var f in Of(obj.GetType(), false))
            {
                if (f.GetValue(obj) != null) continue;
                var t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
                         && (t.Attributes & TypeAttributes.Serializable) != 0 && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(t);
                    FillDefaults(value, depth + 1);
                }
                if (value != null) f.SetValue(obj, value);
            }
        }
    }

    /// <summary>Deep copy for Instantiate; map holds original -> clone for every object of the cloned tree.</summary>
    internal sealed class Cloner
    {
        private readonly Dictionary<Object, Object> _map;
        private readonly Dictionary<object, object> _seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

        private Cloner(Dictionary<Object, Object> map) { _map = map; }

        internal static Object Instantiate(Object original, Transform parent, Vector3 position, Quaternion rotation, bool keepLocal)
        {
            var srcRoot = original as GameObject ?? ((Component)original).go;
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(srcRoot, map);
            clone.name = srcRoot.name + "(Clone)";
            Transform ct = clone.transform;
            if (parent != null)
            {
                ct.parentT = parent;
                parent.children.Add(ct);
            }
            if (!keepLocal)
            {
                // The given position and rotation are stored as local values, so under a parent
                // they are offsets from that parent. Unity's Instantiate overload that takes a
                // position, rotation and parent places the clone at them in world space.
                ct.localPosition = position;
                ct.localRotation = rotation;
            }
            var cloner = new Cloner(map);
            var pairs = map.Where(p => p.Key is Component).ToArray();
            foreach (var (src, dst) in pairs) cloner.CopyFields(src, dst, src.GetType());
            foreach (var (_, dst) in pairs) (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            if (clone.activeInHierarchy) Engine.ActivateTree(clone);
            return map[original];
        }

        /// <summary>Instantiate of an object outside any GameObject (a ScriptableObject, TextAsset, ...).</summary>
        internal static Object CloneAsset(Object original)
        {
            var type = original.GetType();
            var copy = original is ScriptableObject ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
            new Cloner(new Dictionary<Object, Object> { [original] = copy }).CopyFields(original, copy, type);
            copy.name = original.name + "(Clone)";
            (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return copy;
        }

        // GameObjects and components of the copy, without messages and without field values yet.
        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, false) { layer = src.layer, tag = src.tag };
            g.activeSelfFlag = src.activeSelfFlag;
            map[src] = g;
            var st = src.transform;
            if (st.GetType() != typeof(Transform)) g.AddComponentInternal(st.GetType(), false, false);
            var gt = g.transform;
            gt.localPosition = st.localPosition;
            gt.localRotation = st.localRotation;
            gt.localScale = st.localScale;
            map[st] = gt;
            for (int i = 1; i < src.components.Count; i++)
            {
                var sc = src.components[i];
                var c = Engine.CreateComponent(sc.GetType(), g);
                g.components.Add(c);
                if (sc is Behaviour sb) ((Behaviour)c).SetEnabledSilently(sb.enabled);
                map[sc] = c;
            }
            foreach (var child in st.children)
            {
                var cc = CloneTree(child.go, map).transform;
                cc.parentT = gt;
                gt.children.Add(cc);
            }
            return g;
        }

        private void CopyFields(object src, object dst, Type type)
        {
            foreach (var f in SerializedFields.Of(type, true))
                if (TryCopy(f.GetValue(src), out var v)) f.SetValue(dst, v);
        }

        private bool TryCopy(object value, out object result)
        {
            result = value;
            switch (value)
            {
                // A null field stays null in the clone. Unity's serializer has no null for plain
                // [Serializable] class fields (outside [SerializeReference]), so there a cloned
                // object gets a fresh instance instead.
                case null: return true;
                case Object o:
                    result = _map.TryGetValue(o, out var mapped) ? mapped : o;
                    return true;
                case string _: return true;
                case Delegate _: return false;
            }
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(decimal)) return true;
            // Through _seen, two fields that point to the same plain object in the source point to
            // one shared copy in the clone, and cycles are kept. Unity's serializer (without
            // [SerializeReference]) does not keep shared references, so each field there gets its
            // own separate copy.
            if (!t.IsValueType && _seen.TryGetValue(value, out result)) return true;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                _seen[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    if (!TryCopy(array.GetValue(i), out var e)) return false;
                    copy.SetValue(e, i);
                }
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                _seen[value] = copy;
                foreach (var item in (IList)value)
                {
                    if (!TryCopy(item, out var e)) return false;
                    copy.Add(e);
                }
                result = copy;
                return true;
            }
            bool serializable = t.Assembly == SerializedFields.StubAssembly || (t.Attributes & TypeAttributes.Serializable) != 0;
            if (!serializable || t.Assembly == typeof(object).Assembly) return false;
            object obj = t.IsValueType ? RuntimeHelpers.GetObjectValue(value)
                : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            if (!t.IsValueType) _seen[value] = obj;
            CopyFields(value, obj, t);
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            result = obj;
            return true;
        }
    }

    /// <summary>Newtonsoft settings that read asset JSON the way Unity serializes (see Resources.cs for the format).</summary>
    internal static class AssetJson
    {
        /// <summary>Root of the prefab being populated, for {"$ref": ...} values.</summary>
        internal static GameObject currentPrefab;

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            Converters = { new ObjectRefConverter(), new NumericStructConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            // [SerializeReference]-style lists of a base class: an element names its own class by simple name.
            TypeNameHandling = TypeNameHandling.Auto,
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
            SerializationBinder = new SimpleNameBinder(),
        });

        private sealed class SimpleNameBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName != null) return base.BindToType(assemblyName, typeName);
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    var found = types.FirstOrDefault(t => t.Name == typeName || t.FullName == typeName);
                    if (found != null) return found;
                }
                return null;
            }
        }

        /// <summary>Sets the serialized fields of target from a JSON object, then OnAfterDeserialize.</summary>
        internal static void Populate(JObject fields, object target)
        {
            if (fields != null)
                using (var reader = fields.CreateReader())
                    Serializer.Populate(reader, target);
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();

        /// <summary>A UnityEngine.Object type by full name, or else by simple name, over all loaded assemblies
        /// (the game's assemblies first, then the stand-ins, then the rest).</summary>
        internal static Type ResolveType(string name)
        {
            if (TypeCache.TryGetValue(name, out var found)) return found;
            var stubName = SerializedFields.StubAssembly.GetName().Name;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .OrderBy(a => a.GetReferencedAssemblies().Any(r => r.Name == stubName) ? 0 : a == SerializedFields.StubAssembly ? 1 : 2)
                .ToArray();
            foreach (var a in assemblies)
            {
                found = a.GetType(name);
                if (found != null && typeof(Object).IsAssignableFrom(found)) break;
                found = null;
            }
            if (found == null)
                foreach (var a in assemblies)
                {
                    Type[] types;
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    found = types.FirstOrDefault(x => x.Name == name && !x.IsGenericTypeDefinition && typeof(Object).IsAssignableFrom(x));
                    if (found != null) break;
                }
            if (found != null) TypeCache[name] = found;
            return found;
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                SerializedFields.Of(objectType, false).GroupBy(f => f.Name).Select(g => (MemberInfo)g.First()).ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                // Nested plain objects (e.g. SceneRef); top-level targets get theirs in Populate.
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType) && !typeof(Object).IsAssignableFrom(objectType))
                    c.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                return c;
            }
        }

        /// <summary>UnityEngine.Object values: {"$res": "Resources/path"} or {"$ref": "child/path", "type": "Comp"}.</summary>
        private sealed class ObjectRefConverter : JsonConverter
        {
            public override bool CanWrite => false;
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.Null) return null;
                if (token is JObject o && o["$res"] != null)
                {
                    var path = (string)o["$res"];
                    var asset = Resources.Load(path, objectType);
                    if (asset == null) Debug.LogWarning($"asset JSON: no resource '{path}' for {objectType.Name}");
                    return asset;
                }
                if (token is JObject r && r["$ref"] != null && currentPrefab != null)
                {
                    var path = (string)r["$ref"];
                    var go = path == "" ? currentPrefab : currentPrefab.transform.Find(path)?.go;
                    var typeName = (string)r["type"];
                    var type = typeName != null ? ResolveType(typeName) : objectType;
                    object target = go == null || type == null ? null
                        : type == typeof(GameObject) || type == typeof(Object) ? go : go.GetComponent(type);
                    if (target == null) Debug.LogWarning($"asset JSON: unresolved reference '{path}' ({typeName ?? objectType.Name})");
                    return target;
                }
                Debug.LogWarning($"asset JSON: unsupported value for {objectType.Name}: {token.ToString(Formatting.None)}");
                return null;
            }
        }

        /// <summary>Math structs (Vector2/3/4, Int vectors, Quaternion, Color, ...) from [x, y, ...] or {"x": ...}.
        /// A Quaternion written with 3 numbers is Euler angles in degrees; a Color with 3 numbers has alpha 1.</summary>
        private sealed class NumericStructConverter : JsonConverter
        {
            private static readonly Dictionary<Type, FieldInfo[]> Fields = new Dictionary<Type, FieldInfo[]>();

            public override bool CanWrite => false;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

            public override bool CanConvert(Type t) => NumericFields(t) != null;

            private static FieldInfo[] NumericFields(Type t)
            {
                if (Fields.TryGetValue(t, out var f)) return f;
                if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Assembly == SerializedFields.StubAssembly && t.Namespace == "UnityEngine")
                {
                    f = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(x => x.MetadataToken).ToArray();
                    if (f.Length == 0 || f.Any(x => x.FieldType != typeof(float) && x.FieldType != typeof(int) && x.FieldType != typeof(double)))
                        f = null;
                }
                return Fields[t] = f;
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                var fields = NumericFields(objectType);
                object boxed = Activator.CreateInstance(objectType);
                if (token is JArray a)
                {
                    if (objectType == typeof(Quaternion) && a.Count == 3)
                        return Quaternion.Euler((float)a[0], (float)a[1], (float)a[2]);
                    for (int i = 0; i < fields.Length && i < a.Count; i++)
                        fields[i].SetValue(boxed, a[i].ToObject(fields[i].FieldType));
                    if (objectType == typeof(Color) && a.Count == 3) fields[3].SetValue(boxed, 1f);
                }
                else if (token is JObject o)
                {
                    foreach (var f in fields)
                        if (o.TryGetValue(f.Name, out var v)) f.SetValue(boxed, v.ToObject(f.FieldType));
                }
                return boxed;
            }
        }
    }
}
