// Stand-in for UnityEngine.Texture2D (Unity engine): pixel array, PNG encoding, LoadImage (keeps the bytes, reads PNG/JPEG size).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Pixels live only in a managed array, which EncodeToPNG writes top row first as 8-bit RGBA
    /// PNG; Apply does nothing, as there is no GPU copy.
    /// </summary>
    public class Texture2D : Texture
    {
        Color32[] m_pixels;

        // Placeholder art (Resources.Load of a missing texture).
        Texture2D() : this(64, 64) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            // mipmapCount is 1 with mipmaps and 0 without, whereas Unity counts the whole mip
            // chain and reports 1 without mipmaps.
            m_width = width; m_height = height; this.format = format; mipmapCount = mipmap ? 1 : 0;
            m_pixels = new Color32[Math.Max(0, width * height)];
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        public byte[] rawImageData { get; private set; }

        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = c; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public bool Resize(int width, int height) { m_width = width; m_height = height; m_pixels = new Color32[width * height]; return true; }

        // Nothing is drawn, so the rendered area reads back as clear pixels.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.clear);
        }

        /// <summary>
        /// Unlike Unity, no pixels are decoded: the bytes are kept, only a PNG or JPEG size is
        /// read, and other data still returns true at 8x8.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            rawImageData = data;
            int w, h;
            if (!ReadSize(data, out w, out h)) { w = 8; h = 8; }
            Resize(w, h);
            return true;
        }

        static bool ReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte m = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = m_height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_width; x++)
                {
                    Color32 c = m_pixels[y * m_width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            Put(ihdr, 0, (uint)m_width); Put(ihdr, 4, (uint)m_height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Put(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            Put(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            var tail = new byte[4];
            Put(tail, 0, ~crc);
            s.Write(tail, 0, 4);
        }
    }
}
