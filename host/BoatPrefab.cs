// The boat: its prefab with its parts, the build datas of the parts, and the scene objects that own it
// (the boat manager, the building manager and the boat's local physics copy).
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public static class BoatPrefab
{
    public static GameObject Prefab { get; private set; }
    public static List<BuildData> BuildDatas { get; private set; }

    // Called while the prefabs are built (inside Engine.Assets()).
    public static void SetUp()
    {
        BuildDatas = new List<BuildData> { BuildData("Floor", BuildCategory.Grounding, MaterialType.Wood) };
        Prefab = BuildBoatPrefab(BuildDatas[0]);
    }

    public static void BuildScene()
    {
        new GameObject("FakeBoat").AddComponent<FakeBoat>();
        GameScene.Networked("BoatManager").AddComponent<BoatManager>().boatPrefab = Prefab;
        GameScene.Networked("BuildingManager").AddComponent<BuildingManager>().buildDatas = BuildDatas;
    }

    static BuildData BuildData(string name, BuildCategory category, MaterialType material)
    {
        var data = ScriptableObject.CreateInstance<BuildData>();
        data.name = data.buildName = name;
        data.category = category;
        data.material = material;
        data.costList = new List<Item>();
        data.prefab = Part(name, data, true);
        return data;
    }

    // A boat part: a one-metre block; the networked one is what the server spawns when it rebuilds the boat.
    static GameObject Part(string name, BuildData data, bool networked)
    {
        var part = new GameObject(name);
        if (networked) part.AddComponent<NetworkIdentity>();
        part.AddComponent<BoxCollider>();
        part.AddComponent<MeshRenderer>();
        part.AddComponent<BoatBuild>().buildData = data;
        return part;
    }

    static GameObject BuildBoatPrefab(BuildData floor)
    {
        var boat = new GameObject("Boat");
        boat.AddComponent<NetworkIdentity>();
        boat.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 1f);
        boat.AddComponent<Rigidbody>();
        var controller = boat.AddComponent<BoatController>();
        controller.turningCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        controller.speedCurve = AnimationCurve.Linear(0f, 0f, 20f, 1f);
        boat.AddComponent<BuoyancyFourPoint>();
        boat.AddComponent<Boat>();
        // The parts as saved in the boat prefab; the rebuild replaces them with networked copies.
        for (int i = 0; i < 2; i++)
            Part("Floor" + i, floor, false).transform.SetParent(boat.transform, false);
        boat.transform.GetChild(1).localPosition = new Vector3(1f, 0f, 0f);
        return boat;
    }

}
