// The music file, and the save-file rules that the start and the save slots rest on.
using System.IO;
using System.Reflection;
using NAudio.Wave;
using UnityEngine;
using Xunit;

public class SaveAndMusicTests {
    /// <summary>
    /// Resolves a file name inside the test data folder.
    /// </summary>
    static string At(string name) => Path.Combine(World.Data, name);

    [Fact]
    public void MusicWritesTenPhrasesOfMonoWav() {
        string cwd = Directory.GetCurrentDirectory(), dir = At("music");
        // Generate writes its wav files relative to the working directory, so the test switches
        // into a folder under the data folder. The finally block restores the old directory even
        // when Generate throws.
        Directory.CreateDirectory(Path.Combine(dir, "Assets", "Sounds"));
        Directory.SetCurrentDirectory(dir);
        Music music = new GameObject("Music").AddComponent<Music>();
        try { music.Generate(); }
        finally { Directory.SetCurrentDirectory(cwd); }
        // a phrase that steps below index 0 goes on an octave down
        Assert.Equal(103.83 / 2, music.note(-1), 3);
        using WaveFileReader wav = new WaveFileReader(Path.Combine(dir, "Assets", "Sounds", "output1.wav"));
        // The file must be 44.1 kHz, 16-bit mono.
        Assert.Equal((44100, 16, 1), (wav.WaveFormat.SampleRate, wav.WaveFormat.BitsPerSample, wav.WaveFormat.Channels));
        // Ten phrases of a 0.2 s note and 2 to 6 notes of 0.2, 0.4 or 0.6 s: 6 s to 38 s.
        Assert.InRange(wav.TotalTime.TotalSeconds, 6, 38.01);
    }

    [Fact]
    public void SlotsAreSeededSavedAndDeleted() {
        World.Clean();
        // Loading a missing slot creates its file and picks a seed. A second load reads that same
        // seed back.
        SaveData fresh = SaveFile.Load(1);
        Assert.True(File.Exists(At("save1.json")));
        Assert.Equal(fresh.seed, SaveFile.Load(1).seed);
        Assert.InRange(fresh.seed, 0, 999999);

        SaveData saved = new SaveData();
        FieldInfo[] fields = typeof(SaveData).GetFields();
        // Each public field gets a value set by its index. A float at index 3 gets 3.5 and an int
        // there gets 4; bools get true, weapons cycle through 1 to 12, and any other field type
        // gets an empty string.
        for (int i = 0; i < fields.Length; i++) {
            FieldInfo f = fields[i];
            object v = f.FieldType == typeof(float) ? i + 0.5f : f.FieldType == typeof(int) ? i + 1 : f.FieldType == typeof(bool) ? true
                : f.FieldType == typeof(PWeapon) ? (PWeapon)(i % 12 + 1) : (object)"";
            f.SetValue(saved, v);
        }
        SaveFile.Save(saved, 2);
        SaveData loaded = SaveFile.Load(2);
        // The timestamp is filled in by the save even though the loop left string fields empty.
        Assert.NotEmpty(loaded.timestamp);
        foreach (FieldInfo f in fields) Assert.Equal(f.GetValue(saved), f.GetValue(loaded));

        SaveFile.Delete(2);
        // Deleting slot 2 removes only its own file.
        Assert.False(File.Exists(At("save2.json")));
        Assert.True(File.Exists(At("save1.json")));
    }

    [Fact]
    public void MissingSettingsAreDefaultsAndNotWritten() {
        World.Clean();
        Settings s = SaveFile.LoadSettings(), d = new Settings();
        foreach (FieldInfo f in typeof(Settings).GetFields()) Assert.Equal(f.GetValue(d), f.GetValue(s));
        // With no settings file the defaults come back and the data folder stays empty.
        Assert.Empty(Directory.GetFiles(World.Data));
    }
}
