/*
 * Typed calls to the discover service, built on `BaseClient`. Each method fills a relative URL
 * template by string replacement, serialises any request object with `JsonSerializer`, sends it
 * through an inherited `Request` overload, and deserialises the reply into the model type. The
 * constructor hands a fixed Api-Discover header to the base, which stores it as the auth header
 * every transport sends, then sets `BaseUrl` and `Module`. `UseMicrosoftDateHandling` is passed to
 * every serialise and deserialise call, so dates use one format in both directions. Only
 * `SubmitMusiczonePlaylistSnapshot` and `GetMusiczoneTrackRequests` check for an empty reply
 * before parsing.
 */
using System;
using Torrino.Shared.Discover;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Web;
using Torrino.Shared.Web.Interfaces;
using System.Collections.Generic;
using User = Torrino.Shared.Discover.User;

namespace Torrino.Shared.Web.Api
{
    public class DiscoverClient : BaseClient, IDiscoverApi
    {
        /// <summary>
        /// Defaults to true and is read on every call, so changing it affects all later requests
        /// made by this instance.
        /// </summary>
        public bool UseMicrosoftDateHandling { get; set; } = true;
        public DiscoverClient(WebApiClientConnectionSettings connectionSettings, SourceThread thread) : base(connectionSettings, new HttpHeader("Api-Discover", "<DISCOVER-API-KEY>"), thread)
        {
            // The base constructor never assigns `BaseUrl`, so this branch always runs and sets
            // both the host and the module prefix that `WebHelper.EndPoint` combines with each
            // template.
            if (string.IsNullOrEmpty(BaseUrl))
            {
                BaseUrl = "https://api-discover.service.example";
                Module = "v7/discover/";
                LogWriter.WriteLine("WebApiClientDiscover " + BaseUrl + "/" + Module, LogMode.Verbose, SourceThread);
            }
        }

        /// <summary>
        /// Returns true whenever `Request` returns. The reply is ignored, and any exception thrown
        /// by the transport propagates to the caller.
        /// </summary>
        public bool Test()
        {
            string command = "test/?apiKey={apiKey}";
            Request("GET", command, string.Empty);
            return true;
        }

        public User RegisterUser(int discoverId, User discoverUser)
        {
            // `discoverId` is the first path segment in most templates here, ahead of the resource
            // path.
            string command = "{discoverId}/user/?apiKey={apiKey}";
            command = command.Replace("{discoverId}", Convert.ToString(discoverId));
            // The caller's object is sent as the POST body, and the server's reply replaces it as
            // the return value.
            discoverUser = JsonSerializer.Deserialize<User>(Request("POST", command, JsonSerializer.Serialize(discoverUser, UseMicrosoftDateHandling)), UseMicrosoftDateHandling);
            return discoverUser;
        }

        public User SignInUser(int discoverId, string userName, string password, DateTime localDateTimeAccessed, int lastLanguageUsedId)
        {
            // Only discoverId, userName, lastLanguageUsedId, password and localDateTimeAccessed
            // come from the arguments; every other constructor argument is a constant.
            User discoverUser = new User(0, discoverId, userName, string.Empty, string.Empty, Gender.Female, UserStatus.Active, lastLanguageUsedId, false, false, password, localDateTimeAccessed);
            // The user name goes into the query string, and the user object built above is sent as
            // the PUT body.
            string command = "{discoverId}/user/?apiKey={apiKey}&userName={userName}";
            command = command.Replace("{discoverId}", Convert.ToString(discoverId));
            command = command.Replace("{userName}", Convert.ToString(userName));
            discoverUser = JsonSerializer.Deserialize<User>(Request("PUT", command, JsonSerializer.Serialize(discoverUser, UseMicrosoftDateHandling)), UseMicrosoftDateHandling);
            return discoverUser;
        }

        public List<Property> SearchProperties(int discoverId, double longitude, double latitude)
        {
            string command =
                "{discoverId}/property/?apiKey={apiKey}&longitude={longitude}&latitude={latitude}&searchstring={searchString}";
            command = command.Replace("{discoverId}", Convert.ToString(discoverId));
            // `InvariantCulture` always uses a dot as the decimal separator, so 12.5 becomes
            // "12.5" whatever the device locale is.
            command = command.Replace("{longitude}", longitude.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", "."));
            command = command.Replace("{latitude}", latitude.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(",", "."));
            // The search string is always sent empty, so the query ends in "searchstring=" with no
            // value.
            command = command.Replace("{searchString}", string.Empty);
            return JsonSerializer.Deserialize<List<Property>>
                (Request("GET", command, string.Empty), UseMicrosoftDateHandling);
        }

        public List<MusicZone> GetMusicZones(int discoverId, int propertyId, string languageCode)
        {
            string command =
                "{discoverId}/property/{propertyId}/musiczone/?apiKey={apiKey}&languageCode={languageCode}";
            command = command.Replace("{discoverId}", Convert.ToString(discoverId));
            command = command.Replace("{propertyId}", Convert.ToString(propertyId));
            command = command.Replace("{languageCode}", Convert.ToString(languageCode));
            return
                JsonSerializer.Deserialize<List<MusicZone>>(Request("GET", command, string.Empty), UseMicrosoftDateHandling);
        }

        public MusicZonePlaylistSnapshot GetMusicZonePlaylistSnapshot(int discoverId, int discoverZoneId, TrackPlaybackStatusView trackPlaybackStatusView, string languageCode)
        {
            string command =
                "{discoverId}/musiczone/{discoverZoneId}/playlistsnapshot/?apiKey={apiKey}&trackPlaybackStatusView={trackPlaybackStatusView}&languageCode={languageCode}";
            command = command.Replace("{discoverId}", Convert.ToString(discoverId));
            command = command.Replace("{discoverZoneId}", Convert.ToString(discoverZoneId));
            // The enum is sent as its integer value rather than its name.
            command = command.Replace("{trackPlaybackStatusView}", Convert.ToString(Convert.ToInt32(trackPlaybackStatusView)));
            command = command.Replace("{languageCode}", languageCode);
            return
                JsonSerializer.Deserialize<MusicZonePlaylistSnapshot>(Request("GET", command, string.Empty), UseMicrosoftDateHandling);
        }

        /// <summary>
        /// This template starts with "zone/" and has no discoverId segment, unlike the musiczone
        /// calls.
        /// </summary>
        public MusicZoneRequest SubmitMusiczonePlaylistSnapshot(int zoneId, MusicZonePlaylistSnapshot musicZonePlaylistSnapshot)
        {
            string command = "zone/{ZoneId}/playlistsnapshot/?apiKey={apiKey}";
            command = command.Replace("{ZoneId}", Convert.ToString(zoneId));
            var response = Request("POST", command, JsonSerializer.Serialize(musicZonePlaylistSnapshot, UseMicrosoftDateHandling));
            // An empty reply (for example, `CurlClient` after a failed call) gives null instead of
            // being parsed.
            if (string.IsNullOrEmpty(response)) return null;
            return
               JsonSerializer.Deserialize<MusicZoneRequest>(response, UseMicrosoftDateHandling);
        }

        public List<DiscoverPlaylist> GetMusiczoneInteractivePlaylists(int discoverId, int discoverZoneId)
        {
            string command = "{discoverId}/musiczone/{discoverZoneId}/playlist/?apiKey={apiKey}";
            command = command.Replace("{discoverId}", Convert.ToString(discoverId));
            command = command.Replace("{discoverZoneId}", Convert.ToString(discoverZoneId));
            return
               JsonSerializer.Deserialize<List<DiscoverPlaylist>>(Request("GET", command, string.Empty), UseMicrosoftDateHandling);
        }

        public List<DiscoverPlaylistTrack> GetMusiczoneInteractivePlaylistTracks(int discoverId, int discoverZoneId, int playlistId, string languageCode)
        {
            // The tempo, era and genre filters are always blanked below, so only the track list
            // for the language is requested.
            string command = "{discoverId}/musiczone/{discoverZoneId}/playlist/{playlistId}/track/?apiKey={apiKey}&languageCode={languageCode}&tempoFrom={tempoFrom}&tempoTo={tempoTo}&eraFrom={eraFrom}&eraTo={eraTo}&genreId={genreId}";
            command = command.Replace("{discoverId}", Convert.ToString(discoverId));
            command = command.Replace("{discoverZoneId}", Convert.ToString(discoverZoneId));
            command = command.Replace("{playlistId}", Convert.ToString(playlistId));
            command = command.Replace("{languageCode}", Convert.ToString(languageCode));
            command = command.Replace("{tempoFrom}", string.Empty);
            command = command.Replace("{tempoTo}", string.Empty);
            command = command.Replace("{eraFrom}", string.Empty);
            command = command.Replace("{eraTo}", string.Empty);
            command = command.Replace("{genreId}", string.Empty);
            return
               JsonSerializer.Deserialize<List<DiscoverPlaylistTrack>>(Request("GET", command, string.Empty), UseMicrosoftDateHandling);
        }

        public bool SubmitMusiczoneTrackRequest(TrackRequest trackRequest, int discoverId, int discoverZoneId, long trackId)
        {
            string command = "{discoverId}/musiczone/{discoverZoneId}/track/{trackId}/request/?apiKey={apiKey}";
            command = command.Replace("{discoverId}", Convert.ToString(discoverId));
            command = command.Replace("{discoverZoneId}", Convert.ToString(discoverZoneId));
            command = command.Replace("{trackId}", Convert.ToString(trackId));
            // The reply body is parsed as a bare boolean.
            return
               JsonSerializer.Deserialize<bool>(Request("POST", command, JsonSerializer.Serialize(trackRequest, UseMicrosoftDateHandling)), UseMicrosoftDateHandling);
        }

        public bool SubmitMusiczoneTrackRating(TrackRating trackRating, int discoverId, int discoverZoneId, long trackId)
        {
            string command = "{discoverId}/musiczone/{discoverZoneId}/track/{trackId}/rating/?apiKey={apiKey}";
            command = command.Replace("{discoverId}", Convert.ToString(discoverId));
            command = command.Replace("{discoverZoneId}", Convert.ToString(discoverZoneId));
            command = command.Replace("{trackId}", Convert.ToString(trackId));
            // Same pattern as the track request: the rating object is the POST body, and a boolean
            // reply is expected.
            return JsonSerializer.Deserialize<bool>(Request("POST", command, JsonSerializer.Serialize(trackRating, UseMicrosoftDateHandling)), UseMicrosoftDateHandling);
        }

        public Track GetTrackDetails(int discoverId, long trackId, string languageCode)
        {
            string command = "{discoverId}/track/{trackId}/?apiKey={apiKey}&languageCode={languageCode}";
            command = command.Replace("{discoverId}", Convert.ToString(discoverId));
            command = command.Replace("{trackId}", Convert.ToString(trackId));
            command = command.Replace("{languageCode}", Convert.ToString(languageCode));
            return
               JsonSerializer.Deserialize<Track>(Request("GET", command, string.Empty), UseMicrosoftDateHandling);
        }

        /// <summary>
        /// Never throws. An empty reply, a JSON error or any other exception all give an empty
        /// list, so callers cannot tell a failure from a zone that has no requests.
        /// </summary>
        public List<TrackRequest> GetMusiczoneTrackRequests(int zoneId)
        {
            try
            {
                string command = "zone/{ZoneId}/track/request/?apiKey={apiKey}";
                command = command.Replace("{ZoneId}", Convert.ToString(zoneId));
                string response = Request("GET", command, string.Empty);
                if (string.IsNullOrEmpty(response)) return new List<TrackRequest>();
                return
                    JsonSerializer.Deserialize<List<TrackRequest>>(response, UseMicrosoftDateHandling);
            }
            catch (Newtonsoft.Json.JsonSerializationException)
            {
                return new List<TrackRequest>();
            }
            catch
            {
                return new List<TrackRequest>();
            }
        }
    }
}
