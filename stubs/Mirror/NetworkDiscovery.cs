// Stand-in for the networking library's LAN discovery: a request reaches the servers of this process that
// advertise; request and response are written and read by the project's own writers and readers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.Events;

namespace Mirror.Discovery
{
    [Serializable]
    public class ServerFoundUnityEvent<TResponseType> : UnityEvent<TResponseType> { }

    public abstract class NetworkDiscoveryBase<Request, Response> : MonoBehaviour
        where Request : NetworkMessage where Response : NetworkMessage
    {
        static readonly List<NetworkDiscoveryBase<Request, Response>> advertising = new List<NetworkDiscoveryBase<Request, Response>>();

        public long secretHandshake;
        public int serverBroadcastListenPort = 47777;
        public bool enableActiveDiscovery = true;
        public float ActiveDiscoveryInterval = 3f;
        public Transport transport;
        public ServerFoundUnityEvent<Response> OnServerFound = new ServerFoundUnityEvent<Response>();

        public long ServerId { get; private set; }
        bool discovering;

        public virtual void Start()
        {
            ServerId = new System.Random().NextInt64();
            if (transport == null) transport = Transport.active;
        }

        // The server's advertising is its own: in this process the same component may also be a client
        // that discovers, so it lasts as long as the server runs.
        public void AdvertiseServer()
        {
            if (!advertising.Contains(this)) advertising.Add(this);
        }

        public void StartDiscovery()
        {
            StopDiscovery();
            discovering = true;
            // The library starts this repeating broadcast only when enableActiveDiscovery is set;
            // here the flag is ignored.
            InvokeRepeating(nameof(BroadcastDiscoveryRequest), 0f, ActiveDiscoveryInterval);
        }

        public void StopDiscovery()
        {
            discovering = false;
            CancelInvoke(nameof(BroadcastDiscoveryRequest));
        }

        public void BroadcastDiscoveryRequest()
        {
            if (!discovering) return;
            var writer = new NetworkWriter();
            writer.WriteLong(secretHandshake);
            writer.Write(GetRequest());
            // Over UDP the server sees the client's real address and port; here it always gets
            // loopback on the listen port plus one.
            var clientEndpoint = new IPEndPoint(IPAddress.Loopback, serverBroadcastListenPort + 1);
            advertising.RemoveAll(server => server == null || !NetworkServer.active);
            foreach (var server in advertising.ToArray()) server.ReceiveRequest(writer.ToArray(), clientEndpoint, this);
        }

        void ReceiveRequest(byte[] data, IPEndPoint from, NetworkDiscoveryBase<Request, Response> client)
        {
            var reader = new NetworkReader(data);
            if (reader.ReadLong() != secretHandshake) return;
            ProcessClientRequest(reader.Read<Request>(), from);
            if (lastResponse == null) return;
            var response = lastResponse;
            lastResponse = null;
            client.StartCoroutine(Answer(client, response));
        }
        byte[] lastResponse;

        // Over a network the answer comes frames later: it reaches the client on the next frame.
        IEnumerator Answer(NetworkDiscoveryBase<Request, Response> client, byte[] response)
        {
            int sent = Time.frameCount;
            while (Time.frameCount == sent) yield return null;
            // Likewise the client sees the answer coming from loopback on the listen port, not
            // from the server's address.
            client.ReceiveResponse(response, new IPEndPoint(IPAddress.Loopback, serverBroadcastListenPort));
        }

        void ReceiveResponse(byte[] data, IPEndPoint from)
        {
            if (!discovering) return;
            var reader = new NetworkReader(data);
            if (reader.ReadLong() != secretHandshake) return;
            ProcessResponse(reader.Read<Response>(), from);
        }

        protected virtual void ProcessClientRequest(Request request, IPEndPoint endpoint)
        {
            var writer = new NetworkWriter();
            writer.WriteLong(secretHandshake);
            writer.Write(ProcessRequest(request, endpoint));
            lastResponse = writer.ToArray();
        }

        protected abstract Response ProcessRequest(Request request, IPEndPoint endpoint);
        protected abstract Request GetRequest();
        protected abstract void ProcessResponse(Response response, IPEndPoint endpoint);
    }
}
