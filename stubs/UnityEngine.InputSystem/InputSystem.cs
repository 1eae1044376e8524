// Stand-in for the Unity Input System package (com.unity.inputsystem): input action assets read
// from the .inputactions JSON, action maps, actions with their bindings and callbacks, and the
// CallbackContext handed to the game's handlers. Rebinding and override JSON are in Rebinding.cs.
// The host plays the devices' part through InputSystem.Press / Release and the public
// CallbackContext constructor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities {
    /// <summary>Read-only view of an array, as Unity returns for bindings, actions and maps.</summary>
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue> {
        readonly TValue[] array;
        internal ReadOnlyArray(TValue[] array) { this.array = array; }
        public int Count => array?.Length ?? 0;
        public TValue this[int index] => index >= 0 && index < Count ? array[index] : throw new ArgumentOutOfRangeException(nameof(index));
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem {
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public struct InputBinding {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public Guid id { get; set; }
        /// <summary>The override when there is one (an empty override disables the binding), else the path.</summary>
        public string effectivePath => overridePath ?? path;
        public bool hasOverrides => overridePath != null;
    }

    /// <summary>A device control, made from a binding path such as "&lt;Keyboard&gt;/k".</summary>
    public class InputControl {
        internal InputControl(string bindingPath) {
            ControlPaths.Split(bindingPath, out string device, out string control);
            path = "/" + device + "/" + control;
            layout = ControlPaths.Layout(bindingPath);
        }
        public string path { get; }
        public string layout { get; }
        public override string ToString() => layout + ":" + path;
    }

    public class InputActionAsset : ScriptableObject {
        InputActionMap[] maps = Array.Empty<InputActionMap>();
        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(maps);

        /// <summary>Reads the .inputactions JSON; like Unity, unreadable JSON throws an ArgumentException.</summary>
        public static InputActionAsset FromJson(string json) {
            if (json == null) throw new ArgumentNullException(nameof(json));
            JsonElement root = ControlPaths.ParseJson(json);
            InputActionAsset asset = CreateInstance<InputActionAsset>();
            asset.name = ControlPaths.Str(root, "name") ?? "";
            List<InputActionMap> maps = new List<InputActionMap>();
            if (root.TryGetProperty("maps", out JsonElement jmaps) && jmaps.ValueKind == JsonValueKind.Array)
                foreach (JsonElement jmap in jmaps.EnumerateArray()) maps.Add(InputActionMap.FromJson(jmap));
            asset.maps = maps.ToArray();
            return asset;
        }

        /// <summary>Finds an action by name (any map) or id; names ignore case as in Unity.</summary>
        public InputAction FindAction(string actionNameOrId) {
            if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
            // A "map/action" key is compared whole against each action's name here, so
            // "Player/Jump" finds nothing, whereas Unity splits it at the slash and looks up the
            // action in that map.
            return AllActions.FirstOrDefault(a => ControlPaths.NameOrId(actionNameOrId, a.name, a.id));
        }

        public void Enable() { foreach (InputAction a in AllActions) a.Enable(); }
        internal IEnumerable<InputAction> AllActions => maps.SelectMany(m => m.actions);
    }

    public sealed class InputActionMap {
        InputAction[] actionArray = Array.Empty<InputAction>();
        public string name { get; private set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(actionArray);

        internal static InputActionMap FromJson(JsonElement jmap) {
            InputActionMap map = new InputActionMap { name = ControlPaths.Str(jmap, "name") ?? "" };
            List<InputAction> actions = new List<InputAction>();
            if (jmap.TryGetProperty("actions", out JsonElement jactions) && jactions.ValueKind == JsonValueKind.Array)
                foreach (JsonElement ja in jactions.EnumerateArray()) {
                    string type = ControlPaths.Str(ja, "type");
                    string expected = ControlPaths.Str(ja, "expectedControlType");
                    actions.Add(new InputAction(ControlPaths.Str(ja, "name") ?? "",
                        Enum.TryParse(type, true, out InputActionType t) ? t : InputActionType.Value) {
                        id = ControlPaths.Id(ja), expectedControlType = string.IsNullOrEmpty(expected) ? null : expected, actionMap = map });
                }
            // The map's bindings go to their actions (by name or id) in the file's order.
            Dictionary<InputAction, List<InputBinding>> byAction = actions.ToDictionary(a => a, a => new List<InputBinding>());
            if (jmap.TryGetProperty("bindings", out JsonElement jbindings) && jbindings.ValueKind == JsonValueKind.Array)
                foreach (JsonElement jb in jbindings.EnumerateArray()) {
                    string actionName = ControlPaths.Str(jb, "action") ?? "";
                    InputAction action = actions.FirstOrDefault(a => ControlPaths.NameOrId(actionName, a.name, a.id));
                    if (action == null) continue;
                    byAction[action].Add(new InputBinding {
                        name = ControlPaths.Str(jb, "name") ?? "", id = ControlPaths.Id(jb), path = ControlPaths.Str(jb, "path") ?? "",
                        isComposite = ControlPaths.Bool(jb, "isComposite"), isPartOfComposite = ControlPaths.Bool(jb, "isPartOfComposite"),
                    });
                }
            foreach (InputAction a in actions) a.bindingArray = byAction[a].ToArray();
            map.actionArray = actions.ToArray();
            return map;
        }
    }

    public sealed class InputAction {
        internal InputBinding[] bindingArray = Array.Empty<InputBinding>();
        internal InputAction(string name, InputActionType type) { this.name = name; this.type = type; }

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; internal set; }
        public string expectedControlType { get; set; }
        public InputActionMap actionMap { get; internal set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(bindingArray);
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            InputSystem.enabledActions.Add(this);
        }

        /// <summary>As in Unity, disabling an action in progress cancels it.</summary>
        public void Disable() {
            if (!enabled) return;
            bool inProgress = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
            enabled = false;
            InputSystem.enabledActions.Remove(this);
            if (inProgress) Raise(InputActionPhase.Canceled, null);
            phase = InputActionPhase.Disabled;
        }

        /// <summary>Moves the action to a phase and runs its callbacks; a throwing callback is logged, as Unity does.</summary>
        internal void Raise(InputActionPhase newPhase, object value) {
            phase = newPhase == InputActionPhase.Canceled ? (enabled ? InputActionPhase.Waiting : InputActionPhase.Disabled) : newPhase;
            Action<CallbackContext> callbacks = newPhase == InputActionPhase.Started ? started
                : newPhase == InputActionPhase.Performed ? performed : canceled;
            if (callbacks == null) return;
            CallbackContext ctx = new CallbackContext(newPhase, value, this);
            foreach (Action<CallbackContext> callback in callbacks.GetInvocationList().Cast<Action<CallbackContext>>()) {
                try { callback(ctx); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        public override string ToString() => actionMap != null ? actionMap.name + "/" + name : name;

        public struct CallbackContext {
            readonly object value;
            /// <summary>The host's entry (Unity builds these itself): a context in a phase carrying a value
            /// (float, Vector2 or bool; null reads as the default).</summary>
            public CallbackContext(InputActionPhase phase, object value, InputAction action = null) {
                this.phase = phase; this.value = value; this.action = action;
            }
            public InputActionPhase phase { get; }
            public InputAction action { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct {
                if (value == null) return default;
                if (value is TValue v) return v;
                // A value that merely converts is accepted here, so a float of 1 read as int gives
                // 1; Unity instead throws when the requested type differs from the control's value
                // type.
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue)))
                    return (TValue)Convert.ChangeType(value, typeof(TValue), System.Globalization.CultureInfo.InvariantCulture);
                throw new InvalidOperationException(
                    $"Cannot read value of type '{typeof(TValue).Name}' from a value of type '{value.GetType().Name}' (action '{action}')");
            }
        }
    }

    /// <summary>
    /// Unity's InputSystem class; the members here are the host's additions, standing in for the devices:
    /// Press / Release actuate a control by its binding path, Reset forgets the previous scene's state.
    /// </summary>
    public static class InputSystem {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        static readonly List<string> held = new List<string>();

        /// <summary>
        /// Host entry: a control (e.g. "&lt;Keyboard&gt;/k") is pressed. It first goes to every started
        /// RebindingOperation (which completes, cancels or ignores it); if none took it, enabled actions
        /// bound to it (by effective path) start and perform, composites with the value of their held parts.
        /// </summary>
        public static void Press(string controlPath) {
            if (string.IsNullOrEmpty(controlPath)) return;
            if (!held.Contains(controlPath, StringComparer.OrdinalIgnoreCase)) held.Add(controlPath);
            bool consumed = false;
            foreach (InputActionRebindingExtensions.RebindingOperation op in InputActionRebindingExtensions.RebindingOperation.running.ToArray())
                consumed |= op.OnControl(controlPath);
            if (!consumed) Actuate(controlPath, true);
        }

        /// <summary>Host entry: a pressed control is let go; actions bound to it are canceled (composites
        /// perform again with their other held parts).</summary>
        public static void Release(string controlPath) {
            int i = held.FindIndex(h => string.Equals(h, controlPath, StringComparison.OrdinalIgnoreCase));
            if (i < 0) return;
            held.RemoveAt(i);
            Actuate(controlPath, false);
        }

        /// <summary>Host entry: disables every action, drops running rebinds and held controls (a new scene).</summary>
        public static void Reset() {
            foreach (InputAction a in enabledActions.ToArray()) a.Disable();
            InputActionRebindingExtensions.RebindingOperation.running.Clear();
            held.Clear();
        }

        static bool IsHeld(string path) => path != null && held.Contains(path, StringComparer.OrdinalIgnoreCase);

        static void Actuate(string controlPath, bool down) {
            foreach (InputAction action in enabledActions.ToArray()) {
                if (!action.enabled) continue;
                InputBinding[] b = action.bindingArray;
                int i = Array.FindIndex(b, x => !x.isComposite && string.Equals(x.effectivePath, controlPath, StringComparison.OrdinalIgnoreCase));
                if (i < 0) continue;
                object value = down ? 1f : null;
                if (b[i].isPartOfComposite) {
                    int c = i;
                    while (c > 0 && !b[c].isComposite) c--;
                    float x = 0, y = 0;
                    for (int j = c + 1; j < b.Length && b[j].isPartOfComposite; j++) {
                        if (!IsHeld(b[j].effectivePath)) continue;
                        switch (b[j].name.ToLowerInvariant()) {
                            case "up": y += 1; break;
                            case "down": y -= 1; break;
                            case "left": case "negative": x -= 1; break;
                            case "right": case "positive": x += 1; break;
                        }
                    }
                    // Composite parameters are dropped, so "2DVector(mode=1)" is read like
                    // "2DVector" and its vector is always normalized; that matches Unity's default
                    // DigitalNormalized mode, but not Digital or Analog.
                    bool axis = ControlPaths.CompositeName(b[c].path) == "1daxis";
                    Vector2 v = new Vector2(x, y);
                    if (axis ? x == 0 : v.sqrMagnitude == 0) value = null;
                    else value = axis ? (object)x : v.normalized;
                }
                if (value != null) {
                    if (action.phase != InputActionPhase.Started && action.phase != InputActionPhase.Performed)
                        action.Raise(InputActionPhase.Started, value);
                    action.Raise(InputActionPhase.Performed, value);
                } else if (action.phase == InputActionPhase.Started || action.phase == InputActionPhase.Performed) {
                    action.Raise(InputActionPhase.Canceled, null);
                }
            }
        }
    }

    /// <summary>Binding paths: splitting, matching, control layouts and display names.</summary>
    static class ControlPaths {
        internal static void Split(string path, out string device, out string control) {
            device = ""; control = path ?? "";
            if (control.StartsWith("<")) {
                int close = control.IndexOf('>');
                if (close > 0) { device = control.Substring(1, close - 1); control = control.Substring(close + 1).TrimStart('/'); }
            } else if (control.StartsWith("/")) {
                int slash = control.IndexOf('/', 1);
                device = slash < 0 ? control.Substring(1) : control.Substring(1, slash - 1);
                control = slash < 0 ? "" : control.Substring(slash + 1);
            }
        }

        /// <summary>The composite's name without its parameters, lower case ("2DVector(mode=1)" -> "2dvector").</summary>
        internal static string CompositeName(string path) {
            string p = path ?? "";
            int paren = p.IndexOf('(');
            return (paren >= 0 ? p.Substring(0, paren) : p).Trim().ToLowerInvariant();
        }

        /// <summary>The control layout a path names, as far as the rebinding's expected type check needs.</summary>
        internal static string Layout(string path) {
            Split(path, out string device, out string control);
            string c = control.ToLowerInvariant();
            if (c.EndsWith("/x") || c.EndsWith("/y")) return "Axis";
            switch (c) {
                case "leftstick": case "rightstick": return "Stick";
                case "dpad": return "Dpad";
                case "delta": case "scroll": return "Delta";
                case "position": return "Vector2";
            }
            return device.Equals("Keyboard", StringComparison.OrdinalIgnoreCase) ? "Key" : "Button";
        }

        static readonly Dictionary<string, string> baseLayouts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            { "Key", "Button" }, { "Button", "Axis" }, { "Stick", "Vector2" }, { "Dpad", "Vector2" }, { "Delta", "Vector2" },
        };
        internal static bool IsBasedOn(string layout, string expected) {
            for (string l = layout; l != null; l = baseLayouts.TryGetValue(l, out string b) ? b : null)
                if (string.Equals(l, expected, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>Does a pattern ("&lt;Pointer&gt;/delta", "&lt;Touchscreen&gt;/touch*/position") match a control's
        /// binding path; with prefix, the pattern may name only the first components.</summary>
        internal static bool Matches(string pattern, string path, bool prefix) {
            Split(pattern, out string pd, out string pc);
            Split(path, out string d, out string c);
            bool deviceMatch = pd == "*" || pd.Equals(d, StringComparison.OrdinalIgnoreCase)
                || pd.Equals("Pointer", StringComparison.OrdinalIgnoreCase) && new[] { "Mouse", "Pen", "Touchscreen" }.Contains(d, StringComparer.OrdinalIgnoreCase);
            if (!deviceMatch) return false;
            string[] pp = pc.Length == 0 ? new string[0] : pc.Split('/'), cp = c.Length == 0 ? new string[0] : c.Split('/');
            if (pp.Length > cp.Length || !prefix && pp.Length != cp.Length) return false;
            for (int i = 0; i < pp.Length; i++)
                if (!System.Text.RegularExpressions.Regex.IsMatch(cp[i], "^" + System.Text.RegularExpressions.Regex.Escape(pp[i]).Replace("\\*", ".*") + "$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase)) return false;
            return true;
        }

        // Unity's short display names for the controls the game binds; other controls show their name.
        static readonly Dictionary<string, string> names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            { "Mouse/leftButton", "LMB" }, { "Mouse/rightButton", "RMB" }, { "Mouse/middleButton", "MMB" },
            { "Gamepad/buttonSouth", "A" }, { "Gamepad/buttonEast", "B" }, { "Gamepad/buttonWest", "X" }, { "Gamepad/buttonNorth", "Y" },
            { "Gamepad/leftShoulder", "LB" }, { "Gamepad/rightShoulder", "RB" }, { "Gamepad/leftTrigger", "LT" }, { "Gamepad/rightTrigger", "RT" },
            { "Gamepad/leftStick", "LS" }, { "Gamepad/rightStick", "RS" }, { "Gamepad/leftStickPress", "LSB" }, { "Gamepad/rightStickPress", "RSB" },
            { "Gamepad/dpad", "D-Pad" }, { "Gamepad/dpad/up", "D-Pad Up" }, { "Gamepad/dpad/down", "D-Pad Down" },
            { "Gamepad/dpad/left", "D-Pad Left" }, { "Gamepad/dpad/right", "D-Pad Right" },
        };

        /// <summary>"&lt;Keyboard&gt;/space" -> "Space", "&lt;Keyboard&gt;/k" -> "K", "&lt;Mouse&gt;/leftButton" -> "LMB",
        /// "&lt;Keyboard&gt;/leftShift" -> "Left Shift"; an empty path shows "".</summary>
        internal static string DisplayName(string path) {
            if (string.IsNullOrEmpty(path)) return "";
            Split(path, out string device, out string control);
            if (names.TryGetValue(device + "/" + control, out string known)) return known;
            string last = control.Substring(control.LastIndexOf('/') + 1);
            if (last.StartsWith("digit", StringComparison.OrdinalIgnoreCase) && last.Length == 6) return last.Substring(5);
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            for (int i = 0; i < last.Length; i++) {
                if (i > 0 && char.IsUpper(last[i]) && !char.IsUpper(last[i - 1])) s.Append(' ');
                s.Append(i == 0 || last[i - 1] == ' ' ? char.ToUpperInvariant(last[i]) : last[i]);
            }
            return s.ToString();
        }

        internal static JsonElement ParseJson(string json) {
            try {
                using (JsonDocument doc = JsonDocument.Parse(json)) {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON parse error: the root is not an object.");
                    return doc.RootElement.Clone();
                }
            } catch (JsonException e) {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
        internal static string Str(JsonElement e, string prop) =>
            e.TryGetProperty(prop, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        internal static bool Bool(JsonElement e, string prop) =>
            e.TryGetProperty(prop, out JsonElement v) && (v.ValueKind == JsonValueKind.True);
        internal static Guid Id(JsonElement e) => Guid.TryParse(Str(e, "id"), out Guid g) ? g : Guid.NewGuid();
        internal static bool NameOrId(string key, string name, Guid id) =>
            string.Equals(key, name, StringComparison.OrdinalIgnoreCase) || Guid.TryParse(key, out Guid g) && g == id;
    }
}
