// The rune puzzle, the anomaly puzzle and door, and the align puzzle on a level-2 island built by the host's scene.
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// One Island instance is shared by all three tests in this class, so the hero's position and
/// facing left by one test carry into the next.
/// </summary>
public class PuzzleTests : IClassFixture<Island> {
    readonly Island w;
    public PuzzleTests(Island w) => this.w = w;

    [Fact]
    public void RunePlatesOfTheSolutionShowTheReward() {
        RunePuzzle puzzle = w.Wp<RunePuzzle>();
        // The rocks show three different runes and the plates six, so only some plates belong to
        // the solution.
        Assert.Equal(3, w.All("RuneRock").Select(w.Rune).Distinct().Count());
        Assert.Equal(6, w.All("RunePlate").Select(w.Rune).Distinct().Count());
        // Each plate of the solution is stood on for 0.2 s in turn.
        foreach (PressurePlate pp in w.Plates(true)) w.Step(pp, 0.2f);
        Assert.True(puzzle.transform.Find("Reward").gameObject.activeSelf && puzzle.rewardSound.isPlaying);
        // After a further 1.5 s the solution plates are still pressed, so they stay down once the
        // puzzle is solved.
        w.p.Run(1.5f);
        Assert.All(w.Plates(true), pp => Assert.True(pp.pressed));
        // The volume command reaches the plates' up and down sounds and the reward sound, checked
        // here on a plate outside the solution.
        w.p.Input("changeSoundVolume 0.3");
        PressurePlate plate = w.Plates(false)[0];
        Assert.True(plate.up.volume == 0.3f && plate.down.volume == 0.3f && puzzle.rewardSound.volume == 0.3f);
    }

    [Fact]
    public void AnomalyMovesAndDoorShows() {
        Anomaly a = w.Wp<Anomaly>();
        Transform anomaly = a.transform.Find("Anomaly");
        Transform[] peds = w.All("Pedestal", a.transform).ToArray();
        Assert.Equal(7, peds.Length);
        // Finds the pedestal whose top, 3 units above it, holds the anomaly to within 0.01, or -1
        // when the anomaly sits on none.
        int At() => System.Array.FindIndex(peds, t => Vector3.Distance(t.position + Vector3.up * 3, anomaly.position) < 0.01f);
        // The loop starts at 2 because one move already leaves two black pedestals and two
        // puddles, the start and the new one; six moves blacken all seven.
        for (int step = 2; step <= 7; step++) {
            // Pedestals form a ring, so after the last one the next is the first: c = 6 gives q =
            // 0.
            int c = At(), q = (c + 1) % 7;
            // The sum minus twice the centre is twice the midpoint's offset; zeroing y and
            // normalising gives the flat direction from the centre toward the gap between c and q.
            Vector3 mid = Vector3.Scale(peds[c].position + peds[q].position - 2 * a.transform.position, new Vector3(1, 0, 1)).normalized;
            w.Face(-mid);
            w.Teleport(a.transform.position + mid * 9 + Vector3.up * 0.5f);
            // With the view turned 15% of the way off the centre toward a point beyond pedestal c,
            // the anomaly must stay put; facing the centre squarely then moves it on within 0.2 s.
            w.Face(Vector3.Slerp(-mid, peds[c].position - a.transform.position - mid * 15, 0.15f));
            w.p.Run(0.2f);
            Assert.Equal(c, At());
            w.Face(-mid);
            w.p.Run(0.2f);
            Assert.Equal(q, At());
            Assert.Equal(step, peds.Count(t => t.GetComponent<Renderer>().sharedMaterial == a.blackMat));
            Assert.Equal(step, w.All("Puddle", a.transform).Count);
            Assert.Equal(step == 7, a.transform.Find("Reward").gameObject.activeSelf && a.rewardSound.isPlaying);
        }
        w.Face(Vector3.right);
        // The door is placed 20 units to the left of the camera, while the hero faces right, away
        // from it.
        GameObject door = Scene.AnomalyDoor(Camera.main.transform.position - Vector3.right * 20).transform.Find("Physical").gameObject;
        // Each row sets the unlock flag, turns, waits and checks the door. Locked, it appears
        // after about 0.6 s of looking its way and stays while the hero turns away. Once unlocked,
        // it hides as soon as the hero turns away and does not return.
        foreach ((Vector3 dir, float wait, bool unlocked, bool shown) in new[] {
            (Vector3.right, 1f, false, false), (Vector3.left, 0.4f, false, false), (Vector3.left, 0.2f, false, true),
            (Vector3.right, 0.2f, false, true), (Vector3.left, 1f, true, true), (Vector3.right, 0.2f, true, false),
            (Vector3.left, 0.2f, true, false), (Vector3.right, 0.5f, true, false) }) {
            w.p.scene.game.save.anomaly = unlocked;
            w.Face(dir);
            w.p.Run(wait);
            Assert.Equal(shown, door.activeSelf);
        }
    }

    [Fact]
    public void AlignedCameraShowsTheRewardOnce() {
        Transform cam = Camera.main.transform;
        w.Face(Vector3.forward);
        Vector3 at = cam.position, dir = cam.forward;
        // Turning away before the puzzle is built keeps it unsolved until the hero looks back
        // along the recorded direction.
        w.Face(Vector3.right);
        // The puzzle sits 40 units ahead along that line and 2.5 below, turned to face along it.
        AlignPuzzle puzzle = Scene.AlignPuzzle(at + dir * 40 - Vector3.up * 2.5f, Quaternion.LookRotation(dir));
        w.p.Run(0.5f);
        GameObject reward = puzzle.transform.Find("Reward").gameObject;
        Assert.False(reward.activeSelf);
        Transform[] pillars = w.All("Pillar", puzzle.transform).ToArray();
        Assert.InRange(pillars.Length, 9, 16);
        Assert.All(pillars, t => {
            // Offsets are measured in 10-unit steps: each pillar lies within 20 units of the
            // centre, on its height, and within 4 units of a 10-unit grid point in x and z.
            Vector3 d = (t.position - puzzle.transform.position) / 10;
            Assert.True(d.magnitude <= 2 && Mathf.Abs(d.x - Mathf.Round(d.x)) <= 0.4f && Mathf.Abs(d.z - Mathf.Round(d.z)) <= 0.4f && d.y == 0);
        });
        w.Face(dir);
        w.p.Run(0.2f);
        Assert.True(reward.activeSelf && puzzle.rewardSound.isPlaying);
        // Within another 0.6 s the reward sound has ended and has not restarted.
        w.p.Run(0.6f);
        Assert.False(puzzle.rewardSound.isPlaying);
    }
}
