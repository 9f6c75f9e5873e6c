using UnityEngine;


public class CollectMoneyQuestStep : QuestStep
{
    private int moneyCollected;
    [SerializeField] private int moneysToComplete = 0;
    [SerializeField] private string treasureName;
    private void Start()
    {
        UpdateState();
    }

    private void OnEnable()
    {
        GameEventsManager.instance.miscEvents.onCoinCollected += CoinCollected;
    }

    private void OnDisable()
    {
        GameEventsManager.instance.miscEvents.onCoinCollected -= CoinCollected;
    }

    private void CoinCollected(int money, string _treasureName)
    {
        // A blank treasureName (the inspector saves it empty, not null) accepts coins from any
        // source. The whole amount is added, so the total can pass the target, for example 90 + 25
        // gives 115 out of 100.
        if (string.IsNullOrEmpty(treasureName) || treasureName == _treasureName)
        {
            if (moneyCollected < moneysToComplete)
            {
                moneyCollected += money;
                UpdateState();
            }
        }
        // With moneysToComplete at 0, the first coin event finishes the step.
        if (moneyCollected >= moneysToComplete)
        {
            FinishQuestStep();
        }

    }

    private void UpdateState()
    {
        string state = moneyCollected.ToString();
        string status = "Collected " + moneyCollected.ToString() + " / " + moneysToComplete.ToString() + " coins.";
        ChangeState(state, status);
    }

    protected override void SetQuestStepState(string state)
    {
        moneyCollected = System.Int32.Parse(state);
        UpdateState();
    }

}
