// Stand-in for the networking library's connections, NetworkServer and NetworkClient: one process, no sockets.
// Every message is packed by the writers into bytes, queued for the other side and read back by the readers;
// queues are emptied at the start and at the end of each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public enum ReplacePlayerOptions { KeepAuthority, KeepActive, Unspawn, Destroy }

    // The client end of a connection: the game's own client, or a stand-in remote one.
    internal interface IClientEnd
    {
        void Receive(byte[] message);
        void Disconnected();
    }

    public abstract class NetworkConnection
    {
        public int connectionId { get; internal set; }
        public bool isAuthenticated { get; set; }
        public object authenticationData { get; set; }
        public bool isReady { get; internal set; }
        public NetworkIdentity identity { get; internal set; }
        public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();
        /// <summary>
        /// Starts as localhost in this stub; the library takes a client's address from the
        /// transport.
        /// </summary>
        public string address { get; internal set; } = "localhost";

        public abstract void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage;
        public abstract void Disconnect();

        internal static byte[] Pack<T>(T message) where T : struct, NetworkMessage
        {
            var writer = new NetworkWriter();
            NetworkMessages.Pack(message, writer);
            return writer.ToArray();
        }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        internal readonly IClientEnd client;
        internal bool disconnected;

        internal NetworkConnectionToClient(int id, IClientEnd client)
        {
            connectionId = id;
            this.client = client;
        }

        /// <summary>
        /// The message goes straight into the client's queue, and channelId is ignored; the library
        /// batches messages per channel before the transport sends them.
        /// </summary>
        public override void Send<T>(T message, int channelId = 0)
        {
            if (!disconnected) client.Receive(Pack(message));
        }

        public override void Disconnect() => NetworkServer.RemoveConnection(this);
        public override string ToString() => $"connection({connectionId})";
    }

    public class NetworkConnectionToServer : NetworkConnection
    {
        internal NetworkConnectionToClient serverSide;
        public override void Send<T>(T message, int channelId = 0) => NetworkServer.Receive(serverSide, Pack(message));
        public override void Disconnect() => NetworkClient.Disconnect();
    }

    public static class NetworkServer
    {
        public static bool active { get; private set; }
        public static bool activeHost => localConnection != null;
        public static int maxConnections;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static NetworkConnectionToClient localConnection { get; private set; }
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        public static bool isLoadingScene;

        static readonly Dictionary<ushort, (Action<NetworkConnectionToClient, NetworkReader> handle, bool auth)> handlers = new Dictionary<ushort, (Action<NetworkConnectionToClient, NetworkReader>, bool)>();
        static readonly Queue<(NetworkConnectionToClient conn, byte[] data)> inbox = new Queue<(NetworkConnectionToClient, byte[])>();
        static uint nextNetId = 1;
        static int nextConnectionId = 1;
        internal static int port = -1;

        static NetworkServer()
        {
            Engine.BeforeFrame += Pump;
            Engine.AfterFrame += () => { Pump(); SyncVars(); Pump(); };
        }

        /// <summary>
        /// No transport is started here, unlike the library's Listen; only maxConnections, the
        /// active flag, the port and the ready and add-player handlers are set.
        /// </summary>
        public static void Listen(int maxConns)
        {
            maxConnections = maxConns;
            active = true;
            port = Transport.active is InProcessTransport t ? t.port : 0;
            RegisterHandler<ReadyMessage>((conn, _) => NetworkManager.singleton?.OnServerReady(conn));
            RegisterHandler<AddPlayerMessage>((conn, _) => NetworkManager.singleton?.OnServerAddPlayer(conn));
        }

        public static void Shutdown()
        {
            foreach (var conn in connections.Values.ToArray()) RemoveConnection(conn);
            // What the server spawned goes with it, as the library destroys it on stopping.
            foreach (var identity in spawned.Values.ToArray())
                if (identity != null) Destroy(identity.gameObject);
            spawned.Clear();
            handlers.Clear();
            inbox.Clear();
            active = false;
            localConnection = null;
            port = -1;
        }

        // ---- connections
        internal static NetworkConnectionToClient Accept(IClientEnd client, bool local)
        {
            // No count is checked against maxConnections here; the library disconnects a new
            // connection once the server is full.
            var conn = new NetworkConnectionToClient(local ? 0 : nextConnectionId++, client);
            if (local) localConnection = conn;
            connections[conn.connectionId] = conn;
            NetworkManager.singleton?.OnFirstClient();
            NetworkManager.singleton?.OnServerConnectInternal(conn);
            return conn;
        }

        internal static void RemoveConnection(NetworkConnectionToClient conn)
        {
            if (conn.disconnected) return;
            conn.disconnected = true;
            connections.Remove(conn.connectionId);
            if (conn == localConnection) localConnection = null;
            NetworkManager.singleton?.OnServerDisconnect(conn);
            conn.client.Disconnected();
        }

        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            foreach (var identity in conn.owned.ToArray())
                if (identity != null) Destroy(identity.gameObject);
            if (conn.identity != null) Destroy(conn.identity.gameObject);
            conn.identity = null;
        }

        // ---- messages
        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
            => handlers[NetworkMessages.GetId<T>()] = ((conn, reader) => handler(conn, reader.Read<T>()), requireAuthentication);
        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(NetworkMessages.GetId<T>());

        public static void SendToAll<T>(T message, int channelId = 0, bool sendToReadyOnly = false) where T : struct, NetworkMessage
        {
            foreach (var conn in connections.Values.ToArray())
                if (!sendToReadyOnly || conn.isReady) conn.Send(message);
        }
        public static void SendToReady<T>(T message, int channelId = 0) where T : struct, NetworkMessage => SendToAll(message, channelId, true);

        /// <summary>
        /// The identity is ignored here, so every ready connection gets the message; the library
        /// sends it only to that object's observers.
        /// </summary>
        internal static void SendToObservers<T>(NetworkIdentity identity, T message) where T : struct, NetworkMessage => SendToReady(message);

        internal static void Receive(NetworkConnectionToClient conn, byte[] data) => inbox.Enqueue((conn, data));

        // Empties the queues of both sides until nothing more arrives.
        internal static void Pump()
        {
            for (int round = 0; round < 100; round++)
            {
                // Messages wait while the server loads a scene, as the library does.
                bool any = inbox.Count > 0 && !isLoadingScene;
                while (inbox.Count > 0 && !isLoadingScene)
                {
                    var (conn, data) = inbox.Dequeue();
                    if (!conn.disconnected) Handle(conn, data);
                }
                any |= NetworkClient.Pump();
                any |= RemoteClient.PumpAll();
                if (!any) return;
            }
        }

        static void Handle(NetworkConnectionToClient conn, byte[] data)
        {
            var reader = new NetworkReader(data);
            if (!NetworkMessages.UnpackId(reader, out ushort id)) return;
            if (!handlers.TryGetValue(id, out var h)) { Debug.LogWarning($"Unknown message id: {id} from {conn}"); return; }
            if (h.auth && !conn.isAuthenticated) { Debug.LogWarning($"Disconnecting {conn}: a message that needs authentication came first."); conn.Disconnect(); return; }
            try { h.handle(conn, reader); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- spawning
        public static void Spawn(GameObject obj, GameObject ownerPlayer) => Spawn(obj, ownerPlayer.GetComponent<NetworkIdentity>().connectionToClient);
        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            if (!active) { Debug.LogError("NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null) { Debug.LogError($"Spawn: {obj.name} has no NetworkIdentity."); return; }
            // An object that already has a netId is skipped silently; the library logs a warning
            // that it was already spawned.
            if (identity.netId != 0) return;
            if (!obj.activeSelf) obj.SetActive(true);
            identity.netId = nextNetId++;
            spawned[identity.netId] = identity;
            identity.isServer = true;
            identity.connectionToClient = ownerConnection;
            ownerConnection?.owned.Add(identity);
            foreach (var b in identity.NetworkBehaviours) b.CaptureSyncVars();
            identity.ForEach(b => b.OnStartServer());
            // The spawn goes to every ready connection, not only to the observers that the
            // library's interest management picks.
            foreach (var conn in connections.Values.ToArray())
                if (conn.isReady) SendSpawn(conn, identity);
            Pump(); // the spawn reaches the clients before any RPC that follows it, as the library orders them
        }

        static void SendSpawn(NetworkConnectionToClient conn, NetworkIdentity identity)
        {
            var payload = new NetworkWriter();
            foreach (var b in identity.NetworkBehaviours) b.SerializeAll(payload);
            var flags = SpawnFlags.None;
            if (identity.connectionToClient == conn) flags |= SpawnFlags.isOwner;
            if (conn.identity == identity) flags |= SpawnFlags.isLocalPlayer;
            var t = identity.transform;
            conn.Send(new SpawnMessage { netId = identity.netId, spawnFlags = flags, assetId = identity.assetId, position = t.localPosition, rotation = t.localRotation, scale = t.localScale, payload = payload.ToArraySegment() });
        }

        /// <summary>Spawns the networked objects of the loaded scenes that aren't spawned yet.</summary>
        public static bool SpawnObjects()
        {
            if (!active) return false;
            foreach (var identity in UnityEngine.Object.FindObjectsByType<NetworkIdentity>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (identity.netId == 0 && identity.transform.parent?.GetComponentInParent<NetworkIdentity>(true) == null) Spawn(identity.gameObject);
            return true;
        }

        public static void UnSpawn(GameObject obj) => Unspawn(obj, false);
        public static void Destroy(GameObject obj) => Unspawn(obj, true);

        static void Unspawn(GameObject obj, bool destroy)
        {
            var identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity != null && identity.netId != 0)
            {
                // The destroy message goes to every connection, ready or not; the library sends it
                // to the object's observers.
                SendToAll(new ObjectDestroyMessage { netId = identity.netId });
                Stop(identity);
                spawned.Remove(identity.netId);
                identity.connectionToClient?.owned.Remove(identity);
                identity.netId = 0;
            }
            if (destroy && obj != null) UnityEngine.Object.Destroy(obj);
        }

        // What the engine destroys with its scene leaves the server too.
        internal static void Forget(NetworkIdentity identity)
        {
            if (!spawned.Remove(identity.netId)) return;
            identity.connectionToClient?.owned.Remove(identity);
            identity.ForEach(b => b.OnStopServer());
            identity.isServer = false;
        }

        static void Stop(NetworkIdentity identity)
        {
            if (identity.isClient) NetworkClient.Forget(identity);
            if (identity.isServer) identity.ForEach(b => b.OnStopServer());
            identity.isServer = false;
        }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            var identity = player.GetComponent<NetworkIdentity>();
            if (identity == null || conn.identity != null) return false;
            conn.identity = identity;
            identity.connectionToClient = conn;
            SetClientReady(conn);
            if (identity.netId == 0) Spawn(player, conn);
            else SendSpawn(conn, identity);
            return true;
        }

        public static bool ReplacePlayerForConnection(NetworkConnectionToClient conn, GameObject player, ReplacePlayerOptions options = ReplacePlayerOptions.KeepAuthority)
        {
            var identity = player.GetComponent<NetworkIdentity>();
            if (identity == null) return false;
            var previous = conn.identity;
            conn.identity = identity;
            identity.connectionToClient = conn;
            conn.owned.Add(identity);
            if (identity.netId == 0) Spawn(player, conn);
            else if (conn.isReady) conn.Send(new ChangeOwnerMessage { netId = identity.netId, spawnFlags = SpawnFlags.isOwner | SpawnFlags.isLocalPlayer });
            if (previous == null || previous == identity) return true;
            if (conn.isReady) conn.Send(new ChangeOwnerMessage { netId = previous.netId, spawnFlags = options == ReplacePlayerOptions.KeepAuthority ? SpawnFlags.isOwner : SpawnFlags.None });
            switch (options)
            {
                case ReplacePlayerOptions.KeepActive: conn.owned.Remove(previous); break;
                case ReplacePlayerOptions.Unspawn: UnSpawn(previous.gameObject); break;
                case ReplacePlayerOptions.Destroy: Destroy(previous.gameObject); break;
            }
            return true;
        }

        public static void SetClientReady(NetworkConnectionToClient conn)
        {
            if (conn.isReady) return;
            conn.isReady = true;
            foreach (var identity in spawned.Values.ToArray())
                if (identity != null) SendSpawn(conn, identity);
        }

        public static void SetAllClientsNotReady()
        {
            foreach (var conn in connections.Values)
            {
                conn.isReady = false;
                conn.Send(new NotReadyMessage());
            }
        }

        /// <summary>
        /// Changed SyncVars are sent at the end of every frame in this stub; the library waits for
        /// each behaviour's syncInterval.
        /// </summary>
        static void SyncVars()
        {
            if (!active) return;
            foreach (var identity in spawned.Values.ToArray())
                if (identity != null)
                    foreach (var b in identity.NetworkBehaviours) b.SendChangedSyncVars();
        }
    }

    public static class NetworkClient
    {
        public static NetworkConnection connection { get; private set; }
        public static bool active => connection != null;
        public static bool isConnected => connection != null && connected;
        public static bool ready { get; internal set; }
        public static NetworkIdentity localPlayer { get; internal set; }
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        static bool connected, addPlayerSent;
        static readonly Dictionary<ushort, (Action<NetworkReader> handle, bool auth)> handlers = new Dictionary<ushort, (Action<NetworkReader>, bool)>();
        static readonly Queue<byte[]> inbox = new Queue<byte[]>();
        static readonly LocalEnd end = new LocalEnd();
        static string awaitingScene;

        sealed class LocalEnd : IClientEnd
        {
            public void Receive(byte[] message) => inbox.Enqueue(message);
            public void Disconnected() => OnDisconnected();
        }

        /// <summary>Connects to the server of this process, if one listens at that address; otherwise fails as a refused connection.</summary>
        public static void Connect(Uri uri)
        {
            var toServer = new NetworkConnectionToServer();
            connection = toServer;
            RegisterInternalHandlers();
            if (!InProcessTransport.Reaches(uri))
            {
                Transport.active?.OnClientError?.Invoke(TransportError.Refused, $"Connection to {uri.Host}:{uri.Port} was refused.");
                OnDisconnected();
                return;
            }
            Attach(toServer, false);
        }

        public static void ConnectHost()
        {
            var toServer = new NetworkConnectionToServer();
            connection = toServer;
            RegisterInternalHandlers();
            Attach(toServer, true);
        }

        static void Attach(NetworkConnectionToServer toServer, bool local)
        {
            connected = true;
            toServer.serverSide = NetworkServer.Accept(end, local);
            NetworkManager.singleton?.OnClientConnectInternal();
        }

        static void RegisterInternalHandlers()
        {
            RegisterHandler<NotReadyMessage>(_ => ready = false, false);
            RegisterHandler<SceneMessage>(msg =>
            {
                NetworkManager.singleton?.OnClientChangeScene(msg.sceneName, msg.sceneOperation, msg.customHandling);
                awaitingScene = msg.sceneName;
            }, false);
            RegisterHandler<SpawnMessage>(OnSpawn);
            RegisterHandler<ChangeOwnerMessage>(OnChangeOwner);
            RegisterHandler<ObjectDestroyMessage>(msg =>
            {
                if (spawned.TryGetValue(msg.netId, out var identity) && identity != null) Forget(identity);
                spawned.Remove(msg.netId);
            });
            RegisterHandler<EntityStateMessage>(msg =>
            {
                if (!spawned.TryGetValue(msg.netId, out var identity) || identity == null) return;
                var reader = new NetworkReader(msg.payload);
                var behaviour = identity.NetworkBehaviours[reader.ReadByte()];
                int field = reader.ReadByte();
                behaviour.ApplySyncVar(field, new NetworkReader(reader.ReadArraySegmentAndSize()));
            });
        }

        static void OnSpawn(SpawnMessage msg)
        {
            // The client side reuses the server's own object for the netId instead of
            // instantiating a prefab by assetId or finding a scene object, as the library's client
            // does; a netId that the server no longer holds is dropped.
            var identity = NetworkServer.spawned.TryGetValue(msg.netId, out var found) ? found : null;
            if (identity == null) return;
            bool fresh = !spawned.ContainsKey(msg.netId);
            spawned[msg.netId] = identity;
            var reader = new NetworkReader(msg.payload);
            foreach (var b in identity.NetworkBehaviours) b.DeserializeAll(reader);
            if (fresh)
            {
                identity.isClient = true;
                identity.ForEach(b => b.OnStartClient());
            }
            OnChangeOwner(new ChangeOwnerMessage { netId = msg.netId, spawnFlags = msg.spawnFlags });
        }

        static void OnChangeOwner(ChangeOwnerMessage msg)
        {
            if (!spawned.TryGetValue(msg.netId, out var identity) || identity == null) return;
            bool owner = (msg.spawnFlags & SpawnFlags.isOwner) != 0;
            bool local = (msg.spawnFlags & SpawnFlags.isLocalPlayer) != 0;
            if (owner != identity.isOwned)
            {
                identity.isOwned = owner;
                identity.ForEach(b => { if (owner) b.OnStartAuthority(); else b.OnStopAuthority(); });
            }
            if (local && localPlayer != identity)
            {
                var previous = localPlayer;
                localPlayer = identity;
                previous?.ForEach(b => b.OnStopLocalPlayer());
                identity.ForEach(b => b.OnStartLocalPlayer());
            }
            else if (!local && localPlayer == identity) localPlayer = null;
        }

        internal static void Forget(NetworkIdentity identity)
        {
            if (!identity.isClient) return;
            identity.ForEach(b => b.OnStopClient());
            identity.isClient = false;
            identity.isOwned = false;
            spawned.Remove(identity.netId);
            if (localPlayer == identity) localPlayer = null;
        }

        public static void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
        {
            if (isConnected) connection.Send(message);
            else Debug.LogError("NetworkClient.Send: not connected.");
        }

        /// <summary>
        /// A handler for an id that is already registered is replaced silently; the library logs a
        /// warning when it replaces one.
        /// </summary>
        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
            => handlers[NetworkMessages.GetId<T>()] = (reader => handler(reader.Read<T>()), requireAuthentication);
        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(NetworkMessages.GetId<T>());

        public static bool Ready()
        {
            // A second call returns false silently; the library logs an error that Ready shouldn't
            // be called twice.
            if (!isConnected || ready) return false;
            ready = true;
            connection.isReady = true;
            Send(new ReadyMessage());
            return true;
        }

        public static bool AddPlayer()
        {
            // Each refusal here is silent, where the library logs an error. Once an AddPlayer has
            // been sent, later calls also return false until Shutdown, a latch the library doesn't
            // keep.
            if (!ready || addPlayerSent || localPlayer != null) return false;
            addPlayerSent = true;
            Send(new AddPlayerMessage());
            return true;
        }

        internal static bool Pump()
        {
            bool any = inbox.Count > 0;
            while (inbox.Count > 0 && connection != null)
            {
                var reader = new NetworkReader(inbox.Dequeue());
                if (!NetworkMessages.UnpackId(reader, out ushort id)) continue;
                if (!handlers.TryGetValue(id, out var h)) { Debug.LogWarning($"NetworkClient: unknown message id {id}"); continue; }
                // A message that needs authentication is dropped silently before the client
                // authenticates; the library logs a warning and disconnects.
                if (h.auth && !connection.isAuthenticated) continue;
                try { h.handle(reader); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (awaitingScene != null && connection != null && SceneManager.GetActiveScene().name == awaitingScene && !NetworkServer.isLoadingScene)
            {
                awaitingScene = null;
                any = true;
                NetworkManager.singleton?.OnClientSceneChanged();
            }
            return any;
        }

        public static void Disconnect()
        {
            if (connection is NetworkConnectionToServer c && c.serverSide != null) NetworkServer.RemoveConnection(c.serverSide);
            else OnDisconnected();
        }

        static void OnDisconnected()
        {
            if (connection == null) return;
            connected = false;
            NetworkManager.singleton?.OnClientDisconnectInternal();
        }

        public static void Shutdown()
        {
            // Client objects are only stopped here, not destroyed; the library's Shutdown destroys
            // the spawned client objects.
            foreach (var identity in spawned.Values.ToArray())
                if (identity != null) Forget(identity);
            spawned.Clear();
            handlers.Clear();
            inbox.Clear();
            connection = null;
            connected = ready = addPlayerSent = false;
            localPlayer = null;
            awaitingScene = null;
        }
    }
}
