// Stand-in for UnityEngine.Object: instance ids, names, Unity's "fake null" (a destroyed object compares equal to
// null and converts to false), and the static Destroy / Instantiate / DontDestroyOnLoad / FindObjectOfType(s).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal int instanceId;
        internal bool destroyed;
        private string _name = "";

        public Object()
        {
            instanceId = ++Engine.nextId;
            Engine.objects.Add(this);
        }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value;

        public int GetInstanceID() => instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;

        private static bool IsNull(Object o) => (object)o == null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        /// <summary>Destroyed at the end of the current frame (OnDisable, then OnDestroy; children too).</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroyed at the end of the first frame whose scaled time reaches now + t.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.pendingDestroy.Add((obj, Time.timeD + Math.Max(0f, t)));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            go.transform.Root().go.ownScene = SceneManagement.SceneManager.ddol;
        }

        /// <summary>First live object of type T; components and GameObjects only when their GameObject is active.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in Engine.objects)
                if (o is T t && IsFindable(o)) return t;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Engine.objects)
                if (o is T t && IsFindable(o)) list.Add(t);
            return list.ToArray();
        }

        private static bool IsFindable(Object o)
        {
            if (o.destroyed) return false;
            if (o is Component c) return c.go != null && c.go.activeInHierarchy;
            if (o is GameObject g) return g.activeInHierarchy;
            return true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            CheckOriginal(original);
            var t = (original as Component)?.transform ?? (original as GameObject)?.transform;
            if (t == null) return (T)Cloner.CloneAsset(original);
            return (T)Cloner.Instantiate(original, null, t.position, t.rotation, false);
        }

        /// <summary>The clone keeps the original's local position/rotation/scale, relative to parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            CheckOriginal(original);
            return (T)Cloner.Instantiate(original, parent, default, default, true);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            CheckOriginal(original);
            return (T)Cloner.Instantiate(original, null, position, rotation, false);
        }

        private static void CheckOriginal(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        }
    }
}
