// The build menu of the gameplay scene (B): a page of the parts of BoatPrefab.BuildDatas, each a button
// "Build<part>" with its name and its costs ("<item>Cost", the count red when the inventory lacks it); and
// deleting parts (X, then aim and click).
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public static class BuildMenu
{
    public static void BuildScene()
    {
        GameObject panel;
        using (Engine.Assets())
        {
            var cost = Ui.Object("Cost", null).AddComponent<CostPanel>();
            Fields.Set(cost, "m_resource", Ui.Image("Resource", cost.transform));
            Fields.Set(cost, "m_count", Ui.Text("Count", cost.transform));
            // Read once here, the prefab's click event is its own: each copy then gets a fresh one (the stand-in
            // hands an event no one has read to the first copy that reads it, and its listeners to the next).
            var button = Ui.Button("BuildPanel", null);
            button.onClick.RemoveAllListeners();
            panel = button.gameObject;
            var part = panel.AddComponent<BuildPanel>();
            Fields.Set(part, "m_nameText", Ui.Text("PartName", panel.transform));
            Fields.Set(part, "m_icon", Ui.Image("PartIcon", panel.transform));
            Fields.Set(part, "m_costPanelPrefab", cost.gameObject);
            Fields.Set(part, "m_group", Ui.Object("Costs", panel.transform).AddComponent<VerticalLayoutGroup>());
        }

        // The panel BuildingManager opens and closes, with its one page of parts.
        var menu = Ui.Panel("BuildMenu", Ui.Canvas("BuildCanvas").transform, false);
        Ui.Text("BuildTitle", menu.transform, "Build");
        var page = Ui.Object("BuildPage", menu.transform).AddComponent<BuildPage>();
        Fields.Set(page, "grid", Ui.Object("BuildGrid", page.transform).AddComponent<GridLayoutGroup>());
        Fields.Set(page, "buildPanelPrefab", panel);
        page.gameObject.AddComponent<PanelNames>();
        var manager = Object.FindFirstObjectByType<BuildingManager>(FindObjectsInactive.Include);
        Fields.Set(manager, "buildMenu", menu);
        Fields.Set(manager, "ghostMaterial", new Material(Shader.Find("Ghost")) { name = "BuildGhost" });

        var delete = GameScene.Networked("DeleteBuild").AddComponent<DeleteBuild>();
        Fields.Set(delete, "ghostMaterialDelete", new Material(Shader.Find("Ghost")) { name = "DeleteGhost" });
        Fields.Set(delete, "ignoreLayers", (LayerMask)LayerMask.GetMask("Player", "Ignore Raycast"));
        Fields.Set(delete, "eventReference", new EventReference { Path = "event:/Build/Delete" });
    }

    // What the editor gives the page's copies of the panel prefab: its button's saved call to BuildPanel.Click,
    // which the engine points at each copy; and, for a player here, names after the part and the items.
    class PanelNames : MonoBehaviour
    {
        void OnEnable()
        {
            foreach (var panel in GetComponentsInChildren<BuildPanel>())
            {
                if (!panel.name.EndsWith("(Clone)")) continue;
                panel.name = "Build" + panel.GetBuildData().buildName;
                panel.GetComponent<Button>().onClick.AddListener(panel.Click);
                foreach (var cost in panel.GetComponentsInChildren<CostPanel>()) cost.name = cost.itemRef.data.name + "Cost";
            }
        }
    }
}
