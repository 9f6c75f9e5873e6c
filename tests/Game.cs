using System;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;

// Starts the program as the host does, in a data folder of its own, and plays it through the host's
// commands.
public static class Game
{
    public static string DataPath { get; private set; }
    static readonly Commands commands = new Commands(TextWriter.Null);

    /// <summary>A fresh start in the given scene; the data folder is kept when asked (a restart).</summary>
    public static void Start(string scene, bool keepData = false)
    {
        if (!keepData || DataPath == null)
        {
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
        }
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
        NetworkClient.Shutdown();
        NetworkServer.Shutdown();
        Engine.Reset();
        Scenes.RegisterAll();
        Engine.LoadScene(scene);
        Run(0.1f);
    }

    // Played from the menu: the first save slot hosts and the room is entered; ready, the game starts.
    public static readonly string[] HostFromTheMenu = { "click HostButton", "click NewSaveButton", "frames 1", "click Host_1", "frames 3" };
    public static readonly string[] IntoTheGame = HostFromTheMenu.Concat(new[] { "click Ready", "seconds 4" }).ToArray();

    /// <summary>A fresh start in the main menu, with the shipped item database (a test may register its own).</summary>
    public static void StartWithShippedItems()
    {
        if (ItemDatabase.Instance.name != "ItemDatabase") UnityEngine.Object.DestroyImmediate(ItemDatabase.Instance);
        Start(Scenes.MainMenu);
    }

    public static void Do(params string[] lines)
    {
        foreach (var line in lines) commands.Execute(line);
    }

    public static void Run(float seconds) => Engine.Run(seconds, Commands.FrameTime);

    public static GameObject Find(string name)
        => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(t => t.name == name)?.gameObject;

    public static bool Shown(string name) => Find(name)?.activeInHierarchy == true;
}
