// Part of the stand-ins for Bass.Net and DirectShowLib: reads the true length and format of a
// media file with the served decoders (NLayer for MP3, NAudio.Core for WAV and AIFF, NVorbis for
// OGG). Nothing is played.
using System;
using System.IO;

namespace StandIn.Media
{
    internal sealed class AudioFile
    {
        public int SampleRate { get; private set; }
        public int Channels { get; private set; }
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Throws FileNotFoundException for a missing file and NotSupportedException for a file no
        /// decoder reads.
        /// </summary>
        public static AudioFile Open(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("File not found", path);
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".mp3":
                case ".mp2":
                case ".mp1":
                    using (var mpeg = new NLayer.MpegFile(path))
                        return new AudioFile { SampleRate = mpeg.SampleRate, Channels = mpeg.Channels, Duration = mpeg.Duration };
                case ".wav":
                    using (var wave = new NAudio.Wave.WaveFileReader(path))
                        return new AudioFile { SampleRate = wave.WaveFormat.SampleRate, Channels = wave.WaveFormat.Channels, Duration = wave.TotalTime };
                case ".aif":
                case ".aiff":
                    using (var aiff = new NAudio.Wave.AiffFileReader(path))
                        return new AudioFile { SampleRate = aiff.WaveFormat.SampleRate, Channels = aiff.WaveFormat.Channels, Duration = aiff.TotalTime };
                case ".ogg":
                    using (var vorbis = new NVorbis.VorbisReader(path))
                        return new AudioFile { SampleRate = vorbis.SampleRate, Channels = vorbis.Channels, Duration = vorbis.TotalTime };
                default:
                    throw new NotSupportedException("No decoder for " + path);
            }
        }
    }
}
