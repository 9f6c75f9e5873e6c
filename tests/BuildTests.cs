using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using Xunit;

// Job 14 (build on the boat).
public class BuildTests
{
    // Hosts a game with three more parts: a plank paid in wood, a crate paid in stone whose box sinks 0.3 into
    // the part under it, and a cannon paid in metal, which the world doesn't give.
    static Boat HostAGame()
    {
        Game.StartWithShippedItems();
        Part("Plank", BuildCategory.Grounding, ("Wood", 2));
        Part("Crate", BuildCategory.Decoration, ("Stone", 1)).prefab.GetComponent<BoxCollider>().center = Vector3.down * 0.3f;
        Part("Cannon", BuildCategory.Tools, ("Metal", 2));
        Game.Do(Game.IntoTheGame);
        return Object.FindFirstObjectByType<Boat>();
    }

    static BuildData Part(string name, BuildCategory category, params (string item, int count)[] costs)
    {
        var data = ScriptableObject.CreateInstance<BuildData>();
        data.name = data.buildName = name;
        data.category = category;
        data.costList = costs.Select(c => new Item(ItemDatabase.Instance.GetItemById(c.item), c.count)).ToList();
        using (Engine.Assets())
            data.prefab = new GameObject(name, typeof(NetworkIdentity), typeof(BoxCollider), typeof(MeshRenderer), typeof(BoatBuild));
        data.prefab.GetComponent<BoatBuild>().buildData = data;
        BoatPrefab.BuildDatas.Add(data);
        return data;
    }

    static int Held(string item) => Inventory.instance.m_buildItems.FirstOrDefault(i => i.data.name == item)?.count ?? 0;
    static TMP_Text[] Costs(string part) => Game.Find("Build" + part).GetComponentsInChildren<CostPanel>().Select(c => c.GetComponentInChildren<TMP_Text>()).ToArray();
    static Transform OnBoat(Boat boat, string part) => boat.transform.Cast<Transform>().LastOrDefault(t => t.name == part + "(Clone)");

    // Looks at the part from 3 m away on the given side of it (in its own axes), as a player there would, then plays on.
    static void Aim(Transform part, Vector3 side, params string[] then)
    {
        Camera.main.transform.position = part.position + part.TransformDirection(side) * 3f;
        Camera.main.transform.LookAt(part.position);
        Game.Do(then);
    }

    [Fact]
    public void ThePlayerSeesCostsPlacesWhatItCanPayAndDeletesPartsButNotAGroundingHoldingOne()
    {
        var boat = HostAGame();
        // The floor under the tiller can't go.
        int parts = boat.GetComponentsInChildren<BoatBuild>().Length;
        Game.Do("press x", "aim Boat(Clone)/Tiller(Clone)/Rudder", "frames 1", "press leftButton", "seconds 1.1", "press x");
        Assert.Equal(parts, boat.GetComponentsInChildren<BoatBuild>().Length);

        Game.Do("aim Wood1", "frames 2", "press e", "aim Stone1", "frames 2", "press e", "press b");
        Assert.True(Game.Shown("BuildMenu"));
        Assert.Equal(("2", Color.white), (Costs("Plank")[0].text, Costs("Plank")[0].color));
        Assert.Equal(("2", Color.red), (Costs("Cannon")[0].text, Costs("Cannon")[0].color));

        // The cannon isn't taken; the plank is, placed once, and not again with the wood spent.
        Game.Do("click BuildCannon", "frames 1");
        Assert.True(Game.Shown("BuildMenu"));
        Game.Do("click BuildPlank");
        Aim(boat.transform, Vector3.up, "frames 1");
        boat.ComputeMassFromVolume();
        var mass = boat.GetComponent<Rigidbody>().mass;
        Game.Do("press leftButton", "frames 2", "press leftButton", "frames 2", "press rightButton");
        var plank = OnBoat(boat, "Plank");
        Assert.Equal(0, Held("Wood"));
        Assert.Single(boat.GetComponentsInChildren<BoatBuild>(), b => b.name == "Plank(Clone)");
        Assert.True(boat.GetComponent<Rigidbody>().mass > mass);

        // A crate on the plank: the plank can't go while the crate is on it; the crate can, and then the plank.
        Game.Do("press b", "click BuildCrate");
        Aim(plank, Vector3.up, "frames 1", "press leftButton", "frames 2", "press rightButton", "press x");
        var crate = OnBoat(boat, "Crate");
        Assert.Equal(0, Held("Stone"));
        Aim(plank, Vector3.forward, "frames 1", "press leftButton", "seconds 1.1");
        Assert.True(plank != null);
        Aim(crate, Vector3.up, "frames 1", "press leftButton", "seconds 1.1");
        Assert.True(crate == null);
        Assert.Equal(1, Held("Stone"));
        Aim(plank, Vector3.forward, "frames 1", "press leftButton", "seconds 1.1");
        Assert.True(plank == null);
        Assert.Equal(2, Held("Wood"));
    }

    [Fact]
    public void CostsOfOneItemAddUpAndAGroundingStaysOnlyWhileAToolOrDecorationOverlapsIt()
    {
        var boat = HostAGame();
        Part("Pair", BuildCategory.Grounding, ("Wood", 1), ("Wood", 2));
        var wood = new Item(ItemDatabase.Instance.GetItemById("Wood"), 2);
        Inventory.instance.CmdAddItem(wood);
        Game.Do("press b");
        Assert.All(Costs("Pair"), c => Assert.Equal(Color.white, c.color));
        Game.Do("click BuildPair");
        Aim(boat.transform, Vector3.up, "frames 1", "press leftButton", "frames 2");
        Assert.Null(OnBoat(boat, "Pair"));
        Assert.Equal(2, Held("Wood"));
        Inventory.instance.CmdAddItem(wood);
        Game.Do("press leftButton", "frames 2");
        Assert.NotNull(OnBoat(boat, "Pair"));
        Assert.Equal(1, Held("Wood"));

        // Far off the boat: a floor, and a part standing on it, touching it, then sunk 0.1 into it.
        BoatBuild Block(BuildCategory category, float y)
        {
            var block = new GameObject(category.ToString(), typeof(BoxCollider)).AddComponent<BoatBuild>();
            block.transform.position = new Vector3(50f, y, 0f);
            block.buildData = ScriptableObject.CreateInstance<BuildData>();
            block.buildData.category = category;
            return block;
        }
        var (floor, other) = (Block(BuildCategory.Grounding, 0f), Block(BuildCategory.Tools, 1f));
        var rule = Object.FindFirstObjectByType<DeleteBuild>();
        Assert.True(rule.CheckCanDestroy(floor));
        other.transform.position += Vector3.down * 0.1f;
        Assert.Equal(new[] { false, false, true }, new[] { BuildCategory.Tools, BuildCategory.Decoration, BuildCategory.Grounding }
            .Select(c => { other.buildData.category = c; return rule.CheckCanDestroy(floor); }));
        other.buildData.category = BuildCategory.Tools;
        Assert.True(rule.CheckCanDestroy(other));
    }

    [Fact]
    public void ABakeMergesBoxesOnlyIntoBoxesAndLeavesAnEarlierBakeOutAndABakedBoatStillLoads()
    {
        Game.Start(Scenes.MainMenu);
        // Two floors side by side make one box; a post on one of them would make an L, and stays apart.
        var boat = new GameObject("Boat", typeof(ColliderMerger));
        GameObject Box(Vector3 at, Vector3 size)
        {
            var go = new GameObject("Box", typeof(BoxCollider));
            go.GetComponent<BoxCollider>().size = size;
            go.transform.SetParent(boat.transform, false);
            go.transform.localPosition = at;
            return go;
        }
        Box(Vector3.zero, Vector3.one);
        Box(Vector3.right, Vector3.one);
        var post = Box(Vector3.up, new Vector3(0.2f, 1f, 0.2f));
        Bounds[] Baked() => boat.transform.Find("MergedContainers").GetComponentsInChildren<BoxCollider>().Select(b => b.bounds).ToArray();
        boat.GetComponent<ColliderMerger>().BakeMergedCollider();
        Assert.Equal(2, Baked().Length);
        Assert.DoesNotContain(Baked(), b => b.Contains(new Vector3(1f, 1f, 0f)));
        // The post taken away, a second bake doesn't bring its box back from the first.
        Object.DestroyImmediate(post);
        boat.GetComponent<ColliderMerger>().BakeMergedCollider();
        Game.Do("frames 1");
        Assert.DoesNotContain(Baked(), b => b.Contains(Vector3.up));

        // The boat prefab baked (its MergedContainers isn't a part): the game's rebuild still ends.
        using (Engine.Assets()) BoatPrefab.Prefab.GetComponent<ColliderMerger>().BakeMergedCollider();
        try
        {
            Game.Do(Game.IntoTheGame);
            Assert.Null(Game.Find("LoadingScreen(Clone)"));
        }
        finally { Object.DestroyImmediate(BoatPrefab.Prefab.transform.Find("MergedContainers").gameObject); }
    }
}
