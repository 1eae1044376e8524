// The start: plays the Unity player's part. Builds the scene, runs the loop, hands each input line
// to the game's own handlers and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host {
    /// <summary>
    /// Drives the game with no Unity player. Main sets the invariant culture, handles the --music
    /// and --data switches and builds either the full scene or the prototype. It then reads
    /// commands from standard input until input ends or the application quits. Each command is
    /// echoed, passed to Player.Input and followed by Player.Screen's text dump; an exception is
    /// printed after a '!' and the run goes on. Player turns command words into Input System
    /// presses, pointer events, reflective calls on Munu handlers or public GameStatus methods. It
    /// then advances the loop one 0.02 s frame, or many frames for wait.
    /// </summary>
    public static class Program {
        public static int Main(string[] args) {
            // The invariant culture makes command arguments parse, and printed numbers format,
            // with a dot whatever the machine's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (args.Contains("--music")) {
                // Music's OnValidate writes the file and clears the flag.
                Directory.CreateDirectory("Assets/Sounds");
                // On this path no scene or loop is built: Tick alone produces the output, then
                // Main returns.
                Tick(new GameObject("Music").AddComponent<Music>());
                Console.WriteLine("written: " + Path.GetFullPath("Assets/Sounds/output1.wav"));
                return 0;
            }
            // Each --data needs a following value, hence i + 1 < args.Length. If the switch is
            // given more than once, the last value wins.
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--data") Application.persistentDataPath = Path.GetFullPath(args[i + 1]);
            Directory.CreateDirectory(Application.persistentDataPath);
            bool quit = false;
            // Quitting only sets a flag, which the loop checks before reading the next line. The
            // command that caused the quit still gets its screen printed.
            Application.quitting += () => quit = true;
            // Plain Log messages are dropped; every other log type goes to standard error, apart
            // from the screen dump on standard output.
            Application.logMessageReceived += (message, _, type) => {
                if (type != LogType.Log) Console.Error.WriteLine(type + ": " + message);
            };
            // The word prototype anywhere among the arguments selects the first-person prototype;
            // otherwise the full scene is built.
            Player player = args.Contains("prototype") ? new Player(Prototype.Build()) : new Player(Scene.Build());
            // One frame runs before print is assigned, so a loading line changed in this first
            // frame is not printed.
            player.Run(0.02f);
            player.print = Console.WriteLine;
            Console.WriteLine(player.Screen());
            string line;
            while (!quit && (line = Console.ReadLine()) != null) {
                // Blank lines and lines starting with # never reach Input, which would fail on an
                // empty word list.
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                // Reflective Invoke wraps a handler's exception in TargetInvocationException, so
                // the inner message is shown when there is one.
                try { player.Input(line); } catch (Exception e) { Console.WriteLine("! " + (e.InnerException ?? e).Message); }
                Console.WriteLine(player.Screen());
            }
            return 0;
        }

        /// <summary>The editor's generate tick: the component's generate flag set, then its OnValidate.</summary>
        public static void Tick(MonoBehaviour c) {
            // The component needs a public instance field named generate and a non-public instance
            // OnValidate; if either is absent, the lookup returns null and this line or the next
            // throws.
            c.GetType().GetField("generate").SetValue(c, true);
            c.GetType().GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
        }
    }

    /// <summary>Takes the input lines the player would give and reads back the screen.</summary>
    public class Player {
        public readonly Scene scene;
        public readonly Prototype prototype;
        /// <summary>
        /// Maps a command word to the Munu handler it invokes. A word not listed here and not
        /// handled earlier in Input falls through to Button.
        /// </summary>
        readonly Dictionary<string, string> handlers = new Dictionary<string, string> {
            ["move"] = "OnMove", ["look"] = "OnLook", ["sprint"] = "OnSprint", ["jump"] = "OnJump", ["dodge"] = "OnDodge",
            ["aim"] = "OnAim", ["attack"] = "OnAttack", ["heavy"] = "OnHeavyAttack", ["parry"] = "OnParry", ["swap"] = "OnSwap",
            ["drop"] = "OnDrop", ["heal"] = "OnHeal", ["interact"] = "OnInteract",
        };
        /// <summary>
        /// These are action names that differ from the command word. Other commands use the word
        /// with its first letter upper-cased, so jump looks up Jump, while heavy looks up
        /// HeavyAttack.
        /// </summary>
        readonly Dictionary<string, string> actionNames = new Dictionary<string, string> {
            ["heavy"] = "HeavyAttack",
        };

        /// <summary>Where the host prints the loading lines a wait shows.</summary>
        public Action<string> print;

        public Player(Scene scene) { this.scene = scene; }
        public Player(Prototype prototype) { this.prototype = prototype; }

        /// <summary>Runs frames of 0.02 s; a new loading line goes to print as it appears.</summary>
        public void Run(float seconds) {
            // In the prototype, scene is null, so text is null and no loading line is ever
            // printed.
            UnityEngine.UI.Text text = scene?.meshGen.loadingUI.Find("Text").GetComponent<UnityEngine.UI.Text>();
            // The frame count is seconds over the frame length, rounded: wait 1.5 runs 75 frames.
            for (int i = Mathf.RoundToInt(seconds / 0.02f); i > 0; i--) {
                string before = text?.text;
                Loop.Frame(0.02f);
                // A line is printed only while the loading text is visible and has changed during
                // the frame. Only its last line is shown, with the progress slider to two
                // decimals.
                if (print != null && text != null && text.gameObject.activeInHierarchy && text.text != before)
                    print($"  loading: {text.text.Split('\n')[^1]} (progress {scene.meshGen.loadingUI.Find("Progress").GetComponent<Slider>().value:0.00})");
            }
        }

        /// <summary>Handles one input line.</summary>
        public void Input(string line) {
            // RemoveEmptyEntries makes repeated spaces act as one.
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string cmd = w[0];
            // A trailing release selects the release form of the command. A line that is just
            // release has the one word as its command.
            bool release = w.Length > 1 && w[^1] == "release";
            // wait is checked before the prototype branch, so it works in both scenes and adds no
            // extra frame.
            if (cmd == "wait") { Run(F(w[1])); return; }
            if (prototype != null) { prototype.Input(w); Loop.Frame(0.02f); return; }
            if (cmd == "press") InputSystem.Press(w[1]);
            else if (cmd == "rebind") {
                // The control is Controls/<second word>. A third word gamepad rebinds the gamepad
                // binding; any other word rebinds the mouse-and-keyboard one.
                ControlRebind c = scene.game.transform.Find("Controls/" + w[1]).GetComponent<ControlRebind>();
                if (w[2] == "gamepad") c.RebindGamepad(); else c.RebindMnK();
            } else if (cmd == "pointer") {
                // The path is every word after pointer, minus a trailing release, joined with
                // single spaces. Every handler component on that object gets the same event.
                GameObject target = scene.game.transform.Find(string.Join(' ', w[1..(release ? ^1 : ^0)])).gameObject;
                PointerEventData e = new PointerEventData(EventSystem.current);
                if (release) foreach (IPointerUpHandler h in target.GetComponents<IPointerUpHandler>()) h.OnPointerUp(e);
                else foreach (IPointerDownHandler h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(e);
            } else if (cmd == "select") EventSystem.current.SetSelectedGameObject(scene.game.transform.Find(line.Trim().Substring(7)).gameObject);
            else if (cmd == "escape") scene.game.Escape(Context(release, 1f, scene.actions.FindAction("Escape")));
            else if (cmd == "submit") {
                if (release) InputSystem.Release("<Keyboard>/enter"); else InputSystem.Press("<Keyboard>/enter");
            } else if (handlers.TryGetValue(cmd, out string handler)) {
                // Three or more words without release give a Vector2 from the next two: move 0 1
                // sends (0, 1). Otherwise, move and look send Vector2.zero, and other actions send
                // 1, or 0 on release.
                object value = w.Length >= 3 && !release ? new Vector2(F(w[1]), F(w[2])) : cmd == "move" || cmd == "look" ? Vector2.zero : (object)(release ? 0f : 1f);
                InputAction action = scene.actions.FindAction(actionNames.GetValueOrDefault(cmd, char.ToUpper(cmd[0]) + cmd.Substring(1)));
                // A heal press is sent as Started, not Performed; its release is Canceled like the
                // others.
                InputAction.CallbackContext ctx = cmd == "heal" && !release
                    ? new InputAction.CallbackContext(InputActionPhase.Started, value, action) : Context(release, value, action);
                typeof(Munu).GetMethod(handler).Invoke(scene.munu, new object[] { ctx });
            } else Button(w);
            // Every command except wait ends with exactly one frame, so its effect shows in the
            // screen printed next.
            Loop.Frame(0.02f);
        }

        static InputAction.CallbackContext Context(bool release, object value, InputAction action) =>
            new InputAction.CallbackContext(release ? InputActionPhase.Canceled : InputActionPhase.Performed, value, action);

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>A menu button: a public GameStatus method called with its arguments.</summary>
        void Button(string[] w) {
            // Takes the first public GameStatus method, in GetMethods order, whose name matches
            // and whose parameter count equals the remaining word count. A wrong count is reported
            // as unknown input.
            MethodInfo m = typeof(GameStatus).GetMethods().FirstOrDefault(x => x.Name == w[0] && x.GetParameters().Length == w.Length - 1)
                ?? throw new ArgumentException("unknown input: " + w[0]);
            // Each word is converted to its parameter's type with the invariant culture, so "2"
            // becomes 2 for an int. A word that cannot be converted throws before the call.
            object[] args = m.GetParameters().Select((p, i) => Convert.ChangeType(w[i + 1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            m.Invoke(scene.game, args);
        }

        /// <summary>
        /// Null counts as hidden, as does an object whose own active flag or any parent's flag is
        /// off.
        /// </summary>
        static bool Shown(Transform t) => t != null && t.gameObject.activeInHierarchy;
        static string Text(Transform t) => t?.GetComponent<TextMeshProUGUI>()?.text;

        /// <summary>What the screen shows.</summary>
        public string Screen() {
            if (prototype != null) return prototype.Screen();
            StringBuilder sb = new StringBuilder();
            Transform ui = scene.game.transform;
            string[] menus = { "Menu", "NewGame", "Settings", "Controls", "Load", "Dialogue", "Loading" };
            // Visible menu roots are listed in this fixed order, and a zero time scale is marked
            // as paused.
            sb.AppendLine("  menus: " + string.Join(", ", menus.Where(m => Shown(ui.Find(m)))) + (Time.timeScale == 0 ? " (paused)" : ""));
            if (Shown(ui.Find("Loading"))) {
                sb.AppendLine("  loading: " + ui.Find("Loading/Text").GetComponent<UnityEngine.UI.Text>().text.Replace("\n", " | "));
                sb.AppendLine("  progress: " + ui.Find("Loading/Progress").GetComponent<Slider>().value.ToString("0.00"));
            }
            if (Shown(ui.Find("Load")))
                for (int i = 1; i <= 3; i++) {
                    Transform slot = ui.Find("Load/Save Slot " + i);
                    // A slot whose image colour equals Color.red exactly is marked current. A
                    // visible delete button adds its fill width, rounded to a whole number.
                    sb.AppendLine($"  slot {i}{(slot.GetComponent<Image>().color == Color.red ? " (current)" : "")}: {Text(slot.Find("Text")).Replace("\n", " | ")}"
                        + (Shown(ui.Find("Load/Delete " + i)) ? $" [Delete, fill {ui.Find($"Load/Delete {i}/Fill").GetComponent<RectTransform>().sizeDelta.x:0}]" : ""));
                }
            if (Shown(ui.Find("Settings"))) {
                Transform c = ui.Find("Settings/Container");
                sb.AppendLine($"  settings: quality {Text(c.Find("Quality/Selected"))}, resolution {Text(c.Find("Resolution/Selected"))}, " +
                    $"showFPS {c.Find("ShowFPS").GetComponent<Toggle>().isOn}, fullscreen {c.Find("Fullscreen").GetComponent<Toggle>().isOn}, " +
                    string.Join(", ", new[] { "LookSens", "Brightness", "SoundVol", "MusicVol" }.Select(s => s + " " + c.Find(s).GetComponent<Slider>().value)));
            }
            if (Shown(ui.Find("Controls")))
                foreach (Transform c in ui.Find("Controls"))
                    sb.AppendLine($"  control {c.name}: gamepad {Text(c.Find("Gamepad/Text"))}, keyboard {Text(c.Find("MnK/Text"))}");
            if (Shown(ui.Find("Dialogue"))) {
                sb.AppendLine("  dialogue: " + Text(ui.Find("Dialogue/Text")));
                int n = 0;
                // Options are numbered among the visible ones only, so a hidden option leaves no
                // gap.
                foreach (Transform o in ui.Find("Dialogue/Options"))
                    if (Shown(o)) sb.AppendLine($"  option {n++}: {Text(o.Find("Text"))}");
            }
            // The type pattern plus Unity's bool conversion skips both no selection and a
            // destroyed selected object.
            if (EventSystem.current.currentSelectedGameObject is GameObject sel && sel) sb.AppendLine("  selected: " + sel.name);
            if (Text(ui.Find("Hint")) is string hint && hint.Length > 0) sb.AppendLine("  hint: " + hint);
            if (Text(ui.Find("Prompt")) is string prompt && prompt.Length > 0) sb.AppendLine("  prompt: " + prompt);
            if (Shown(ui.Find("FPS"))) sb.AppendLine("  fps: " + Text(ui.Find("FPS")));
            Munu m = scene.munu;
            if (Shown(ui.Find("Crosshair"))) sb.AppendLine("  crosshair");
            if (scene.game.save.raven) sb.AppendLine($"  raven at {scene.raven.transform.position}");
            // Herbs are listed only while their bar is visible.
            sb.AppendLine($"  health {m.health.value:0.##}/{m.health.maxValue}" + (Shown(m.herbs.transform) ? $", herbs {m.herbs.value:0.##}/{m.herbs.maxValue}" : "")
                + $", level {scene.game.save.level}, seed {scene.game.save.seed}, difficulty {scene.game.save.difficulty}");
            // Only enemies within 50 m of the hero are listed; an enemy with a hidden health bar
            // is reported as dead.
            foreach (Enemy e in UnityEngine.Object.FindObjectsOfType<Enemy>()) {
                float d = Vector3.Distance(e.transform.position, m.character.transform.position);
                if (d < 50) sb.AppendLine($"  {e.name} {d:0.0} m away at {e.transform.position}: " + (Shown(e.health.transform) ? $"health {e.health.value}/{e.health.maxValue}" : "dead"));
            }
            // Each of the three slots shows its first child's name, or - when it is empty.
            string held = string.Join(", ", new[] { m.rHandSlot, m.lHandSlot, m.backSlot }.Select(s => s.name + " " + (s.childCount > 0 ? s.GetChild(0).name : "-")));
            // This uses Append, so the dump ends without a newline; Main's WriteLine supplies it.
            sb.Append($"  hero at {m.character.transform.position}, grounded {m.character.isGrounded}; {held}");
            return sb.ToString();
        }
    }
}
