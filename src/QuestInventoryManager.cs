/*
 * Holds the player's collected quests and the one being tracked, and drives two UI pieces from
 * keyboard input. Update polls one key to toggle the inventory panel and another to toggle the
 * top-left tracking popup. Opening the panel rebuilds one card per stored quest and frees the
 * cursor; closing it locks the cursor again. Cards call SetTrackedQuest, which records the quest,
 * fills in the popup texts and shows the popup. TrackedQuest and IsInventoryOpen expose that state
 * to other code.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Mirror;

/// <summary>
/// Gestionnaire de l'inventaire de quêtes.
/// - I (configurable) : ouvre/ferme l'inventaire (panel)
/// - U (configurable) : affiche/masque le popup de suivi en haut à gauche
/// Le popup de suivi montre la quête actuellement suivie.
/// </summary>
public class QuestInventoryManager : MonoBehaviour
{
    [Header("Keys")]
    [SerializeField] private KeyCode inventoryKey = KeyCode.I;
    [SerializeField] private KeyCode trackingKey = KeyCode.U;

    [Header("Inventaire UI")]
    [SerializeField] private GameObject inventoryPanel;
    [SerializeField] private Transform questGridParent;
    [SerializeField] private GameObject questInventoryCardPrefab;

    [Header("Popup de suivi (haut gauche)")]
    [SerializeField] private GameObject trackingPopup;
    [SerializeField] private TextMeshProUGUI trackingTitleText;
    [SerializeField] private TextMeshProUGUI trackingObjectiveText;

    [Header("Références joueur")]
    [SerializeField] private Player playerScript;

    /// <summary>
    /// Whether the panel is open. Only ToggleInventory flips it, and the panel's active state
    /// follows it.
    /// </summary>
    private bool inventoryOpen;
    /// <summary>
    /// Mirrors the popup's active state. It is set by SetTrackedQuest and flipped by
    /// ToggleTracking.
    /// </summary>
    private bool trackingVisible;
    private QuestData trackedQuest;
    /// <summary>
    /// Quests in the order they were added. Duplicates are not filtered, so adding the same
    /// QuestData twice produces two cards.
    /// </summary>
    private List<QuestData> inventory = new List<QuestData>();
    /// <summary>
    /// Card objects from the last rebuild, kept so the next rebuild can destroy them.
    /// </summary>
    private List<GameObject> spawnedCards = new List<GameObject>();

    void Awake()
    {
        // Both start hidden, matching the false defaults of inventoryOpen and trackingVisible.
        if (inventoryPanel != null) inventoryPanel.SetActive(false);
        if (trackingPopup != null) trackingPopup.SetActive(false);
    }

    void Update()
    {
        if (Input.GetKeyDown(inventoryKey))
            ToggleInventory();

        if (Input.GetKeyDown(trackingKey))
            ToggleTracking();
    }

    /// <summary>Ajoute une quête à l'inventaire.</summary>
    public void AddQuest(QuestData quest)
    {
        if (quest == null) return;
        inventory.Add(quest);
        Debug.Log($"Quête '{quest.questTitle}' ajoutée à l'inventaire.");
        // While the panel is open, a new quest appears at once. When it is closed, the rebuild
        // waits for the next opening.
        if (inventoryOpen) RefreshInventoryUI();
    }

    private void ToggleInventory()
    {
        inventoryOpen = !inventoryOpen;
        if (inventoryPanel != null) inventoryPanel.SetActive(inventoryOpen);

        // Opening frees the cursor and flags the player (the local one, spawned after this scene) as
        // in a menu; closing locks and hides the cursor again.
        if (playerScript == null && NetworkClient.localPlayer != null) playerScript = NetworkClient.localPlayer.GetComponent<Player>();
        if (inventoryOpen)
        {
            // The grid is rebuilt on every opening, so it always reflects the current list.
            RefreshInventoryUI();
            if (playerScript != null) playerScript.inMenu = true;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            if (playerScript != null) playerScript.inMenu = false;
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    private void RefreshInventoryUI()
    {
        // Each rebuild discards all previous cards before creating fresh ones, so the grid order
        // follows the inventory list. The null check skips cards that were already destroyed.
        foreach (var c in spawnedCards) if (c != null) Destroy(c);
        spawnedCards.Clear();

        foreach (var data in inventory)
        {
            var go = Instantiate(questInventoryCardPrefab, questGridParent);
            var card = go.GetComponent<QuestInventoryCard>();
            // A prefab without QuestInventoryCard is still spawned and recorded for cleanup, but
            // it shows no quest data.
            if (card != null) card.Initialize(data, this);
            spawnedCards.Add(go);
        }
    }

    /// <summary>Définit la quête suivie et affiche le popup.</summary>
    public void SetTrackedQuest(QuestData quest)
    {
        trackedQuest = quest;
        UpdateTrackingPopup();

        // The popup is shown on the first selection, or after the tracking key has hidden it. If
        // it is already visible, it is left as is.
        if (!trackingVisible)
        {
            trackingVisible = true;
            if (trackingPopup != null) trackingPopup.SetActive(true);
        }

        Debug.Log($"Quête suivie : {quest.questTitle}");
    }

    private void ToggleTracking()
    {
        // The tracking key does nothing until a quest is tracked, so the popup never appears with
        // empty texts.
        if (trackedQuest == null)
        {
            Debug.Log("Aucune quête suivie.");
            return;
        }

        trackingVisible = !trackingVisible;
        if (trackingPopup != null) trackingPopup.SetActive(trackingVisible);
    }

    private void UpdateTrackingPopup()
    {
        if (trackedQuest == null) return;
        if (trackingTitleText != null) trackingTitleText.text = trackedQuest.questTitle;
        if (trackingObjectiveText != null) trackingObjectiveText.text = trackedQuest.questObjective;
    }

    public bool IsInventoryOpen => inventoryOpen;
    public QuestData TrackedQuest => trackedQuest;
}
