// The boat: its prefab with its parts, the build datas of the parts (shipped in src/Resources/Builds, naming
// the part prefabs registered here under Builds/Prefabs/<part>), and the scene objects that own it or that it
// meets: the boat manager, the building manager, the boat's still copy (FakeBoat), the stuck-boat watchdog,
// the weather zone, the sea bed and an island.
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public static class BoatPrefab
{
    public static GameObject Prefab { get; private set; }
    public static List<BuildData> BuildDatas { get; private set; }
    static BuildData[] shipped;

    // Part origins sit at the centres of 1 m cells (Boat.CellSize); a tool stands in the cell above a floor.
    // Boat space: forward +z, starboard +x. A 3x3 deck with its stern row at z 0; the player stands on the
    // middle of the stern row, the tiller to starboard of it, the mast amidships to port, the anchor at the
    // starboard bow.
    static readonly (string part, Vector3 at)[] Layout = Enumerable.Range(0, 9).Select(i => ("Floor", new Vector3(i % 3 - 1, 0f, i / 3)))
        .Concat(new[] { ("Tiller", new Vector3(1f, 1f, 0f)), ("Mast", new Vector3(-1f, 1f, 1f)), ("Anchor", new Vector3(1f, 1f, 2f)) }).ToArray();

    // Called while the prefabs are built (inside Engine.Assets()); the shipped parts are made once.
    public static void SetUp()
    {
        if (shipped == null)
        {
            var parts = new (string name, Action<GameObject> build)[] { ("Floor", Floor), ("Tiller", Tiller), ("Mast", Mast), ("Anchor", Anchor) };
            foreach (var (name, build) in parts)
            {
                var part = new GameObject(name, typeof(NetworkIdentity), typeof(BoatBuild));
                build(part);
                Resources.Register("Builds/Prefabs/" + name, part);
            }
            shipped = parts.Select(p => Resources.Load<BuildData>("Builds/" + p.name)).ToArray();
            foreach (var data in shipped) data.prefab.GetComponent<BoatBuild>().buildData = data;
            Prefab = BuildBoatPrefab();
        }
        BuildDatas = new List<BuildData>(shipped);
    }

    public static void BuildScene()
    {
        // The still copy the player walks while aboard, far below the world so nothing else meets it, turned as
        // the boat spawns (a player stepping ashore keeps the copy's velocity as it is).
        var fake = new GameObject("FakeBoat").AddComponent<FakeBoat>().gameObject;
        fake.transform.SetPositionAndRotation(new Vector3(0f, -1000f, 0f), Quaternion.Euler(0f, 90f, 0f));
        Volume(fake, new Vector3(0f, 1.5f, 1f), new Vector3(3f, 2f, 3f));
        fake.AddComponent<BoatTrigger>();

        // The boat spawns at the manager, floating, bow to the east where the water is open.
        var manager = GameScene.Networked("BoatManager");
        manager.transform.SetPositionAndRotation(new Vector3(0f, -0.16f, 0f), Quaternion.Euler(0f, 90f, 0f));
        manager.AddComponent<BoatManager>().boatPrefab = Prefab;
        GameScene.Networked("BuildingManager").AddComponent<BuildingManager>().buildDatas = BuildDatas;
        // The watchdog looks for a boat stuck over land every 20 s (not the script's 300).
        var locked = GameScene.Networked("BoatLocked").AddComponent<BoatLocked>();
        Fields.Set(locked, "raycastIgnoreLayer", (LayerMask)LayerMask.GetMask("Player"));
        Fields.Set(locked, "timerBetweenCheck", 20f);

        // The storm to the south-east: the wind rises while a player is in it.
        var meteo = Scenes.Zone("MeteoArea", new Vector3(20f, 0f, -30f), new Vector3(40f, 20f, 44f)).AddComponent<MeteoArea>();
        Fields.Set(meteo, "wavesGenerator", UnityEngine.Object.FindFirstObjectByType<WavesGenerator>());
        // The ground: the sea bed the anchor rests on; ahead, an island's cliff with a shoal before it.
        foreach (var (name, at, size) in new[] { ("Seabed", new Vector3(0f, -35f, 0f), new Vector3(2000f, 10f, 2000f)),
                     ("Island", new Vector3(30f, 0f, 0f), new Vector3(10f, 6f, 16f)), ("Shoal", new Vector3(21f, -3f, 0f), new Vector3(8f, 2f, 16f)) })
            Box(name, at, size).AddComponent<Terrain>().terrainData = new TerrainData();
    }

    static GameObject Box(string name, Vector3 at, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        return go;
    }

    // A trigger box on the boat's root: on the FakeBoat, the room above the deck, which the player's copy
    // leaving goes ashore (BoatTrigger); on the boat, the hull BuoyancyFourPoint sizes itself on, on the Player
    // layer, which the interaction, delete and ground rays skip.
    static void Volume(GameObject boat, Vector3 center, Vector3 size)
    {
        var volume = boat.AddComponent<BoxCollider>();
        volume.isTrigger = true;
        volume.center = center;
        volume.size = size;
    }

    static GameObject BuildBoatPrefab()
    {
        var boat = new GameObject("Boat");
        boat.AddComponent<NetworkIdentity>();
        Volume(boat, new Vector3(0f, 0f, 1f), new Vector3(3f, 1f, 3f));
        boat.layer = LayerMask.NameToLayer("Player");
        boat.AddComponent<Rigidbody>();
        var controller = boat.AddComponent<BoatController>();
        controller.steerForce = 1f;
        controller.brakeForce = 1f;
        controller.turningCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.05f, 1f));
        // The calm wind (0.1) gives 0.4 of the sail's speed, the storm's (5) all of it, in straight lines.
        controller.speedCurve = new AnimationCurve(new Keyframe(0f, 0f, 4f, 4f), new Keyframe(0.1f, 0.4f, 4f, 0.6f / 4.9f), new Keyframe(5f, 1f, 0.6f / 4.9f, 0f));
        // Floats with its floors' centres 0.16 m under the surface (g / strength).
        var buoyancy = boat.AddComponent<BuoyancyFourPoint>();
        buoyancy.buoyancyStrength = 60f;
        // Its damping of each step's spin (yaw too) is light, so the rudder still turns it.
        buoyancy.rotationDamping = 0f;
        buoyancy.showFloatPoints = false;
        boat.AddComponent<Boat>().solidFraction = 0.25f;
        // Swimmers of other machines push it; its parts' boxes can be baked into fewer.
        boat.AddComponent<GlobalRigidBody>();
        boat.AddComponent<ColliderMerger>();
        // The parts as saved in the boat prefab, without their own NetworkIdentity: the rebuild at the game's
        // start replaces them with networked copies.
        foreach (var (name, at) in Layout)
        {
            var part = UnityEngine.Object.Instantiate(shipped.First(d => d.buildName == name).prefab, boat.transform);
            UnityEngine.Object.DestroyImmediate(part.GetComponent<NetworkIdentity>());
            part.name = name;
            part.transform.localPosition = at;
        }
        return boat;
    }

    // ---- the parts, each with its connectors: a floor on its four sides and on top, a tool at its foot.
    static void Floor(GameObject part)
    {
        part.AddComponent<BoxCollider>();
        Model(part);
        foreach (var at in new[] { Vector3.left, Vector3.right, Vector3.forward, Vector3.back, Vector3.up })
            Connector(part, at * 0.5f);
    }

    static void Tiller(GameObject part)
    {
        var tiller = part.AddComponent<Tiller>();
        Collider(part, new Vector3(0f, -0.05f, 0f), new Vector3(0.2f, 0.9f, 0.2f));
        Fields.Set(tiller, "tiller", Model(Child("Wheel", part, new Vector3(0f, 0.3f, 0f))));
        Scenes.Label(part, 0.8f);
        // The rudder hangs behind the stern, under water.
        var rudder = Child("Rudder", part, new Vector3(0f, -1.3f, -0.6f)).AddComponent<Rudder>();
        Fields.Set(rudder, "rudder", Model(Child("RudderBlade", rudder.gameObject, Vector3.zero)));
        Connector(part, Vector3.down * 0.5f);
    }

    static void Mast(GameObject part)
    {
        var mast = part.AddComponent<BoatMast>();
        Collider(part, new Vector3(0f, 1f, 0f), new Vector3(0.2f, 3f, 0.2f));
        var sail = Model(Child("Sail", part, new Vector3(0f, 1.2f, 0f)));
        var clew = Child("Clew", sail, new Vector3(0f, -0.9f, -0.9f)).transform;
        mast.sailMesh = sail;
        Fields.Set(mast, "sailCloth", new List<Cloth> { sail.AddComponent<Cloth>() });
        var flag = Model(Child("Flag", part, new Vector3(0f, 2.6f, 0f)));
        flag.AddComponent<Cloth>();
        Fields.Set(mast, "flag", flag);
        // The buttons at the foot of the mast, a rope from each to the sail's corner.
        foreach (var side in new[] { "Left", "Right" })
        {
            var button = Child("Rotate" + side, part, new Vector3(side == "Left" ? -0.35f : 0.35f, -0.35f, -0.35f));
            Collider(button, Vector3.zero, Vector3.one * 0.2f);
            Model(button);
            button.AddComponent<LineRenderer>();
            var rotate = button.AddComponent<RotateButton>();
            Fields.Set(rotate, "ropeLinkPoint", clew);
            Fields.Set(mast, side.ToLower(), rotate);
            Scenes.Label(button, 0.4f);
        }
        Connector(part, Vector3.down * 0.5f);
    }

    static void Anchor(GameObject part)
    {
        // The chain: three points, each raycast every frame while the anchor is down.
        var anchor = part.AddComponent<Anchor>();
        anchor.lineSegments = 3;
        part.AddComponent<LineRenderer>();
        // The winch on the deck is what a player uses; the anchor hangs over the starboard side until dropped.
        var winch = Child("AnchorBase", part, new Vector3(0f, -0.35f, 0f));
        Collider(winch, Vector3.zero, new Vector3(0.4f, 0.3f, 0.3f));
        Model(winch);
        Fields.Set(anchor, "anchorBase", winch.AddComponent<AnchorBase>());
        Scenes.Label(winch, 0.6f);
        Fields.Set(anchor, "anchor", Model(Child("AnchorModel", part, new Vector3(0.6f, -0.7f, 0f))));
        Fields.Set(anchor, "spawnPosition", Child("AnchorSpawn", part, new Vector3(0.8f, -1.2f, 0f)).transform);

        // What is dropped: a networked weight that sinks to the sea bed.
        var dropped = new GameObject("DroppedAnchor", typeof(NetworkIdentity));
        dropped.AddComponent<Rigidbody>().mass = 50f;
        Collider(dropped, Vector3.zero, new Vector3(0.4f, 0.6f, 0.2f));
        Model(dropped);
        Fields.Set(anchor, "anchorPrefab", dropped);
        Connector(part, Vector3.down * 0.5f);
    }

    static void Connector(GameObject part, Vector3 at)
    {
        var point = Child("Connector", part, at);
        point.AddComponent<Connector>();
        var sphere = point.AddComponent<SphereCollider>();
        sphere.radius = 0.15f;
        sphere.isTrigger = true;
    }

    static void Collider(GameObject go, Vector3 center, Vector3 size)
    {
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
    }

    // Placeholder art: a blank mesh and material, outlined while aimed at.
    static GameObject Model(GameObject go)
    {
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = go.name };
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = go.name };
        go.AddComponent<Outline>().enabled = false;
        return go;
    }

    static GameObject Child(string name, GameObject parent, Vector3 at) => Scenes.Child(name, parent.transform, at);
}
