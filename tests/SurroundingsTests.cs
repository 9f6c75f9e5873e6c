using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Mirror;
using UnityEngine;
using Xunit;

// Job 17 (world, second half): the ocean ambience and its zones, the seagulls over the shore, the fish around the
// player; the rules under them: the ambience's fades and silences, the fish's spawn ring and bound, the distances at
// which fish and seagulls go.
public class SurroundingsTests
{
    static bool OceanPlaying() => FMOD.Studio.EventInstance.Playing().Any(p => p != null && p.StartsWith("event:/Ambience/Ocean"));
    static Vector3 PlayerAt => NetworkClient.localPlayer.transform.position;
    static Boid[] Fish => Object.FindObjectsByType<Boid>(FindObjectsSortMode.None);
    static int Seagulls => Object.FindObjectsByType<BoidSeagull>(FindObjectsSortMode.None).Length;

    [Fact]
    public void TheOceanIsQuietInTheHarbourAndSeagullsAndFishAreAboutThePlayerTillItIsFar()
    {
        Game.Start(Scenes.MainMenu);
        Game.Do(Game.IntoTheGame);
        // Moored in the harbour: quiet. The anchor up, the boat sails east, the player at the bow: out of the harbour,
        // the ocean plays; into the water off the island, it fades out and stops.
        Assert.False(OceanPlaying());
        // Fish come about the player on the deck, under the water surface.
        Game.Do("seconds 8");
        var waves = Object.FindFirstObjectByType<WavesGenerator>();
        Assert.All(Fish, f => Assert.True(f.transform.position.y < waves.GetWaterHeight(f.transform.position)));
        Game.Do("aim Boat(Clone)/Anchor(Clone)/AnchorBase", "frames 2", "press e", "seconds 3", "aim Island", "hold w", "seconds 0.4", "release w");
        for (int i = 0; i < 20 && !OceanPlaying(); i++) Game.Do("seconds 0.5");
        Assert.True(OceanPlaying() && PlayerAt.x < 6f);
        for (int i = 0; i < 40 && OceanPlaying(); i++) Game.Do("seconds 0.5");
        Assert.False(OceanPlaying());
        Assert.InRange(PlayerAt.x, 12f, 22f);

        // Seagulls over the island's shore, fish around the player.
        Assert.Equal(8, Seagulls);
        var fish = Fish;
        Assert.NotEmpty(fish);
        Assert.All(fish, f => Assert.InRange(Vector3.Distance(f.transform.position, PlayerAt), 0f, 35.1f));

        // Over the side and far away: the seagulls and those fish are gone, new fish come; back, so do the seagulls.
        Game.Do("hold a", "seconds 0.8", "release a", "seconds 1.5", "teleport 0 0 300", "seconds 0.2");
        Assert.Equal(0, Seagulls);
        Assert.All(fish, f => Assert.True(f == null));
        Game.Do("seconds 1");
        Assert.NotEmpty(Fish);
        Game.Do("teleport 10 0 0", "seconds 0.5");
        Assert.Equal(8, Seagulls);
    }

    [Fact]
    public void TheAmbienceFadesInOnExitFadesOutNearItsEndOrOnEnterAndPlaysAnotherSoundAfterASilence()
    {
        Game.Start(Scenes.MainMenu);
        RuntimeManager.EventLengths["event:/Test/A"] = RuntimeManager.EventLengths["event:/Test/B"] = 3000;
        var manager = new GameObject("Ambience").AddComponent<AmbienceManager>();
        manager.oceanSoundEvents = new List<EventReference> { new EventReference { Guid = System.Guid.NewGuid(), Path = "event:/Test/A" },
            new EventReference { Guid = System.Guid.NewGuid(), Path = "event:/Test/B" } };
        (manager.fadeDuration, manager.silenceMin, manager.silenceMax) = (1f, 1f, 1f);
        var instance = typeof(AmbienceManager).GetField("activeInstance", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        FMOD.Studio.EventInstance Sound() => (FMOD.Studio.EventInstance)instance.GetValue(manager);
        float Volume() { Sound().getVolume(out var v, out _); return v; }
        string[] Playing() => FMOD.Studio.EventInstance.Playing().Where(p => p != null && p.StartsWith("event:/Test/")).ToArray();

        // Out of a zone: a sound starts at volume 0 and is at full volume after fadeDuration; a second exit adds none.
        manager.OnAmbienceExit(null);
        Game.Run(0.5f);
        Assert.InRange(Volume(), 0.4f, 0.6f);
        manager.OnAmbienceExit(null);
        Game.Run(0.6f);
        Assert.Equal(1f, Volume());
        var first = Assert.Single(Playing());
        // fadeDuration before its end (at 2 s of 3) it fades out; it is stopped and released at the end.
        Game.Run(1.4f);
        Assert.InRange(Volume(), 0.1f, 0.7f);
        Game.Run(0.7f);
        Assert.Empty(Playing());
        Assert.False(Sound().isValid());
        // After a silence of 1 s (or 2, one time in five), the other sound fades in.
        Game.Run(2.1f);
        Assert.NotEqual(first, Assert.Single(Playing()));

        // Into a zone: it fades out and stops; out again, a sound starts at once.
        manager.OnAmbienceEnter(null);
        Game.Run(1.1f);
        Assert.Empty(Playing());
        manager.OnAmbienceExit(null);
        Game.Run(0.1f);
        Assert.Single(Playing());
    }

    [Fact]
    public void FishSpawnInARingBelowThePlayerUpToTheBoundAndGoBeyond35MSeagullsStayWithin200MOfTheShore()
    {
        Game.Start(Scenes.MainMenu);
        Game.Do(Game.IntoTheGame);
        var spawner = Object.FindFirstObjectByType<Spawner>();
        var manager = Object.FindFirstObjectByType<BoidManager>();
        // Each new fish appears 10 to 20 m out and 1 to 6 m below the player; one each 0.5 s, up to maxBoids.
        int max = manager.BoidCount + 3;
        Fields.Set(spawner, "maxBoids", max);
        var seen = new HashSet<Boid>(Fish);
        for (int frame = 0; frame < 150; frame++)
        {
            Game.Do("frames 1");
            foreach (var f in Fish.Where(seen.Add))
            {
                var offset = f.transform.position - PlayerAt;
                Assert.InRange(new Vector2(offset.x, offset.z).magnitude, 9.9f, 20.1f);
                Assert.InRange(offset.y, -6.1f, -0.9f);
            }
        }
        Assert.Equal(seen.Count, manager.BoidCount);
        Assert.Equal(max, manager.BoidCount);

        // A fish 32 m away stays (it swims at most 2.5 m in what follows), one 36 m away goes and frees its slot, which
        // a new fish fills.
        var (near, far) = (Fish[0], Fish[1]);
        near.transform.position = PlayerAt + new Vector3(32f, 0f, 0f);
        far.transform.position = PlayerAt + new Vector3(-36f, 0f, 0f);
        Game.Do("frames 2");
        Assert.True(near != null && far == null);
        Game.Do("seconds 0.6");
        Assert.Equal(max, manager.BoidCount);

        // Off the boat, about 188 m from the shore (its west side near x 23): the seagulls stay; about 213 m: they go
        // and leave the flock.
        var gulls = Object.FindFirstObjectByType<SeagullBoidManager>();
        Game.Do("hold w", "seconds 0.6", "release w", "seconds 0.5", "teleport -165 0 0", "seconds 0.3");
        Assert.Equal((8, 8), (Seagulls, gulls.BoidCount));
        Game.Do("teleport -190 0 0", "seconds 0.3");
        Assert.Equal((0, 0), (Seagulls, gulls.BoidCount));
        // The walls' centre is snapped down to the step (about 0.165) at or before the viewer, west of the origin too.
        var (walls, eye) = (Game.Find("Walls").transform.position, Camera.main.transform.position);
        Assert.InRange(eye.x - walls.x, 0f, 0.17f);
        Assert.InRange(eye.z - walls.z, 0f, 0.17f);
    }
}
