// Difficulty, pause, save slots, the hold button and the display helpers, on a level-2 island
// whose slot has no difficulty yet.
using System.IO;
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static StartTests;

/// <summary>
/// MenuTests and SettingsTests each get their own instance of this fixture, built on seed 4242,
/// level 2.
/// </summary>
public class Level2Start {
    public readonly Player p;
    public Level2Start() {
        World.Clean();
        World.Slot(4242, 2, 0);
        p = World.Start(false);
    }
}

public class MenuTests : IClassFixture<Level2Start> {
    readonly Player p;
    readonly Scene s;
    public MenuTests(Level2Start f) { p = f.p; s = p.scene; }

    T Find<T>(string path) => s.game.transform.Find(path).GetComponent<T>();
    /// <summary>
    /// Menus returns only the first line of the screen text, which is the menus line.
    /// </summary>
    string Menus() => p.Screen().Split('\n')[0];
    /// <summary>
    /// The file is written as save{slot}.json in World.Data, replacing any file already there.
    /// </summary>
    static void Write(int slot, SaveData save) => File.WriteAllText(Path.Combine(World.Data, $"save{slot}.json"), JsonUtility.ToJson(save));

    /// <summary>
    /// Loaded polls every half second until the Loading screen is hidden, with no upper bound.
    /// </summary>
    void Loaded() {
        while (Shown(s, "Loading")) p.Run(0.5f);
    }

    [Fact]
    public void DifficultyIsSavedAndScalesDamage() {
        p.Input("NewGame");
        p.Input("SelectDifficulty 2");
        // Choosing a difficulty writes it at once to the current slot's save file.
        Assert.Equal(2, Read<SaveData>($"save{s.game.settings.saveSlot}.json").difficulty);
        Assert.Equal("  menus: ", Menus());
        Enemy enemy = Object.FindObjectOfType<Enemy>();
        (float theirs, float mine) = (enemy.health.value, s.munu.health.value);
        // At difficulty 2, the munu's 10 damage takes 5 off the enemy, and the enemy's 1 damage
        // takes 2 off the munu.
        s.munu.TransferDamage(enemy, 10);
        enemy.TransferDamage(s.munu, 1);
        Assert.Equal((theirs - 5, mine - 2), (enemy.health.value, s.munu.health.value));
    }

    [Fact]
    public void EscapeTogglesPauseUnlessAnotherScreenIsUp() {
        Camera menuCam = Find<Camera>("MenuCamera");
        p.Input("ResumeGame");
        p.Input("escape");
        // When paused, the menu camera replaces the game camera and the cursor is freed.
        Assert.Equal(("  menus: Menu (paused)", false, true, CursorLockMode.None), (Menus(), s.camera.enabled, menuCam.enabled, Cursor.lockState));
        p.Input("escape");
        // A second escape resumes play: time scale 1, the game camera back and the cursor locked.
        Assert.Equal(("  menus: ", 1f, true, false, CursorLockMode.Locked), (Menus(), Time.timeScale, s.camera.enabled, menuCam.enabled, Cursor.lockState));
        // Each pair opens a screen and then closes it. Escape pressed while that screen is up must
        // leave the menus line unchanged. Load has no close of its own, so a zero wait stands in
        // its place.
        foreach ((string open, string close) in new[] { ("NewGame", "ResumeGame"), ("ShowDialogue Hi", "CloseDialogue"), ("Load " + s.game.settings.saveSlot, "wait 0") }) {
            p.Input(open);
            string menus = Menus();
            p.Input("escape");
            Assert.Equal(menus, Menus());
            p.Input(close);
        }
        // The Load entry started a real load, which must finish before other tests share this
        // player.
        Loaded();
    }

    [Fact]
    public void SlotsAreListedLoadedAndDeleted() {
        Write(1, new SaveData { seed = 777, level = 2, difficulty = 0.5f, timestamp = "t1", daytime = 90 });
        Write(2, new SaveData { seed = 888, level = 1, difficulty = 1, timestamp = "t2" });
        p.Input("OpenLoad");
        // Slot display is one above the file number: save1 shows as slot 2 and save2 as slot 3. A
        // difficulty of 0.5 is listed as easy and 1 as normal.
        Assert.Matches(@"slot 1 \(current\): [^\[\n]*\n  slot 2: t1 \| Difficulty: easy \| Seed: 777 \| Level: 2 \[Delete, fill 0\]\n"
            + @"  slot 3: t2 \| Difficulty: normal \| Seed: 888 \| Level: 1 \[Delete, fill 0\]", p.Screen());
        // Copies of the heights and the sun state are taken before loading, for comparison
        // afterwards.
        Vector3[] heights = s.meshGen.verts.ToArray();
        (Quaternion sun, int daytime) = (s.game.timeSystem.rotation, s.game.save.daytime);
        p.Input("Load 1");
        // The sun turns by 90 minus the old daytime about x. With an old daytime of 30, for
        // example, that is a 60-degree turn.
        Assert.InRange(Quaternion.Angle(sun * Quaternion.Euler(90 - daytime, 0, 0), s.game.timeSystem.rotation), 0, 0.1f);
        // Loading records slot 1 in settings.json and takes seed 777 from the file.
        Assert.Equal((1, 777), (Read<Settings>("settings.json").saveSlot, s.game.save.seed));
        Loaded();
        // A different seed must change the terrain heights.
        Assert.False(heights.SequenceEqual(s.meshGen.verts));
        p.Input("OpenLoad");
        p.Input("Delete 2");
        // Delete 2 acts on save2.json, so that file no longer holds seed 888, and slot 3 is listed
        // as New Game.
        Assert.NotEqual(888, Read<SaveData>("save2.json").seed);
        Assert.Matches(@"slot 1: [^\n]* \[Delete, fill 0\]\n  slot 2 \(current\): t1 .*Seed: 777 \| Level: 2\n  slot 3: New Game \[Delete", p.Screen());
        p.Input("CloseLoad");
        Assert.Equal("  menus: Menu", Menus());
        p.Input("ResumeGame");
    }

    [Fact]
    public void HoldingDeleteFillsOverUnscaledTimeAndFiresOnce() {
        // save2.json fills display slot 3, the one whose delete button is held below.
        Write(2, new SaveData { seed = 999, difficulty = 1 });
        HoldButton hold = Find<HoldButton>("Load/Delete 3");
        RectTransform fill = Find<RectTransform>("Load/Delete 3/Fill");
        int fired = 0;
        // fired counts completions of this button across both kinds of press.
        hold.onComplete.AddListener(() => fired++);
        p.Input("ShowMenu True");
        p.Input("OpenLoad");
        int n = 0;
        // The same hold is checked once through keyboard submit and once through a pointer press.
        foreach (string press in new[] { "submit", "pointer Load/Delete 3" }) {
            p.Input("select Load/Delete 3");
            p.Input(press);
            // After 0.48 seconds with the menu up the fill width is 100, and releasing then
            // empties it to 0 without firing.
            p.Run(0.48f);
            Assert.Equal(100, fill.sizeDelta.x, 1);
            p.Input(press + " release");
            Assert.Equal((0f, n), (fill.sizeDelta.x, fired));
            p.Input(press);
            // A 2-second hold fires exactly once, so the counter rises by one per loop.
            p.Run(2);
            p.Input(press + " release");
            Assert.Equal(++n, fired);
            Assert.Contains("slot 3: New Game", p.Screen());
        }
        p.Input("ResumeGame");
    }

    [Fact]
    public void DaytimeImagesFpsBillboardsAndLightLod() {
        p.Input("ResumeGame");
        Transform sun = s.game.timeSystem;
        Quaternion noon = sun.rotation;
        // Starting at 358 and running 4 seconds, the daytime wraps to 0 and the sun ends 2 degrees
        // from its earlier rotation.
        s.game.save.daytime = 358;
        p.Run(4);
        Assert.Equal(0, s.game.save.daytime);
        Assert.Equal(2, Quaternion.Angle(noon, sun.rotation), 0);
        Image image = Find<Image>("Menu/Image");
        string shown = image.sprite.name;
        // The wait is up to 13 seconds for the image to change. Names cycle through 0–3, so "3" is
        // followed by "0".
        for (int i = 0; i < 13 && image.sprite.name == shown; i++) p.Run(1);
        Assert.Equal((int.Parse(shown) + 1) % 4 + "", image.sprite.name);

        TextMeshProUGUI fps = Find<TextMeshProUGUI>("FPS");
        // Frames of 0.04 seconds drive the counter to 25, which is 1/0.04. It then holds through
        // 59 frames of 0.01 seconds and shows 100 on the next one.
        for (int i = 0; i < 120 && fps.text != "25"; i++) Loop.Frame(0.04f);
        for (int i = 0; i < 59; i++) Loop.Frame(0.01f);
        Assert.Equal("25", fps.text);
        Loop.Frame(0.01f);
        Assert.Equal("100", fps.text);

        p.Input("look 40 0");
        p.Input("look 0 0");
        // Only the camera's yaw is kept, the rotation every billboard must match exactly.
        Quaternion yaw = Quaternion.Euler(0, Camera.main.transform.eulerAngles.y, 0);
        Assert.NotEqual(0, yaw.eulerAngles.y, 1);
        Billboard[] boards = Object.FindObjectsOfType<Billboard>();
        Assert.NotEmpty(boards);
        Assert.All(boards, b => Assert.True(b.transform.rotation == yaw));

        Transform torch = Object.FindObjectOfType<LightLOD>().transform, hero = s.munu.character.transform;
        Light light = torch.GetComponent<Light>();
        Vector3 start = hero.position;
        // The light is off at 150 units, on with no shadows at 75, hard low-resolution shadows at
        // 35 and high at 10. The last entry puts the player back at the start, and its empty
        // prefix matches any state.
        foreach ((float d, string state) in new[] { (150f, "False"), (75f, "True None"), (35f, "True Hard Low"), (10f, "True Hard High"), (0f, "") }) {
            World.Place(p, d > 0 ? torch.position + Vector3.forward * d : start);
            p.Run(0.02f);
            Assert.StartsWith(state, $"{light.enabled} {light.shadows} {light.shadowResolution}");
        }
        // a light that woke before any main camera measures from the camera that comes later
        s.camera.enabled = false;
        light = Object.Instantiate(torch.gameObject, hero.position + Vector3.forward * 10, Quaternion.identity).GetComponent<Light>();
        light.enabled = false;
        s.camera.enabled = true;
        p.Run(0.02f);
        Assert.True(light.enabled);
    }
}

public class SettingsTests : IClassFixture<Level2Start> {
    /// <summary>
    /// Changed is the settings line expected after every change below, both in this run and after a
    /// restart.
    /// </summary>
    const string Changed = "settings: quality Ultra, resolution 1280 x 720, showFPS False, fullscreen False, LookSens 0.75, Brightness 0.8, SoundVol 0.3, MusicVol 0.2";
    readonly Player p;
    public SettingsTests(Level2Start f) { p = f.p; }

    [Fact]
    public void SettingsAreShownSavedAndReadAtTheNextStart() {
        p.Input("OpenSettings");
        Assert.Contains("settings: quality Medium, resolution native, showFPS True, fullscreen True, LookSens 0.25, Brightness 0.5", p.Screen());
        // Two quality steps down from Medium reach Low, level 0, while the resolution still reads
        // native at 1920×1080.
        foreach (string line in new[] { "nextResolution", "prevResolution", "prevResolution", "decreaseQuality", "decreaseQuality" }) p.Input(line);
        Assert.Contains("quality Low, resolution native", p.Screen());
        Assert.Equal((1920, 1080, 0), (Screen.width, Screen.height, QualitySettings.GetQualityLevel()));
        // The 25 resolution steps reach 7680×4320, and four quality steps up from Low stop at
        // Ultra, level 3.
        for (int i = 0; i < 25; i++) p.Input("nextResolution");
        for (int i = 0; i < 4; i++) p.Input("increaseQuality");
        Assert.Contains("quality Ultra, resolution 7680 x 4320", p.Screen());
        Assert.Equal((7680, 4320, 3), (Screen.width, Screen.height, QualitySettings.GetQualityLevel()));
        // Seventeen steps back land on 1280×720, the resolution recorded in Changed.
        for (int i = 0; i < 17; i++) p.Input("prevResolution");
        foreach (string line in new[] { "showFPS False", "setMaxFPS 30", "changeLookSens 0.75", "enableFullscreen False", "changeBrightness 0.8", "changeSoundVolume 0.3" }) p.Input(line);
        // The sound volume must reach every plate's up and down sounds, the puzzle reward sound
        // and the anomaly background sound.
        AudioSource[] puzzles = Object.FindObjectsOfType<PressurePlate>().SelectMany(x => new[] { x.up, x.down })
            .Append(Object.FindObjectOfType<RunePuzzle>().rewardSound).Append(Object.FindObjectOfType<Anomaly>().backgroundSound).ToArray();
        Assert.All(puzzles, a => Assert.Equal(0.3f, a.volume));
        p.Input("changeMusicVolume 0.2");
        Assert.Equal((1280, 720, false, 0.8f, 30, false), (Screen.width, Screen.height, Screen.fullScreen, Screen.brightness, Application.targetFrameRate, Shown(p.scene, "FPS")));
        p.Input("CloseSettings");
        p.Input("OpenSettings");
        Assert.Contains(Changed, p.Screen());

        // A new Player on a freshly built scene must read the saved settings, with FPS still
        // hidden.
        Player next = new Player(Scene.Build());
        next.Run(0.1f);
        next.Input("OpenSettings");
        Assert.Contains(Changed, next.Screen());
        Assert.False(Shown(next.scene, "FPS"));
    }
}
