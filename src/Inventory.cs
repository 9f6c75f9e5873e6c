/*
 * Server-authoritative inventory held in two Mirror SyncLists, one for build items and one for
 * loot, reached through a static instance. Clients call the Cmd methods without needing authority.
 * The server rejects empty requests, routes each item to a list by its data type, merges stacks by
 * asset name, and writes back changed entries so the change replicates. Clients hook both lists in
 * OnStartClient and turn every list change into OnInventoryUpdate. On the server, the add and
 * remove paths raise their events directly.
 */
using JetBrains.Annotations;
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Inventory : NetworkBehaviour
{
    public static Inventory instance;
	public event System.Action OnInventoryUpdate;
    public event System.Action<Item> OnAddInInventory;
    public event System.Action<Item> OnRemoveInInventory;
    public readonly SyncList<Item> m_buildItems = new SyncList<Item>();
    public readonly SyncList<Item> m_loots = new SyncList<Item>();
    public List<GameObject> m_tools = new List<GameObject>();

    private void Awake()
    {
        // The first instance wins; a later one destroys only this component, not its GameObject.
        if (instance != null)
        {
            Destroy(this);
            return;
        }
        instance = this;
    }

    public override void OnStartServer()
    {
        foreach (var item in ItemDatabase.Instance.Items)
        {
            switch (item.type)
            {
                case ItemType.Build:
                    break;
                case ItemType.Loot:
                    break;
                case ItemType.Tool:
                    break;
                default:
                    break;
            }
        }
    }
    public override void OnStartClient()
    {
        // Every add, set or remove on either list reaches clients through this handler.
        m_buildItems.OnChange += OnInventoryChanged;
        m_loots.OnChange += OnInventoryChanged;
    }

    public override void OnStopClient()
    {
        m_buildItems.OnChange -= OnInventoryChanged;
        m_loots.OnChange -= OnInventoryChanged;
        // Listeners get one last update after the lists are unhooked.
        OnInventoryUpdate?.Invoke();
    }
    private void OnInventoryChanged(SyncList<Item>.Operation operation, int index, Item item)
    {
        Debug.Log("Received Change");
        OnInventoryUpdate?.Invoke();
    }

	[Command(requiresAuthority = false)]
	public void CmdAddItem(Item _item)
    {
        // A null item, missing data or a count of 0 or -3 is dropped here and never reaches the
        // server methods.
        if (_item == null || _item.data == null || _item.count <= 0) return;
        ServerAddItem(_item);
    }
	[Command(requiresAuthority = false)]
	public void CmdRemoveItem(Item _item)
	{
		if (_item == null || _item.data == null || _item.count <= 0) return;
		ServerRemoveItem(_item);
    }
    [Server]
    public void ServerAddItem(Item _item)
    {
        SyncList<Item> items;

        // Only Build and Loot items are stored; any other type, such as Tool, is ignored.
        switch (_item.data.type)
        {
            case ItemType.Build:
                items = m_buildItems;
                break;
            case ItemType.Loot:
                items = m_loots;
                break;
            default:
                return;
        }

        // Stacks are matched by the ItemData asset name, so two entries whose data share a name
        // merge into one.
        int index = items.FindIndex(item => item.data.name == _item.data.name);

        // New Item
        if (index == -1)
        {
            items.Add(_item);
            OnAddInInventory?.Invoke(_item);
            OnInventoryUpdate?.Invoke();
        }
        else
        {
            var existing = items[index];
            if (existing != null)
            {
                // This guards against the sum overflowing: with 2,147,483,640 held, adding 10
                // exceeds int.MaxValue - 10 = 2,147,483,637, so the add is dropped without an
                // event.
                if (_item.count > 0 && existing.count > int.MaxValue - _item.count) return;
                // The change is made on a copy and assigned back by index, because SyncList sends
                // changes made through its methods and indexer, not field edits on an element it
                // already holds.
                var copy = existing.Copy();
                copy.count += _item.count;
                items[index] = copy;
                OnAddInInventory?.Invoke(_item);
                OnInventoryUpdate?.Invoke();
            }
        }
    }
    [Server]
    public bool ServerRemoveItem(Item _item)
    {
        SyncList<Item> items;

        switch (_item.data.type)
        {
            case ItemType.Build:
                items = m_buildItems;
                break;
            case ItemType.Loot:
                items = m_loots;
                break;
            default:
                return false;
        }

        int index = items.FindIndex(item => item.data.name == _item.data.name);

        if (index == -1)
        {
            return false;
        }
        var existing = items[index];
        // For example, with 5 held, removing 7 fails and nothing changes, removing 5 deletes the
        // entry, and removing 3 leaves 2.
        if (existing.count < _item.count) return false;
        if (existing.count - _item.count == 0)
        {
            items.Remove(existing);
        }
        else
        {
            var copy = existing.Copy();
            copy.count -= _item.count;
            items[index] = copy;
        }
        OnRemoveInInventory?.Invoke(_item);
        OnInventoryUpdate?.Invoke();
        return true;
    }
    public bool HasItem(Item _item)
    {
        // Looks only in m_buildItems, matching by asset name, and succeeds when the stack holds at
        // least the requested count.
        var existing = m_buildItems.Find(item => item.data.name == _item.data.name);
        if (existing != null && existing.count >= _item.count) return true;
        return false;
    }
    public void AddTool(GameObject _tool)
    {
        return;
    }
}
