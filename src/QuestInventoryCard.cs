/*
 * Displays one quest in the inventory grid and lets the player pick it as the tracked quest. The
 * manager instantiates the card and calls Initialize, which copies the quest's texts, color and
 * icon into the UI and hooks up the follow button. Pointer enter and exit only change a target
 * height, and Update eases the expandable section toward that height every frame. Clicking follow
 * asks the manager to track this quest, then relabels the button by comparing the manager's
 * tracked quest with this card's.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Carte de quête dans l'inventaire.
/// Chaque carte a une largeur fixe, une hauteur qui s'agrandit au hover.
/// </summary>
public class QuestInventoryCard : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Parties de la carte")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private TextMeshProUGUI objectiveText;
    [SerializeField] private Image cardBackground;
    [SerializeField] private Image iconImage;

    [Header("Animation Hover - Déroulement")]
    [Tooltip("Le conteneur qui se déroule vers le bas au hover")]
    [SerializeField] private RectTransform expandableSection;
    [SerializeField] private float collapsedHeight = 80f;
    [SerializeField] private float expandedHeight = 180f;
    [SerializeField] private float animationSpeed = 8f;

    [Header("Bouton Suivre")]
    [SerializeField] private Button followButton;
    [SerializeField] private TextMeshProUGUI followButtonText;

    private QuestData questData;
    private QuestInventoryManager inventoryManager;
    /// <summary>
    /// Height that Update moves toward; it is written only by Awake and the two pointer handlers.
    /// </summary>
    private float targetHeight;

    void Awake()
    {
        if (expandableSection != null)
        {
            Vector2 size = expandableSection.sizeDelta;
            // Snaps the section to the collapsed height at once, so a new card starts closed
            // instead of animating down from the prefab's height.
            size.y = collapsedHeight;
            expandableSection.sizeDelta = size;
        }
        targetHeight = collapsedHeight;
    }

    void Update()
    {
        if (expandableSection == null) return;
        Vector2 size = expandableSection.sizeDelta;
        // Each frame covers a fraction deltaTime * animationSpeed of the remaining gap. At 60 fps
        // with speed 8 that is about 0.133, so the first frame from 80 toward 180 reaches about
        // 93.3. The height then approaches the target without landing on it exactly. Mathf.Lerp
        // clamps the fraction to 1, so a frame longer than 0.125 s at speed 8 jumps straight to
        // the target.
        float newH = Mathf.Lerp(size.y, targetHeight, Time.deltaTime * animationSpeed);
        // The width is kept as is; only the height animates.
        expandableSection.sizeDelta = new Vector2(size.x, newH);
    }

    /// <summary>Remplit la carte avec les données de la quête.</summary>
    public void Initialize(QuestData data, QuestInventoryManager manager)
    {
        questData = data;
        inventoryManager = manager;

        if (titleText != null) titleText.text = data.questTitle;
        if (descriptionText != null) descriptionText.text = data.questDescription;
        if (objectiveText != null) objectiveText.text = data.questObjective;

        if (cardBackground != null)
            cardBackground.color = data.questColor != Color.clear ? data.questColor : new Color(0.2f, 0.2f, 0.2f, 1f);

        // A quest without a sprite hides the icon object rather than showing an empty image.
        if (iconImage != null && data.questIcon != null)
        {
            iconImage.sprite = data.questIcon;
            iconImage.gameObject.SetActive(true);
        }
        else if (iconImage != null)
            iconImage.gameObject.SetActive(false);

        if (followButton != null)
            followButton.onClick.AddListener(OnFollowClicked);

        // The label is set right away, so a card built for the quest that is already tracked opens
        // showing the tracked state.
        UpdateFollowButton();
    }

    public void OnPointerEnter(PointerEventData eventData) => targetHeight = expandedHeight;
    public void OnPointerExit(PointerEventData eventData) => targetHeight = collapsedHeight;

    private void OnFollowClicked()
    {
        if (inventoryManager != null && questData != null)
        {
            inventoryManager.SetTrackedQuest(questData);
            UpdateFollowButton();
        }
    }

    private void UpdateFollowButton()
    {
        if (followButtonText == null || inventoryManager == null) return;
        // A card counts as tracked when the manager's tracked quest is the same QuestData instance
        // it was initialized with.
        bool tracked = inventoryManager.TrackedQuest == questData;
        followButtonText.text = tracked ? "\u2713 Suivie" : "Suivre";
    }
}
