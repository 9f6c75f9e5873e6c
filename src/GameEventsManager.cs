using UnityEngine;

/// <summary>
/// Scene hub holding the game's event objects. It must come first in the scene: Awake sets
/// instance before the subscribers' OnEnable.
/// </summary>
public class GameEventsManager : MonoBehaviour
{
    public static GameEventsManager instance;

    public MiscEvents miscEvents;
    public QuestEvents questEvents;
    public GoldEvents goldEvents;

    /// <summary>
    /// Game actions a GameButtonQuestStep can wait for. Saved as an int in step prefabs, so add new
    /// values at the end only.
    /// </summary>
    public enum ActionOn
    {
        BuiltUI,
        DeleteBuilt,
        Collectable,
        QuestUI,
        InventaireUI,
        PNJ,
        Treasure
    }

    private void Awake()
    {
        // A later duplicate destroys its own GameObject and keeps the first hub and its events.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        miscEvents = new MiscEvents();
        questEvents = new QuestEvents();
        goldEvents = new GoldEvents();
    }
}
