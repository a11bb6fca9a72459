using System;
using System.Collections.Generic;
using Un4seen.Bass;
using Un4seen.BassAsio;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// The mixer of one ASIO output channel and the streams of the two players that feed it.
    /// </summary>
    public class AsioDecoder
    {
        public int Mixer { get; set; }
        public int Stream1 { get; set; }
        public int Stream2 { get; set; }
    }

    /// <summary>
    /// One ASIO device: its info, one decoder slot per output channel, and the callback through
    /// which the device pulls each channel's samples from that channel's mixer.
    /// </summary>
    public class BassAsioProc
    {
        public BassAsioProc(BASS_ASIO_INFO info)
        {
            Info = info;
            for (var i = 0; i < (info?.outputs ?? 0); i++)
            {
                Decoders.Add(new AsioDecoder());
            }
            AsioProc = Process;
        }

        public BASS_ASIO_INFO Info { get; }

        public List<AsioDecoder> Decoders { get; } = new List<AsioDecoder>();

        /// <summary>
        /// Kept in a field so the delegate handed to BASS ASIO is not collected.
        /// </summary>
        public ASIOPROC AsioProc { get; }

        private int Process(bool input, int channel, IntPtr buffer, int length, IntPtr user)
        {
            var mixer = channel < Decoders.Count ? Decoders[channel].Mixer : 0;
            if (mixer == 0) return 0;
            var got = Bass.BASS_ChannelGetData(mixer, buffer, length);
            return got < 0 ? 0 : got;
        }
    }
}
