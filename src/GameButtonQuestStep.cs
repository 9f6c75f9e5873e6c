/*
 * Counts onGameButtonAction events whose ActionOn equals the configured actionOn and finishes the
 * step after timesNeedsToBeDone matches. The counter is not saved, and SetQuestStepState ignores
 * the state it receives, so progress is not restored from saved state.
 */
using UnityEngine;



public class GameButtonQuestStep : QuestStep
{
    [SerializeField] private int timesNeedsToBeDone = 1;
    private int nbTimesDid;

    [SerializeField] private GameEventsManager.ActionOn actionOn;
    // Start is called before the first frame update

    private void Start()
    {
        UpdateState();
    }

    private void OnEnable()
    {
        GameEventsManager.instance.miscEvents.onGameButtonAction += GameActionOn;
    }

    private void OnDisable()
    {
        GameEventsManager.instance.miscEvents.onGameButtonAction -= GameActionOn;
    }

    private void GameActionOn(GameEventsManager.ActionOn onThis)
    {
        if (actionOn == onThis)
        {
            // The count stops at the target and does not grow past it.
            if (nbTimesDid < timesNeedsToBeDone)
            {
                nbTimesDid++;
                UpdateState();
            }

        }
        // Tested after every action, matching or not; a target of 0 or less finishes on the first
        // action of any kind.
        if (nbTimesDid >= timesNeedsToBeDone)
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
