/*
 * A serializable stack pairing an ItemData asset with a count; Copy re-resolves the asset by name
 * through ItemDatabase.
 */
using UnityEngine;

[System.Serializable]
public class Item
{
    public ItemData data;
    public int count;

    public Item() { }
    public Item(ItemData data, int count = 1)
    {
        this.data = data;
        this.count = count;
    }
    public Item Copy()
    {
        return new Item(ItemDatabase.Instance.GetItemById(data.name), count);
    }
}
