// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and
// the attributes the scripts use. Instances live in the one scene that Loop runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        string objectName = "";
        internal bool destroyed;
        public virtual string name { get => objectName; set => objectName = value; }
        static int RuntimeHelpersId(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => RuntimeHelpersId(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Copies a plain asset (mesh, material); GameObjects and components copy their hierarchy.</summary>
        internal virtual Object CloneAsset() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object => (T)InstantiateObject(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)InstantiateObject(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
            T copy = (T)InstantiateObject(original, null, false, position, rotation);
            if (parent != null) Transform.Of(copy).SetParent(parent, true);
            return copy;
        }

        static Object InstantiateObject(Object original, Transform parent, bool worldPositionStays, Vector3? position = null, Quaternion? rotation = null) {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return original.CloneAsset();
            GameObject copy = Cloner.Clone(source, parent, worldPositionStays, position, rotation);
            if (original is GameObject) return copy;
            Component[] from = source.GetComponents<Component>();
            return copy.GetComponents<Component>()[Array.IndexOf(from, (Component)original)];
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) {
            if (obj is null || obj.destroyed) return;
            Loop.DestroyLater(obj, t);
        }
        public static void DestroyImmediate(Object obj) => Loop.DestroyNow(obj);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => Loop.FindObjects(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) {
            List<Object> found = Loop.FindObjects(type).ToList();
            Array array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) array.SetValue(found[i], i);
            return (Object[])array;
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;
        /// <summary>
        /// Any string can be stored as a tag here, while Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) {
            this.name = name;
            Loop.Register(this);
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            AddComponentInternal(transformType);
            foreach (Type t in components) if (t != transformType) AddComponent(t);
        }
        internal GameObject(string name, bool active) {
            this.name = name;
            activeSelfValue = active;
            Loop.Register(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            if (value == activeSelfValue || destroyed) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (activeInHierarchy != wasActive) Loop.ActivationChanged(this, activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) {
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            Component c = AddComponentInternal(type);
            SerializedFields.FillSerializable(c);
            if (activeInHierarchy) Loop.Awaken(c);
            return c;
        }
        /// <summary>Adding a RectTransform replaces the plain Transform, keeping its place in the hierarchy.</summary>
        Component ReplaceTransform(Type type) {
            Transform old = transform;
            if (old.GetType() == type) return old;
            Transform t = (Transform)Activator.CreateInstance(type, true);
            t.owner = this;
            components[0] = t;
            t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
            Transform parent = old.parent;
            if (parent != null) parent.children[parent.children.IndexOf(old)] = t;
            t.SetParentRawKeepingOrder(parent);
            foreach (Transform child in old) child.SetParentRaw(t);
            return t;
        }

        internal Component AddComponentInternal(Type type) {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            Loop.Register(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Finds an active object by name, or by path "a/b" from a root.</summary>
        public static GameObject Find(string name) {
            foreach (GameObject go in Loop.Objects()) {
                if (!go.activeInHierarchy) continue;
                if (name.Contains('/')) {
                    if (go.transform.parent == null && go.transform.Find(name.Substring(name.IndexOf('/') + 1)) is Transform t
                        && name.StartsWith(go.name + "/")) return t.gameObject;
                } else if (go.name == name) return go;
            }
            return null;
        }
    }

    public class Component : Object {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public string tag { get => owner.tag; set => owner.tag = value; }
        /// <summary>
        /// Any string is compared here, while Unity reports an error when the tag is not defined.
        /// </summary>
        public bool CompareTag(string t) => owner.tag == t;
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component {
        bool enabledValue = true;
        public bool enabled {
            get => enabledValue;
            set {
                if (enabledValue == value) return;
                enabledValue = value;
                if (owner != null && owner.activeInHierarchy && this is MonoBehaviour mb && mb.awoken)
                    Loop.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        [NonSerialized] internal bool awoken, started;
        public static void print(object message) => Debug.Log(message);
        public void Invoke(string methodName, float time) => Loop.AddInvoke(this, methodName, time);
        public void CancelInvoke() => Loop.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => Loop.CancelInvokes(this, methodName);
        public Coroutine StartCoroutine(IEnumerator routine) => Loop.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Loop.StopCoroutines(this);
    }

    public class ScriptableObject : Object {
        /// <summary>
        /// Only the constructor runs in this stub, while Unity's CreateInstance also calls Awake
        /// and OnEnable on the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public sealed class Coroutine {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> routines = new Stack<IEnumerator>();
        internal float resumeAt;
        internal int frame;
        internal bool stopped;
        internal bool done;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// The min and max arguments are dropped in this stub, while Unity keeps them in the
    /// attribute's min and max fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        internal readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    /// <summary>What Unity's serializer would see: which fields it copies and fills.</summary>
    static class SerializedFields {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;

        /// <summary>Fields Unity serializes; the stand-in's own types keep all their state.</summary>
        internal static FieldInfo[] Fields(Type type) {
            lock (fieldCache) {
                if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
                List<FieldInfo> fields = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (f.IsInitOnly || f.IsNotSerialized) continue;
                        bool ownType = t.Assembly == engine;
                        if (ownType || f.IsPublic || f.IsDefined(typeof(SerializeField))) {
                            if (ownType || Serializable(f.FieldType)) fields.Add(f);
                        }
                    }
                return fieldCache[type] = fields.ToArray();
            }
        }

        internal static bool Serializable(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Arrays of arrays, multidimensional arrays and lists of lists count as serializable
            // here when their innermost element does, while Unity's serializer does not serialize
            // such nested collections.
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsValueType ? t.Namespace == "UnityEngine" || t.IsSerializable : t.IsSerializable;
        }

        /// <summary>The inspector never leaves a serialized list, array or [Serializable] class null.</summary>
        internal static void FillSerializable(Component c) {
            foreach (FieldInfo f in Fields(c.GetType())) {
                if (f.DeclaringType.Assembly == engine || f.GetValue(c) != null) continue;
                Type t = f.FieldType;
                if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (t == typeof(string)) f.SetValue(c, "");
                else if (!typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null
                    && (t.IsSerializable || t.IsGenericType)) f.SetValue(c, Activator.CreateInstance(t));
            }
        }
    }

    /// <summary>Instantiate: copies a hierarchy and its components, pointing references inside the copy at the copy.</summary>
    static class Cloner {
        internal static GameObject Clone(GameObject source, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyObjects(source, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component from && from.GetType() != typeof(Transform)) CopyFields(from, pair.Value, map);
            Transform rt = root.transform, st = source.transform;
            if (position.HasValue) { rt.localPosition = position.Value; rt.localRotation = rotation.Value; }
            else { rt.localPosition = st.position; rt.localRotation = st.rotation; }
            rt.localScale = st.localScale;
            if (parent != null) rt.SetParent(parent, worldStays || position.HasValue);
            if (parent != null && !worldStays && !position.HasValue) {
                rt.localPosition = st.localPosition; rt.localRotation = st.localRotation;
            }
            if (root.activeInHierarchy) Loop.ActivationChanged(root, true);
            return root;
        }

        static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map) {
            GameObject copy = new GameObject(source.name, source.activeSelf) { tag = source.tag, layer = source.layer };
            map[source] = copy;
            foreach (Component c in source.components) {
                if (c.destroyed) continue;
                Component n = copy.AddComponentInternal(c.GetType());
                map[c] = n;
            }
            Transform st = source.transform, ct = copy.transform;
            ct.localPosition = st.localPosition; ct.localRotation = st.localRotation; ct.localScale = st.localScale;
            foreach (Transform child in st) {
                GameObject cc = CopyObjects(child.gameObject, map);
                cc.transform.SetParentRaw(ct);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
            foreach (FieldInfo f in SerializedFields.Fields(from.GetType()))
                if (f.DeclaringType != typeof(Transform)) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map) {
            switch (value) {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string: return value;
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    IList copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CopyValue(item, map));
                    return copy;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || typeof(Delegate).IsAssignableFrom(t)) return value;
            if (t.IsValueType && t.Namespace == "UnityEngine") return value;
            if (!SerializedFields.Serializable(t) && t.Assembly != typeof(Object).Assembly) return value;
            object clone = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            // Every field of a nested object is copied here, private unmarked ones included, with
            // only [NonSerialized] ones skipped, while Unity's Instantiate carries over just the
            // fields its serializer writes.
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsNotSerialized) f.SetValue(clone, CopyValue(f.GetValue(value), map));
            return clone;
        }
    }
}

namespace UnityEngine.Serialization {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
