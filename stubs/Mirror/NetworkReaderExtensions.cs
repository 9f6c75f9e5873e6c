// Stand-in for the networking library's reader extensions: reads back what NetworkWriterExtensions writes.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public static class NetworkReaderExtensions
    {
        static readonly UTF8Encoding utf8 = new UTF8Encoding(false, true);

        static T? Nullable<T>(NetworkReader reader, Func<NetworkReader, T> read) where T : struct =>
            reader.ReadBool() ? read(reader) : null;

        public static byte ReadByte(this NetworkReader reader) => reader.ReadByte();
        public static byte? ReadByteNullable(this NetworkReader reader) => Nullable(reader, ReadByte);
        public static sbyte ReadSByte(this NetworkReader reader) => (sbyte)reader.ReadByte();
        public static sbyte? ReadSByteNullable(this NetworkReader reader) => Nullable(reader, ReadSByte);
        public static char ReadChar(this NetworkReader reader) => (char)reader.ReadUShort();
        public static char? ReadCharNullable(this NetworkReader reader) => Nullable(reader, ReadChar);
        public static bool ReadBool(this NetworkReader reader) => reader.ReadByte() != 0;
        public static bool? ReadBoolNullable(this NetworkReader reader) => Nullable(reader, ReadBool);
        public static short ReadShort(this NetworkReader reader) => BinaryPrimitives.ReadInt16LittleEndian(reader.Take(2));
        public static short? ReadShortNullable(this NetworkReader reader) => Nullable(reader, ReadShort);
        public static ushort ReadUShort(this NetworkReader reader) => BinaryPrimitives.ReadUInt16LittleEndian(reader.Take(2));
        public static ushort? ReadUShortNullable(this NetworkReader reader) => Nullable(reader, ReadUShort);
        public static int ReadInt(this NetworkReader reader) => BinaryPrimitives.ReadInt32LittleEndian(reader.Take(4));
        public static int? ReadIntNullable(this NetworkReader reader) => Nullable(reader, ReadInt);
        public static uint ReadUInt(this NetworkReader reader) => BinaryPrimitives.ReadUInt32LittleEndian(reader.Take(4));
        public static uint? ReadUIntNullable(this NetworkReader reader) => Nullable(reader, ReadUInt);
        public static long ReadLong(this NetworkReader reader) => BinaryPrimitives.ReadInt64LittleEndian(reader.Take(8));
        public static long? ReadLongNullable(this NetworkReader reader) => Nullable(reader, ReadLong);
        public static ulong ReadULong(this NetworkReader reader) => BinaryPrimitives.ReadUInt64LittleEndian(reader.Take(8));
        public static ulong? ReadULongNullable(this NetworkReader reader) => Nullable(reader, ReadULong);
        public static float ReadFloat(this NetworkReader reader) => BinaryPrimitives.ReadSingleLittleEndian(reader.Take(4));
        public static float? ReadFloatNullable(this NetworkReader reader) => Nullable(reader, ReadFloat);
        public static double ReadDouble(this NetworkReader reader) => BinaryPrimitives.ReadDoubleLittleEndian(reader.Take(8));
        public static double? ReadDoubleNullable(this NetworkReader reader) => Nullable(reader, ReadDouble);
        public static Half ReadHalf(this NetworkReader reader) => BitConverter.UInt16BitsToHalf(reader.ReadUShort());

        public static decimal ReadDecimal(this NetworkReader reader)
        {
            Span<int> bits = stackalloc int[4];
            for (int i = 0; i < 4; i++) bits[i] = reader.ReadInt();
            try { return new decimal(bits); }
            catch (ArgumentException e) { throw new InvalidDataException("Invalid decimal bits.", e); }
        }
        public static decimal? ReadDecimalNullable(this NetworkReader reader) => Nullable(reader, ReadDecimal);

        /// <summary>
        /// The value is read as base-128 groups, least significant first, with the high bit meaning
        /// another byte follows. For example, 0xAC 0x02 gives 44 | (2 &lt;&lt; 7) = 300. Mirror's
        /// Compression.DecompressVarUInt uses a different var-int layout, so the two formats cannot
        /// read each other's bytes.
        /// </summary>
        public static ulong ReadVarULong(this NetworkReader reader)
        {
            ulong value = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                byte b = reader.ReadByte();
                if (shift == 63 && b > 1) break;
                value |= (ulong)(b & 0x7F) << shift;
                if (b < 0x80) return value;
            }
            throw new InvalidDataException("Var-int too long for 64 bits.");
        }
        public static uint ReadVarUInt(this NetworkReader reader)
        {
            ulong value = reader.ReadVarULong();
            if (value > uint.MaxValue) throw new InvalidDataException($"Var-int {value} too large for 32 bits.");
            return (uint)value;
        }
        public static long ReadVarLong(this NetworkReader reader)
        {
            ulong zigzag = reader.ReadVarULong();
            return (long)(zigzag >> 1) ^ -(long)(zigzag & 1);
        }
        public static int ReadVarInt(this NetworkReader reader)
        {
            uint zigzag = reader.ReadVarUInt();
            return (int)(zigzag >> 1) ^ -(int)(zigzag & 1);
        }

        public static string ReadString(this NetworkReader reader)
        {
            uint size = reader.ReadVarUInt();
            if (size == 0) return null;
            if (size - 1 > NetworkWriterExtensions.MaxStringLength)
                throw new InvalidDataException($"String of {size - 1} bytes is over the limit of {NetworkWriterExtensions.MaxStringLength}.");
            try { return utf8.GetString(reader.Take((int)(size - 1))); }
            catch (DecoderFallbackException e) { throw new InvalidDataException("String is not valid UTF-8.", e); }
        }

        static int ReadSize(NetworkReader reader)
        {
            uint size = reader.ReadVarUInt();
            if (size == 0) return -1;
            if (size - 1 > reader.Remaining)
                throw new EndOfStreamException($"Wanted {size - 1} bytes but only {reader.Remaining} remain (position {reader.Position} of {reader.Capacity}).");
            return (int)(size - 1);
        }

        public static byte[] ReadBytesAndSize(this NetworkReader reader)
        {
            int count = ReadSize(reader);
            return count < 0 ? null : reader.ReadBytes(count);
        }

        public static ArraySegment<byte> ReadArraySegmentAndSize(this NetworkReader reader)
        {
            int count = ReadSize(reader);
            return count < 0 ? default : reader.ReadBytesSegment(count);
        }

        public static Vector2 ReadVector2(this NetworkReader reader) => new Vector2(reader.ReadFloat(), reader.ReadFloat());
        public static Vector2? ReadVector2Nullable(this NetworkReader reader) => Nullable(reader, ReadVector2);
        public static Vector3 ReadVector3(this NetworkReader reader) => new Vector3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        public static Vector3? ReadVector3Nullable(this NetworkReader reader) => Nullable(reader, ReadVector3);
        public static Vector4 ReadVector4(this NetworkReader reader) => new Vector4(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        public static Vector4? ReadVector4Nullable(this NetworkReader reader) => Nullable(reader, ReadVector4);
        public static Vector2Int ReadVector2Int(this NetworkReader reader) => new Vector2Int(reader.ReadVarInt(), reader.ReadVarInt());
        public static Vector2Int? ReadVector2IntNullable(this NetworkReader reader) => Nullable(reader, ReadVector2Int);
        public static Vector3Int ReadVector3Int(this NetworkReader reader) => new Vector3Int(reader.ReadVarInt(), reader.ReadVarInt(), reader.ReadVarInt());
        public static Vector3Int? ReadVector3IntNullable(this NetworkReader reader) => Nullable(reader, ReadVector3Int);
        public static Color ReadColor(this NetworkReader reader) => new Color(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        public static Color? ReadColorNullable(this NetworkReader reader) => Nullable(reader, ReadColor);
        public static Color32 ReadColor32(this NetworkReader reader) => new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
        public static Color32? ReadColor32Nullable(this NetworkReader reader) => Nullable(reader, ReadColor32);
        public static Quaternion ReadQuaternion(this NetworkReader reader) => new Quaternion(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        public static Quaternion? ReadQuaternionNullable(this NetworkReader reader) => Nullable(reader, ReadQuaternion);
        public static Rect ReadRect(this NetworkReader reader) => new Rect(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        public static Rect? ReadRectNullable(this NetworkReader reader) => Nullable(reader, ReadRect);
        public static Plane ReadPlane(this NetworkReader reader) => new Plane { normal = reader.ReadVector3(), distance = reader.ReadFloat() };
        public static Plane? ReadPlaneNullable(this NetworkReader reader) => Nullable(reader, ReadPlane);
        public static Ray ReadRay(this NetworkReader reader) => new Ray(reader.ReadVector3(), reader.ReadVector3());
        public static Ray? ReadRayNullable(this NetworkReader reader) => Nullable(reader, ReadRay);
        public static LayerMask ReadLayerMask(this NetworkReader reader) => new LayerMask { value = reader.ReadVarInt() };
        public static LayerMask? ReadLayerMaskNullable(this NetworkReader reader) => Nullable(reader, ReadLayerMask);

        public static Matrix4x4 ReadMatrix4x4(this NetworkReader reader)
        {
            var m = new Matrix4x4();
            for (int i = 0; i < 16; i++) m[i] = reader.ReadFloat();
            return m;
        }
        public static Matrix4x4? ReadMatrix4x4Nullable(this NetworkReader reader) => Nullable(reader, ReadMatrix4x4);

        public static Guid ReadGuid(this NetworkReader reader) => new Guid(reader.Take(16));
        public static Guid? ReadGuidNullable(this NetworkReader reader) => Nullable(reader, ReadGuid);

        /// <summary>
        /// This stub stores a DateTime as its 64-bit tick count and checks the range. Mirror reads
        /// a double and converts it with DateTime.FromOADate. In both, the DateTimeKind is lost.
        /// </summary>
        public static DateTime ReadDateTime(this NetworkReader reader)
        {
            long ticks = reader.ReadLong();
            if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks) throw new InvalidDataException($"DateTime ticks {ticks} out of range.");
            return new DateTime(ticks);
        }
        public static DateTime? ReadDateTimeNullable(this NetworkReader reader) => Nullable(reader, ReadDateTime);

        public static Uri ReadUri(this NetworkReader reader)
        {
            string text = reader.ReadString();
            return text == null ? null : new Uri(text, UriKind.RelativeOrAbsolute);
        }

        // An unknown netId reads as null, as an object despawned in between would.
        public static NetworkIdentity ReadNetworkIdentity(this NetworkReader reader)
        {
            uint netId = reader.ReadVarUInt();
            return netId == 0 ? null : NetworkIdentity.Find(netId);
        }

        public static NetworkBehaviour ReadNetworkBehaviour(this NetworkReader reader)
        {
            uint netId = reader.ReadVarUInt();
            if (netId == 0) return null;
            byte index = reader.ReadByte();
            var identity = NetworkIdentity.Find(netId);
            if (identity == null) return null;
            var behaviours = identity.NetworkBehaviours;
            return behaviours != null && index < behaviours.Length ? behaviours[index] : null;
        }

        public static T ReadNetworkBehaviour<T>(this NetworkReader reader) where T : NetworkBehaviour =>
            reader.ReadNetworkBehaviour() as T;

        public static NetworkBehaviourSyncVar ReadNetworkBehaviourSyncVar(this NetworkReader reader)
        {
            uint netId = reader.ReadVarUInt();
            return new NetworkBehaviourSyncVar(netId, netId == 0 ? 0 : reader.ReadByte());
        }

        public static Transform ReadTransform(this NetworkReader reader)
        {
            var identity = reader.ReadNetworkIdentity();
            return identity != null ? identity.transform : null;
        }

        public static GameObject ReadGameObject(this NetworkReader reader)
        {
            var identity = reader.ReadNetworkIdentity();
            return identity != null ? identity.gameObject : null;
        }

        public static Texture2D ReadTexture2D(this NetworkReader reader)
        {
            int width = reader.ReadVarInt();
            if (width == -1) return null;
            int height = reader.ReadVarInt();
            if (width <= 0 || height <= 0) throw new InvalidDataException($"Invalid texture size {width}x{height}.");
            if ((long)width * height * 4 > reader.Remaining)
                throw new EndOfStreamException($"Wanted {(long)width * height * 4} bytes of {width}x{height} pixels but only {reader.Remaining} remain.");
            var pixels = new Color32[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = reader.ReadColor32();
            // The texture's Apply method is never called here. SetPixels32 therefore changes only
            // the CPU copy of the pixels, and Unity shows them only after Texture2D.Apply uploads
            // them. Mirror's reader calls Apply before returning the texture.
            var texture = new Texture2D(width, height);
            texture.SetPixels32(pixels);
            return texture;
        }

        public static Sprite ReadSprite(this NetworkReader reader)
        {
            var texture = reader.ReadTexture2D();
            return texture == null ? null : Sprite.Create(texture, reader.ReadRect(), reader.ReadVector2());
        }

        public static List<T> ReadList<T>(this NetworkReader reader)
        {
            int count = reader.ReadVarInt();
            if (count == -1) return null;
            if (count < 0) throw new InvalidDataException($"Invalid list count {count}.");
            var list = new List<T>(Math.Min(count, reader.Remaining));
            for (int i = 0; i < count; i++) list.Add(reader.Read<T>());
            return list;
        }
    }
}
