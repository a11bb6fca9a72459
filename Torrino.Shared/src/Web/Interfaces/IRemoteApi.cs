/*
 * Contract for remotely controlling a player over the web at BaseUrl. It reads zone status,
 * playlists, the timetable, now-playing and artwork, and sends commands, with each zone picked by
 * its index.
 */
using System.Collections.Generic;

using Torrino.Shared.Player;

namespace Torrino.Shared.Web.Interfaces;

public interface IRemoteApi
{
    string BaseUrl { get; set; }

    WebApiClientConnectionSettings AppSettings { get; set; }


    /// <summary>
    /// Extra arguments for the command travel in the params array, so commands that need no
    /// arguments can pass none.
    /// </summary>
    string PostPlayerCommand(int zoneIndex, PlayerCommands commandId, params object[] value);

    ChannelStatus GetMusicZoneStatus(int zoneIndex);

    PlayerConnection GetRemoteChannels();

    List<PlayItemBase> GetMusicZonePlaylist(int zoneIndex);
    List<PlayItemBase> GetAdvertZonePlaylist(int zoneIndex);

    List<ZonePlaylist> GetMusicZonePlaylists(int zoneIndex);

    List<ZonePlaylist> GetUserZonePlaylists(int zoneIndex);

    List<ZonePlaylist> GetMusicZoneTimeTable(int zoneIndex);

    string GetMusicTrackArtwork(int zoneIndex, string trackRef);
    string GetMusicEventArtwork(int zoneIndex, string profileId);

    string SetMusicEventNow(int zoneIndex, string playlistName);

    string SetMusicEventNext(int zoneIndex, string playlistName);

    PlayItemBase GetMusicZoneNowPlaying(int zoneIndex);

    string ArtworkEndPoint(int zoneIndex, string trackRef);

    bool Test(string endPoint);

}
