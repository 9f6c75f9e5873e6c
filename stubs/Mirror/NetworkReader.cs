// Stand-in for the networking library's NetworkReader: real binary reading over a byte segment.
using System;
using System.IO;

namespace Mirror
{
    public static class Reader<T>
    {
        public static Func<NetworkReader, T> read;
    }

    public class NetworkReader
    {
        ArraySegment<byte> buffer;
        int position;

        public NetworkReader(byte[] bytes) : this(new ArraySegment<byte>(bytes)) { }
        public NetworkReader(ArraySegment<byte> segment) { buffer = segment.Array != null ? segment : new ArraySegment<byte>(Array.Empty<byte>()); }

        /// <summary>
        /// Setting Position outside 0 to Capacity throws ArgumentOutOfRangeException in this stub.
        /// In Mirror, Position is a plain public field that can be set past the end without a
        /// check.
        /// </summary>
        public int Position
        {
            get => position;
            set { if (value < 0 || value > buffer.Count) throw new ArgumentOutOfRangeException(nameof(value)); position = value; }
        }
        public int Remaining => buffer.Count - position;
        public int Capacity => buffer.Count;

        // Takes count bytes from the current position; the span points into the buffer.
        internal ReadOnlySpan<byte> Take(int count)
        {
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count), "Cannot read a negative number of bytes.");
            if (count > Remaining) throw new EndOfStreamException($"Wanted {count} bytes but only {Remaining} remain (position {position} of {buffer.Count}).");
            var span = new ReadOnlySpan<byte>(buffer.Array, buffer.Offset + position, count);
            position += count;
            return span;
        }

        public byte ReadByte() => Take(1)[0];

        public byte[] ReadBytes(int count) => Take(count).ToArray();

        public ArraySegment<byte> ReadBytesSegment(int count)
        {
            Take(count);
            return new ArraySegment<byte>(buffer.Array, buffer.Offset + position - count, count);
        }

        public T Read<T>()
        {
            var read = Reader<T>.read ?? throw new InvalidOperationException(
                $"No reader for {typeof(T)}: register Reader<{typeof(T).Name}>.read (GeneratedNetworkCode.InitReadWriters) before reading it.");
            return read(this);
        }
    }
}
