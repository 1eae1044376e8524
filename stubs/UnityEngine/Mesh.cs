// Stand-in for Unity's meshes and pictures: Mesh (arrays, normals, bounds, CombineMeshes),
// MeshFilter, Renderer / MeshRenderer, Material, Shader, Texture2D pixels and Gradient. Nothing is
// drawn. A mesh keeps a grid of its triangles for MeshCollider ray casts.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine.Rendering {
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine {
    public struct CombineInstance {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class Mesh : Object {
        // Setters copy and getters return copies, as in Unity; the arrays held here are never changed in place.
        internal Vector3[] verts = new Vector3[0], norms = new Vector3[0], keptVerts;
        internal int[] tris = new int[0], keptTris;
        Color[] cols = new Color[0];
        Vector2[] uvs = new Vector2[0];
        Bounds boundsValue;
        TriGrid grid;
        public Rendering.IndexFormat indexFormat;

        public Mesh() { }

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = Keep(value, keptVerts); keptVerts = verts; RecalculateBounds(); } }
        public int[] triangles {
            get => (int[])tris.Clone();
            set {
                // As Unity, triangles that point past the vertices are refused.
                foreach (int i in value ?? new int[0])
                    if ((uint)i >= (uint)verts.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                tris = Keep(value, keptTris); keptTris = tris;
            }
        }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = Copy(value); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = Copy(value); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = Copy(value); }
        public int vertexCount => verts.Length;
        public Bounds bounds { get => boundsValue; set => boundsValue = value; }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        /// <summary>Setting the same data again keeps the array, so a collider's triangle grid stays valid.</summary>
        static T[] Keep<T>(T[] value, T[] kept) where T : unmanaged {
            if (value == null) return new T[0];
            if (kept != null && kept.Length == value.Length
                && MemoryMarshal.AsBytes(kept.AsSpan()).SequenceEqual(MemoryMarshal.AsBytes(value.AsSpan()))) return kept;
            return (T[])value.Clone();
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored here because this stub has no vertex layout to keep. In
        /// Unity, passing false also resets the vertex attribute layout.
        /// </summary>
        public void Clear(bool keepVertexLayout) {
            verts = norms = new Vector3[0]; tris = new int[0]; cols = new Color[0]; uvs = new Vector2[0];
            boundsValue = default;
        }
        /// <summary>
        /// Does nothing in this stub. In Unity it marks the mesh for frequent updates, which only
        /// changes how its buffers are handled.
        /// </summary>
        public void MarkDynamic() { }

        public void RecalculateBounds() {
            if (verts.Length == 0) { boundsValue = default; return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Physics.Min(min, v); max = Physics.Max(max, v); }
            boundsValue = default;
            boundsValue.SetMinMax(min, max);
        }

        /// <summary>Area-weighted vertex normals: each triangle adds its cross product to its three vertices.</summary>
        public void RecalculateNormals() {
            Vector3[] n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3) {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                Vector3 f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        /// <summary>
        /// mergeSubMeshes and hasLightmapData are ignored in this stub, and every instance's
        /// triangles go into one list. In Unity, mergeSubMeshes false keeps one submesh per
        /// instance, and hasLightmapData applies each instance's lightmap scale and offset to the
        /// second UV set.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false) {
            int nv = 0, nt = 0;
            bool hasCols = false, hasUvs = false, hasNorms = false;
            foreach (CombineInstance ci in combine) {
                if (ci.mesh is null) continue;
                nv += ci.mesh.verts.Length; nt += ci.mesh.tris.Length;
                hasCols |= ci.mesh.cols.Length > 0; hasUvs |= ci.mesh.uvs.Length > 0; hasNorms |= ci.mesh.norms.Length > 0;
            }
            Vector3[] v = new Vector3[nv], n = new Vector3[hasNorms ? nv : 0];
            Color[] c = new Color[hasCols ? nv : 0];
            Vector2[] u = new Vector2[hasUvs ? nv : 0];
            int[] t = new int[nt];
            int ov = 0, ot = 0;
            foreach (CombineInstance ci in combine) {
                Mesh m = ci.mesh;
                if (m is null) continue;
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity, inv = mat.inverse;
                // A mirroring matrix turns the triangles inside out, so their winding is flipped back.
                bool flip = Vector3.Dot(Vector3.Cross(Collider.Column(mat, 0), Collider.Column(mat, 1)), Collider.Column(mat, 2)) < 0;
                for (int i = 0; i < m.verts.Length; i++) {
                    v[ov + i] = mat.MultiplyPoint3x4(m.verts[i]);
                    if (hasNorms) n[ov + i] = i < m.norms.Length ? Physics.NormalToWorld(inv, m.norms[i]) : Vector3.zero;
                    if (hasCols) c[ov + i] = i < m.cols.Length ? m.cols[i] : Color.white;
                    if (hasUvs) u[ov + i] = i < m.uvs.Length ? m.uvs[i] : Vector2.zero;
                }
                for (int i = 0; i + 2 < m.tris.Length; i += 3) {
                    t[ot + i] = m.tris[i] + ov;
                    t[ot + i + 1] = m.tris[flip ? i + 2 : i + 1] + ov;
                    t[ot + i + 2] = m.tris[flip ? i + 1 : i + 2] + ov;
                }
                ov += m.verts.Length; ot += m.tris.Length;
            }
            verts = keptVerts = v; tris = keptTris = t; norms = n; cols = c; uvs = u;
            RecalculateBounds();
        }

        internal override Object CloneAsset() {
            Mesh m = (Mesh)MemberwiseClone();
            m.name = name + "(Clone)";
            return m;
        }

        TriGrid Grid() {
            if (grid == null || !ReferenceEquals(grid.v, verts) || !ReferenceEquals(grid.t, tris)) grid = new TriGrid(verts, tris);
            return grid;
        }
        /// <summary>Ray in mesh space (d need not be unit; t is in its units): the nearest triangle, either side.</summary>
        internal bool Raycast(Vector3 o, Vector3 d, float max, out float t, out Vector3 normal) => Grid().Raycast(o, d, max, out t, out normal);
        internal bool Overlaps(Vector3 min, Vector3 max) => Grid().Overlaps(min, max);
    }

    /// <summary>Triangle indices bucketed by a uniform grid over the mesh's X-Z extent.</summary>
    sealed class TriGrid {
        internal readonly Vector3[] v;
        internal readonly int[] t;
        Vector3 min, max;
        float x0, z0, cell, inv;
        int nx, nz;
        int[] start, items;
        float[] low, high;

        internal TriGrid(Vector3[] v, int[] t) {
            this.v = v; this.t = t;
            if (v.Length == 0) return;
            min = max = v[0];
            foreach (Vector3 p in v) { min = Physics.Min(min, p); max = Physics.Max(max, p); }
            Vector3 pad = (max - min) * 1e-4f + Vector3.one * 1e-4f;
            min -= pad; max += pad;
            int count = t.Length / 3;
            if (count <= 32) return;
            float w = max.x - min.x, dz = max.z - min.z;
            int target = Math.Max(1, count / 4);
            cell = Math.Max(Mathf.Sqrt(w * dz / target), Math.Max(w, dz) / 2048f);
            inv = 1f / cell; x0 = min.x; z0 = min.z;
            nx = Math.Min((int)(w * inv) + 1, 2048); nz = Math.Min((int)(dz * inv) + 1, 2048);
            start = new int[nx * nz + 1];
            int[] next = null;
            for (int pass = 0; pass < 2; pass++) {
                if (pass == 1) {
                    for (int i = 0; i < nx * nz; i++) start[i + 1] += start[i];
                    items = new int[start[nx * nz]];
                    next = (int[])start.Clone();
                    low = new float[nx * nz]; high = new float[nx * nz];
                    Array.Fill(low, float.PositiveInfinity); Array.Fill(high, float.NegativeInfinity);
                }
                for (int k = 0; k < count; k++) {
                    Vector3 a = v[t[3 * k]], b = v[t[3 * k + 1]], c = v[t[3 * k + 2]];
                    int ix0 = Cx(Math.Min(a.x, Math.Min(b.x, c.x))), ix1 = Cx(Math.Max(a.x, Math.Max(b.x, c.x)));
                    int iz0 = Cz(Math.Min(a.z, Math.Min(b.z, c.z))), iz1 = Cz(Math.Max(a.z, Math.Max(b.z, c.z)));
                    for (int iz = iz0; iz <= iz1; iz++)
                        for (int ix = ix0; ix <= ix1; ix++) {
                            if (pass == 0) start[iz * nx + ix + 1]++;
                            else {
                                int ci = iz * nx + ix;
                                items[next[ci]++] = k;
                                low[ci] = Math.Min(low[ci], Math.Min(a.y, Math.Min(b.y, c.y)));
                                high[ci] = Math.Max(high[ci], Math.Max(a.y, Math.Max(b.y, c.y)));
                            }
                        }
                }
            }
        }
        int Cx(float x) { int i = (int)((x - x0) * inv); return i < 0 ? 0 : i >= nx ? nx - 1 : i; }
        int Cz(float z) { int i = (int)((z - z0) * inv); return i < 0 ? 0 : i >= nz ? nz - 1 : i; }

        bool Tri(int k, Vector3 o, Vector3 d, ref float best, ref Vector3 normal) {
            Vector3 a = v[t[3 * k]], e1 = v[t[3 * k + 1]] - a, e2 = v[t[3 * k + 2]] - a;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (det == 0f) return false;
            float f = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * f;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float w = Vector3.Dot(d, q) * f;
            if (w < 0f || u + w > 1f) return false;
            float hit = Vector3.Dot(e2, q) * f;
            if (hit < 0f || hit >= best) return false;
            best = hit; normal = Vector3.Cross(e1, e2);
            return true;
        }

        internal bool Raycast(Vector3 o, Vector3 d, float maxT, out float best, out Vector3 normal) {
            best = maxT; normal = default;
            bool hit = false;
            if (v.Length == 0 || !Physics.Clip(o, d, min, max, maxT, out float t0, out float t1)) return false;
            if (items == null) {
                for (int k = 0; k < t.Length / 3; k++) hit |= Tri(k, o, d, ref best, ref normal);
                return hit;
            }
            Vector3 p = o + d * t0;
            int ix = Cx(p.x), iz = Cz(p.z), sx = d.x > 0 ? 1 : -1, sz = d.z > 0 ? 1 : -1;
            float tdx = d.x != 0 ? cell / Math.Abs(d.x) : float.PositiveInfinity, tdz = d.z != 0 ? cell / Math.Abs(d.z) : float.PositiveInfinity;
            float tx = d.x != 0 ? (x0 + (ix + (d.x > 0 ? 1 : 0)) * cell - o.x) / d.x : float.PositiveInfinity;
            float tz = d.z != 0 ? (z0 + (iz + (d.z > 0 ? 1 : 0)) * cell - o.z) / d.z : float.PositiveInfinity;
            float enter = t0;
            while (true) {
                int c = iz * nx + ix;
                float exit = Math.Min(tx, tz);
                // Cells whose triangles lie wholly above or below the ray's span over the cell are skipped.
                float ya = o.y + d.y * enter, yb = o.y + d.y * Math.Min(exit, best);
                if (Math.Max(ya, yb) >= low[c] && Math.Min(ya, yb) <= high[c])
                    for (int k = start[c]; k < start[c + 1]; k++) hit |= Tri(items[k], o, d, ref best, ref normal);
                enter = exit;
                if (exit >= best || exit > t1) break;
                if (tx < tz) { ix += sx; tx += tdx; if (ix < 0 || ix >= nx) break; }
                else { iz += sz; tz += tdz; if (iz < 0 || iz >= nz) break; }
            }
            return hit;
        }

        bool TriTouches(int k, Vector3 bmin, Vector3 bmax) {
            Vector3 a = v[t[3 * k]], b = v[t[3 * k + 1]], c = v[t[3 * k + 2]];
            return Physics.Overlap(Physics.Min(a, Physics.Min(b, c)), Physics.Max(a, Physics.Max(b, c)), bmin, bmax);
        }
        internal bool Overlaps(Vector3 bmin, Vector3 bmax) {
            if (v.Length == 0 || !Physics.Overlap(min, max, bmin, bmax)) return false;
            if (items == null) {
                for (int k = 0; k < t.Length / 3; k++) if (TriTouches(k, bmin, bmax)) return true;
                return false;
            }
            for (int iz = Cz(bmin.z); iz <= Cz(bmax.z); iz++)
                for (int ix = Cx(bmin.x); ix <= Cx(bmax.x); ix++) {
                    int c = iz * nx + ix;
                    if (low[c] > bmax.y || high[c] < bmin.y) continue;
                    for (int k = start[c]; k < start[c + 1]; k++)
                        if (TriTouches(items[k], bmin, bmax)) return true;
                }
            return false;
        }
    }

    public class MeshFilter : Component {
        Mesh meshValue;
        [NonSerialized] bool instanced;
        public Mesh sharedMesh { get => meshValue; set { meshValue = value; instanced = false; } }
        /// <summary>As in Unity, the first read makes this filter its own copy of a shared mesh.</summary>
        public Mesh mesh {
            get {
                if (meshValue is null) meshValue = new Mesh();
                else if (!instanced) { Mesh copy = (Mesh)meshValue.CloneAsset(); copy.name = meshValue.name + " Instance"; meshValue = copy; }
                instanced = true;
                return meshValue;
            }
            set { meshValue = value; instanced = true; }
        }
    }

    public class Renderer : Component {
        Material[] mats = new Material[0];
        [NonSerialized] bool instanced;
        public Material sharedMaterial {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; instanced = false; }
        }
        /// <summary>As in Unity, the first read gives this renderer its own copies of the shared materials.</summary>
        public Material material { get { Instance(); return sharedMaterial; } set { sharedMaterial = value; instanced = true; } }
        void Instance() {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < mats.Length; i++)
                if (mats[i] is not null) mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
        }
    }
    public class MeshRenderer : Renderer { }

    public class Shader : Object {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        internal Shader() { }
        public static Shader Find(string name) {
            lock (shaders) {
                // An unknown name gives a new shader here, cached under that name, so Find never
                // returns null in this stub. Unity returns null when no shader of that name is
                // found.
                if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public class Material : Object {
        Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => props.TryGetValue(name, out object v) && v is Color c ? c : Color.white;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => props.TryGetValue(name, out object v) ? v as Texture : null;

        internal override Object CloneAsset() => new Material(this) { name = name + "(Clone)" };
    }

    public class Texture : Object {
        internal int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
    }

    public class Texture2D : Texture {
        Color[] pixels;
        internal Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) { w = width; h = height; pixels = new Color[w * h]; }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// A colours array of the wrong length is copied only up to the shorter of the two lengths
        /// in this stub. Unity rejects an array whose length is not width times height.
        /// </summary>
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i]; }
        /// <summary>
        /// Does nothing in this stub, because pixels set here are readable at once. In Unity, Apply
        /// uploads the pixel changes to the GPU, and makeNoLongerReadable frees the CPU copy.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        internal override Object CloneAsset() {
            Texture2D t = (Texture2D)MemberwiseClone();
            t.pixels = (Color[])pixels.Clone();
            t.name = name + "(Clone)";
            return t;
        }
    }

    [Serializable] public struct GradientColorKey {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }
    [Serializable] public struct GradientAlphaKey {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable] public class Gradient {
        GradientColorKey[] colorKeyArray = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] alphaKeyArray = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>Keys are kept sorted by time, as Unity does.</summary>
        public GradientColorKey[] colorKeys {
            get => (GradientColorKey[])colorKeyArray.Clone();
            set { colorKeyArray = (GradientColorKey[])value.Clone(); Array.Sort(colorKeyArray, (a, b) => a.time.CompareTo(b.time)); }
        }
        public GradientAlphaKey[] alphaKeys {
            get => (GradientAlphaKey[])alphaKeyArray.Clone();
            set { alphaKeyArray = (GradientAlphaKey[])value.Clone(); Array.Sort(alphaKeyArray, (a, b) => a.time.CompareTo(b.time)); }
        }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        /// <summary>Linear between the keys around time (clamped to 0..1), colours and alpha alike.</summary>
        public Color Evaluate(float time) {
            time = Mathf.Clamp01(time);
            Color c = Blend(colorKeyArray, k => k.time, k => k.color, Color.Lerp, Color.white, time);
            c.a = Blend(alphaKeyArray, k => k.time, k => k.alpha, Mathf.Lerp, 1f, time);
            return c;
        }

        static V Blend<K, V>(K[] keys, Func<K, float> at, Func<K, V> value, Func<V, V, float, V> lerp, V none, float time) {
            if (keys.Length == 0) return none;
            if (time <= at(keys[0])) return value(keys[0]);
            if (time >= at(keys[^1])) return value(keys[^1]);
            int i = 0;
            while (at(keys[i + 1]) < time) i++;
            return lerp(value(keys[i]), value(keys[i + 1]), (time - at(keys[i])) / (at(keys[i + 1]) - at(keys[i])));
        }
    }
}
