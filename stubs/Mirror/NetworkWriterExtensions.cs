// Stand-in for the networking library's writer extensions: the little-endian wire encodings of each type.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public static class NetworkWriterExtensions
    {
        public const int MaxStringLength = 64 * 1024;
        static readonly UTF8Encoding utf8 = new UTF8Encoding(false, true);

        static void Nullable<T>(NetworkWriter writer, T? value, Action<NetworkWriter, T> write) where T : struct
        {
            writer.WriteBool(value.HasValue);
            if (value.HasValue) write(writer, value.Value);
        }

        public static void WriteByte(this NetworkWriter writer, byte value) => writer.WriteByte(value);
        public static void WriteByteNullable(this NetworkWriter writer, byte? value) => Nullable(writer, value, WriteByte);
        public static void WriteSByte(this NetworkWriter writer, sbyte value) => writer.WriteByte((byte)value);
        public static void WriteSByteNullable(this NetworkWriter writer, sbyte? value) => Nullable(writer, value, WriteSByte);
        public static void WriteChar(this NetworkWriter writer, char value) => writer.WriteUShort(value);
        public static void WriteCharNullable(this NetworkWriter writer, char? value) => Nullable(writer, value, WriteChar);
        public static void WriteBool(this NetworkWriter writer, bool value) => writer.WriteByte((byte)(value ? 1 : 0));
        public static void WriteBoolNullable(this NetworkWriter writer, bool? value) => Nullable(writer, value, WriteBool);
        public static void WriteShort(this NetworkWriter writer, short value) => BinaryPrimitives.WriteInt16LittleEndian(writer.Grow(2), value);
        public static void WriteShortNullable(this NetworkWriter writer, short? value) => Nullable(writer, value, WriteShort);
        public static void WriteUShort(this NetworkWriter writer, ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(writer.Grow(2), value);
        public static void WriteUShortNullable(this NetworkWriter writer, ushort? value) => Nullable(writer, value, WriteUShort);
        public static void WriteInt(this NetworkWriter writer, int value) => BinaryPrimitives.WriteInt32LittleEndian(writer.Grow(4), value);
        public static void WriteIntNullable(this NetworkWriter writer, int? value) => Nullable(writer, value, WriteInt);
        public static void WriteUInt(this NetworkWriter writer, uint value) => BinaryPrimitives.WriteUInt32LittleEndian(writer.Grow(4), value);
        public static void WriteUIntNullable(this NetworkWriter writer, uint? value) => Nullable(writer, value, WriteUInt);
        public static void WriteLong(this NetworkWriter writer, long value) => BinaryPrimitives.WriteInt64LittleEndian(writer.Grow(8), value);
        public static void WriteLongNullable(this NetworkWriter writer, long? value) => Nullable(writer, value, WriteLong);
        public static void WriteULong(this NetworkWriter writer, ulong value) => BinaryPrimitives.WriteUInt64LittleEndian(writer.Grow(8), value);
        public static void WriteULongNullable(this NetworkWriter writer, ulong? value) => Nullable(writer, value, WriteULong);
        public static void WriteFloat(this NetworkWriter writer, float value) => BinaryPrimitives.WriteSingleLittleEndian(writer.Grow(4), value);
        public static void WriteFloatNullable(this NetworkWriter writer, float? value) => Nullable(writer, value, WriteFloat);
        public static void WriteDouble(this NetworkWriter writer, double value) => BinaryPrimitives.WriteDoubleLittleEndian(writer.Grow(8), value);
        public static void WriteDoubleNullable(this NetworkWriter writer, double? value) => Nullable(writer, value, WriteDouble);
        public static void WriteHalf(this NetworkWriter writer, Half value) => writer.WriteUShort(BitConverter.HalfToUInt16Bits(value));

        public static void WriteDecimal(this NetworkWriter writer, decimal value)
        {
            Span<int> bits = stackalloc int[4];
            decimal.GetBits(value, bits);
            foreach (int part in bits) writer.WriteInt(part);
        }
        public static void WriteDecimalNullable(this NetworkWriter writer, decimal? value) => Nullable(writer, value, WriteDecimal);

        // Unsigned LEB128: 7 bits a byte, low bits first, high bit set while more bytes follow.
        public static void WriteVarULong(this NetworkWriter writer, ulong value)
        {
            while (value >= 0x80)
            {
                writer.WriteByte((byte)(value | 0x80));
                value >>= 7;
            }
            writer.WriteByte((byte)value);
        }
        public static void WriteVarUInt(this NetworkWriter writer, uint value) => writer.WriteVarULong(value);
        // Zig-zag first, so small negative numbers stay short: 0, -1, 1, -2... become 0, 1, 2, 3...
        public static void WriteVarLong(this NetworkWriter writer, long value) => writer.WriteVarULong((ulong)((value << 1) ^ (value >> 63)));
        public static void WriteVarInt(this NetworkWriter writer, int value) => writer.WriteVarULong((uint)((value << 1) ^ (value >> 31)));

        public static void WriteString(this NetworkWriter writer, string value)
        {
            if (value == null) { writer.WriteVarUInt(0); return; }
            int size = utf8.GetByteCount(value);
            if (size > MaxStringLength)
                throw new ArgumentException($"Cannot write a string of {size} UTF-8 bytes: the limit is {MaxStringLength}.", nameof(value));
            writer.WriteVarUInt((uint)size + 1);
            utf8.GetBytes(value, writer.Grow(size));
        }

        public static void WriteBytesAndSize(this NetworkWriter writer, byte[] value)
        {
            if (value == null) { writer.WriteVarUInt(0); return; }
            writer.WriteVarUInt((uint)value.Length + 1);
            writer.WriteBytes(value, 0, value.Length);
        }

        public static void WriteArraySegmentAndSize(this NetworkWriter writer, ArraySegment<byte> value)
        {
            if (value.Array == null) { writer.WriteVarUInt(0); return; }
            writer.WriteVarUInt((uint)value.Count + 1);
            writer.WriteBytes(value.Array, value.Offset, value.Count);
        }

        public static void WriteVector2(this NetworkWriter writer, Vector2 value) { writer.WriteFloat(value.x); writer.WriteFloat(value.y); }
        public static void WriteVector2Nullable(this NetworkWriter writer, Vector2? value) => Nullable(writer, value, WriteVector2);
        public static void WriteVector3(this NetworkWriter writer, Vector3 value) { writer.WriteFloat(value.x); writer.WriteFloat(value.y); writer.WriteFloat(value.z); }
        public static void WriteVector3Nullable(this NetworkWriter writer, Vector3? value) => Nullable(writer, value, WriteVector3);
        public static void WriteVector4(this NetworkWriter writer, Vector4 value) { writer.WriteFloat(value.x); writer.WriteFloat(value.y); writer.WriteFloat(value.z); writer.WriteFloat(value.w); }
        public static void WriteVector4Nullable(this NetworkWriter writer, Vector4? value) => Nullable(writer, value, WriteVector4);
        public static void WriteVector2Int(this NetworkWriter writer, Vector2Int value) { writer.WriteVarInt(value.x); writer.WriteVarInt(value.y); }
        public static void WriteVector2IntNullable(this NetworkWriter writer, Vector2Int? value) => Nullable(writer, value, WriteVector2Int);
        public static void WriteVector3Int(this NetworkWriter writer, Vector3Int value) { writer.WriteVarInt(value.x); writer.WriteVarInt(value.y); writer.WriteVarInt(value.z); }
        public static void WriteVector3IntNullable(this NetworkWriter writer, Vector3Int? value) => Nullable(writer, value, WriteVector3Int);
        public static void WriteColor(this NetworkWriter writer, Color value) { writer.WriteFloat(value.r); writer.WriteFloat(value.g); writer.WriteFloat(value.b); writer.WriteFloat(value.a); }
        public static void WriteColorNullable(this NetworkWriter writer, Color? value) => Nullable(writer, value, WriteColor);
        public static void WriteColor32(this NetworkWriter writer, Color32 value) { writer.WriteByte(value.r); writer.WriteByte(value.g); writer.WriteByte(value.b); writer.WriteByte(value.a); }
        public static void WriteColor32Nullable(this NetworkWriter writer, Color32? value) => Nullable(writer, value, WriteColor32);
        public static void WriteQuaternion(this NetworkWriter writer, Quaternion value) { writer.WriteFloat(value.x); writer.WriteFloat(value.y); writer.WriteFloat(value.z); writer.WriteFloat(value.w); }
        public static void WriteQuaternionNullable(this NetworkWriter writer, Quaternion? value) => Nullable(writer, value, WriteQuaternion);
        public static void WriteRect(this NetworkWriter writer, Rect value) { writer.WriteFloat(value.x); writer.WriteFloat(value.y); writer.WriteFloat(value.width); writer.WriteFloat(value.height); }
        public static void WriteRectNullable(this NetworkWriter writer, Rect? value) => Nullable(writer, value, WriteRect);
        public static void WritePlane(this NetworkWriter writer, Plane value) { writer.WriteVector3(value.normal); writer.WriteFloat(value.distance); }
        public static void WritePlaneNullable(this NetworkWriter writer, Plane? value) => Nullable(writer, value, WritePlane);
        public static void WriteRay(this NetworkWriter writer, Ray value) { writer.WriteVector3(value.origin); writer.WriteVector3(value.direction); }
        public static void WriteRayNullable(this NetworkWriter writer, Ray? value) => Nullable(writer, value, WriteRay);
        public static void WriteLayerMask(this NetworkWriter writer, LayerMask value) => writer.WriteVarInt(value.value);
        public static void WriteLayerMaskNullable(this NetworkWriter writer, LayerMask? value) => Nullable(writer, value, WriteLayerMask);

        // Column by column (m00, m10, m20, m30, m01...).
        public static void WriteMatrix4x4(this NetworkWriter writer, Matrix4x4 value)
        {
            for (int i = 0; i < 16; i++) writer.WriteFloat(value[i]);
        }
        public static void WriteMatrix4x4Nullable(this NetworkWriter writer, Matrix4x4? value) => Nullable(writer, value, WriteMatrix4x4);

        public static void WriteGuid(this NetworkWriter writer, Guid value) => value.TryWriteBytes(writer.Grow(16));
        public static void WriteGuidNullable(this NetworkWriter writer, Guid? value) => Nullable(writer, value, WriteGuid);

        // Ticks as a fixed 8-byte long; the DateTimeKind is not sent.
        public static void WriteDateTime(this NetworkWriter writer, DateTime value) => writer.WriteLong(value.Ticks);
        public static void WriteDateTimeNullable(this NetworkWriter writer, DateTime? value) => Nullable(writer, value, WriteDateTime);

        public static void WriteUri(this NetworkWriter writer, Uri value) => writer.WriteString(value?.OriginalString);

        // Objects go by reference: the identity's netId, 0 for none (or not spawned yet).
        public static void WriteNetworkIdentity(this NetworkWriter writer, NetworkIdentity value) => writer.WriteVarUInt(value == null ? 0 : value.netId);

        // netId, then (when not 0) the behaviour's index among its identity's behaviours.
        public static void WriteNetworkBehaviour(this NetworkWriter writer, NetworkBehaviour value)
        {
            uint netId = value == null ? 0 : value.netId;
            writer.WriteVarUInt(netId);
            if (netId != 0) writer.WriteByte(value.ComponentIndex);
        }

        /// <summary>
        /// A Transform without a NetworkIdentity is written silently as 0, where Mirror logs a
        /// warning first.
        /// </summary>
        public static void WriteTransform(this NetworkWriter writer, Transform value) =>
            writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());

        /// <summary>
        /// A GameObject without a NetworkIdentity is written silently as 0, where Mirror logs a
        /// warning that it isn't networked.
        /// </summary>
        public static void WriteGameObject(this NetworkWriter writer, GameObject value) =>
            writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());

        // Width and height, then width*height Color32 pixels; width -1 for none.
        public static void WriteTexture2D(this NetworkWriter writer, Texture2D value)
        {
            if (value == null) { writer.WriteVarInt(-1); return; }
            writer.WriteVarInt(value.width);
            writer.WriteVarInt(value.height);
            foreach (var pixel in value.GetPixels32()) writer.WriteColor32(pixel);
        }

        // The texture, then the rect and the pivot relative to the rect (0..1), as Sprite.Create takes it.
        public static void WriteSprite(this NetworkWriter writer, Sprite value)
        {
            if (value == null) { writer.WriteTexture2D(null); return; }
            writer.WriteTexture2D(value.texture);
            writer.WriteRect(value.rect);
            var rect = value.rect;
            writer.WriteVector2(new Vector2(rect.width != 0 ? value.pivot.x / rect.width : 0, rect.height != 0 ? value.pivot.y / rect.height : 0));
        }

        // Count as a VarInt (-1 for null), then each element through its registered writer.
        public static void WriteList<T>(this NetworkWriter writer, List<T> list)
        {
            if (list == null) { writer.WriteVarInt(-1); return; }
            writer.WriteVarInt(list.Count);
            foreach (var item in list) writer.Write(item);
        }
    }
}
