// The debug console's commands (DebugInputs) and what they use: the places a player is teleported to, the
// freecam, the items given, the boats and creatures spawned.
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityTemplateProjects;

public static class DebugConsoleParts
{
    // Called after the player, boat and fight parts are built.
    public static void BuildScene()
    {
        var debug = GameScene.Networked("DebugInputs").AddComponent<DebugInputs>();
        // The HUD, hidden while the freecam flies.
        Fields.Set(debug, "gameUI", Object.FindAnyObjectByType<PlayerUI>(FindObjectsInactive.Include).gameObject);
        using (Engine.Assets())
        {
            var freecam = new GameObject("Freecam");
            freecam.AddComponent<Camera>();
            Fields.Set(debug, "freecamPrefab", freecam.AddComponent<SimpleCameraController>());
        }
        // A thousand of each building material, in the script's order: wood, metal, stone, fabric.
        var items = new List<Item>();
        foreach (var name in new[] { "Wood", "Metal", "Stone", "Fabric" })
            items.Add(new Item(ItemDatabase.Instance.GetItemById(name), 1000));
        Fields.Set(debug, "items", items);

        // The spawn where the player starts (the boat's deck), the island's top, and two more islands' places
        // in open water to the west.
        Fields.Set(debug, "spawnPosition", Scenes.Child("Spawn", null, new Vector3(0f, 1.5f, 0f)).transform);
        Fields.Set(debug, "islandPosition", Scenes.Child("IslandPosition", null, new Vector3(30f, 3f, 0f)).transform);
        Fields.Set(debug, "islandTunnel", Scenes.Child("TunnelIsland", null, new Vector3(-60f, 0.5f, 60f)).transform);
        Fields.Set(debug, "islandParkour", Scenes.Child("ParkourIsland", null, new Vector3(-60f, 0.5f, -60f)).transform);

        // The scene has one kind of boat.
        foreach (var boat in new[] { "littleBoat", "mediumBoat", "bigBoat" }) Fields.Set(debug, boat, BoatPrefab.Prefab);
        Fields.Set(debug, "sharkPrefab", FightScene.SharkPrefab);
        Fields.Set(debug, "krakenPrefab", FightScene.KrakenPrefab);
    }
}
