// The quests of the gameplay scene: the quest manager and registry, the quest givers, the places, the
// quest log and the compass.
public static class QuestScene
{
    public static void BuildScene()
    {
    }
}
