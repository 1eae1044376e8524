// Stand-in for Unity's player loop: the one scene's objects and the frame that the host steps
// (Awake, Start, FixedUpdate every 0.02 s of game time, Update, Invoke, coroutines, LateUpdate,
// Destroy at the end of the frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Loop {
        static List<GameObject> objects = new List<GameObject>();
        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static Dictionary<Type, List<Component>> byType = new Dictionary<Type, List<Component>>();
        static bool destroyedSome;
        static List<(MonoBehaviour target, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static float fixedAccumulator;
        /// <summary>While the scene is being built, Awake waits, as Unity wakes a loaded scene only once it is whole.</summary>
        static bool loading;

        /// <summary>Empties the scene and resets time, as loading a new scene would.</summary>
        public static void Reset() {
            objects = new List<GameObject>();
            behaviours = new List<MonoBehaviour>();
            byType = new Dictionary<Type, List<Component>>();
            invokes.Clear(); coroutines.Clear(); destroyQueue.Clear();
            fixedAccumulator = 0;
            loading = true;
            Time.Reset();
            Physics.Reset();
        }

        internal static void Register(GameObject go) => objects.Add(go);
        internal static void Register(Component c) {
            if (!byType.TryGetValue(c.GetType(), out List<Component> list)) byType[c.GetType()] = list = new List<Component>();
            list.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb); else Physics.Register(c);
        }
        internal static IEnumerable<GameObject> Objects() => objects.Where(o => !o.destroyed).ToList();

        /// <summary>Active objects of a type, components looked up through a registry by their type.</summary>
        internal static IEnumerable<Object> FindObjects(Type type) {
            if (type.IsAssignableFrom(typeof(GameObject))) {
                foreach (GameObject go in objects.ToList()) if (!go.destroyed && go.activeInHierarchy) yield return go;
                if (type == typeof(GameObject)) yield break;
            }
            foreach (KeyValuePair<Type, List<Component>> pair in byType.ToList()) {
                if (!type.IsAssignableFrom(pair.Key)) continue;
                foreach (Component c in pair.Value.ToList())
                    if (!c.destroyed && c.owner.activeInHierarchy) yield return c;
            }
        }

        static MethodInfo Method(Type type, string name) {
            lock (methodCache) {
                if (methodCache.TryGetValue((type, name), out MethodInfo m)) return m;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                return methodCache[(type, name)] = m;
            }
        }

        /// <summary>Calls a message by name; an exception is logged and the loop goes on.</summary>
        internal static void Call(Component target, string name, object arg = null) {
            MethodInfo m = Method(target.GetType(), name);
            if (m == null) return;
            try {
                object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Awaken(Component c) {
            if (loading) return;
            if (c is not MonoBehaviour mb || mb.awoken || c.destroyed) return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool active) {
            if (loading) return;
            foreach (Transform t in go.transform.SelfAndDescendants()) {
                if (active && !t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.gameObject.components.ToList()) {
                    if (c is not MonoBehaviour mb) continue;
                    if (active && !mb.awoken) Awaken(mb);
                    else if (mb.awoken && mb.enabled) Call(mb, active ? "OnEnable" : "OnDisable");
                }
            }
        }

        static bool Runs(MonoBehaviour mb) => !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy;

        static void RunStarts() {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.started && Runs(mb)) { mb.started = true; Call(mb, "Start"); }
        }

        static void Broadcast(string message) {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && Runs(mb)) Call(mb, message);
        }

        /// <summary>Runs one frame of dt seconds of real time.</summary>
        public static void Frame(float dt) {
            if (loading) {
                loading = false;
                foreach (MonoBehaviour mb in behaviours.ToList()) if (mb.gameObject.activeInHierarchy) Awaken(mb);
            }
            Time.BeginFrame(dt);
            RunStarts();
            // The accumulator takes dt times timeScale with no cap, so a single frame of 1 s at
            // timeScale 1 runs 50 FixedUpdate steps of 0.02 s; Unity limits how much fixed-step
            // time one frame may catch up by Time.maximumDeltaTime.
            fixedAccumulator += dt * Time.timeScale;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f) {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixedStep();
                Broadcast("FixedUpdate");
                Physics.Step();
                Time.EndFixedStep();
            }
            Time.EndFixedSteps();
            RunStarts();
            Broadcast("Update");
            RunInvokes();
            RunCoroutines();
            Broadcast("LateUpdate");
            RunDestroys();
            if (destroyedSome) {
                destroyedSome = false;
                behaviours.RemoveAll(b => b.destroyed);
                objects.RemoveAll(o => o.destroyed);
                foreach (List<Component> list in byType.Values) list.RemoveAll(c => c.destroyed);
            }
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time) => invokes.Add((mb, method, Time.time + time));
        internal static void CancelInvokes(MonoBehaviour mb, string method) =>
            invokes.RemoveAll(i => ReferenceEquals(i.target, mb) && (method == null || i.method == method));

        static void RunInvokes() {
            foreach (var due in invokes.Where(i => i.at <= Time.time).OrderBy(i => i.at).ToList()) {
                if (!invokes.Remove(due)) continue;
                if (!due.target.destroyed) Call(due.target, due.method);
            }
        }

        /// <summary>
        /// Runs the routine up to its first yield even when the owner's object is inactive; Unity
        /// refuses to start a coroutine on an inactive object and logs an error.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            Coroutine c = new Coroutine { owner = owner };
            c.routines.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour owner) {
            foreach (Coroutine c in coroutines) if (ReferenceEquals(c.owner, owner)) c.stopped = true;
        }

        static void Advance(Coroutine c) {
            c.frame = Time.frameCount;
            while (c.routines.Count > 0) {
                bool more;
                try { more = c.routines.Peek().MoveNext(); } catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more) { c.routines.Pop(); continue; }
                object current = c.routines.Peek().Current;
                // Only WaitForSeconds and nested enumerators are handled specially here. Any other
                // yielded value, including WaitForFixedUpdate, WaitForEndOfFrame or a Coroutine,
                // resumes on the next frame's coroutine pass. Unity instead waits for the next
                // fixed step, the end of the frame, or the end of that coroutine.
                if (current is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                else if (current is IEnumerator nested) { c.routines.Push(nested); continue; }
                else c.resumeAt = 0;
                return;
            }
            c.done = true;
        }

        static void RunCoroutines() {
            foreach (Coroutine c in coroutines.ToList()) {
                if (c.stopped || c.done || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                // A yield waits for a later frame, even when the coroutine started in this one.
                if (c.resumeAt > Time.time || c.frame == Time.frameCount) continue;
                Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void DestroyLater(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        static void RunDestroys() {
            foreach (var d in destroyQueue.Where(d => d.at <= Time.time).ToList()) {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj) {
            if (obj is null || obj.destroyed) return;
            destroyedSome = true;
            if (obj is GameObject go) {
                if (go.activeInHierarchy) foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>())
                    if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
                foreach (Transform t in go.transform.SelfAndDescendants().ToList()) {
                    foreach (Component c in t.gameObject.components) {
                        if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                        c.destroyed = true;
                    }
                    t.gameObject.destroyed = true;
                }
                go.transform.SetParentRaw(null);
            } else if (obj is Component c) {
                if (c is MonoBehaviour mb && mb.awoken) {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
                    Call(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            } else obj.destroyed = true;
        }
    }
}
