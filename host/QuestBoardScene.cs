// The quest board of the gameplay scene: its notes, the trigger around it and the quest inventory.
public static class QuestBoardScene
{
    public static void BuildScene()
    {
    }
}
