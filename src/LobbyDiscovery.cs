/*
 * Finds lobbies on the local network through Mirror's discovery broadcasts. A hosting server
 * answers each request with its room player names, the ship name of the current save, its server
 * id and its transport URI. A searching client records each answer by server id with a timestamp,
 * rewrites the URI host to the address the answer came from, and raises OnServerFound for every
 * answer, repeat pings included. While active discovery is on, Update drops lobbies that have sent
 * nothing for more than ten seconds and raises OnServerRemoved for each one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Mirror;
using Mirror.Discovery;
using UnityEngine;

public struct DiscoveryResponse : NetworkMessage
{
    /// <summary>
    /// Set only on the receiving side, from the endpoint the response arrived from.
    /// </summary>
    public IPEndPoint EndPoint { get; set; }
    
    public List<string> players;
    public string serverName;
    public long serverId;
    public Uri uri;
    internal long lastPingTime; // Allows for pings to remove a dead lobby
}

public class LobbyDiscovery : NetworkDiscoveryBase<DiscoveryRequest, DiscoveryResponse>
{
    [Tooltip("Invoked when a server has not sent a ping in a while.")]
    public ServerFoundUnityEvent<DiscoveryResponse> OnServerRemoved;
    
    /// <summary>
    /// Keyed by serverId, so repeated answers from one server overwrite its entry instead of adding
    /// new ones.
    /// </summary>
    Dictionary<long, DiscoveryResponse> discoveredLobbies = new Dictionary<long, DiscoveryResponse>();

    /// <summary>
    /// Timeout in seconds, compared against the millisecond age divided by 1000.
    /// </summary>
    readonly float LOBBY_TIMEOUT = 10f;
    
    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Example: a lobby last heard at 1000 ms and checked at 12000 ms is 11 s old, which is over
    /// 10, so it is removed.
    /// </summary>
    void Update()
    {
        if (enableActiveDiscovery == false)
            return;

        // Ids are collected first and removed afterwards, because removing from a Dictionary while
        // enumerating its Values throws.
        List<long> removalIds = new List<long>();

        foreach (DiscoveryResponse response in discoveredLobbies.Values)
        {
            // If none found in the amount of timeout, we remove
            if ((DateTimeOffset.Now.ToUnixTimeMilliseconds() - response.lastPingTime) / 1000f 
                > LOBBY_TIMEOUT)
            {
                removalIds.Add(response.serverId);
            }
        }

        foreach (long id in removalIds)
        {
            DiscoveryResponse removingResponse = discoveredLobbies[id];
            OnServerRemoved.Invoke(removingResponse);
            discoveredLobbies.Remove(id);
        }
    }

    protected override void ProcessClientRequest(DiscoveryRequest request, IPEndPoint endpoint)
    {
        base.ProcessClientRequest(request, endpoint);
    }

    /// <summary>
    /// Runs on the host for each discovery request; it needs LobbyRoomManager.singleton and casts
    /// each room slot to LobbyRoomPlayer.
    /// </summary>
    protected override DiscoveryResponse ProcessRequest(DiscoveryRequest request, IPEndPoint endpoint)
    {
        // Prepare data
        List<NetworkRoomPlayer> roomPlayers = LobbyRoomManager.singleton.roomSlots;
        List<string> playerUsernames = new List<string>();
        
        foreach (NetworkRoomPlayer rPlayer in roomPlayers)
        {
            playerUsernames.Add((rPlayer as LobbyRoomPlayer).PlayerName);
        }
        
        return new DiscoveryResponse
        {
            players = playerUsernames,
            serverName = SaveManager.CurrentSave == null ? "No Save" : SaveManager.CurrentSave.shipName,
            serverId = ServerId,
            uri = transport.ServerUri(),
        };
    }

    protected override DiscoveryRequest GetRequest() => new DiscoveryRequest();

    protected override void ProcessResponse(DiscoveryResponse response, IPEndPoint endpoint)
    {
        response.EndPoint = endpoint;

        // Swap out URL field's IP with latest endpoint single
        UriBuilder realUrl = new UriBuilder(response.uri)
        {
            Host = response.EndPoint.Address.ToString()
        };
        // The host advertises its own view of its address, so the host part is replaced by the
        // sender address the client actually saw; scheme and port are kept.
        response.uri = realUrl.Uri;

        // Refreshes the timestamp that Update uses to decide when this lobby has expired.
        response.lastPingTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        discoveredLobbies[response.serverId] = response;
        
        // Invoke whenever a new pingback comes to update the lobby data
        OnServerFound.Invoke(response);
    }
}
