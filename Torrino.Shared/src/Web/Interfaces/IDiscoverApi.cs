using System;
using System.Collections.Generic;

using Torrino.Shared.Discover;

namespace Torrino.Shared.Web.Interfaces;

public interface IDiscoverApi
{
    #region zone user registration

    /// <summary>
    /// Register new user
    /// </summary>
    /// <param name="discoverId">Zone id</param>
    /// <param name="discoverUser">User model containing user info</param>
    /// <returns>User</returns>
    User RegisterUser(int discoverId, User discoverUser);

    /// <summary>
    /// Sign in user
    /// </summary>
    /// <param name="discoverId">Zone id</param>
    /// <param name="userName">User email</param>
    /// <param name="password">User password</param>
    /// <param name="localDateTimeAccessed">Local Date time</param>
    /// <param name="lastLanguageUsedId">Last selected Language id</param>
    /// <returns>User</returns>
    User SignInUser(int discoverId, string userName, string password, DateTime localDateTimeAccessed, int lastLanguageUsedId);

    /// <summary>
    /// Takes longitude before latitude, the reverse of the usual spoken order, so arguments are
    /// easy to swap.
    /// </summary>
    List<Property> SearchProperties(int discoverId, double longitude, double latitude);

    List<MusicZone> GetMusicZones(int discoverId, int propertyId, string languageCode);

    #endregion

    #region zone playlist

    /// <summary>
    /// The playback status view is sent with the request, so the snapshot reflects what is playing.
    /// </summary>
    MusicZonePlaylistSnapshot GetMusicZonePlaylistSnapshot(int discoverId, int discoverZoneId, TrackPlaybackStatusView trackPlaybackStatusView, string languageCode);
    /// <summary>
    /// Keyed by zone id instead of the discover id pair used by the other calls.
    /// </summary>
    MusicZoneRequest SubmitMusiczonePlaylistSnapshot(int zoneId, MusicZonePlaylistSnapshot musicZonePlaylistSnapshot);

    List<DiscoverPlaylist> GetMusiczoneInteractivePlaylists(int discoverId, int discoverZoneId);
    List<DiscoverPlaylistTrack> GetMusiczoneInteractivePlaylistTracks(int discoverId, int discoverZoneId, int playlistId, string languageCode);

    #endregion

    #region track request

    /// <summary>
    /// The track id is passed separately from the request body.
    /// </summary>
    bool SubmitMusiczoneTrackRequest(TrackRequest trackRequest, int discoverId, int discoverZoneId, long trackId);
    /// <summary>
    /// Ratings follow the same shape as requests: zone pair plus track id.
    /// </summary>
    bool SubmitMusiczoneTrackRating(TrackRating trackRating, int discoverId, int discoverZoneId, long trackId);
    Track GetTrackDetails(int discoverId, long trackId, string languageCode);
    /// <summary>
    /// Takes only a zone id, with no discover id, unlike the submit calls.
    /// </summary>
    List<TrackRequest> GetMusiczoneTrackRequests(int zoneId);

    #endregion

}
