// Stand-in for Bass.Net's ASIO part (Un4seen.BassAsio): one ASIO device with two outputs. While the
// device is started a clock thread calls each enabled, unpaused output's ASIOPROC every 10 ms with
// a buffer of float samples at the channel's rate, as an ASIO driver would. No sound reaches a
// device.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Un4seen.BassAsio
{
    /// <summary>
    /// Each call acts on the calling thread's device, kept in a thread-static index that Init and
    /// SetDevice set, and reports failure through a thread-static error code; Init must precede the
    /// channel calls, and Start hands the enabled outputs to a clock thread that Stop and Free end
    /// and wait for.
    /// </summary>
    public delegate int ASIOPROC(bool input, int channel, IntPtr buffer, int length, IntPtr user);

    public enum BASSASIOError
    {
        BASS_OK = 0,
        BASS_ERROR_DRIVER = 3,
        BASS_ERROR_INIT = 8,
        BASS_ERROR_START = 9,
        BASS_ERROR_ALREADY = 14,
        BASS_ERROR_ILLPARAM = 20,
        BASS_ERROR_DEVICE = 23
    }

    [Flags]
    public enum BASSASIOInit
    {
        BASS_ASIO_DEFAULT = 0,
        BASS_ASIO_THREAD = 1
    }

    public enum BASSASIOFormat
    {
        BASS_ASIO_FORMAT_16BIT = 16,
        BASS_ASIO_FORMAT_FLOAT = 19
    }

    [Flags]
    public enum BASSASIOReset
    {
        BASS_ASIO_RESET_PAUSE = 4
    }

    public class BASS_ASIO_DEVICEINFO
    {
        public string name;
        public string driver;

        public override string ToString()
        {
            return name + " (" + driver + ")";
        }
    }

    public class BASS_ASIO_INFO
    {
        public string name;
        public int inputs;
        public int outputs;
    }

    public class BASS_ASIO_CHANNELINFO
    {
        public string name;
        public BASSASIOFormat format;
    }

    public static class BassAsio
    {
        private const int Outputs = 2;
        private const int BufferMilliseconds = 10;
        private static readonly object Lock = new object();
        private static readonly Device[] Devices = { new Device { Name = "ASIO Stand-in", Driver = "stand-in" } };

        [ThreadStatic] private static int _device;
        [ThreadStatic] private static BASSASIOError _error;

        private sealed class Channel
        {
            public ASIOPROC Proc;
            public IntPtr User;
            public bool Paused;
            public double Rate = 44100;
            public BASSASIOFormat Format = BASSASIOFormat.BASS_ASIO_FORMAT_FLOAT;
        }

        private sealed class Device
        {
            public string Name;
            public string Driver;
            public bool Initialised;
            public Thread Clock;
            public volatile bool Started;
            public Channel[] Channels;
        }

        private static bool Fail(BASSASIOError error)
        {
            _error = error;
            return false;
        }

        private static bool Ok()
        {
            _error = BASSASIOError.BASS_OK;
            return true;
        }

        private static Device Current(out bool ok)
        {
            var device = Devices[_device];
            ok = device.Initialised || Fail(BASSASIOError.BASS_ERROR_INIT);
            return device;
        }

        private static Channel OutputChannel(bool input, int channel)
        {
            var device = Current(out var ok);
            if (!ok) return null;
            if (input || channel < 0 || channel >= Outputs)
            {
                Fail(BASSASIOError.BASS_ERROR_ILLPARAM);
                return null;
            }
            Ok();
            return device.Channels[channel];
        }

        public static BASSASIOError BASS_ASIO_ErrorGetCode()
        {
            return _error;
        }

        public static BASS_ASIO_DEVICEINFO[] BASS_ASIO_GetDeviceInfos()
        {
            var infos = new List<BASS_ASIO_DEVICEINFO>();
            foreach (var device in Devices) infos.Add(new BASS_ASIO_DEVICEINFO { name = device.Name, driver = device.Driver });
            return infos.ToArray();
        }

        /// <summary>
        /// The flags are ignored here; in BASSASIO, BASS_ASIO_THREAD gives the device a dedicated
        /// thread.
        /// </summary>
        public static bool BASS_ASIO_Init(int device, BASSASIOInit flags)
        {
            lock (Lock)
            {
                if (device < 0 || device >= Devices.Length) return Fail(BASSASIOError.BASS_ERROR_DEVICE);
                if (Devices[device].Initialised) return Fail(BASSASIOError.BASS_ERROR_ALREADY);
                Devices[device].Initialised = true;
                Devices[device].Channels = new[] { new Channel(), new Channel() };
                _device = device;
                return Ok();
            }
        }

        public static bool BASS_ASIO_SetDevice(int device)
        {
            if (device < 0 || device >= Devices.Length) return Fail(BASSASIOError.BASS_ERROR_DEVICE);
            if (!Devices[device].Initialised) return Fail(BASSASIOError.BASS_ERROR_INIT);
            _device = device;
            return Ok();
        }

        public static bool BASS_ASIO_Free()
        {
            BASS_ASIO_Stop();
            lock (Lock)
            {
                var device = Current(out var ok);
                if (!ok) return false;
                device.Initialised = false;
                return Ok();
            }
        }

        public static BASS_ASIO_INFO BASS_ASIO_GetInfo()
        {
            var device = Current(out var ok);
            if (!ok) return null;
            Ok();
            return new BASS_ASIO_INFO { name = device.Name, inputs = 0, outputs = Outputs };
        }

        public static BASS_ASIO_CHANNELINFO BASS_ASIO_ChannelGetInfo(bool input, int channel)
        {
            var output = OutputChannel(input, channel);
            return output == null ? null : new BASS_ASIO_CHANNELINFO { name = "Output " + (channel + 1), format = output.Format };
        }

        public static bool BASS_ASIO_ChannelEnable(bool input, int channel, ASIOPROC proc, IntPtr user)
        {
            lock (Lock)
            {
                var output = OutputChannel(input, channel);
                if (output == null) return false;
                output.Proc = proc;
                output.User = user;
                return true;
            }
        }

        public static bool BASS_ASIO_ChannelSetFormat(bool input, int channel, BASSASIOFormat format)
        {
            var output = OutputChannel(input, channel);
            if (output == null) return false;
            output.Format = format;
            return true;
        }

        public static BASSASIOFormat BASS_ASIO_ChannelGetFormat(bool input, int channel)
        {
            return OutputChannel(input, channel)?.Format ?? (BASSASIOFormat)(-1);
        }

        public static bool BASS_ASIO_ChannelSetRate(bool input, int channel, double rate)
        {
            var output = OutputChannel(input, channel);
            if (output == null) return false;
            if (rate <= 0) return Fail(BASSASIOError.BASS_ERROR_ILLPARAM);
            output.Rate = rate;
            return true;
        }

        public static double BASS_ASIO_ChannelGetRate(bool input, int channel)
        {
            return OutputChannel(input, channel)?.Rate ?? -1;
        }

        public static double BASS_ASIO_GetRate()
        {
            Current(out var ok);
            // Always 44100 in this stub, whatever rate the channels were set to; BASSASIO reports
            // the device's current sample rate.
            return ok ? 44100 : -1;
        }

        public static int BASS_ASIO_GetLatency(bool input)
        {
            Current(out var ok);
            // The input argument is ignored, and the result is fixed at 44100 × 10 / 1000 = 441
            // samples.
            return ok ? 44100 * BufferMilliseconds / 1000 : -1;
        }

        public static bool BASS_ASIO_ChannelPause(bool input, int channel)
        {
            var output = OutputChannel(input, channel);
            if (output == null) return false;
            output.Paused = true;
            return true;
        }

        public static bool BASS_ASIO_ChannelReset(bool input, int channel, BASSASIOReset flags)
        {
            var output = OutputChannel(input, channel);
            if (output == null) return false;
            if ((flags & BASSASIOReset.BASS_ASIO_RESET_PAUSE) != 0) output.Paused = false;
            return true;
        }

        public static bool BASS_ASIO_IsStarted()
        {
            return Devices[_device].Started;
        }

        public static bool BASS_ASIO_Start(int buflen)
        {
            lock (Lock)
            {
                var device = Current(out var ok);
                if (!ok) return false;
                if (device.Started) return Fail(BASSASIOError.BASS_ERROR_START);
                device.Started = true;
                // buflen is ignored, unlike BASSASIO, where it sets the buffer length each
                // callback is asked to fill.
                device.Clock = new Thread(() => Run(device)) { IsBackground = true, Name = "ASIO " + device.Name };
                device.Clock.Start();
                return Ok();
            }
        }

        public static bool BASS_ASIO_Stop()
        {
            var device = Current(out var ok);
            if (!ok) return false;
            if (!device.Started) return Fail(BASSASIOError.BASS_ERROR_START);
            device.Started = false;
            if (device.Clock != Thread.CurrentThread) device.Clock?.Join();
            return Ok();
        }

        private static void Run(Device device)
        {
            var buffer = IntPtr.Zero;
            var size = 0;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                while (device.Started)
                {
                    // Each pass delivers the time that really passed since the last one.
                    var seconds = clock.Elapsed.TotalSeconds;
                    clock.Restart();
                    for (var i = 0; i < device.Channels.Length; i++)
                    {
                        var channel = device.Channels[i];
                        if (channel.Proc == null || channel.Paused) continue;
                        var length = (int)(channel.Rate * seconds) * (channel.Format == BASSASIOFormat.BASS_ASIO_FORMAT_FLOAT ? 4 : 2);
                        if (length > size)
                        {
                            if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
                            buffer = Marshal.AllocHGlobal(length);
                            size = length;
                        }
                        // The length follows the time that really passed, so it changes from call
                        // to call (10 ms at 44100 Hz in float gives 441 × 4 = 1764 bytes), and the
                        // return value is ignored; BASSASIO asks for one fixed buffer length and
                        // uses the returned byte count.
                        channel.Proc(false, i, buffer, length, channel.User);
                    }
                    Thread.Sleep(BufferMilliseconds);
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
