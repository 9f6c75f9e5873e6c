// Stand-in for the networking library's built-in messages and message ids.
using System;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage { }

    public enum SceneOperation : byte { Normal, LoadAdditive, UnloadAdditive }

    [Flags]
    public enum SpawnFlags : byte { None = 0, isOwner = 1, isLocalPlayer = 2 }

    public struct TimeSnapshotMessage : NetworkMessage { }
    public struct ReadyMessage : NetworkMessage { }
    public struct NotReadyMessage : NetworkMessage { }
    public struct AddPlayerMessage : NetworkMessage { }
    public struct ObjectSpawnStartedMessage : NetworkMessage { }
    public struct ObjectSpawnFinishedMessage : NetworkMessage { }

    public struct SceneMessage : NetworkMessage
    {
        public string sceneName;
        public SceneOperation sceneOperation;
        public bool customHandling;
    }

    public struct CommandMessage : NetworkMessage
    {
        public uint netId;
        public byte componentIndex;
        public ushort functionHash;
        public ArraySegment<byte> payload;
    }

    public struct RpcMessage : NetworkMessage
    {
        public uint netId;
        public byte componentIndex;
        public ushort functionHash;
        public ArraySegment<byte> payload;
    }

    public struct SpawnMessage : NetworkMessage
    {
        public uint netId;
        public SpawnFlags spawnFlags;
        public ulong sceneId;
        public uint assetId;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
        public ArraySegment<byte> payload;
    }

    public struct ChangeOwnerMessage : NetworkMessage
    {
        public uint netId;
        public SpawnFlags spawnFlags;
    }

    public struct ObjectDestroyMessage : NetworkMessage { public uint netId; }
    public struct ObjectHideMessage : NetworkMessage { public uint netId; }

    public struct EntityStateMessage : NetworkMessage
    {
        public uint netId;
        public ArraySegment<byte> payload;
    }

    public struct NetworkPingMessage : NetworkMessage
    {
        public double localTime;
        public double predictedTimeAdjusted;
    }

    public struct NetworkPongMessage : NetworkMessage
    {
        public double localTime;
        public double predictionErrorUnadjusted;
        public double predictionErrorAdjusted;
    }

    public static class NetworkMessages
    {
        /// <summary>
        /// The library derives ids from the full name with its own stable string hash, not FNV-1a,
        /// so ids here differ from its ids.
        /// </summary>
        static class Id<T> { public static readonly ushort value = Hash(typeof(T).FullName); }

        // FNV-1a over the name's UTF-16 code units, folded to 16 bits: the same in every process.
        static ushort Hash(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text) hash = (hash ^ c) * 16777619;
            return (ushort)(hash ^ (hash >> 16));
        }

        public static ushort GetId<T>() where T : struct, NetworkMessage => Id<T>.value;

        public static void Pack<T>(T message, NetworkWriter writer) where T : struct, NetworkMessage
        {
            writer.WriteUShort(GetId<T>());
            writer.Write(message);
        }

        public static bool UnpackId(NetworkReader reader, out ushort id)
        {
            if (reader.Remaining < 2) { id = 0; return false; }
            id = reader.ReadUShort();
            return true;
        }
    }
}
