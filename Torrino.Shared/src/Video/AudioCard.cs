/*
 * Describes one audio output by mode, device and channel names and ids, and an Allocated value;
 * Print formats these as one summary line.
 */
using System;

namespace Torrino.Shared.Video
{
    public class AudioCard
    {
        public PlayerOutputMode Mode { get; set; }

        public String Name { get; set; }
        public String Channel { get; set; }

        public int DeviceId { get; set; }
        public int ChannelId { get; set; }

        public int Allocated { get; set; }

        public string Print()
        {
            return Mode.ToString() + " (" + DeviceId + ") " + Name + " - ("  + ChannelId + ") " + Channel + " => " + Allocated;
        }
    }
}
