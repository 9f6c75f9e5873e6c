/*
 * Serializes a Quest as its info id, then its step index, then its state as an int.
 */
using Mirror;

public static class QuestReaderWriter
{
    public static void WriteQuest(this NetworkWriter writer, Quest quest)
    {
        writer.Write(quest.info);
        writer.WriteInt(quest.currentQuestStepIndex);
        writer.WriteInt((int)quest.state);
    }

    public static Quest ReadQuest(this NetworkReader reader)
    {
        // Object initializers run in written order, so the reads follow the same order as the
        // writes.
        return new Quest
        {
            info = reader.Read<QuestInfo>(),
            currentQuestStepIndex = reader.ReadInt(),
            state = (QuestState)reader.ReadInt()
        };
    }
}
