// Stand-in for the networking library's transform-sync payloads and behaviour references, with their serializers.
using UnityEngine;

namespace Mirror
{
    public struct NetworkBehaviourSyncVar
    {
        public uint netId;
        public byte componentIndex;

        public NetworkBehaviourSyncVar(uint netId, int componentIndex)
        {
            this.netId = netId;
            this.componentIndex = (byte)componentIndex;
        }
    }

    public struct SyncData
    {
        public byte changedDataByte;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    public static class SyncDataReaderWriter
    {
        /// <summary>
        /// Position, rotation and scale are always written in full, whatever changedDataByte holds,
        /// where Mirror writes only the parts whose change flags are set.
        /// </summary>
        public static void WriteSyncData(this NetworkWriter writer, SyncData syncData)
        {
            writer.WriteByte(syncData.changedDataByte);
            writer.WriteVector3(syncData.position);
            writer.WriteQuaternion(syncData.rotation);
            writer.WriteVector3(syncData.scale);
        }

        public static SyncData ReadSyncData(this NetworkReader reader) => new SyncData
        {
            changedDataByte = reader.ReadByte(),
            position = reader.ReadVector3(),
            rotation = reader.ReadQuaternion(),
            scale = reader.ReadVector3(),
        };
    }

    public struct PredictedSyncData
    {
        public float deltaTime;
        public Vector3 position;
        public Vector3 positionDelta;
        public Quaternion rotation;
        public Vector3 velocity;
        public Vector3 angularVelocity;
    }

    public static class PredictedSyncDataReadWrite
    {
        public static void WritePredictedSyncData(this NetworkWriter writer, PredictedSyncData data)
        {
            writer.WriteFloat(data.deltaTime);
            writer.WriteVector3(data.position);
            writer.WriteVector3(data.positionDelta);
            writer.WriteQuaternion(data.rotation);
            writer.WriteVector3(data.velocity);
            writer.WriteVector3(data.angularVelocity);
        }

        public static PredictedSyncData ReadPredictedSyncData(this NetworkReader reader) => new PredictedSyncData
        {
            deltaTime = reader.ReadFloat(),
            position = reader.ReadVector3(),
            positionDelta = reader.ReadVector3(),
            rotation = reader.ReadQuaternion(),
            velocity = reader.ReadVector3(),
            angularVelocity = reader.ReadVector3(),
        };
    }
}
