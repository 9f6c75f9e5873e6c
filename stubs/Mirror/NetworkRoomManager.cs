// Stand-in for the networking library's room: room slots and ready states, the room and gameplay scenes,
// the room player swapped for the game player once the gameplay scene is loaded, and back.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public class NetworkRoomManager : NetworkManager
    {
        public struct PendingPlayer
        {
            public NetworkConnectionToClient conn;
            public GameObject roomPlayer;
        }

        public bool showRoomGUI = true;
        public int minPlayers = 1;
        public NetworkRoomPlayer roomPlayerPrefab;
        public string RoomScene;
        public string GameplayScene;
        public List<PendingPlayer> pendingPlayers = new List<PendingPlayer>();
        public List<NetworkRoomPlayer> roomSlots = new List<NetworkRoomPlayer>();
        public int clientIndex;

        bool playersReady;
        public bool allPlayersReady
        {
            get => playersReady;
            set
            {
                if (playersReady == value) return;
                playersReady = value;
                if (value) OnRoomServerPlayersReady();
                else OnRoomServerPlayersNotReady();
            }
        }

        public virtual void ReadyStatusChanged()
        {
            int current = roomSlots.Count(p => p != null);
            int ready = roomSlots.Count(p => p != null && p.readyToBegin);
            if (current == ready) CheckReadyToBegin();
            else allPlayersReady = false;
        }

        public void CheckReadyToBegin()
        {
            if (!Utils.IsSceneActive(RoomScene)) return;
            int ready = NetworkServer.connections.Values.Count(c => c.identity != null && c.identity.TryGetComponent(out NetworkRoomPlayer p) && p.readyToBegin);
            if (minPlayers <= 0 || ready >= minPlayers)
            {
                pendingPlayers.Clear();
                allPlayersReady = true;
            }
            else allPlayersReady = false;
        }

        public void RecalculateRoomPlayerIndices()
        {
            for (int i = 0; i < roomSlots.Count; i++) roomSlots[i].index = i;
        }

        void SceneLoadedForPlayer(NetworkConnectionToClient conn, GameObject roomPlayer)
        {
            if (Utils.IsSceneActive(RoomScene))
            {
                pendingPlayers.Add(new PendingPlayer { conn = conn, roomPlayer = roomPlayer });
                return;
            }
            // The default game player is instantiated here at the prefab's own position, while the
            // library places it at the transform from GetStartPosition when there is one.
            var gamePlayer = OnRoomServerCreateGamePlayer(conn, roomPlayer) ?? Instantiate(playerPrefab);
            if (!OnRoomServerSceneLoadedForPlayer(conn, roomPlayer, gamePlayer)) return;
            NetworkServer.ReplacePlayerForConnection(conn, gamePlayer, ReplacePlayerOptions.KeepActive);
        }

        internal void CallOnClientEnterRoom()
        {
            OnRoomClientEnter();
            foreach (var player in roomSlots.ToArray())
                if (player != null) player.OnClientEnterRoom();
        }

        void CallOnClientExitRoom()
        {
            OnRoomClientExit();
            foreach (var player in roomSlots.ToArray())
                if (player != null) player.OnClientExitRoom();
        }

        // ---- NetworkManager
        public override void ServerChangeScene(string newSceneName)
        {
            if (newSceneName == RoomScene)
            {
                foreach (var roomPlayer in roomSlots.ToArray())
                {
                    if (roomPlayer == null || roomPlayer.connectionToClient == null) continue;
                    roomPlayer.readyToBegin = false;
                    NetworkServer.ReplacePlayerForConnection(roomPlayer.connectionToClient, roomPlayer.gameObject);
                }
                allPlayersReady = false;
            }
            base.ServerChangeScene(newSceneName);
        }

        public override void OnServerConnect(NetworkConnectionToClient conn)
        {
            if (numPlayers >= maxConnections || !Utils.IsSceneActive(RoomScene))
            {
                conn.Disconnect();
                return;
            }
            base.OnServerConnect(conn);
            OnRoomServerConnect(conn);
        }

        public override void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            foreach (var identity in conn.owned.Append(conn.identity))
                if (identity != null && identity.TryGetComponent(out NetworkRoomPlayer roomPlayer)) roomSlots.Remove(roomPlayer);
            allPlayersReady = false;
            foreach (var player in roomSlots)
                if (player != null) player.readyToBegin = false;
            if (Utils.IsSceneActive(RoomScene)) RecalculateRoomPlayerIndices();
            OnRoomServerDisconnect(conn);
            base.OnServerDisconnect(conn);
        }

        public override void OnServerReady(NetworkConnectionToClient conn)
        {
            base.OnServerReady(conn);
            if (conn.identity != null && conn.identity.GetComponent<NetworkRoomPlayer>() != null) SceneLoadedForPlayer(conn, conn.identity.gameObject);
        }

        public override void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            clientIndex++;
            if (Utils.IsSceneActive(RoomScene))
            {
                allPlayersReady = false;
                var roomPlayer = OnRoomServerCreateRoomPlayer(conn) ?? Instantiate(roomPlayerPrefab.gameObject);
                NetworkServer.AddPlayerForConnection(conn, roomPlayer);
            }
            else OnRoomServerAddPlayer(conn);
        }

        public override void OnServerSceneChanged(string sceneName)
        {
            if (sceneName != RoomScene)
            {
                foreach (var pending in pendingPlayers.ToArray()) SceneLoadedForPlayer(pending.conn, pending.roomPlayer);
                pendingPlayers.Clear();
            }
            OnRoomServerSceneChanged(sceneName);
        }

        /// <summary>
        /// This stub starts without checking the scene names; the library logs an error and returns
        /// before OnRoomStartServer when RoomScene or GameplayScene is empty.
        /// </summary>
        public override void OnStartServer() => OnRoomStartServer();
        public override void OnStartHost() => OnRoomStartHost();
        public override void OnStopServer()
        {
            roomSlots.Clear();
            OnRoomStopServer();
        }
        public override void OnStopHost() => OnRoomStopHost();
        /// <summary>
        /// No prefab is registered here; the library's OnStartClient registers roomPlayerPrefab and
        /// playerPrefab with the client, or logs an error for each one that is missing.
        /// </summary>
        public override void OnStartClient() => OnRoomStartClient();
        public override void OnStopClient()
        {
            OnRoomStopClient();
            CallOnClientExitRoom();
            roomSlots.Clear();
        }
        public override void OnClientConnect()
        {
            OnRoomClientConnect();
            base.OnClientConnect();
        }
        public override void OnClientDisconnect()
        {
            OnRoomClientDisconnect();
            base.OnClientDisconnect();
        }
        public override void OnClientSceneChanged()
        {
            if (Utils.IsSceneActive(RoomScene))
            {
                if (NetworkClient.isConnected) CallOnClientEnterRoom();
            }
            else CallOnClientExitRoom();
            base.OnClientSceneChanged();
            OnRoomClientSceneChanged();
        }

        // ---- room callbacks
        public virtual void OnRoomStartHost() { }
        public virtual void OnRoomStopHost() { }
        public virtual void OnRoomStartServer() { }
        public virtual void OnRoomStopServer() { }
        public virtual void OnRoomServerConnect(NetworkConnectionToClient conn) { }
        public virtual void OnRoomServerDisconnect(NetworkConnectionToClient conn) { }
        public virtual void OnRoomServerSceneChanged(string sceneName) { }
        public virtual GameObject OnRoomServerCreateRoomPlayer(NetworkConnectionToClient conn) => null;
        public virtual GameObject OnRoomServerCreateGamePlayer(NetworkConnectionToClient conn, GameObject roomPlayer) => null;
        public virtual void OnRoomServerAddPlayer(NetworkConnectionToClient conn) => base.OnServerAddPlayer(conn);
        public virtual bool OnRoomServerSceneLoadedForPlayer(NetworkConnectionToClient conn, GameObject roomPlayer, GameObject gamePlayer) => true;
        public virtual void OnRoomServerPlayersReady() => ServerChangeScene(GameplayScene);
        public virtual void OnRoomServerPlayersNotReady() { }
        public virtual void OnRoomClientEnter() { }
        public virtual void OnRoomClientExit() { }
        public virtual void OnRoomClientConnect() { }
        public virtual void OnRoomClientDisconnect() { }
        public virtual void OnRoomStartClient() { }
        public virtual void OnRoomStopClient() { }
        public virtual void OnRoomClientSceneChanged() { }

        /// <summary>
        /// Only the return button is drawn here; the library also draws a players box while the
        /// room scene is active.
        /// </summary>
        public virtual void OnGUI()
        {
            if (!showRoomGUI) return;
            if (NetworkServer.active && Utils.IsSceneActive(GameplayScene))
            {
                GUILayout.BeginArea(new Rect(Screen.width - 150f, 10f, 140f, 30f));
                if (GUILayout.Button("Return to Room")) ServerChangeScene(RoomScene);
                GUILayout.EndArea();
            }
        }
    }

    public class NetworkRoomPlayer : NetworkBehaviour
    {
        public bool showRoomGUI = true;
        [SyncVar(hook = nameof(ReadyStateChanged))] public bool readyToBegin;
        [SyncVar(hook = nameof(IndexChanged))] public int index;

        public virtual void Start()
        {
            // Without a room manager this stub returns silently, where the library logs an error.
            if (!(NetworkManager.singleton is NetworkRoomManager room)) return;
            if (room.dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
            if (!room.roomSlots.Contains(this)) room.roomSlots.Add(this);
            if (NetworkServer.active) room.RecalculateRoomPlayerIndices();
            if (NetworkClient.active) room.CallOnClientEnterRoom();
        }

        public virtual void OnDisable()
        {
            if (NetworkManager.singleton is NetworkRoomManager room && !gameObject.activeInHierarchy) room.roomSlots.Remove(this);
        }

        [Command]
        public void CmdChangeReadyState(bool readyState)
        {
            readyToBegin = readyState;
            (NetworkManager.singleton as NetworkRoomManager)?.ReadyStatusChanged();
        }

        public virtual void IndexChanged(int oldIndex, int newIndex) { }
        public virtual void ReadyStateChanged(bool oldReadyState, bool newReadyState) { }
        public virtual void OnClientEnterRoom() { }
        public virtual void OnClientExitRoom() { }
        /// <summary>
        /// Draws nothing in this stub; the library's room player draws its ready state and, for the
        /// local player, a Ready or Cancel button.
        /// </summary>
        public virtual void OnGUI() { }
    }
}
