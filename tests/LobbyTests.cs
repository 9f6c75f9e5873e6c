/*
 * Plays the lobby through the menu. The first test hosts, readies up, loses, returns to the room
 * and plays a second round. The second joins a server started in the same process, and the third
 * connects raw clients to check each refusal code of the authenticator. The active scene's name is
 * read after each command batch, and Mirror's static client and server state is checked between
 * rounds.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs 5 (host a game and play it from the lobby) and 6 (find and join a game).
public class LobbyTests
{
    static string Scene => SceneManager.GetActiveScene().name;

    [Fact]
    public void HostReadyPlayLoseAndGoBackToTheLobby()
    {
        Game.Start(Scenes.MainMenu);
        Game.Do(Game.HostFromTheMenu);
        Assert.Equal(Scenes.Room, Scene);
        // The host takes slot 0, its name comes from the saved settings, and the object is renamed
        // after it.
        var roomPlayer = (LobbyRoomPlayer)LobbyRoomManager.singleton.roomSlots[0];
        Assert.Equal(SaveManager.Settings.playerName, roomPlayer.PlayerName);
        Assert.Equal("Player_Lobby_" + roomPlayer.PlayerName, roomPlayer.name);

        bool started = false;
        // Subscribed before Ready, so the flag records a start event raised during the load.
        LobbyRoomManager.singleton.onGameStartEvent += () => started = true;
        Game.Do("click Ready", "frames 2");
        Assert.Equal(Scenes.Game, Scene);
        // Two frames after Ready the game scene is active and the loading screen is still up;
        // three seconds later it is gone.
        Assert.True(Game.Shown("LoadingScreen(Clone)"));
        Game.Do("seconds 3");
        Assert.True(started);
        Assert.Null(Game.Find("LoadingScreen(Clone)"));
        var boat = UnityEngine.Object.FindFirstObjectByType<BoatManager>().GetBoat();
        int parts = BoatPrefab.Prefab.GetComponentsInChildren<BoatBuild>().Length;
        // The boat has one NetworkIdentity per built part plus one more, and the FakeBoat has one
        // child per part, both matching the prefab's BoatBuild count.
        Assert.Equal(parts, boat.GetComponentsInChildren<NetworkIdentity>().Length - 1);
        Assert.Equal(parts, UnityEngine.Object.FindFirstObjectByType<FakeBoat>().transform.childCount);

        NetworkClient.localPlayer.GetComponent<Player>().CmdDie();
        Game.Do("frames 2");
        // Dying leaves the local player with a Barrel component and shows the game-over panel.
        Assert.NotNull(NetworkClient.localPlayer.GetComponent<Barrel>());
        Assert.True(Game.Shown("GameOverPanel"));
        Game.Do("click BackToLobbyButton", "frames 3");
        Assert.Equal(Scenes.Room, Scene);
        // Back in the room, the same room player is the local player again and is no longer ready.
        Assert.Same(roomPlayer.netIdentity, NetworkClient.localPlayer);
        Assert.False(roomPlayer.readyToBegin);

        // The second game gets its start event too, once: one boat marker on the compass.
        started = false;
        Game.Do("click Ready", "seconds 3");
        Assert.True(started);
        // Every TMP_Text in the scene is counted, so a marker left over from the first game would
        // also fail this check.
        Assert.Single(UnityEngine.Object.FindObjectsByType<TMPro.TMP_Text>(FindObjectsSortMode.None), t => t.text == "Marker");
        // Tab opens the inventory once: the first game's HUD took its handlers with it.
        int opened = 0;
        // The handler counts only InventaireUI actions, so a handler left over from the first game
        // that also fired would push the count above 1.
        GameEventsManager.instance.miscEvents.onGameButtonAction += a => opened += a == GameEventsManager.ActionOn.InventaireUI ? 1 : 0;
        Game.Do("press tab", "frames 1");
        Assert.Equal(1, opened);
        NetworkClient.localPlayer.GetComponent<Player>().CmdDie();
        Game.Do("frames 2", "click QuitGameButton", "frames 2");
        Assert.Equal(Scenes.MainMenu, Scene);
        // Quitting from the game-over panel shuts down both the server and the client.
        Assert.False(NetworkServer.active || NetworkClient.active);

        // Hosting again, the room has one player: the last server's went with it.
        Game.Do(Game.HostFromTheMenu);
        Assert.Single(UnityEngine.Object.FindObjectsByType<LobbyRoomPlayer>(FindObjectsSortMode.None));
    }

    [Fact]
    public void AServerOfThisProcessIsFoundAndJoined()
    {
        Game.Start(Scenes.MainMenu);
        // The address reaches no server, so the connection fails and the error panel must mention
        // a refusal.
        Game.Do("click JoinButton", "type AddressField nowhere.example", "click DirectConnectButton", "frames 2");
        Assert.True(Game.Shown("ConnectionError"));
        Assert.Contains("refused", Game.Find("ConnectionErrorText").GetComponent<TMPro.TMP_Text>().text);

        // The serve command starts a server named BlackPearl in this process; the join list shows
        // it with 0 of 4 players.
        Game.Do("click ConnectionErrorOk", "serve BlackPearl", "click JoinButton", "frames 3");
        Assert.Equal("BlackPearl", Game.Find("ServerName").GetComponent<TMPro.TMP_Text>().text);
        Assert.Equal("0/4", Game.Find("PlayerCount").GetComponent<TMPro.TMP_Text>().text);
        Game.Do("click JoinServerButton", "frames 4");
        Assert.Equal(Scenes.Room, Scene);
        Assert.True(NetworkClient.isConnected && NetworkClient.connection.isAuthenticated);
        Assert.Equal(SaveManager.Settings.playerName, ((LobbyRoomPlayer)NetworkClient.localPlayer.GetComponent<NetworkRoomPlayer>()).PlayerName);
    }

    [Fact]
    public void TheAuthenticatorRefusesEachBadRequestWithItsCode()
    {
        Game.Start(Scenes.MainMenu);
        Game.Do(Game.HostFromTheMenu);
        var host = SaveManager.Settings.playerName;
        // Only the last case has both a valid name and the right version. The host's own name
        // gives NAME_TAKEN, and 17 letters give NAME_TOO_LONG.
        var cases = new (string name, string version, LobbyAuthenticator.AuthCodes code)[]
        {
            ("Bob", "0.9", LobbyAuthenticator.AuthCodes.WRONG_VERSION),
            ("", Application.version, LobbyAuthenticator.AuthCodes.NAME_EMPTY),
            ("ABCDEFGHIJKLMNOPQ", Application.version, LobbyAuthenticator.AuthCodes.NAME_TOO_LONG),
            ("Bob!", Application.version, LobbyAuthenticator.AuthCodes.NAME_NOT_ALNUM),
            (host, Application.version, LobbyAuthenticator.AuthCodes.NAME_TAKEN),
            ("Bob", Application.version, LobbyAuthenticator.AuthCodes.SUCCESS),
        };
        foreach (var (name, version, code) in cases)
        {
            var answers = new List<LobbyAuthenticator.AuthCodes>();
            // A fresh raw client for each case, on the menu's port, so one refusal cannot affect
            // the next.
            var peer = RemoteClient.Connect(new Uri($"kcp://localhost:{MainMenuScene.Port}"));
            peer.RegisterHandler<LobbyAuthenticator.AuthResponseMessage>(msg => answers.Add(msg.code));
            peer.Send(new LobbyAuthenticator.AuthRequestMessage { authPlayerUsername = name, authGameVersion = version });
            Game.Do("seconds 1.5");
            Assert.Equal(new[] { code }, answers);
            // Refused peers end up disconnected; only the one answered SUCCESS stays connected.
            Assert.Equal(code == LobbyAuthenticator.AuthCodes.SUCCESS, peer.isConnected);
        }
        // Two slots remain: the host and Bob.
        Assert.Equal(2, LobbyRoomManager.singleton.roomSlots.Count);

        // The host kicks the one that got in.
        Game.Do("frames 2", "click REMOVE", "frames 2");
        Assert.Single(LobbyRoomManager.singleton.roomSlots);
        Assert.Single(NetworkServer.connections);
    }
}
