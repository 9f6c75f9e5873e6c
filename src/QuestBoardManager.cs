using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System.Collections;
using Mirror;

/// <summary>
/// Gère le tableau en 3D : placement des quêtes, inspection au bago
/// </summary>
public class QuestBoardManager : MonoBehaviour
{
    [Header("Colonnes du tableau (niveaux)")]
    [Tooltip("Chaque élément correspond à un RectTransform de colonne (niveau 0, 1, 2...)")]
    [SerializeField] private RectTransform[] columns;

    [Header("Prefab de quête sur le tableau")]
    [SerializeField] private GameObject questBoardItemPrefab;

    [Header("Interaction")]
    [SerializeField] private float     interactDistance = 4f;
    [SerializeField] private KeyCode   inspectKey = KeyCode.E;
    [SerializeField] private LayerMask boardLayerMask;

    [Header("Drag & Rotation en mode inspection")]
    [SerializeField] private float dragSensitivity  = 1f;
    [SerializeField] private float rotateSensitivity = 100f;

    [Header("Inspection UI")]
    [SerializeField] private GameObject        inspectionPanel;
    [SerializeField] private TextMeshProUGUI   inspectionTitle;
    [SerializeField] private TextMeshProUGUI   inspectionDesc;
    [SerializeField] private TextMeshProUGUI   inspectionObjective;
    [SerializeField] private UnityEngine.UI.Image blurOverlay;
    [SerializeField] private CanvasGroup       blurCanvasGroup;

    [Header("Références")]
    [SerializeField] private QuestInventoryManager inventoryManager;
    [SerializeField] private Player               playerScript;

    private Camera            playerCamera;
    private QuestBoardItem    currentHoveredItem;
    private QuestBoardItem    currentInspectedItem;
    private bool              isInspecting;
    private bool              isDragging;

    // Dictionnaire colonne -> liste de positions occupées
    private Dictionary<int, List<Vector2>> columnSlots = new Dictionary<int, List<Vector2>>();

    // ─── Awake ───────────────────────────────────────────────────────────────
    void Awake()
    {
        playerCamera = Camera.main;

        if (inspectionPanel != null) inspectionPanel.SetActive(false);
        if (blurCanvasGroup != null) blurCanvasGroup.alpha = 0f;

        // Initialise les slots pour chaque colonne
        for (int c = 0; c < columns.Length; c++)
            columnSlots[c] = new List<Vector2>();
    }

    // ─── Update ──────────────────────────────────────────────────────────────
    void Update()
    {
        if (isInspecting)
        {
            HandleInspectionInput();
            return;
        }

        HandleBoardRaycast();

        if (Input.GetKeyDown(inspectKey) && currentHoveredItem != null)
            BeginInspect(currentHoveredItem);
    }

    // ─── Placement d'une quête ────────────────────────────────────────────────
    /// <summary>
    /// Place une quête sur le tableau dans la colonne de son niveau
    /// </summary>
    public void PlaceQuest(QuestData questData)
    {
        // Sélectionne la colonne selon le niveau de la quête
        int columnIndex = Mathf.Clamp(questData.questLevel, 0, columns.Length - 1);
        RectTransform currentColumn = columns[columnIndex];

        // Crée l'item en tant qu'enfant de la colonne
        GameObject obj = Instantiate(questBoardItemPrefab, currentColumn);
        QuestBoardItem item = obj.GetComponent<QuestBoardItem>();

        // The prefab is instantiated before the check, so it is destroyed here when it lacks the
        // component.
        if (item == null)
        {
            Debug.LogError("QuestBoardItemPrefab n'a pas de composant QuestBoardItem !");
            Destroy(obj);
            return;
        }

        // Initialize runs before positioning because its random tilt is then replaced below.
        item.Initialize(questData, columnIndex, this);

        // Position dans la colonne
        Vector2 slotPos = GetNextSlotPosition(columnIndex, currentColumn);
        // Rotation aléatoire légère pour effet post-it
        float randomAngle = Random.Range(-12f, 12f);

        RectTransform itemRect = obj.GetComponent<RectTransform>();
        itemRect.anchoredPosition = slotPos;
        itemRect.localEulerAngles = new Vector3(0, 0, randomAngle);

        // The slot count in a column never goes down, even after a note is taken, so later notes
        // keep moving further along.
        columnSlots[columnIndex].Add(slotPos);
    }

    /// <summary>
    /// Calcule la prochaine position libre dans la colonne
    /// </summary>
    Vector2 GetNextSlotPosition(int col, RectTransform colRect)
    {
        // The next slot is the number of notes placed so far in this column.
        int slotCount = columnSlots[col].Count;

        float itemWidth  = 120f; // Largeur de la "feuille"
        float itemHeight = 90f;
        float padding    = 10f;

        // Dispose en grille dans la colonne
        int maxColsPerRow = Mathf.Max(1, Mathf.FloorToInt((colRect.rect.width - padding) / (itemWidth + padding)));
        int row = slotCount / maxColsPerRow;
        int colPos = slotCount % maxColsPerRow;

        // Coordinates are relative to the column centre; the first slot is at its top-left corner
        // plus padding, with up to 8 units of jitter added below.
        float startX = -(colRect.rect.width / 2f) + padding + itemWidth / 2f;
        float startY = (colRect.rect.height / 2f) - padding - itemHeight / 2f;

        float x = startX + colPos * (itemWidth + padding) + Random.Range(-8f, 8f);
        float y = startY - row    * (itemHeight + padding) + Random.Range(-8f, 8f);

        return new Vector2(x, y);
    }

    // ─── Raycast sur le tableau ───────────────────────────────────────────────
    void HandleBoardRaycast()
    {
        // Aims from the centre of the screen, so the player selects a note by looking at it; the
        // camera is the local player's, spawned after this scene wakes.
        if ((playerCamera = Camera.main) == null) return;
        Ray ray = playerCamera.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f));
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, interactDistance, boardLayerMask))
        {
            var item = hit.collider.GetComponentInParent<QuestBoardItem>();
            if (item != null && item != currentHoveredItem)
            {
                currentHoveredItem = item;
            }
        }
        else
        {
            // The hovered note is cleared only when nothing on the mask is hit; a hit on a board
            // object that isn't a note keeps the previous one.
            currentHoveredItem = null;
        }
    }

    // ─── Inspection ───────────────────────────────────────────────────────────
    void BeginInspect(QuestBoardItem item)
    {
        // Once this is set, Update only handles inspection input and the board raycast stops.
        isInspecting         = true;
        currentInspectedItem = item;
        item.StartInspect();

        // Remplit les infos
        if (inspectionTitle   != null) inspectionTitle.text   = item.questData.questTitle;
        if (inspectionDesc    != null) inspectionDesc.text    = item.questData.questDescription;
        if (inspectionObjective != null) inspectionObjective.text = item.questData.questObjective;
        if (inspectionPanel   != null) inspectionPanel.SetActive(true);

        // Flou via CanvasGroup
        if (blurCanvasGroup != null)
            StartCoroutine(FadeCanvasGroup(blurCanvasGroup, 0f, 0.85f, 0.3f));

        // The cursor is freed so the player can drag and rotate the note with the mouse; the player is
        // the local one, spawned after this scene.
        if (playerScript == null && NetworkClient.localPlayer != null) playerScript = NetworkClient.localPlayer.GetComponent<Player>();
        if (playerScript != null) playerScript.inMenu = true;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void HandleInspectionInput()
    {
        // Prendre la quête dans l'inventaire
        if (Input.GetKeyDown(inspectKey))
        {
            // The same key that opens inspection also takes the note, but on a later frame, since
            // GetKeyDown fires only once per press.
            TakeQuestToInventory();
            return;
        }

        // Drag avec clic droit de souris
        if (Input.GetMouseButtonDown(1)) isDragging = true;
        if (Input.GetMouseButtonUp(1))    isDragging = false;

        if (isDragging && currentInspectedItem != null)
        {
            RectTransform itemRect = currentInspectedItem.GetComponent<RectTransform>();
            if (itemRect != null)
            {
                Vector2 delta = new Vector2(
                    Input.GetAxis("Mouse X"),
                    Input.GetAxis("Mouse Y")
                ) * dragSensitivity * 10f;

                itemRect.anchoredPosition += delta;

                // Rotation avec molette
                float scroll = Input.GetAxis("Mouse ScrollWheel");
                // Rotation only applies while dragging with the right mouse button.
                if (Mathf.Abs(scroll) > 0.01f)
                {
                    itemRect.localEulerAngles += new Vector3(0, 0, -scroll * rotateSensitivity);
                }
            }
        }
    }

    void TakeQuestToInventory()
    {
        if (currentInspectedItem == null) return;

        // The note is removed from the board even when no inventory manager is assigned, and that
        // quest is then lost.
        QuestData data = currentInspectedItem.TakeFromBoard();

        if (inventoryManager != null)
            inventoryManager.AddQuest(data);
        else
            Debug.LogWarning("QuestInventoryManager non assigné !");

        EndInspect();
    }

    void EndInspect()
    {
        isInspecting = false;
        isDragging   = false;

        if (currentInspectedItem != null)
            currentInspectedItem.StopInspect();

        currentInspectedItem = null;

        if (inspectionPanel != null) inspectionPanel.SetActive(false);

        if (blurCanvasGroup != null)
        {
            // A fade-in still running would end after this fade-out and leave the blur on.
            StopAllCoroutines();
            StartCoroutine(FadeCanvasGroup(blurCanvasGroup, blurCanvasGroup.alpha, 0f, 0.2f));
        }

        if (playerScript != null) playerScript.inMenu = false;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    IEnumerator FadeCanvasGroup(CanvasGroup cg, float from, float to, float duration)
    {
        float elapsed = 0f;
        cg.alpha = from;
        // A zero duration skips the loop and sets the final alpha straight away.
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            cg.alpha = Mathf.Lerp(from, to, elapsed / duration);
            yield return null;
        }
        // Set exactly to the target, since the last Lerp step may stop short of it.
        cg.alpha = to;
    }

    // ─── API publique ─────────────────────────────────────────────────────────
    /// <summary>Affiche une nouvelle quête sur le tableau</summary>
    public void PlaceQuestById(QuestData questData)
    {
        PlaceQuest(questData);
    }
}
