/*
 * A single quest note on the quest board. QuestBoardManager instantiates it and calls Initialize,
 * which stores the QuestData, column and manager, fills the title, description and optional icon,
 * and tilts the note at random. SetBoardTransform records and applies a local position and
 * rotation. TakeFromBoard destroys the note and hands its QuestData back to the caller, which
 * passes it on to the inventory.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestBoardItem : MonoBehaviour
{
    [Header("Références UI")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private Image backgroundImage;

    [field: Header("Interaction")]
    public QuestData questData { get; private set; }
    public int columnIndex { get; private set; }

    private QuestBoardManager boardManager;
    private Camera            playerCamera;

    // Position sur le tableau (en espace local du canvas/parent)
    private Vector3    boardLocalPosition;
    private Quaternion boardLocalRotation;

    private RectTransform rectTransform;

    void Awake()
    {
        // Cached in Awake, which runs during Instantiate before the manager can call Initialize,
        // so ApplyRandomOffset already has the RectTransform.
        rectTransform = GetComponent<RectTransform>();
    }

    // ─── Initialisation ───────────────────────────────────────────────────────
    public void Initialize(QuestData data, int column, QuestBoardManager manager)
    {
        questData       = data;
        columnIndex     = column;
        boardManager    = manager;
        playerCamera    = Camera.main;

        if (titleText != null)         titleText.text = data.questTitle;
        if (descriptionText != null)   descriptionText.text = data.questDescription;
        // The prefab's background sprite is kept when the quest has no icon.
        if (backgroundImage != null && data.questIcon != null)
            backgroundImage.sprite = data.questIcon;

        // Légère rotation aléatoire pour effet de post-it
        ApplyRandomOffset();
    }

    void ApplyRandomOffset()
    {
        // Petite rotation anti-alignée pour l'effet post-it
        float angle = Random.Range(-15f, 15f);
        // Replaces the whole local rotation with a Z tilt between -15 and 15 degrees; PlaceQuest
        // later overwrites it with its own angle between -12 and 12.
        rectTransform.localEulerAngles = new Vector3(0, 0, angle);
    }

    // ─── Position sur le tableau ──────────────────────────────────────────────
    public void SetBoardTransform(Vector3 localPos, Quaternion localRot)
    {
        boardLocalPosition = localPos;
        boardLocalRotation = localRot;
        // Applied to the RectTransform at once as well as stored, so the note moves immediately.
        rectTransform.localPosition = localPos;
        rectTransform.localRotation = localRot;
    }

    // ─── Inspection en main ───────────────────────────────────────────────────
    public void StartInspect()
    {
    }

    public void StopInspect()
    {
    }

    // ─── Prise dans l'inventaire ──────────────────────────────────────────────
    public QuestData TakeFromBoard()
    {
        // Read before Destroy; the GameObject is removed only at the end of the frame, and the
        // returned QuestData asset is unaffected either way.
        QuestData data = questData;
        Destroy(gameObject);
        return data;
    }
}
