// Stand-in for Unity's textures and sprites: Texture, Texture2D, RenderTexture, Sprite, Graphics.Blit, Bounds (Unity is not on this machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34,
        ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size
        {
            get { return extents * 2f; }
            set { extents = value * 0.5f; }
        }

        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = Vector3.Min(min, point), hi = Vector3.Max(max, point);
            center = (lo + hi) * 0.5f;
            extents = (hi - lo) * 0.5f;
        }
    }

    // Pixels are kept as colours, bottom row first as in Unity; nothing is uploaded anywhere.
    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;
        protected Color[] m_Pixels;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public TextureWrapMode wrapModeW { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode
        {
            get { return wrapModeU; }
            set { wrapModeU = wrapModeV = wrapModeW = value; }
        }

        internal virtual Color[] Pixels()
        {
            return m_Pixels ?? (m_Pixels = new Color[Math.Max(0, m_Width * m_Height)]);
        }

        private static int Wrap(int i, int n, TextureWrapMode mode)
        {
            if (mode == TextureWrapMode.Repeat)
            {
                return ((i % n) + n) % n;
            }
            return Math.Min(Math.Max(i, 0), n - 1);
        }

        // Point sampling at normalised coordinates, honouring the wrap modes.
        internal Color Sample(float u, float v)
        {
            if (m_Width <= 0 || m_Height <= 0)
            {
                return Color.clear;
            }
            int x = Wrap((int)Math.Floor(u * m_Width), m_Width, wrapModeU);
            int y = Wrap((int)Math.Floor(v * m_Height), m_Height, wrapModeV);
            return Pixels()[y * m_Width + x];
        }
    }

    public class Texture2D : Texture
    {
        private static Texture2D s_White;
        private byte[] m_Encoded;

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain ? -1 : 1, false)
        {
        }

        // mipCount -1: the full chain.
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("Failed to create texture because of invalid parameters.");
            }
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            mipmapCount = mipCount < 0 ? 1 + (int)Math.Floor(Math.Log(Math.Max(width, height), 2)) : mipCount;
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    Array.Fill(s_White.Pixels(), Color.white);
                }
                return s_White;
            }
        }

        // Reads the size from the PNG (IHDR) or JPEG (SOFn) header and keeps the file; PNG pixels are decoded when read.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            int w, h;
            if (data == null || !(PngSize(data, out w, out h) || JpegSize(data, out w, out h)))
            {
                return false;
            }
            m_Width = w;
            m_Height = h;
            m_Encoded = data;
            m_Pixels = null;
            format = data[0] == 0x89 ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            return true;
        }

        // Raw data in the texture's own format, every mip level: the uncompressed formats are read into pixels
        // (first level); compressed (GPU) data is kept as given and reads as opaque white.
        public void LoadRawTextureData(byte[] data)
        {
            int size = format == TextureFormat.RGBAFloat ? 16 : format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 ? 1
                : format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32 || format == TextureFormat.BGRA32 ? 4 : 0;
            int block = format == TextureFormat.DXT5 || format == TextureFormat.ETC2_RGBA8 ? 16
                : format == TextureFormat.DXT1 || format == TextureFormat.ETC_RGB4 || format == TextureFormat.ETC2_RGB || format == TextureFormat.ETC2_RGBA1 ? 8 : 0;
            long needed = 0;
            for (int i = 0, w = m_Width, h = m_Height; i < mipmapCount; i++, w = Math.Max(1, w / 2), h = Math.Max(1, h / 2))
            {
                needed += size > 0 ? (long)w * h * size : (long)((w + 3) / 4) * ((h + 3) / 4) * block;
            }
            if (data.Length < needed)
            {
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            m_Encoded = null;
            m_Pixels = null;
            // Formats that are in neither table, such as RGB565 or RHalf, get size and block 0.
            // For them any array passes the length check and the texture reads as opaque white in
            // this stub, whereas Unity loads their pixels.
            if (size == 0)
            {
                m_Encoded = data;
                return;
            }
            Color[] px = new Color[m_Width * m_Height];
            for (int i = 0; i < px.Length; i++)
            {
                int o = i * size;
                switch (format)
                {
                    case TextureFormat.RGBAFloat:
                        px[i] = new Color(BitConverter.ToSingle(data, o), BitConverter.ToSingle(data, o + 4), BitConverter.ToSingle(data, o + 8), BitConverter.ToSingle(data, o + 12));
                        break;
                    case TextureFormat.RGBA32:
                        px[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
                        break;
                    case TextureFormat.ARGB32:
                        px[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]);
                        break;
                    case TextureFormat.BGRA32:
                        px[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]);
                        break;
                    case TextureFormat.RGB24:
                        px[i] = new Color32(data[o], data[o + 1], data[o + 2], 255);
                        break;
                    default:
                        px[i] = new Color32(255, 255, 255, data[o]);
                        break;
                }
            }
            m_Pixels = px;
        }

        internal override Color[] Pixels()
        {
            if (m_Pixels == null && m_Encoded != null)
            {
                m_Pixels = DecodePng(m_Encoded, m_Width, m_Height);
            }
            return base.Pixels();
        }

        public Color GetPixel(int x, int y)
        {
            return Sample((x + 0.5f) / m_Width, (y + 0.5f) / m_Height);
        }

        // Copies pixels of the active RenderTexture (as Unity reads the frame buffer).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt == null)
            {
                // With no active RenderTexture this stub copies nothing, while Unity reads from
                // the screen in that case.
                return;
            }
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height && dx >= 0 && dy >= 0 && dx < m_Width && dy < m_Height)
                    {
                        Pixels()[dy * m_Width + dx] = rt.Pixels()[sy * rt.width + sx];
                    }
                }
            }
        }

        /// <summary>
        /// Empty in this stub. Pixel writes are already visible to sampling and no mip levels are
        /// built. In Unity, Apply uploads the pixels to the GPU, regenerates the mip chain when
        /// updateMipmaps is true, and drops the CPU copy when makeNoLongerReadable is true.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        private static bool PngSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length < 33 || d[0] != 0x89 || d[1] != 'P' || d[2] != 'N' || d[3] != 'G' || d[12] != 'I' || d[15] != 'R')
            {
                return false;
            }
            w = BigEndian(d, 16);
            h = BigEndian(d, 20);
            return w > 0 && h > 0;
        }

        private static bool JpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
            {
                return false;
            }
            int i = 2;
            while (i + 9 < d.Length && d[i] == 0xFF)
            {
                int marker = d[i + 1];
                int length = (d[i + 2] << 8) | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + length;
            }
            return false;
        }

        private static int BigEndian(byte[] d, int i)
        {
            return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        }

        // PNG (non-interlaced, any bit depth and colour type) to pixels; anything else (JPEG, compressed data) reads as opaque white.
        private static Color[] DecodePng(byte[] d, int w, int h)
        {
            var px = new Color[w * h];
            int pw, ph;
            if (!PngSize(d, out pw, out ph) || pw != w || ph != h || d[28] != 0)
            {
                Array.Fill(px, Color.white);
                return px;
            }
            int depth = d[24], type = d[25];
            int channels = type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 1;
            byte[] palette = null, alpha = null;
            var idat = new MemoryStream();
            for (int i = 8; i + 8 <= d.Length;)
            {
                int len = BigEndian(d, i);
                string kind = System.Text.Encoding.ASCII.GetString(d, i + 4, 4);
                if (kind == "PLTE") { palette = new byte[len]; Array.Copy(d, i + 8, palette, 0, len); }
                if (kind == "tRNS") { alpha = new byte[len]; Array.Copy(d, i + 8, alpha, 0, len); }
                if (kind == "IDAT") { idat.Write(d, i + 8, len); }
                i += 12 + len;
            }
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                z.CopyTo(raw);
            }
            byte[] data = raw.ToArray();
            int stride = (w * channels * depth + 7) / 8, bpp = Math.Max(1, channels * depth / 8);
            var prev = new byte[stride];
            var row = new byte[stride];
            int max = (1 << Math.Min(depth, 8)) - 1;
            var s = new int[channels];
            for (int y = 0; y < h; y++)
            {
                int filter = data[y * (stride + 1)];
                Array.Copy(data, y * (stride + 1) + 1, row, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? row[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2
                        : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    row[i] = (byte)(row[i] + add);
                }
                for (int x = 0; x < w; x++)
                {
                    for (int k = 0; k < channels; k++)
                    {
                        int n = x * channels + k;
                        s[k] = depth == 16 ? row[n * 2] : depth == 8 ? row[n] : (row[n * depth / 8] >> (8 - depth - (n * depth % 8))) & max;
                    }
                    Color c;
                    if (type == 3)
                    {
                        int e = s[0];
                        c = palette != null && e * 3 + 2 < palette.Length
                            ? (Color)new Color32(palette[e * 3], palette[e * 3 + 1], palette[e * 3 + 2], alpha != null && e < alpha.Length ? alpha[e] : (byte)255)
                            : Color.clear;
                    }
                    else
                    {
                        float f = depth == 16 ? 255f : max;
                        float g = s[0] / f;
                        c = type == 0 ? new Color(g, g, g, 1f) : type == 4 ? new Color(g, g, g, s[1] / f)
                            : new Color(s[0] / f, s[1] / f, s[2] / f, type == 6 ? s[3] / f : 1f);
                    }
                    px[(h - 1 - y) * w + x] = c;
                }
                Array.Copy(row, prev, stride);
            }
            return px;
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_Free = new List<RenderTexture>();

        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            // A released texture is reused on width and height alone, and depthBuffer, format and
            // readWrite are ignored. Unity's pool also matches on those settings.
            RenderTexture rt = s_Free.Find(t => t.width == width && t.height == height);
            if (rt != null)
            {
                s_Free.Remove(rt);
                return rt;
            }
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_Free.Contains(temp))
            {
                s_Free.Add(temp);
            }
        }
    }

    public static class Graphics
    {
        // Each destination pixel takes the source texel at its uv * scale + offset (point sampling).
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            RenderTexture target = dest ?? RenderTexture.active;
            if (source == null || target == null)
            {
                return;
            }
            Color[] px = target.Pixels();
            for (int y = 0; y < target.height; y++)
            {
                for (int x = 0; x < target.width; x++)
                {
                    // The source's filterMode is ignored here, whereas in Unity a Bilinear texture
                    // is blitted with bilinear filtering.
                    px[y * target.width + x] = source.Sample((x + 0.5f) / target.width * scale.x + offset.x, (y + 0.5f) / target.height * scale.y + offset.y);
                }
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// extrude and meshType are ignored in this stub; Unity uses them to build the sprite's
        /// mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture != null ? texture.name : ""
            };
        }

        // Local-space bounds: the rectangle in units, placed so that the pivot is at the origin.
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width, rect.height) / pixelsPerUnit;
                Vector2 centre = (new Vector2(rect.width, rect.height) * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(centre, size);
            }
        }
    }
}
