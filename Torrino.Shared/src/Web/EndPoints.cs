/*
 * Holds the URL pieces the web clients use: base hosts, HTTP verb names, and for the Discover,
 * Player and Remote modules the path segments, brace-delimited placeholders and full method routes
 * built from them. Every route is a compile-time constant concatenation, so changing a segment or
 * placeholder value changes every route that uses it, and callers pick it up when rebuilt.
 * WebHelper.EndPoint joins a base URL, a module Url and one Method route and replaces only
 * {apiKey}; the other placeholders stay in the string as literal tokens.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Web
{
    public static class EndPoints
    {
        /// <summary>
        /// WebHelper.EndPoint replaces this token with settings.ApiKey; it must match the {apiKey}
        /// inside ApiKeyQuery exactly, because the replacement is a case-sensitive string match.
        /// </summary>
        public const string ApiKeyQueryParameter = "{apiKey}";
        /// <summary>
        /// Placed after a route's last '/' in most routes, so apiKey is the first query parameter
        /// and any further parameters follow with '&amp;'.
        /// </summary>
        public const string ApiKeyQuery = "?apiKey={apiKey}";
        /// <summary>
        /// The JSON literal null as a four-character string.
        /// </summary>
        public const string PostNull = "null";

       
        /// <summary>
        /// A mutable static list, not a constant, so entries added or removed at run time are seen
        /// by all code in the process; the None entry carries an empty string.
        /// </summary>
        public static List<KeyValuePair<string, string>> Networks = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("None", ""),
            new KeyValuePair<string, string>("Global", "https://cdn.player-service.example"),
        };

        /// <summary>
        /// Hosts with no trailing slash or path; WebHelper.EndPoint adds the '/' before the module
        /// and, when an alternate port is set, inserts it right after the host.
        /// </summary>
        public struct BaseUrl
        {
            public const string Player = "https://api-player.player-service.example";
            public const string Discover = "https://api-discover.player-service.example";
        }

        /// <summary>
        /// Verb names passed to Request as httpMethod and assigned to HttpWebRequest.Method
        /// unchanged.
        /// </summary>
        public struct HttpMethod
        {
            public const string Get = "GET";
            public const string Post = "POST";
            public const string Put = "PUT";
            public const string Delete = "DELETE";
            public const string Options = "OPTIONS";
        }

        public struct Discover
        {
            /// <summary>
            /// Ends with '/', so WebHelper.EndPoint adds no separator between it and the route.
            /// </summary>
            public const string Url = "v7/discover/";

            /// <summary>
            /// Single path segments without slashes. Several share a value, Track and PlaylistTrack
            /// (track), MusicZoneRequest and TrackRequest (request), so editing one leaves routes
            /// built from the other unchanged.
            /// </summary>
            public struct Endpoint
            {
                public const string Discover = "discover";
                public const string User = "user";
                public const string Language = "language";
                public const string Log = "log";
                public const string Dashboard = "dashboard";
                public const string Property = "property";
                public const string Location = "location";
                public const string MusicZone = "musiczone";
                public const string Zone = "zone";
                public const string MusicZoneRequest = "request";
                public const string Playlist = "playlist";
                public const string PlaylistTrack = "track";
                public const string PlaylistSnapshot = "playlistsnapshot";
                public const string PlaylistSearchOptions = "searchoptions";
                public const string Track = "track";
                public const string TrackRequest = "request";
                public const string TrackRating = "rating";
                public const string Test = "test";
            }

            /// <summary>
            /// The text inside the braces is what has to be matched when substituting, and case
            /// counts: MusicZoneId is {discoverZoneId} and ZoneId is {ZoneId} with a capital Z,
            /// unlike Player's {zoneId}.
            /// </summary>
            public struct Parameter
            {
                public const string DiscoverId = "{discoverId}";
                public const string DiscoverUrl = "{discoverUrl}";
                public const string DiscoverUser = "{discoverUser}";
                public const string UserId = "{userId}";
                public const string UserName = "{userName}";
                public const string PasswordResetCode = "{passwordResetCode}";
                public const string MusicZoneId = "{discoverZoneId}";
                public const string ZoneId = "{ZoneId}";
                public const string Longitude = "{longitude}";
                public const string Latitude = "{latitude}";
                public const string SearchString = "{searchString}";
                public const string PropertyId = "{propertyId}";
                public const string ValidationCode = "{validationCode}";
                public const string LanguageCode = "{languageCode}";
                public const string LanguageId = "{languageId}";
                public const string TrackPlaybackStatusView = "{trackPlaybackStatusView}";
                public const string PlaylistId = "{playlistId}";
                public const string TempoFrom = "{tempoFrom}";
                public const string TempoTo = "{tempoTo}";
                public const string EraFrom = "{eraFrom}";
                public const string EraTo = "{eraTo}";
                public const string GenreId = "{genreId}";
                public const string TrackId = "{trackId}";
                public const string ApplicationSourceId = "{applicationSourceId}";
                /// <summary>
                /// These two fill the filterOptions and sortOptions query values of
                /// GetMusicZoneInteractivePlaylistSearchOptions.
                /// </summary>
                public const string GetFilterOptions = "{filterOptions}";
                public const string GetSortOptions = "{sortOptions}";
            }

            /// <summary>
            /// Each route puts the key query after its last path segment, then any further query
            /// values joined by '&amp;', each still holding its brace token.
            /// </summary>
            public struct Method
            {
                /// <summary>
                /// Evaluates to test/?apiKey={apiKey}.
                /// </summary>
                public const string TestDiscoverModule = Endpoint.Test + "/" + EndPoints.ApiKeyQuery;

                /// <summary>
                /// Has no path segment at all, so after Discover.Url it reads
                /// v7/discover/?apiKey={apiKey}&amp;discoverUrl={discoverUrl}.
                /// </summary>
                public const string GetDiscoverDetails = ApiKeyQuery + "&discoverUrl=" + Parameter.DiscoverUrl;
                /// <summary>
                /// Evaluates to {discoverId}/user/?apiKey={apiKey}; UpdateUserByName adds
                /// &amp;userName={userName} to the same path.
                /// </summary>
                public const string RegisterUser = Parameter.DiscoverId + "/" + Endpoint.User + "/" + EndPoints.ApiKeyQuery;
                public const string UpdateUserByName = Parameter.DiscoverId + "/" + Endpoint.User + "/" + EndPoints.ApiKeyQuery + "&userName=" + Parameter.UserName;
                /// <summary>
                /// Evaluates to
                /// {discoverId}/user/{userId}/?apiKey={apiKey}&amp;passwordResetCode={passwordResetCode}.
                /// </summary>
                public const string UpdateUser = Parameter.DiscoverId + "/" + Endpoint.User + "/" + Parameter.UserId + "/" + EndPoints.ApiKeyQuery + "&passwordResetCode=" + Parameter.PasswordResetCode;
                /// <summary>
                /// Evaluates to
                /// {discoverId}/user/{userId}/language/{languageId}/log/?apiKey={apiKey}.
                /// </summary>
                public const string LogUserLanguage = Parameter.DiscoverId + "/" + Endpoint.User + "/" + Parameter.UserId + "/" + Endpoint.Language + "/" + Parameter.LanguageId + "/" + Endpoint.Log + "/" + EndPoints.ApiKeyQuery;
                public const string GetUserDashboard = Parameter.DiscoverId + "/" + Endpoint.User + "/" + Parameter.UserId + "/" + Endpoint.Dashboard + "/" + EndPoints.ApiKeyQuery;

                /// <summary>
                /// Query order is fixed as apiKey, longitude, latitude, searchstring; the last name
                /// is all lower case, while CheckPropertyLocation uses validationCode in mixed
                /// case.
                /// </summary>
                public const string GetProperties = Parameter.DiscoverId + "/" + Endpoint.Property + "/" + EndPoints.ApiKeyQuery + "&" +
                                                    "longitude=" + Parameter.Longitude + "&" +
                                                    "latitude=" + Parameter.Latitude + "&" +
                                                    "searchstring=" + Parameter.SearchString;
                public const string GetPropertyDetails = Parameter.DiscoverId + "/" + Endpoint.Property + "/" + Parameter.PropertyId + "/" + EndPoints.ApiKeyQuery;
                public const string CheckPropertyLocation = Parameter.DiscoverId + "/" + Endpoint.Property + "/" + Parameter.PropertyId + "/" + Endpoint.Location + "/" + EndPoints.ApiKeyQuery + "&" +
                                                            "longitude=" + Parameter.Longitude + "&" +
                                                            "latitude=" + Parameter.Latitude + "&" +
                                                            "validationCode=" + Parameter.ValidationCode;

                public const string LogUserPropertyAccess = Parameter.DiscoverId + "/" + Endpoint.Property + "/" + Parameter.PropertyId + "/" + Endpoint.User + "/" + Parameter.UserId + "/" + Endpoint.Log + "/" + EndPoints.ApiKeyQuery;
                /// <summary>
                /// Path order is the reverse of LogUserPropertyAccess: user first, then
                /// property/log with no property ID, giving
                /// {discoverId}/user/{userId}/property/log/?apiKey={apiKey}.
                /// </summary>
                public const string CheckUserPropertyAccessHistory = Parameter.DiscoverId + "/" + Endpoint.User + "/" + Parameter.UserId +  "/" + Endpoint.Property + "/" + Endpoint.Log + "/" + EndPoints.ApiKeyQuery;

                /// <summary>
                /// Evaluates to
                /// {discoverId}/property/{propertyId}/musiczone/?apiKey={apiKey}&amp;languageCode={languageCode}.
                /// </summary>
                public const string GetMusicZones = Parameter.DiscoverId + "/" + Endpoint.Property + "/" + Parameter.PropertyId + "/" + Endpoint.MusicZone + "/" + EndPoints.ApiKeyQuery + "&languageCode=" + Parameter.LanguageCode;

                public const string LogUserZoneAccess = Parameter.DiscoverId + "/" + Endpoint.MusicZone + "/" + Parameter.MusicZoneId + "/" + Endpoint.User + "/" + Parameter.UserId + "/" + Endpoint.Log + "/" + EndPoints.ApiKeyQuery;
                /// <summary>
                /// Evaluates to
                /// {discoverId}/musiczone/{discoverZoneId}/playlistsnapshot/?apiKey={apiKey}&amp;trackPlaybackStatusView={trackPlaybackStatusView}&amp;languageCode={languageCode}.
                /// </summary>
                public const string GetMusicZonePlaylistSnapshot = Parameter.DiscoverId + "/" + Endpoint.MusicZone + "/" + Parameter.MusicZoneId + "/" + Endpoint.PlaylistSnapshot + "/" + EndPoints.ApiKeyQuery + "&" +
                                                                   "trackPlaybackStatusView=" + Parameter.TrackPlaybackStatusView + "&" +
                                                                   "languageCode=" + Parameter.LanguageCode;
                public const string GetMusicZoneInteractivePlaylists = Parameter.DiscoverId + "/" + Endpoint.MusicZone + "/" +
                                                                       Parameter.MusicZoneId + "/" +
                                                                       Endpoint.Playlist + "/" + EndPoints.ApiKeyQuery;

                /// <summary>
                /// Six query values follow apiKey in the order languageCode, tempoFrom, tempoTo,
                /// eraFrom, eraTo, genreId; the segment after {playlistId} is track.
                /// </summary>
                public const string GetMusicZoneInteractivePlaylistTracks =
                    Parameter.DiscoverId + "/" + Endpoint.MusicZone + "/" +
                    Parameter.MusicZoneId + "/" +
                    Endpoint.Playlist + "/" + Parameter.PlaylistId + "/" +
                    Endpoint.Track + "/" + ApiKeyQuery + "&" +
                    "languageCode=" + Parameter.LanguageCode + "&" +
                    "tempoFrom=" + Parameter.TempoFrom + "&" +
                    "tempoTo=" + Parameter.TempoTo + "&" +
                    "eraFrom=" + Parameter.EraFrom + "&" +
                    "eraTo=" + Parameter.EraTo + "&" +
                    "genreId=" + Parameter.GenreId;

                public const string GetMusicZoneInteractivePlaylistSearchOptions =
                    Parameter.DiscoverId + "/" + Endpoint.MusicZone + "/" + Parameter.MusicZoneId + "/" +
                    Endpoint.Playlist + "/" + Parameter.PlaylistId + "/" +
                    Endpoint.PlaylistSearchOptions + "/" + EndPoints.ApiKeyQuery + "&" +
                    "languageCode=" + Parameter.LanguageCode + "&" +
                    "filterOptions=" + Parameter.GetFilterOptions + "&" +
                    "sortOptions=" + Parameter.GetSortOptions;

                /// <summary>
                /// Evaluates to
                /// {discoverId}/musiczone/{discoverZoneId}/track/{trackId}/request/?apiKey={apiKey}.
                /// </summary>
                public const string SubmitMusicZoneTrackRequest = Parameter.DiscoverId + "/" + Endpoint.MusicZone + "/" + Parameter.MusicZoneId + "/" + Endpoint.Track + "/" + Parameter.TrackId + "/" + Endpoint.TrackRequest + "/" + EndPoints.ApiKeyQuery;
                /// <summary>
                /// Differs from SubmitTrackRating only by the musiczone/{discoverZoneId} segments;
                /// that one is {discoverId}/track/{trackId}/rating/?apiKey={apiKey}.
                /// </summary>
                public const string SubmitMusicZoneTrackRating = Parameter.DiscoverId + "/" + Endpoint.MusicZone + "/" + Parameter.MusicZoneId + "/" + Endpoint.Track + "/" + Parameter.TrackId + "/" + Endpoint.TrackRating + "/" + EndPoints.ApiKeyQuery;
                public const string SubmitTrackRating = Parameter.DiscoverId + "/" + Endpoint.Track + "/" + Parameter.TrackId + "/" + Endpoint.TrackRating + "/" + EndPoints.ApiKeyQuery;
                public const string GetTrackDetails = Parameter.DiscoverId + "/" + Endpoint.Track + "/" + Parameter.TrackId + "/" + EndPoints.ApiKeyQuery + "&languageCode=" + Parameter.LanguageCode;



                // PlayerZones
                public const string SubmitMusicZonePlaylistSnapshot = Endpoint.Zone + "/" + Parameter.ZoneId + "/" + Endpoint.PlaylistSnapshot + "/" + EndPoints.ApiKeyQuery;
                /// <summary>
                /// Unlike the other Discover routes these two start with zone/{ZoneId} and have no
                /// {discoverId}: zone/{ZoneId}/track/request/?apiKey={apiKey}.
                /// </summary>
                public const string GetMusicZoneTrackRequests = Endpoint.Zone + "/" + Parameter.ZoneId + "/" + Endpoint.Track + "/" + Endpoint.MusicZoneRequest + "/" + EndPoints.ApiKeyQuery;
            }
        }

        public struct Player
        {
            public const string Url = "v7/player/";

            /// <summary>
            /// Route text can differ from the constant names: SignageFeed is feed and Triggers is
            /// content-trigger.
            /// </summary>
            public struct Endpoint
            {
                public const string Player = "player";
                public const string Zone = "zone";
                public const string LicenceStatus = "licencestatus";
                public const string Message = "message";
                public const string Command = "command";
                public const string Setting = "setting";
                public const string DistributionProject = "distributionproject";
                public const string Ticker = "ticker";
                public const string Playlist = "playlist";
                public const string PlayLog = "playlog";
                public const string Patch = "patch";
                public const string Track = "track";
                public const string Genre = "genre";
                public const string TrackSearchOption = "tracksearchoption";
                public const string CheckIn = "checkin";
                public const string Test = "test";
                public const string SignageFeed = "feed";
                public const string Telemetry = "telemetry";
                public const string Triggers = "content-trigger";
                public const string Schedule = "schedule";
            }

            /// <summary>
            /// ZoneId and ZoneNo are separate tokens; {zoneNo} appears only in GetPlayerZone, while
            /// the zone sub-resource routes use {zoneId}.
            /// </summary>
            public struct Parameter
            {
                public const string LicenceKey = "{licenceKey}";
                public const string MacAddress = "{macAddress}";
                public const string InstallCode = "{installCode}";
                public const string DistributionProjectId = "{distributionProjectId}";
                public const string ZoneId = "{zoneId}";
                public const string ZoneNo = "{zoneNo}";
                public const string LocalDateTime = "{localDateTime}";
                public const string AddAllGenresItem = "{addAllGenresItem}";
                public const string Artist = "{artist}";
                public const string Title = "{title}";
                public const string GenreId = "{genreId}";
                public const string LastSyncedDate = "{lastSyncedDate}";
            }

            /// <summary>
            /// The query name is kept apart from the {lastSyncedDate} token, so GetZoneSignageFeeds
            /// ends with &amp;lastSynced={lastSyncedDate}.
            /// </summary>
            public struct QueryEndpoint
            {
                public const string LastSyncedDate = "lastSynced";
            }

            public struct Method
            {
                public const string TestPlayerModule = Endpoint.Test + "/" + EndPoints.ApiKeyQuery;
                /// <summary>
                /// A query with no path: after Player.Url it reads
                /// v7/player/?apiKey={apiKey}&amp;installCode={installCode}.
                /// </summary>
                public const string SearchPlayer = EndPoints.ApiKeyQuery + "&" +
                                                   "installCode=" + Parameter.InstallCode;
                /// <summary>
                /// Evaluates to
                /// {licenceKey}/licencestatus/?apiKey={apiKey}&amp;macAddress={macAddress}; the
                /// same macAddress query ends SubmitDistributionProjectStatus, SubmitPlayerStatus
                /// and SubmitPlayerCheckIn.
                /// </summary>
                public const string GetLicenceStatus = Parameter.LicenceKey + "/" +
                                                       Endpoint.LicenceStatus + "/" + EndPoints.ApiKeyQuery + "&" +
                                                       "macAddress=" + Parameter.MacAddress;
                /// <summary>
                /// GetPlayerZones stops at zone/, while GetPlayerZone adds {zoneNo} as a further
                /// segment.
                /// </summary>
                public const string GetPlayerZones = Parameter.LicenceKey + "/" + Endpoint.Zone + "/" + EndPoints.ApiKeyQuery;
                public const string GetPlayerZone = Parameter.LicenceKey + "/" + Endpoint.Zone + "/" +
                                                    Parameter.ZoneNo + "/" + EndPoints.ApiKeyQuery;
                public const string GetPlayerSettings = Parameter.LicenceKey + "/" +
                                                        Endpoint.Setting + "/" + EndPoints.ApiKeyQuery;
                public const string SubmitDistributionProjectStatus =
                    Parameter.LicenceKey + "/" +
                    Endpoint.DistributionProject + "/" +
                    Parameter.DistributionProjectId + "/" + EndPoints.ApiKeyQuery + "&" +
                    "macAddress=" + Parameter.MacAddress;

                public const string SubmitPlayerStatus = Parameter.LicenceKey + "/" +
                                                         Endpoint.Message + "/" + EndPoints.ApiKeyQuery + "&" +
                                                         "macAddress=" + Parameter.MacAddress;
                public const string SubmitPlayLog = Parameter.LicenceKey + "/" + Endpoint.PlayLog + "/" + EndPoints.ApiKeyQuery;
                /// <summary>
                /// Evaluates to
                /// {licenceKey}/zone/{zoneId}/ticker/?apiKey={apiKey}&amp;localDateTime={localDateTime}.
                /// </summary>
                public const string GetLiveTickers = Parameter.LicenceKey + "/" + Endpoint.Zone + "/" + Parameter.ZoneId + "/" +
                                                     Endpoint.Ticker + "/" + EndPoints.ApiKeyQuery + "&" +
                                                     "localDateTime=" + Parameter.LocalDateTime;
                /// <summary>
                /// Two fixed segments in a row:
                /// {licenceKey}/track/genre/?apiKey={apiKey}&amp;addAllGenresItem={addAllGenresItem}.
                /// </summary>
                public const string GetTrackGenres = Parameter.LicenceKey + "/" +
                                                     Endpoint.Track + "/" + Endpoint.Genre + "/" + EndPoints.ApiKeyQuery + "&" +
                                                     "addAllGenresItem=" + Parameter.AddAllGenresItem;
                /// <summary>
                /// Three query values follow apiKey: artist, title and genreId, each with its own
                /// token.
                /// </summary>
                public const string SearchTracks = Parameter.LicenceKey + "/" + Endpoint.Track + "/" +
                                                   EndPoints.ApiKeyQuery + "&" + "artist=" + Parameter.Artist + "&" +
                                                   "title=" + Parameter.Title + "&" + "genreId=" + Parameter.GenreId;

                public const string SubmitPlayerCheckIn =
                    Parameter.LicenceKey + "/" + Endpoint.CheckIn + "/" + EndPoints.ApiKeyQuery + "&" +
                    "macAddress=" + Parameter.MacAddress;

                // PlayerZones
                public const string GetZonePlaylists = Parameter.LicenceKey + "/" +
                                                        Endpoint.Zone + "/" + Parameter.ZoneId + "/" + Endpoint.Playlist + "/" + EndPoints.ApiKeyQuery;
                /// <summary>
                /// GetZonePlaylistTracks and SyncZonePlaylistTracks evaluate to the same string,
                /// {licenceKey}/zone/{zoneId}/playlist/track/?apiKey={apiKey}.
                /// </summary>
                public const string GetZonePlaylistTracks = Parameter.LicenceKey + "/" +
                                                        Endpoint.Zone + "/" + Parameter.ZoneId + "/" + Endpoint.Playlist + "/" + Endpoint.Track + "/" + EndPoints.ApiKeyQuery;
                public const string SyncZonePlaylistTracks = Parameter.LicenceKey + "/" +
                                                        Endpoint.Zone + "/" + Parameter.ZoneId + "/" + Endpoint.Playlist + "/" + Endpoint.Track + "/" + EndPoints.ApiKeyQuery;

                //Zone signage feed
                public const string GetZoneSignageFeeds = Parameter.LicenceKey + "/" +
                                                        Endpoint.Zone + "/" + Parameter.ZoneId + "/" + 
                                                        Endpoint.SignageFeed + "/" + EndPoints.ApiKeyQuery + "&" + QueryEndpoint.LastSyncedDate +"="+Parameter.LastSyncedDate;

                //Zone Telemetry
                public const string GetZoneTelemetry = Parameter.LicenceKey + "/" + 
                                                        Endpoint.Zone + "/" + Parameter.ZoneId + "/" + 
                                                        Endpoint.Telemetry + "/" + EndPoints.ApiKeyQuery;


                //Triggers
                public const string GetZoneTriggers = Parameter.LicenceKey + "/" + Endpoint.Zone + "/" + Parameter.ZoneId + "/advert/" + Endpoint.Triggers + "/" + EndPoints.ApiKeyQuery;

                //Advert Schedules
                public const string GetAdvertSchedules = Parameter.LicenceKey + "/" + Endpoint.Zone + "/" + Parameter.ZoneId + 
                    "/advert/" + Endpoint.Schedule + "/" + EndPoints.ApiKeyQuery;

                /// <summary>
                /// Takes the remote segment from Remote.Endpoint but is a Player route:
                /// v7/player/{licenceKey}/remote/connection/setting/?apiKey={apiKey}, with
                /// connection written in as literal text, as advert is in the trigger and schedule
                /// routes.
                /// </summary>
                public const string GetConnectionSettings = Parameter.LicenceKey + "/" + Remote.Endpoint.Remote + "/connection/" + Endpoint.Setting + "/" + EndPoints.ApiKeyQuery;
            }
        }

        /// <summary>
        /// Routes in Method follow Url, v1/remote/, and identify zones by {ZoneIndex} instead of a
        /// licence key.
        /// </summary>
        public struct Remote
        {
            public const string Url = "v1/remote/";

            public struct Endpoint
            {
                public const string Test = "test";
                public const string Register = "register";
                public const string Status = "status";
                public const string Command = "command";
                public const string Zone = "zone";
                public const string Zones = "zones";
                /// <summary>
                /// Also used by Player.Method.GetConnectionSettings.
                /// </summary>
                public const string Remote = "remote";
            }

            /// <summary>
            /// Tokens begin with a capital letter, e.g. {ZoneIndex}, so they differ from the Player
            /// tokens in case as well as name.
            /// </summary>
            public struct Parameter
            {
                public const string ZoneIndex = "{ZoneIndex}";
                public const string CommandId = "{CommandId}";
                public const string TrackRef = "{TrackRef}";
                public const string ProfileId = "{ProfileId}";
                public const string Name = "{Name}";
            }

            /// <summary>
            /// GetMusicZones is ApiKeyQuery alone, so its request goes to
            /// v1/remote/?apiKey={apiKey}.
            /// </summary>
            public struct Method
            {
                //TEST Method
                public const string TestRemoteControlModule = Endpoint.Test + "/" + EndPoints.ApiKeyQuery;

                //Get Remote Control Device zones
                public const string GetMusicZones = ApiKeyQuery;

                /// <summary>
                /// GetMusicZoneStatus, GetMusicZoneNowPlaying and GetMusicZoneSnapshot all evaluate
                /// to the same string, zone/{ZoneIndex}/?apiKey={apiKey}.
                /// </summary>
                public const string GetMusicZoneStatus = Endpoint.Zone + "/" + Parameter.ZoneIndex + "/" + ApiKeyQuery;

                public const string GetMusicZoneNowPlaying = Endpoint.Zone + "/" + Parameter.ZoneIndex + "/" + ApiKeyQuery;

                public const string GetMusicZoneSnapshot = Endpoint.Zone + "/" + Parameter.ZoneIndex + "/" + ApiKeyQuery;

                //Post/Send player commands from remote control device/s
                public const string PostPlayerCommandOnly = Endpoint.Command + "/" + Parameter.CommandId + "/" + ApiKeyQuery;

                /// <summary>
                /// Evaluates to zone/{ZoneIndex}/command/{CommandId}/?apiKey={apiKey};
                /// PostPlayerCommandOnly is the same without the zone prefix.
                /// </summary>
                public const string PostPlayerCommand = Endpoint.Zone + "/" + Parameter.ZoneIndex + "/" + Endpoint.Command + "/" + Parameter.CommandId + "/" + ApiKeyQuery;

                /// <summary>
                /// Ends at the trailing '/' with no apiKey query, so WebHelper.EndPoint's {apiKey}
                /// replacement finds nothing to change in it.
                /// </summary>
                public const string PostPlayerCommandWithParams = Endpoint.Zone + "/" + Parameter.ZoneIndex + "/" + Endpoint.Command + "/" + Parameter.CommandId + "/";

                /// <summary>
                /// Shares the command path with GetTrackArtwork; the two differ only in the last
                /// token, {ProfileId} or {TrackRef}.
                /// </summary>
                public const string GetEventArtwork = Endpoint.Zone + "/" + Parameter.ZoneIndex + "/" + Endpoint.Command + "/" + Parameter.CommandId + "/" + Parameter.ProfileId + "/" + ApiKeyQuery;

                public const string GetTrackArtwork = Endpoint.Zone + "/" + Parameter.ZoneIndex + "/" + Endpoint.Command + "/" + Parameter.CommandId + "/" + Parameter.TrackRef + "/" + ApiKeyQuery;

                /// <summary>
                /// SetEventPlaylistNow and SetEventPlaylistNext evaluate to the same string, so any
                /// difference in the final URL comes only from the values put in place of
                /// {CommandId} and {Name}.
                /// </summary>
                public const string SetEventPlaylistNow = Endpoint.Zone + "/" + Parameter.ZoneIndex + "/" + Endpoint.Command + "/" + Parameter.CommandId + "/" + Parameter.Name + "/" + ApiKeyQuery;

                public const string SetEventPlaylistNext = Endpoint.Zone + "/" + Parameter.ZoneIndex + "/" + Endpoint.Command + "/" + Parameter.CommandId + "/" + Parameter.Name + "/" + ApiKeyQuery;
            }
        }
    }
}
