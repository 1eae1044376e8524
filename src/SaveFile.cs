/*
 * Stores game progress and settings as JSON through JsonUtility under
 * Application.persistentDataPath. Each slot has its own save file, and loading a missing slot
 * creates, writes and returns a fresh save with a random seed. Settings live in one file; when
 * that file is missing, defaults are returned without being written.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class SaveData {
    /// <summary>
    /// New saves begin with health 10.
    /// </summary>
    public float health = 10;
    public float herbs;

    public PWeapon rHandWeapon;
    public PWeapon lHandWeapon;
    public PWeapon backWeapon;

    public bool quiver;
    public bool fastStrike1;
    public bool strongStrike1;
    public bool fastStrike3;
    public bool strongStrike2;
    public bool holster;
    public bool parry;
    public bool dodge;
    public bool fastStrike2;
    public bool throwWeapon;

    public int healthLevel;
    public int staminaLevel;
    public int herbsLevel;

    public bool climb;
    public bool raven;
    public bool anomaly;
    public bool glide;
    public bool slide;
    public bool wallJump;

    public int level;
    public int skills;
    public int cairns;
    public int deaths;
    public int kills;
    public int puzzles;
    public int daytime;
    public int flowers;
    public float difficulty;

    public int seed;

    public string timestamp;
}

class SaveFile {
    /// <summary>
    /// The slot number and format are appended, so slot 2 becomes save2.json in the persistent data
    /// folder.
    /// </summary>
    static string savePath = $"{Application.persistentDataPath}/save";
    static string settingsPath = $"{Application.persistentDataPath}/settings.json";
    static string format = ".json";
    public static void Save(SaveData save, int slot) {
        // Every save stamps the current local time as a string.
        save.timestamp = DateTime.Now.ToString();
        string json = JsonUtility.ToJson(save);
        File.WriteAllText(savePath + slot + format, json);
    }
    public static SaveData Load(int slot) {
        if (File.Exists(savePath + slot + format)) {
            string json = File.ReadAllText(savePath + slot + format);
            return JsonUtility.FromJson<SaveData>(json);
        } else {
            // The logged path omits the slot number and extension.
            Debug.Log($"save file not found at: {savePath}");
            SaveData fresh = new();
            // The seed lies in 0 to 999999, since the integer Range excludes its upper bound.
            fresh.seed = UnityEngine.Random.Range(0, 1000000);
            Save(fresh, slot);
            return fresh;
        }
    }
    public static void Delete(int slot) {
        if (File.Exists(savePath + slot + format)) {
            File.Delete(savePath + slot + format);
        }
    }

    public static void SaveSettings(Settings save) {
        string json = JsonUtility.ToJson(save);
        File.WriteAllText(settingsPath, json);
    }
    public static Settings LoadSettings() {
        if (File.Exists(settingsPath)) {
            string json = File.ReadAllText(settingsPath);
            return JsonUtility.FromJson<Settings>(json);
        } else {
            Debug.Log($"settings file not found at: {settingsPath}");
            // The defaults are not written to disk until SaveSettings is called.
            return new Settings();
        }
    }
}

[Serializable]
public class Settings {
    public int saveSlot;
    public int resolution;

    public bool showFPS = true;
    public bool fullScreen = true;

    public float lookSens = 0.25f;
    public int quality = 1;

    public float brightness = 0.5f;
    public float soundVol = 0.5f;
    public float musicVol = 0.5f;

    public string controls = "";
}
