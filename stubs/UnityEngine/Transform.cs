// Stand-in for Unity's Transform: the hierarchy with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;
        Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        internal static Transform Of(Object o) => o as Transform ?? (o as GameObject)?.transform ?? (o as Component)?.transform;

        public Vector3 localPosition { get => localPositionValue; set { localPositionValue = value; Changed(); } }
        public Quaternion localRotation { get => localRotationValue; set { localRotationValue = value; Changed(); } }
        public Vector3 localScale { get => localScaleValue; set { localScaleValue = value; Changed(); } }
        public Vector3 localEulerAngles { get => localRotationValue.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position {
            get => parentValue == null ? localPositionValue : parentValue.localToWorldMatrix.MultiplyPoint3x4(localPositionValue);
            set => localPosition = parentValue == null ? value : parentValue.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation {
            get => parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale {
            get {
                Vector3 p = parentValue == null ? Vector3.one : parentValue.lossyScale;
                return new Vector3(p.x * localScaleValue.x, p.y * localScaleValue.y, p.z * localScaleValue.z);
            }
        }

        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Matrix4x4 localToWorldMatrix {
            get {
                Matrix4x4 local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
                return parentValue == null ? local : parentValue.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public bool IsChildOf(Transform other) => this == other || (parentValue != null && parentValue.IsChildOf(other));

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays) {
            if (newParent == parentValue) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentRaw(newParent);
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                Vector3 p = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Div(scale.x, p.x), Div(scale.y, p.y), Div(scale.z, p.z));
            }
            if (gameObject.activeInHierarchy != wasActive) Loop.ActivationChanged(gameObject, !wasActive);
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;

        internal void SetParentRaw(Transform newParent) {
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            Changed();
        }

        /// <summary>Tells the physics stand-in which colliders may have moved.</summary>
        void Changed() => Physics.TransformChanged(this);

        internal void SetParentRawKeepingOrder(Transform newParent) => parentValue = newParent;

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void SetLocalPositionAndRotation(Vector3 p, Quaternion r) { localPositionValue = p; localRotation = r; }

        /// <summary>Finds a descendant by a path of child names, "a/b".</summary>
        public Transform Find(string path) {
            Transform current = this;
            foreach (string part in path.Split('/')) {
                Transform next = null;
                foreach (Transform c in current.children)
                    if (c.name == part && !c.destroyed) { next = c; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

        public void Rotate(Vector3 eulers) => Rotate(eulers.x, eulers.y, eulers.z);
        /// <summary>Rotates in local space, as Unity's default Space.Self.</summary>
        public void Rotate(float x, float y, float z) => localRotation = localRotationValue * Quaternion.Euler(x, y, z);
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotationValue * Quaternion.AngleAxis(angle, axis);
        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        internal IEnumerable<Transform> SelfAndDescendants() {
            yield return this;
            foreach (Transform c in new List<Transform>(children))
                foreach (Transform d in c.SelfAndDescendants()) yield return d;
        }

        public new T GetComponentInChildren<T>(bool includeInactive = false) {
            foreach (Transform t in SelfAndDescendants()) {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public new T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            List<T> found = new List<T>();
            foreach (Transform t in SelfAndDescendants())
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }
        /// <summary>
        /// Walks from this transform up through each parent and returns the first match without
        /// checking whether its GameObject is active, unlike Unity, where this overload skips
        /// inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>() {
            for (Transform t = this; t != null; t = t.parentValue) {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }
}
