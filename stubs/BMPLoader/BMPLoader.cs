// Replacement for B83.Image.BMP's BMPLoader (Bunny83's BMP loader for Unity, third-party code the game's SharedTextures calls).
using System;
using System.Buffers.Binary;
using System.Numerics;
using UnityEngine;

namespace B83.Image.BMP
{
    /// <summary>
    /// A decoded BMP: RGBA pixels, bottom row first (as Unity stores textures).
    /// </summary>
    public class BMPImage
    {
        public int width;
        public int height;
        /// <summary>
        /// This stub's image holds only a width, a height and a raw RGBA byte array, while the B83
        /// BMPImage holds the parsed headers and its pixels as a Color32 array.
        /// </summary>
        public byte[] rgba;

        public Texture2D ToTexture2D()
        {
            var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            tex.LoadRawTextureData(rgba);
            tex.Apply();
            return tex;
        }
    }

    /// <summary>
    /// Windows bitmaps: 1/4/8-bit palette, 16/24/32-bit RGB or bit fields, bottom-up or top-down rows.
    /// RLE-compressed files are not read (null).
    /// </summary>
    public class BMPLoader
    {
        // 32-bit files without an alpha mask: take the fourth byte as alpha (otherwise opaque).
        public bool ForceAlphaReadWhenPossible;

        public BMPImage LoadBMP(byte[] data)
        {
            if (data == null || data.Length < 26 || data[0] != 'B' || data[1] != 'M')
            {
                return null;
            }
            Func<int, int> u16 = o => BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(data, o, 2));
            Func<int, uint> u32 = o => BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(data, o, 4));
            int pixelOffset = (int)u32(10), headerSize = (int)u32(14);
            bool core = headerSize == 12;
            int width = core ? u16(18) : (int)u32(18);
            int height = core ? u16(20) : (int)u32(22);
            int bpp = core ? u16(24) : u16(28);
            uint compression = core ? 0 : u32(30);
            bool topDown = height < 0;
            height = Math.Abs(height);
            // Any compression value other than 0 (none) or 3 (bit fields) gives null here, while
            // the B83 loader decodes 8-bit and 4-bit RLE files.
            if (width <= 0 || height == 0 || (compression != 0 && compression != 3))
            {
                return null;
            }

            uint[] masks = { 0, 0, 0, 0 };
            int paletteOffset = 14 + headerSize;
            if (compression == 3)
            {
                int at = headerSize >= 52 ? 54 : paletteOffset;
                for (int i = 0; i < 4 && (i < 3 || headerSize >= 56); i++)
                {
                    masks[i] = u32(at + i * 4);
                }
                if (headerSize < 52)
                {
                    paletteOffset += 12;
                }
            }
            else if (bpp == 16)
            {
                masks = new uint[] { 0x7C00, 0x3E0, 0x1F, 0 };
            }
            else if (bpp == 32)
            {
                masks = new uint[] { 0xFF0000, 0xFF00, 0xFF, ForceAlphaReadWhenPossible ? 0xFF000000 : 0 };
            }

            int entry = core ? 3 : 4;
            int colors = bpp <= 8 ? (core || u32(46) == 0 ? 1 << bpp : (int)u32(46)) : 0;
            int stride = ((width * bpp + 31) / 32) * 4;
            if (pixelOffset + stride * (height - 1) + (width * bpp + 7) / 8 > data.Length || paletteOffset + colors * entry > data.Length)
            {
                return null;
            }

            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int row = pixelOffset + y * stride;
                int outRow = topDown ? height - 1 - y : y;
                for (int x = 0; x < width; x++)
                {
                    int o = (outRow * width + x) * 4;
                    if (bpp <= 8)
                    {
                        int bit = x * bpp;
                        int index = (data[row + bit / 8] >> (8 - bpp - bit % 8)) & ((1 << bpp) - 1);
                        int p = paletteOffset + Math.Min(index, colors - 1) * entry;
                        rgba[o] = data[p + 2];
                        rgba[o + 1] = data[p + 1];
                        rgba[o + 2] = data[p];
                        rgba[o + 3] = 255;
                    }
                    else if (bpp == 24)
                    {
                        int p = row + x * 3;
                        rgba[o] = data[p + 2];
                        rgba[o + 1] = data[p + 1];
                        rgba[o + 2] = data[p];
                        rgba[o + 3] = 255;
                    }
                    else if (bpp == 16 || bpp == 32)
                    {
                        uint v = bpp == 16 ? (uint)u16(row + x * 2) : u32(row + x * 4);
                        for (int c = 0; c < 4; c++)
                        {
                            rgba[o + c] = masks[c] == 0 ? (byte)255 : Channel(v, masks[c]);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return new BMPImage { width = width, height = height, rgba = rgba };
        }

        static byte Channel(uint value, uint mask)
        {
            int shift = BitOperations.TrailingZeroCount(mask);
            return (byte)(((value & mask) >> shift) * 255 / (mask >> shift));
        }
    }
}
