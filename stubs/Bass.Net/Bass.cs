// Stand-in for Bass.Net (Un4seen.Bass), which no registry serves. Only the members the player
// calls. Streams open the real file and report its true length and format; a playing stream's
// position advances with a clock, freezes on pause and stops at the end; a decoding stream
// advances as its data is pulled (BASS_ChannelGetData, through a mixer). Volume and attributes are
// stored and read back. Devices: 0 "No sound" and 1 "Default". No sound reaches a speaker.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using StandIn.Media;

namespace Un4seen.Bass
{
    public enum BASSActive
    {
        BASS_ACTIVE_STOPPED = 0,
        BASS_ACTIVE_PLAYING = 1,
        BASS_ACTIVE_PAUSED = 3
    }

    public enum BASSAttribute
    {
        BASS_ATTRIB_VOL = 2
    }

    public enum BASSError
    {
        BASS_OK = 0,
        BASS_ERROR_FILEOPEN = 2,
        BASS_ERROR_HANDLE = 5,
        BASS_ERROR_POSITION = 7,
        BASS_ERROR_INIT = 8,
        BASS_ERROR_ALREADY = 14,
        BASS_ERROR_NOTAVAIL = 37,
        BASS_ERROR_DECODE = 38,
        BASS_ERROR_FILEFORM = 41,
        BASS_ERROR_DEVICE = 23
    }

    [Flags]
    public enum BASSInit
    {
        BASS_DEVICE_DEFAULT = 0,
        BASS_DEVICE_CPSPEAKERS = 1024
    }

    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0,
        BASS_SAMPLE_FLOAT = 256,
        BASS_STREAM_DECODE = 2097152,
        BASS_SPEAKER_FRONT = 16777216,
        BASS_SPEAKER_REAR = 33554432,
        BASS_SPEAKER_REAR2 = 67108864,
        BASS_SPEAKER_LEFT = 268435456,
        BASS_SPEAKER_RIGHT = 536870912,
        BASS_SPEAKER_CENLFE = BASS_SPEAKER_FRONT | BASS_SPEAKER_REAR,
        BASS_SPEAKER_FRONTLEFT = BASS_SPEAKER_FRONT | BASS_SPEAKER_LEFT,
        BASS_SPEAKER_FRONTRIGHT = BASS_SPEAKER_FRONT | BASS_SPEAKER_RIGHT,
        BASS_SPEAKER_REARLEFT = BASS_SPEAKER_REAR | BASS_SPEAKER_LEFT,
        BASS_SPEAKER_REARRIGHT = BASS_SPEAKER_REAR | BASS_SPEAKER_RIGHT,
        BASS_SPEAKER_CENTER = BASS_SPEAKER_CENLFE | BASS_SPEAKER_LEFT,
        BASS_SPEAKER_LFE = BASS_SPEAKER_CENLFE | BASS_SPEAKER_RIGHT,
        BASS_SPEAKER_REAR2LEFT = BASS_SPEAKER_REAR2 | BASS_SPEAKER_LEFT,
        BASS_SPEAKER_REAR2RIGHT = BASS_SPEAKER_REAR2 | BASS_SPEAKER_RIGHT
    }

    public class BASS_INFO
    {
        public int speakers;
        public int freq;
    }

    public class BASS_DEVICEINFO
    {
        public string name;
        public string driver;

        public override string ToString()
        {
            return name + " (" + driver + ")";
        }
    }

    public class BASS_CHANNELINFO
    {
        public int freq;
        public int chans;
        public BASSFlag flags;
        public string filename;

        public override string ToString()
        {
            return freq + " Hz, " + chans + " ch, " + flags + ", " + filename;
        }
    }

    public static class BassNet
    {
        public static string RegisteredTo { get; private set; }

        public static void Registration(string email, string registrationKey)
        {
            RegisteredTo = email;
        }
    }

    public static class Bass
    {
        internal static readonly object Lock = new object();
        private static readonly string[] DeviceNames = { "No sound", "Default" };
        private static readonly bool[] Initialised = new bool[DeviceNames.Length];
        private static readonly Dictionary<int, Stream> Streams = new Dictionary<int, Stream>();
        private static int _nextHandle = 1;

        [ThreadStatic] private static int _device;
        [ThreadStatic] private static BASSError _error;

        internal sealed class Stream
        {
            public int Device;
            public string File;
            public int Freq;
            public int Chans;
            public BASSFlag Flags;
            public long Length = -1;
            public float Volume = 1f;
            public bool Playing;
            public bool Paused;
            public long BasePosition;
            public Stopwatch Clock = new Stopwatch();
            public List<int> Sources;
            public int Mixer;

            public int BytesPerSecond => Freq * Chans * ((Flags & BASSFlag.BASS_SAMPLE_FLOAT) != 0 ? 4 : 2);
            public bool Decoding => (Flags & BASSFlag.BASS_STREAM_DECODE) != 0;

            public long Position
            {
                get
                {
                    var position = BasePosition + (long)(Clock.Elapsed.TotalSeconds * BytesPerSecond);
                    return Length >= 0 ? Math.Min(position, Length) : position;
                }
            }

            public void Hold()
            {
                BasePosition = Position;
                Clock.Reset();
            }
        }

        internal static bool Fail(BASSError error)
        {
            _error = error;
            return false;
        }

        internal static bool Ok()
        {
            _error = BASSError.BASS_OK;
            return true;
        }

        internal static Stream Find(int handle)
        {
            lock (Lock)
            {
                if (Streams.TryGetValue(handle, out var stream)) return stream;
                _error = BASSError.BASS_ERROR_HANDLE;
                return null;
            }
        }

        internal static int Add(Stream stream)
        {
            lock (Lock)
            {
                var handle = _nextHandle++;
                Streams[handle] = stream;
                _error = BASSError.BASS_OK;
                return handle;
            }
        }

        internal static int CurrentDevice => _device;

        public static BASSError BASS_ErrorGetCode()
        {
            return _error;
        }

        public static BASS_DEVICEINFO[] BASS_GetDeviceInfos()
        {
            var infos = new BASS_DEVICEINFO[DeviceNames.Length];
            for (var i = 0; i < infos.Length; i++)
                infos[i] = new BASS_DEVICEINFO { name = DeviceNames[i], driver = i == 0 ? "" : "stand-in" };
            return infos;
        }

        /// <summary>
        /// Real BASS takes -1 for the default device and uses freq and flags such as
        /// BASS_DEVICE_CPSPEAKERS. Here -1 fails with BASS_ERROR_DEVICE, and freq, flags and win
        /// are ignored.
        /// </summary>
        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            lock (Lock)
            {
                if (device < 0 || device >= DeviceNames.Length) return Fail(BASSError.BASS_ERROR_DEVICE);
                if (Initialised[device]) return Fail(BASSError.BASS_ERROR_ALREADY);
                Initialised[device] = true;
                _device = device;
                return Ok();
            }
        }

        public static bool BASS_SetDevice(int device)
        {
            lock (Lock)
            {
                if (device < 0 || device >= DeviceNames.Length) return Fail(BASSError.BASS_ERROR_DEVICE);
                if (!Initialised[device]) return Fail(BASSError.BASS_ERROR_INIT);
                _device = device;
                return Ok();
            }
        }

        public static bool BASS_Free()
        {
            lock (Lock)
            {
                if (!Initialised[_device]) return Fail(BASSError.BASS_ERROR_INIT);
                Initialised[_device] = false;
                var device = _device;
                foreach (var handle in new List<int>(Streams.Keys))
                {
                    if (Streams[handle].Device == device) Streams.Remove(handle);
                }
                return Ok();
            }
        }

        public static bool BASS_GetInfo(BASS_INFO info)
        {
            lock (Lock)
            {
                if (!Initialised[_device]) return Fail(BASSError.BASS_ERROR_INIT);
                // These values are fixed, whereas BASS reports the initialised device's actual
                // speaker count and output rate.
                info.speakers = 2;
                info.freq = 44100;
                return Ok();
            }
        }

        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            lock (Lock)
            {
                if (!Initialised[_device])
                {
                    Fail(BASSError.BASS_ERROR_INIT);
                    return 0;
                }
            }

            AudioFile audio;
            try
            {
                audio = AudioFile.Open(file);
            }
            catch (System.IO.FileNotFoundException)
            {
                Fail(BASSError.BASS_ERROR_FILEOPEN);
                return 0;
            }
            catch (Exception)
            {
                Fail(BASSError.BASS_ERROR_FILEFORM);
                return 0;
            }

            // offset and length are ignored, so the whole file is always opened. BASS instead
            // starts at offset and reads length bytes, with 0 meaning to the end.
            var stream = new Stream { Device = _device, File = file, Freq = audio.SampleRate, Chans = audio.Channels, Flags = flags };
            stream.Length = (long)Math.Round(audio.Duration.TotalSeconds * audio.SampleRate) * stream.BytesPerSecond / audio.SampleRate;
            return Add(stream);
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (Lock)
            {
                var stream = Find(handle);
                if (stream == null) return false;
                if (stream.Mixer != 0 && Streams.TryGetValue(stream.Mixer, out var mixer)) mixer.Sources.Remove(handle);
                if (stream.Sources != null)
                {
                    foreach (var source in stream.Sources)
                        if (Streams.TryGetValue(source, out var s)) s.Mixer = 0;
                }
                Streams.Remove(handle);
                return Ok();
            }
        }

        public static BASS_CHANNELINFO BASS_ChannelGetInfo(int handle)
        {
            var stream = Find(handle);
            if (stream == null) return null;
            Ok();
            return new BASS_CHANNELINFO { freq = stream.Freq, chans = stream.Chans, flags = stream.Flags, filename = stream.File };
        }

        public static long BASS_ChannelGetLength(int handle)
        {
            var stream = Find(handle);
            if (stream == null) return -1;
            if (stream.Length < 0)
            {
                Fail(BASSError.BASS_ERROR_NOTAVAIL);
                return -1;
            }
            Ok();
            return stream.Length;
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            var stream = Find(handle);
            if (stream == null || pos < 0) return -1;
            Ok();
            return (double)pos / stream.BytesPerSecond;
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            lock (Lock)
            {
                var stream = Find(handle);
                if (stream == null) return -1;
                Ok();
                return stream.Position;
            }
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            lock (Lock)
            {
                var stream = Find(handle);
                if (stream == null) return false;
                if (pos < 0 || (stream.Length >= 0 && pos > stream.Length)) return Fail(BASSError.BASS_ERROR_POSITION);
                stream.BasePosition = pos;
                if (stream.Clock.IsRunning) stream.Clock.Restart();
                else stream.Clock.Reset();
                return Ok();
            }
        }

        public static bool BASS_ChannelSetPosition(int handle, double seconds)
        {
            var stream = Find(handle);
            if (stream == null) return false;
            return BASS_ChannelSetPosition(handle, (long)(seconds * stream.BytesPerSecond));
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            lock (Lock)
            {
                var stream = Find(handle);
                if (stream == null) return false;
                if (stream.Decoding) return Fail(BASSError.BASS_ERROR_DECODE);
                if (restart) stream.BasePosition = 0;
                stream.Hold();
                stream.Playing = true;
                stream.Paused = false;
                stream.Clock.Start();
                return Ok();
            }
        }

        public static bool BASS_ChannelPause(int handle)
        {
            lock (Lock)
            {
                var stream = Find(handle);
                if (stream == null) return false;
                if (!stream.Playing || stream.Paused) return Fail(BASSError.BASS_ERROR_NOTAVAIL);
                stream.Hold();
                stream.Paused = true;
                return Ok();
            }
        }

        public static bool BASS_ChannelStop(int handle)
        {
            lock (Lock)
            {
                var stream = Find(handle);
                if (stream == null) return false;
                stream.Hold();
                stream.Playing = false;
                stream.Paused = false;
                return Ok();
            }
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            lock (Lock)
            {
                var stream = Find(handle);
                if (stream == null || !stream.Playing) return BASSActive.BASS_ACTIVE_STOPPED;
                if (stream.Paused) return BASSActive.BASS_ACTIVE_PAUSED;
                return stream.Length >= 0 && stream.Position >= stream.Length ? BASSActive.BASS_ACTIVE_STOPPED : BASSActive.BASS_ACTIVE_PLAYING;
            }
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            var stream = Find(handle);
            if (stream == null) return false;
            // attrib is ignored, so every attribute is stored as the one volume, and
            // BASS_ChannelGetAttribute returns that value for any attribute. BASS keeps each
            // attribute separate.
            stream.Volume = value;
            return Ok();
        }

        public static bool BASS_ChannelGetAttribute(int handle, BASSAttribute attrib, ref float value)
        {
            var stream = Find(handle);
            if (stream == null) return false;
            value = stream.Volume;
            return Ok();
        }

        /// <summary>
        /// Pulls length bytes from a decoding stream or mixer: the positions move on by that much
        /// time and the buffer is filled with silence. Returns the bytes delivered, or -1.
        /// </summary>
        public static int BASS_ChannelGetData(int handle, IntPtr buffer, int length)
        {
            lock (Lock)
            {
                var stream = Find(handle);
                if (stream == null) return -1;
                // BASS can also read the sample data a playing channel is outputting, but this
                // stub refuses any channel without BASS_STREAM_DECODE.
                if (!stream.Decoding)
                {
                    Fail(BASSError.BASS_ERROR_NOTAVAIL);
                    return -1;
                }
                // length is taken as a plain byte count. BASS also accepts flags in it, such as
                // BASS_DATA_FFT2048, that ask for other kinds of data.
                var seconds = (double)length / stream.BytesPerSecond;
                if (stream.Sources == null)
                {
                    var left = stream.Length - stream.BasePosition;
                    length = (int)Math.Min(length, left);
                    stream.BasePosition += length;
                }
                else
                {
                    foreach (var source in stream.Sources)
                    {
                        var s = Streams[source];
                        s.BasePosition = Math.Min(s.Length, s.BasePosition + (long)(seconds * s.BytesPerSecond));
                    }
                }
                if (buffer != IntPtr.Zero && length > 0) Marshal.Copy(new byte[length], 0, buffer, length);
                Ok();
                return length;
            }
        }
    }
}
