using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

// Job 16 (fight): the sword's combo and dash, the sharks and their spawner, the grappling hook, the kraken and its zone.
public class FightTests
{
    static Player HostAGame()
    {
        Game.StartWithShippedItems();
        Game.Do(Game.IntoTheGame);
        return NetworkClient.localPlayer.GetComponent<Player>();
    }

    static Shark[] Sharks() => Object.FindObjectsByType<Shark>(FindObjectsSortMode.None);

    [Fact]
    public void ASharkHuntsTheDiverAndBitesThenDiesFromAComboAndIsRespawned()
    {
        var me = HostAGame();
        var shark = Sharks().Single();
        Game.Do("hold w", "seconds 1", "release w", "seconds 2", "hold leftCtrl", "seconds 2", "release leftCtrl");
        for (int i = 0; i < 20 && me.hp > 85f; i++) Game.Do("seconds 1");
        Assert.True(me.hp <= 85f);

        Game.Do("scroll 120", "seconds 0.3", "scroll -120", "frames 2");
        var blade = Game.Find("lam").transform;
        for (int swing = 0; swing < 3; swing++)
        {
            Game.Do("press leftButton");
            for (int f = 0; f < 40; f++) { shark.transform.position = blade.position; Game.Do("frames 1"); }
        }
        Assert.True(shark == null);
        Assert.Empty(Sharks());
        Game.Do("seconds 22");
        Assert.Single(Sharks());

        // The fish by the spawner have swum off their starts, and stay under the surface.
        var waves = Object.FindFirstObjectByType<WavesGenerator>();
        var fish = Object.FindObjectsByType<Fish>(FindObjectsSortMode.None);
        Assert.Equal(2, fish.Length);
        Assert.All(fish, f => Assert.True(Vector3.Distance(f.transform.position, new Vector3(4f, -3f, -18f)) > 0.5f && Vector3.Distance(f.transform.position, new Vector3(-4f, -6f, -24f)) > 0.5f && f.transform.position.y < waves.GetWaterHeight(f.transform.position)));
    }

    [Fact]
    public void TheSwordDashesTheHookSwingsAndReleasesAndTheBossZoneRingsTheBoatWithAttackingTentacles()
    {
        var me = HostAGame();
        Game.Do("scroll 120", "seconds 0.3", "scroll -120", "frames 2");
        var start = me.transform.position;
        // The dash carries the player over a metre, not off the deck, at 30 frames a second as at 60.
        Game.Do("press leftShift");
        Engine.Run(0.5f, 1f / 30f);
        Assert.InRange(Vector3.Distance(start, me.transform.position), 1f, 1.5f);
        Assert.True(me.GetComponent<PlayerBoatFollower>().IsOnBoat);
        Assert.True(Game.Find("Burst").GetComponent<ParticleSystem>().isPlaying);

        Game.Do("seconds 0.3", "scroll -120", "frames 2", "aim Rock", "press leftButton", "seconds 1");
        var swing = me.GetComponent<GrapplingSwing>();
        Assert.True(swing.IsHooked && Game.Find("GrapplingHook(Clone)").GetComponent<LineRenderer>().enabled);
        Game.Do("press leftButton", "frames 2");
        Assert.False(swing.IsHooked);

        var boat = Object.FindFirstObjectByType<Boat>();
        boat.transform.position = new Vector3(45f, 0f, 30f);
        Game.Do("seconds 1");
        Assert.Equal(5, Object.FindObjectsByType<Kraken>(FindObjectsSortMode.None).Length);
    }

    static string State(Kraken k) => typeof(Kraken).GetField("state", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(k).ToString();

    [Fact]
    public void AKrakenStrikesGrabsAndThrowsAndTheBossZoneTentaclesAttackInTurn()
    {
        var me = HostAGame();
        var boat = Object.FindFirstObjectByType<Boat>();
        int Parts() => boat.GetComponentsInChildren<BoatBuild>().Count(b => b != null && !b.isDestroyed);
        int parts = Parts();
        // The ring only strikes here (no grab), so nobody is still held when the player goes to the lone kraken.
        Fields.Set(Object.FindFirstObjectByType<TriggerZoneKraken>(), "grabChance", 0f);
        boat.transform.position = new Vector3(45f, 0f, 30f);
        Game.Do("seconds 1");
        var ring = Object.FindObjectsByType<Kraken>(FindObjectsSortMode.None).Where(k => k.name != "Kraken").ToArray();
        var order = new System.Collections.Generic.List<int>();
        for (int f = 0; f < 510; f++) { Game.Do("frames 1"); for (int i = 0; i < ring.Length; i++) if (State(ring[i]) == "Anticipating" && (order.Count == 0 || order[^1] != i)) order.Add(i); }
        Assert.Equal(new[] { 0, 1, 2, 3 }, order.Take(4));

        // The lone kraken: one strike takes 20 hp, then (grab chance 1) it grabs, holds and throws.
        var body = me.GetComponent<Rigidbody>();
        var lone = Object.FindObjectsByType<Kraken>(FindObjectsSortMode.None).Except(ring).Single();
        var bone = lone.transform.Find("AttackBone");
        me.GetComponent<PlayerBoatFollower>().ClearBoatParent();
        Fields.Set(lone, "grabChance", 0f);
        float hp = me.hp;
        for (int f = 0; f < 600 && me.hp >= hp; f++) { hp = me.hp; me.transform.position = bone.position; body.linearVelocity = Vector3.zero; Game.Do("frames 1"); }
        Assert.Equal(hp - 20f, me.hp, 0.5f);
        Fields.Set(lone, "grabChance", 1f);
        for (int f = 0; f < 900 && me.enabled; f++) { me.transform.position = bone.position; body.linearVelocity = Vector3.zero; Game.Do("frames 1"); }
        Assert.False(me.enabled);
        Assert.Equal("Grabbing", State(lone));
        for (int f = 0; f < 300 && !me.enabled; f++) Game.Do("frames 1");
        Assert.True(me.enabled && body.linearVelocity.magnitude > 30f);
        // Grabbed again and then out of its chase (its radius shrunk): it lets go, and the player moves again.
        for (int f = 0; f < 900 && me.enabled; f++) { me.transform.position = bone.position; body.linearVelocity = Vector3.zero; Game.Do("frames 1"); }
        Fields.Set(lone, "chaseRadius", 0.01f);
        Game.Do("frames 2");
        Assert.True(me.enabled && body.useGravity && State(lone) == "Idle");
        // With no player near them, the ring's tentacles strike the boat: the hull loses parts.
        for (int f = 0; f < 600 && Parts() == parts; f++) Game.Do("frames 1");
        Assert.True(Parts() < parts);
    }
}
