using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Debug IMGUI panel for finding LAN lobbies, hosting one, or joining by a typed IP address.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(LobbyDiscovery))]
public class LobbyDiscoveryDebugHUD : MonoBehaviour
{
    [HideInInspector]
    public LobbyDiscovery networkDiscovery;
    /// <summary>
    /// Keyed by serverId, so repeated replies from one server overwrite its entry instead of
    /// listing it twice.
    /// </summary>
    readonly Dictionary<long, DiscoveryResponse> discoveredServers = new Dictionary<long, DiscoveryResponse>();
    Vector2 scrollViewPos = Vector2.zero;
    string playerName = "Player";
    string ipAddress = "localhost";

    void Start()
    {
        networkDiscovery = GetComponent<LobbyDiscovery>();
        // The saved name is only the default and stays editable in the text field.
        playerName = SaveManager.Settings.playerName;
    }
    void OnGUI()
    {
        // Nothing to show without a NetworkManager
        if (NetworkManager.singleton == null)
        {
            return;
        }

        // Only show GUI if we have not connected to a server yet
        if (!NetworkClient.isConnected && !NetworkServer.active && !NetworkClient.active)
        {
            DrawGUI();
        }
    }

    void DrawGUI()
    {
        //LOBBY CREATION--------------
        GUILayout.BeginArea(new Rect(10, 10, 200, 500));
        playerName = GUILayout.TextField(playerName);

        GUILayout.BeginHorizontal();

        if (GUILayout.Button("Find Servers"))
        {
            // Cleared so that servers which stopped answering drop off the list.
            discoveredServers.Clear();
            networkDiscovery.StartDiscovery();
        }

        // LAN Host
        if (GUILayout.Button("Start Host"))
        {
            // Auth data must be set before StartHost so the host's own connection authenticates
            // with the typed name.
            GetComponent<LobbyAuthenticator>().authData = new LobbyAuthenticator.PlayerAuthData(playerName);
            discoveredServers.Clear();
            NetworkManager.singleton.StartHost();

            // Note - Because of the Issue #3288 in mirror the client has to be connected in order to advertise server.
            // Note - Because of the same issue we have to start the Host first and then need to advertise server manually.
            // https://github.com/vis2k/Mirror/issues/3288

            // Issue solved but we left this code here in case something goes wrong.
            networkDiscovery.AdvertiseServer();
        }

        GUILayout.EndHorizontal();

        GUILayout.Label($"Discovered Servers [{discoveredServers.Count}]:");

        // servers
        scrollViewPos = GUILayout.BeginScrollView(scrollViewPos);
        foreach (DiscoveryResponse info in discoveredServers.Values)
        {
            string nameString = string.Join(", ", info.players);
            if (GUILayout.Button($"IP: {info.EndPoint.Address}\nName: {info.serverName}\nPlayers: {nameString}"))
            {
                Connect(info);
            }
        }

        GUILayout.EndScrollView();
        GUILayout.EndArea();

        //IP CONNECTION
        GUILayout.BeginArea(new Rect(220, 10, 250, 200));
        ipAddress = GUILayout.TextField(ipAddress);
        if (GUILayout.Button("Connect"))
        {
            //Uri can not be created with default builder
            Uri uri = new Uri("kcp://" + ipAddress + ":27540");
            var response = new DiscoveryResponse();
            response.uri = uri;
            Debug.Log("Connecting to " + uri.ToString());
            Connect(response);
        }
        GUILayout.EndArea();
    }

    void StopButtons()
    {
        GUILayout.BeginArea(new Rect(10, 40, 100, 25));

        // stop host if host mode
        if (NetworkServer.active && NetworkClient.isConnected)
        {
            if (GUILayout.Button("Stop Host"))
            {
                NetworkManager.singleton.StopHost();
                networkDiscovery.StopDiscovery();
            }
        }
        // stop client if client-only
        else if (NetworkClient.isConnected)
        {
            if (GUILayout.Button("Stop Client"))
            {
                NetworkManager.singleton.StopClient();
                networkDiscovery.StopDiscovery();
            }
        }
        // stop server if server-only
        else if (NetworkServer.active)
        {
            if (GUILayout.Button("Stop Server"))
            {
                NetworkManager.singleton.StopServer();
                networkDiscovery.StopDiscovery();
            }
        }

        GUILayout.EndArea();
    }

    void Connect(DiscoveryResponse info)
    {
        // As with hosting, the name is set before StartClient. Discovery stops first so no more
        // broadcasts go out once joining.
        GetComponent<LobbyAuthenticator>().authData = new LobbyAuthenticator.PlayerAuthData(playerName);
        networkDiscovery.StopDiscovery();
        NetworkManager.singleton.StartClient(info.uri);
    }

    public void OnDiscoveredServer(DiscoveryResponse info)
    {
        // Note that you can check the versioning to decide if you can connect to the server or not using this method
        discoveredServers[info.serverId] = info;
    }
}
