/*
 * Remote-control contract for channels. Every member except Test takes an int index as its first
 * argument. The members cover status and now-playing queries, list queries, transport control,
 * playlist loading and saving, rating, artwork, settings and logs.
 */
using System.Collections.Generic;
using Torrino.Shared.Configuration;
using Torrino.Shared.Downloader;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player.Remote.Interfaces
{
    public interface IChannel
    {
        ChannelStatus Status(int index);
        PlayItemBase NowPlaying(int index);
        PlayItemBase PrimaryVisual(int index);
        PlayItemBase SecondaryVisual(int index);

        List<PlayItemBase> Playlist(int index);
        List<PlayItemBase> Discover(int index);
        List<PlayItemBase> Adverts(int index);
        List<PlayItemBase> DistinctAdverts(int index);
        List<PlayItemBase> PrimaryVisuals(int index);
        List<PlayItemBase> SecondaryVisuals(int index);
        List<ZonePlaylist> Timeslots(int index);
        List<TrackInfo> Downloads(int index);
        List<PlayItemBase> History(int index);
        List<ZonePlaylist> Events(int index);
        List<ZonePlaylist> Playlists(int index);

        void Play(int index, string reference);
        /// <summary>
        /// PlayIndex takes two ints, index first and trackIndex second, so swapping them still
        /// compiles.
        /// </summary>
        void PlayIndex(int index, int trackIndex);
        void Play(int index);
        void Pause(int index);
        void Next(int index);
        void Previous(int index);
        void Seek(int index, float position);
        void Volume(int index, int volume);
        void Update(int index);
        /// <summary>
        /// This long overload adds a resume type, a resume time passed as a string and a repeat
        /// flag to the four arguments of the short overload.
        /// </summary>
        void LoadEventPlaylist(int index, string name, bool nowNext, bool shuffle, ProfileResumeType resumeType,
            string resumePlaylistTime, bool repeat);
        void LoadEventPlaylist(int index, string name, bool nowNext, bool shuffle);
        void LoadUserPlaylist(int index, string name, bool nowNext, bool shuffle);

        void LoadUserPlaylist(int index, string name, bool nowNext, bool shuffle, ProfileResumeType resumeType,
            string resumePlaylistTime, bool repeat);
        void SavePlaylist(int index, string name, string[] tracks);
        void DeletePlaylist(int index, string name);
        /// <summary>
        /// Shuffle takes both a PlayerCommands value and a PlaylistSortType.
        /// </summary>
        void Shuffle(int index, PlayerCommands command, PlaylistSortType type);
        void ResumeTimeTable(int index);

        void Rating(int index, string reference, bool favourite, bool enabled);

        string EventArtwork(int index, string fileName);
        string TrackArtwork(int index, string fileName);

        /// <summary>
        /// Settings returns a ChannelConfiguration, while SaveSettings takes the settings as a
        /// plain string.
        /// </summary>
        ChannelConfiguration Settings(int index);

        void SaveSettings(int index, string settings);

        List<LogData> Logs(int index);

        bool Test();
    }
}
