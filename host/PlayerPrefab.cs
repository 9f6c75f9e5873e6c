// The game player prefab and the parts of the gameplay scene that serve the player (HUD, pause menu...).
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using FMODUnity;
using Mirror;
using ProximityChat;
using UnityEngine;
using static Scenes;

public static class PlayerPrefab
{
    // The rig's bones, each under the one named before the colon.
    static readonly string[] Rig =
    {
        "j_root:Armature", "j_spine:j_root", "j_head:j_spine", "J_butt_L:j_root", "j_butt_R:j_root",
        "j_leg_L:J_butt_L", "j_knee_L:j_leg_L", "j_feet_L:j_knee_L", "j_leg_R:j_butt_R", "j_knee_R:j_leg_R", "j_feet_R:j_knee_R",
        "j_shoulder_L:j_spine", "j_elbow1_L:j_shoulder_L", "j_elbow_L:j_elbow1_L", "J_wrist_L:j_elbow_L",
        "j_finger_1_L:J_wrist_L", "j_finger_2_L:J_wrist_L", "j_finger_3_L:J_wrist_L",
        "j_shoulder_R:j_spine", "j_elbow1_R:j_shoulder_R", "j_elbow_R:j_elbow1_R", "J_wrist_R:j_elbow_R",
        "j_finger_1_R:J_wrist_R", "j_finger_2_R:J_wrist_R", "j_finger_3_R:J_wrist_R",
    };

    public static GameObject Build(GameObject barrel)
    {
        // Standing on the boat's deck; the origin is at the feet.
        var go = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
        go.transform.position = new Vector3(0f, 1.5f, 0f);
        go.AddComponent<NetworkIdentity>();
        go.AddComponent<NetworkTransform>();
        var capsule = go.AddComponent<CapsuleCollider>();
        capsule.center = Vector3.up;
        capsule.radius = 0.4f;
        go.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
        Fields.Set(go.AddComponent<Player>(), "barrelPrefab", barrel);
        // Swinging on the grappling hook's rope.
        go.AddComponent<GrapplingSwing>();

        // Floats with the water at chest height (1 m above the feet): it weighs 8 kg, less than the
        // stabilisation force holds under water. Jump swims up, Crouch dives.
        var buoyancy = go.AddComponent<BuoyancyPlayer>();
        buoyancy.solidFraction = 8f / (0.8f * 2f * 0.8f * 500f);
        buoyancy.floatPointHeight = 0.5f;
        buoyancy.upSwimStrength = 40f;
        buoyancy.heightDamping = 0.05f;
        buoyancy.showFloatPoints = false;

        var steps = go.AddComponent<GroundSounds>();
        Fields.Set(steps, "layers", new TerrainLayer[0]);
        Fields.Set(steps, "references", new EventReference[0]);
        Fields.Set(steps, "woodWalkRef", new EventReference { Path = "event:/Player/WoodWalk" });

        var follower = go.AddComponent<PlayerBoatFollower>();
        follower.fakePlayerPrefab = FakePlayer();
        Fields.Set(follower, "groundMask", (LayerMask)LayerMask.GetMask("Default"));
        go.AddComponent<VoiceChatController>();

        // First-person camera at the eyes: Camera.main for the local player only.
        var eyes = Child("PlayerCamera", go.transform, new Vector3(0f, 1.6f, 0f));
        eyes.tag = "MainCamera";
        var camera = eyes.AddComponent<Camera>();

        var bubbles = Child("Bubbles", go.transform, new Vector3(0f, 1.6f, 0.3f)).AddComponent<ParticleSystem>();
        Fields.Set(go.AddComponent<BubbleVFX>(), "particule", bubbles);

        // The model: a plain rig with a skinned body, one vertex per bone.
        var model = Child("Model", go.transform, Vector3.zero);
        Child("Armature", model.transform, Vector3.zero);
        foreach (var link in Rig)
        {
            var names = link.Split(':');
            var parent = model.GetComponentsInChildren<Transform>().First(t => t.name == names[1]);
            Child(names[0], parent, new Vector3(names[0].EndsWith("_L") ? -0.1f : names[0].EndsWith("_R") ? 0.1f : 0f, 0.2f, 0f));
        }
        var bones = Rig.Select(l => model.GetComponentsInChildren<Transform>().First(t => t.name == l.Split(':')[0])).ToArray();
        var mesh = new Mesh { name = "Body" };
        mesh.vertices = bones.Select(b => b.position).ToArray();
        mesh.boneWeights = bones.Select((_, i) => new BoneWeight { boneIndex0 = i, weight0 = 1f }).ToArray();
        var body = Child("Body", model.transform, Vector3.zero).AddComponent<SkinnedMeshRenderer>();
        body.sharedMesh = mesh;
        body.bones = bones;
        body.rootBone = bones[0];
        body.sharedMaterial = new Material(Shader.Find("Body"));
        body.gameObject.AddComponent<BodyMaskPainter>();
        var ik = model.AddComponent<IKControl>();
        ik.groundMask = LayerMask.GetMask("Default");
        model.AddComponent<PlayerAnimationEvents>();
        // The own head is hidden from the first-person camera.
        var scaler = model.AddComponent<ScaleMeshBone>();
        scaler.bones = new[] { new ScaleMeshBone.BoneScale { bone = bones[2], scale = Vector3.zero } };

        // The marker the map camera sees, high above the player.
        var marker = Child("MapMarker", go.transform, new Vector3(0f, 1000f, 0f));
        marker.AddComponent<MeshRenderer>();
        var follow = marker.AddComponent<CameraFollow>();
        follow.target = go.transform;
        follow.offset = new Vector3(0f, 1000f, 0f);

        // The camera, the hidden head and the swimming keys for the local player only, the own voice for the
        // others only.
        go.AddComponent<ToggleNetworkedBehaviours>();
        Toggled(go, camera);
        Toggled(go, buoyancy);
        Toggled(go, scaler);
        Toggled(go, go.GetComponent<StudioVoiceEmitter>(), false);
        return go;
    }

    /// <summary>Has the player's ToggleNetworkedBehaviours enable the behaviour on the local player only (or on the others only).</summary>
    public static void Toggled(GameObject player, Behaviour behaviour, bool enabledForLocal = true)
    {
        var toggle = player.GetComponent<ToggleNetworkedBehaviours>();
        var entry = Activator.CreateInstance(typeof(ToggleNetworkedBehaviours).GetNestedType("BehaviourEntry", BindingFlags.NonPublic), true);
        Fields.Set(entry, "behaviourToToggle", behaviour);
        Fields.Set(entry, "enabledForLocal", enabledForLocal);
        ((IList)typeof(ToggleNetworkedBehaviours).GetField("behaviours", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(toggle)).Add(entry);
    }

    // What stands for the player on the boat copy while aboard (see PlayerBoatFollower).
    static GameObject FakePlayer()
    {
        var fake = new GameObject("FakePlayer") { layer = LayerMask.NameToLayer("Player") };
        var capsule = fake.AddComponent<CapsuleCollider>();
        capsule.center = Vector3.up;
        capsule.radius = 0.4f;
        fake.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
        fake.AddComponent<FakePlayer>();
        return fake;
    }

    public static void BuildScene()
    {
        // The water overlay drawn as oxygen runs out; creating it sets its Instance.
        var overlay = ScriptableObject.CreateInstance<OxygenWaterFeature>();
        Fields.Set(overlay, "overlayMaterial", new Material(Shader.Find("OxygenWater")));

        // The HUD: the health bar (a green fill over a red one that follows late), hidden below the screen
        // until health changes; the quest popup it slides in.
        var hud = Ui.Canvas("PlayerHUD");
        var ui = hud.gameObject.AddComponent<PlayerUI>();
        var bar = Ui.Image("HealthBarBack", hud.transform).rectTransform;
        bar.anchorMin = bar.anchorMax = new Vector2(0.5f, 0f);
        bar.sizeDelta = new Vector2(400f, 30f);
        bar.anchoredPosition = new Vector2(0f, -300f);
        Fields.Set(ui, "healthBarRoot", bar);
        foreach (var fill in new[] { "HealthFillRed", "HealthFill" })
        {
            var rect = Ui.Image(fill, bar).rectTransform;
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 0.5f);
            rect.anchoredPosition = new Vector2(4f, 0f);
            rect.sizeDelta = new Vector2(392f, 22f);
            Fields.Set(ui, fill == "HealthFill" ? "healthFill" : "healthFillRed", rect);
        }
        var popup = Ui.Image("QuestPopUpBack", hud.transform).rectTransform;
        popup.sizeDelta = new Vector2(300f, 120f);
        Fields.Set(ui, "questPopupRoot", popup);
        Fields.Set(ui, "questsInfoImage", Ui.Image("QuestsInfoImage", hud.transform).rectTransform);
        Fields.Set(ui, "crackPostMaterial", new Material(Shader.Find("CrackPost")));
        Fields.Set(ui, "oxygenWaterFeature", overlay);
        // The voice chat icon, off until the local player speaks.
        var voiceIcon = Ui.Object("VoiceChatIcon", hud.transform).AddComponent<CurvedUIUtility.CurvedImage>();
        voiceIcon.enabled = false;
        voiceIcon.gameObject.AddComponent<VoiceChatHud>();

        // The pause menu: closed until the Pause action opens it (InputManager).
        var pause = Ui.Canvas("PauseMenu");
        pause.gameObject.AddComponent<PauseMenu>();
        Ui.Text("PauseTitle", Ui.Panel("PausePanel", pause.transform).transform, "Paused");
        pause.gameObject.SetActive(false);

        // The map camera, high above the local player, looking down.
        var map = new GameObject("MapCamera").AddComponent<Camera>();
        map.orthographic = true;
        map.orthographicSize = 50f;
        map.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        map.gameObject.AddComponent<PlayerFollower>();
    }
}
