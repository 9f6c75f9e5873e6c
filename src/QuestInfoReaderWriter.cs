/*
 * Sends a QuestInfo over Mirror as its id and resolves it back to the local asset when it is
 * received.
 */
using Mirror;
using UnityEngine;

public static class QuestInfoReaderWriter
{
    public static void WriteQuestInfo(this NetworkWriter writer, QuestInfo questInfo)
    {
        // A null quest becomes an empty string, which the reader maps back to null.
        writer.WriteString(questInfo != null ? questInfo.id : "");
    }

    public static QuestInfo ReadQuestInfo(this NetworkReader reader)
    {
        string id = reader.ReadString();

        if (!string.IsNullOrEmpty(id))
            return QuestInfoRegistry.instance.GetById(id);

        return null;
    }
}
