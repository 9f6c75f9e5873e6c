// The scenes the scripts load, each built as the editor would have saved it: the objects, their components
// and their inspector values.
using UnityEngine;

public static class Scenes
{
    public const string Splash = "Splash";
    public const string MainMenu = "MainMenu";
    public const string Room = "Room";
    public const string Game = "Game";

    public static void RegisterAll()
    {
        Engine.RegisterScene(Splash, BuildSplash);
        Engine.RegisterScene(MainMenu, MainMenuScene.Build);
        Engine.RegisterScene(Room, RoomScene.Build);
        Engine.RegisterScene(Game, GameScene.Build);
    }

    // The splash: an animation of about one second; SplashScreen loads the main menu once it stops.
    static void BuildSplash()
    {
        var splash = new GameObject("SplashScreen");
        var animation = splash.AddComponent<Animation>();
        var clip = new AnimationClip { name = "Splash", legacy = true, length = 1f };
        animation.clip = clip;
        animation.AddClip(clip, clip.name);
        splash.AddComponent<SplashScreen>();
    }

    /// <summary>An empty object under parent (null: at the scene's root), at that local position.</summary>
    public static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>A trigger zone: a box on the layer that raycasts pass through, so aiming sees past it.</summary>
    public static GameObject Zone(string name, Vector3 at, Vector3 size)
    {
        var zone = new GameObject(name) { layer = LayerMask.NameToLayer("Ignore Raycast") };
        zone.transform.position = at;
        var box = zone.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return zone;
    }

    /// <summary>What is shown while the object is aimed at: its label, that height above it.</summary>
    public static void Label(GameObject target, float height)
    {
        var label = Ui.Object("Label", target.transform, false);
        label.transform.localPosition = Vector3.up * height;
        label.AddComponent<Canvas>();
        label.AddComponent<InteractionLabel>();
        Ui.Text("LabelText", label.transform);
    }

    /// <summary>Placeholder art: an object under parent with a blank mesh and material named art.</summary>
    public static GameObject Model(string name, Transform parent, string art)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = art };
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = art };
        return go;
    }
}
