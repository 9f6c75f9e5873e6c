// Stand-in for the Unity engine's textures and sprites: they keep their texels (PNG in and out included) and draw nothing.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, RGBA4444 = 13, BGRA32 = 14,
        RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, RG16 = 62, R8 = 63,
    }
    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15,
        R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20, RG16 = 25,
    }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        internal int w, h;

        protected Texture() { }

        public virtual int width { get => w; set => throw new NotSupportedException("Setting the width of this texture is not supported."); }
        public virtual int height { get => h; set => throw new NotSupportedException("Setting the height of this texture is not supported."); }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;

        internal virtual Color[] ReadColors() => new Color[w * h];
        // The texels as the GPU would hand them back: channel order and size of the texture's format.
        internal virtual byte[] RawBytes() => Pack(ReadColors(), "RGBA", 1);

        internal static byte[] Pack(Color[] px, string layout, int size)
        {
            var bytes = new byte[px.Length * layout.Length * size];
            int o = 0;
            foreach (var c in px)
                foreach (char ch in layout)
                {
                    float v = ch == 'R' ? c.r : ch == 'G' ? c.g : ch == 'B' ? c.b : c.a;
                    if (size == 1) bytes[o] = (byte)MathF.Round(Mathf.Clamp01(v) * 255f);
                    else if (size == 2) BitConverter.TryWriteBytes(bytes.AsSpan(o), (Half)v);
                    else BitConverter.TryWriteBytes(bytes.AsSpan(o), v);
                    o += size;
                }
            return bytes;
        }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are accepted and dropped: no mip levels exist and no colour space is
        /// recorded. Unity allocates a mip chain when mipChain is true and treats the texels as
        /// linear data when linear is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture dimensions must be positive.");
            name = "";
            Reinit(width, height, textureFormat);
        }

        public TextureFormat format { get; private set; }

        void Reinit(int width, int height, TextureFormat textureFormat)
        {
            w = width; h = height; format = textureFormat;
            pixels = new Color[w * h];
        }

        // What the texture's format keeps of a colour.
        Color Store(Color c)
        {
            switch (format)
            {
                case TextureFormat.RHalf: case TextureFormat.RGHalf: case TextureFormat.RGBAHalf:
                case TextureFormat.RFloat: case TextureFormat.RGFloat: case TextureFormat.RGBAFloat: return c;
                case TextureFormat.RGB24: case TextureFormat.RGB565: c.a = 1f; break;
                case TextureFormat.Alpha8: c = new Color(1f, 1f, 1f, c.a); break;
                case TextureFormat.R8: case TextureFormat.R16: c = new Color(c.r, 0f, 0f, 1f); break;
                case TextureFormat.RG16: c = new Color(c.r, c.g, 0f, 1f); break;
            }
            // Apart from the float and half formats, every format ends up as 8 bits per channel
            // here. Unity keeps each format's own precision, so RGB565, ARGB4444 and RGBA4444 keep
            // less, and R16 keeps more, than this stub does.
            return (Color32)c;
        }

        int Wrap(int v, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp: return Math.Clamp(v, 0, size - 1);
                case TextureWrapMode.Mirror:
                    int m = ((v % (2 * size)) + 2 * size) % (2 * size);
                    return m < size ? m : 2 * size - 1 - m;
                case TextureWrapMode.MirrorOnce: return Math.Clamp(v < 0 ? -v - 1 : v, 0, size - 1);
                default: return ((v % size) + size) % size;
            }
        }

        public Color GetPixel(int x, int y) => pixels[Wrap(y, h) * w + Wrap(x, w)];
        public void SetPixel(int x, int y, Color color) => pixels[Wrap(y, h) * w + Wrap(x, w)] = Store(color);

        public Color[] GetPixels() => (Color[])pixels.Clone();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) Array.Copy(pixels, (y + j) * w + x, result, j * blockWidth, blockWidth);
            return result;
        }
        public void SetPixels(Color[] colors) => SetPixels(0, 0, w, h, colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) pixels[(y + j) * w + x + i] = Store(colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() => Array.ConvertAll(pixels, c => (Color32)c);
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < w * h) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
        }
        void CheckBlock(int x, int y, int bw, int bh)
        {
            if (x < 0 || y < 0 || bw < 0 || bh < 0 || x + bw > w || y + bh > h)
                throw new ArgumentException($"Texture rectangle is out of bounds ({x},{y},{bw},{bh}) for a {w}x{h} texture.");
        }

        /// <summary>
        /// All three Apply overloads do nothing, because the texels are read straight back from the
        /// CPU array. Unity needs Apply to upload changed texels to the GPU. makeNoLongerReadable,
        /// which in Unity frees the CPU copy, leaves the texture readable here.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Copies from RenderTexture.active; with none active, the texels read are transparent.
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y, sw = (int)source.width, sh = (int)source.height;
            int rw = rt != null ? rt.width : Screen.width, rh = rt != null ? rt.height : Screen.height;
            if (sx < 0 || sy < 0 || sx + sw > rw || sy + sh > rh)
                Debug.LogError($"Trying to read pixel out of bounds: ({sx},{sy},{sw},{sh}) from a {rw}x{rh} target.");
            for (int j = 0; j < sh; j++)
                for (int i = 0; i < sw; i++)
                {
                    int x = destX + i, y = destY + j;
                    if (x < 0 || y < 0 || x >= w || y >= h) continue;
                    int px = sx + i, py = sy + j;
                    bool inside = px >= 0 && py >= 0 && px < rw && py < rh;
                    pixels[y * w + x] = Store(rt != null && inside ? rt.ReadPixel(px, py) : Color.clear);
                }
        }

        internal override Color[] ReadColors() => pixels;
        internal override byte[] RawBytes()
        {
            switch (format)
            {
                case TextureFormat.RGBAFloat: return Pack(pixels, "RGBA", 4);
                case TextureFormat.RGFloat: return Pack(pixels, "RG", 4);
                case TextureFormat.RFloat: return Pack(pixels, "R", 4);
                case TextureFormat.RGBAHalf: return Pack(pixels, "RGBA", 2);
                case TextureFormat.RGHalf: return Pack(pixels, "RG", 2);
                case TextureFormat.RHalf: return Pack(pixels, "R", 2);
                case TextureFormat.ARGB32: return Pack(pixels, "ARGB", 1);
                case TextureFormat.BGRA32: return Pack(pixels, "BGRA", 1);
                case TextureFormat.RGB24: return Pack(pixels, "RGB", 1);
                case TextureFormat.RG16: return Pack(pixels, "RG", 1);
                case TextureFormat.R8: return Pack(pixels, "R", 1);
                case TextureFormat.Alpha8: return Pack(pixels, "A", 1);
                default: return Pack(pixels, "RGBA", 1);
            }
        }

        internal void Load(int width, int height, Color32[] texels)
        {
            Reinit(width, height, TextureFormat.ARGB32);
            for (int i = 0; i < texels.Length; i++) pixels[i] = texels[i];
        }
    }

    // PNG in and out: 8-bit, non-interlaced. The texture's row 0 is the bottom one, so the file's first row is the last.
    public static class ImageConversion
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static readonly uint[] CrcTable = BuildCrcTable();

        static uint[] BuildCrcTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }
        static uint Crc(byte[] data, int offset, int count)
        {
            uint c = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++) c = CrcTable[(c ^ data[i]) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height, stride = w * 4 + 1;
            var px = tex.GetPixels32();
            var raw = new byte[stride * h];
            for (int row = 0; row < h; row++)
            {
                int o = row * stride + 1, src = (h - 1 - row) * w;
                for (int x = 0; x < w; x++, o += 4)
                {
                    var c = px[src + x];
                    raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b; raw[o + 3] = c.a;
                }
            }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, w);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
            header[8] = 8; header[9] = 6;
            byte[] packed;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                packed = ms.ToArray();
            }
            using var png = new MemoryStream();
            png.Write(Signature);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", packed);
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Array.Copy(data, 0, chunk, 8, data.Length);
            BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(data.Length + 8), Crc(chunk, 4, data.Length + 4));
            s.Write(chunk);
        }

        // Reads 8-bit greyscale, grey+alpha, RGB or RGBA PNGs (filters 0-4); false, with the texture unchanged, otherwise.
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        /// <summary>
        /// markNonReadable is ignored and the texels stay readable, unlike in Unity. JPG data,
        /// which Unity also decodes, returns false here.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            try
            {
                var img = DecodePng(data, out int w, out int h);
                if (img == null) return false;
                tex.Load(w, h, img);
                return true;
            }
            catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                return false;
            }
        }

        static Color32[] DecodePng(byte[] data, out int w, out int h)
        {
            w = h = 0;
            if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return null;
            int colorType = -1;
            using var idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(p));
                string type = Encoding.ASCII.GetString(data, p + 4, 4);
                if (len < 0 || p + 12 + len > data.Length) return null;
                var body = data.AsSpan(p + 8, len);
                if (type == "IHDR")
                {
                    w = BinaryPrimitives.ReadInt32BigEndian(body);
                    h = BinaryPrimitives.ReadInt32BigEndian(body.Slice(4));
                    colorType = body[9];
                    if (body[8] != 8 || body[12] != 0 || (colorType != 0 && colorType != 2 && colorType != 4 && colorType != 6)) return null;
                }
                else if (type == "IDAT") idat.Write(body);
                else if (type == "IEND") break;
                p += 12 + len;
            }
            if (colorType < 0 || w <= 0 || h <= 0 || (long)w * h > 1 << 26) return null;

            int bpp = colorType == 0 ? 1 : colorType == 4 ? 2 : colorType == 2 ? 3 : 4, stride = w * bpp;
            var raw = new byte[(stride + 1) * h];
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                for (int read = 0, n; read < raw.Length; read += n)
                    if ((n = z.Read(raw, read, raw.Length - read)) == 0) return null;

            var cur = new byte[stride];
            var prev = new byte[stride];
            var result = new Color32[w * h];
            for (int row = 0; row < h; row++)
            {
                int o = row * (stride + 1), filter = raw[o];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int x = raw[o + 1 + i];
                    cur[i] = (byte)(filter switch
                    {
                        0 => x,
                        1 => x + a,
                        2 => x + b,
                        3 => x + ((a + b) >> 1),
                        4 => x + Paeth(a, b, c),
                        _ => throw new InvalidDataException("Unknown PNG filter."),
                    });
                }
                int dst = (h - 1 - row) * w;
                for (int px = 0; px < w; px++)
                {
                    int s = px * bpp;
                    result[dst + px] = colorType switch
                    {
                        0 => new Color32(cur[s], cur[s], cur[s], 255),
                        4 => new Color32(cur[s], cur[s], cur[s], cur[s + 1]),
                        2 => new Color32(cur[s], cur[s + 1], cur[s + 2], 255),
                        _ => new Color32(cur[s], cur[s + 1], cur[s + 2], cur[s + 3]),
                    };
                }
                (cur, prev) = (prev, cur);
            }
            return result;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }

    public class RenderTexture : Texture
    {
        internal Color clearColor = Color.clear;
        internal Color[] pixels;
        bool created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            name = "";
            w = width; h = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public override int width { get => w; set { w = value; pixels = null; } }
        public override int height { get => h; set { h = value; pixels = null; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool enableRandomWrite { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool isPowerOfTwo { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;

        /// <summary>
        /// Create allocates nothing, and Release only drops the texels and the clear colour kept
        /// for reads. In Unity these calls create and free the GPU surface.
        /// </summary>
        public bool Create() { created = true; return true; }
        public void Release() { created = false; pixels = null; clearColor = Color.clear; }
        public bool IsCreated() => created;

        internal void Fill(Color c) { clearColor = c; pixels = null; created = true; }
        internal Color ReadPixel(int x, int y) => pixels != null ? pixels[y * w + x] : clearColor;
        internal override Color[] ReadColors()
        {
            if (pixels != null) return pixels;
            var all = new Color[w * h];
            Array.Fill(all, clearColor);
            return all;
        }
        internal override byte[] RawBytes()
        {
            var px = ReadColors();
            switch (format)
            {
                case RenderTextureFormat.ARGBFloat: return Pack(px, "RGBA", 4);
                case RenderTextureFormat.RGFloat: return Pack(px, "RG", 4);
                case RenderTextureFormat.RFloat: return Pack(px, "R", 4);
                case RenderTextureFormat.ARGBHalf: case RenderTextureFormat.DefaultHDR: return Pack(px, "RGBA", 2);
                case RenderTextureFormat.RGHalf: return Pack(px, "RG", 2);
                case RenderTextureFormat.RHalf: return Pack(px, "R", 2);
                case RenderTextureFormat.BGRA32: return Pack(px, "BGRA", 1);
                case RenderTextureFormat.RG16: return Pack(px, "RG", 1);
                case RenderTextureFormat.R8: return Pack(px, "R", 1);
                default: return Pack(px, "RGBA", 1);
            }
        }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // pivot is given relative to the rect (0..1) and read back in pixels, as the engine does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite { name = "", texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }
}
