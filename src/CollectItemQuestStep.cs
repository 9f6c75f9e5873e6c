/*
 * Counts inventory additions that match itemToCollect, or any addition when it is null, and
 * finishes the step once the total reaches itemToComplete. The count is saved as a decimal string
 * through ChangeState and restored by SetQuestStepState. The getters expose the configured fields
 * to callers.
 */
using UnityEngine;

public class CollectItemQuestStep : QuestStep
{
    private int itemCollected;
    /// <summary>
    /// Not read by this class itself; it is only returned by getForPNJ.
    /// </summary>
    [SerializeField] private bool forPNJ;
    [SerializeField] private int itemToComplete = 0;
    [SerializeField] private ItemData itemToCollect;
    private void Start()
    {
        UpdateState();
    }

    private void OnEnable()
    {
        Inventory.instance.OnAddInInventory += ItemCollected;
    }

    private void OnDisable()
    {
        Inventory.instance.OnAddInInventory -= ItemCollected;
    }

    public bool getForPNJ()
    {
        return forPNJ;
    }
    public int getItemToComplete()
    {
        return itemToComplete;
    }
    public ItemData getItemToCollect()
    {
        return itemToCollect;
    }

    private void ItemCollected(Item _item)
    {
        // Items match on their display name, not on the ItemData reference.
        if (itemToCollect == null || itemToCollect.displayName == _item.data.displayName)
        {
            if (itemCollected < itemToComplete)
            {

                // Whole stacks are added, so 8 of 10 plus a stack of 5 gives 13.
                itemCollected += _item.count;
                UpdateState();
            }
        }
        // Tested on every addition; with a target of 0 the first item added finishes the step.
        if (itemCollected >= itemToComplete)
        {
            FinishQuestStep();
        }

    }

    private void UpdateState()
    {
        string state = itemCollected.ToString();
        string status = "Collected " + itemCollected.ToString() + " / " + itemToComplete.ToString() + " item.";
        ChangeState(state, status);
    }

    protected override void SetQuestStepState(string state)
    {
        // Throws FormatException if the saved state is not an integer.
        itemCollected = System.Int32.Parse(state);
        UpdateState();
    }

}
