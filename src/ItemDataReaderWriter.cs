/*
 * Mirror serializer for ItemData references: only the asset name is sent, and the reader resolves
 * it in the local ItemDatabase.
 */
using Mirror;
using UnityEngine;

public static class ItemDataReaderWriter
{
    public static void WriteItemData(this NetworkWriter writer, ItemData value)
    {
        writer.WriteString(value.name);
    }

    public static ItemData ReadItemData(this NetworkReader reader)
    {
        var id = reader.ReadString();
        return ItemDatabase.Instance.GetItemById(id);
    }
}
