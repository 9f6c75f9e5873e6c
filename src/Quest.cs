using UnityEngine;

/// <summary>
/// Runtime progress of one quest: its info asset, the current step and its state. Synced in
/// QuestManager's SyncList through QuestReaderWriter.
/// </summary>
public class Quest
{
    public QuestInfo info;
    public int currentQuestStepIndex;
    public QuestState state { get; set; }

    /// <summary>
    /// Empty quest, filled in by the network reader.
    /// </summary>
    public Quest()
    {
    }

    /// <summary>
    /// A new quest starts at its first step with its requirements not yet checked.
    /// </summary>
    public Quest(QuestInfo questInfo)
    {
        info = questInfo;
        currentQuestStepIndex = 0;
        state = QuestState.REQUIREMENTS_NOT_MET;
    }

    /// <summary>
    /// Copy sharing the same info asset, so a changed quest can be set back into the SyncList.
    /// </summary>
    public Quest Clone()
    {
        return new Quest
        {
            info = info,
            currentQuestStepIndex = currentQuestStepIndex,
            state = state
        };
    }

    public void MoveToNextStep()
    {
        currentQuestStepIndex++;
    }

    public bool CurrentStepExists()
    {
        return info != null && info.questStepPrefabs != null
            && currentQuestStepIndex >= 0 && currentQuestStepIndex < info.questStepPrefabs.Length;
    }

    /// <summary>
    /// Creates the current step under parent and ties it to this quest. Step states are not saved
    /// anywhere, so the step starts in its default state.
    /// </summary>
    public void InstantiateCurrentQuestStep(Transform parent)
    {
        if (!CurrentStepExists())
        {
            Debug.LogWarning("Quest " + (info != null ? info.name : "null") + " has no step "
                + currentQuestStepIndex);
            return;
        }

        GameObject questStepPrefab = info.questStepPrefabs[currentQuestStepIndex];
        QuestStep questStep = Object.Instantiate(questStepPrefab, parent).GetComponent<QuestStep>();
        if (questStep == null)
        {
            Debug.LogError("Step " + currentQuestStepIndex + " of quest " + info.name
                + " has no QuestStep component");
            return;
        }
        // Quests are told apart by their asset name (QuestManager, QuestPoint), so that is the
        // name the step gets.
        questStep.InitializeQuestStep(info.name, currentQuestStepIndex, "", info);
    }
}
