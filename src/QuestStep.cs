/*
 * Base for one quest step; QuestInfo holds the steps as prefabs. InitializeQuestStep stores the
 * quest name, step index and owning QuestInfo, and passes a non-empty saved state to the
 * subclass's SetQuestStepState. FinishQuestStep runs only once: it sets isFinished, raises
 * AdvanceQuest for the owning quest and destroys the step's GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class QuestStep : MonoBehaviour
{
    public bool isFinished;

    private string questName;
    private int stepIndex;
    private QuestInfo questInfoPartOf;
    
    public int indexDialogueQuestHelp = -1;


    
    [TextArea(2,5)]
    [SerializeField]
    public string descStep;
    [TextArea(2,5)]
    [SerializeField]
    public List<string> dialogueQuestHelp;
    public void InitializeQuestStep(string questName, int stepIndex, string questStepState, QuestInfo questInfoPartOf)
    {
        this.questName = questName;
        this.stepIndex = stepIndex;
        this.questInfoPartOf = questInfoPartOf;

        // Null or empty means no saved state, so the subclass keeps its own defaults.
        if(questStepState != null && questStepState != "")
        {
            SetQuestStepState(questStepState);
        }
    }
    protected void FinishQuestStep()
    {
        if(!isFinished)
        {
            isFinished = true;

            // Relies on InitializeQuestStep having set questInfoPartOf beforehand.
            GameEventsManager.instance.questEvents.AdvanceQuest(questInfoPartOf);
            Destroy(this.gameObject);
        }
    }

    protected void ChangeState(string newState, string newStatus)
    {
    }
    protected abstract void SetQuestStepState(string state);
}
