/// <summary>
/// Progress of a quest. Sent over the network as its int value (QuestReaderWriter), so the order
/// of the values is their wire meaning: add new ones at the end only.
/// </summary>
public enum QuestState
{
    REQUIREMENTS_NOT_MET,
    CAN_START,
    IN_PROGRESS,
    CAN_FINISH,
    FINISHED
}
