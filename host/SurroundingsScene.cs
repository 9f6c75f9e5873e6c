// The boat's surroundings in the gameplay scene: the ocean ambience and its quiet zones, the island's shore sound
// with its seagulls, the fish flock around the player, the walls around the player and the water reflections.
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Splines;
using Unity.Mathematics;

public static class SurroundingsScene
{
    static readonly string[] OceanEvents = { "event:/Ambience/Ocean1", "event:/Ambience/Ocean2", "event:/Ambience/Ocean3" };

    public static void BuildScene()
    {
        // The ocean sounds, 40 s each as their bank would say; one plays, fades out near its end and, after a
        // silence, the next one fades in. A zone silences them.
        foreach (var path in OceanEvents) RuntimeManager.EventLengths[path] = 40000;
        var ambience = new GameObject("AmbienceManager").AddComponent<AmbienceManager>();
        ambience.oceanSoundEvents = new List<EventReference>();
        foreach (var path in OceanEvents) ambience.oceanSoundEvents.Add(new EventReference { Guid = Guid.NewGuid(), Path = path });
        // The harbour, quiet, the moored boat inside it with 1.5 m to spare past the bow; and the water off the
        // island, from 12 m east.
        Scenes.Zone("HarbourAmbienceZone", new Vector3(-18f, 0f, 0f), new Vector3(44f, 20f, 40f)).AddComponent<AmbienceZone>();
        Scenes.Zone("IslandAmbienceZone", new Vector3(30f, 0f, 0f), new Vector3(36f, 20f, 40f)).AddComponent<AmbienceZone>();

        // The seagulls' flock: no flockmates come back from the compute shader (nothing runs on a GPU here).
        var gulls = new GameObject("SeagullBoidManager").AddComponent<SeagullBoidManager>();
        gulls.settings = Settings(5f, 10f, 5f, 10f, 3f, 0);
        gulls.compute = new ComputeShader();

        // The island's shore (around its cliff, 25 m east of the boat): its sound follows the nearest point to the
        // player, and seagulls fly over it while the player is within 200 m.
        var shore = new GameObject("Shore");
        var spline = shore.AddComponent<SplineContainer>().Spline;
        foreach (var (x, z) in new[] { (24f, -9f), (24f, 9f), (36f, 9f), (36f, -9f) }) spline.Add(new BezierKnot(new float3(x, 0f, z)));
        spline.Closed = true;
        var shoreSound = new GameObject("ShoreSound");
        shoreSound.transform.SetParent(shore.transform, false);
        var audio = shore.AddComponent<AudioSpline>();
        Fields.Set(audio, "eventReference", new EventReference { Guid = Guid.NewGuid(), Path = "event:/Ambience/Shore" });
        Fields.Set(audio, "source", shoreSound);
        Fields.Set(audio, "seagullCount", 8);

        // The fish: a small flock spawned around the local player, 10 to 20 m out and 1 to 6 m below, dropped beyond
        // 35 m. They steer around nothing: each fish's obstacle casts would cost the frame more than they show here.
        var fish = new GameObject("FishSpawner");
        var spawner = fish.AddComponent<Spawner>();
        Fields.Set(spawner, "maxBoids", 12);
        Fields.Set(spawner, "boidManager", fish.AddComponent<BoidManager>());
        Fields.Set(spawner, "settings", Settings(2f, 4f, 3f, 2.5f, 1f, 0));
        var school = new GameObject("FishBoids");
        school.transform.SetParent(fish.transform, false);
        Fields.Set(spawner, "boidsParent", school.transform);

        using (Engine.Assets())
        {
            var gull = new GameObject("Seagull");
            gull.AddComponent<MeshRenderer>();
            gull.AddComponent<BoidSeagull>();
            Fields.Set(audio, "seagullBoidPrefab", gull);
            var boid = new GameObject("FishBoid");
            boid.AddComponent<MeshRenderer>();
            boid.AddComponent<Boid>();
            Fields.Set(spawner, "boidPrefab", boid);
        }

        // The walls around the player: four tall planes that follow the main camera in steps.
        Fields.Set(new GameObject("Walls").AddComponent<PlaneCreate>(), "planeMaterial", new Material(Shader.Find("Walls")));

        // The water reflections: the underwater fog colour on the scene's one volume (the world's), the ocean's bridge,
        // the local ocean, and the two reflections (a camera and a texture each, given to both water materials).
        UnityEngine.Object.FindFirstObjectByType<Volume>().profile.components.Add(ScriptableObject.CreateInstance<WaterSplitScreenEffectVolumeComponent>());
        Fields.Set(new GameObject("WaterSplitScreenBridge").AddComponent<WaterSplitScreenBridge>(), "wavesGenerator", UnityEngine.Object.FindFirstObjectByType<WavesGenerator>());
        new GameObject("LocalOcean").AddComponent<WavesGeneratorLocal>();
        var water = new Material(Shader.Find("Water"));
        var localWater = new Material(Shader.Find("Water"));
        // Built inactive, as a scene is loaded: the materials are set before OnEnable gives them the texture.
        foreach (var type in new[] { typeof(PlanarReflection), typeof(LocalPlanarReflection) })
        {
            var go = new GameObject(type.Name);
            go.SetActive(false);
            var reflection = go.AddComponent(type);
            Fields.Set(reflection, "waterMaterial", water);
            Fields.Set(reflection, "waterMaterial1", localWater);
            go.SetActive(true);
        }
    }

    static BoidSettings Settings(float minSpeed, float maxSpeed, float steer, float perception, float avoidance, int obstacles)
    {
        var settings = ScriptableObject.CreateInstance<BoidSettings>();
        settings.minSpeed = minSpeed;
        settings.maxSpeed = maxSpeed;
        settings.maxSteerForce = steer;
        settings.perceptionRadius = perception;
        settings.avoidanceRadius = avoidance;
        settings.obstacleMask = obstacles;
        return settings;
    }
}
