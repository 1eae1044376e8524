// The island parts and the pier on a level-2 island of the host's scene, then the rules they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>A level-2 island (seed 214 has roads, log bridges and rock), built once per test class.</summary>
public class Island {
    /// <summary>
    /// This field initializer runs before the constructor body, so the grass counts taken there
    /// already see the world that Start cleaned and set up. Under IClassFixture one Island is
    /// shared by every test in IslandTests, so teleports, spawned bosses and pressed plates carry
    /// over from one test to the next.
    /// </summary>
    public readonly Player p = Start();
    public readonly int grass, nearGrass;
    static Player Start() { World.Clean(); World.Slot(214, 2, 1); return World.Start(false); }
    /// <summary>
    /// Both counts are taken before any Run call, so IslandParts can compare them with the grass
    /// that exists after time has passed.
    /// </summary>
    public Island() => (grass, nearGrass) = (All("Grass").Count, All("Grass").Count(Near));
    public BuildingGen bg => p.scene.buildingGen;
    public MeshGenerator m => p.scene.meshGen;
    public T Wp<T>() => bg.waypoints.OfType<T>().Single();
    /// <summary>
    /// Only direct children of parent are listed, by default the children of the vegetation root. A
    /// child matches when its name is name plus "(Clone)", the suffix Unity gives to copies made by
    /// Instantiate. Nested parts such as castle towers are found only when the castle is passed as
    /// parent.
    /// </summary>
    public List<Transform> All(string name, Transform parent = null) =>
        (parent ?? bg.vegetation.transform).Cast<Transform>().Where(t => t.name == name + "(Clone)").ToList();
    /// <summary>
    /// Near checks whether t lies inside a square of half-width 101 around the first waypoint,
    /// using only x and z. For example, an offset of (100, 40, -100) counts as near, and an offset
    /// of (101, 0, 0) does not.
    /// </summary>
    public bool Near(Transform t) => (t.position - bg.waypoints[0].transform.position) is var d && Mathf.Abs(d.x) < 101 && Mathf.Abs(d.z) < 101;
    public void Teleport(Vector3 at) => World.Place(p, at);
    /// <summary>Turns the camera along dir by one Look input.</summary>
    public void Face(Vector3 dir) {
        // The yaw is the signed shortest turn in degrees from the camera's heading to dir's
        // heading, and the pitch is the difference of their asin(y) elevations. Both are divided
        // by lookSens before they are sent. For example, facing +z and turning to +x gives a yaw
        // of 90.
        Vector3 f = Camera.main.transform.forward; float s = p.scene.game.settings.lookSens;
        float yaw = Mathf.DeltaAngle(Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg, Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg);
        // Invariant formatting keeps a dot as the decimal separator whatever the current culture
        // is.
        p.Input(FormattableString.Invariant($"look {yaw / s} {(Mathf.Asin(dir.normalized.y) - Mathf.Asin(f.y)) * Mathf.Rad2Deg / s}"));
        // A zero look follows at once, so the turn is sent as a single input.
        p.Input("look 0 0");
    }
    public Sprite Rune(Transform t) => t.GetComponentInChildren<Image>().sprite;
    /// <summary>The plates whose rune the rocks show (right) or not.</summary>
    public List<PressurePlate> Plates(bool right) => All("RunePlate").Select(t => t.GetComponentInChildren<PressurePlate>())
        .Where(pp => All("RuneRock").Select(Rune).Contains(Rune(pp.transform)) == right).ToList();
    /// <summary>
    /// The player is placed half a unit above the plate's origin and then runs for wait seconds.
    /// </summary>
    public void Step(PressurePlate pp, float wait) { Teleport(pp.transform.position + Vector3.up * 0.5f); p.Run(wait); }
}

public class IslandTests : IClassFixture<Island> {
    readonly Island w;
    public IslandTests(Island w) => this.w = w;

    [Fact]
    public void IslandParts() {
        BuildingGen bg = w.bg; MeshGenerator m = w.m;
        Color[] c = m.GetComponent<MeshFilter>().mesh.colors; Vector3[] v = m.verts;
        bool Path(Vector3 q) => c[m.getIndex(q.x, q.z)] == m.pathColor;
        // The loop skips the first and the last Res+1 vertices. Every other vertex must be
        // path-coloured, or rock-coloured when it lies above grassLevel on an incline steeper than
        // rockThreshold, or else the gradient sampled at y/50. A vertex at y 25, for example,
        // samples the gradient at 0.5.
        for (int i = m.Res + 1; i < v.Length - m.Res - 1; i++)
            Assert.True(c[i] == m.pathColor || c[i] == (v[i].y > m.grassLevel && m.incline(i, 1) > m.rockThreshold ? m.rockColor : m.gradient.Evaluate(v[i].y / 50)));
        Assert.Contains(m.rockColor, c);
        foreach (Waypoint wp in bg.waypoints.Where(x => x is not Castle)) {
            // d maps to dx = d%7-3 and dz = d/7-3, both ranging from -3 to 3, with one row equal
            // to Res indices. So d=0 is the vertex at (-3,-3) and d=48 the one at (3,3), and the
            // whole 7x7 block around each non-castle waypoint must be level within 0.01.
            for (int d = 0; d < 49; d++) Assert.InRange(v[wp.index + d % 7 - 3 + (d / 7 - 3) * m.Res].y - v[wp.index].y, -0.01f, 0.01f);
            // The same mapping over 441 values covers a 21x21 block, and at least one vertex in it
            // must be path-coloured.
            Assert.Contains(m.pathColor, Enumerable.Range(0, 441).Select(d => c[wp.index + d % 21 - 10 + (d / 21 - 10) * m.Res]));
        }
        // Each log's origin must lie below the water, while the point 10 × localScale.z along its
        // forward axis lies above it, so every log crosses the waterline.
        Assert.True(w.All("Log") is { Count: > 0 } logs && logs.All(l => l.position.y < m.waterLevel && (l.position + l.forward * l.localScale.z * 10).y > m.waterLevel));
        List<Vector2> torches = w.All("Torch").Select(t => new Vector2(t.position.x, t.position.z)).ToList();
        // The distance count includes the torch itself, so a count of 1 means no other torch lies
        // within 40 units on the xz plane.
        Assert.True(torches.Count > 0 && torches.All(a => torches.Count(b => Vector2.Distance(a, b) < 40) == 1));
        Enemy[] enemies = UnityEngine.Object.FindObjectsOfType<Enemy>();
        // At least one enemy must have more than 16 goals, and each of its goals must be under
        // water or on a path vertex.
        Assert.Contains(enemies, e => e.goals.Count > 16 && e.goals.All(g => g.y < m.waterLevel || Path(g)));
        Vector3 village = w.Wp<Village>().transform.position;
        Assert.InRange(Vector3.Distance(w.All("Fireplace").Single().position, village), 0, 1.5f);
        Assert.All(w.All("House"), h => Assert.True(Vector3.Distance(h.position, village) < 21 && !Path(h.position)));
        // An Acolyte's 16 goals must lie on a ring of radius 30 around the village, within 1 unit
        // either way.
        Assert.Contains(enemies, e => e is Acolyte && e.goals.Count == 16 && e.goals.All(g => Mathf.Abs(Vector3.Distance(g, village) - 30) < 1));
        Assert.Equal(2, enemies.Count(e => e is Berserker && Vector3.Distance(e.transform.position, village) < 6));
        Transform castle = w.Wp<Castle>().transform;
        Assert.True(w.All("Tower", castle).Count == 4 && w.All("Gate", castle).Count > 0 && w.All("Wall", castle).Count >= 8);
        // castleHeight must equal the first tower's y plus 1, checked to 3 decimal places.
        Assert.Equal(w.All("Tower", castle)[0].position.y + 1, bg.castleHeight, 3);
        List<Transform> cairns = w.All("Cairn");
        // Distinct compares Vector3 positions, so the five cairns must all stand at different
        // spots.
        Assert.Equal(5, cairns.Select(t => t.position).Distinct().Count());
        // Each cairn must stand outside every waypoint's size radius and be no lower than its four
        // grid neighbours: ±1 along x and ±Res along z.
        Assert.All(cairns, t => Assert.True(bg.waypoints.All(wp => Vector3.Distance(wp.transform.position, t.position) > wp.size)
            && new[] { 1, -1, m.Res, -m.Res }.All(d => v[m.getIndex(t.position.x, t.position.z) + d].y <= t.position.y)));
        Assert.Equal(2, w.All("Pier").Count);
        // At the start every grass clone lies near the first waypoint. After 2 seconds of running,
        // at least one must lie outside that square.
        Assert.True(w.nearGrass > 0 && w.nearGrass == w.grass);
        w.p.Run(2);
        Assert.Contains(w.All("Grass"), t => !w.Near(t));
        // Each entry gives the boss id, its expected child count and the radius of the ring its
        // children stand on.
        foreach ((PWaypoint id, int n, float r) in new[] { (PWaypoint.BOSS_DREYGOR, 9, 25f), (PWaypoint.BOSS_REMJA, 1, 0f) }) {
            // The spawned boss gets its mesh generator, building generator and game references by
            // hand before Setup is called.
            Waypoint boss = bg.Spawn(id, 0, Vector3.one).GetComponent<Waypoint>();
            (boss.m, boss.bGen, boss.game) = (m, bg, w.p.scene.game);
            // The x coordinate is 300 + r × 8, which gives 500 for Dreygor and 300 for Remja, so
            // the two bosses are set up at different spots.
            boss.Setup(new Vector2(300 + r * 8, 700)); boss.Place(); boss.Populate();
            Vector3 centre = v[boss.index];
            Assert.Equal(n, boss.transform.childCount);
            // Each child must stand r from the centre, within 0.01. On a ring (r > 0) it must also
            // face the centre: a dot product above 0.99 means within about 8 degrees.
            Assert.All(boss.transform.Cast<Transform>(), s => Assert.True(Mathf.Abs(Vector3.Distance(s.position, centre) - r) < 0.01f
                && (r == 0 || Vector3.Dot(s.forward, (centre - s.position).normalized) > 0.99f)));
            // The last Enemy returned is checked as the boss's own: a Dreygor or Remja standing on
            // the centre vertex at scale 1.5.
            Enemy e = UnityEngine.Object.FindObjectsOfType<Enemy>().Last();
            Assert.True(e is Dreygor or Remja && e.transform.position == centre && e.transform.localScale == Vector3.one * 1.5f);
        }
    }

    [Fact]
    public void PierRaisesHand() {
        Transform pier = w.All("Pier")[0], hand = pier.GetComponent<Pier>().magicHand.transform;
        // The stand point is one unit against the pier's right axis and one unit up. After
        // Face(pier.right), a forward move heads onto the pier.
        Vector3 stand = pier.position - pier.right + Vector3.up;
        w.Face(pier.right);
        w.Teleport(stand);
        w.p.Input("move 0 1");
        w.p.Input("move 0 0");
        // The hand is still hidden after 9 seconds and is shown by 15 seconds.
        w.p.Run(9);
        Assert.False(hand.gameObject.activeSelf);
        w.p.Run(6);
        Assert.True(hand.gameObject.activeSelf);
        Assert.InRange(hand.localPosition.z, -5f, -4f);
        // Stepping 10 units back for a second and then returning must leave the hand in the same
        // raised range.
        w.Teleport(stand - pier.right * 10);
        w.p.Run(1);
        w.Teleport(stand);
        w.p.Run(5);
        Assert.InRange(hand.localPosition.z, -5f, -4f);
        // a pier turned to a yaw past 225 degrees, where its facing range wraps past 360
        Transform turned = Object.Instantiate(pier.gameObject, pier.position, Quaternion.AngleAxis(270 - pier.eulerAngles.y, Vector3.up) * pier.rotation).transform;
        w.Face(turned.right);
        w.Teleport(turned.position - turned.right + Vector3.up);
        w.p.Input("move 0 1");
        w.p.Input("move 0 0");
        // 15 seconds equals the 9 + 6 that the first pier needed.
        w.p.Run(15);
        Assert.True(turned.GetComponent<Pier>().magicHand.activeSelf);
    }

    [Fact]
    public void Rules_EmptyClosest_GridIndex_CastleTetragon_RuneWrongSet() {
        // An empty point array gives index 0 and a distance of 10000000.
        Assert.Equal((0, 10000000f), w.bg.FindClosest(Vector3.zero, new Vector3[0]));
        (int res, int size) = (w.m.Res, w.m.Size);
        (w.m.Res, w.m.Size) = (100, 200);
        int half = w.m.getIndex(20, 40);
        (w.m.Res, w.m.Size) = (res, size);
        Assert.Equal(10 + 20 * 100, half);
        Vector3[] t = w.All("Tower", w.Wp<Castle>().transform).Select(x => x.position).ToArray();
        // The centre is the mean of the four tower positions.
        Vector3 centre = t.Aggregate((a, b) => a + b) / 4;
        float Y(Vector3 q) => w.m.verts[w.m.getIndex(q.x, q.z)].y;
        Assert.Equal(t[0].y, Y(centre));
        for (int i = 0; i < 4; i++) {
            // The indices i and (i+1)%4 walk the four sides, with side 3 wrapping back to tower 0.
            // A point 3 units in from each side's midpoint must be at tower height, and a point 30
            // units out must differ from it by at least 0.5.
            Vector3 mid = (t[i] + t[(i + 1) % 4]) / 2, inward = (centre - mid).normalized;
            Assert.Equal(t[0].y, Y(mid + inward * 3));
            Assert.NotInRange(Y(mid - inward * 30), t[0].y - 0.5f, t[0].y + 0.5f);
        }
        List<PressurePlate> wrong = w.Plates(false);
        Assert.Equal(3, wrong.Count);
        foreach (PressurePlate pp in wrong) {
            // The third wrong plate is held for 0.9 seconds and the others for 1.5 seconds, and
            // each must read pressed right after its step.
            w.Step(pp, pp == wrong[2] ? 0.9f : 1.5f);
            Assert.True(pp.pressed);
        }
        // Three wrong plates reset the puzzle: after 0.3 seconds every plate is released and
        // playing its up sound, and the reward stays hidden.
        w.p.Run(0.3f);
        Assert.All(w.All("RunePlate"), r => Assert.True(r.GetComponentInChildren<PressurePlate>() is var pp && !pp.pressed && pp.up.isPlaying));
        Assert.False(w.Wp<RunePuzzle>().transform.Find("Reward").gameObject.activeSelf);
    }
}
