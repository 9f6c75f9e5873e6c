// The quest board of the gameplay scene: its notes, the trigger around it and the quest inventory. The
// board quests ship as QuestData in src/Resources/QuestBoard, one a level (a column of the board).
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class QuestBoardScene
{
    static readonly string[] Quests = { "Driftwood", "ChestAdrift", "SharkFins" };

    public static void BuildScene()
    {
        GameObject note, card;
        using (Engine.Assets())
        {
            note = NotePrefab();
            card = CardPrefab();
        }

        // On a post in the water 6 m off the boat's port quarter, its front toward the boat; the trigger is
        // the water in front of it (3 to 6 m from the boat), clear of the resources and quest givers.
        // On the Player layer, as the boat's trigger is, so the aim and interaction rays pass through it.
        var board = new GameObject("QuestBoard") { layer = LayerMask.NameToLayer("Player") };
        var at = new Vector3(-5.2f, 1f, -3f);
        board.transform.SetPositionAndRotation(at, Quaternion.LookRotation(new Vector3(at.x, 0f, at.z)));
        var zone = board.AddComponent<BoxCollider>();
        zone.isTrigger = true;
        zone.center = new Vector3(0f, 0f, -1.5f);
        zone.size = new Vector3(3f, 6f, 3f);
        var trigger = board.AddComponent<QuestBoardTrigger>();
        var plank = new GameObject("Plank");
        plank.transform.SetParent(board.transform, false);
        plank.transform.localPosition = new Vector3(0f, 0f, 0.05f);
        plank.AddComponent<BoxCollider>().size = new Vector3(2.4f, 1f, 0.05f);
        plank.AddComponent<MeshRenderer>();

        // The notes hang on a world-space canvas, 0.5 cm a unit, in columns by level named BoardLevel0...
        var canvas = Ui.Canvas("BoardCanvas");
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.transform.SetParent(board.transform, false);
        canvas.transform.localScale = Vector3.one * 0.005f;
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(460f, 130f);
        var columns = new RectTransform[Quests.Length];
        for (int i = 0; i < columns.Length; i++)
        {
            columns[i] = (RectTransform)Ui.Object("BoardLevel" + i, canvas.transform).transform;
            columns[i].sizeDelta = new Vector2(140f, 110f);   // one note a column, at its centre
            columns[i].anchoredPosition = new Vector2((i - 1) * 150f, 0f);
        }

        // The screen: the hint while at the board, the blur and the inspected note's texts.
        var ui = Ui.Canvas("QuestBoardUI").transform;
        Fields.Set(trigger, "interactHint", Ui.Text("BoardHint", ui, "E: inspect a note").gameObject);
        var blur = Ui.Image("BlurOverlay", ui);
        var inspection = Ui.Panel("InspectionPanel", ui);
        Ui.Text("InspectionKeys", inspection.transform, "E: take it | right mouse: move | wheel: turn");

        var manager = canvas.gameObject.AddComponent<QuestBoardManager>();
        Fields.Set(manager, "columns", columns);
        Fields.Set(manager, "questBoardItemPrefab", note);
        Fields.Set(manager, "boardLayerMask", (LayerMask)LayerMask.GetMask("UI"));
        Fields.Set(manager, "inspectionPanel", inspection);
        Fields.Set(manager, "inspectionTitle", Ui.Text("InspectionTitle", inspection.transform));
        Fields.Set(manager, "inspectionDesc", Ui.Text("InspectionDesc", inspection.transform));
        Fields.Set(manager, "inspectionObjective", Ui.Text("InspectionObjective", inspection.transform));
        Fields.Set(manager, "blurOverlay", blur);
        Fields.Set(manager, "blurCanvasGroup", blur.gameObject.AddComponent<CanvasGroup>());

        // The quest inventory (I) with its grid of cards, and the tracked quest's popup (U), top left.
        var inventoryUi = Ui.Canvas("QuestInventoryUI");
        var inventory = inventoryUi.gameObject.AddComponent<QuestInventoryManager>();
        var panel = Ui.Panel("QuestInventoryPanel", inventoryUi.transform);
        var grid = Ui.Object("QuestGrid", panel.transform);
        grid.AddComponent<GridLayoutGroup>();
        var popup = Ui.Panel("TrackingPopup", inventoryUi.transform);
        Fields.Set(inventory, "inventoryPanel", panel);
        Fields.Set(inventory, "questGridParent", grid.transform);
        Fields.Set(inventory, "questInventoryCardPrefab", card);
        Fields.Set(inventory, "trackingPopup", popup);
        Fields.Set(inventory, "trackingTitleText", Ui.Text("TrackingTitle", popup.transform));
        Fields.Set(inventory, "trackingObjectiveText", Ui.Text("TrackingObjective", popup.transform));
        Fields.Set(manager, "inventoryManager", inventory);

        // Places the shipped quests on the board when the scene starts.
        var example = new GameObject("QuestSystem").AddComponent<QuestSystemExample>();
        Fields.Set(example, "boardManager", manager);
        Fields.Set(example, "questsToPlace", System.Array.ConvertAll(Quests, Quest));
    }

    // A shipped quest, with a blank placeholder for its icon.
    static QuestData Quest(string name)
    {
        var quest = Resources.Load<QuestData>("QuestBoard/" + name);
        if (quest.questIcon == null) quest.questIcon = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.one * 0.5f);
        return quest;
    }

    // A note: a sheet of 120 by 90 that the board's raycast hits, with its title and description.
    static GameObject NotePrefab()
    {
        var note = Ui.Object("QuestNote", null);
        note.layer = LayerMask.NameToLayer("UI");
        ((RectTransform)note.transform).sizeDelta = new Vector2(120f, 90f);
        note.AddComponent<BoxCollider>().size = new Vector3(120f, 90f, 2f);
        var item = note.AddComponent<QuestBoardItem>();
        Fields.Set(item, "backgroundImage", note.AddComponent<Image>());
        Fields.Set(item, "titleText", Ui.Text("NoteTitle", note.transform));
        Fields.Set(item, "descriptionText", Ui.Text("NoteDescription", note.transform));
        return note;
    }

    // A card of the quest inventory: its title, icon, the section that unrolls on hover and the follow button.
    static GameObject CardPrefab()
    {
        var card = Ui.Object("QuestCard", null);
        var script = card.AddComponent<QuestInventoryCard>();
        Fields.Set(script, "cardBackground", card.AddComponent<Image>());
        Fields.Set(script, "titleText", Ui.Text("CardTitle", card.transform));
        Fields.Set(script, "iconImage", Ui.Image("CardIcon", card.transform));
        var details = Ui.Object("CardDetails", card.transform);
        Fields.Set(script, "expandableSection", (RectTransform)details.transform);
        Fields.Set(script, "descriptionText", Ui.Text("CardDescription", details.transform));
        Fields.Set(script, "objectiveText", Ui.Text("CardObjective", details.transform));
        var follow = Ui.Button("FollowButton", card.transform, "");
        Fields.Set(script, "followButton", follow);
        Fields.Set(script, "followButtonText", follow.GetComponentInChildren<TextMeshProUGUI>());
        return card;
    }
}
