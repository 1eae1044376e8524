// The generated props on the host's placeholder prefabs, and felling and toppling in the host's scene.
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

public class PropsTests {
    /// <summary>
    /// Spawn advances one 0.02-second frame before returning the copy.
    /// </summary>
    static Transform Spawn(GameObject prefab) {
        Transform t = Object.Instantiate(prefab).transform;
        Loop.Frame(0.02f);
        return t;
    }

    /// <summary>
    /// Both the loop and the props are cleared, so each test starts from an empty scene.
    /// </summary>
    static void Reset() { Loop.Reset(); Props.Clear(); }

    /// <summary>Each LOD mesh holds n box copies; copy i's centre lies on the axis, the top one sets the trunk's scale.</summary>
    static Vector3[] CheckFir(Transform fir, int n, float div) {
        // No loose Branch clones may remain once their boxes are merged.
        Assert.Null(GameObject.Find("Branch(Clone)"));
        Material mat = fir.Find("branchesLOD0").GetComponent<Renderer>().sharedMaterial;
        Assert.NotEqual(fir.GetChild(0).GetComponent<Renderer>().sharedMaterial, mat);
        Vector3[] centres = null;
        for (int lod = 0; lod < 3; lod++) {
            Transform t = fir.Find("branchesLOD" + lod);
            Assert.Same(mat, t.GetComponent<Renderer>().sharedMaterial);
            Mesh m = t.GetComponent<MeshFilter>().sharedMesh;
            // Each box has 8 vertices and 36 triangle indices (12 triangles), so n boxes give 8n
            // and 36n.
            Assert.Equal((8 * n, 36 * n), (m.vertexCount, m.triangles.Length));
            Vector3[] v = m.vertices;
            // Box i's centre is the mean of vertices 8i through 8i+7. Only the last LOD's centres
            // are kept and returned.
            centres = Enumerable.Range(0, n).Select(i => v.Skip(8 * i).Take(8).Aggregate(Vector3.zero, (a, b) => a + b) / 8).ToArray();
        }
        Vector3 top = centres[n - 1], s = fir.GetChild(0).localScale;
        // The trunk's y scale is the top centre's distance from the origin divided by div, and its
        // x scale is a fifth of that.
        Assert.Equal(top.magnitude / div, s.y, 3);
        Assert.Equal(s.y / 5, s.x, 3);
        return centres;
    }

    [Fact]
    public void FirsCombineTheirBranches() {
        Reset();
        Vector3[] c = CheckFir(Spawn(Props.Fir()), 50, 11);
        // A standing fir's centres lie on the y axis between heights 7.5 and 41, and the last four
        // share one height.
        Assert.All(c, p => Assert.InRange(p.y, 7.5f, 41f));
        Assert.All(c, p => Assert.Equal(0, new Vector2(p.x, p.z).magnitude, 3));
        Assert.All(c.Skip(46), p => Assert.Equal(c[49].y, p.y, 3));
        Transform fallen = Spawn(Props.FallenFir());
        c = CheckFir(fallen, 20, 10);
        // A fallen fir lies along z: x and y are zero, and the top lies more than 15 units past
        // the first centre.
        Assert.All(c, p => Assert.Equal(0, new Vector2(p.x, p.y).magnitude, 3));
        Assert.True(c[19].z > c[0].z + 15);
        Transform lod2 = fallen.Find("branchesLOD2");
        // The LOD2 mesh also serves as the collider mesh.
        Assert.Same(lod2.GetComponent<MeshFilter>().sharedMesh, lod2.GetComponent<MeshCollider>().sharedMesh);
    }

    [Fact]
    public void FlowerAndTreePlaceTheirParts() {
        Reset();
        Transform flower = Spawn(Props.Flower("Poppy", Effect.POPPY));
        // Petal i must sit at yaw[i] within about 10 degrees and have width[i] within 0.1.
        float[] yaw = { 0, 180, 90, 270 }, width = { 1.2f, 1.2f, 0.8f, 0.8f };
        for (int i = 0; i < 4; i++) {
            Transform p = flower.GetChild(i + 1);
            Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(yaw[i], p.localEulerAngles.y)), 0, 10.01f);
            Assert.InRange(p.localScale.x, width[i] - 0.1f, width[i] + 0.1f);
        }
        Transform tree = Spawn(Props.Tree());
        for (int i = 1; i < 6; i++) {
            Transform b = tree.GetChild(i), leaf = tree.GetChild(6 + i);
            // Each leaf sits 8 × the branch's y scale along the branch's up axis. A branch scale
            // of 0.5, for example, puts the leaf 4 units out.
            Assert.True((leaf.localPosition - (b.localPosition + b.up * b.localScale.y * 8)).magnitude < 1e-3f);
            // A leaf's y scale is 2.5 times its branch's, within a third of that value.
            Assert.Equal(b.localScale.y * 2.5f, leaf.localScale.y, b.localScale.y * 2.5f / 3 + 1e-3f);
        }
        Assert.Equal(9, tree.GetChild(6).localPosition.y, 3);
    }

    [Fact]
    public void CairnStacksShrinkingPebbles() {
        Reset();
        GameObject prefab = Props.Cairn();
        Transform cairn = Spawn(prefab);
        int num = cairn.childCount;
        Assert.InRange(num, 6, 9);
        // The set starts with the prefab pebble's material, so each pebble must have its own
        // material, different from the prefab's and from every other pebble's.
        HashSet<Material> mats = new HashSet<Material> { prefab.GetComponent<Cairn>().pebble.GetComponent<Renderer>().sharedMaterial };
        for (int n = 0; n < num; n++) {
            Transform p = cairn.GetChild(n);
            float ratio = n / (float)num;
            // The bounds shrink with the ratio n/num. With 6 pebbles, n=3 gives a ratio of 0.5 and
            // a y scale between 0.6 and 0.9.
            Assert.InRange(p.localScale.y, 1.1f - ratio, 1.4f - ratio);
            // Each pebble's centre must rest at the previous pebble's centre plus half its height.
            if (n > 0) Assert.Equal(cairn.GetChild(n - 1).localPosition.y + cairn.GetChild(n - 1).localScale.y / 2, p.localPosition.y, 4);
            Assert.True(mats.Add(p.GetComponent<Renderer>().sharedMaterial));
            Assert.Equal(0.2f, p.GetComponent<SphereCollider>().radius);
        }
        // the inspector's generate tick rebuilds the stack in place, whatever its old count
        Random.InitState(3);
        for (int i = 0; i < 4; i++) {
            Program.Tick(cairn.GetComponent<Cairn>());
            Loop.Frame(0.02f);
            Assert.InRange(cairn.childCount, 6, 9);
        }
    }

    [Fact]
    public void MaterialGenTexturesItsOwnMaterial() {
        Reset();
        GameObject prefab = Props.MaterialGen();
        Transform go = Spawn(prefab);
        // The texture hangs on the spawned copy's material, while the prefab's material keeps
        // none.
        Texture2D tex = (Texture2D)go.GetComponent<Renderer>().sharedMaterial.mainTexture;
        Assert.Null(prefab.GetComponent<Renderer>().sharedMaterial.mainTexture);
        Assert.Equal((1024, 1024), (tex.width, tex.height));
        Color[] cells = tex.GetPixels().Distinct().ToArray();
        // Only 250 to 300 distinct colours appear, and each stays within 20% of the base red and
        // blue plus 0.01.
        Assert.InRange(cells.Length, 250, 300);
        Color c = prefab.GetComponent<MaterialGen>().color;
        Assert.All(cells, p => Assert.True(Mathf.Abs(p.r - c.r) <= c.r * 0.2f + 0.01f && Mathf.Abs(p.b - c.b) <= c.b * 0.2f + 0.01f));
        Program.Tick(go.GetComponent<MaterialGen>());
        Assert.NotSame(tex, go.GetComponent<Renderer>().sharedMaterial.mainTexture);
    }

    [Fact]
    public void WaterIsAHexagonOfTriangles() {
        Reset();
        Mesh m = Spawn(Props.Water()).GetComponent<MeshFilter>().sharedMesh;
        int[] t = m.triangles;
        // A hexagon of side 999: 3n^2+3n+1 vertices, 6n^2 triangles, every one facing up.
        Assert.Equal(3 * 999 * 999 + 3 * 999 + 1, m.vertexCount);
        int tris = 0;
        // Triangles whose first two indices match are degenerate and are not counted.
        for (int i = 0; i < t.Length; i += 3) if (t[i] != t[i + 1]) tris++;
        Assert.Equal(6 * 999 * 999, tris);
        Assert.All(m.normals, n => Assert.True(n.y > 0.999f));
    }
}

public class FellingTests {
    [Fact]
    public void HitsToppleACairnAndFellAFirOnce() {
        World.Slot(1234);
        Player p = World.Start();
        Munu hero = p.scene.munu;
        Cairn cairn = Object.FindObjectOfType<Cairn>();
        Fir fir = Object.Instantiate(Props.Fir()).GetComponent<Fir>();
        p.Run(0.02f);
        // Two hits of 5 must raise the saved cairn count by exactly one.
        int before = p.scene.game.save.cairns;
        hero.TransferDamage(cairn, 5);
        hero.TransferDamage(cairn, 5);
        Assert.Equal(before + 1, p.scene.game.save.cairns);
        // Each pebble ends up with exactly one Rigidbody of mass 10000.
        Assert.All(cairn.transform.Cast<Transform>(), t => Assert.Equal(10000, Assert.Single(t.GetComponents<Rigidbody>()).mass));

        Rigidbody body = fir.GetComponent<Rigidbody>();
        hero.TransferDamage(fir, 5);
        // The second hit must leave the angular velocity unchanged, so the fir falls only once,
        // spinning faster than 1 and no longer kinematic.
        Vector3 spin = body.angularVelocity;
        hero.TransferDamage(fir, 5);
        Assert.Equal(spin, body.angularVelocity);
        Assert.True(spin.magnitude > 1 && !body.isKinematic);
        p.Run(0.02f);
        // After one more frame only the Trunk child remains.
        Assert.Equal(new[] { "Trunk" }, fir.transform.Cast<Transform>().Select(t => t.name));
    }
}
