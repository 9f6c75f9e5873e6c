using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class LobbyRoomManager : NetworkRoomManager
{
    /// <summary>
    /// Hides the base singleton. The cast throws InvalidCastException if the active NetworkManager
    /// is not a LobbyRoomManager.
    /// </summary>
    new public static LobbyRoomManager singleton
    {
        get
        {
            return (LobbyRoomManager)NetworkManager.singleton;
        }
    }
    public LobbyAuthenticator lobbyAuthenticator
    {
        get
        {
            return (LobbyAuthenticator)authenticator;
        }
    }

    /// <summary>
    /// Says whether we have started the gameplay scene or not
    /// </summary>
    public bool HasGameStarted { get; private set; }

    /// <summary>
    /// Called when game starts, invoked after players were moved to the first game scene
    /// </summary>
    public Action onGameStartEvent;

    [SerializeField] GameObject loadingScreenPrefab;
    GameObject loadingScreen;

    // OVERRIDES -----------------------

    /// <summary>
    /// This is called on the server when the server is started - including when a host is started.
    /// </summary>
    public override void OnRoomStartServer()
    {
        // Server side of LoadingCompleteMessage; true means only authenticated connections reach
        // the handler.
        NetworkServer.RegisterHandler<LoadingCompleteMessage>(OnLoadingFinished, true);
    }

    /// <summary>
    /// This is called on the server when the server is stopped - including when a host is stopped.
    /// </summary>
    public override void OnRoomStopServer()
    {
    }

    /// <summary>
    /// This is called on the host when the host is started.
    /// </summary>
    public override void OnRoomStartHost()
    {
    }

    /// <summary>
    /// This is called on the host when the host is stopped.
    /// </summary>
    public override void OnRoomStopHost()
    {
    }

    /// <summary>
    /// This is called on the server when a new client connects to the server.
    /// </summary>
    /// <param name="conn">The new connection.</param>
    public override void OnRoomServerConnect(NetworkConnectionToClient conn) { }

    /// <summary>
    /// This is called on the server when a client disconnects.
    /// </summary>
    /// <param name="conn">The connection that disconnected.</param>
    public override void OnRoomServerDisconnect(NetworkConnectionToClient conn)
    {
    }

    /// <summary>
    /// This is called on the server when a networked scene finishes loading.
    /// </summary>
    /// <param name="sceneName">Name of the new scene.</param>
    public override void OnRoomServerSceneChanged(string sceneName)
    {
        // Back in the room, the next game gets its start event again.
        if (sceneName == RoomScene) HasGameStarted = false;
    }

    /// <summary>
    /// Called on the server when a new RoomPlayer is created.
    /// </summary>
    /// <param name="conn">The connection of the player</param>
    /// <returns>A new RoomPlayer object.</returns>
    public override GameObject OnRoomServerCreateRoomPlayer(NetworkConnectionToClient conn)
    {
        return base.OnRoomServerCreateRoomPlayer(conn);
    }
    /// <summary>
    /// Called on the server when a new GamePlayer is created.
    /// </summary>
    /// <param name="conn">The connection of the player</param>
    /// <param name="roomPlayer">The room player object.</param>
    /// <returns>A new GamePlayer object.</returns>
    public override GameObject OnRoomServerCreateGamePlayer(NetworkConnectionToClient conn, GameObject roomPlayer)
    {
        return base.OnRoomServerCreateGamePlayer(conn, roomPlayer);
    }

    /// <summary>
    /// Called on the server when a RoomPlayer is entering the room
    /// </summary>
    /// <param name="conn">The connection the RoomPlayer</param>
    /// <remarks>the connection will have the RoomPlayer as the clientAuthorityOwner</remarks>
    public override void OnRoomServerAddPlayer(NetworkConnectionToClient conn)
    {
        base.OnRoomServerAddPlayer(conn);
    }

    /// <summary>
    /// Counts game players placed in the gameplay scene since the last start; reset once the start
    /// event has fired.
    /// </summary>
    int playersLoadedInGameScene = 0;
    /// <summary>
    /// Called just after GamePlayer object is instantiated and just before it replaces RoomPlayer object.
    /// This is the ideal point to pass any data like player name, credentials, tokens, colors, etc.
    /// into the GamePlayer object as it is about to enter the Global scene.
    /// </summary>
    /// <param name="conn">The connection of the player</param>
    /// <param name="roomPlayer">The room player object.</param>
    /// <param name="gamePlayer">The game player object.</param>
    /// <returns>False to not allow this player to replace the room player.</returns>
    public override bool OnRoomServerSceneLoadedForPlayer(NetworkConnectionToClient conn, GameObject roomPlayer, GameObject gamePlayer)
    {
        // Each call is one player. When the count equals numPlayers the start is scheduled; with 3
        // players, the third call starts the coroutine.
        playersLoadedInGameScene++;

        // If all players loaded, start game
        if (playersLoadedInGameScene == numPlayers)
        {
            Debug.LogWarning("All players loaded in game scene, starting game.");
            StartCoroutine(InvokeStartEvent());
        }

        return base.OnRoomServerSceneLoadedForPlayer(conn, roomPlayer, gamePlayer);
    }

    /// <summary>
    /// Invokes the game start event after a short delay, unless the game has already started.
    /// </summary>
    IEnumerator InvokeStartEvent()
    {
        // Checked before the delay. HasGameStarted is set only after the wait below and is cleared
        // again when the server returns to the room scene.
        if (HasGameStarted)
        {
            yield break;
        }

        // Small delay before notifying listeners
        yield return new WaitForSeconds(2.0f);

        // Listeners run on the server, since this coroutine is started from a server callback.
        if (onGameStartEvent != null)
        {
            onGameStartEvent.Invoke();
        }

        // Reset this variable so on scene change we call this method again
        playersLoadedInGameScene = 0;

        HasGameStarted = true;
    }

    public override void ReadyStatusChanged()
    {
        base.ReadyStatusChanged();
    }

    /// <summary>
    /// This is called on the server when all the players in the room are ready.
    /// <para>The default implementation of this function uses ServerChangeScene() to switch to the game players scene. By implementing this callback you can customize what happens when all the players in the room are ready, such as adding a countdown or a confirmation for a group leader.</para>
    /// </summary>
    public override void OnRoomServerPlayersReady()
    {
        // calling the base method calls ServerChangeScene as soon as all players are in Ready state.
        base.OnRoomServerPlayersReady();
    }

    public override void OnRoomServerPlayersNotReady()
    {		
    }

    /// <summary>
    /// This is called on the client when it enters the room.
    /// </summary>
    public override void OnRoomClientEnter()
    {
    }

    /// <summary>
    /// This is called on the client when it exits the room.
    /// </summary>
    public override void OnRoomClientExit()
    {
    }

    /// <summary>
    /// This is called on the client when it connects to a server.
    /// </summary>
    public override void OnRoomClientConnect()
    {
    }

    /// <summary>
    /// Called on clients when disconnected from a server.
    /// <para>This is called on the client when it disconnects from the server. Override this function to decide what happens when the client disconnects.</para>
    /// </summary>
    public override void OnRoomClientDisconnect()
    {
        Debug.Log("A client disconnected");
    }

    /// <summary>
    /// This is called on the client when the client starts.
    /// </summary>
    public override void OnRoomStartClient()
    {
        // Client side of the same message; the overload taking only the message is the client one.
        NetworkClient.RegisterHandler<LoadingCompleteMessage>(OnLoadingFinished, true);
    }

    /// <summary>
    /// This is called on the client when the client stops.
    /// </summary>
    public override void OnRoomStopClient()
    {
    }

    public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling)
    {
        base.OnClientChangeScene(newSceneName, sceneOperation, customHandling);

        // Compared case-insensitively, so a scene name differing only in capitalization still
        // matches.
        if (string.Equals(newSceneName, GameplayScene, StringComparison.OrdinalIgnoreCase))
        {
            if (loadingScreenPrefab != null)
            {
                // Created once and kept across scene loads. Later entries into the gameplay scene
                // reuse it unless OnLoadingFinished has destroyed it.
                if (loadingScreen == null)
                {
                    loadingScreen = Instantiate(loadingScreenPrefab);

                    DontDestroyOnLoad(loadingScreen);
                }

                Debug.Log("Start loading screen");
                loadingScreen.SetActive(true);
            }
        }
    }

    public override void OnRoomClientSceneChanged()
    {
    }

    #region Custom Network Logic


    public void NotifyOnLoadingFinished()
    {
        // Server broadcast to every client; each client then removes its loading screen.
        NetworkServer.SendToAll(new LoadingCompleteMessage());
    }
    /// <summary>
    /// Server overload; it only logs.
    /// </summary>
    public void OnLoadingFinished(NetworkConnectionToClient conn, LoadingCompleteMessage message)
    {
        Debug.Log("Server called OnLoadingFinished");
    }

    public void OnLoadingFinished(LoadingCompleteMessage message)
    {
        if (loadingScreen != null)
        {
            Debug.Log("[Client] Finished loading screen");
            // A destroyed object compares equal to null, so the next gameplay load instantiates a
            // fresh screen.
            Destroy(loadingScreen);
        }
    }

    #endregion

    public override void OnGUI()
    {
        base.OnGUI();
    }
}
