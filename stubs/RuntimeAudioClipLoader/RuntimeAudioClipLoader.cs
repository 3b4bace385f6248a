// Replacement for the RuntimeAudioClipLoader Unity asset (third-party code the game's SharedSounds calls), over NVorbis and NAudio.
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using UnityEngine;

namespace RuntimeAudioClipLoader
{
    public enum AudioFormat
    {
        wav,
        mp3,
        ogg,
        aiff,
        unknown,
    }

    /// <summary>
    /// Makes an AudioClip from sound file data: Ogg Vorbis (NVorbis), WAV and AIFF (NAudio). The whole sound is
    /// decoded at once (doStream and loadInBackground ask for nothing more). Data that is not one of these formats,
    /// or cannot be decoded (mp3: no decoder here), gives an ArgumentException.
    /// </summary>
    public static class Manager
    {
        public static AudioClip Load(Stream dataStream, AudioFormat audioFormat, string unityAudioClipName, bool doStream = false, bool loadInBackground = true, bool diposeDataStreamIfNotNeeded = true)
        {
            try
            {
                int channels, rate;
                float[] samples;
                if (audioFormat == AudioFormat.ogg)
                {
                    using (var vorbis = new NVorbis.VorbisReader(dataStream, false))
                    {
                        channels = vorbis.Channels;
                        rate = vorbis.SampleRate;
                        samples = ReadAll((buffer, count) => vorbis.ReadSamples(buffer, 0, count));
                    }
                }
                else if (audioFormat == AudioFormat.wav || audioFormat == AudioFormat.aiff)
                {
                    using (WaveStream wave = audioFormat == AudioFormat.wav ? (WaveStream)new WaveFileReader(dataStream) : new AiffFileReader(dataStream))
                    {
                        var provider = wave.ToSampleProvider();
                        channels = provider.WaveFormat.Channels;
                        rate = provider.WaveFormat.SampleRate;
                        samples = ReadAll((buffer, count) => provider.Read(buffer, 0, count));
                    }
                }
                else
                {
                    throw new ArgumentException("no decoder for " + audioFormat + " (" + unityAudioClipName + ")");
                }
                var clip = AudioClip.Create(unityAudioClipName, samples.Length / channels, channels, rate, false);
                clip.SetData(samples, 0);
                return clip;
            }
            catch (Exception e) when (e is InvalidDataException || e is FormatException || e is EndOfStreamException || e is InvalidOperationException)
            {
                throw new ArgumentException("cannot decode " + unityAudioClipName + ": " + e.Message, e);
            }
            finally
            {
                if (diposeDataStreamIfNotNeeded)
                {
                    dataStream.Dispose();
                }
            }
        }

        // Reads interleaved samples until the source ends.
        static float[] ReadAll(Func<float[], int, int> read)
        {
            var all = new List<float>();
            var buffer = new float[16384];
            int n;
            while ((n = read(buffer, buffer.Length)) > 0)
            {
                for (int i = 0; i < n; i++)
                {
                    all.Add(buffer[i]);
                }
            }
            return all.ToArray();
        }
    }
}
