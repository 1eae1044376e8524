// The controls menu rebinds through the input system and keeps the overrides in settings.
// The menu needs no island, so each start opens it at once.
using System.IO;
using Host;
using TMPro;
using UnityEngine;
using Xunit;

public class ControlsTests {
    /// <summary>
    /// With clean false, World.Clean is skipped, so a second Open after a rebind shows whether the
    /// bindings saved by the first come back at the next start. One 0.02 s step runs before the
    /// menu is opened.
    /// </summary>
    static Player Open(bool clean = true) {
        if (clean) World.Clean();
        Player p = new Player(Scene.Build());
        p.Run(0.02f);
        p.Input("OpenControls");
        return p;
    }

    /// <summary>
    /// Reads the keyboard-and-mouse label of one action row. Transform.Find returns null if any
    /// name on the path is missing, so a wrong action name fails here with a null reference.
    /// </summary>
    static string Keys(Player p, string action) =>
        p.scene.game.transform.Find("Controls/" + action + "/MnK/Text").GetComponent<TextMeshProUGUI>().text;

    static string SettingsFile => Path.Combine(World.Data, "settings.json");

    [Fact]
    public void KeyboardRebindShowsSavesAndComesBackAtTheNextStart() {
        Player p = Open();
        Assert.Contains("control Jump: gamepad A, keyboard Space", p.Screen());
        p.Input("rebind Jump mnk");
        // While a rebind waits for a key, the row's label shows this prompt in place of its
        // binding.
        Assert.Equal("Press a button...", Keys(p, "Jump"));
        // a second rebind cancels the first, whose binding shows again
        p.Input("rebind Jump gamepad");
        Assert.Contains("control Jump: gamepad Press a button..., keyboard Space", p.Screen());
        p.Input("rebind Jump mnk");
        p.Input("press <Keyboard>/k");
        Assert.Contains("control Jump: gamepad A, keyboard K", p.Screen());
        // The override is stored as a string in the controls field of settings.json, and it names
        // the key path that was pressed.
        Assert.Contains("<Keyboard>/k", JsonUtility.FromJson<Settings>(File.ReadAllText(SettingsFile)).controls);
        Assert.Contains("control Jump: gamepad A, keyboard K", Open(false).Screen());
    }

    [Fact]
    public void CompositeWalksItsPartsAndUnreadableControlsKeepTheDefaults() {
        Player p = Open();
        p.Input("rebind Move mnk");
        // Escape ends the rebind without a change: Move stays enabled and its label still reads W,
        // the first part of the composite.
        p.Input("press <Keyboard>/escape");
        Assert.True(p.scene.actions.FindAction("Move").enabled && Keys(p, "Move") == "W");
        p.Input("rebind Move mnk");
        // The Move composite takes one key per part. After each of the first three presses the row
        // still shows the prompt, and the fourth press ends the rebind.
        foreach (string key in new[] { "i", "k", "j" }) {
            p.Input("press <Keyboard>/" + key);
            Assert.Equal("Press a button...", Keys(p, "Move"));
        }
        p.Input("press <Keyboard>/l");
        // Once the rebind is done, the label shows the part bound last, L, while the screen line
        // lists all four keys.
        Assert.Equal("L", Keys(p, "Move"));
        Assert.True(p.scene.actions.FindAction("Move").enabled);
        Assert.Contains("control Move: gamepad LS, keyboard I/J/K/L", Open(false).Screen());

        // Writes settings whose controls string is cut off after its opening bracket. The next
        // start then shows the default bindings for both Move and Jump.
        File.WriteAllText(SettingsFile, JsonUtility.ToJson(new Settings { controls = "{\"bindings\":[" }));
        p = Open(false);
        Assert.Contains("control Move: gamepad LS, keyboard W/A/S/D", p.Screen());
        Assert.Contains("control Jump: gamepad A, keyboard Space", p.Screen());
    }
}
