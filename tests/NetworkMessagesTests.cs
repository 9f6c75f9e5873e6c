/*
 * Sends each network message between a server and its own client in one process, or writes a value
 * and reads it back, and checks that every field arrives unchanged. StartHost runs first in each
 * test. ServerReceives and ClientReceives register a capturing handler, send, and tick the engine
 * once so the message is handled before its fields are read. RoundTrip skips the connection and
 * goes straight through a writer and a reader; the item and quest cases first register the data
 * those readers resolve against.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mirror;
using UnityEngine;
using Xunit;

// Job 7: every message and synced type is written and read back by the project's own serializers
// (Mirror/GeneratedNetworkCode and the reader/writer classes), through the networking stand-in.
public class NetworkMessagesTests
{
    // A server and its own client in this process, with the generated readers and writers registered.
    static NetworkConnectionToClient StartHost()
    {
        // Resetting and shutting down first clears any host an earlier test left running, so
        // Listen and ConnectHost start from nothing.
        Engine.Reset();
        NetworkClient.Shutdown();
        NetworkServer.Shutdown();
        Engine.Tick(Commands.FrameTime);
        NetworkServer.Listen(4);
        NetworkClient.ConnectHost();
        // The server's connection to the host client; ClientReceives sends through it.
        return NetworkServer.localConnection;
    }

    static T ServerReceives<T>(T message) where T : struct, NetworkMessage
    {
        // Stays default if the handler never runs, so a lost message shows up as failing field
        // checks.
        T received = default;
        // The false turns off Mirror's requireAuthentication, so the unauthenticated host
        // connection still has its message handled.
        NetworkServer.RegisterHandler<T>((conn, msg) => received = msg, false);
        NetworkClient.Send(message);
        Engine.Tick(Commands.FrameTime);
        return received;
    }

    static T ClientReceives<T>(NetworkConnectionToClient conn, T message) where T : struct, NetworkMessage
    {
        T received = default;
        NetworkClient.RegisterHandler<T>(msg => received = msg, false);
        conn.Send(message);
        Engine.Tick(Commands.FrameTime);
        return received;
    }

    /// <summary>
    /// Uses the generic Write and Read, which dispatch to the serializers registered for T, with no
    /// connection involved.
    /// </summary>
    static T RoundTrip<T>(T value)
    {
        var writer = new NetworkWriter();
        writer.Write(value);
        return new NetworkReader(writer.ToArraySegment()).Read<T>();
    }

    [Fact]
    public void MessagesCrossBetweenServerAndClientWithTheirValues()
    {
        var conn = StartHost();

        var request = ServerReceives(new LobbyAuthenticator.AuthRequestMessage { authPlayerUsername = "Anne", authGameVersion = "1.2" });
        Assert.Equal("Anne", request.authPlayerUsername);
        Assert.Equal("1.2", request.authGameVersion);

        var response = ClientReceives(conn, new LobbyAuthenticator.AuthResponseMessage { code = LobbyAuthenticator.AuthCodes.NAME_TAKEN, message = "taken" });
        Assert.Equal(LobbyAuthenticator.AuthCodes.NAME_TAKEN, response.code);
        Assert.Equal("taken", response.message);

        bool probed = false;
        NetworkServer.RegisterHandler<DiscoveryRequest>((c, msg) => probed = true, false);
        NetworkClient.Send(new DiscoveryRequest());
        Engine.Tick(Commands.FrameTime);
        Assert.True(probed);

        // A negative serverId checks that the sign survives, and the player list is compared in
        // order.
        var lobby = ClientReceives(conn, new DiscoveryResponse
        {
            players = new List<string> { "Anne", "Bob" }, serverName = "Sea Dog", serverId = -42L, uri = new Uri("kcp://localhost:27540")
        });
        Assert.Equal(new[] { "Anne", "Bob" }, lobby.players);
        Assert.Equal("Sea Dog", lobby.serverName);
        Assert.Equal(-42L, lobby.serverId);
        Assert.Equal(new Uri("kcp://localhost:27540"), lobby.uri);

        bool loaded = false;
        NetworkClient.RegisterHandler<LobbyRoomManager.LoadingCompleteMessage>(msg => loaded = true, false);
        NetworkServer.SendToAll(new LobbyRoomManager.LoadingCompleteMessage());
        Engine.Tick(Commands.FrameTime);
        Assert.True(loaded);
    }

    [Fact]
    public void QuestsItemsAndAuthDataAreReadBackAsWritten()
    {
        StartHost();
        var wood = ScriptableObject.CreateInstance<ItemData>();
        wood.name = "Wood";
        var database = ScriptableObject.CreateInstance<ItemDatabase>();
        database.Items.Add(wood);
        Resources.Register("ItemDatabase", database);
        var info = ScriptableObject.CreateInstance<QuestInfo>();
        // Gives the quest the id firstQuest through its auto-property's backing field.
        JsonUtility.FromJsonOverwrite("{\"<id>k__BackingField\":\"firstQuest\"}", info);
        var registryObject = new GameObject("Registry");
        // AddComponent on an inactive object holds back Awake until SetActive(true), so the
        // registry starts up with allQuests already filled.
        registryObject.SetActive(false);
        registryObject.AddComponent<QuestInfoRegistry>().allQuests = new List<QuestInfo> { info };
        registryObject.SetActive(true);

        var item = RoundTrip(new Item(wood, 3));
        // Same, not Equal: the reader hands back the registered ItemData instance itself.
        Assert.Same(wood, item.data);
        Assert.Equal(3, item.count);
        // A null Item is written so that it reads back as null.
        Assert.Null(RoundTrip<Item>(null));

        var quest = RoundTrip(new Quest(info) { currentQuestStepIndex = 2, state = QuestState.CAN_FINISH });
        Assert.Same(info, quest.info);
        Assert.Equal(2, quest.currentQuestStepIndex);
        Assert.Equal(QuestState.CAN_FINISH, quest.state);

        var auth = RoundTrip(new LobbyAuthenticator.PlayerAuthData { playerUsername = "Anne", color = Color.blue });
        Assert.Equal("Anne", auth.playerUsername);
        Assert.Equal(Color.blue, auth.color);
        Assert.Equal(InputEventContext.DIALOGUE, RoundTrip(InputEventContext.DIALOGUE));
    }

    [Fact]
    public void APayloadCutShortFailsToRead()
    {
        StartHost();
        var writer = new NetworkWriter();
        writer.Write(new LobbyAuthenticator.AuthRequestMessage { authPlayerUsername = "Anne", authGameVersion = "1.0" });
        var bytes = writer.ToArray();
        // Dropping the last two bytes leaves the reader short of the data the message was written
        // with, so reading must throw rather than return a partial message.
        var cut = new NetworkReader(new ArraySegment<byte>(bytes, 0, bytes.Length - 2));
        Assert.Throws<EndOfStreamException>(() => cut.Read<LobbyAuthenticator.AuthRequestMessage>());
    }
}
