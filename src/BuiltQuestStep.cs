/*
 * Counts progress toward a quest step from one of two sources and finishes the step once the count
 * reaches its target. The first source is items removed from the inventory, and the second is
 * builds reported by a BuildingManager. OnEnable subscribes to a source only when that source's
 * target is non-zero, and OnDisable mirrors this when it unsubscribes. Both handlers add to the
 * single counter itemBuilt. UpdateState writes that counter as a decimal string through
 * ChangeState, and SetQuestStepState parses it back when a saved state is restored.
 */
using UnityEngine;


public class BuiltQuestStep : QuestStep
{
    /// <summary>
    /// One counter shared by both modes; it is the value saved and restored as the step state.
    /// </summary>
    private int itemBuilt;

    [Header("Built with a number of materials ")]
    [SerializeField] private int itemToComplete = 0;
    [SerializeField] private ItemData itemToBuilt;

    [Header("Built a part of the boat ")]
    [SerializeField] private int builtToComplete = 0;
    [SerializeField] private BuildData buildData;

    private BuildingManager buildManager;

    private void Start()
    {

        buildManager = FindFirstObjectByType<BuildingManager>();

        UpdateState();
    }
    private void OnEnable()
    {
        buildManager = FindFirstObjectByType<BuildingManager>();
        // Without a manager the method returns before either subscription, so the inventory
        // handler is not attached either.
        if (!buildManager)
        {
            Debug.LogError("No Builder manager");
            return;
        }
        // A target of zero means that source is not listened to at all.
        if (itemToComplete != 0)
        {
            Inventory.instance.OnRemoveInInventory += ItemBuilt;
        }
        if (builtToComplete != 0)
        {
            buildManager.OnBuild += BuiltDataBuilt;
        }
    }
    private void OnDisable()
    {
        if (itemToComplete != 0)
        {
            Inventory.instance.OnRemoveInInventory -= ItemBuilt;
        }
        // The null check covers the case where OnEnable found no manager.
        if (builtToComplete != 0 && buildManager)
        {
            buildManager.OnBuild -= BuiltDataBuilt;
        }
    }

    private void BuiltDataBuilt(BuildData built)
    {
        // A null buildData accepts every build; otherwise builds match by buildName.
        if (buildData == null || built.buildName == buildData.buildName)
        {
            if (itemBuilt < builtToComplete)
            {
                itemBuilt++;
                UpdateState();
            }
        }
        // Checked on every build event, matching or not, so a count already at the target finishes
        // on the next event.
        if (itemBuilt >= builtToComplete)
        {
            FinishQuestStep();
        }

    }

    private void ItemBuilt(Item _item)
    {
        Debug.Log("Item");
        if (itemToBuilt == null || itemToBuilt.displayName == _item.data.displayName)
        {
            if (itemBuilt < itemToComplete)
            {
                // The whole removed stack is added, so the total can pass the target: 3 of 5 plus
                // a stack of 4 gives 7.
                itemBuilt += _item.count;
                UpdateState();
            }
        }
        if (itemBuilt >= itemToComplete)
        {
            FinishQuestStep();
        }
    }
    private void UpdateState()
    {
        string state = itemBuilt.ToString();
        string status = "Built " + itemBuilt.ToString() + " / " + itemToComplete.ToString() + " item.";
        ChangeState(state, status);
    }

    protected override void SetQuestStepState(string state)
    {
        // Int32.Parse throws FormatException on a non-numeric state string.
        itemBuilt = System.Int32.Parse(state);
        UpdateState();
    }

}
