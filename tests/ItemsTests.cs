/*
 * Hosts a game and checks interaction and the inventory. Aiming at a scene object outlines it and
 * shows its label, and pressing e takes or uses it, but not while the pause menu is open.
 * Scrolling swaps the tool held at the left wrist. The last test adds a throwaway interactable to
 * check held presses, then calls the inventory's add and remove directly to check unknown items
 * and removals larger than the count held.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// Jobs 9 (interact) and 10 (items, gold and tools).
public class ItemsTests
{
    static void HostAGame()
    {
        Game.StartWithShippedItems();
        Game.Do(Game.IntoTheGame);
    }

    /// <summary>
    /// The count of the named item, or 0 when the inventory has no entry for it.
    /// </summary>
    static int Held(string item) => Inventory.instance.m_buildItems.FirstOrDefault(i => i.data.name == item)?.count ?? 0;
    static string Label(string name) => Game.Find(name).GetComponentInChildren<TMP_Text>().text;

    [Fact]
    public void AnAimedResourceIsLabelledOutlinedTakenAndRespawnsAndThePauseMenuStopsInteraction()
    {
        HostAGame();
        var wood = Game.Find("Wood1");
        var model = wood.transform.Find("Model").gameObject;
        var label = wood.transform.Find("Label").gameObject;
        Game.Do("aim Wood1", "frames 2");
        Assert.True(model.GetComponent<Outline>().enabled && label.activeSelf);
        Assert.Equal("Pick up", Label("Wood1"));

        Game.Do("press escape");
        Assert.True(Game.Shown("PauseMenu") && Cursor.visible && Cursor.lockState == CursorLockMode.None);
        // The e pressed while the pause menu is open must not pick the wood up, as the zero count
        // below shows.
        Game.Do("press e", "press escape", "frames 1");
        Assert.False(Game.Shown("PauseMenu"));
        Assert.Equal(0, Held("Wood"));

        Game.Do("press e", "frames 1");
        Assert.False(model.activeSelf || label.activeSelf);
        // One pick-up gives 2 wood.
        Assert.Equal(2, Held("Wood"));
        // The model is still hidden at 2.9 seconds and back by 3.1 seconds, so it respawns about 3
        // seconds after being taken.
        Game.Do("seconds 2.9");
        Assert.False(model.activeSelf);
        Game.Do("seconds 0.2");
        Assert.True(model.activeSelf);
    }

    [Fact]
    public void ResourcesFillTheInventoryTreasureGoldShowsAndScrollingSwitchesTheTool()
    {
        HostAGame();
        Assert.Equal("0 gold", Label("GoldCanvas"));
        Game.Do("aim Wood1", "frames 2", "press e", "aim Stone1", "frames 2", "press e", "frames 1");
        Assert.Equal(2, Held("Wood"));
        Assert.Equal(1, Held("Stone"));
        Game.Do("aim Treasure", "frames 2");
        Assert.Equal("Interact", Label("Treasure"));
        Game.Do("press e", "frames 1");
        Assert.Equal("25 gold", Label("GoldCanvas"));

        var hand = Game.Find("J_wrist_L").transform;
        Game.Do("scroll 120", "frames 1");
        Assert.NotNull(hand.Find("FishingRod(Clone)"));
        // After the wait the rod is gone from the wrist and the sword has taken its place, and
        // SwitchItem reports the sword as current.
        Game.Do("seconds 0.3", "scroll -120", "frames 2");
        Assert.Null(hand.Find("FishingRod(Clone)"));
        Assert.NotNull(hand.Find("Sword(Clone)"));
        Assert.Equal("Sword", Game.Find("Player(Clone)").GetComponent<SwitchItem>().CurrentItem.data.name);
    }

    /// <summary>
    /// A minimal IInteractable that counts its two calls, so the test can see how often each one
    /// runs.
    /// </summary>
    class Lever : MonoBehaviour, IInteractable
    {
        public int used, held;
        public void Interact(Player player) => used++;
        public void LongInteract(Player player) => held++;
    }

    [Fact]
    public void HoldingInteractUsesOnceThenEveryHeldFrameUnknownItemsAreRefusedAndMoreThanHeldIsNotRemoved()
    {
        HostAGame();
        var lever = new GameObject("Lever").AddComponent<Lever>();
        lever.transform.position = new Vector3(0f, 0.5f, 2.5f);
        lever.gameObject.AddComponent<BoxCollider>();
        var label = new GameObject("LeverLabel");
        label.transform.SetParent(lever.transform, false);
        // This child, holding an InteractionLabel and a text component, is the label that reads
        // Interact below.
        label.AddComponent<InteractionLabel>();
        label.AddComponent<TextMeshProUGUI>();
        Game.Do("aim Lever", "frames 2", "hold e", "frames 3", "release e", "frames 2");
        // Holding e for three frames runs Interact once and LongInteract three times.
        Assert.Equal((1, 3), (lever.used, lever.held));
        Assert.Equal("Interact", Label("Lever"));

        var inventory = Inventory.instance;
        // Gold is not in the shipped database, so the lookup returns null and the add below leaves
        // the inventory empty.
        Assert.Null(ItemDatabase.Instance.GetItemById("Gold"));
        inventory.CmdAddItem(new Item(ItemDatabase.Instance.GetItemById("Gold"), 5));
        Assert.Empty(inventory.m_buildItems);
        var wood = ItemDatabase.Instance.GetItemById("Wood");
        Assert.False(inventory.ServerRemoveItem(new Item(wood, 1)));
        inventory.CmdAddItem(new Item(wood, 2));
        // Removing more than is held returns false and leaves the count at 2. Removing exactly 2
        // succeeds and empties the list.
        Assert.False(inventory.ServerRemoveItem(new Item(wood, 3)));
        Assert.Equal(2, Held("Wood"));
        Assert.True(inventory.ServerRemoveItem(new Item(wood, 2)));
        Assert.Empty(inventory.m_buildItems);
    }
}
