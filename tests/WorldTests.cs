using System.Reflection;
using UnityEngine;
using Xunit;

// Job 17 (world, first half): the day-night cycle, the lamps and the flashlight that follow it.
public class WorldTests
{
    static float Lamp => Game.Find("IslandLamp").GetComponentInChildren<Light>().intensity;
    static float Flashlight => Game.Find("Flashlight").GetComponent<Light>().intensity;

    [Fact]
    public void TimePassesAndTheSunTheLampsAndTheFlashlightFollowIt()
    {
        Game.StartWithShippedItems();
        Game.Do(Game.IntoTheGame);
        // The morning of a 24-minute day: an hour a minute.
        var cycle = Object.FindFirstObjectByType<DayNightCycle>();
        float hour = cycle.currentHour, lamp = Lamp;
        var sun = Game.Find("Sun").transform.forward;
        Assert.InRange(hour, 8f, 8.2f);
        Assert.True(Game.Shown("Sun"));

        Game.Do("seconds 12");
        Assert.InRange(cycle.currentHour - hour, 0.19f, 0.21f);
        Assert.InRange(Vector3.Angle(sun, Game.Find("Sun").transform.forward), 4.6f, 5f);
        Assert.True(Lamp < lamp);
        Assert.Equal(0f, Flashlight, 2);

        // Midnight, as the debug console's night sets it: the sun sets, the lamps and the flashlight light up.
        cycle.currentHour = 0.001f;
        Game.Do("seconds 2");
        Assert.False(Game.Shown("Sun"));
        Assert.True(Lamp > 900f);
        Assert.InRange(Flashlight, 1.9f, 2f);

        // Noon: the sun is back, the lamps dim, the flashlight goes out.
        cycle.currentHour = 12f;
        Game.Do("seconds 2");
        Assert.True(Game.Shown("Sun"));
        Assert.True(Lamp < 210f);
        Assert.True(Flashlight < 0.05f);
    }

    [Fact]
    public void TheHourRemapStretchesDawnAndDuskAndTheDayBlendRampsThroughThem()
    {
        Game.Start(Scenes.MainMenu);
        var cycle = new GameObject("Cycle").AddComponent<DayNightCycle>();
        // Dawn 6-10h and dusk 16-21.5h stretched twice: 6 + 8 + 6 + 11 + 2.5 = 33.5 hours scaled back to 24.
        Assert.Equal(0f, cycle.RemapHour(0f), 3);
        Assert.Equal(6f / 33.5f * 24f, cycle.RemapHour(6f), 3);
        Assert.Equal(10f / 33.5f * 24f, cycle.RemapHour(8f), 3);
        Assert.Equal(16f / 33.5f * 24f, cycle.RemapHour(12f), 3);
        Assert.Equal(24f, cycle.RemapHour(24f), 3);

        // 0 at night, rising through dawn, 1 all day, falling through dusk.
        var blend = typeof(DayNightCycle).GetMethod("GetDayNightBlend", BindingFlags.Instance | BindingFlags.NonPublic);
        float At(float h) { cycle.currentHour = h; return (float)blend.Invoke(cycle, null); }
        Assert.Equal(0f, At(3f), 3);
        Assert.Equal(0.5f, At(8f), 3);
        Assert.Equal(1f, At(12f), 3);
        Assert.Equal(1f - 2f / 5.5f, At(18f), 3);
        Assert.Equal(0f, At(21.75f), 3);
        Assert.Equal(0f, At(23f), 3);
    }
}
