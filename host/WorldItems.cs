// What the player interacts with in the gameplay scene (resources, treasure, the shared inventory and gold)
// and what it needs for that (interaction, tools in hand). The items' data ship in src/Resources/Items.
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public static class WorldItems
{
    // The tools in hand, in scroll order; the later jobs give their prefabs the tool's own script.
    static readonly string[] Tools = { "Sword", "FishingRod", "GrapplingHook" };

    public static void AddToPlayer(GameObject player)
    {
        var input = player.AddComponent<InputManager>();
        // The ray passes through players and trigger zones.
        Fields.Set(input, "raycastIgnoreLayer", (LayerMask)LayerMask.GetMask("Player", "Ignore Raycast"));
        // Only the local player's hands answer this machine's keys.
        PlayerPrefab.Toggled(player, input);
        // The hand SwitchItem holds tools in, until the player's skeleton has one.
        if (!player.GetComponentsInChildren<Transform>(true).Any(t => t.name == "J_wrist_L"))
            new GameObject("J_wrist_L").transform.SetParent(player.transform, false);
        var items = new List<Item>();
        foreach (var name in Tools)
        {
            var data = Resources.Load<ItemToolData>("Items/" + name);
            var tool = Scenes.Model(name, null, name);
            tool.AddComponent<NetworkIdentity>();
            data.toolPrefab = ToolScript(name, tool);
            items.Add(new Item(data));
        }
        Fields.Set(player.AddComponent<SwitchItem>(), "items", items);
    }

    // The tool's own script, from the job it serves.
    static ItemTool ToolScript(string name, GameObject tool) => name switch
    {
        "FishingRod" => FishingScene.Rod(tool),
        "Sword" => FightScene.Sword(tool),
        "GrapplingHook" => FightScene.Grapple(tool),
        _ => tool.AddComponent<ItemTool>(),
    };

    public static void BuildScene()
    {
        new GameObject("Inventory").AddComponent<NetworkIdentity>().gameObject.AddComponent<Inventory>();
        new GameObject("GoldManager").AddComponent<NetworkIdentity>().gameObject.AddComponent<GoldManager>();
        var canvas = Ui.Canvas("GoldCanvas");
        Fields.Set(canvas.gameObject.AddComponent<GoldUI>(), "goldText", Ui.Text("GoldText", canvas.transform, "0 gold"));

        // Floating off the boat's bow and stern, within reach of its deck.
        Resource("Wood1", "Wood", 2, new Vector3(1f, 0.5f, 2.5f), 3, 3);
        Resource("Wood2", "Wood", 2, new Vector3(-1f, 0.5f, 2.5f), 3, 3);
        Resource("Stone1", "Stone", 1, new Vector3(1f, 0.5f, -2.5f), 5, 5);
        // The treasure off the bow to port, out of the lines from the deck to the characters (all to port).
        var treasure = Interactable("Treasure", new Vector3(-2.5f, 0.5f, 2.5f)).AddComponent<Treasure>();
        treasure.goldGained = 25;
        Fields.Set(treasure, "minRespawnTimeSeconds", 10);
        Fields.Set(treasure, "maxRespawnTimeSeconds", 10);
    }

    static void Resource(string name, string item, int count, Vector3 at, int minRespawn, int maxRespawn)
    {
        var collectable = Interactable(name, at).AddComponent<Collectable>();
        Fields.Set(collectable, "item", new Item(Resources.Load<ItemData>("Items/" + item), count));
        Fields.Set(collectable, "minRespawnTimeSeconds", minRespawn);
        Fields.Set(collectable, "maxRespawnTimeSeconds", maxRespawn);
    }

    // A networked object with its "Model" (what is seen, hit and outlined) and its label, shown while aimed at.
    static GameObject Interactable(string name, Vector3 at)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.AddComponent<NetworkIdentity>();
        var model = Scenes.Model("Model", go.transform, "Model");
        model.AddComponent<BoxCollider>();
        model.AddComponent<Outline>().enabled = false;
        Scenes.Label(go, 1f);
        return go;
    }
}
