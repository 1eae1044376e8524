// Enemies on a level-2 island: sight, chase, strikes, death; the rules they rest on.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// The fixture is built once and shared by every test in EnemyTests. It writes save0.json for a
/// level 2 island with a sword, parry and 200 health, and then starts with clean false, so
/// World.Clean does not run again between the write and the start.
/// </summary>
public class EnemyIsland {
    public readonly Player p;
    public EnemyIsland() {
        World.Clean();
        File.WriteAllText(Path.Combine(World.Data, "save0.json"), JsonUtility.ToJson(new SaveData {
            seed = 1, level = 2, difficulty = 0.5f, rHandWeapon = PWeapon.SWORD, healthLevel = 6, health = 200, parry = true }));
        p = World.Start(clean: false);
    }
}

public class EnemyTests : IClassFixture<EnemyIsland> {
    readonly Player p;
    readonly Munu m;
    readonly Transform hero;

    /// <summary>
    /// xUnit builds a new EnemyTests instance for each test while the island is shared, so this
    /// reset must undo whatever the previous test left behind.
    /// </summary>
    public EnemyTests(EnemyIsland island) {
        (p, m) = (island.p, island.p.scene.munu);
        hero = m.character.transform;
        // Every enemy away and unaware; the hero out of any hit lock.
        foreach (Enemy e in Object.FindObjectsOfType<Enemy>()) Put(e, new Vector3(300, 0, 0), 0);
        p.Run(1);
    }

    /// <summary>
    /// Moves the enemy with agent.Warp, sets its yaw about the y axis and clears its state, sight
    /// flag and last known position, so it starts idle and knows nothing.
    /// </summary>
    static Enemy Put(Enemy e, Vector3 at, float yaw) {
        e.agent.Warp(at);
        e.transform.rotation = Quaternion.Euler(0, yaw, 0);
        (e.state, e.playerSeen, e.playerLastPos) = (Enemy.State.Idle, false, default);
        return e;
    }

    /// <summary>The first enemy of type T (that which picks) at an offset from the hero, facing yaw.</summary>
    T Place<T>(float x, float z, float yaw, System.Func<T, bool> which = null) where T : Enemy =>
        (T)Put(Object.FindObjectsOfType<T>().First(which ?? (_ => true)), hero.position + new Vector3(x, 0, z), yaw);

    [Fact]
    public void AcolyteNearTheHeroSeesChasesStrikesAndIsKilled() {
        // Yaw 180 faces the negative z direction. An acolyte 8 ahead on z with that yaw therefore
        // looks straight at the hero.
        Acolyte a = Place<Acolyte>(0, 8, 180, e => e.randomizeStartGoal);
        float hp = m.health.value;
        Weapon sword = a.rHandSlot.GetComponentInChildren<Weapon>();
        p.Run(2);
        Assert.True(a.playerSeen);
        Assert.True(Vector3.Distance(a.transform.position, hero.position) < 3);
        // The sword's 12 at difficulty 0.5.
        Assert.Equal(hp - 6, m.health.value);
        // Each hero strike takes 6 here: health is 6 after the first strike and 0 after the
        // second.
        p.Input("attack");
        p.Run(0.6f);
        Assert.Equal(6, a.health.value);
        p.Input("attack");
        p.Run(0.6f);
        Assert.Equal(0, a.health.value);
        Assert.False(a.health.gameObject.activeSelf);
        // On death the acolyte's sword is moved under Vegetation and given a Rigidbody, so it lies
        // as a loose item.
        Assert.Equal("Vegetation", sword.transform.parent.name);
        Assert.NotNull(sword.GetComponent<Rigidbody>());
        Vector3 at = a.transform.position;
        hp = m.health.value;
        // For 3 s after death the body neither moves nor deals damage.
        p.Run(3);
        Assert.Equal(at, a.transform.position);
        Assert.Equal(hp, m.health.value);
    }

    [Fact]
    public void AcolyteBackFromAChaseWalksItsGoalsAgainAndStopsOnceDead() {
        Acolyte a = Object.FindObjectsOfType<Acolyte>().First(e => !e.randomizeStartGoal);
        // Vector3.Scale with (1, 0, 1) drops the height, so away is the flat direction from the
        // hero toward the first goal. The acolyte is set 8 along it, facing along it with its back
        // to the hero.
        Vector3 away = Vector3.Scale(a.goals[0] - hero.position, new Vector3(1, 0, 1)).normalized;
        Put(a, hero.position + away * 8, Quaternion.LookRotation(away).eulerAngles.y);
        // At the hero's last known position, with the hero behind it.
        (a.state, a.playerLastPos) = (Enemy.State.Attack, a.transform.position);
        Vector3 at = a.transform.position;
        p.Run(2);
        // After 2 s it has given up the Attack state, is walking toward one of its goals again,
        // and has moved more than 3 from where it was set.
        Assert.Equal(Enemy.State.Idle, a.state);
        Assert.Contains(a.agent.destination, a.goals);
        Assert.True(Vector3.Distance(at, a.transform.position) > 3);
        // A hit equal to initialHP kills it, after which it stays in place for 1 s.
        a.Hit(a.initialHP);
        at = a.transform.position;
        p.Run(1);
        Assert.Equal(at, a.transform.position);
    }

    [Fact]
    public void SightAlertsAlliesWithinHalfTheViewDistanceAndIsLostOutsideTheCone() {
        // a is 15 ahead and faces the hero, so it sees him in the first step. near is 15 from a
        // and far is 25 from a, so half the view distance lies above 15 and at most 25.
        Berserker a = Place<Berserker>(0, 15, 180);
        // 15 and 25 away from a, both facing away from the hero.
        Berserker near = Place<Berserker>(0, 30, 0, e => e != a);
        Acolyte far = Place<Acolyte>(0, 40, 0);
        p.Run(0.02f);
        Assert.True(a.playerSeen);
        Assert.Equal(hero.position, a.playerLastPos);
        // near is alerted through a and gets the hero's position without seeing him itself.
        Assert.Equal(hero.position, near.playerLastPos);
        Assert.NotEqual(hero.position, far.playerLastPos);
        Assert.False(far.playerSeen);
        // Turned away, a forgets the hero.
        a.transform.rotation = Quaternion.identity;
        p.Run(0.02f);
        Assert.False(a.playerSeen);
    }

    [Fact]
    public void BerserkerChargesFasterAndRestsBetweenStrikesUnlessParried() {
        Berserker b = Place<Berserker>(0, 6, 180);
        p.Run(0.1f);
        // During the charge the agent's speed is 9.
        Assert.Equal(9, b.agent.speed);
        List<float> strikes = new List<float>();
        // Steps 0.02 s at a time for 3.5 s and records the time of each step in which the hero's
        // health dropped.
        for (float hp = m.health.value, t = 0; t < 3.5f; t += 0.02f, hp = m.health.value) {
            p.Run(0.02f);
            if (m.health.value < hp) strikes.Add(t);
        }
        // Axe 10 at difficulty 0.5 each time, one strike per attack time (0.8 s) and 0.2 s rest.
        Assert.Equal(3, strikes.Count);
        Assert.Equal(1f, strikes[1] - strikes[0], 0.05f);
        Assert.Equal(1f, strikes[2] - strikes[1], 0.05f);
        while (b.movingAllowed) p.Run(0.02f);
        float left = m.health.value;
        p.Run(0.14f);
        p.Input("parry");
        p.Run(0.5f);
        Assert.Equal(left, m.health.value);
    }
}
