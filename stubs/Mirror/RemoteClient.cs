// Not part of the networking library: the client side of another player, joined to the server of this
// process, so that the jobs that need two players run. Its client side is the stand-in's own: it reads
// what the server sends it through the readers, gets ready once the server's scene is loaded and asks for
// its player; what it says to the server (its auth request) is given by the caller.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public sealed class RemoteClient : IClientEnd
    {
        static readonly List<RemoteClient> all = new List<RemoteClient>();

        public NetworkConnectionToClient connection { get; private set; }
        public bool isConnected { get; private set; }
        public readonly HashSet<uint> spawned = new HashSet<uint>();

        readonly Queue<byte[]> inbox = new Queue<byte[]>();
        readonly Dictionary<ushort, Action<NetworkReader>> handlers = new Dictionary<ushort, Action<NetworkReader>>();
        bool ready, addPlayerSent;
        string awaitingScene;

        RemoteClient()
        {
            RegisterHandler<NotReadyMessage>(_ => ready = false);
            RegisterHandler<SceneMessage>(msg => awaitingScene = msg.sceneName);
            RegisterHandler<SpawnMessage>(msg => spawned.Add(msg.netId));
            RegisterHandler<ObjectDestroyMessage>(msg => spawned.Remove(msg.netId));
        }

        /// <summary>Joins the server of this process at that address; null when nothing listens there.</summary>
        public static RemoteClient Connect(Uri uri)
        {
            if (!InProcessTransport.Reaches(uri)) return null;
            var client = new RemoteClient { isConnected = true };
            all.Add(client);
            client.connection = NetworkServer.Accept(client, false);
            return client;
        }

        public void Send<T>(T message) where T : struct, NetworkMessage
        {
            if (isConnected) NetworkServer.Receive(connection, NetworkConnection.Pack(message));
        }

        public void RegisterHandler<T>(Action<T> handler) where T : struct, NetworkMessage
            => handlers[NetworkMessages.GetId<T>()] = reader => handler(reader.Read<T>());

        public void Disconnect()
        {
            if (isConnected) NetworkServer.RemoveConnection(connection);
        }

        void IClientEnd.Receive(byte[] message) => inbox.Enqueue(message);
        void IClientEnd.Disconnected()
        {
            isConnected = false;
            all.Remove(this);
        }

        internal static bool PumpAll()
        {
            bool any = false;
            foreach (var client in all.ToArray()) any |= client.Pump();
            return any;
        }

        bool Pump()
        {
            bool any = inbox.Count > 0;
            while (inbox.Count > 0)
            {
                var reader = new NetworkReader(inbox.Dequeue());
                if (NetworkMessages.UnpackId(reader, out ushort id) && handlers.TryGetValue(id, out var handle))
                {
                    try { handle(reader); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            if (!isConnected || !connection.isAuthenticated || NetworkServer.isLoadingScene) return any;
            if (awaitingScene != null && SceneManager.GetActiveScene().name != awaitingScene) return any;
            awaitingScene = null;
            if (!ready) { ready = true; Send(new ReadyMessage()); any = true; }
            if (!addPlayerSent) { addPlayerSent = true; Send(new AddPlayerMessage()); any = true; }
            return any;
        }
    }
}
