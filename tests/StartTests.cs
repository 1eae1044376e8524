// The start, and the sounds and exit, on the host's scene started from a fresh data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FreshStart {
    /// <summary>
    /// The field initialiser runs before the constructor body, so the scene exists when the
    /// vertices are copied. The copy is taken from the island built at start, for comparison after
    /// a reload.
    /// </summary>
    public readonly Player p = World.Start();
    public readonly Vector3[] heights;
    public FreshStart() { heights = p.scene.meshGen.verts.ToArray(); }
}

public class StartTests : IClassFixture<FreshStart> {
    readonly FreshStart f;
    readonly Player p;
    readonly Scene s;
    public StartTests(FreshStart f) { this.f = f; p = f.p; s = p.scene; }

    public static T Read<T>(string file) => JsonUtility.FromJson<T>(File.ReadAllText(Path.Combine(World.Data, file)));
    public static bool Shown(Scene s, string path) => s.game.transform.Find(path).gameObject.activeInHierarchy;

    [Fact]
    public void StartBuildsTheIslandFromTheSlotsSeed() {
        // The start writes settings.json holding exactly the default settings.
        Assert.Equal(JsonUtility.ToJson(new Settings()), File.ReadAllText(Path.Combine(World.Data, "settings.json")));
        SaveData slot = Read<SaveData>("save0.json");
        // The game uses the seed from slot 0, which the fresh start writes with difficulty 0.
        Assert.Equal((slot.seed, 0f), (s.game.save.seed, slot.difficulty));
        p.Input("Load 0");
        Slider progress = s.meshGen.loadingUI.Find("Progress").GetComponent<Slider>();
        float shown = 0;
        // Polls every 0.02 s while the loading panel shows, keeping the last progress value seen;
        // the bar must reach 1 before the panel hides.
        while (Shown(s, "Loading")) { shown = progress.value; p.Run(0.02f); }
        Assert.Equal(1, shown);
        // Reloading from the same seed rebuilds identical vertices.
        Assert.True(f.heights.SequenceEqual(s.meshGen.verts));
        // A 2000 by 2000 grid gives 4,000,000 vertices.
        Assert.Equal(2000 * 2000, s.meshGen.GetComponent<MeshFilter>().mesh.vertexCount);
        Assert.Equal(Flows.Demo[0].Select(w => w + "(Clone)"), s.buildingGen.waypoints.Select(w => w.name));
        Vector3 first = s.buildingGen.waypoints[0].transform.position;
        Transform hero = s.munu.character.transform;
        // The hero is placed 2 units above the first waypoint.
        Assert.Equal(first + Vector3.up * 2, hero.position);
        Assert.True(Shown(s, "NewGame"));
        p.Input("ResumeGame");
        // After 3 s of play the hero has landed without drifting sideways.
        p.Run(3);
        Assert.True(s.munu.character.isGrounded);
        Assert.Equal((first.x, first.z), (hero.position.x, hero.position.z));
    }

    [Fact]
    public void SoundsPlayByNameAndExitStops() {
        List<string> warnings = new List<string>();
        bool quit = false;
        Application.LogCallback log = (m, _, t) => { if (t == LogType.Warning) warnings.Add(m); };
        System.Action quitting = () => quit = true;
        // Both events are static, so the handlers are removed in the finally block to keep them
        // out of later tests.
        Application.logMessageReceived += log;
        Application.quitting += quitting;
        try {
            p.Input("PlaySound heal");
            Assert.True(s.game.IsSoundPlaying("heal"));
            p.Input("StopSound heal");
            Assert.False(s.game.IsSoundPlaying("heal"));
            SoundSource steps = s.munu.GetComponent<SoundSource>();
            steps.Play("footsteps");
            Assert.True(steps.IsSoundPlaying("footsteps"));
            Assert.Equal(0.5f, steps.sounds[0].source.volume);
            // An unknown name logs the same warning whether it comes through the game or through a
            // SoundSource. Only these two warnings are logged.
            p.Input("PlaySound nope");
            steps.Stop("nope");
            Assert.Equal(new[] { "Sound nope not found!", "Sound nope not found!" }, warnings);

            string Loading() => s.meshGen.loadingUI.Find("Text").GetComponent<Text>().text + s.meshGen.loadingUI.Find("Progress").GetComponent<Slider>().value;
            // The load is started and its text and progress snapshotted. After Exit, quitting must
            // be raised and the loading display must not change in the next second.
            p.Input("Load 0");
            p.Run(0.1f);
            string loading = Loading();
            p.Input("Exit");
            p.Run(1);
            Assert.True(quit);
            Assert.Equal(loading, Loading());
        } finally {
            Application.logMessageReceived -= log;
            Application.quitting -= quitting;
        }
    }
}
