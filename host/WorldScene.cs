// The world around the player: the day-night cycle with its sun, moon and sky, the lamps that follow it,
// the player's flashlight, the wind map with its weather and the rain over the storm.
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.VFX;

public static class WorldScene
{
    // The flashlight in the player's eyes: a spot light that lights up from dusk to dawn.
    public static void AddToPlayer(GameObject player)
    {
        var light = new GameObject("Flashlight").AddComponent<Light>();
        light.type = LightType.Spot;
        light.transform.SetParent(player.transform.Find("PlayerCamera"), false);
        light.gameObject.AddComponent<FlashlightController>().flashlight = light;
    }

    public static void BuildScene()
    {
        // The global post-processing volume whose colour adjustments the cycle sets (the water adds its fog colour).
        var volume = new GameObject("GlobalVolume").AddComponent<Volume>();
        volume.profile.components.Add(ScriptableObject.CreateInstance<ColorAdjustments>());

        // The day-night cycle: the sun and the moon (directional lights it turns) and the sky material it feeds.
        var cycle = new GameObject("DayNightCycle").AddComponent<DayNightCycle>();
        Fields.Set(cycle, "skybox", new Material(Shader.Find("Skybox/DayNight")) { name = "Sky" });
        Fields.Set(cycle, "sunLight", DirectionalLight("Sun", cycle.transform));
        Fields.Set(cycle, "moonLight", DirectionalLight("Moon", cycle.transform));
        Fields.Set(cycle, "SunTint", Color.white);
        Fields.Set(cycle, "moonTint", new Color(0.6f, 0.7f, 1f));
        Fields.Set(cycle, "groundColor", new Color(0.3f, 0.3f, 0.3f));
        Fields.Set(cycle, "nightHorizonColor", new Color(0.05f, 0.05f, 0.15f));
        // The sunlight's colour through the day (8h to 20h): warm at both ends, white at midday.
        var horizon = new Gradient();
        horizon.SetKeys(new[] { new GradientColorKey(new Color(1f, 0.6f, 0.3f), 0f), new GradientColorKey(Color.white, 0.5f), new GradientColorKey(new Color(1f, 0.5f, 0.2f), 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        Fields.Set(cycle, "dayHorizonGradient", horizon);

        // The lamps, one on the island and one on the rock, sharing their glowing material.
        var glow = new Material(Shader.Find("LampGlow")) { name = "LampGlow" };
        Lamp("IslandLamp", new Vector3(30f, 4f, 0f), glow);
        Lamp("RockLamp", new Vector3(-12f, 8.5f, 0f), glow);

        // The weather: the wind map worked out on the graphics card, with a cyclone at the world's centre.
        var weather = new GameObject("Weather");
        var wind = weather.AddComponent<WindJFAProcessor>();
        wind.windShader = new ComputeShader { name = "WindJFA" };
        weather.AddComponent<WeatherManager>().wind = wind;

        // The rain over the storm to the south-east, as wide as the storm.
        var storm = GameObject.Find("MeteoArea");
        var rain = new GameObject("Rain");
        rain.transform.SetParent(storm.transform, false);
        rain.transform.localPosition = new Vector3(0f, 20f, 0f);
        rain.transform.localScale = storm.GetComponent<BoxCollider>().size;
        Fields.Set(rain.AddComponent<RainParameter>(), "vfx", rain.AddComponent<VisualEffect>());
    }

    static Light DirectionalLight(string name, Transform parent)
    {
        var light = new GameObject(name).AddComponent<Light>();
        light.type = LightType.Directional;
        light.transform.SetParent(parent, false);
        return light;
    }

    static void Lamp(string name, Vector3 at, Material glow)
    {
        var lamp = new GameObject(name);
        lamp.transform.position = at;
        lamp.AddComponent<MeshRenderer>().sharedMaterial = glow;
        var light = new GameObject("LampLight").AddComponent<Light>();
        light.transform.SetParent(lamp.transform, false);
        var script = lamp.AddComponent<LightningMaterial>();
        Fields.Set(script, "material", glow);
        Fields.Set(script, "lightPoint", light);
    }

    // What print shows of the time of day: the hour, the sun, the lamps and the local player's flashlight.
    public static string State(DayNightCycle cycle)
    {
        var sun = cycle.transform.Find("Sun").GetComponent<Light>();
        var lamps = Object.FindObjectsByType<LightningMaterial>(FindObjectsSortMode.None).Select(l => l.GetComponentInChildren<Light>().intensity.ToString("0"));
        var flashlight = NetworkClient.localPlayer != null ? NetworkClient.localPlayer.GetComponentInChildren<FlashlightController>() : null;
        int minutes = (int)(cycle.currentHour * 60f);
        return $"time: {minutes / 60:00}:{minutes % 60:00}, sun " + (sun.gameObject.activeSelf ? $"up ({sun.intensity:0.00})" : "down")
            + $", lamps {string.Join(" ", lamps)}" + (flashlight != null ? $", flashlight {flashlight.flashlight.intensity:0.00}" : "");
    }
}
