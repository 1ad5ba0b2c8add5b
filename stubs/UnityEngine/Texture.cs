// Stands in for the Unity engine: textures kept as pixels in memory, PNG encoding, image loading, texture copies.
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>
    /// Keeps texture pixels as Color32 arrays in memory, so reads, writes, PNG output and image
    /// loading act on that array rather than on a GPU copy.
    /// </summary>
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }

    // Pixels are stored row by row from the bottom row (y = 0) up, as in Unity.
    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        internal TextureFormat format;
        static Texture2D white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// Both mipChain and linear are ignored and no mipmap levels exist, unlike Unity, where
        /// these arguments choose mipmaps and color space.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4);
                    for (int i = 0; i < 16; i++) white.pixels[i] = new Color32(255, 255, 255, 255);
                }
                return white;
            }
        }

        internal void Resize(int w, int h)
        {
            width = w; height = h;
            pixels = new Color32[w * h];
        }

        int Wrap(int i, int n)
        {
            // Mirror and MirrorOnce fall through to repeating in this stub, where Unity reflects
            // the coordinates.
            if (wrapMode == TextureWrapMode.Clamp) return i < 0 ? 0 : i >= n ? n - 1 : i;
            return ((i % n) + n) % n;
        }

        public void SetPixel(int x, int y, Color color)
        {
            Color32 c = color;
            if (format == TextureFormat.RGB24) c.a = 255;
            pixels[Wrap(x, width) + Wrap(y, height) * width] = c;
        }

        public Color GetPixel(int x, int y) { return pixels[Wrap(x, width) + Wrap(y, height) * width]; }

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x = (int)Math.Floor(fx), y = (int)Math.Floor(fy);
            float tx = fx - x, ty = fy - y;
            Color bottom = Color.Lerp(GetPixel(x, y), GetPixel(x + 1, y), tx);
            Color top = Color.Lerp(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < pixels.Length; i++) SetPixel(i % width, i / width, colors[i]);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
            if (format == TextureFormat.RGB24) for (int i = 0; i < pixels.Length; i++) pixels[i].a = 255;
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public Color[] GetPixels() { return Array.ConvertAll(pixels, c => (Color)c); }

        // There is no renderer: the screen area read holds blank pixels.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = Math.Max(0, destY); y < Math.Min(height, destY + (int)source.height); y++)
                for (int x = Math.Max(0, destX); x < Math.Min(width, destX + (int)source.width); x++)
                    pixels[x + y * width] = new Color32(0, 0, 0, 255);
        }

        /// <summary>
        /// Does nothing, because pixels are read straight from the array; in Unity, changes made by
        /// SetPixel only reach the GPU after Apply.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var raw = new byte[(w * 4 + 1) * h];
            for (int row = 0, o = 0; row < h; row++)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = tex.pixels[x + (h - 1 - row) * w];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x9C);
            using (var d = new DeflateStream(z, CompressionLevel.Optimal, true)) d.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (byte v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
            WriteUInt(z, b << 16 | a);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new MemoryStream();
            WriteUInt(ihdr, (uint)w); WriteUInt(ihdr, (uint)h);
            // Always writes 8-bit RGBA, color type 6, whereas Unity's EncodeToPNG leaves out the
            // alpha channel for an RGB24 texture.
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteUInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static uint[] crcTable;

        static void Chunk(Stream s, string type, byte[] data)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            Array.Copy(data, 0, body, 4, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte v in body) crc = crcTable[(crc ^ v) & 0xFF] ^ (crc >> 8);
            WriteUInt(s, (uint)data.Length);
            s.Write(body, 0, body.Length);
            WriteUInt(s, crc ^ 0xFFFFFFFF);
        }

        // PNG, JPEG and the other formats System.Drawing reads; the texture takes the image's size.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                using (var ms = new MemoryStream(data))
                using (var bmp = new System.Drawing.Bitmap(ms))
                {
                    int w = bmp.Width, h = bmp.Height;
                    var bits = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    var row = new byte[w * 4];
                    tex.Resize(w, h);
                    // Every loaded image becomes RGBA32 in this stub, whereas Unity loads a JPG
                    // into RGB24.
                    tex.format = TextureFormat.RGBA32;
                    for (int y = 0; y < h; y++)
                    {
                        Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, row.Length);
                        for (int x = 0; x < w; x++)
                            tex.pixels[x + (h - 1 - y) * w] = new Color32(row[x * 4 + 2], row[x * 4 + 1], row[x * 4], row[x * 4 + 3]);
                    }
                    bmp.UnlockBits(bits);
                }
                return true;
            }
            catch (Exception) { return false; }
        }
    }

    public static class Graphics
    {
        public static void CopyTexture(Texture src, Texture dst)
        {
            var s = src as Texture2D; var d = dst as Texture2D;
            if (s == null || d == null || s.width != d.width || s.height != d.height) throw new ArgumentException("Graphics.CopyTexture called with mismatching texture sizes");
            Array.Copy(s.pixels, d.pixels, s.pixels.Length);
        }
    }
}
