using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class QuestManager : NetworkBehaviour
{
    [SerializeField] public List<QuestPoint> questPoints;
    private List<string> questFinish = new List<string>();
    private readonly SyncList<Quest> currentQuests = new SyncList<Quest>();
    private List<Quest> canStartQuest = new List<Quest>();
    private bool skipTutorial = false;

    private void OnEnable()
    {
        GameEventsManager.instance.questEvents.onRequirementNotMetQuest += RequierementNotMetQuest;
        GameEventsManager.instance.questEvents.onStartQuest += StartQuest;
        GameEventsManager.instance.questEvents.onAdvanceQuest += AdvanceQuest;
        GameEventsManager.instance.questEvents.onFinishQuest += FinishQuest;
        GameEventsManager.instance.questEvents.onChangeQuestToNextQuest += ChangeQuestToNextQuest;
    }

    private void OnDisable()
    {
        // Unsubscribed here but subscribed in Start, so a disable then enable leaves the sync
        // callback unregistered.
        currentQuests.Callback -= OnCurrentQuestsChanged;
        GameEventsManager.instance.questEvents.onRequirementNotMetQuest -= RequierementNotMetQuest;
        GameEventsManager.instance.questEvents.onStartQuest -= StartQuest;
        GameEventsManager.instance.questEvents.onAdvanceQuest -= AdvanceQuest;
        GameEventsManager.instance.questEvents.onFinishQuest -= FinishQuest;
        GameEventsManager.instance.questEvents.onChangeQuestToNextQuest -= ChangeQuestToNextQuest;
    }

    // start running on server only
    public override void OnStartServer()
    {
        // Skipping must run before the requirement check so start points already hold their
        // post-tutorial quests.
        SkipTuto(skipTutorial);
        CheckRequirementQuest();
    }
    
    private void Start()
    {
        currentQuests.Callback += OnCurrentQuestsChanged;
        GameEventsManager.instance.questEvents.ChangeQuestUI(currentQuests);
    }

    // if the quest is in the tutorial, switch to the next quest in the quest chain
    private void ChangeQuest(QuestPoint questPoint)
    {
        if (questPoint == null)
        {
            Debug.Log("error questPoint skip tutorial");
            return;
        }
        // Level 0 marks tutorial quests; only those are replaced, so the recursion stops at the
        // first non-tutorial quest.
        if (questPoint.GetQuestInfo() != null && questPoint.GetQuestInfo().levelOfTheQuest == 0)
        {
            if (questPoint.GetQuestInfo().questNext != null) // if there is a next quest in the chain, set the quest info to the next quest
            {
                questPoint.SetQuestInfo(questPoint.GetQuestInfo().questNext);
                // The name is read after SetQuestInfo, so it is the new quest's name.
                questPoint.SetQuestName(questPoint.GetQuestInfo().name);
                // reset dialogue index
                questPoint.GetQuestInfo().indexDialogueQuestRequirements = -1;
                questPoint.GetQuestInfo().indexDialogueQuestStart = -1;
                questPoint.GetQuestInfo().indexDialogueQuestFinish = -1;
                // if the new quest is also in the tutorial, switch to the next quest in the chain again
                ChangeQuest(questPoint);
            }
            else // if there is no next quest in the chain, set the quest info to null, useful to disable the quest point and to wipe the ui when the player skip the tutorial
            {
                questPoint.SetQuestInfo(null);
                questPoint.SetQuestName(null);
            }
        }
    }

    // skip the tutorial if the option is set to true
    private void SkipTuto(bool skip)
    {
        if (skip)
        {
            foreach (QuestPoint questPoint in this.questPoints)
            {
                ChangeQuest(questPoint);
            }
        }
    }

    // check the start quest point and start an update of the quest state
    public void CheckRequirementQuest()
    {
        foreach (QuestPoint questPoint in this.questPoints)
        {
            if (questPoint.isStartPoint()) // check if it is a start quest point
            {
                RequierementNotMetQuest(questPoint.getQuestInfo());
            }
        }
    }

    public void CheckRequirementQuestInGame()
    {
        foreach (QuestPoint questPoint in this.questPoints)
        {
            if (questPoint.isStartPoint()) // check if it is a start quest point
            {
                // With no active quests every start point is rechecked.
                if (currentQuests.Count == 0)
                {
                    RequierementNotMetQuest(questPoint.getQuestInfo());
                }
                else
                {
                    // Checked once, and only when none of the active quests is the point's own.
                    bool isActive = false;
                    foreach (Quest q in currentQuests)
                    {
                        if (q.info == questPoint.getQuestInfo())
                        {
                            isActive = true;
                        }
                    }
                    if (!isActive)
                    {
                        RequierementNotMetQuest(questPoint.getQuestInfo());
                    }
                }
            }
        }
    }

    // update the quest state from requirement not met to quest can start
    private void RequierementNotMetQuest(QuestInfo questInfo)
    {
        Quest quest = null;
        // A null info still reaches CheckQuest, so listeners get a null quest to clear their
        // state.
        if (questInfo != null)
        {
            quest = new Quest(questInfo);
            // reset the help dialogue index of the step the new quest starts at (the asset's index may be stale)
            questInfo.questStepPrefabs[quest.currentQuestStepIndex].GetComponent<QuestStep>().indexDialogueQuestHelp = -1;
            if (quest.state == QuestState.REQUIREMENTS_NOT_MET && CheckRequirementsMet(quest))
            {
                ChangeQuestState(quest, QuestState.CAN_START);
                canStartQuest.Add(quest);
            }
        }
        
        CheckQuest(quest);
    }

    //check if the requirements are met to start the quest
    private bool CheckRequirementsMet(Quest quest)
    {
        bool meetsRequirements = true;
        // No prerequisites leaves the result true; with several, the first unfinished one decides
        // the result.
        foreach (QuestInfo prerequisiteQuestInfo in quest.info.questPrerequisites)
        {
            meetsRequirements = false;
            // Nothing finished yet means any prerequisite fails at once.
            if (questFinish.Count == 0)
            {
                return false;
            }

            foreach (string q in questFinish)
            {
                // FinishQuest records finished quests by id.
                if (prerequisiteQuestInfo.id == q)
                {
                    meetsRequirements = true;
                }
            }
            if (!meetsRequirements)
            {
                return false;
            }
        }
        return meetsRequirements;
    }

    // update the quest state and change the quest point icon
    private void CheckQuest(Quest quest)
    {
        GameEventsManager.instance.questEvents.QuestStateChange(quest);
    }

    // sync the quest list on clients
    private void OnCurrentQuestsChanged(SyncList<Quest>.Operation op, int index, Quest oldItem, Quest newItem)
    {
        // newItem is null on removals, so only adds and sets copy the step index onto the shared
        // asset.
        if (newItem != null)
        {
            newItem.info.setCurrentQuestStepIndexInQuest(newItem.currentQuestStepIndex);
        }

        GameEventsManager.instance.questEvents.ChangeQuestUI(currentQuests);
    }

    // start a quest based on the questInfo input and the canStartQuest list
    private void StartQuest(QuestInfo questInfo)
    {
        foreach (Quest q in canStartQuest)
        {
            // Matched by asset name; the first match is started and the loop breaks at once, which
            // keeps Remove during foreach from throwing.
            if (q.info.name == questInfo.name)
            {
                ChangeQuestState(q, QuestState.IN_PROGRESS);
                q.InstantiateCurrentQuestStep(this.transform);
                currentQuests.Add(q);
                canStartQuest.Remove(q);
                GameEventsManager.instance.questEvents.ChangeQuestUI(currentQuests);
                break;
            }
        }
    }

    // advance a quest based on the questInfo input
    private void AdvanceQuest(QuestInfo questInfo)
    {
        for (int i = 0; i < currentQuests.Count; i++)
        {
            if (currentQuests[i].info.name == questInfo.name)
            {
                // The quest is cloned and reassigned so the SyncList sees a set operation and
                // resyncs the item; changing it in place would not reach clients.
                Quest q = currentQuests[i].Clone();
                q.MoveToNextStep();
                if (q.CurrentStepExists())
                {
                    q.InstantiateCurrentQuestStep(this.transform);
                }
                else
                {
                    // Past the last step the quest waits at CAN_FINISH; the finish point then
                    // raises FinishQuest.
                    ChangeQuestState(q, QuestState.CAN_FINISH);
                }
                currentQuests[i] = q;
                break;
            }
        }
    }

    // finish a quest based on the questInfo input and the currentQuests list, claim rewards, remove the quest from the currentQuests list, and update the quest state
    private void FinishQuest(QuestInfo questInfo)
    {
        bool findElement = false;
        foreach (string q in questFinish)
        {
            // Guards against recording the same finished id twice.
            if (q == questInfo.id)
            {
                findElement = true;
            }
        }

        if (!findElement)
        {
            // Recorded even when the quest is not among currentQuests.
            questFinish.Add(questInfo.id);
        }

        foreach (Quest q in currentQuests)
        {
            if (q.info.name == questInfo.name)
            {
                ClaimRewards(q);
                // remove from the inventory the items collected for the PNJ in the quest steps
                foreach (GameObject questStepPrefab in questInfo.questStepPrefabs)
                {
                    // need too check first if the questStepPrefab has the component CollectItemQuestStep
                    CollectItemQuestStep collectItemQuestStep = questStepPrefab.GetComponent<CollectItemQuestStep>();
                    // Only collect steps marked for the PNJ take their items back; other collected
                    // items stay in the inventory.
                    if (collectItemQuestStep != null && (collectItemQuestStep.getForPNJ()))
                    {
                        ItemData itemToCollect = questStepPrefab.GetComponent<CollectItemQuestStep>().getItemToCollect();
                        int nbItemToComplete = questStepPrefab.GetComponent<CollectItemQuestStep>().getItemToComplete();
                        // Removes the item count needed to complete the step, for example 5 when
                        // the step asks for 5.
                        Inventory.instance.CmdRemoveItem(new Item(itemToCollect, nbItemToComplete));
                    }
                }
                ChangeQuestState(q, QuestState.FINISHED);
                // Removal happens inside foreach, so the break right after is required to avoid a
                // modified-collection error.
                currentQuests.Remove(q);
                GameEventsManager.instance.questEvents.ChangeQuestUI(currentQuests);
                break;
            }
        }
    }

    // change the quest point state
    private void ChangeQuestState(Quest quest, QuestState state)
    {
        quest.state = state;
        GameEventsManager.instance.questEvents.QuestStateChange(quest);
    }

    // event called when the tutorial is going to be skipped
    // re-check the requirements of the start quest points
    private void ChangeQuestToNextQuest()
    {
        // Runs the in-game check so quests already active are taken into account.
        CheckRequirementQuestInGame();
    }

    // claim rewards for the quest
    private void ClaimRewards(Quest quest)
    {
        // Gold goes out through the gold events, items one by one through the inventory commands.
        GameEventsManager.instance.goldEvents.GoldGained(quest.info.goldReward);
        foreach (Item rewardItem in quest.info.otherReward)
        {
            Inventory.instance.CmdAddItem(rewardItem);
        }
    }
}
