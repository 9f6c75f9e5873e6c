/*
 * Gathers quest notifications as C# events so senders and listeners such as QuestManager stay
 * unaware of each other. Each raiser method checks for subscribers first and then invokes its
 * event synchronously with the argument it was given, so raising an event that has no listener
 * does nothing.
 */
using System;
using Mirror;

public class QuestEvents
{
    public event Action<QuestInfo> onRequirementNotMetQuest;
    public void RequierementNotMetQuest(QuestInfo questInfo)
    {
        if (onRequirementNotMetQuest != null)
        {
            // Handlers run in subscription order on the caller's thread before this method
            // returns.
            onRequirementNotMetQuest(questInfo);
        }
    }

    public event Action<QuestInfo> onStartQuest;
    public void StartQuest(QuestInfo questInfo)
    {
        if (onStartQuest != null)
        {
            onStartQuest(questInfo);
        }
    }

    public event Action<QuestInfo> onAdvanceQuest;
    public void AdvanceQuest(QuestInfo questInfo)
    {
        if (onAdvanceQuest != null)
        {
            onAdvanceQuest(questInfo);
        }
    }

    public event Action<QuestInfo> onFinishQuest;
    public void FinishQuest(QuestInfo questInfo)
    {
        if (onFinishQuest != null)
        {
            onFinishQuest(questInfo);
        }
    }

    /// <summary>
    /// QuestManager also raises this with a null quest when a start point has no QuestInfo.
    /// </summary>
    public event Action<Quest> onQuestStateChange;
    public void QuestStateChange(Quest quest)
    {
        if (onQuestStateChange != null)
        {
            onQuestStateChange(quest);
        }
    }

    // event to change quest to next quest in the quest chain
    public event Action onChangeQuestToNextQuest;
    public void ChangeQuestToNextQuest()
    {
        if (onChangeQuestToNextQuest != null)
        {
            onChangeQuestToNextQuest();
        }
    }

    // event add to change ui for quest
    public event Action<SyncList<Quest>> onChangeQuestUI;
    /// <summary>
    /// The live SyncList itself is passed, so handlers see any later changes to it.
    /// </summary>
    public void ChangeQuestUI(SyncList<Quest> _currentQuests)
    {
        if (onChangeQuestUI != null)
        {
            onChangeQuestUI(_currentQuests);
        }
    }
}
