// The quests of the gameplay scene: the quest manager and registry, the quest givers, the places, the
// quest log and the compass. The quest infos and the givers' lines ship in src/Resources/Quests; the step
// prefabs they name are built here.
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using static Scenes;
using UnityEngine.UI;

public static class QuestScene
{
    public static void BuildScene()
    {
        RegisterSteps();
        var infos = new[] { "Supplies", "Seaworthy", "Favour" }.Select(q => Resources.Load<QuestInfo>("Quests/" + q)).ToList();
        new GameObject("QuestInfoRegistry").AddComponent<QuestInfoRegistry>().allQuests = infos;

        // The givers, standing in the water astern and to port where the aim at them clears the deck; spawned
        // before the manager, so the states it gives them as it starts reach their icons. The captain's
        // chain: Supplies, then Seaworthy; the hermit's Favour waits for Supplies.
        var givers = new List<QuestPoint> { Giver("Captain", new Vector3(-2f, -1f, -3.5f), infos[0]), Giver("Hermit", new Vector3(-3f, -1f, 0f), infos[2]) };
        var manager = new GameObject("QuestManager");
        manager.AddComponent<NetworkIdentity>();
        manager.AddComponent<QuestManager>().questPoints = givers;

        // The buoy ahead of the bow: whoever swims into it reaches the place "Buoy".
        var buoy = new GameObject("Buoy");
        buoy.transform.position = new Vector3(0f, -1f, 6f);
        var area = buoy.AddComponent<BoxCollider>();
        area.isTrigger = true;
        area.size = new Vector3(6f, 4f, 3f);
        buoy.AddComponent<Place>().namePlace = "Buoy";
        // The buoy itself rides this machine's waves, its bottom 0.25 m under the surface (g / strength).
        var floater = Model("Model", buoy.transform, "Buoy");
        floater.AddComponent<BoxCollider>();
        floater.AddComponent<Rigidbody>().mass = 20f;
        var floating = floater.AddComponent<BuoyancyFourPointLocal>();
        floating.buoyancyStrength = 40f;
        floating.showFloatPoints = false;

        // The quest log in the HUD's quest pop-up (Q slides it in), its badge on the HUD's quest icon.
        var hud = GameObject.Find("PlayerHUD").transform;
        var log = Ui.Object("QuestLog", hud.Find("QuestPopUpBack"));
        log.AddComponent<NetworkIdentity>();
        var scroll = log.AddComponent<ScrollRect>();
        scroll.content = (RectTransform)Ui.Object("Content", Ui.Object("Viewport", log.transform).transform).transform;
        scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
        var questUI = log.AddComponent<QuestUI>();
        var badge = hud.Find("QuestsInfoImage").GetComponent<Image>();
        Fields.Set(questUI, "scrollRectQuest", scroll);
        Fields.Set(questUI, "questInfoImage", badge);
        Fields.Set(questUI, "tmpInfo", Ui.Text("QuestsInfoText", badge.transform));

        // The compass across the top of the screen.
        var compass = Ui.Canvas("CompassCanvas");
        compass.gameObject.AddComponent<NetworkIdentity>();
        var bar = (RectTransform)Ui.Image("CompassBar", compass.transform).transform;
        bar.anchorMin = bar.anchorMax = new Vector2(0.5f, 1f);
        bar.sizeDelta = new Vector2(800f, 50f);
        Fields.Set(compass.gameObject.AddComponent<CompassBar>(), "compassBar", bar);
    }

    // A quest giver: its body (hit, outlined, with a visor whose mouth moves as it talks), the icon over its
    // head, its name or line on a panel above it, and its label while aimed at.
    static QuestPoint Giver(string name, Vector3 at, QuestInfo quest)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.AddComponent<NetworkIdentity>();
        var body = new GameObject("Model");
        body.transform.SetParent(go.transform, false);
        body.AddComponent<SkinnedMeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Body")), new Material(Shader.Find("Visor")) };
        body.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
        body.AddComponent<Outline>().enabled = false;
        var icon = Model("QuestIcon", go.transform, "QuestIcon").AddComponent<QuestIcon>();
        icon.GetComponent<Renderer>().sharedMaterial.color = Color.gray;
        icon.transform.localPosition = new Vector3(0f, 2.5f, 0f);

        var canvas = Ui.Canvas("Dialogue");
        canvas.transform.SetParent(go.transform, false);
        canvas.transform.localPosition = new Vector3(0f, 1.8f, 0f);
        canvas.gameObject.AddComponent<Billboard>();
        var namePanel = Ui.Panel("NamePanel", canvas.transform).GetComponent<Image>();
        Ui.Text("NameText", namePanel.transform);
        var linePanel = Ui.Panel("DialoguePanel", canvas.transform).GetComponent<Image>();
        Ui.Text("DialogueText", linePanel.transform);
        Label(go, 1f);

        var point = go.AddComponent<QuestPoint>();
        Fields.Set(point, "questInfoForPoint", quest);
        Fields.Set(point, "questIcon", icon);
        Fields.Set(point, "pnjName", name);
        Fields.Set(point, "panelName", namePanel);
        Fields.Set(point, "panelDialogue", linePanel);
        Fields.Set(point, "dialogueQuestPoint", Resources.Load<DialogueQuestPoint>("Quests/Dialogues/" + name));
        return point;
    }

    // The step prefabs the quest infos name by path, made once as the editor's prefabs are.
    static void RegisterSteps()
    {
        if (Resources.Load<GameObject>("Quests/Steps/ReachBuoy") != null) return;
        using (Engine.Assets())
        {
            var wood = Step<CollectItemQuestStep>("CollectWood", "Bring 4 wood to the captain", "Wood floats off the bow, on both sides.");
            Fields.Set(wood, "forPNJ", true);
            Fields.Set(wood, "itemToComplete", 4);
            Fields.Set(wood, "itemToCollect", Resources.Load<ItemData>("Items/Wood"));
            var stone = Step<CollectItemQuestStep>("CollectStone", "Bring a stone to the hermit", "A stone floats off the stern.");
            Fields.Set(stone, "forPNJ", true);
            Fields.Set(stone, "itemToComplete", 1);
            Fields.Set(stone, "itemToCollect", Resources.Load<ItemData>("Items/Stone"));
            var coins = Step<CollectMoneyQuestStep>("CollectCoins", "Take 25 coins from the treasure", "The treasure floats off the stern.");
            Fields.Set(coins, "moneysToComplete", 25);
            Fields.Set(coins, "treasureName", "Treasure");
            var buoy = Step<GoSomewhereQuestStep>("ReachBuoy", "Swim to the buoy", "The buoy is ahead of the bow; follow your compass.");
            Fields.Set(buoy, "nameOfPlace", "Buoy");
            Fields.Set(buoy, "label", "Quest");
            Fields.Set(buoy, "color", Color.yellow);
            var log = Step<GameButtonQuestStep>("OpenQuestLog", "Open your quest log (Q)", "Press Q to see your quests.");
            Fields.Set(log, "actionOn", GameEventsManager.ActionOn.QuestUI);
            Fields.Set(Step<BuiltQuestStep>("BuildPart", "Build a part on the boat", "Open the build menu (B) and place a part."), "builtToComplete", 1);
            Step<DeathQuestStep>("SomeoneDies", "Let the deep take someone", "The deep water ahead of the bow kills.");
        }
    }

    static T Step<T>(string name, string desc, string help) where T : QuestStep
    {
        var step = new GameObject(name).AddComponent<T>();
        step.descStep = desc;
        step.dialogueQuestHelp = new List<string> { help };
        Resources.Register("Quests/Steps/" + name, step.gameObject);
        return step;
    }
}
