/*
 * A catalogue asset of every ItemData, loaded on first access and looked up by asset name. It is
 * used by Item.Copy and the network reader.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemDatabase", menuName = "Data/ItemDatabase")]
public class ItemDatabase : ScriptableObject
{
    private static ItemDatabase _instance;
    public static ItemDatabase Instance
    {
        get
        {
            if (_instance == null)
            {
                // The asset must be named ItemDatabase and sit in a Resources folder; otherwise
                // Instance stays null.
                _instance = Resources.Load<ItemDatabase>(nameof(ItemDatabase));
            }
            return _instance;
        }
    }
    [SerializeField]
    private List<ItemData> _items = new List<ItemData>();
    public List<ItemData> Items => _items;
    public ItemData GetItemById(string id)
    {
        // This is a linear search by asset name, not displayName; an unknown ID logs a warning and
        // returns null.
        var result = _items.Find(item => item.name == id);
        if (result == null)
        {
            Debug.LogWarning($"[ItemDatabase] Invalid Item ID: '{id}', has it been added to ItemDatabase?");
        }
        return result;
    }

}
