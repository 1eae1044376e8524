// Test helpers: one data folder per test process, cleaned for each scene, and the host's scene
// started as the player would start it.
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World {
    static World() {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "vill-tests-" + System.Environment.ProcessId);
        Directory.CreateDirectory(Application.persistentDataPath);
    }

    public static string Data => Application.persistentDataPath;

    public static void Clean() {
        foreach (string f in Directory.GetFiles(Data)) File.Delete(f);
    }

    /// <summary>Writes slot 0 as a saved game would be, so the start loads it.</summary>
    public static void Slot(int seed, int level = 0, float difficulty = 1) =>
        File.WriteAllText(Path.Combine(Data, "save0.json"), JsonUtility.ToJson(new SaveData { seed = seed, level = level, difficulty = difficulty }));

    /// <summary>Stands the hero at a spot as BuildingGen.PlacePlayer does.</summary>
    public static void Place(Player p, Vector3 at) {
        CharacterController c = p.scene.munu.character;
        c.enabled = false;
        c.transform.position = at;
        c.enabled = true;
    }

    /// <summary>Builds the host's scene and runs it until the island is built and the loading screen is gone.</summary>
    public static Player Start(bool clean = true, float maxSeconds = 60) {
        if (clean) Clean();
        Player p = new Player(Scene.Build());
        Transform loading = p.scene.meshGen.loadingUI;
        p.Run(0.1f);
        for (float t = 0; t < maxSeconds && loading.gameObject.activeSelf; t += 1) p.Run(1);
        return p;
    }
}
