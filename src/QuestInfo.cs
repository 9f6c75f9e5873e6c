/*
 * Defines one quest as a Unity asset: its prerequisites, step prefabs, next quest in the chain,
 * rewards and dialogue lines.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "QuestInfo", menuName = "ScriptableObjects/QuestInfo", order = 1)]
public class QuestInfo : ScriptableObject
{
    /// <summary>
    /// Key used by QuestInfoRegistry and by the network serializer, so it should be unique among
    /// the registered quests.
    /// </summary>
    [field: SerializeField] public string id { get; private set; }

    [Header("General")]
    public int levelOfTheQuest;

    [Header("Requirements")]
    public List<QuestInfo> questPrerequisites;

    [Header("Steps")]
    public GameObject[] questStepPrefabs;
    public QuestInfo questNext;

    [Header("Rewards")]
    public int goldReward;
    public List<Item> otherReward;

    [TextArea(2, 5)]
    public List<string> dialogueQuestRequirements;
    [TextArea(2, 5)]
    public List<string> dialogueQuestStart;
    [TextArea(2, 5)]
    public List<string> dialogueQuestFinish;

    [Header("Dialogue Quest")]
    public int indexDialogueQuestRequirements = -1;
    public int indexDialogueQuestStart = -1;
    public int indexDialogueQuestFinish = -1;

    [Header("Info")]
    private int currentQuestStepIndexInQuest;

    public int getCurrentQuestStepIndexInQuest()
    {
        return currentQuestStepIndexInQuest;
    }

    public void setCurrentQuestStepIndexInQuest(int newIndex)
    {
        currentQuestStepIndexInQuest = newIndex;
    }
    
    private void OnValidate()
    {

    }
}
