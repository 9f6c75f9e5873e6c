// Stand-in for the networking library's LAN discovery messages.
using System;
using System.Net;

namespace Mirror.Discovery
{
    public struct ServerRequest : NetworkMessage { }

    public struct ServerResponse : NetworkMessage
    {
        // Set by the receiver from the packet's source; not sent.
        public IPEndPoint EndPoint { get; set; }
        public Uri uri;
        public long serverId;
    }
}
