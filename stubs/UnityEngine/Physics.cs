// Stand-in for Unity's physics module (PhysX): Physics.Raycast, Box/Sphere/Capsule/Mesh colliders,
// CharacterController, Rigidbody, triggers and Bounds. Plain kinematics: bodies fall and stop on
// the ground below, nothing is pushed apart. As in Unity (autoSyncTransforms off) queries see the
// poses synced at the fixed step; new and changed colliders, and the ones that move, are brought
// up to date at each query. A big scene's still colliders are rechecked an eighth per step, unless
// Transform reports its changes (TransformChanged).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public struct RaycastHit {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public struct Bounds {
        Vector3 c, e;
        public Bounds(Vector3 center, Vector3 size) { c = center; e = size * 0.5f; }
        public Vector3 center { get => c; set => c = value; }
        public Vector3 extents { get => e; set => e = value; }
        public Vector3 size { get => e * 2f; set => e = value * 0.5f; }
        public Vector3 min { get => c - e; set => SetMinMax(value, max); }
        public Vector3 max { get => c + e; set => SetMinMax(min, value); }
        public void SetMinMax(Vector3 min, Vector3 max) { e = (max - min) * 0.5f; c = min + e; }
        public bool Contains(Vector3 p) => p.x >= c.x - e.x && p.x <= c.x + e.x && p.y >= c.y - e.y && p.y <= c.y + e.y
            && p.z >= c.z - e.z && p.z <= c.z + e.z;
        public bool Intersects(Bounds b) => Physics.Overlap(min, max, b.min, b.max);
        public void Encapsulate(Vector3 p) => SetMinMax(Physics.Min(min, p), Physics.Max(max, p));
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
        public void Expand(float amount) => e += Vector3.one * (amount * 0.5f);
        public override string ToString() => "Center: " + c + ", Extents: " + e;
    }

    public static class Physics {
        public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;
        /// <summary>When true every query first brings all colliders up to date.</summary>
        public static bool autoSyncTransforms;

        // Colliders by index with their world boxes. Still ones sit in a grid over X-Z; moving, wide
        // and newly synced ones ("loose", until the grid is rebuilt) are checked one by one.
        static List<Collider> colliders = new List<Collider>(), fresh = new List<Collider>(), moving = new List<Collider>(),
            loose = new List<Collider>(), wides = new List<Collider>();
        static List<Rigidbody> bodies = new List<Rigidbody>();
        internal static int bodyAdds;
        static List<AI.NavMeshAgent> agents = new List<AI.NavMeshAgent>();
        static Dictionary<long, (Collider a, Collider b)> contacts = new Dictionary<long, (Collider, Collider)>();
        static Vector3[] mins = new Vector3[256], maxs = new Vector3[256];
        static bool[] triggerAt = new bool[256];
        static int[] stamp = new int[256], gridStart = { 0, 0 }, gridItems = new int[0];
        static int nextId, query, sweep, gnx = 1, gnz = 1;
        internal static int steps;
        static float gx0, gz0;
        static bool gridDirty, hooked;
        static HashSet<Transform> changed = new HashSet<Transform>(ReferenceEqualityComparer.Instance);
        const float Cell = 16f;

        internal static void Reset() {
            foreach (Collider c in colliders) c.index = -1;
            colliders = new List<Collider>(); fresh = new List<Collider>(); moving = new List<Collider>();
            loose = new List<Collider>(); wides = new List<Collider>();
            bodies = new List<Rigidbody>(); agents = new List<AI.NavMeshAgent>();
            contacts = new Dictionary<long, (Collider, Collider)>();
            gridStart = new[] { 0, 0 }; gridItems = new int[0]; gnx = gnz = 1;
            changed.Clear();
        }

        internal static void Register(Component c) {
            switch (c) {
                case Collider col:
                    col.id = ++nextId;
                    col.index = colliders.Count;
                    colliders.Add(col);
                    if (mins.Length < colliders.Count) {
                        int size = mins.Length * 2;
                        Array.Resize(ref mins, size); Array.Resize(ref maxs, size); Array.Resize(ref triggerAt, size); Array.Resize(ref stamp, size);
                    }
                    Store(col.index, Vector3.one * float.MaxValue, Vector3.one * float.MinValue, false);
                    col.Changed();
                    break;
                case Rigidbody rb: bodies.Add(rb); bodyAdds++; break;
                case AI.NavMeshAgent agent: agents.Add(agent); break;
            }
        }
        internal static void MarkFresh(Collider c) { if (!c.inFresh) { c.inFresh = true; fresh.Add(c); } }
        internal static void Store(int i, Vector3 min, Vector3 max, bool trigger) { if (i >= 0) { mins[i] = min; maxs[i] = max; triggerAt[i] = trigger; } }
        /// <summary>Marks a collider as one that moves: it is brought up to date at every query from now on.</summary>
        internal static void Moved(Collider c) {
            c.movedAt = steps;
            if (!c.moves && !c.destroyed) { c.moves = true; moving.Add(c); gridDirty = true; }
        }

        /// <summary>Transform calls this when its local pose or parent changes; then only colliders under changed transforms are checked.</summary>
        internal static void TransformChanged(Transform t) { hooked = true; changed.Add(t); }

        /// <summary>Brings every collider's world pose up to date.</summary>
        public static void SyncTransforms() => Sync(true);

        /// <summary>Before each step: new, changed and moving colliders; the still ones are checked under the
        /// transforms reported changed, or else all of them in a small scene and an eighth in turn in a big one.</summary>
        static void Sync(bool all) {
            if (!all) steps++;
            if (all || steps % 50 == 0) {
                // Destroyed colliders leave holes that queries skip; they are packed out now and then.
                int w = 0;
                for (int i = 0; i < colliders.Count; i++) {
                    Collider c = colliders[i];
                    if (c.destroyed) { c.index = -1; gridDirty = true; continue; }
                    if (i != w) { colliders[w] = c; Store(w, mins[i], maxs[i], triggerAt[i]); c.index = w; }
                    w++;
                }
                colliders.RemoveRange(w, colliders.Count - w);
                // Colliders that have not moved for two seconds go back to the grid.
                for (int k = moving.Count - 1; k >= 0; k--)
                    if (moving[k].destroyed || steps - moving[k].movedAt > 100) { moving[k].moves = false; moving.RemoveAt(k); gridDirty = true; }
            }
            Prepare();
            int n = colliders.Count;
            if (hooked && !all) {
                foreach (Transform t in changed)
                    if (!t.destroyed) foreach (Collider c in t.GetComponentsInChildren<Collider>(true)) if (!c.moves) c.Sync();
                changed.Clear();
                n = 0;
            }
            for (int k = all ? n : Math.Min(n, Math.Max(512, n / 8)); k > 0; k--, sweep++) {
                if (sweep >= n) sweep = 0;
                Collider c = colliders[sweep];
                if (!c.destroyed && !c.moves) c.Sync();
            }
            if (gridDirty || loose.Count > 256) Rebuild();
        }

        static void Prepare() {
            foreach (Collider c in fresh) {
                c.inFresh = false;
                if (c.destroyed) continue;
                c.Sync();
                if (!c.moves) loose.Add(c);
            }
            fresh.Clear();
            foreach (Collider c in moving) if (!c.destroyed) c.Sync();
        }

        static void Rebuild() {
            gridDirty = false;
            loose.Clear(); wides.Clear();
            moving.RemoveAll(c => c.destroyed);
            List<int> still = new List<int>();
            float x0 = float.MaxValue, z0 = float.MaxValue, x1 = float.MinValue, z1 = float.MinValue;
            for (int i = 0; i < colliders.Count; i++) {
                if (colliders[i].moves || colliders[i].destroyed || mins[i].x > maxs[i].x) continue;
                if (maxs[i].x - mins[i].x > 8 * Cell || maxs[i].z - mins[i].z > 8 * Cell) { wides.Add(colliders[i]); continue; }
                still.Add(i);
                x0 = Math.Min(x0, mins[i].x); z0 = Math.Min(z0, mins[i].z); x1 = Math.Max(x1, maxs[i].x); z1 = Math.Max(z1, maxs[i].z);
            }
            if (still.Count == 0) x0 = z0 = x1 = z1 = 0f;
            gx0 = x0; gz0 = z0;
            gnx = Math.Clamp((int)((x1 - x0) / Cell) + 1, 1, 1024); gnz = Math.Clamp((int)((z1 - z0) / Cell) + 1, 1, 1024);
            gridStart = new int[gnx * gnz + 1];
            int[] next = null;
            for (int pass = 0; pass < 2; pass++) {
                if (pass == 1) {
                    for (int i = 0; i < gnx * gnz; i++) gridStart[i + 1] += gridStart[i];
                    gridItems = new int[gridStart[gnx * gnz]];
                    next = (int[])gridStart.Clone();
                }
                foreach (int i in still)
                    for (int iz = Gz(mins[i].z); iz <= Gz(maxs[i].z); iz++)
                        for (int ix = Gx(mins[i].x); ix <= Gx(maxs[i].x); ix++)
                            if (pass == 0) gridStart[iz * gnx + ix + 1]++; else gridItems[next[iz * gnx + ix]++] = i;
            }
        }
        static int Gx(float x) => Math.Clamp((int)((x - gx0) / Cell), 0, gnx - 1);
        static int Gz(float z) => Math.Clamp((int)((z - gz0) / Cell), 0, gnz - 1);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, maxDistance, layerMask, HitsTriggers(queryTriggerInteraction), null, out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, maxDistance, layerMask, HitsTriggers(queryTriggerInteraction), null, out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray.origin, ray.direction, maxDistance, layerMask, HitsTriggers(queryTriggerInteraction), null, out _);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray.origin, ray.direction, maxDistance, layerMask, HitsTriggers(queryTriggerInteraction), null, out hitInfo);
        static bool HitsTriggers(QueryTriggerInteraction q) => q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);

        /// <summary>The nearest hit among enabled colliders on active objects: world boxes first, then the shape.</summary>
        internal static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int mask, bool triggers, Func<Collider, bool> filter, out RaycastHit hit) {
            hit = default;
            float len = direction.magnitude;
            if (!(len > 1e-12f) || !(maxDistance > 0f)) return false;
            Vector3 dir = direction / len, inv = new Vector3(1f / dir.x, 1f / dir.y, 1f / dir.z), normal = default;
            if (autoSyncTransforms) Sync(true); else Prepare();
            float best = maxDistance;
            Collider found = null;
            int q = ++query;
            void Consider(int i) {
                if (i < 0 || stamp[i] == q) return;
                stamp[i] = q;
                float t0 = 0f, t1 = best;
                if (!Slab(origin.x, dir.x, inv.x, mins[i].x, maxs[i].x, ref t0, ref t1) || !Slab(origin.y, dir.y, inv.y, mins[i].y, maxs[i].y, ref t0, ref t1)
                    || !Slab(origin.z, dir.z, inv.z, mins[i].z, maxs[i].z, ref t0, ref t1)) return;
                Collider c = colliders[i];
                if (!c.Live || (triggerAt[i] && !triggers) || (mask & (1 << c.owner.layer)) == 0 || (filter != null && !filter(c))) return;
                if (c.RayTest(origin, dir, best, out float t, out Vector3 n)) { best = t; found = c; normal = n; }
            }
            foreach (Collider c in wides) Consider(c.index);
            foreach (Collider c in moving) Consider(c.index);
            foreach (Collider c in loose) Consider(c.index);
            // Walk the grid cells the ray crosses, nearest first, until a hit is nearer than the next cell.
            Vector3 gmin = new Vector3(gx0, float.NegativeInfinity, gz0), gmax = new Vector3(gx0 + gnx * Cell, float.PositiveInfinity, gz0 + gnz * Cell);
            if (!Clip(origin, dir, gmin, gmax, best, out float enter, out _)) return Result(origin, dir, best, found, normal, out hit);
            Vector3 p = origin + dir * enter;
            int ix = Gx(p.x), iz = Gz(p.z), sx = dir.x > 0 ? 1 : -1, sz = dir.z > 0 ? 1 : -1;
            float tdx = Math.Abs(Cell * inv.x), tdz = Math.Abs(Cell * inv.z);
            float tx = dir.x != 0 ? (gx0 + (ix + (dir.x > 0 ? 1 : 0)) * Cell - origin.x) * inv.x : float.PositiveInfinity;
            float tz = dir.z != 0 ? (gz0 + (iz + (dir.z > 0 ? 1 : 0)) * Cell - origin.z) * inv.z : float.PositiveInfinity;
            while (enter <= best) {
                int cell = iz * gnx + ix;
                for (int k = gridStart[cell]; k < gridStart[cell + 1]; k++) Consider(gridItems[k]);
                if (tx < tz) { enter = tx; ix += sx; tx += tdx; if (ix < 0 || ix >= gnx) break; }
                else { enter = tz; iz += sz; tz += tdz; if (iz < 0 || iz >= gnz) break; }
            }
            return Result(origin, dir, best, found, normal, out hit);
        }
        static bool Result(Vector3 origin, Vector3 dir, float best, Collider found, Vector3 normal, out RaycastHit hit) {
            hit = found is null ? default : new RaycastHit { point = origin + dir * best, normal = normal, distance = best, collider = found };
            return found is not null;
        }

        /// <summary>Clips the ray o + d t, 0 &lt;= t &lt;= tMax, to a box; false if it misses.</summary>
        internal static bool Clip(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float tMax, out float t0, out float t1) {
            t0 = 0f; t1 = tMax;
            return Slab(o.x, d.x, 1f / d.x, min.x, max.x, ref t0, ref t1) && Slab(o.y, d.y, 1f / d.y, min.y, max.y, ref t0, ref t1)
                && Slab(o.z, d.z, 1f / d.z, min.z, max.z, ref t0, ref t1);
        }
        static bool Slab(float o, float d, float inv, float lo, float hi, ref float t0, ref float t1) {
            if (d == 0f) return o >= lo && o <= hi;
            float a = (lo - o) * inv, b = (hi - o) * inv;
            if (a > b) (a, b) = (b, a);
            if (a > t0) t0 = a;
            if (b < t1) t1 = b;
            return t0 <= t1;
        }

        internal static bool Overlap(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax) =>
            aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;
        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        /// <summary>The world box of a local box (center, extents) under a matrix.</summary>
        internal static void TransformBox(in Matrix4x4 m, Vector3 c, Vector3 e, out Vector3 min, out Vector3 max) {
            Vector3 wc = m.MultiplyPoint3x4(c);
            Vector3 we = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            min = wc - we; max = wc + we;
        }
        /// <summary>A local normal to world through the inverse matrix (inverse transpose).</summary>
        internal static Vector3 NormalToWorld(in Matrix4x4 inv, Vector3 n) => new Vector3(
            inv.m00 * n.x + inv.m10 * n.y + inv.m20 * n.z,
            inv.m01 * n.x + inv.m11 * n.y + inv.m21 * n.z,
            inv.m02 * n.x + inv.m12 * n.y + inv.m22 * n.z).normalized;

        /// <summary>One fixed step: sync poses, move bodies and agents, then trigger messages.</summary>
        internal static void Step() {
            Sync(false);
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody rb in bodies.ToArray()) if (!rb.destroyed) rb.Step(dt);
            bodies.RemoveAll(b => b.destroyed);
            foreach (AI.NavMeshAgent agent in agents.ToArray()) if (!agent.destroyed) agent.Step(dt);
            agents.RemoveAll(a => a.destroyed);
            Prepare();
            // Only trigger messages are sent in this stub, while Unity also sends
            // OnCollisionEnter, OnCollisionStay and OnCollisionExit for solid contacts, which
            // never arrive here.
            Triggers();
        }

        /// <summary>Each live trigger against the colliders whose world boxes overlap it: Enter, Stay, Exit.</summary>
        static void Triggers() {
            Dictionary<long, (Collider, Collider)> now = new Dictionary<long, (Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++) {
                Collider t = colliders[i];
                if (!triggerAt[i] || !t.Live) continue;
                int q = ++query;
                void Consider(int j) { if (j >= 0 && stamp[j] != q) { stamp[j] = q; Pair(t, colliders[j], now); } }
                foreach (Collider c in wides) Consider(c.index);
                foreach (Collider c in moving) Consider(c.index);
                foreach (Collider c in loose) Consider(c.index);
                for (int iz = Gz(mins[i].z); iz <= Gz(maxs[i].z); iz++)
                    for (int ix = Gx(mins[i].x); ix <= Gx(maxs[i].x); ix++)
                        for (int k = gridStart[iz * gnx + ix]; k < gridStart[iz * gnx + ix + 1]; k++) Consider(gridItems[k]);
            }
            List<(string, Collider, Collider)> messages = new List<(string, Collider, Collider)>();
            foreach (KeyValuePair<long, (Collider a, Collider b)> p in now)
                messages.Add((contacts.ContainsKey(p.Key) ? "OnTriggerStay" : "OnTriggerEnter", p.Value.a, p.Value.b));
            // A collider that is disabled, deactivated or destroyed drops out of the new set, so
            // its partner gets OnTriggerExit on the next step, while Unity sends no exit message
            // in that case.
            foreach (KeyValuePair<long, (Collider a, Collider b)> p in contacts)
                if (!now.ContainsKey(p.Key)) messages.Add(("OnTriggerExit", p.Value.a, p.Value.b));
            contacts = now;
            foreach ((string message, Collider a, Collider b) in messages) { Deliver(message, a, b); Deliver(message, b, a); }
        }

        /// <summary>As in Unity, one of the two needs a Rigidbody or CharacterController, and not the same Rigidbody.</summary>
        static void Pair(Collider t, Collider o, Dictionary<long, (Collider, Collider)> now) {
            // The overlap is tested on world boxes, and for a MeshCollider on its triangles'
            // boxes, so a rotated box, sphere or capsule can register a contact its true shape
            // would miss, while Unity tests the real shapes.
            if (ReferenceEquals(t, o) || !Overlap(mins[t.index], maxs[t.index], mins[o.index], maxs[o.index]) || !o.Live) return;
            Rigidbody ra = t.attachedRigidbody, rb = o.attachedRigidbody;
            if (ra is null && rb is null && t is not CharacterController && o is not CharacterController) return;
            if (ra is not null && ReferenceEquals(ra, rb)) return;
            if (o is MeshCollider mc && !mc.Overlaps(mins[t.index], maxs[t.index])) return;
            if (t is MeshCollider tc && !tc.Overlaps(mins[o.index], maxs[o.index])) return;
            (Collider a, Collider b) = t.id < o.id ? (t, o) : (o, t);
            now.TryAdd(((long)a.id << 32) | (uint)b.id, (a, b));
        }

        /// <summary>Sends a trigger message to the collider's object and to its Rigidbody's object, if active.</summary>
        static void Deliver(string message, Collider self, Collider other) {
            GameObject go = self.owner;
            Notify(go, message, other);
            Rigidbody rb = self.attachedRigidbody;
            if (rb is not null && !ReferenceEquals(rb.owner, go)) Notify(rb.owner, message, other);
        }
        static void Notify(GameObject go, string message, Collider other) {
            if (go is null || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed && go.activeInHierarchy) Loop.Call(c, message, other);
        }
    }

    public class Collider : Component {
        struct Pose {
            public Transform t; public Vector3 p, s; public Quaternion r;
            public bool Same(Transform x) {
                Vector3 lp = x.localPosition, ls = x.localScale; Quaternion lr = x.localRotation;
                return p.x == lp.x && p.y == lp.y && p.z == lp.z && s.x == ls.x && s.y == ls.y && s.z == ls.z
                    && r.x == lr.x && r.y == lr.y && r.z == lr.z && r.w == lr.w;
            }
        }
        bool enabledValue = true, triggerValue;
        [NonSerialized] internal int id, index = -1, movedAt, bodyVersion = -1;
        [NonSerialized] Rigidbody body;
        [NonSerialized] internal bool dirty = true, inFresh, moves;
        [NonSerialized] internal Matrix4x4 world, inverse;
        [NonSerialized] internal Vector3 wmin, wmax;
        [NonSerialized] Pose[] chain = new Pose[0];

        public bool enabled { get => enabledValue; set { enabledValue = value; Changed(); } }
        public bool isTrigger { get => triggerValue; set { triggerValue = value; Changed(); } }
        /// <summary>The Rigidbody on this object or the nearest parent; cached until a body is added or the chain changes.</summary>
        public Rigidbody attachedRigidbody {
            get {
                if (destroyed || owner is null) return null;
                if (bodyVersion != Physics.bodyAdds || body is not null && body.destroyed) {
                    body = transform.GetComponentInParent<Rigidbody>();
                    bodyVersion = Physics.bodyAdds;
                }
                return body;
            }
        }
        /// <summary>The world box of the collider.</summary>
        public Bounds bounds { get { Sync(); Bounds b = default; b.SetMinMax(wmin, wmax); return b; } }

        internal bool Live => !destroyed && enabledValue && owner.activeInHierarchy;
        internal void Changed() { dirty = true; Physics.MarkFresh(this); }

        /// <summary>Recomputes the world data if the transform chain or the shape changed; true if it moved.</summary>
        internal bool Sync() {
            // Walks the stored chain of transforms (this one, then its parents) and compares their poses.
            bool same = !dirty && chain.Length > 0 && !ShapeChanged();
            for (int k = 0; same && k < chain.Length; k++) {
                Transform p = chain[k].t;
                same = chain[k].Same(p) && ReferenceEquals(p.parent, k + 1 < chain.Length ? chain[k + 1].t : null);
            }
            if (same) return false;
            int depth = 0;
            for (Transform p = transform; p != null; p = p.parent) depth++;
            bool moved = !dirty;
            if (moved) Physics.Moved(this);
            bodyVersion = -1;
            dirty = false;
            if (chain.Length != depth) chain = new Pose[depth];
            int i = 0;
            for (Transform p = transform; p != null; p = p.parent, i++)
                chain[i] = new Pose { t = p, p = p.localPosition, r = p.localRotation, s = p.localScale };
            world = transform.localToWorldMatrix;
            inverse = world.inverse;
            ComputeWorld();
            Vector3 pad = Vector3.one * 1e-4f;
            Physics.Store(index, wmin - pad, wmax + pad, triggerValue);
            return moved;
        }

        internal virtual bool ShapeChanged() => false;
        internal virtual void ComputeWorld() { wmin = wmax = world.MultiplyPoint3x4(Vector3.zero); }
        /// <summary>Ray against the shape in world space (dir normalized): the entry distance and normal.</summary>
        internal virtual bool RayTest(Vector3 o, Vector3 d, float max, out float t, out Vector3 n) { t = 0; n = default; return false; }

        internal static Vector3 Column(in Matrix4x4 m, int i) =>
            i == 0 ? new Vector3(m.m00, m.m10, m.m20) : i == 1 ? new Vector3(m.m01, m.m11, m.m21) : new Vector3(m.m02, m.m12, m.m22);
        internal static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        /// <summary>A capsule's world segment a-b and radius: radius scales by the larger cross scale, height by the axis scale.</summary>
        internal static void CapsuleWorld(in Matrix4x4 m, Vector3 center, float radius, float height, int dir, out Vector3 a, out Vector3 b, out float r) {
            Vector3 c = m.MultiplyPoint3x4(center), axis = Column(m, dir);
            float len = axis.magnitude;
            r = Math.Abs(radius) * Math.Max(Column(m, (dir + 1) % 3).magnitude, Column(m, (dir + 2) % 3).magnitude);
            float half = Math.Max(Math.Abs(height) * len * 0.5f - r, 0f);
            Vector3 u = len > 1e-12f ? axis / len : Vector3.up;
            a = c - u * half; b = c + u * half;
        }
        internal void CapsuleBox(Vector3 a, Vector3 b, float r) {
            Vector3 e = Vector3.one * r;
            wmin = Physics.Min(a, b) - e; wmax = Physics.Max(a, b) + e;
        }

        static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b) {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        static void SphereEntry(Vector3 o, Vector3 d, Vector3 c, float r, ref float t) {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), disc = b * b - (Vector3.Dot(m, m) - r * r);
            if (disc < 0f) return;
            float tt = -b - Mathf.Sqrt(disc);
            if (tt >= 0f && tt < t) t = tt;
        }
        /// <summary>Ray against a capsule (a sphere when a == b); no hit when the origin is inside, as in Unity.</summary>
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, float max, out float t, out Vector3 n) {
            t = float.MaxValue; n = default;
            if ((o - ClosestOnSegment(o, a, b)).sqrMagnitude <= r * r) return false;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float A = baba - bard * bard;
            if (A > 1e-9f) {
                float B = baba * Vector3.Dot(d, oa) - baoa * bard, C = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba, h = B * B - A * C;
                if (h >= 0f) {
                    float tt = (-B - Mathf.Sqrt(h)) / A, y = baoa + tt * bard;
                    if (tt >= 0f && y > 0f && y < baba) t = tt;
                }
            }
            SphereEntry(o, d, a, r, ref t);
            SphereEntry(o, d, b, r, ref t);
            if (t > max) return false;
            Vector3 p = o + d * t;
            n = (p - ClosestOnSegment(p, a, b)).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider {
        Vector3 centerValue, sizeValue = Vector3.one;
        public Vector3 center { get => centerValue; set { centerValue = value; Changed(); } }
        public Vector3 size { get => sizeValue; set { sizeValue = value; Changed(); } }

        internal override void ComputeWorld() => Physics.TransformBox(world, centerValue, sizeValue * 0.5f, out wmin, out wmax);
        internal override bool RayTest(Vector3 o, Vector3 d, float max, out float t, out Vector3 n) {
            t = 0; n = default;
            Vector3 lo = inverse.MultiplyPoint3x4(o), ld = inverse.MultiplyVector(d);
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = -1; float sign = 0;
            for (int k = 0; k < 3; k++) {
                float oc = Axis(lo, k), dc = Axis(ld, k), c = Axis(centerValue, k), e = Math.Abs(Axis(sizeValue, k)) * 0.5f;
                if (Math.Abs(dc) < 1e-12f) { if (oc < c - e || oc > c + e) return false; continue; }
                float a = (c - e - oc) / dc, b = (c + e - oc) / dc;
                if (a > b) (a, b) = (b, a);
                if (a > near) { near = a; axis = k; sign = dc > 0 ? -1f : 1f; }
                if (b < far) far = b;
            }
            if (axis < 0 || near > far || near < 0f || near > max) return false;
            t = near;
            n = Physics.NormalToWorld(inverse, new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0));
            return true;
        }
    }

    public class SphereCollider : Collider {
        Vector3 centerValue; float radiusValue = 0.5f;
        [NonSerialized] Vector3 wc; [NonSerialized] float wr;
        public Vector3 center { get => centerValue; set { centerValue = value; Changed(); } }
        public float radius { get => radiusValue; set { radiusValue = value; Changed(); } }

        internal override void ComputeWorld() {
            wc = world.MultiplyPoint3x4(centerValue);
            wr = Math.Abs(radiusValue) * Math.Max(Column(world, 0).magnitude, Math.Max(Column(world, 1).magnitude, Column(world, 2).magnitude));
            CapsuleBox(wc, wc, wr);
        }
        internal override bool RayTest(Vector3 o, Vector3 d, float max, out float t, out Vector3 n) => RayCapsule(o, d, wc, wc, wr, max, out t, out n);
    }

    public class CapsuleCollider : Collider {
        Vector3 centerValue; float radiusValue = 0.5f, heightValue = 2f; int directionValue = 1;
        [NonSerialized] Vector3 wa, wb; [NonSerialized] float wr;
        public Vector3 center { get => centerValue; set { centerValue = value; Changed(); } }
        public float radius { get => radiusValue; set { radiusValue = value; Changed(); } }
        public float height { get => heightValue; set { heightValue = value; Changed(); } }
        /// <summary>The capsule's axis: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get => directionValue; set { directionValue = value; Changed(); } }

        internal override void ComputeWorld() {
            CapsuleWorld(world, centerValue, radiusValue, heightValue, directionValue, out wa, out wb, out wr);
            CapsuleBox(wa, wb, wr);
        }
        internal override bool RayTest(Vector3 o, Vector3 d, float max, out float t, out Vector3 n) => RayCapsule(o, d, wa, wb, wr, max, out t, out n);
    }

    public class MeshCollider : Collider {
        Mesh meshValue;
        /// <summary>
        /// Raycasts and trigger tests here always use the mesh's triangles and never read convex,
        /// while Unity switches a convex MeshCollider to a hull of the mesh.
        /// </summary>
        public bool convex;
        [NonSerialized] Vector3[] builtVerts;
        public Mesh sharedMesh { get => meshValue; set { meshValue = value; Changed(); } }

        internal override bool ShapeChanged() => !ReferenceEquals(builtVerts, meshValue?.verts);
        internal override void ComputeWorld() {
            builtVerts = meshValue?.verts;
            if (meshValue is null || meshValue.verts.Length == 0) { base.ComputeWorld(); return; }
            Bounds b = meshValue.bounds;
            Physics.TransformBox(world, b.center, b.extents, out wmin, out wmax);
        }
        internal override bool RayTest(Vector3 o, Vector3 d, float max, out float t, out Vector3 n) {
            t = 0; n = default;
            if (meshValue is null || meshValue.destroyed) return false;
            if (!meshValue.Raycast(inverse.MultiplyPoint3x4(o), inverse.MultiplyVector(d), max, out t, out Vector3 ln)) return false;
            n = Physics.NormalToWorld(inverse, ln);
            if (Vector3.Dot(n, d) > 0) n = -n;
            return true;
        }
        /// <summary>Whether a world box touches the box of any of the mesh's triangles.</summary>
        internal bool Overlaps(Vector3 min, Vector3 max) {
            if (meshValue is null) return false;
            Physics.TransformBox(inverse, (min + max) * 0.5f, (max - min) * 0.5f, out Vector3 lmin, out Vector3 lmax);
            return meshValue.Overlaps(lmin, lmax);
        }
    }

    public class CharacterController : Collider {
        Vector3 centerValue; float radiusValue = 0.5f, heightValue = 2f;
        [NonSerialized] Vector3 wa, wb; [NonSerialized] float wr;
        /// <summary>
        /// Move never reads these four values, while Unity's controller uses them for slopes it can
        /// climb, steps it can mount, its contact offset and the least motion it acts on.
        /// </summary>
        public float slopeLimit = 45f, stepOffset = 0.3f, skinWidth = 0.08f, minMoveDistance = 0.001f;
        public Vector3 center { get => centerValue; set { centerValue = value; Changed(); } }
        public float radius { get => radiusValue; set { radiusValue = value; Changed(); } }
        public float height { get => heightValue; set { heightValue = value; Changed(); } }
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        internal override void ComputeWorld() {
            CapsuleWorld(world, centerValue, radiusValue, heightValue, 1, out wa, out wb, out wr);
            CapsuleBox(wa, wb, wr);
        }
        internal override bool RayTest(Vector3 o, Vector3 d, float max, out float t, out Vector3 n) => RayCapsule(o, d, wa, wb, wr, max, out t, out n);

        /// <summary>Moves by motion, then stands the capsule's bottom on the ground below if it went under it.</summary>
        public CollisionFlags Move(Vector3 motion) {
            if (!Live) return CollisionFlags.None;
            Transform t = transform;
            t.position += motion;
            Matrix4x4 m = t.localToWorldMatrix;
            CapsuleWorld(m, centerValue, radiusValue, heightValue, 1, out Vector3 a, out Vector3 b, out float r);
            Vector3 c = m.MultiplyPoint3x4(centerValue);
            float bottom = Math.Min(a.y, b.y) - r, top = Math.Max(c.y, c.y - motion.y);
            isGrounded = Physics.Cast(new Vector3(c.x, top, c.z), Vector3.down, top - bottom + 1e-3f, Physics.AllLayers, false,
                o => !o.transform.IsChildOf(t), out RaycastHit hit);
            if (isGrounded && hit.point.y > bottom) t.position += Vector3.up * (hit.point.y - bottom);
            // Only Below is ever reported in this stub, because nothing blocks the capsule
            // sideways or above, while Unity also reports Sides and Above.
            collisionFlags = isGrounded ? CollisionFlags.Below : CollisionFlags.None;
            // The requested motion per frame is reported as the velocity, so the lift onto the
            // ground is left out, while Unity reports the velocity the controller actually moved
            // at.
            velocity = Time.deltaTime > 0 ? motion / Time.deltaTime : Vector3.zero;
            Physics.Moved(this);
            Sync();
            return collisionFlags;
        }
    }

    public class Rigidbody : Component {
        public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f;
        /// <summary>
        /// Step never reads detectCollisions or collisionDetectionMode, while in Unity the first
        /// turns the body's collisions off and the second chooses how fast-moving contacts are
        /// caught.
        /// </summary>
        public bool isKinematic, useGravity = true, detectCollisions = true;
        public Vector3 velocity, angularVelocity;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        Vector3 Change(Vector3 v, ForceMode mode) => mode switch {
            ForceMode.Force => v / mass * Time.fixedDeltaTime,
            ForceMode.Acceleration => v * Time.fixedDeltaTime,
            ForceMode.Impulse => v / mass,
            _ => v,
        };
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode); }
        /// <summary>
        /// The torque is scaled by mass here, while Unity divides it by the body's inertia tensor.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
            if (!isKinematic) angularVelocity = Vector3.ClampMagnitude(angularVelocity + Change(torque, mode), maxAngularVelocity);
        }
        /// <summary>
        /// The body jumps to the new pose at once in this stub, while Unity moves a kinematic body
        /// there during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;

        /// <summary>Moves by velocity and spins by angular velocity; the lowest point of its colliders stops on the ground.</summary>
        internal void Step(float dt) {
            if (isKinematic || !owner.activeInHierarchy) return;
            Transform t = transform;
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= 1f / (1f + drag * dt);
            angularVelocity *= 1f / (1f + angularDrag * dt);
            float bottom = float.PositiveInfinity;
            foreach (Collider c in t.GetComponentsInChildren<Collider>()) {
                if (!ReferenceEquals(c.attachedRigidbody, this)) continue;
                Physics.Moved(c);
                if (c.enabled && !c.isTrigger) bottom = Math.Min(bottom, c.bounds.min.y);
            }
            if (float.IsPositiveInfinity(bottom)) bottom = t.position.y;
            Vector3 delta = velocity * dt;
            t.position += delta;
            float w = angularVelocity.magnitude;
            if (w > 1e-5f) t.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * t.rotation;
            float newBottom = bottom + delta.y, top = bottom + 0.5f;
            Vector3 p = t.position;
            if (top - newBottom > 0f && Physics.Cast(new Vector3(p.x, top, p.z), Vector3.down, top - newBottom + 0.01f, Physics.AllLayers, false,
                    c => !ReferenceEquals(c.attachedRigidbody, this) && !c.transform.IsChildOf(t), out RaycastHit hit)) {
                if (hit.point.y > newBottom) t.position += Vector3.up * (hit.point.y - newBottom);
                // A body resting on ground loses a fixed tenth of its horizontal and angular speed
                // per step, whatever the materials, while Unity takes friction and bounce from the
                // colliders' physic materials.
                velocity = new Vector3(velocity.x * 0.9f, Math.Max(velocity.y, 0f), velocity.z * 0.9f);
                angularVelocity *= 0.9f;
            }
        }
    }
}
