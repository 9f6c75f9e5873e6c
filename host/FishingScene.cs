// Fishing: the rod in hand, its bobber, the skill check and the fish.
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public static class FishingScene
{
    // The rod: its line, the tip the bobber leaves from, and the bobber prefab (a floating box with the
    // "fish on" canvas it shows during a bite).
    public static ItemTool Rod(GameObject tool)
    {
        tool.AddComponent<LineRenderer>();
        var tip = new GameObject("RodTip").transform;
        tip.SetParent(tool.transform, false);
        tip.localPosition = new Vector3(0f, 1f, 1f);
        var bobber = new GameObject("Bobber");
        bobber.AddComponent<NetworkIdentity>();
        bobber.AddComponent<Rigidbody>();
        bobber.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        // Strong enough to float a quarter metre down (a boat floats metres down at the default 2).
        bobber.AddComponent<BuoyancyFourPoint>().buoyancyStrength = 40f;
        var canvas = Ui.Canvas("BobberCanvas");
        canvas.transform.SetParent(bobber.transform, false);
        Ui.Text("BiteText", canvas.transform, "Fish on!");
        var script = bobber.AddComponent<Bobber>();
        Fields.Set(script, "canva", canvas);
        var rod = tool.AddComponent<FishingRod>();
        Fields.Set(rod, "spawnPosition", tip);
        Fields.Set(rod, "bobberPrefab", bobber);
        return rod;
    }

    // The skill-check wheel (needle, success and great zones, timer arc) and its panel of progress, score,
    // streak, level and feedback; the progression and sound managers behind it.
    public static void BuildScene()
    {
        var data = Resources.Load<SkillCheckData>("SkillCheck/SkillCheckData");
        Fields.Set(new GameObject("ProgressionManager").AddComponent<ProgressionManager>(), "data", data);
        new GameObject("AudioManager").AddComponent<AudioSource>().gameObject.AddComponent<AudioManager>();

        var canvas = Ui.Canvas("SkillCheckCanvas");
        var root = Ui.Panel("SkillCheck", canvas.transform);
        var ui = canvas.gameObject.AddComponent<SkillCheckUI>();
        Fields.Set(ui, "progressSlider", Ui.Slider("SkillCheckProgress", root.transform));
        Fields.Set(ui, "progressPercentText", Ui.Text("SkillCheckPercent", root.transform));
        Fields.Set(ui, "timerArc", Ui.Image("SkillCheckTimer", root.transform));
        Fields.Set(ui, "scoreText", Ui.Text("SkillCheckScore", root.transform));
        Fields.Set(ui, "streakText", Ui.Text("SkillCheckStreak", root.transform));
        Fields.Set(ui, "levelText", Ui.Text("SkillCheckLevel", root.transform));
        Fields.Set(ui, "feedbackText", Ui.Text("SkillCheckFeedback", canvas.transform));

        var manager = new GameObject("SkillCheckManager").AddComponent<SkillCheckManager>();
        Fields.Set(manager, "data", data);
        Fields.Set(manager, "skillCheckRoot", root);
        Fields.Set(manager, "needleTransform", Ui.Image("Needle", root.transform).rectTransform);
        Fields.Set(manager, "successZoneTransform", Ui.Image("SuccessZone", root.transform).rectTransform);
        Fields.Set(manager, "greatZoneTransform", Ui.Image("GreatZone", root.transform).rectTransform);
    }
}
