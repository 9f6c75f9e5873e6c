/*
 * Finishes the quest step on any onSomeoneDeath event. The step keeps no progress, so its
 * UpdateState and SetQuestStepState leave the saved state unused.
 */
using UnityEngine;



public class DeathQuestStep : QuestStep
{
    private bool someoneDie;
    private void Start()
    {
        someoneDie = false;
        UpdateState();
    }

    private void OnEnable()
    {
        GameEventsManager.instance.miscEvents.onSomeoneDeath += SomeoneDie;
    }

    private void OnDisable()
    {
        GameEventsManager.instance.miscEvents.onSomeoneDeath -= SomeoneDie;
    }


    private void SomeoneDie()
    {
        // The flag is set before it is tested, so every death event reaches FinishQuestStep.
        if (!someoneDie)
        {
            someoneDie = true;
        }

        if (someoneDie)
        {
            FinishQuestStep();
        }

    }

    private void UpdateState()
    {
    }

    protected override void SetQuestStepState(string state)
    {
        UpdateState();
    }

}
