// The tutorial hints, reward and portal to the next level, and Trokar's dialogue, through the
// host's scene, and the dialogue rules they rest on.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using Xunit;

static class Story {
    /// <summary>Stands the hero at a spot as BuildingGen.PlacePlayer does, then lets a little time pass.</summary>
    public static void Place(Player p, Vector3 spot) {
        World.Place(p, spot);
        // The 0.3 s lets the scene react to the new position before the caller checks prompts,
        // hints or triggers.
        p.Run(0.3f);
    }

    public static void Loaded(Player p) {
        // Waits one second at a time, for at most 60 seconds of scene time, stopping as soon as
        // the loading screen is hidden. A timeout does not fail here; the caller's assertions
        // catch it.
        for (int t = 0; t < 60 && p.scene.meshGen.loadingUI.gameObject.activeSelf; t++) p.Run(1);
    }

    public static string Text(Player p, string path) => p.scene.game.transform.Find(path).GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// Takes the first Portal found; its child named Portal is the part that shows once the portal
    /// opens.
    /// </summary>
    public static GameObject Portal() => Object.FindObjectOfType<Portal>().transform.Find("Portal").gameObject;
}

public class TutorialTests {
    [Fact]
    public void HintsRewardAndPortalKeepTheHero() {
        // The world is built from scratch: slot 0 gets seed 7 at level 0, and the start runs
        // without cleaning so it loads that slot.
        World.Clean();
        World.Slot(7);
        Player p = World.Start(false);
        Munu m = p.scene.munu;
        Tutorial tutorial = Object.FindObjectOfType<Tutorial>();
        Assert.Equal("Open the menu with ESC to find the controls.", Story.Text(p, "Hint"));
        // Moving for a second replaces the opening hint with the weapon hint.
        p.Input("move 1 0");
        p.Run(1);
        p.Input("move 0 0");
        Assert.StartsWith("Find a weapon.", Story.Text(p, "Hint"));
        Transform stick = tutorial.fallenFir.Find("Stick");
        Story.Place(p, stick.position);
        Assert.StartsWith("Pick the stick up", Story.Text(p, "Hint"));
        // Picking the stick up clears the hint and puts the stick in the right hand slot.
        p.Input("interact");
        p.Run(1.2f);
        Assert.Equal("", Story.Text(p, "Hint"));
        Assert.Equal(stick, m.rHandSlot.GetChild(0));

        Assert.False(Story.Portal().activeSelf);
        // The portal stays hidden until the reward is collected, and the reward leaves maximum
        // health at 20.
        Story.Place(p, tutorial.reward.transform.position);
        p.Input("interact");
        p.Run(1.2f);
        Assert.True(Story.Portal().activeSelf);
        Assert.Equal(20, m.health.maxValue);
        // The current health is kept to check that it crosses into the next level unchanged.
        float health = m.health.value;

        int seed = p.scene.game.save.seed;
        // Entering the portal loads level 1 and writes slot 0 with level 1, the stick, the same
        // health and a new seed.
        Story.Place(p, Story.Portal().transform.position);
        Story.Loaded(p);
        SaveData saved = JsonUtility.FromJson<SaveData>(File.ReadAllText(Path.Combine(World.Data, "save0.json")));
        Assert.Equal((1, PWeapon.STICK, health), (saved.level, saved.rHandWeapon, saved.health));
        Assert.NotEqual(seed, saved.seed);
        // Level 1 holds only the portal and Trokar as waypoints.
        Assert.Equal(new[] { "PORTAL(Clone)", "TROKAR(Clone)" }, p.scene.buildingGen.waypoints.Select(w => w.name));
        // The stick is rebuilt as a clone in the hand, and saving writes it back into the game's
        // save data.
        Assert.Equal("Stick(Clone)", m.rHandSlot.GetChild(0).name);
        Assert.Equal((health, 20f), (m.health.value, m.health.maxValue));
        m.Save();
        Assert.Equal(PWeapon.STICK, p.scene.game.save.rHandWeapon);
    }
}

/// <summary>Level 1 of seed 573070: the portal and Trokar lie close, so its road holds no patrol point.</summary>
public class TrokarWorld {
    public readonly Player P;

    public TrokarWorld() {
        World.Clean();
        // Slot 0 is written at level 1 with the default difficulty of 1, then the start loads it.
        World.Slot(573070, 1);
        P = World.Start(false);
    }

    /// <summary>
    /// Returns the text of the active option entries in hierarchy order, skipping hidden ones. In
    /// the dialogues below, PickDialogueOption's index matches positions in this array: 0 picks the
    /// only shown farewell.
    /// </summary>
    public string[] Options() =>
        P.scene.game.transform.Find("Dialogue/Options").Cast<Transform>().Where(o => o.gameObject.activeSelf).Select(o => Story.Text(P, "Dialogue/Options/" + o.name + "/Text")).ToArray();

    public bool Open => P.scene.game.transform.Find("Dialogue").gameObject.activeSelf;
}

public class TrokarTests : IClassFixture<TrokarWorld> {
    readonly TrokarWorld w;
    readonly Player p;

    /// <summary>
    /// Both tests share one TrokarWorld, so dialogue and portal state left by one test remains for
    /// the other.
    /// </summary>
    public TrokarTests(TrokarWorld w) { this.w = w; p = w.P; }

    [Fact]
    public void DialogueClosesAndOpensThePortal() {
        Assert.False(p.scene.meshGen.loadingUI.gameObject.activeSelf);
        Transform trokar = Object.FindObjectOfType<Trokar>().transform;
        // The hero stands 1.5 units from Trokar, on the side opposite his facing direction.
        Story.Place(p, trokar.position - trokar.forward * 1.5f);
        Assert.Equal("Talk to Trokar", Story.Text(p, "Prompt"));
        p.Input("interact");
        p.Run(1);
        Assert.StartsWith("Munu! We finally meet!", Story.Text(p, "Dialogue/Text"));
        Assert.Equal(new[] { "Who are you?", "Are you stuck?", "Did you call me Munu?!" }, w.Options());
        // Picking the third option replaces it with its follow-up, and picking that turns the
        // third slot into the farewell.
        p.Input("PickDialogueOption 2");
        Assert.Equal("Yes, that is your name, is it not?", Story.Text(p, "Dialogue/Text"));
        Assert.Equal("Why do you know my name?", w.Options()[2]);
        p.Input("PickDialogueOption 2");
        Assert.StartsWith("I was waiting for somebody", Story.Text(p, "Dialogue/Text"));
        Assert.Equal(new[] { "Who are you?", "Are you stuck?", "I will come back for you!" }, w.Options());
        // The farewell closes the dialogue, unpauses the game and opens the portal.
        p.Input("PickDialogueOption 2");
        Assert.False(w.Open);
        Assert.False(p.scene.game.paused);
        Assert.True(Story.Portal().activeSelf);
        // Talking again later gives the short dialogue, which offers only the farewell.
        p.Run(1.5f);
        p.Input("interact");
        p.Run(1);
        Assert.Equal("What are you still doing here? Get going!", Story.Text(p, "Dialogue/Text"));
        Assert.Equal(new[] { "I will come back for you!" }, w.Options());
        p.Input("PickDialogueOption 0");
        Assert.False(w.Open);
    }

    [Fact]
    public void FollowUpUnlocksOnceAndEscapeWaitsForTheDialogue() {
        // A and B both carry this option as their follow-up.
        DialogueOption more = new("More", "", false);
        p.scene.game.ShowDialogue("Hello");
        p.scene.game.ShowDialogueOptions(new List<DialogueOption> { new("A", "a", more), new("B", "b", more) });
        // Escape while a dialogue is open leaves the text up, the menu hidden and time running at
        // scale 1.
        p.Input("escape");
        Assert.Equal(("Hello", false, 1f), (Story.Text(p, "Dialogue/Text"), p.scene.game.transform.Find("Menu").gameObject.activeSelf, Time.timeScale));
        // Picking A removes it and adds the follow-up after B.
        p.Input("PickDialogueOption 0");
        Assert.Equal(new[] { "B", "More" }, w.Options());
        // Picking B shows its reply, and the follow-up still appears only once, though both
        // options carry it.
        p.Input("PickDialogueOption 0");
        Assert.Equal("b", Story.Text(p, "Dialogue/Text"));
        Assert.Equal(new[] { "More" }, w.Options());
        // Once the dialogue is closed, escape pauses time and a second escape resumes it.
        p.Input("CloseDialogue");
        p.Input("escape");
        Assert.Equal(0f, Time.timeScale);
        p.Input("escape");
        Assert.Equal(1f, Time.timeScale);
    }
}
