/*
 * Mutable snapshot of one channel's playback state: name, index, playlist, the previous, current
 * and next items, volume, play state, UI mode and settings. PlayerStatusEventArgs carries it
 * together with a channel index. It holds no logic.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Models.Ui;

namespace Torrino.Shared.Player
{
    public class ChannelStatus
    {
        public string Name { get; set; }

        public int Index { get; set; }

        public string Playlist { get; set; }

        public int Energy { get; set; }

        public PlayItemBase NowPlaying { get; set; }

        public PlayItemBase NextPlaying { get; set; }

        public PlayItemBase PreviousPlaying { get; set; }

        public int PlayIndex { get; set; }

        public int Volume { get; set; }

        public long Refresh { get; set; }

        public bool RemoteVolumeAllowed { get; set; }

        public bool RemotePauseAllowed { get; set; }

        public PlayerState PlayState { get; set; }

        public UserInterfaceType UiMode { get; set; }

        public ChannelSettings Settings { get; set; }

        public int Requests { get; set; }
    }
}
