// Stand-in for Unity's imported media assets: how Resources turns an image, sound, movie or mixer file into its object (Unity is not on this machine).
using System;
using System.IO;
using UnityEngine.Audio;
using UnityEngine.Video;

namespace UnityEngine
{
    // Called by Resources (same assembly). File: the asset's file; name: its Resources name; wanted: the type asked for.
    internal static class MediaAssets
    {
        // The asset, or null when the file is not a media file of a type that fits `wanted`.
        internal static Object FromFile(string file, string name, Type wanted)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object asset = null;
            switch (ext)
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = name };
                    if (tex.LoadImage(File.ReadAllBytes(file)))
                    {
                        asset = wanted == typeof(Sprite) ? SpriteOf(tex) : tex;
                    }
                    break;
                case ".ogg":
                case ".wav":
                    asset = AudioClip.FromFile(name, File.ReadAllBytes(file));
                    break;
                case ".mp4":
                case ".mov":
                case ".m4v":
                    asset = VideoClip.FromFile(name, File.ReadAllBytes(file));
                    break;
                case ".mixer":
                    asset = AudioMixer.FromText(name, File.ReadAllText(file));
                    break;
            }
            return asset != null && (wanted == null || wanted.IsInstanceOfType(asset)) ? asset : null;
        }

        // What a missing picture or sound gives: a blank 2x2 texture (or its sprite), a silent one-second clip.
        internal static Object Placeholder(string name, Type wanted)
        {
            if (wanted == typeof(AudioClip))
            {
                return AudioClip.Create(name, 44100, 1, 44100, false);
            }
            if (wanted == typeof(Texture2D) || wanted == typeof(Texture))
            {
                return new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = name };
            }
            if (wanted == typeof(Sprite))
            {
                return SpriteOf(new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = name });
            }
            return null;
        }

        private static Sprite SpriteOf(Texture2D tex)
        {
            Sprite s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
            s.name = tex.name;
            return s;
        }
    }
}
