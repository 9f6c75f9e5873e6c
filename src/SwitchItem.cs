using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// This class is responsible for managing a player's equippable items, switching between them, and instantiating the corresponding tool prefab when equipping an item.
/// This is done so that other players can see which item in the player's hand of the equipped one
/// </summary>
public class SwitchItem : NetworkBehaviour
{
    [SerializeField] public Transform handTransform;
    /// <summary>
    /// Fired when the selection changes; listeners can query <see cref="CurrentItem"/> here
    /// without running logic in Start/Update.
    /// </summary>
    public event System.Action OnSelectionChanged;

    /// <summary>The currently equipped item, or null if nothing is selected (or the item is bad).</summary>
    public Item CurrentItem
    {
        get
        {
            if (_hasSelection && items != null && currentIndex >= 0 && currentIndex < items.Count
                && items[currentIndex].data != null)
                return items[currentIndex];
            return null;
        }
    }

    /// <summary>The spawned weapon/tool for the current selection; null if not applicable.</summary>
    public ItemTool CurrentTool => toolInstance;

    [SerializeField] List<Item> items = new List<Item>();
    [SerializeField] float scrollDelay = 0.25f;

    int currentIndex = 0;
    float scrollTimer;
    bool _hasSelection = false;

    ItemTool toolInstance;
    InputAction actionZoom;

    /// <summary>The equippable items of this player.</summary>
    public System.Collections.Generic.IReadOnlyList<Item> Items => items;

    void Start()
    {
        // Replaces any serialized value. It is null when no child is named "J_wrist_L".
        handTransform = gameObject.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "J_wrist_L");
        // Passing false makes a missing action return null instead of throwing. Update then does
        // nothing.
        actionZoom = InputSystem.actions.FindAction("Player/Zoom", false);
    }

    void Update()
    {
        //Return for waiting setup
        if (items.Count == 0 || !isLocalPlayer) return;

        // The countdown runs without input. Switching happens at most once per scrollDelay, which
        // allows four switches per second at 0.25.
        if (scrollTimer > 0f)
            scrollTimer -= Time.deltaTime;

        if (actionZoom is null || actionZoom.ReadValue<Vector2>().y == 0f)
            return;

        float scroll = actionZoom.ReadValue<Vector2>().y;
        if (Mathf.Abs(scroll) < 0.01f)
            return;

        if (scrollTimer <= 0f)
        {
            if (scroll > 0)
                SwitchToNextItem();
            else if (scroll < 0)
                SwitchToPreviousItem();

            scrollTimer = scrollDelay;
        }
    }

    /// <summary>Equips the next slot (wraps around at the end of <see cref="items"/>).</summary>
    public void SwitchToNextItem()
    {
        // Modulo wraps the index. An empty list throws DivideByZeroException here, and only Update
        // guards against that.
        currentIndex = (currentIndex + 1) % items.Count;
        SetSelection(currentIndex);
    }

    /// <summary>Equips the previous slot (wraps to the end of the list if at the first slot).</summary>
    public void SwitchToPreviousItem()
    {
        currentIndex--;
        // With an empty list this gives -1. SetSelection then marks a selection, but CurrentItem
        // returns null.
        if (currentIndex < 0) currentIndex = items.Count - 1;
        SetSelection(currentIndex);
    }

    /// <param name="index">An index into the list <c>items</c> (usually 0 .. Count-1).</param>
    public void SetSelection(int index)
    {
        if (items == null) return;

        // The old tool is removed before the new one is requested, so at most one tool is
        // requested at a time.
        OnUnequip();
        currentIndex = index;
        _hasSelection = true;
        // An out-of-range index leaves _hasSelection true with no tool, and CurrentItem then
        // returns null.
        if (currentIndex >= 0 && currentIndex < items.Count)
        {
            Item item = items[currentIndex];
            if (item.data == null)
            {
                _hasSelection = false;
                OnSelectionChanged?.Invoke();
                return;
            }

            if (item.data is ItemToolData toolData)
            {
                if (toolData.toolPrefab != null)
                {
                    // The asset name is sent as the id that ItemDatabase resolves on the server.
                    CmdSpawn(toolData.name, connectionToClient);
                }
                else
                {
                    Debug.LogWarning("Trying to equip ItemTool '" + toolData.name + "' that has no prefab set, this is not normal");
                }
            }
        }

        OnSelectionChanged?.Invoke();
    }

    /// <summary>Removes any equipped tool and clears the selection (no item in hand).</summary>
    public void UnequipAll()
    {
        OnUnequip();
        _hasSelection = false;
        OnSelectionChanged?.Invoke();
    }

    [Command]
    private void CmdSpawn(string itemId, NetworkConnectionToClient sender = null)
    {
        ItemData item = ItemDatabase.Instance.GetItemById(itemId);

        if (item is not ItemToolData)
        {
            Debug.LogError("Received ItemID '" + itemId + "' that is not an ItemTool.");
            return;
        }
        ItemToolData toolData = (ItemToolData)item;

        // A tool spawned before the client knew of it (a switch sent before the reply) goes.
        if (toolInstance != null) NetworkServer.Destroy(toolInstance.gameObject);
        toolInstance = Instantiate(toolData.toolPrefab, transform);
        toolInstance.SetNetworkParent(transform, false);
        // The sender becomes the owner, which is what CmdDestroy checks before destroying.
        NetworkServer.Spawn(toolInstance.gameObject, sender);

        // Only the owning client receives this, so other clients' toolInstance is not set here.
        RpcSetInstance(toolInstance.GetComponent<NetworkIdentity>());
    }

    [Command]
    // Only runs on server.
    private void CmdDestroy(NetworkIdentity identity)
    {
        // Destroys only an ItemTool owned by this same connection.
        if (identity == null || identity.connectionToClient != connectionToClient || identity.GetComponent<ItemTool>() == null)
            return;

        NetworkServer.Destroy(identity.gameObject);
    }

    [TargetRpc]
    void RpcSetInstance(NetworkIdentity identity)
    {
        toolInstance = identity.gameObject.GetComponent<ItemTool>();
    }

    public void OnUnequip()
    {
        if (toolInstance != null)
        {
            toolInstance.OnUnequip();
            // toolInstance is cleared locally at once, while the server destroys the object later.
            CmdDestroy(toolInstance.GetComponent<NetworkIdentity>());
            toolInstance = null;
        }
    }
}
