// The hero's moves, melee, aim and pickups on one island of the host's scene: input lines to Munu's handlers.
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// Built once and shared by every HeroTests test. Start is the spawn point that each test returns
/// to. Spawned collects the objects that tests create, so the next constructor can destroy them.
/// </summary>
public class HeroIsland {
    public readonly Player P;
    public readonly Vector3 Start;
    public readonly List<GameObject> Spawned = new List<GameObject>();
    public HeroIsland() {
        World.Clean();
        World.Slot(7, 0, 2);
        P = World.Start(false);
        Start = P.scene.munu.character.transform.position;
    }
}

public class HeroTests : IClassFixture<HeroIsland> {
    readonly HeroIsland i;
    readonly Player p;
    readonly Munu m;
    readonly SaveData s;

    /// <summary>
    /// Since the island is shared, the constructor clears input, aim, pending invokes, all three
    /// hand slots, spawned objects and unlock flags. It then sets the health and herb levels to 0
    /// before SetHealthLevel and SetHerbsLevel apply them. The health object is turned back on
    /// because MoveRules kills the hero.
    /// </summary>
    public HeroTests(HeroIsland island) {
        i = island; p = i.P; m = p.scene.munu; s = p.scene.game.save;
        Lines("move 0 0", "look 0 0", "sprint release", "heal release");
        m.StopAiming();
        m.CancelInvoke();
        m.EnterMovingState();
        foreach (Transform slot in new[] { m.rHandSlot, m.lHandSlot, m.backSlot })
            while (slot.childCount > 0) Object.DestroyImmediate(slot.GetChild(0).gameObject);
        i.Spawned.ForEach(Object.DestroyImmediate);
        i.Spawned.Clear();
        s.dodge = s.parry = s.holster = s.quiver = s.raven = s.throwWeapon = s.fastStrike2 = s.fastStrike3 = false;
        (s.healthLevel, s.herbsLevel, s.health, s.herbs) = (0, 0, 10, 0);
        m.SetHealthLevel();
        m.SetHerbsLevel();
        m.health.gameObject.SetActive(true);
        Place(i.Start);
    }

    /// <summary>
    /// The 0.2 s run after World.Place lets the hero settle before a test measures anything.
    /// </summary>
    void Place(Vector3 at) {
        World.Place(p, at);
        p.Run(0.2f);
    }

    /// <summary>
    /// Drops the height and normalizes, giving a unit direction in the ground plane.
    /// </summary>
    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z).normalized;
    Vector3 Hero => m.character.transform.position;
    Vector3 Ahead => Flat(m.transform.forward);
    Vector3 Cam => Flat(p.scene.camera.transform.forward);
    string Screen => p.Screen();
    void Lines(params string[] lines) { foreach (string l in lines) p.Input(l); }

    /// <summary>Placed under Vegetation as BuildingGen spawns, facing away so an enemy does not see the hero.</summary>
    GameObject Put(GameObject prefab, Vector3 offset) {
        GameObject go = Object.Instantiate(prefab, Hero + offset, Quaternion.LookRotation(Flat(offset)), p.scene.buildingGen.vegetation.transform);
        i.Spawned.Add(go);
        return go;
    }

    Enemy Foe(Vector3 offset) => Put(p.scene.prefabs.get(PEnemy.ACOLYTE), offset).GetComponent<Enemy>();

    /// <summary>
    /// Places the prefab 1.2 ahead and 0.5 up, waits 0.3 s so it is under the hover check,
    /// interacts, and then waits 1.1 s for the pickup to finish.
    /// </summary>
    Weapon Pick(System.Enum id) {
        Weapon w = Put(p.scene.prefabs.get(id), Ahead * 1.2f + Vector3.up * 0.5f).GetComponent<Weapon>();
        Lines("wait 0.3", "interact", "wait 1.1");
        return w;
    }

    [Fact]
    public void WalkFollowsCameraYawWithFootsteps() {
        // Turning the camera first shows that walking follows its yaw rather than a fixed axis.
        // One second of walking must land within 3 degrees of the camera's heading and cover 7 to
        // 10.5.
        Lines("look 100 0", "look 0 0");
        Vector3 from = Hero;
        Lines("move 0 1", "wait 1");
        Assert.True(Vector3.Angle(Flat(Hero - from), Cam) < 3);
        Assert.InRange((Hero - from).magnitude, 7, 10.5f);
        Assert.True(m.sound.IsSoundPlaying("footsteps"));
        Lines("move 0 0", "wait 1");
        Assert.False(m.sound.IsSoundPlaying("footsteps"));
    }

    /// <summary>
    /// Returns the straight-line distance covered by the given lines. It then stops the move and
    /// the sprint and waits 1 s, so the next measurement starts from rest.
    /// </summary>
    float Went(params string[] lines) {
        Vector3 a = Hero;
        Lines(lines);
        Lines("move 0 0", "sprint release", "wait 1");
        return (Hero - a).magnitude;
    }

    [Fact]
    public void MoveRules() {
        float walk = Went("move 1 0", "wait 1");
        // A sprint must cover more than 1.3 times a plain walk in the same second.
        Assert.True(Went("sprint", "move 1 0", "wait 1") > walk * 1.3f);
        // dodge only with save.dodge
        float plain = Went("move 1 0", "dodge", "wait 0.3");
        s.dodge = true;
        // The dodge input makes no difference until save.dodge is set; after that it adds more
        // than 3 to a 0.3 s run.
        Assert.True(Went("move 1 0", "dodge", "wait 0.3") > plain + 3);
        // jump only grounded, not within its 50-step cooldown
        float y = Hero.y;
        Lines("jump", "wait 0.06");
        Assert.True(Hero.y > y + 0.3f && !m.character.isGrounded);
        // 0.46 s after the first jump a second jump is refused, so the hero is back at the
        // starting height. At 1.46 s a jump lifts him again.
        Lines("wait 0.4", "jump", "wait 0.06");
        Assert.Equal(y, Hero.y, 2);
        Lines("wait 1", "jump", "wait 0.06");
        Assert.True(Hero.y > y + 0.3f);
        // pitch within -60..40
        Transform pivot = p.scene.camera.transform.parent;
        // Huge look inputs are clamped. Pitch ends at 40, and at -60 in the other direction, where
        // localEulerAngles.x reads 300 and DeltaAngle turns it back into -60.
        Lines("wait 1", "look 0 -1000", "look 0 0");
        Assert.Equal(40, pivot.localEulerAngles.x, 2);
        Lines("look 0 1000", "look 0 0");
        Assert.Equal(-60, Mathf.DeltaAngle(0, pivot.localEulerAngles.x), 2);
        // the water below 16 hurts and kills
        Place(System.Array.Find(p.scene.meshGen.verts, v => v.y > 12 && v.y < 13));
        Assert.Contains("prompt: The water does not feel well", Screen);
        Assert.InRange(m.health.value, 1, 9.5f);
        Lines("wait 2");
        Assert.Equal(0, m.health.value);
        Assert.False(m.health.gameObject.activeSelf);
    }

    [Fact]
    public void SwordSwingHitsEnemyScaledByDifficulty() {
        Weapon sword = Pick(PWeapon.SWORD);
        Assert.Equal(m.rHandSlot, sword.transform.parent);
        Enemy e = Foe(Ahead * 2);
        Lines("wait 0.1", "attack", "wait 0.5");
        // An acolyte starts at 30 (back and far in MeleeRules are never hit), so one sword swing
        // takes 6.
        Assert.Equal(24, e.health.value);
    }

    /// <summary>
    /// Thread.Sleep lets real time pass between attacks, because the simulated wait lines do not
    /// move that stopwatch.
    /// </summary>
    void Swing() {
        Lines("attack");
        // Character times the chain on a wall-clock stopwatch.
        System.Threading.Thread.Sleep(150);
        Lines("wait 0.2");
    }

    [Fact]
    public void MeleeRules() {
        Enemy front = Foe(Ahead * 2), back = Foe(Ahead * -2), far = Foe(Ahead * 6);
        // An unarmed attack leaves front at 30.
        Lines("wait 0.1", "attack", "wait 0.5");
        Assert.Equal(30, front.health.value);
        Pick(PWeapon.SWORD);
        Swing();
        Lines("attack", "wait 1");
        // Only the foe 2 ahead loses 6; the one behind and the one 6 ahead keep 30.
        Assert.Equal((24, 30, 30), (front.health.value, back.health.value, far.health.value));
        s.fastStrike2 = s.fastStrike3 = true;
        // With both fast strikes unlocked, four more swings take front from 24 to 6, that is three
        // hits of 6.
        for (int n = 0; n < 4; n++) Swing();
        Lines("wait 1");
        Assert.Equal(6, front.health.value);
        Enemy fresh = Foe(Ahead * 2);
        // the heavy attack also kills front, which drops its sword
        i.Spawned.Add(front.rHandSlot.GetChild(0).gameObject);
        System.Threading.Thread.Sleep(700);
        Lines("wait 0.1", "heavy", "wait 0.1", "attack", "wait 0.4");
        Assert.Equal(24, fresh.health.value);
        Weapon sword = m.rHandSlot.GetComponentInChildren<Weapon>();
        // Once dropped, the sword is no longer under a hand slot that the constructor clears, so
        // it goes into Spawned. The asserts check that it lies under Vegetation with a Rigidbody
        // and an enabled collider.
        Lines("wait 1", "drop", "wait 0.4");
        i.Spawned.Add(sword.gameObject);
        Assert.Equal(p.scene.buildingGen.vegetation.transform, sword.transform.parent);
        Assert.True(sword.GetComponent<Rigidbody>() && sword.GetComponent<Collider>().enabled);
        // a spear swapped to the back leaves the arm pose; a dropped bow leaves no hand type
        s.holster = true;
        Pick(PWeapon.SPEAR);
        Lines("swap", "wait 1.5");
        Assert.Equal(0, m.spearArmIK.weight);
        Pick(PWeapon.BOW);
        Lines("drop", "wait 0.4");
        Assert.Equal(0, m.animator.GetFloat("WeaponType"));
    }

    [Fact]
    public void ParryAndSwap() {
        Pick(PWeapon.SWORD);
        // Without save.parry the parry input does nothing, and a hit of 2 takes health from 10 to
        // 8.
        Lines("parry");
        m.Hit(2);
        Assert.Equal(8, m.health.value);
        s.parry = true;
        // With parry unlocked, the hit right after the parry is taken away, while the one 0.3 s
        // later lands, giving 6.
        Lines("wait 1", "parry");
        m.Hit(2);
        Lines("wait 0.3");
        m.Hit(2);
        Assert.Equal(6, m.health.value);
        Lines("wait 1");
        Pick(PWeapon.SHIELD);
        // With the shield, one of the two hits 0.3 s apart lands, taking health from 6 to 4.
        Lines("parry", "wait 0.3");
        m.Hit(2);
        Lines("wait 0.3");
        m.Hit(2);
        Assert.Equal(4, m.health.value);
        // Without holster a swap leaves the sword in the right hand. With holster, the next swap
        // puts it on the back, and Save with LoadWeapons keeps it there.
        Lines("wait 1", "swap", "wait 1.5");
        Assert.Contains("SlotRHand Sword(Clone), SlotLHand Shield(Clone), SlotBack -", Screen);
        s.holster = true;
        Lines("swap", "wait 1.5");
        // saved and loaded, the sword stays on the back
        m.Save();
        m.LoadWeapons();
        p.Run(0.1f);
        Assert.Contains("SlotRHand -, SlotLHand Shield(Clone), SlotBack Sword(Clone)", Screen);
    }

    [Fact]
    public void BowShootsArrowIntoEnemy() {
        Pick(PWeapon.BOW);
        Weapon arrow = Pick(PWeapon.ARROW);
        Enemy e = Foe(Cam * 8);
        Lines("aim", "wait 0.6", "attack", "wait 0.5");
        // One arrow takes 5 from 30 and stays lodged, parented to the enemy's transform.
        Assert.Equal(25, e.health.value);
        Assert.Equal(e.transform, arrow.transform.parent);
    }

    [Fact]
    public void AimRules() {
        GameObject crosshair = m.crosshair.gameObject;
        // Aiming with no bow, or with a bow but no quiver and no arrow picked up, shows no
        // crosshair.
        Lines("aim", "wait 0.1");
        Assert.False(crosshair.activeSelf);
        Pick(PWeapon.BOW);
        Lines("aim", "wait 0.1");
        Assert.False(crosshair.activeSelf);
        s.quiver = true;
        Enemy e = Foe(Cam * 8);
        Lines("aim", "wait 0.6");
        // With the quiver, aiming puts an arrow into the right hand without any pickup.
        Assert.Equal("Arrow(Clone)", m.rHandSlot.GetChild(0).name);
        // with the quiver, aiming restarts after the shot
        Lines("attack", "wait 0.6");
        Assert.Equal(25, e.health.value);
        Assert.True(crosshair.activeSelf);
        Assert.Equal("Arrow(Clone)", m.rHandSlot.GetChild(0).name);
        // a drawn bow shoots by itself after 5 s
        Lines("wait 5");
        // The automatic shot takes another 5 (25 to 20), and aiming then stops.
        Assert.Equal(20, e.health.value);
        Assert.False(crosshair.activeSelf);
        Weapon sword = Pick(PWeapon.SWORD);
        // with the quiver but no throwing, a shot launches no sword
        Lines("aim", "wait 0.6", "attack", "aim release", "wait 0.5");
        Assert.Equal(m.rHandSlot, sword.transform.parent);
        (s.quiver, s.throwWeapon) = (false, true);
        // With throwWeapon, the shot hurls the sword, which takes 6 (20 to 14) and stays lodged in
        // the enemy.
        Lines("aim", "wait 0.6", "attack", "wait 0.5");
        Assert.Equal(14, e.health.value);
        Assert.Equal(e.transform, sword.transform.parent);
        s.raven = true;
        Transform raven = p.scene.raven.transform;
        // The raven is set 15 behind the hero along the camera heading and 3 up. Aiming and then
        // parrying sets m.target, and within 6 s the raven is less than 0.5 from that point.
        raven.position = Hero - Cam * 15 + Vector3.up * 3;
        Lines("look 0 -40", "look 0 0", "aim", "wait 0.1", "parry", "aim release");
        Vector3 goal = m.target.position;
        Lines("wait 6");
        Assert.True((raven.position - goal).magnitude < 0.5f);
    }

    [Fact]
    public void HoverShowsPromptAndInteractPicks() {
        m.health.value = 4;
        // The hero is at 4 health here, so picking the poppy shows its effect as a return to
        // 10/10.
        GameObject poppy = Put(p.scene.prefabs.get(PPlant.POPPY), Ahead * 1.2f);
        Lines("wait 0.2");
        Assert.Contains("prompt: Pick poppy", Screen);
        Assert.True(poppy.GetComponent<Outline>().enabled);
        // Lifting the poppy 5 out of reach removes both the prompt and the outline, and lowering
        // it brings it back within reach.
        poppy.transform.position += Vector3.up * 5;
        Lines("wait 0.2");
        Assert.DoesNotContain("prompt", Screen);
        Assert.False(poppy.GetComponent<Outline>().enabled);
        poppy.transform.position -= Vector3.up * 5;
        Lines("wait 0.2", "interact", "wait 1.1");
        Assert.True(poppy == null);
        Assert.Contains("health 10/10", Screen);
    }

    [Fact]
    public void PickupsGoToTheirHand() {
        // The stick fills the right hand. The sword and claymore picked after it keep their
        // colliders enabled, so they were not taken, while the bow goes to the left hand.
        Pick(PWeapon.STICK);
        Weapon sword = Pick(PWeapon.SWORD), claymore = Pick(PWeapon.CLAYMORE);
        Assert.True(sword.GetComponent<Collider>().enabled && claymore.GetComponent<Collider>().enabled);
        Object.DestroyImmediate(sword.gameObject);
        Object.DestroyImmediate(claymore.gameObject);
        Pick(PWeapon.BOW);
        Assert.Contains("SlotRHand Stick(Clone), SlotLHand Bow(Clone)", Screen);
        GameObject crate = Props.Prefab("Crate", Color.gray);
        crate.layer = LayerMask.NameToLayer("Interactable");
        // A crate on the Interactable layer with Carriable is placed ahead. area is the
        // InteractArea sibling of the hero's transform, which a carried box follows.
        Transform box = Put(crate, Ahead * 1.2f).AddComponent<Carriable>().transform, area = m.transform.parent.Find("InteractArea");
        Lines("wait 0.2", "interact", "wait 1.1");
        Went("move 1 0", "wait 1");
        // While carried, the box stays within 0.01 of InteractArea after a second of walking. A
        // second interact drops it, and it is left more than 5 behind.
        Assert.True((area.position - box.position).magnitude < 0.01f);
        Lines("interact", "wait 1.1");
        Went("move 1 0", "wait 1");
        Assert.True((area.position - box.position).magnitude > 5);
    }

    /// <summary>
    /// An empty subclass gives the buttons a component to activate and lets the test read its
    /// activated flag.
    /// </summary>
    class Gate : Activatable { }

    [Fact]
    public void PushButtons() {
        Gate gate = new GameObject("Gate").AddComponent<Gate>();
        PushButton[] b = new PushButton[3];
        for (int n = 0; n < 3; n++) {
            b[n] = new GameObject("Button").AddComponent<PushButton>();
            // actObj is a non-public instance field of Pressable, so reflection is the only way to
            // point each button at the gate.
            typeof(Pressable).GetField("actObj", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(b[n], gate);
        }
        (b[1].togglable, b[2].togglable, b[1].tiedButton, b[2].tiedButton) = (true, true, b[2], b[1]);
        p.Run(0.1f);
        // A press on a non-togglable button activates the gate and pushes the button to a local z
        // of 0.1. After 0.6 s it has sprung back to 0.4 and the gate is off.
        b[0].Interact(null);
        Assert.True(gate.activated);
        Assert.Equal(0.1f, b[0].transform.localPosition.z, 3);
        p.Run(0.6f);
        Assert.False(gate.activated);
        Assert.Equal(0.4f, b[0].transform.localPosition.z, 3);
        // tied toggles: the second pressed activates, stays on, a press releases
        b[2].Interact(null);
        Assert.False(gate.activated);
        b[1].Interact(null);
        p.Run(1);
        Assert.True(gate.activated);
        b[2].Interact(null);
        Assert.False(gate.activated);
    }

    [Fact]
    public void PickupEffectsAndHeal() {
        int flowers = s.flowers;
        // Spawns a herb with the effect 3 ahead and calls Interact with the hero's parent
        // transform, without any input. unlockPortal is set on the Pickup before the call.
        void Take(Effect e, bool portal = false) {
            Pickup pick = Put(Props.Herb("Herb", e), Ahead * 3).GetComponent<Pickup>();
            pick.unlockPortal = portal;
            p.Run(0.1f);
            pick.Interact(m.transform.parent);
        }
        m.health.value = 7;
        // The health upgrade raises the maximum but not the current value, which stays 7.
        Take(Effect.UPGRADE_HEALTH);
        Assert.Equal(7, m.health.value);
        m.health.value = 10;
        Take(Effect.UPGRADE_HERBS);
        Take(Effect.MOREL);
        Assert.Contains("health 20/20, herbs 20/50", Screen);
        m.health.value = 5;
        Take(Effect.POPPY);
        Lines("heal", "wait 2");
        // Healing for 2 s from 5 with herbs brings health to 19.75 and leaves 15.25 herbs. After
        // healing is released, health set to 10 stays 10 and the herbs are unchanged.
        Assert.Contains("health 19.75/20, herbs 15.25/50", Screen);
        m.health.value = 10;
        Lines("heal release", "wait 0.2");
        Assert.Contains("health 10/20, herbs 15.25/50", Screen);
        // Two of the pickups so far add to the flowers count in the save.
        Assert.Equal(flowers + 2, s.flowers);
        foreach (Effect e in new[] { Effect.UNLOCK_ANOMALY, Effect.UNLOCK_DODGE, Effect.UNLOCK_PARRY, Effect.UNLOCK_HOLSTER, Effect.UNLOCK_QUIVER }) Take(e);
        Assert.True(s.anomaly && s.dodge && s.parry && s.holster && s.quiver && m.quiver.activeSelf);
        // AMANITA taken with unlockPortal turns on the child named Portal under the scene's
        // Portal.
        Take(Effect.AMANITA, true);
        Assert.True(Object.FindObjectOfType<Portal>().transform.Find("Portal").gameObject.activeSelf);
    }
}
