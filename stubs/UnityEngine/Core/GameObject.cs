// Stand-in for UnityEngine.GameObject, Component and Behaviour: a GameObject holds its components (Transform
// first), its active state (OnEnable/OnDisable through the hierarchy), tag, layer and scene; components are found by
// type (classes or interfaces). Prefab assets are GameObjects with isAsset set: never active, never messaged.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isAsset;
        internal SceneData ownScene;

        /// <summary>
        /// Any layer number and any tag string are accepted here, whereas Unity rejects a layer
        /// outside 0 to 31 and throws for a tag that is not defined.
        /// </summary>
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            if (!asset)
            {
                ownScene = SceneManager.active;
                Engine.gameObjects.Add(this);
            }
            AddComponentInternal(typeof(Transform), false);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public Scene scene => new Scene(isAsset ? null : transform.Root().go.ownScene);

        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !isAsset && ActiveChain;
        internal bool ActiveChain => activeSelfFlag && (transform.parentT == null || transform.parentT.go.ActiveChain);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) Engine.ActivateTree(this);
            else Engine.DeactivateTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => AddComponentInternal(componentType, true);

        internal Component AddComponentInternal(Type type, bool messages, bool required = true)
        {
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError($"AddComponent: cannot add {type.Name} to {name}");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type) && components.Count > 0) return ReplaceTransform(type);
            if (required) AddRequired(type, messages);
            var c = Engine.CreateComponent(type, this);
            components.Add(c);
            if (messages && activeInHierarchy) Engine.ActivateComponent(c);
            return c;
        }

        /// <summary>Adds the concrete types named by [RequireComponent] on type that are missing.</summary>
        internal void AddRequired(Type type, bool messages)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && !rt.IsAbstract && !rt.IsInterface && GetComponent(rt) == null)
                        AddComponentInternal(rt, messages);
        }

        // A RectTransform (or other Transform subtype) takes the place of the plain Transform, keeping the hierarchy.
        private Transform ReplaceTransform(Type type)
        {
            var old = transform;
            if (type.IsInstanceOfType(old)) return old;
            var nt = (Transform)Engine.CreateComponent(type, this);
            nt.CopyFrom(old);
            components[0] = nt;
            old.destroyed = true;
            return nt;
        }

        internal Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        // Unity's parameterless forms: only GameObjects that are active (for prefab assets: active within the asset).
        internal bool ActiveForQuery => isAsset ? ActiveChain : activeInHierarchy;

        public T GetComponentInChildren<T>()
        {
            if (!ActiveForQuery) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.go.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            CollectInChildren(list);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list)
        {
            if (!ActiveForQuery) return;
            foreach (var c in components)
                if (c is T t) list.Add(t);
            foreach (var child in transform.children) child.go.CollectInChildren(list);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parentT)
            {
                if (!t.go.ActiveForQuery) continue;
                var found = t.go.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Calls methodName (public or private, 0 or 1 parameter) on every component that has it; nothing when inactive.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray())
                if (!c.destroyed) Engine.CallByName(c, methodName, value);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal Engine.Messages msgs;
        internal bool awoken, isOn, started;

        public Component() { go = Engine.constructingFor; }

        internal override string GetName() => go != null ? go.name : base.GetName();
        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.tag == tag;

        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null) => go.SendMessage(methodName, value);

        internal virtual bool IsEnabled => true;
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (destroyed || go == null || !go.activeInHierarchy || !awoken) return;
                if (value) Engine.ActivateComponent(this);
                else Engine.DeactivateComponent(this);
            }
        }

        internal void SetEnabledSilently(bool value) => _enabled = value;
        internal override bool IsEnabled => _enabled;
        public bool isActiveAndEnabled => _enabled && go != null && go.activeInHierarchy;
    }
}
