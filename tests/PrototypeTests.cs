// The first-person prototype scene: PlayerOld on legacy input, a blob, the lantern, blood and the doorbell.
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PrototypeTests {
    /// <summary>
    /// Start clears the world, builds the prototype scene and runs one 0.02-second frame.
    /// </summary>
    static Player Start() {
        World.Clean();
        Player p = new Player(Prototype.Build());
        p.Run(0.02f);
        return p;
    }

    static void Lines(Player p, params string[] lines) { foreach (string l in lines) p.Input(l); }
    static Transform Ui(Player p, string path) => p.prototype.game.transform.Find(path);
    static float Health(Player p) => Ui(p, "Health").GetComponent<Slider>().value;
    /// <summary>
    /// Put sets the player's position directly, at height 1.
    /// </summary>
    static void Put(Player p, float x, float z) => p.prototype.player.transform.position = new Vector3(x, 1, z);

    [Fact]
    public void WalkUpBiteTheBlobAndBeConsumedByItsBlood() {
        Player p = Start();
        Transform blob = p.prototype.blob.transform;
        // After 0.9 seconds of walking the player stands between z 1.7 and 2, and the blob still
        // waits at (0, 1, 5).
        Lines(p, "axis Vertical 1", "wait 0.9", "axis Vertical 0");
        Assert.InRange(p.prototype.player.transform.position.z, 1.7f, 2f);
        Assert.Equal(new Vector3(0, 1, 5), blob.position);
        Assert.True(Ui(p, "Crosshair/Indicator").gameObject.activeSelf);
        Lines(p, "key Mouse0", "key Mouse0 release", "wait 2");
        Assert.True(blob.Find("Blob/Bitemark").gameObject.activeSelf);
        // The bite tips the blob about 90 degrees on z.
        Assert.InRange(blob.Find("Blob").eulerAngles.z, 89.5f, 92f);
        float pool = blob.Find("Blood").localScale.x;
        Assert.True(blob.Find("Blood").gameObject.activeSelf);
        Assert.Equal(100, Health(p));
        // Twelve seconds later the blood pool has grown by more than 4 and health has reached 0.
        Lines(p, "wait 12");
        Assert.True(blob.Find("Blood").localScale.x > pool + 4);
        Assert.Equal(0, Health(p));
        Assert.Equal("You were consumed by your blood.\nclick to restart level", Ui(p, "Prompt").GetComponent<Text>().text);
        Assert.True(Ui(p, "Blood").gameObject.activeSelf);
    }

    [Fact]
    public void PitchClampsToSixtyEitherWayAndMovesFollowTheYaw() {
        Player p = Start();
        Transform t = p.prototype.player.transform, cam = t.Find("Camera");
        // Pitch stops at -60 looking up and at +60 looking down.
        Lines(p, "axis Mouse Y 10", "wait 0.2");
        Assert.InRange(Quaternion.Angle(cam.localRotation, Quaternion.Euler(-60, 0, 0)), 0, 0.1f);
        Lines(p, "axis Mouse Y -10", "wait 0.4", "axis Mouse Y 0");
        Assert.InRange(Quaternion.Angle(cam.localRotation, Quaternion.Euler(60, 0, 0)), 0, 0.1f);
        // After a yaw of 90, a forward walk moves along +x, and a strafe right moves along -z.
        Lines(p, "axis Mouse X 45", "axis Mouse X 0", "axis Vertical 1", "wait 0.48", "axis Vertical 0");
        Assert.Equal(90, t.eulerAngles.y, 2);
        Assert.Equal(1f, t.position.x, 2);
        Lines(p, "axis Horizontal 1", "wait 0.48", "axis Horizontal 0");
        Assert.Equal(-0.5f, t.position.z, 2);
    }

    [Fact]
    public void BloodHurtsLanternHealsPerStepAndOneBiteRefillsAndRaisesTheDrain() {
        Player p = Start();
        GameStatus game = p.prototype.game;
        // Standing at (8, -8) costs 3 health per 0.02-second step, while standing at (8, 8) heals
        // 1 per step with the heal sound playing.
        Put(p, 8, -8);
        p.Run(0.1f);
        float h = Health(p);
        p.Run(0.02f);
        Assert.Equal(h - 3, Health(p));
        Put(p, 8, 8);
        p.Run(0.1f);
        h = Health(p);
        p.Run(0.02f);
        Assert.Equal(h + 1, Health(p));
        Assert.True(game.IsSoundPlaying("heal"));
        Put(p, 0, 2);
        // A bite refills health to 100 and stops the heal sound. The private drainRate is read by
        // reflection and must be 0.075.
        Lines(p, "key Mouse0", "wait 0.2");
        Assert.False(game.IsSoundPlaying("heal"));
        Assert.Equal(100, Health(p));
        FieldInfo drain = typeof(PlayerOld).GetField("drainRate", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal(0.075f, (float)drain.GetValue(p.prototype.player), 4);
    }

    [Fact]
    public void BlobStaysUntilItsTriggerIsEnteredThenLoopsItsGoals() {
        Player p = Start();
        Transform blob = p.prototype.blob.transform;
        p.Run(1);
        Assert.Equal(new Vector3(0, 1, 5), blob.position);
        // Walking 1.3 seconds enters the trigger, and the blob then visits goal 0, goal 1 and goal
        // 0 again.
        Lines(p, "axis Vertical 1", "wait 1.3", "axis Vertical 0");
        foreach (Transform goal in new[] { p.prototype.blob.goals[0], p.prototype.blob.goals[1], p.prototype.blob.goals[0] }) {
            // Each goal allows up to 150 frames of 0.02 seconds.
            int frames = 0;
            while (blob.position != goal.position && frames++ < 150) p.Run(0.02f);
            Assert.Equal(goal.position, blob.position);
        }
    }

    [Fact]
    public void DoorbellRingsOnceAndOnlyForThePlayer() {
        Player p = Start();
        GameStatus game = p.prototype.game;
        Transform bell = GameObject.Find("Doorbell").transform;
        // The blob standing on the bell neither rings it nor hides it.
        p.prototype.blob.transform.position = bell.position;
        p.Run(0.1f);
        Assert.False(game.IsSoundPlaying("Ring"));
        Assert.True(bell.gameObject.activeSelf);
        Put(p, 0, -8);
        p.Run(0.04f);
        Assert.True(game.IsSoundPlaying("Ring"));
        Assert.False(bell.gameObject.activeSelf);
        // After the player steps away and comes back, the bell does not ring again.
        Put(p, 0, 0);
        p.Run(1);
        Put(p, 0, -8);
        p.Run(0.1f);
        Assert.False(game.IsSoundPlaying("Ring"));
    }
}
