/*
 * Event payload pairing a channel index with that channel's ChannelStatus snapshot.
 */
namespace Torrino.Shared.Player
{
    public class PlayerStatusEventArgs : System.EventArgs
    {
        public PlayerStatusEventArgs(int channelIndex, ChannelStatus zoneStatus)
        {
            Channel = channelIndex;
            Item = zoneStatus;
        }

        public ChannelStatus Item { get; set; }

        public int Channel { get; set; }
    }
}
