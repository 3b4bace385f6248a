/*
 * Three loaders turn texture file bytes into a Texture2D: KTX, DDS and TGA. Each first checks the
 * header with its Is…Texture test. It then reads the header fields and builds one byte buffer laid
 * out the way LoadRawTextureData expects: compressed blocks as stored, or pixels converted to
 * RGB24/RGBA32. TextureBytes.Create turns that buffer into the texture. Input that fails a check,
 * is truncated or is of an unsupported kind gives null.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// KTX 1.1 textures (ETC/ETC2, DXT, PVRTC or plain RGB(A)): the texture gets the header's size and format and
    /// the file's mip levels as raw data.
    /// </summary>
    public static class KTXLoader
    {
        static readonly byte[] Magic = { 0xAB, 0x4B, 0x54, 0x58, 0x20, 0x31, 0x31, 0xBB, 0x0D, 0x0A, 0x1A, 0x0A };

        public static bool IsKTXTexture(byte[] data)
        {
            return TextureBytes.StartsWith(data, Magic) && data.Length >= 64;
        }

        public static Texture2D Load(byte[] data)
        {
            if (!IsKTXTexture(data))
            {
                return null;
            }
            // The header's endianness field at offset 12 tells how every later 32-bit field is
            // stored; when it does not read back as the reference value in little-endian order,
            // all fields are read big-endian.
            bool big = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(data, 12, 4)) != 0x04030201;
            Func<int, int> u32 = offset => big
                ? (int)BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(data, offset, 4))
                : (int)BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(data, offset, 4));
            // KTX header fields: glFormat at 24, glInternalFormat at 28, pixel width at 36, height
            // at 40, mip level count at 56, key/value data length at 60; a level count of 0 is
            // treated as 1.
            int glFormat = u32(24), glInternalFormat = u32(28), width = u32(36), height = u32(40);
            int levels = Math.Max(1, u32(56));
            // Image data starts after the 64-byte header and the key/value block.
            int offset = 64 + u32(60);
            var raw = new List<byte>();
            int read = 0;
            // Each level is a 4-byte size followed by that many bytes, padded to a multiple of 4
            // (size 6 advances 8). A truncated level ends the loop, and read counts only the
            // complete levels, which become the mip count.
            for (; read < levels && offset + 4 <= data.Length; read++)
            {
                int size = u32(offset);
                offset += 4;
                if (size < 0 || offset + size > data.Length)
                {
                    break;
                }
                raw.AddRange(new ArraySegment<byte>(data, offset, size));
                offset += (size + 3) & ~3;
            }
            // Not even the first level is complete.
            if (read == 0)
            {
                return null;
            }
            return TextureBytes.Create(width, height, ToFormat(glInternalFormat, glFormat), read, raw.ToArray());
        }

        /// <summary>
        /// Known internal formats map directly; any other falls back to plain RGB24 or RGBA32 by
        /// glFormat.
        /// </summary>
        static TextureFormat ToFormat(int glInternalFormat, int glFormat)
        {
            switch (glInternalFormat)
            {
                case 0x8D64: return TextureFormat.ETC_RGB4;      // GL_ETC1_RGB8_OES
                case 0x9274: return TextureFormat.ETC2_RGB;      // GL_COMPRESSED_RGB8_ETC2
                case 0x9276: return TextureFormat.ETC2_RGBA1;    // GL_COMPRESSED_RGB8_PUNCHTHROUGH_ALPHA1_ETC2
                case 0x9278: return TextureFormat.ETC2_RGBA8;    // GL_COMPRESSED_RGBA8_ETC2_EAC
                case 0x83F0: case 0x83F1: return TextureFormat.DXT1;
                case 0x83F3: return TextureFormat.DXT5;
                case 0x8C00: return TextureFormat.PVRTC_RGB4;
                case 0x8C02: return TextureFormat.PVRTC_RGBA4;
                case 0x8D62: return TextureFormat.RGB565;
                case 0x8056: return TextureFormat.RGBA4444;
            }
            return glFormat == 0x1907 ? TextureFormat.RGB24 : TextureFormat.RGBA32;   // GL_RGB, else GL_RGBA
        }
    }

    /// <summary>
    /// DDS textures: DXT1 and DXT5 kept compressed, uncompressed 24/32-bit turned into RGB24/RGBA32 by the
    /// header's channel masks. Other kinds are not supported (null).
    /// </summary>
    public static class DDSLoader
    {
        public static bool IsDDSTexture(byte[] data)
        {
            return TextureBytes.StartsWith(data, new byte[] { 0x44, 0x44, 0x53, 0x20 }) && data.Length >= 128;
        }

        // mipLevels: how many of the file's levels to keep (-1: all).
        public static Texture2D Load(byte[] data, int mipLevels)
        {
            if (!IsDDSTexture(data))
            {
                return null;
            }
            Func<int, int> u32 = offset => BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(data, offset, 4));
            // DDS header fields: height at 12, width at 16, mip count at 28, pixel-format flags at
            // 80, fourCC at 84, bit count at 88 and channel masks from 92.
            int height = u32(12), width = u32(16);
            int levels = Math.Max(1, u32(28));
            if (mipLevels > 0)
            {
                levels = Math.Min(levels, mipLevels);
            }
            int pfFlags = u32(80), bits = u32(88);
            string fourCC = System.Text.Encoding.ASCII.GetString(data, 84, 4);
            const int header = 128;

            // Flag 0x4 means the fourCC names a compressed format.
            if ((pfFlags & 0x4) != 0)
            {
                // DXT1 stores each 4x4 block in 8 bytes, DXT5 in 16.
                int blockBytes = fourCC == "DXT1" ? 8 : fourCC == "DXT5" ? 16 : 0;
                if (blockBytes == 0)
                {
                    return null;
                }
                int size = 0;
                for (int i = 0, w = width, h = height; i < levels; i++, w = Math.Max(1, w / 2), h = Math.Max(1, h / 2))
                {
                    // Each level counts whole blocks, and each level halves the size down to a
                    // minimum of 1. Example: 10x6 DXT1 is 3*2*8 = 48 bytes, then 5x3 is 2*1*8 =
                    // 16.
                    size += Math.Max(1, (w + 3) / 4) * Math.Max(1, (h + 3) / 4) * blockBytes;
                }
                // Never copies past the end of the file.
                size = Math.Min(size, data.Length - header);
                var raw = new byte[size];
                Buffer.BlockCopy(data, header, raw, 0, size);
                return TextureBytes.Create(width, height, fourCC == "DXT1" ? TextureFormat.DXT1 : TextureFormat.DXT5, levels, raw);
            }

            if (bits != 24 && bits != 32)
            {
                return null;
            }
            // First level only, channels reordered to R, G, B(, A) by the masks.
            int[] masks = { u32(92), u32(96), u32(100), (pfFlags & 0x1) != 0 ? u32(104) : 0 };
            int inBytes = bits / 8, outBytes = bits == 32 ? 4 : 3;
            int pixels = width * height;
            if (header + pixels * inBytes > data.Length)
            {
                return null;
            }
            var output = new byte[pixels * outBytes];
            for (int p = 0; p < pixels; p++)
            {
                uint value = 0;
                for (int b = 0; b < inBytes; b++)
                {
                    // Assembles the pixel's bytes as a little-endian value so the masks can select
                    // channels.
                    value |= (uint)data[header + p * inBytes + b] << (8 * b);
                }
                for (int c = 0; c < outBytes; c++)
                {
                    output[p * outBytes + c] = masks[c] == 0 ? (byte)255 : TextureBytes.Channel(value, (uint)masks[c]);
                }
            }
            return TextureBytes.Create(width, height, bits == 32 ? TextureFormat.RGBA32 : TextureFormat.RGB24, 1, output);
        }
    }

    /// <summary>
    /// TGA images (truecolor 24/32-bit or 8-bit grey, plain or RLE, no colour map), decoded to RGBA32 with the
    /// bottom row first, as Unity stores textures.
    /// </summary>
    public static class TGALoader
    {
        // TGA has no leading magic: the 18-byte header must describe one of the supported kinds.
        public static bool IsTGATexture(byte[] data)
        {
            // Byte 1 is the colour-map type, which must be 0.
            if (data == null || data.Length < 18 || data[1] != 0)
            {
                return false;
            }
            int type = data[2], bpp = data[16];
            // Types 2 and 10 are truecolor, 3 and 11 grey; 10 and 11 are the RLE forms.
            bool grey = type == 3 || type == 11, color = type == 2 || type == 10;
            return (grey && bpp == 8 || color && (bpp == 24 || bpp == 32))
                && Width(data) > 0 && Height(data) > 0;
        }

        // The second argument is the mip level count of other loaders; a TGA has a single level.
        public static Texture2D Load(byte[] data, int mipLevels)
        {
            if (!IsTGATexture(data))
            {
                return null;
            }
            int width = Width(data), height = Height(data);
            int bytes = data[16] / 8;
            // Descriptor bit 0x20 marks rows stored top to bottom.
            bool rle = data[2] >= 9, topDown = (data[17] & 0x20) != 0;
            // Pixel data follows the 18-byte header and an image ID whose length is byte 0.
            int src = 18 + data[0];
            var pixels = new byte[width * height * 4];
            int count = width * height;
            for (int p = 0; p < count;)
            {
                int run = 1;
                bool repeat = false;
                if (rle)
                {
                    if (src >= data.Length)
                    {
                        return null;
                    }
                    // An RLE packet header with the high bit set repeats the next pixel run times;
                    // otherwise run literal pixels follow. The low 7 bits plus one give run, so
                    // 0x83 means four copies of one pixel.
                    repeat = (data[src] & 0x80) != 0;
                    run = (data[src++] & 0x7F) + 1;
                }
                // The check on p stops a run from writing past the last pixel.
                for (int i = 0; i < run && p < count; i++, p++)
                {
                    if (src + bytes > data.Length)
                    {
                        return null;
                    }
                    int row = p / width, col = p % width;
                    // Top-down files have their rows flipped so row 0 of the buffer is the bottom
                    // of the image.
                    int dst = ((topDown ? height - 1 - row : row) * width + col) * 4;
                    if (bytes == 1)
                    {
                        pixels[dst] = pixels[dst + 1] = pixels[dst + 2] = data[src];
                        pixels[dst + 3] = 255;
                    }
                    else
                    {
                        // TGA stores blue, green, red (, alpha); they are swapped into RGBA order.
                        pixels[dst] = data[src + 2];
                        pixels[dst + 1] = data[src + 1];
                        pixels[dst + 2] = data[src];
                        pixels[dst + 3] = bytes == 4 ? data[src + 3] : (byte)255;
                    }
                    // A repeat packet reuses one source pixel and moves past it only after its
                    // last copy.
                    if (!repeat || i == run - 1)
                    {
                        src += bytes;
                    }
                }
            }
            return TextureBytes.Create(width, height, TextureFormat.RGBA32, 1, pixels);
        }

        /// <summary>
        /// Width and height are 16-bit little-endian values.
        /// </summary>
        static int Width(byte[] data) { return data[12] | data[13] << 8; }

        static int Height(byte[] data) { return data[14] | data[15] << 8; }
    }

    static class TextureBytes
    {
        public static bool StartsWith(byte[] data, byte[] magic)
        {
            return data != null && data.Length >= magic.Length && new ReadOnlySpan<byte>(data, 0, magic.Length).SequenceEqual(magic);
        }

        // The channel selected by mask, scaled to 0..255.
        public static byte Channel(uint value, uint mask)
        {
            // The shift moves the masked bits down to bit 0, and max is the channel's full value.
            // The result scales to 0..255, so a 5-bit mask 0x1F with value 31 gives 255. DDSLoader
            // never passes a zero mask here.
            int shift = System.Numerics.BitOperations.TrailingZeroCount(mask);
            uint max = mask >> shift;
            return (byte)(((value & mask) >> shift) * 255 / max);
        }

        public static Texture2D Create(int width, int height, TextureFormat format, int mipCount, byte[] raw)
        {
            // The false argument makes the texture treat its colours as sRGB rather than linear.
            var tex = new Texture2D(width, height, format, mipCount, false);
            tex.LoadRawTextureData(raw);
            tex.Apply();
            return tex;
        }
    }
}
