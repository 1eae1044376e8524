// Stand-in for Unity's legacy Input manager: key, axis and mouse state that the host sets.
using System.Collections.Generic;

namespace UnityEngine {
    public static class Input {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        /// <summary>Pixels from the bottom left of the screen; the host sets it.</summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        /// <summary>Host: holds a key down or lets it go.</summary>
        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
        /// <summary>Host: sets an axis of the input manager ("Horizontal", "Mouse X"...).</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        /// <summary>Host: lets go of every key and centres every axis.</summary>
        public static void ResetInputAxes() { keys.Clear(); axes.Clear(); }
    }

    /// <summary>Unity's key codes, with Unity's values.</summary>
    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }
}
