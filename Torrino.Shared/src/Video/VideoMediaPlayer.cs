/*
 * Defines the output modes and the contract for a disposable media player that drives playback per
 * channel. Init and the first Play overload take the same setup arguments: an output mode, a media
 * type, the display window handle and size, a channel configuration, the item, and the DirectShow
 * sound devices. The remaining calls address a channel by its index.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;

using DirectShowLib;

using Torrino.Shared.Configuration;
using Torrino.Shared.Player;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Api;
using Torrino.Shared.Web.Interfaces;

namespace Torrino.Shared.Video
{
    public enum PlayerOutputMode
    {
        Audio = 0,
        Ivideo,
        Bass,
        BassAsio,
        DirectX
    }

    public interface IVideoMediaPlayer : IDisposable
    {
        bool SyncReady { get; set; }

        long Position { get; }

        long Duration { get; }

        int SetVolume(int percentage);

        bool Mute { get; set; }

        CrossFade CrossfadeSettings { get; set; }

        int Init(PlayerOutputMode mode, MediaType mType, IntPtr displayFormHandle, Size displayFormSize, ChannelConfiguration channelSettings, PlayItem mediaItem, DsDevice[] dsSoundCardDevices);

        /// <summary>
        /// Unlike the overload that takes only a channel index, this overload carries the full set
        /// of setup arguments that Init also receives.
        /// </summary>
        int Play(PlayerOutputMode playbackMode, MediaType mediaFileType, IntPtr displayHandle, Size displaySize, ChannelConfiguration channelSettings, PlayItem mediaItem, DsDevice[] dsSoundCardDevices);

        int Play(int channelIndex);

        void SetSyncClock(int channelIndex);
        void Seek(int channelIndex, float positionPercent);

        int Stop(int channelIndex);

        /// <summary>
        /// The item is passed by reference, so an implementation may hand back a different PlayItem
        /// along with the finished flag.
        /// </summary>
        bool IsPlayerFinished(int channelIndex, QueryPlaybackMethod queryMethod, ref PlayItem media);

        void Fade(CrossfadeType requestFade, CrossfadeDirection crossfadeDirection);

        void SetAudioFade(int channelIndex, MediaType mType, int masterVolume, int advertAdjustment);

        int Pause();

        void IVideoWindowResize(int channelIndex, int x, int y, int width, int height, IntPtr handle);

        void VideoView(object view);

        bool ShowCompressorPropeties(IntPtr handle);

        void SaveCompressor(string filename);

        void LoadCompressor(string filename);

        void SetCompressorIndex(int Index);
    }
}
