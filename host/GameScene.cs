// The gameplay scene ("Game") and the prefabs the game spawns: the boat with its parts, the game player,
// the barrel a dead player becomes and the loading screen shown while the boat is rebuilt.
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using ProximityChat;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class GameScene
{
    // What an inspector gives the room manager for the game: the game player and the loading screen.
    public static void SetUp(LobbyRoomManager manager)
    {
        using (Engine.Assets())
        {
            BoatPrefab.SetUp();
            manager.playerPrefab = PlayerPrefab.Build(BuildBarrelPrefab());
            WorldItems.AddToPlayer(manager.playerPrefab);
            WorldScene.AddToPlayer(manager.playerPrefab);
            Fields.Set(manager, "loadingScreenPrefab", BuildLoadingScreenPrefab());
        }
    }

    public static void Build()
    {
        // The event hub wakes first, before its subscribers.
        new GameObject("GameEventsManager").AddComponent<GameEventsManager>();
        // A light wind from the north (from +z), the calm (0.1) that the boat's weather zone raises and goes back to.
        new GameObject("Ocean").AddComponent<WavesGenerator>().wavesSettings.local = new WavesGenerator.LocalSettings { windDirection = 90f, windSpeed = 0.1f };
        PlayerPrefab.BuildScene();
        WorldItems.BuildScene();
        QuestScene.BuildScene();
        QuestBoardScene.BuildScene();
        BoatPrefab.BuildScene();
        BuildMenu.BuildScene();
        FishingScene.BuildScene();
        FightScene.BuildScene();
        WorldScene.BuildScene();
        SurroundingsScene.BuildScene();
        DebugConsoleParts.BuildScene();

        // The deep water ahead of the boat, from 2.5 m below the surface: whoever dives in dies. A swimmer's
        // feet stay above it, and so does a player revived a metre above its barrel.
        var killZone = new GameObject("KillZone");
        killZone.transform.position = new Vector3(0f, -52.5f, 30f);
        var killVolume = killZone.AddComponent<BoxCollider>();
        killVolume.isTrigger = true;
        killVolume.size = new Vector3(40f, 100f, 40f);
        killZone.AddComponent<PlayerKiller>();

        // The game-over panel, shown on every client once all players are dead.
        var gameOver = Networked("GameOver").AddComponent<GameOver>();
        var canvas = Ui.Canvas("GameOverCanvas");
        var panel = Ui.Panel("GameOverPanel", canvas.transform);
        Ui.Text("GameOverText", panel.transform, "Game over");
        Fields.Set(gameOver, "gameOverPanel", panel);
        Fields.Set(gameOver, "lobbyButton", Ui.Button("BackToLobbyButton", panel.transform, "Back to lobby", gameOver.ReturnToLobby));
        Ui.Button("QuitGameButton", panel.transform, "Quit", gameOver.QuitGame);
    }

    public static GameObject Networked(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<NetworkIdentity>();
        return go;
    }

    static GameObject BuildBarrelPrefab()
    {
        var go = new GameObject("Barrel");
        go.AddComponent<NetworkIdentity>();
        go.AddComponent<VoiceChatController>();
        var barrel = go.AddComponent<Barrel>();
        go.AddComponent<SphereCollider>().center = new Vector3(0f, 0.5f, 0f);
        // Outlined and labelled while aimed at, as the other interactables are.
        var visual = new GameObject("Visual");
        visual.transform.SetParent(go.transform, false);
        visual.AddComponent<Outline>().enabled = false;
        Scenes.Label(go, 1.5f);
        var dieFx = new GameObject("DieFx");
        new GameObject("Splash").AddComponent<ParticleSystem>().transform.SetParent(dieFx.transform, false);
        var tag = Ui.Canvas("NameTag");
        tag.transform.SetParent(go.transform, false);
        tag.gameObject.AddComponent<Billboard>();
        Ui.Object("SpeakingIcon", tag.transform).AddComponent<RawImage>().enabled = false;
        Fields.Set(barrel, "visual", visual);
        Fields.Set(barrel, "dieFx", dieFx);
        Fields.Set(barrel, "nameTagText", Ui.Text("Name", tag.transform));
        return go;
    }

    static GameObject BuildLoadingScreenPrefab()
    {
        var canvas = Ui.Canvas("LoadingScreen");
        Ui.Text("LoadingText", canvas.transform, "Loading...");
        return canvas.gameObject;
    }
}
