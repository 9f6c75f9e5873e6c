// Stand-in for the networking library's NetworkManager, authenticator and transport: host, server and client
// modes in one process; the online and offline scenes; the authenticator hand-shake.
using System;
using System.Linq;
using System.Net;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public enum NetworkManagerMode { Offline, ServerOnly, ClientOnly, Host }
    public enum TransportError : byte { DnsResolve, Refused, Timeout, Congestion, InvalidReceive, InvalidSend, ConnectionClosed, Unexpected }

    public abstract class Transport : MonoBehaviour
    {
        public static Transport active;
        public Action<TransportError, string> OnClientError;
        public abstract Uri ServerUri();
    }

    // The transport of this process: a client reaches a server listening on the same port of this machine.
    public class InProcessTransport : Transport
    {
        public ushort port = 7777;

        public override Uri ServerUri() => new UriBuilder("kcp", "localhost", port).Uri;

        internal static bool Reaches(Uri uri)
        {
            if (!NetworkServer.active || NetworkServer.port != uri.Port) return false;
            return uri.Host == "localhost" || string.Equals(uri.Host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)
                   || IPAddress.TryParse(uri.Host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip);
        }
    }

    public abstract class NetworkAuthenticator : MonoBehaviour
    {
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnServerAuthenticate(NetworkConnectionToClient conn) { }
        public virtual void OnClientAuthenticate() { }

        protected void ServerAccept(NetworkConnectionToClient conn) => NetworkManager.singleton.OnServerAuthenticated(conn);
        protected void ServerReject(NetworkConnectionToClient conn) => conn.Disconnect();
        protected void ClientAccept() => NetworkManager.singleton.OnClientAuthenticated();
        protected void ClientReject()
        {
            if (NetworkClient.connection != null) NetworkClient.connection.isAuthenticated = false;
            NetworkClient.Disconnect();
        }
    }

    public static class Utils
    {
        /// <summary>
        /// Only the active scene's name is compared here, so a scene given by its path never
        /// matches. Mirror's Utils.IsSceneActive accepts either the path or the name.
        /// </summary>
        public static bool IsSceneActive(string scene) => SceneManager.GetActiveScene().name == scene;
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }
        public static string networkSceneName { get; protected set; } = "";

        public bool dontDestroyOnLoad = true;
        public string offlineScene = "";
        public string onlineScene = "";
        public Transport transport;
        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public NetworkAuthenticator authenticator;
        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;

        public NetworkManagerMode mode { get; private set; }
        public bool isNetworkActive => NetworkServer.active || NetworkClient.active;
        public int numPlayers => NetworkServer.connections.Values.Count(c => c.identity != null);
        bool stoppingClient;

        public virtual void Awake()
        {
            // A second manager always destroys itself here. Mirror does that only when
            // dontDestroyOnLoad is set; otherwise it replaces the singleton with the newer
            // manager.
            if (singleton != null && singleton != this)
            {
                Destroy(gameObject);
                return;
            }
            singleton = this;
            if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
            if (transport == null) transport = GetComponent<Transport>();
            if (authenticator == null) authenticator = GetComponent<NetworkAuthenticator>();
            Transport.active = transport;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public virtual void OnDestroy()
        {
            if (singleton != this) return;
            SceneManager.sceneLoaded -= OnSceneLoaded;
            singleton = null;
        }

        // ---- starting and stopping
        // A server started here while this process shows the offline scene stands for another machine's:
        // this process has one world, so the server's online scene loads when its first client joins.
        public void StartServer()
        {
            if (NetworkServer.active) return;
            mode = NetworkManagerMode.ServerOnly;
            SetupServer();
            // With the offline scene showing, this stub defers the online scene until the first
            // client joins. Mirror's StartServer loads the online scene at once through
            // ServerChangeScene, or spawns the scene objects when no scene change is needed.
            serverScenePending = Utils.IsSceneActive(offlineScene) && !string.IsNullOrWhiteSpace(onlineScene);
            if (serverScenePending) networkSceneName = onlineScene;
            else GoOnline();
        }
        bool serverScenePending;

        internal void OnFirstClient()
        {
            if (!serverScenePending) return;
            serverScenePending = false;
            ServerChangeScene(networkSceneName);
        }

        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active) return;
            mode = NetworkManagerMode.Host;
            SetupServer();
            OnStartHost();
            // The host's own client joins once the online scene is loaded.
            hostClientPending = GoOnline();
            if (!hostClientPending) StartHostClient();
        }

        void StartHostClient()
        {
            authenticator?.OnStartClient();
            OnStartClient();
            NetworkClient.ConnectHost();
        }
        bool hostClientPending;

        public void StartClient() => StartClient(new UriBuilder("kcp", networkAddress, (transport as InProcessTransport)?.port ?? 7777).Uri);
        public void StartClient(Uri uri)
        {
            if (NetworkClient.active) return;
            mode = NetworkManagerMode.ClientOnly;
            authenticator?.OnStartClient();
            OnStartClient();
            NetworkClient.Connect(uri);
        }

        void SetupServer()
        {
            authenticator?.OnStartServer();
            NetworkServer.Listen(maxConnections);
            OnStartServer();
        }

        // True when the online scene is being loaded.
        bool GoOnline()
        {
            if (!string.IsNullOrWhiteSpace(onlineScene) && !Utils.IsSceneActive(onlineScene) && onlineScene != offlineScene)
            {
                ServerChangeScene(onlineScene);
                return true;
            }
            NetworkServer.SpawnObjects();
            return false;
        }

        public void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            authenticator?.OnStopServer();
            OnStopServer();
            NetworkServer.Shutdown();
            mode = NetworkClient.active ? NetworkManagerMode.ClientOnly : NetworkManagerMode.Offline;
            networkSceneName = "";
            GoOffline();
        }

        public void StopClient()
        {
            if (!NetworkClient.active || stoppingClient) return;
            stoppingClient = true;
            try
            {
                if (NetworkClient.isConnected) NetworkClient.Disconnect();
                authenticator?.OnStopClient();
                OnStopClient();
                NetworkClient.Shutdown();
                // A client of a server of this process goes back to what it showed before joining.
                bool wasClientOnly = mode == NetworkManagerMode.ClientOnly;
                mode = NetworkServer.active ? NetworkManagerMode.ServerOnly : NetworkManagerMode.Offline;
                if (!wasClientOnly && NetworkServer.active) return;
                GoOffline();
                serverScenePending = NetworkServer.active && NetworkServer.connections.Count == 0;
            }
            finally { stoppingClient = false; }
        }

        void GoOffline()
        {
            if (!string.IsNullOrWhiteSpace(offlineScene) && !Utils.IsSceneActive(offlineScene)) SceneManager.LoadScene(offlineScene);
        }

        // ---- scenes
        public virtual void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrWhiteSpace(newSceneName)) return;
            NetworkServer.SetAllClientsNotReady();
            networkSceneName = newSceneName;
            OnServerChangeScene(newSceneName);
            NetworkServer.isLoadingScene = true;
            SceneManager.LoadSceneAsync(newSceneName);
            NetworkServer.SendToAll(new SceneMessage { sceneName = newSceneName });
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (!NetworkServer.active || !NetworkServer.isLoadingScene || scene.name != networkSceneName) return;
            NetworkServer.isLoadingScene = false;
            NetworkServer.SpawnObjects();
            OnServerSceneChanged(networkSceneName);
            if (!hostClientPending) return;
            hostClientPending = false;
            StartHostClient();
        }

        // ---- server side
        internal void OnServerConnectInternal(NetworkConnectionToClient conn)
        {
            if (authenticator != null) authenticator.OnServerAuthenticate(conn);
            else OnServerAuthenticated(conn);
        }

        internal void OnServerAuthenticated(NetworkConnectionToClient conn)
        {
            conn.isAuthenticated = true;
            if (!string.IsNullOrWhiteSpace(networkSceneName) && networkSceneName != offlineScene)
                conn.Send(new SceneMessage { sceneName = networkSceneName });
            OnServerConnect(conn);
        }

        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn) => NetworkServer.DestroyPlayerForConnection(conn);
        public virtual void OnServerReady(NetworkConnectionToClient conn) => NetworkServer.SetClientReady(conn);
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            // The player is always instantiated at the prefab's own position and rotation.
            // Mirror's OnServerAddPlayer places it at the next registered start position when
            // there is one.
            var player = Instantiate(playerPrefab);
            player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }
        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }

        // ---- client side
        internal void OnClientConnectInternal()
        {
            if (authenticator != null) authenticator.OnClientAuthenticate();
            else OnClientAuthenticated();
        }

        internal void OnClientAuthenticated()
        {
            NetworkClient.connection.isAuthenticated = true;
            OnClientConnect();
        }

        internal void OnClientDisconnectInternal()
        {
            if (mode == NetworkManagerMode.ServerOnly) return;
            OnClientDisconnect();
        }

        // The player is asked for once the server's scene is loaded here (OnClientSceneChanged).
        public virtual void OnClientConnect()
        {
            if (NetworkServer.isLoadingScene) return;
            NetworkClient.Ready();
            if (autoCreatePlayer) NetworkClient.AddPlayer();
        }
        public virtual void OnClientDisconnect()
        {
            if (mode == NetworkManagerMode.Offline) return;
            StopClient();
        }
        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }
        public virtual void OnClientSceneChanged()
        {
            if (!NetworkClient.isConnected || !NetworkClient.connection.isAuthenticated) return;
            NetworkClient.Ready();
            if (autoCreatePlayer) NetworkClient.AddPlayer();
        }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
    }
}
