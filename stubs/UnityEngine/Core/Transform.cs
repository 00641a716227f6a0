// Stand-in for UnityEngine.Transform: local position/rotation/scale, the parent/child hierarchy, and world values
// computed through the parent chain (Unity's conventions: rotation applies to scaled local points).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => parentT == null ? _localPosition : parentT.TransformPoint(_localPosition);
            set => _localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? _localRotation : parentT.rotation * _localRotation;
            set => _localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Transform parent { get => parentT; set => SetParent(value, true); }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentT) return;
            for (var p = parent; p != null; p = p.parentT)
                if (p == this) return; // would make a cycle
            bool wasActive = go.activeInHierarchy;
            var scene = Root().go.ownScene;
            Vector3 wp = position, ws = LossyScale();
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            if (parent == null) go.ownScene = scene;
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = parent != null ? parent.LossyScale() : Vector3.one;
                _localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            // When activeness does not change, nothing further is called here. Unity also sends
            // OnTransformParentChanged to the moved object and OnTransformChildrenChanged to the
            // old and new parents.
            bool nowActive = go.activeInHierarchy;
            if (wasActive && !nowActive) Engine.DeactivateTree(go);
            else if (!wasActive && nowActive) Engine.ActivateTree(go);
        }

        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the List's ArgumentOutOfRangeException here, while Unity
        /// throws a UnityException reporting that the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        /// <summary>Direct child by name, or a '/'-separated path of child names; inactive children included.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children)
                    if (c.go.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = _localPosition + _localRotation * Vector3.Scale(_localScale, position);
            return parentT == null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = parentT == null ? position : parentT.InverseTransformPoint(position);
            var v = Quaternion.Inverse(_localRotation) * (p - _localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }

        public void LookAt(Vector3 worldPosition)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(dir, Vector3.up);
        }

        /// <summary>Moves by translation in this transform's own axes (Space.Self).</summary>
        public void Translate(Vector3 translation) => position = position + rotation * translation;

        internal Vector3 LossyScale() => parentT == null ? _localScale : Vector3.Scale(parentT.LossyScale(), _localScale);

        internal Transform Root()
        {
            var t = this;
            while (t.parentT != null) t = t.parentT;
            return t;
        }

        // Used when a Transform subtype (RectTransform) replaces the plain Transform of a GameObject.
        internal void CopyFrom(Transform old)
        {
            _localPosition = old._localPosition;
            _localRotation = old._localRotation;
            _localScale = old._localScale;
            parentT = old.parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.parentT = this;
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;
    }
}
