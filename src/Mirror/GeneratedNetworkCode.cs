/*
 * Turns each network message and custom data type into bytes and back. Each _Write_X writes its
 * fields one after another, and the matching _Read_X reads them back in the same order, so each
 * pair must always change together. Enum fields go through small helpers that cast to a byte or to
 * a VarInt, and the two class types Item and PlayerAuthData start with a bool that marks null.
 * InitReadWriters runs before the first scene loads and fills the static Writer<T>.write and
 * Reader<T>.read slots, which is how code that knows only a type finds its serializer. Messages
 * with no fields write nothing and read back as default.
 */
using UnityEngine;
namespace Mirror {
    /// <summary>
    /// Holds only stateless static methods. The shared state they feed is the per-type delegate
    /// slots on the generic Writer&lt;T&gt; and Reader&lt;T&gt; classes, which InitReadWriters
    /// assigns.
    /// </summary>
    public static class GeneratedNetworkCode {
        // NetworkMessage read and write functions
        public static TimeSnapshotMessage _Read_TimeSnapshotMessage(NetworkReader reader) {return default;
        }
        /// <summary>
        /// Writes nothing, and _Read_TimeSnapshotMessage reads nothing and returns default, so the
        /// pair stays in step with zero bytes. If a field is added to the message, both bodies must
        /// start handling it or the bytes after it will be misread.
        /// </summary>
        public static void _Write_TimeSnapshotMessage(NetworkWriter writer, TimeSnapshotMessage value) {
        }
        /// <summary>
        /// Like the other field-less message pairs, this returns default without touching the
        /// reader, so the reader's position is unchanged after the call.
        /// </summary>
        public static ReadyMessage _Read_ReadyMessage(NetworkReader reader) {return default;
        }
        public static void _Write_ReadyMessage(NetworkWriter writer, ReadyMessage value) {
        }
        public static NotReadyMessage _Read_NotReadyMessage(NetworkReader reader) {return default;
        }
        public static void _Write_NotReadyMessage(NetworkWriter writer, NotReadyMessage value) {
        }
        /// <summary>
        /// AddPlayerMessage carries no fields here, so a received one is always default, whatever
        /// the sender set.
        /// </summary>
        public static AddPlayerMessage _Read_AddPlayerMessage(NetworkReader reader) {return default;
        }
        public static void _Write_AddPlayerMessage(NetworkWriter writer, AddPlayerMessage value) {
        }
        public static SceneMessage _Read_SceneMessage(NetworkReader reader) {
            // The reads run left to right in the initializer, which fixes the wire order as
            // string, one byte for the operation, then a bool. This matches _Write_SceneMessage
            // exactly, so reordering fields on one side only would shift every later field.
            return new SceneMessage {sceneName = reader.ReadString(), sceneOperation = _Read_Mirror_SceneOperation(reader), customHandling = reader.ReadBool() };
        }
        /// <summary>
        /// The byte is cast straight to the enum with no range check, so any byte value 0 to 255
        /// gives a SceneOperation, even one with no named member.
        /// </summary>
        public static SceneOperation _Read_Mirror_SceneOperation(NetworkReader reader) {return (SceneOperation)reader.ReadByte();
        }
        /// <summary>
        /// The write order (sceneName, sceneOperation, customHandling) is the contract that
        /// _Read_SceneMessage depends on.
        /// </summary>
        public static void _Write_SceneMessage(NetworkWriter writer, SceneMessage value) {
            writer.WriteString(value.sceneName);
            _Write_Mirror_SceneOperation(writer, value.sceneOperation);
            writer.WriteBool(value.customHandling);
        }
        public static void _Write_Mirror_SceneOperation(NetworkWriter writer, SceneOperation value) {
            // Only the low 8 bits of the enum survive the cast, so values round-trip only if the
            // enum's underlying values stay within 0 to 255.
            writer.WriteByte((byte) value);
        }
        public static CommandMessage _Read_CommandMessage(NetworkReader reader) {
            // The layout is netId as a VarUInt, then componentIndex as one byte, then functionHash
            // as two bytes, then a length-prefixed payload segment. The byte-sized componentIndex
            // limits the index to 0 to 255 on the wire.
            return new CommandMessage {netId = reader.ReadVarUInt(), componentIndex = reader.ReadByte(), functionHash = reader.ReadUShort(), payload = reader.ReadArraySegmentAndSize() };
        }
        /// <summary>
        /// The field order must match _Read_CommandMessage. The payload goes last with its own size
        /// prefix, so the reader knows where the message ends.
        /// </summary>
        public static void _Write_CommandMessage(NetworkWriter writer, CommandMessage value) {
            writer.WriteVarUInt(value.netId);
            writer.WriteByte(value.componentIndex);
            writer.WriteUShort(value.functionHash);
            writer.WriteArraySegmentAndSize(value.payload);
        }
        public static RpcMessage _Read_RpcMessage(NetworkReader reader) {
            // Uses the same four-field layout as CommandMessage. An RPC and a command with equal
            // fields give equal bytes, so the message type has to be told apart outside these
            // functions.
            return new RpcMessage {netId = reader.ReadVarUInt(), componentIndex = reader.ReadByte(), functionHash = reader.ReadUShort(), payload = reader.ReadArraySegmentAndSize() };
        }
        /// <summary>
        /// Mirrors _Read_RpcMessage field for field.
        /// </summary>
        public static void _Write_RpcMessage(NetworkWriter writer, RpcMessage value) {
            writer.WriteVarUInt(value.netId);
            writer.WriteByte(value.componentIndex);
            writer.WriteUShort(value.functionHash);
            writer.WriteArraySegmentAndSize(value.payload);
        }
        public static SpawnMessage _Read_SpawnMessage(NetworkReader reader) {
            // Reads eight fields in this order: netId, flags byte, sceneId as a VarULong, assetId
            // as a VarUInt, position, rotation, scale, and the length-prefixed payload. sceneId is
            // the only 64-bit id, so it uses the ulong read rather than the uint one.
            return new SpawnMessage {netId = reader.ReadVarUInt(), spawnFlags = _Read_SpawnFlags(reader), sceneId = reader.ReadVarULong(), assetId = reader.ReadVarUInt(), position = reader.ReadVector3(), rotation = reader.ReadQuaternion(), scale = reader.ReadVector3(), payload = reader.ReadArraySegmentAndSize() };
        }
        /// <summary>
        /// This is the helper that both SpawnMessage and ChangeOwnerMessage use for their flags, so
        /// a change in how flags are encoded affects both messages.
        /// </summary>
        public static SpawnFlags _Read_SpawnFlags(NetworkReader reader) {return (SpawnFlags)reader.ReadByte();
        }
        /// <summary>
        /// The write order must stay identical to _Read_SpawnMessage, because the reader has no
        /// field tags and relies on position alone.
        /// </summary>
        public static void _Write_SpawnMessage(NetworkWriter writer, SpawnMessage value) {
            writer.WriteVarUInt(value.netId);
            _Write_SpawnFlags(writer, value.spawnFlags);
            // Written as a VarULong to match the ReadVarULong in _Read_SpawnMessage. Using
            // WriteVarUInt here would make the reader misread the bytes that follow.
            writer.WriteVarULong(value.sceneId);
            writer.WriteVarUInt(value.assetId);
            writer.WriteVector3(value.position);
            writer.WriteQuaternion(value.rotation);
            writer.WriteVector3(value.scale);
            // The payload is the last field, and its size prefix lets the reader take exactly that
            // many bytes.
            writer.WriteArraySegmentAndSize(value.payload);
        }
        public static void _Write_SpawnFlags(NetworkWriter writer, SpawnFlags value) {
            // As with SceneOperation, only the low byte of SpawnFlags is kept. Any flag bit above
            // bit 7 would be lost in transit.
            writer.WriteByte((byte) value);
        }
        public static ChangeOwnerMessage _Read_ChangeOwnerMessage(NetworkReader reader) {
            // Reads only netId and the flags byte, using the same flags helper as SpawnMessage.
            return new ChangeOwnerMessage {netId = reader.ReadVarUInt(), spawnFlags = _Read_SpawnFlags(reader) };
        }
        /// <summary>
        /// Two fields, netId then flags, in the order _Read_ChangeOwnerMessage expects.
        /// </summary>
        public static void _Write_ChangeOwnerMessage(NetworkWriter writer, ChangeOwnerMessage value) {
            writer.WriteVarUInt(value.netId);
            _Write_SpawnFlags(writer, value.spawnFlags);
        }
        public static ObjectSpawnStartedMessage _Read_ObjectSpawnStartedMessage(NetworkReader reader) {return default;
        }
        public static void _Write_ObjectSpawnStartedMessage(NetworkWriter writer, ObjectSpawnStartedMessage value) {
        }
        public static ObjectSpawnFinishedMessage _Read_ObjectSpawnFinishedMessage(NetworkReader reader) {return default;
        }
        public static void _Write_ObjectSpawnFinishedMessage(NetworkWriter writer, ObjectSpawnFinishedMessage value) {
        }
        public static ObjectDestroyMessage _Read_ObjectDestroyMessage(NetworkReader reader) {
            // Reads a single VarUInt netId and nothing else.
            return new ObjectDestroyMessage {netId = reader.ReadVarUInt() };
        }
        public static void _Write_ObjectDestroyMessage(NetworkWriter writer, ObjectDestroyMessage value) {
            writer.WriteVarUInt(value.netId);
        }
        public static ObjectHideMessage _Read_ObjectHideMessage(NetworkReader reader) {
            // Has the same one-field layout as ObjectDestroyMessage, so the bytes alone do not
            // show which of the two was sent.
            return new ObjectHideMessage {netId = reader.ReadVarUInt() };
        }
        public static void _Write_ObjectHideMessage(NetworkWriter writer, ObjectHideMessage value) {
            writer.WriteVarUInt(value.netId);
        }
        public static EntityStateMessage _Read_EntityStateMessage(NetworkReader reader) {
            // Reads netId, then a length-prefixed payload. The payload's size comes from the
            // stream, not from this code.
            return new EntityStateMessage {netId = reader.ReadVarUInt(), payload = reader.ReadArraySegmentAndSize() };
        }
        /// <summary>
        /// Mirrors _Read_EntityStateMessage: netId first, payload second.
        /// </summary>
        public static void _Write_EntityStateMessage(NetworkWriter writer, EntityStateMessage value) {
            writer.WriteVarUInt(value.netId);
            writer.WriteArraySegmentAndSize(value.payload);
        }
        public static NetworkPingMessage _Read_NetworkPingMessage(NetworkReader reader) {
            // Reads two doubles, localTime and then predictedTimeAdjusted. Swapping them on one
            // side would silently exchange the two values, because both have the same type and
            // size.
            return new NetworkPingMessage {localTime = reader.ReadDouble(), predictedTimeAdjusted = reader.ReadDouble() };
        }
        /// <summary>
        /// Writes the two doubles in the same order _Read_NetworkPingMessage reads them.
        /// </summary>
        public static void _Write_NetworkPingMessage(NetworkWriter writer, NetworkPingMessage value) {
            writer.WriteDouble(value.localTime);
            writer.WriteDouble(value.predictedTimeAdjusted);
        }
        public static NetworkPongMessage _Read_NetworkPongMessage(NetworkReader reader) {
            // Reads three doubles in a fixed order: localTime, predictionErrorUnadjusted,
            // predictionErrorAdjusted. As with the ping, a mismatch in order would not fail but
            // would give wrong values.
            return new NetworkPongMessage {localTime = reader.ReadDouble(), predictionErrorUnadjusted = reader.ReadDouble(), predictionErrorAdjusted = reader.ReadDouble() };
        }
        /// <summary>
        /// Must stay in the same three-field order as _Read_NetworkPongMessage.
        /// </summary>
        public static void _Write_NetworkPongMessage(NetworkWriter writer, NetworkPongMessage value) {
            writer.WriteDouble(value.localTime);
            writer.WriteDouble(value.predictionErrorUnadjusted);
            writer.WriteDouble(value.predictionErrorAdjusted);
        }
        public static Mirror.Discovery.ServerRequest _Read_Mirror_Discovery_ServerRequest(NetworkReader reader) {return default;
        }
        public static void _Write_Mirror_Discovery_ServerRequest(NetworkWriter writer, Mirror.Discovery.ServerRequest value) {
        }
        public static Mirror.Discovery.ServerResponse _Read_Mirror_Discovery_ServerResponse(NetworkReader reader) {
            // Reads the uri, then serverId as a VarLong. This is the same pair of fields that
            // DiscoveryResponse carries, but with the uri first here.
            return new Mirror.Discovery.ServerResponse {uri = reader.ReadUri(), serverId = reader.ReadVarLong() };
        }
        /// <summary>
        /// Writes uri then serverId, matching _Read_Mirror_Discovery_ServerResponse.
        /// </summary>
        public static void _Write_Mirror_Discovery_ServerResponse(NetworkWriter writer, Mirror.Discovery.ServerResponse value) {
            writer.WriteUri(value.uri);
            writer.WriteVarLong(value.serverId);
        }
        public static LobbyAuthenticator.AuthRequestMessage _Read_LobbyAuthenticator_AuthRequestMessage(NetworkReader reader) {
            // Reads two strings in the order username, then version. Both are plain strings, so
            // swapping the order on one side would swap the values without any error.
            return new LobbyAuthenticator.AuthRequestMessage {authPlayerUsername = reader.ReadString(), authGameVersion = reader.ReadString() };
        }
        /// <summary>
        /// Writes the username before the version, as _Read_LobbyAuthenticator_AuthRequestMessage
        /// expects.
        /// </summary>
        public static void _Write_LobbyAuthenticator_AuthRequestMessage(NetworkWriter writer, LobbyAuthenticator.AuthRequestMessage value) {
            writer.WriteString(value.authPlayerUsername);
            writer.WriteString(value.authGameVersion);
        }
        public static LobbyAuthenticator.AuthResponseMessage _Read_LobbyAuthenticator_AuthResponseMessage(NetworkReader reader) {
            // The code comes first as one byte through the AuthCodes helper, then the message
            // string.
            return new LobbyAuthenticator.AuthResponseMessage {code = _Read_LobbyAuthenticator_AuthCodes(reader), message = reader.ReadString() };
        }
        /// <summary>
        /// Casts any byte to AuthCodes without a range check, the same way SceneOperation and
        /// SpawnFlags are read.
        /// </summary>
        public static LobbyAuthenticator.AuthCodes _Read_LobbyAuthenticator_AuthCodes(NetworkReader reader) {return (LobbyAuthenticator.AuthCodes)reader.ReadByte();
        }
        /// <summary>
        /// Writes the code byte, then the message, in reader order.
        /// </summary>
        public static void _Write_LobbyAuthenticator_AuthResponseMessage(NetworkWriter writer, LobbyAuthenticator.AuthResponseMessage value) {
            _Write_LobbyAuthenticator_AuthCodes(writer, value.code);
            writer.WriteString(value.message);
        }
        public static void _Write_LobbyAuthenticator_AuthCodes(NetworkWriter writer, LobbyAuthenticator.AuthCodes value) {
            // Keeps only the low byte of AuthCodes, so the codes round-trip only while their
            // underlying values stay within 0 to 255.
            writer.WriteByte((byte) value);
        }
        public static DiscoveryRequest _Read_DiscoveryRequest(NetworkReader reader) {return default;
        }
        public static void _Write_DiscoveryRequest(NetworkWriter writer, DiscoveryRequest value) {
        }
        public static DiscoveryResponse _Read_DiscoveryResponse(NetworkReader reader) {
            // Reads four fields: the players list, serverName, serverId as a VarLong, and uri.
            // Unlike ServerResponse, the uri comes last here, and the list comes first through the
            // list helper.
            return new DiscoveryResponse {players = _Read_System_Collections_Generic_List_System_String_(reader), serverName = reader.ReadString(), serverId = reader.ReadVarLong(), uri = reader.ReadUri() };
        }
        /// <summary>
        /// Hands the whole list to reader.ReadList&lt;string&gt;. The matching writer uses
        /// writer.WriteList&lt;string&gt;, so both sides share one list format.
        /// </summary>
        public static System.Collections.Generic.List<string> _Read_System_Collections_Generic_List_System_String_(NetworkReader reader) {return reader.ReadList<string>();
        }
        /// <summary>
        /// The field order (players, serverName, serverId, uri) must match _Read_DiscoveryResponse.
        /// </summary>
        public static void _Write_DiscoveryResponse(NetworkWriter writer, DiscoveryResponse value) {
            _Write_System_Collections_Generic_List_System_String_(writer, value.players);
            writer.WriteString(value.serverName);
            writer.WriteVarLong(value.serverId);
            writer.WriteUri(value.uri);
        }
        public static void _Write_System_Collections_Generic_List_System_String_(NetworkWriter writer, System.Collections.Generic.List<string> value) {
            // Writes the list through the generic list writer, which is the counterpart of
            // ReadList<string> in the reader above.
            writer.WriteList<string>(value);
        }
        public static LobbyRoomManager.LoadingCompleteMessage _Read_LobbyRoomManager_LoadingCompleteMessage(NetworkReader reader) {return default;
        }
        public static void _Write_LobbyRoomManager_LoadingCompleteMessage(NetworkWriter writer, LobbyRoomManager.LoadingCompleteMessage value) {
        }
        public static Item _Read_Item(NetworkReader reader) {
            // A leading false means the sender had null. Null is returned without reading anything
            // more, so a null Item costs one bool on the wire.
            if (!reader.ReadBool()) return null;
            // For a non-null item, reads the ItemData through ItemDataReaderWriter, then count as
            // a VarInt. For example, a non-null item with count 3 is read as true, then its item
            // data, then 3.
            return new Item {data = ItemDataReaderWriter.ReadItemData(reader), count = reader.ReadVarInt() };
        }
        /// <summary>
        /// Writes the null marker first so that _Read_Item can decide whether to read any further
        /// fields.
        /// </summary>
        public static void _Write_Item(NetworkWriter writer, Item value) {
            // In the null case, writes only false and returns, which is exactly the one bool that
            // _Read_Item consumes before returning null.
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            // Uses the same ItemData writer that is registered as Writer<ItemData>.write, so an
            // ItemData has the same bytes whether it is sent alone or inside an Item.
            ItemDataReaderWriter.WriteItemData(writer, value.data);
            // count goes last, matching its position in _Read_Item.
            writer.WriteVarInt(value.count);
        }
        public static void _Write_LobbyAuthenticator_PlayerAuthData(NetworkWriter writer, LobbyAuthenticator.PlayerAuthData value) {
            // Uses the same null-marker scheme as _Write_Item: false alone for null; otherwise
            // true, then the username and the color.
            if (value == null) { writer.WriteBool(false); return; }
            writer.WriteBool(true);
            writer.WriteString(value.playerUsername);
            writer.WriteColor(value.color);
        }
        /// <summary>
        /// Defined after its writer, but only the field order matters: bool, string, color.
        /// </summary>
        public static LobbyAuthenticator.PlayerAuthData _Read_LobbyAuthenticator_PlayerAuthData(NetworkReader reader) {
            if (!reader.ReadBool()) return null;
            // Reads the username before the color, which matches
            // _Write_LobbyAuthenticator_PlayerAuthData.
            return new LobbyAuthenticator.PlayerAuthData {playerUsername = reader.ReadString(), color = reader.ReadColor() };
        }
        /// <summary>
        /// Unlike the byte-cast enums above, QuestState and InputEventContext go through
        /// WriteVarInt on their int value, so any int value round-trips, including negative ones.
        /// </summary>
        public static void _Write_QuestState(NetworkWriter writer, QuestState value) => writer.WriteVarInt((int)value);
        public static void _Write_InputEventContext(NetworkWriter writer, InputEventContext value) => writer.WriteVarInt((int)value);
        /// <summary>
        /// Casts the VarInt straight back to QuestState without checking that it names a member.
        /// </summary>
        public static QuestState _Read_QuestState(NetworkReader reader) => (QuestState)reader.ReadVarInt();
        public static InputEventContext _Read_InputEventContext(NetworkReader reader) => (InputEventContext)reader.ReadVarInt();
        // Initialize method that will be called before the game starts.
        [RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void InitReadWriters() {
            // Each assignment fills the static delegate slot for one type. The attribute above
            // runs this before any scene loads, so the slots are set before scene code can
            // serialize. Plain assignment means that, if a type's slot were assigned twice, the
            // later assignment would replace the earlier one.
            Writer<System.Byte>.write = NetworkWriterExtensions.WriteByte;
            // Nullable value types get their own slots next to the plain ones, because T and T?
            // are different generic arguments and so have separate slots.
            Writer<System.Byte?>.write = NetworkWriterExtensions.WriteByteNullable;
            Writer<System.SByte>.write = NetworkWriterExtensions.WriteSByte;
            Writer<System.SByte?>.write = NetworkWriterExtensions.WriteSByteNullable;
            Writer<System.Char>.write = NetworkWriterExtensions.WriteChar;
            Writer<System.Char?>.write = NetworkWriterExtensions.WriteCharNullable;
            Writer<System.Boolean>.write = NetworkWriterExtensions.WriteBool;
            Writer<System.Boolean?>.write = NetworkWriterExtensions.WriteBoolNullable;
            Writer<System.Int16>.write = NetworkWriterExtensions.WriteShort;
            Writer<System.Int16?>.write = NetworkWriterExtensions.WriteShortNullable;
            Writer<System.UInt16>.write = NetworkWriterExtensions.WriteUShort;
            Writer<System.UInt16?>.write = NetworkWriterExtensions.WriteUShortNullable;
            // int is mapped to the VarInt writer, and Reader<int> uses ReadVarInt, so any int
            // written through Writer<int> matches how the VarInt fields in this class are encoded.
            Writer<System.Int32>.write = NetworkWriterExtensions.WriteVarInt;
            Writer<System.Int32?>.write = NetworkWriterExtensions.WriteIntNullable;
            // uint maps to WriteVarUInt, the same call the messages above use for netId.
            Writer<System.UInt32>.write = NetworkWriterExtensions.WriteVarUInt;
            Writer<System.UInt32?>.write = NetworkWriterExtensions.WriteUIntNullable;
            Writer<System.Int64>.write = NetworkWriterExtensions.WriteVarLong;
            Writer<System.Int64?>.write = NetworkWriterExtensions.WriteLongNullable;
            // ulong maps to WriteVarULong, which is the same encoding SpawnMessage uses for
            // sceneId.
            Writer<System.UInt64>.write = NetworkWriterExtensions.WriteVarULong;
            Writer<System.UInt64?>.write = NetworkWriterExtensions.WriteULongNullable;
            Writer<System.Single>.write = NetworkWriterExtensions.WriteFloat;
            Writer<System.Single?>.write = NetworkWriterExtensions.WriteFloatNullable;
            Writer<System.Double>.write = NetworkWriterExtensions.WriteDouble;
            Writer<System.Double?>.write = NetworkWriterExtensions.WriteDoubleNullable;
            Writer<System.Decimal>.write = NetworkWriterExtensions.WriteDecimal;
            Writer<System.Decimal?>.write = NetworkWriterExtensions.WriteDecimalNullable;
            Writer<System.Half>.write = NetworkWriterExtensions.WriteHalf;
            // string uses the same WriteString that the message writers above call directly.
            Writer<System.String>.write = NetworkWriterExtensions.WriteString;
            // byte[] and ArraySegment<byte> both use size-prefixed writers. ArraySegment is
            // written the same way as the payload fields of the command, RPC, spawn and
            // entity-state messages.
            Writer<System.Byte[]>.write = NetworkWriterExtensions.WriteBytesAndSize;
            Writer<System.ArraySegment<byte>>.write = NetworkWriterExtensions.WriteArraySegmentAndSize;
            Writer<UnityEngine.Vector2>.write = NetworkWriterExtensions.WriteVector2;
            Writer<System.Nullable<UnityEngine.Vector2>>.write = NetworkWriterExtensions.WriteVector2Nullable;
            Writer<UnityEngine.Vector3>.write = NetworkWriterExtensions.WriteVector3;
            Writer<System.Nullable<UnityEngine.Vector3>>.write = NetworkWriterExtensions.WriteVector3Nullable;
            Writer<UnityEngine.Vector4>.write = NetworkWriterExtensions.WriteVector4;
            Writer<System.Nullable<UnityEngine.Vector4>>.write = NetworkWriterExtensions.WriteVector4Nullable;
            Writer<UnityEngine.Vector2Int>.write = NetworkWriterExtensions.WriteVector2Int;
            Writer<System.Nullable<UnityEngine.Vector2Int>>.write = NetworkWriterExtensions.WriteVector2IntNullable;
            Writer<UnityEngine.Vector3Int>.write = NetworkWriterExtensions.WriteVector3Int;
            Writer<System.Nullable<UnityEngine.Vector3Int>>.write = NetworkWriterExtensions.WriteVector3IntNullable;
            Writer<UnityEngine.Color>.write = NetworkWriterExtensions.WriteColor;
            Writer<System.Nullable<UnityEngine.Color>>.write = NetworkWriterExtensions.WriteColorNullable;
            Writer<UnityEngine.Color32>.write = NetworkWriterExtensions.WriteColor32;
            Writer<System.Nullable<UnityEngine.Color32>>.write = NetworkWriterExtensions.WriteColor32Nullable;
            Writer<UnityEngine.Quaternion>.write = NetworkWriterExtensions.WriteQuaternion;
            Writer<System.Nullable<UnityEngine.Quaternion>>.write = NetworkWriterExtensions.WriteQuaternionNullable;
            Writer<UnityEngine.Rect>.write = NetworkWriterExtensions.WriteRect;
            Writer<System.Nullable<UnityEngine.Rect>>.write = NetworkWriterExtensions.WriteRectNullable;
            Writer<UnityEngine.Plane>.write = NetworkWriterExtensions.WritePlane;
            Writer<System.Nullable<UnityEngine.Plane>>.write = NetworkWriterExtensions.WritePlaneNullable;
            Writer<UnityEngine.Ray>.write = NetworkWriterExtensions.WriteRay;
            Writer<System.Nullable<UnityEngine.Ray>>.write = NetworkWriterExtensions.WriteRayNullable;
            Writer<UnityEngine.LayerMask>.write = NetworkWriterExtensions.WriteLayerMask;
            Writer<System.Nullable<UnityEngine.LayerMask>>.write = NetworkWriterExtensions.WriteLayerMaskNullable;
            Writer<UnityEngine.Matrix4x4>.write = NetworkWriterExtensions.WriteMatrix4x4;
            Writer<System.Nullable<UnityEngine.Matrix4x4>>.write = NetworkWriterExtensions.WriteMatrix4x4Nullable;
            Writer<System.Guid>.write = NetworkWriterExtensions.WriteGuid;
            Writer<System.Nullable<System.Guid>>.write = NetworkWriterExtensions.WriteGuidNullable;
            // NetworkIdentity and NetworkBehaviour have their own writers instead of
            // field-by-field ones. The Player slot further down reuses the NetworkBehaviour
            // writer.
            Writer<NetworkIdentity>.write = NetworkWriterExtensions.WriteNetworkIdentity;
            Writer<NetworkBehaviour>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<UnityEngine.Transform>.write = NetworkWriterExtensions.WriteTransform;
            Writer<UnityEngine.GameObject>.write = NetworkWriterExtensions.WriteGameObject;
            // Uri maps to WriteUri, the same call used for the discovery messages.
            Writer<System.Uri>.write = NetworkWriterExtensions.WriteUri;
            Writer<UnityEngine.Texture2D>.write = NetworkWriterExtensions.WriteTexture2D;
            Writer<UnityEngine.Sprite>.write = NetworkWriterExtensions.WriteSprite;
            // DateTime has both a plain and a nullable slot, like the numeric and Unity value
            // types above.
            Writer<System.DateTime>.write = NetworkWriterExtensions.WriteDateTime;
            Writer<System.Nullable<System.DateTime>>.write = NetworkWriterExtensions.WriteDateTimeNullable;
            // Mirror.TimeSnapshotMessage
            Writer<Mirror.TimeSnapshotMessage>.write = _Write_TimeSnapshotMessage;
            // Mirror.ReadyMessage
            Writer<Mirror.ReadyMessage>.write = _Write_ReadyMessage;
            // Mirror.NotReadyMessage
            Writer<Mirror.NotReadyMessage>.write = _Write_NotReadyMessage;
            // Mirror.AddPlayerMessage
            Writer<Mirror.AddPlayerMessage>.write = _Write_AddPlayerMessage;
            // Mirror.SceneMessage
            Writer<Mirror.SceneMessage>.write = _Write_SceneMessage;
            // Mirror.SceneOperation
            Writer<Mirror.SceneOperation>.write = _Write_Mirror_SceneOperation;
            // Mirror.CommandMessage
            Writer<Mirror.CommandMessage>.write = _Write_CommandMessage;
            // Mirror.RpcMessage
            Writer<Mirror.RpcMessage>.write = _Write_RpcMessage;
            // Mirror.SpawnMessage
            Writer<Mirror.SpawnMessage>.write = _Write_SpawnMessage;
            // Mirror.SpawnFlags
            Writer<Mirror.SpawnFlags>.write = _Write_SpawnFlags;
            // Mirror.ChangeOwnerMessage
            Writer<Mirror.ChangeOwnerMessage>.write = _Write_ChangeOwnerMessage;
            // Mirror.ObjectSpawnStartedMessage
            Writer<Mirror.ObjectSpawnStartedMessage>.write = _Write_ObjectSpawnStartedMessage;
            // Mirror.ObjectSpawnFinishedMessage
            Writer<Mirror.ObjectSpawnFinishedMessage>.write = _Write_ObjectSpawnFinishedMessage;
            // Mirror.ObjectDestroyMessage
            Writer<Mirror.ObjectDestroyMessage>.write = _Write_ObjectDestroyMessage;
            // Mirror.ObjectHideMessage
            Writer<Mirror.ObjectHideMessage>.write = _Write_ObjectHideMessage;
            // Mirror.EntityStateMessage
            Writer<Mirror.EntityStateMessage>.write = _Write_EntityStateMessage;
            // Mirror.NetworkPingMessage
            Writer<Mirror.NetworkPingMessage>.write = _Write_NetworkPingMessage;
            // Mirror.NetworkPongMessage
            Writer<Mirror.NetworkPongMessage>.write = _Write_NetworkPongMessage;
            // Mirror.Discovery.ServerRequest
            Writer<Mirror.Discovery.ServerRequest>.write = _Write_Mirror_Discovery_ServerRequest;
            // Mirror.Discovery.ServerResponse
            Writer<Mirror.Discovery.ServerResponse>.write = _Write_Mirror_Discovery_ServerResponse;
            // LobbyAuthenticator.AuthRequestMessage
            Writer<LobbyAuthenticator.AuthRequestMessage>.write = _Write_LobbyAuthenticator_AuthRequestMessage;
            // LobbyAuthenticator.AuthResponseMessage
            Writer<LobbyAuthenticator.AuthResponseMessage>.write = _Write_LobbyAuthenticator_AuthResponseMessage;
            // LobbyAuthenticator.AuthCodes
            Writer<LobbyAuthenticator.AuthCodes>.write = _Write_LobbyAuthenticator_AuthCodes;
            // DiscoveryRequest
            Writer<DiscoveryRequest>.write = _Write_DiscoveryRequest;
            // DiscoveryResponse
            Writer<DiscoveryResponse>.write = _Write_DiscoveryResponse;
            // System.Collections.Generic.List<string>
            Writer<System.Collections.Generic.List<string>>.write = _Write_System_Collections_Generic_List_System_String_;
            // LobbyRoomManager.LoadingCompleteMessage
            Writer<LobbyRoomManager.LoadingCompleteMessage>.write = _Write_LobbyRoomManager_LoadingCompleteMessage;
            // Player
            Writer<Player>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            // Item
            Writer<Item>.write = _Write_Item;
            // LobbyAuthenticator.PlayerAuthData
            Writer<LobbyAuthenticator.PlayerAuthData>.write = _Write_LobbyAuthenticator_PlayerAuthData;
            // Registers the same ItemData writer that _Write_Item calls, so both paths produce the
            // same bytes.
            Writer<ItemData>.write = ItemDataReaderWriter.WriteItemData;
            // QuestState and InputEventContext go to the VarInt helpers defined above, not to byte
            // casts.
            Writer<QuestState>.write = _Write_QuestState;
            // Quest, QuestInfo and SyncData each come from their own ReaderWriter class. Their
            // matching readers are assigned at the end of this method.
            Writer<Quest>.write = QuestReaderWriter.WriteQuest;
            Writer<QuestInfo>.write = QuestInfoReaderWriter.WriteQuestInfo;
            Writer<SyncData>.write = SyncDataReaderWriter.WriteSyncData;
            Writer<InputEventContext>.write = _Write_InputEventContext;
            // This is the last writer slot. PredictedSyncData is paired with the
            // PredictedSyncDataReadWrite reader assigned at the end of the method.
            Writer<PredictedSyncData>.write = PredictedSyncDataReadWrite.WritePredictedSyncData;
            // NetworkMessage read functions
            Reader<System.Byte>.read = NetworkReaderExtensions.ReadByte;
            // The reader slots repeat the writer list type for type, each paired with the reader
            // for that writer's encoding. For example, Reader<byte?> pairs with WriteByteNullable.
            Reader<System.Byte?>.read = NetworkReaderExtensions.ReadByteNullable;
            Reader<System.SByte>.read = NetworkReaderExtensions.ReadSByte;
            Reader<System.SByte?>.read = NetworkReaderExtensions.ReadSByteNullable;
            Reader<System.Char>.read = NetworkReaderExtensions.ReadChar;
            Reader<System.Char?>.read = NetworkReaderExtensions.ReadCharNullable;
            Reader<System.Boolean>.read = NetworkReaderExtensions.ReadBool;
            Reader<System.Boolean?>.read = NetworkReaderExtensions.ReadBoolNullable;
            Reader<System.Int16>.read = NetworkReaderExtensions.ReadShort;
            Reader<System.Int16?>.read = NetworkReaderExtensions.ReadShortNullable;
            Reader<System.UInt16>.read = NetworkReaderExtensions.ReadUShort;
            Reader<System.UInt16?>.read = NetworkReaderExtensions.ReadUShortNullable;
            // int reads with ReadVarInt to match the WriteVarInt registered for Writer<int>.
            // Registering a fixed-width reader on just one side would misread every int.
            Reader<System.Int32>.read = NetworkReaderExtensions.ReadVarInt;
            Reader<System.Int32?>.read = NetworkReaderExtensions.ReadIntNullable;
            // uint reads with ReadVarUInt, in line with how netId is read in the message readers.
            Reader<System.UInt32>.read = NetworkReaderExtensions.ReadVarUInt;
            Reader<System.UInt32?>.read = NetworkReaderExtensions.ReadUIntNullable;
            Reader<System.Int64>.read = NetworkReaderExtensions.ReadVarLong;
            Reader<System.Int64?>.read = NetworkReaderExtensions.ReadLongNullable;
            // ulong reads with ReadVarULong, matching Writer<ulong> and the sceneId field.
            Reader<System.UInt64>.read = NetworkReaderExtensions.ReadVarULong;
            Reader<System.UInt64?>.read = NetworkReaderExtensions.ReadULongNullable;
            Reader<System.Single>.read = NetworkReaderExtensions.ReadFloat;
            Reader<System.Single?>.read = NetworkReaderExtensions.ReadFloatNullable;
            Reader<System.Double>.read = NetworkReaderExtensions.ReadDouble;
            Reader<System.Double?>.read = NetworkReaderExtensions.ReadDoubleNullable;
            Reader<System.Decimal>.read = NetworkReaderExtensions.ReadDecimal;
            Reader<System.Decimal?>.read = NetworkReaderExtensions.ReadDecimalNullable;
            Reader<System.Half>.read = NetworkReaderExtensions.ReadHalf;
            // string reads with ReadString, the counterpart of the WriteString slot and of the
            // direct calls in the message readers.
            Reader<System.String>.read = NetworkReaderExtensions.ReadString;
            // byte[] and ArraySegment<byte> both read a size prefix first, matching their
            // size-prefixed writers.
            Reader<System.Byte[]>.read = NetworkReaderExtensions.ReadBytesAndSize;
            Reader<System.ArraySegment<byte>>.read = NetworkReaderExtensions.ReadArraySegmentAndSize;
            Reader<UnityEngine.Vector2>.read = NetworkReaderExtensions.ReadVector2;
            Reader<System.Nullable<UnityEngine.Vector2>>.read = NetworkReaderExtensions.ReadVector2Nullable;
            Reader<UnityEngine.Vector3>.read = NetworkReaderExtensions.ReadVector3;
            Reader<System.Nullable<UnityEngine.Vector3>>.read = NetworkReaderExtensions.ReadVector3Nullable;
            Reader<UnityEngine.Vector4>.read = NetworkReaderExtensions.ReadVector4;
            Reader<System.Nullable<UnityEngine.Vector4>>.read = NetworkReaderExtensions.ReadVector4Nullable;
            Reader<UnityEngine.Vector2Int>.read = NetworkReaderExtensions.ReadVector2Int;
            Reader<System.Nullable<UnityEngine.Vector2Int>>.read = NetworkReaderExtensions.ReadVector2IntNullable;
            Reader<UnityEngine.Vector3Int>.read = NetworkReaderExtensions.ReadVector3Int;
            Reader<System.Nullable<UnityEngine.Vector3Int>>.read = NetworkReaderExtensions.ReadVector3IntNullable;
            Reader<UnityEngine.Color>.read = NetworkReaderExtensions.ReadColor;
            Reader<System.Nullable<UnityEngine.Color>>.read = NetworkReaderExtensions.ReadColorNullable;
            Reader<UnityEngine.Color32>.read = NetworkReaderExtensions.ReadColor32;
            Reader<System.Nullable<UnityEngine.Color32>>.read = NetworkReaderExtensions.ReadColor32Nullable;
            Reader<UnityEngine.Quaternion>.read = NetworkReaderExtensions.ReadQuaternion;
            Reader<System.Nullable<UnityEngine.Quaternion>>.read = NetworkReaderExtensions.ReadQuaternionNullable;
            Reader<UnityEngine.Rect>.read = NetworkReaderExtensions.ReadRect;
            Reader<System.Nullable<UnityEngine.Rect>>.read = NetworkReaderExtensions.ReadRectNullable;
            Reader<UnityEngine.Plane>.read = NetworkReaderExtensions.ReadPlane;
            Reader<System.Nullable<UnityEngine.Plane>>.read = NetworkReaderExtensions.ReadPlaneNullable;
            Reader<UnityEngine.Ray>.read = NetworkReaderExtensions.ReadRay;
            Reader<System.Nullable<UnityEngine.Ray>>.read = NetworkReaderExtensions.ReadRayNullable;
            Reader<UnityEngine.LayerMask>.read = NetworkReaderExtensions.ReadLayerMask;
            Reader<System.Nullable<UnityEngine.LayerMask>>.read = NetworkReaderExtensions.ReadLayerMaskNullable;
            Reader<UnityEngine.Matrix4x4>.read = NetworkReaderExtensions.ReadMatrix4x4;
            Reader<System.Nullable<UnityEngine.Matrix4x4>>.read = NetworkReaderExtensions.ReadMatrix4x4Nullable;
            Reader<System.Guid>.read = NetworkReaderExtensions.ReadGuid;
            Reader<System.Nullable<System.Guid>>.read = NetworkReaderExtensions.ReadGuidNullable;
            // NetworkIdentity and NetworkBehaviour are read with their own dedicated readers,
            // paired with the writers registered above.
            Reader<NetworkIdentity>.read = NetworkReaderExtensions.ReadNetworkIdentity;
            Reader<NetworkBehaviour>.read = NetworkReaderExtensions.ReadNetworkBehaviour;
            Reader<NetworkBehaviourSyncVar>.read = NetworkReaderExtensions.ReadNetworkBehaviourSyncVar;
            Reader<UnityEngine.Transform>.read = NetworkReaderExtensions.ReadTransform;
            Reader<UnityEngine.GameObject>.read = NetworkReaderExtensions.ReadGameObject;
            // Uri reads with ReadUri, matching the discovery messages.
            Reader<System.Uri>.read = NetworkReaderExtensions.ReadUri;
            Reader<UnityEngine.Texture2D>.read = NetworkReaderExtensions.ReadTexture2D;
            Reader<UnityEngine.Sprite>.read = NetworkReaderExtensions.ReadSprite;
            // DateTime and DateTime? pair with WriteDateTime and WriteDateTimeNullable.
            Reader<System.DateTime>.read = NetworkReaderExtensions.ReadDateTime;
            Reader<System.Nullable<System.DateTime>>.read = NetworkReaderExtensions.ReadDateTimeNullable;
            // Mirror.TimeSnapshotMessage
            Reader<Mirror.TimeSnapshotMessage>.read = _Read_TimeSnapshotMessage;
            // Mirror.ReadyMessage
            Reader<Mirror.ReadyMessage>.read = _Read_ReadyMessage;
            // Mirror.NotReadyMessage
            Reader<Mirror.NotReadyMessage>.read = _Read_NotReadyMessage;
            // Mirror.AddPlayerMessage
            Reader<Mirror.AddPlayerMessage>.read = _Read_AddPlayerMessage;
            // Mirror.SceneMessage
            Reader<Mirror.SceneMessage>.read = _Read_SceneMessage;
            // Mirror.SceneOperation
            Reader<Mirror.SceneOperation>.read = _Read_Mirror_SceneOperation;
            // Mirror.CommandMessage
            Reader<Mirror.CommandMessage>.read = _Read_CommandMessage;
            // Mirror.RpcMessage
            Reader<Mirror.RpcMessage>.read = _Read_RpcMessage;
            // Mirror.SpawnMessage
            Reader<Mirror.SpawnMessage>.read = _Read_SpawnMessage;
            // Mirror.SpawnFlags
            Reader<Mirror.SpawnFlags>.read = _Read_SpawnFlags;
            // Mirror.ChangeOwnerMessage
            Reader<Mirror.ChangeOwnerMessage>.read = _Read_ChangeOwnerMessage;
            // Mirror.ObjectSpawnStartedMessage
            Reader<Mirror.ObjectSpawnStartedMessage>.read = _Read_ObjectSpawnStartedMessage;
            // Mirror.ObjectSpawnFinishedMessage
            Reader<Mirror.ObjectSpawnFinishedMessage>.read = _Read_ObjectSpawnFinishedMessage;
            // Mirror.ObjectDestroyMessage
            Reader<Mirror.ObjectDestroyMessage>.read = _Read_ObjectDestroyMessage;
            // Mirror.ObjectHideMessage
            Reader<Mirror.ObjectHideMessage>.read = _Read_ObjectHideMessage;
            // Mirror.EntityStateMessage
            Reader<Mirror.EntityStateMessage>.read = _Read_EntityStateMessage;
            // Mirror.NetworkPingMessage
            Reader<Mirror.NetworkPingMessage>.read = _Read_NetworkPingMessage;
            // Mirror.NetworkPongMessage
            Reader<Mirror.NetworkPongMessage>.read = _Read_NetworkPongMessage;
            // Mirror.Discovery.ServerRequest
            Reader<Mirror.Discovery.ServerRequest>.read = _Read_Mirror_Discovery_ServerRequest;
            // Mirror.Discovery.ServerResponse
            Reader<Mirror.Discovery.ServerResponse>.read = _Read_Mirror_Discovery_ServerResponse;
            // LobbyAuthenticator.AuthRequestMessage
            Reader<LobbyAuthenticator.AuthRequestMessage>.read = _Read_LobbyAuthenticator_AuthRequestMessage;
            // LobbyAuthenticator.AuthResponseMessage
            Reader<LobbyAuthenticator.AuthResponseMessage>.read = _Read_LobbyAuthenticator_AuthResponseMessage;
            // LobbyAuthenticator.AuthCodes
            Reader<LobbyAuthenticator.AuthCodes>.read = _Read_LobbyAuthenticator_AuthCodes;
            // DiscoveryRequest
            Reader<DiscoveryRequest>.read = _Read_DiscoveryRequest;
            // DiscoveryResponse
            Reader<DiscoveryResponse>.read = _Read_DiscoveryResponse;
            // System.Collections.Generic.List<string>
            Reader<System.Collections.Generic.List<string>>.read = _Read_System_Collections_Generic_List_System_String_;
            // LobbyRoomManager.LoadingCompleteMessage
            Reader<LobbyRoomManager.LoadingCompleteMessage>.read = _Read_LobbyRoomManager_LoadingCompleteMessage;
            // Player
            Reader<Player>.read = NetworkReaderExtensions.ReadNetworkBehaviour<Player>;
            // Item
            Reader<Item>.read = _Read_Item;
            // LobbyAuthenticator.PlayerAuthData
            Reader<LobbyAuthenticator.PlayerAuthData>.read = _Read_LobbyAuthenticator_PlayerAuthData;
            // Uses the same ItemData reader that _Read_Item calls for its data field.
            Reader<ItemData>.read = ItemDataReaderWriter.ReadItemData;
            // QuestState reads a VarInt, matching _Write_QuestState.
            Reader<QuestState>.read = _Read_QuestState;
            // Quest and QuestInfo reads pair with the QuestReaderWriter and QuestInfoReaderWriter
            // writers registered above.
            Reader<Quest>.read = QuestReaderWriter.ReadQuest;
            Reader<QuestInfo>.read = QuestInfoReaderWriter.ReadQuestInfo;
            // SyncData reads with the reader from the same SyncDataReaderWriter class as its
            // writer.
            Reader<SyncData>.read = SyncDataReaderWriter.ReadSyncData;
            // InputEventContext reads a VarInt and casts it, pairing with
            // _Write_InputEventContext.
            Reader<InputEventContext>.read = _Read_InputEventContext;
            // This is the last reader slot. It pairs with the PredictedSyncData writer at the end
            // of the writer block.
            Reader<PredictedSyncData>.read = PredictedSyncDataReadWrite.ReadPredictedSyncData;
        }
    }
}
