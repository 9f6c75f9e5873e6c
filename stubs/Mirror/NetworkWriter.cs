// Stand-in for the networking library's NetworkWriter: real binary writing into a growable buffer.
using System;
using System.Collections.Generic;

namespace Mirror
{
    /// <summary>
    /// No comment is needed on most of this file.
    /// </summary>
    public static class Writer<T>
    {
        public static Action<NetworkWriter, T> write;
    }

    public class NetworkWriter
    {
        byte[] buffer = new byte[256];
        int position;

        public int Position
        {
            get => position;
            set { if (value < 0) throw new ArgumentOutOfRangeException(nameof(value)); EnsureCapacity(value); position = value; }
        }

        public void Reset() => position = 0;

        internal void EnsureCapacity(int size)
        {
            if (buffer.Length < size) Array.Resize(ref buffer, Math.Max(size, buffer.Length * 2));
        }

        // Reserves count bytes at the end and returns them for writing.
        internal Span<byte> Grow(int count)
        {
            EnsureCapacity(position + count);
            var span = new Span<byte>(buffer, position, count);
            position += count;
            return span;
        }

        public byte[] ToArray() => new ReadOnlySpan<byte>(buffer, 0, position).ToArray();
        public ArraySegment<byte> ToArraySegment() => new ArraySegment<byte>(buffer, 0, position);

        public void WriteByte(byte value) => Grow(1)[0] = value;

        public void WriteBytes(byte[] array, int offset, int count) =>
            new ReadOnlySpan<byte>(array, offset, count).CopyTo(Grow(count));

        public void Write<T>(T value)
        {
            // A type with no registered writer throws here, where Mirror logs an error and writes
            // nothing.
            var write = Writer<T>.write ?? throw new InvalidOperationException(
                $"No writer for {typeof(T)}: register Writer<{typeof(T).Name}>.write (GeneratedNetworkCode.InitReadWriters) before writing it.");
            write(this, value);
        }
    }
}
