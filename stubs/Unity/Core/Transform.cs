// Stand-in for Unity's Transform and RectTransform (UnityEngine): local values, world values from the parent chain.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Transform also has eulerAngles, localEulerAngles, right, up, Translate, Rotate,
    /// LookAt, TransformVector and InverseTransformDirection, and this stub lacks them all.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set => _localRotation = value;
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        /// <summary>
        /// This is read-only here, while Unity's forward can also be set, which turns the transform
        /// to face the given direction.
        /// </summary>
        public Vector3 forward
        {
            get => rotation * Vector3.forward;
        }

        public Transform parent
        {
            get => _parent;
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t._parent != null)
                {
                    t = t._parent;
                }
                return t;
            }
        }

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t._parent)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
            }
            return false;
        }

        // Finds a descendant by a path of child names, e.g. "a/b/c".
        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var child in current._children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        /// <summary>
        /// Only this two-argument form exists here. Unity also has SetParent(parent), which keeps
        /// the world position, and a settable parent property that does the same. The parent
        /// property in this stub can only be read.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            SetParentQuietly(parent, worldPositionStays);
            if (_gameObject != null)
            {
                Lifecycle.Refresh(_gameObject);
            }
        }

        // Reparents without running messages (the cloner runs them once the copy is complete).
        internal void SetParentQuietly(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent))
            {
                return;
            }
            if (parent != null && parent.IsChildOf(this))
            {
                throw new InvalidOperationException("SetParent would make a transform its own ancestor.");
            }
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                _localScale = parent == null ? worldScale : DivideScale(worldScale, parent.lossyScale);
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var local = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = _parent == null ? point : _parent.InverseTransformPoint(point);
            return DivideScale(Quaternion.Inverse(_localRotation) * (local - _localPosition), _localScale);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            var local = _parent == null ? vector : _parent.InverseTransformVector(vector);
            return DivideScale(Quaternion.Inverse(_localRotation) * local, _localScale);
        }

        internal virtual void CopyValuesFrom(Transform source)
        {
            _localPosition = source._localPosition;
            _localRotation = source._localRotation;
            _localScale = source._localScale;
        }

        internal static Vector3 DivideScale(Vector3 v, Vector3 scale)
        {
            return new Vector3(
                scale.x == 0f ? 0f : v.x / scale.x,
                scale.y == 0f ? 0f : v.y / scale.y,
                scale.z == 0f ? 0f : v.z / scale.z);
        }
    }

    // UI layout values are only held (offsets are plain values, not derived from anchors and size).
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        internal override void CopyValuesFrom(Transform source)
        {
            base.CopyValuesFrom(source);
            if (source is RectTransform rect)
            {
                anchorMin = rect.anchorMin;
                anchorMax = rect.anchorMax;
                pivot = rect.pivot;
                anchoredPosition = rect.anchoredPosition;
                sizeDelta = rect.sizeDelta;
                offsetMin = rect.offsetMin;
                offsetMax = rect.offsetMax;
            }
        }
    }
}
