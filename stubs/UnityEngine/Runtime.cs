// Stand-in for Unity's runtime services the scripts use: Time, Application, Debug, Resources,
// JsonUtility, LayerMask, Screen, Display, QualitySettings, Cursor, Camera and Light. Values the
// Unity player would hold are plain state here; the host sets the few that come from the machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {
    public static class Time {
        static float frameTime, frameDelta;
        static bool inFixedStep;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float time => inFixedStep ? fixedTime : frameTime;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float fixedTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Reset() {
            frameTime = frameDelta = fixedTime = unscaledTime = unscaledDeltaTime = 0;
            frameCount = 0; timeScale = 1; inFixedStep = false;
        }
        internal static void BeginFrame(float dt) {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            frameDelta = dt * timeScale;
        }
        internal static void BeginFixedStep() { fixedTime += fixedDeltaTime; inFixedStep = true; }
        internal static void EndFixedStep() => inFixedStep = false;
        internal static void EndFixedSteps() => frameTime += frameDelta;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application {
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-data");
        /// <summary>
        /// The version is fixed at "0.1" in this stub, whereas Unity returns the application
        /// version set in the project's player settings.
        /// </summary>
        public static string version => "0.1";
        public static int targetFrameRate = -1;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
        internal static void Log(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }

    public static class Debug {
        public static void Log(object message) => Application.Log(message?.ToString() ?? "Null", LogType.Log);
        public static void LogWarning(object message) => Application.Log(message?.ToString() ?? "Null", LogType.Warning);
        public static void LogError(object message) => Application.Log(message?.ToString() ?? "Null", LogType.Error);
        public static void LogException(Exception e) => Application.Log(e.ToString(), LogType.Exception);
        /// <summary>
        /// Draws nothing in this stub, whereas Unity draws the ray as a line in the editor's Scene
        /// view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    /// <summary>Loads assets from the Resources folder copied beside the game's assembly.</summary>
    public static class Resources {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
            return file == null ? null : (T)LoadFile(file, typeof(T));
        }

        public static T[] LoadAll<T>(string path) where T : Object {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f => LoadFile(f, typeof(T))).OfType<T>().ToArray();
        }

        static Object LoadFile(string file, Type type) {
            lock (loaded) {
                if (loaded.TryGetValue(file + type, out Object o)) return o;
                o = type == typeof(TextAsset) ? new TextAsset(File.ReadAllText(file))
                    : type == typeof(Sprite) ? new Sprite()
                    : (Object)Activator.CreateInstance(type, true);
                o.name = Path.GetFileNameWithoutExtension(file);
                return loaded[file + type] = o;
            }
        }
    }

    public class TextAsset : Object {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class JsonUtility {
        /// <summary>
        /// The stub differs from Unity's JsonUtility in what it writes and reads. IncludeFields
        /// makes System.Text.Json handle public fields and also public properties. Unity's
        /// JsonUtility skips properties and also handles private fields marked SerializeField,
        /// which this stub ignores.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public struct LayerMask {
        /// <summary>Unity's built-in layers, then the project's own from index 6.</summary>
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Player", "Interactable", "Enemy", "Ground" };
        public static int NameToLayer(string name) => Array.IndexOf(layers, name);
        public static int GetMask(params string[] names) {
            int mask = 0;
            foreach (string n in names) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public static class Screen {
        public static int width = 1920, height = 1080;
        public static bool fullScreen = true;
        public static float brightness = 1f;
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public class Display {
        public static Display main = new Display();
        /// <summary>The monitor's own size; the host sets it.</summary>
        public int systemWidth = 1920, systemHeight = 1080;
    }

    public static class QualitySettings {
        /// <summary>The quality levels the project declares; the host sets them.</summary>
        public static string[] names = { "Low", "Medium", "High" };
        static int level;
        public static void SetQualityLevel(int index) => level = index;
        public static int GetQualityLevel() => level;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor {
        public static CursorLockMode lockState;
    }

    public class Camera : Behaviour {
        public float fieldOfView = 60f;
        public bool allowDynamicResolution;
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public Ray ScreenPointToRay(Vector3 pos) {
            float aspect = (float)Screen.width / Screen.height;
            float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            Vector3 local = new Vector3((pos.x / Screen.width * 2 - 1) * tan * aspect, (pos.y / Screen.height * 2 - 1) * tan, 1);
            return new Ray(transform.position, transform.rotation * local.normalized);
        }
    }

    public enum LightShadows { None, Hard, Soft }
    public class Light : Behaviour {
        public LightShadows shadows;
        public Rendering.LightShadowResolution shadowResolution;
    }

    public struct Ray {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }
}

namespace UnityEngine.Rendering {
    public enum LightShadowResolution { FromQualitySettings = -1, Low, Medium, High, VeryHigh }
}
