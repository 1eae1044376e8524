// Stand-in for the Unity Input System package (com.unity.inputsystem): binding overrides, their
// JSON save and load, binding display strings and interactive rebinding
// (InputActionRebindingExtensions and its RebindingOperation). A started rebinding completes on the
// next control the host presses through InputSystem.Press.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem {
    public static class InputActionRebindingExtensions {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path) {
            CheckIndex(action, bindingIndex);
            action.bindingArray[bindingIndex].overridePath = path;
        }

        public static void RemoveAllBindingOverrides(this InputActionAsset asset) {
            foreach (InputAction a in asset.AllActions)
                for (int i = 0; i < a.bindingArray.Length; i++) a.bindingArray[i].overridePath = null;
        }

        /// <summary>Unity's format: {"bindings":[{"action":"Map/Action","id":"binding id","path":"override",
        /// "interactions":"","processors":""}]}, one entry per overridden binding.</summary>
        public static string SaveBindingOverridesAsJson(this InputActionAsset asset) {
            var entries = asset.AllActions.SelectMany(a => a.bindingArray.Where(b => b.hasOverrides).Select(b => new {
                action = a.ToString(), id = b.id.ToString(), path = b.overridePath, interactions = "", processors = "" }));
            return JsonSerializer.Serialize(new { bindings = entries.ToArray() },
                new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        /// <summary>Applies overrides saved by SaveBindingOverridesAsJson, finding each binding by its id.
        /// As in Unity, existing overrides are removed first (removeExisting) and unreadable JSON throws an
        /// ArgumentException; an id that no binding has is warned about.</summary>
        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true) {
            if (removeExisting) asset.RemoveAllBindingOverrides();
            if (string.IsNullOrEmpty(json)) return;
            JsonElement root = ControlPaths.ParseJson(json);
            if (!root.TryGetProperty("bindings", out JsonElement list) || list.ValueKind != JsonValueKind.Array) return;
            foreach (JsonElement entry in list.EnumerateArray()) {
                string id = ControlPaths.Str(entry, "id"), path = ControlPaths.Str(entry, "path");
                bool applied = false;
                if (Guid.TryParse(id, out Guid guid))
                    foreach (InputAction a in asset.AllActions) {
                        int i = Array.FindIndex(a.bindingArray, b => b.id == guid);
                        if (i < 0) continue;
                        a.bindingArray[i].overridePath = string.IsNullOrEmpty(path) ? null : path;
                        applied = true;
                        break;
                    }
                if (!applied) Debug.LogWarning("Could not override binding as no existing binding was found with the id: " + id);
            }
        }

        // Unity's display formats of the composites; other composites join their parts with "/".
        static readonly Dictionary<string, string[]> compositeFormats = new Dictionary<string, string[]> {
            { "2dvector", new[] { "up", "left", "down", "right" } }, { "dpad", new[] { "up", "left", "down", "right" } },
            { "1daxis", new[] { "negative", "positive" } }, { "axis", new[] { "negative", "positive" } },
        };

        /// <summary>The control's short name from the effective path ("Space", "K", "LMB", "A"); a composite
        /// shows its parts as Unity formats them ("W/A/S/D").</summary>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex) {
            CheckIndex(action, bindingIndex);
            InputBinding[] b = action.bindingArray;
            if (!b[bindingIndex].isComposite) return ControlPaths.DisplayName(b[bindingIndex].effectivePath);
            List<InputBinding> parts = new List<InputBinding>();
            for (int j = bindingIndex + 1; j < b.Length && b[j].isPartOfComposite; j++) parts.Add(b[j]);
            if (compositeFormats.TryGetValue(ControlPaths.CompositeName(b[bindingIndex].path), out string[] order))
                return string.Join("/", order.Select(n => ControlPaths.DisplayName(
                    parts.FirstOrDefault(p => string.Equals(p.name, n, StringComparison.OrdinalIgnoreCase)).effectivePath)));
            return string.Join("/", parts.Select(p => ControlPaths.DisplayName(p.effectivePath)));
        }

        /// <summary>
        /// As Unity sets it up: the action's expected control type (or "Button" for button actions),
        /// pointer position and delta excluded, Escape cancels unless a button is expected. With a
        /// bindingIndex the override goes to that binding (a composite entry throws); with -1 it goes to
        /// the action's first binding that is not a composite entry.
        /// </summary>
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) {
            if (action == null) throw new ArgumentNullException(nameof(action));
            RebindingOperation rebind = new RebindingOperation().WithAction(action)
                .WithControlsExcluding("<Pointer>/delta").WithControlsExcluding("<Pointer>/position")
                .WithControlsExcluding("<Touchscreen>/touch*/position").WithControlsExcluding("<Touchscreen>/touch*/delta")
                .WithControlsExcluding("<Mouse>/clickCount");
            if (rebind.expectedControlType != "Button") rebind.WithCancelingThrough("<Keyboard>/escape");
            if (bindingIndex >= 0) {
                CheckIndex(action, bindingIndex);
                if (action.bindingArray[bindingIndex].isComposite)
                    throw new InvalidOperationException($"Cannot perform rebinding on composite binding {bindingIndex} of '{action}'");
                rebind.WithTargetBinding(bindingIndex);
            }
            return rebind;
        }

        static void CheckIndex(InputAction action, int bindingIndex) {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (bindingIndex < 0 || bindingIndex >= action.bindingArray.Length)
                throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Binding index {bindingIndex} is out of range for action '{action}' with {action.bindingArray.Length} bindings");
        }

        public sealed class RebindingOperation : IDisposable {
            internal static readonly List<RebindingOperation> running = new List<RebindingOperation>();
            InputAction actionToRebind;
            int targetBindingIndex = -1;
            string cancelPath;
            readonly List<string> excludedPaths = new List<string>();
            Action<RebindingOperation> onComplete, onCancel;

            public string expectedControlType { get; private set; }
            public InputControl selectedControl { get; private set; }
            bool started;

            public RebindingOperation WithAction(InputAction action) {
                if (action == null) throw new ArgumentNullException(nameof(action));
                if (action.enabled) throw new InvalidOperationException($"Cannot rebind action '{action}' while it is enabled");
                actionToRebind = action;
                if (!string.IsNullOrEmpty(action.expectedControlType)) expectedControlType = action.expectedControlType;
                else if (action.type == InputActionType.Button) expectedControlType = "Button";
                return this;
            }

            /// <summary>A composite part expects the part's control type (a button for the vector and axis composites).</summary>
            public RebindingOperation WithTargetBinding(int bindingIndex) {
                targetBindingIndex = bindingIndex;
                InputBinding[] b = actionToRebind?.bindingArray;
                if (b != null && bindingIndex < b.Length && b[bindingIndex].isPartOfComposite) {
                    int c = bindingIndex;
                    while (c > 0 && !b[c].isComposite) c--;
                    if (compositeFormats.ContainsKey(ControlPaths.CompositeName(b[c].path))) expectedControlType = "Button";
                }
                return this;
            }

            public RebindingOperation WithControlsExcluding(string path) { excludedPaths.Add(path); return this; }
            public RebindingOperation WithCancelingThrough(string binding) { cancelPath = binding; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }

            public RebindingOperation Start() {
                if (started) return this;
                if (actionToRebind == null) throw new InvalidOperationException("Must have an action (call WithAction()) to apply the binding to");
                if (actionToRebind.bindingArray.Length == 0)
                    throw new InvalidOperationException($"Action '{actionToRebind}' must have at least one existing binding");
                if (actionToRebind.enabled) throw new InvalidOperationException($"Cannot rebind action '{actionToRebind}' while it is enabled");
                started = true;
                running.Add(this);
                return this;
            }

            public RebindingOperation Cancel() {
                if (!started) return this;
                started = false;
                running.Remove(this);
                Invoke(onCancel);
                return this;
            }

            public void Dispose() {
                started = false;
                running.Remove(this);
            }

            /// <summary>A control pressed while the operation runs; true when it completed or canceled it.</summary>
            internal bool OnControl(string path) {
                if (!started) return false;
                if (cancelPath != null && ControlPaths.Matches(cancelPath, path, false)) { Cancel(); return true; }
                if (excludedPaths.Any(p => ControlPaths.Matches(p, path, true))) return false;
                if (expectedControlType != null && !ControlPaths.IsBasedOn(ControlPaths.Layout(path), expectedControlType)) return false;
                int index = targetBindingIndex >= 0 ? targetBindingIndex : Array.FindIndex(actionToRebind.bindingArray, b => !b.isComposite);
                if (index < 0) throw new InvalidOperationException($"No binding of '{actionToRebind}' to rebind");
                selectedControl = new InputControl(path);
                actionToRebind.ApplyBindingOverride(index, path);
                started = false;
                running.Remove(this);
                Invoke(onComplete);
                selectedControl = null; // Unity clears its candidates once the callbacks have run
                return true;
            }

            void Invoke(Action<RebindingOperation> callback) {
                try { callback?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
