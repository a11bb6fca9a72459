/*
 * Drives a player's zones through a remote command endpoint. Most methods insert a zone index and
 * a PlayerCommands member name into zone/{n}/command/{Command}/, send that path through the
 * inherited Request, and either return the reply text or deserialize it. Unlike PlayerClient, no
 * method here catches exceptions, so failures from Request or from deserialization reach the
 * caller. ArtworkEndPoint only builds an absolute address and sends nothing. Test changes
 * AppSettings.TimeoutInMilliSeconds around a single probe request.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using System;
using Torrino.Shared.Web.Interfaces;
using Torrino.Shared.Player;
using System.Collections.Generic;

namespace Torrino.Shared.Web.Api
{
    #region Remote API
    public class RemoteClient : BaseClient, IRemoteApi
    {
        /// <summary>
        /// BaseClient receives null instead of a header. Module falls back to v1/remote/ whenever
        /// it is empty, regardless of BaseUrl.
        /// </summary>
        public RemoteClient(WebApiClientConnectionSettings connectionSettings, SourceThread thread) : base(connectionSettings, null, thread)
        {
            if (string.IsNullOrEmpty(BaseUrl))
            {
            }

            if (string.IsNullOrEmpty(Module))
            {
                Module = "v1/remote/";
            }

        }

        public string PostPlayerCommand(int zoneIndex, PlayerCommands commandId, params object[] value)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            // Convert.ToString on an enum gives the member name, not its number, so the segment
            // reads Status rather than a digit.
            endPoint = endPoint.Replace("{CommandId}", Convert.ToString(commandId));

            // Example: zone 2, Status and values "a" and 3 give
            // zone/2/command/Status/a/3?apiKey={apiKey}. With no extra values the params array is
            // empty, so Substring trims the slash after the command and gives
            // zone/2/command/Status?apiKey={apiKey}. Passing null explicitly skips this block and
            // keeps that trailing slash.
            if (value != null)
            {
                foreach (var item in value)
                {
                    // Each value contributes its ToString text as one segment. A null element adds
                    // an empty segment, which produces a double slash.
                    endPoint += item + "/";
                }
                endPoint = endPoint.Substring(0, endPoint.Length - 1);
            }

            endPoint = endPoint + "?apiKey={apiKey}";
            // The reply text is returned without parsing.
            return Request("POST", endPoint, string.Empty);
        }

        public ChannelStatus GetMusicZoneStatus(int zoneIndex)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/?apiKey={apiKey}";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.Status.ToString());
            var response = this.Request("GET", endPoint, string.Empty);

            // The reply goes straight to the deserializer with no empty check, so an empty or
            // malformed reply produces whatever the serializer does with it.
            return JsonSerializer.Deserialize<ChannelStatus>(response);
        }

        public PlayerConnection GetRemoteChannels()
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/?apiKey={apiKey}";

            // The zone index is fixed at 1, and callers cannot choose another.
            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(1));
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.RemoteChannels.ToString());
           var response = this.Request("GET", endPoint, string.Empty);

            return JsonSerializer.Deserialize<PlayerConnection>(response);
        }

        public List<PlayItemBase> GetMusicZonePlaylist(int zoneIndex)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/?apiKey={apiKey}";
            
            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            // Reads the current music playlist. GetAdvertZonePlaylist is identical apart from the
            // SubmitAdvertPlaylist command.
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.SubmitCurrentPlaylist.ToString());

            var response = this.Request("GET", endPoint, string.Empty);

            return JsonSerializer.Deserialize<List<PlayItemBase>>(response);
        }

        public List<PlayItemBase> GetAdvertZonePlaylist(int zoneIndex)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/?apiKey={apiKey}";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.SubmitAdvertPlaylist.ToString());

            var response = this.Request("GET", endPoint, string.Empty);

            return JsonSerializer.Deserialize<List<PlayItemBase>>(response);
        }

        public List<ZonePlaylist> GetMusicZonePlaylists(int zoneIndex)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/?apiKey={apiKey}";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            // The SubmitEvents command's reply is read as a list of ZonePlaylist.
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.SubmitEvents.ToString());

            var response = this.Request("GET", endPoint, string.Empty);

            return JsonSerializer.Deserialize<List<ZonePlaylist>>(response);
        }

        public List<ZonePlaylist> GetUserZonePlaylists(int zoneIndex)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/?apiKey={apiKey}";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            // Same shape as the event call, but with the SubmitUserPlaylists command.
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.SubmitUserPlaylists.ToString());

            var response = this.Request("GET", endPoint, string.Empty);

            return JsonSerializer.Deserialize<List<ZonePlaylist>>(response);
        }

        public List<ZonePlaylist> GetMusicZoneTimeTable(int zoneIndex)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/?apiKey={apiKey}";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            // The SubmitTimeSlots reply is read into the same ZonePlaylist list type as the event
            // and user playlist calls.
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.SubmitTimeSlots.ToString());

            var response = this.Request("GET", endPoint, string.Empty);

            return JsonSerializer.Deserialize<List<ZonePlaylist>>(response);
        }

        public string GetMusicTrackArtwork(int zoneIndex, string trackRef)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/{TrackRef}/?apiKey={apiKey}";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.SubmitArtwork.ToString());
            // trackRef is inserted as given, as one more segment after the command. The reply text
            // comes back unparsed.
            endPoint = endPoint.Replace("{TrackRef}", trackRef);

            return this.Request("GET", endPoint, string.Empty);
        }

        public string GetMusicEventArtwork(int zoneIndex, string profileId)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/{ProfileId}/?apiKey={apiKey}";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.SubmitEventArtwork.ToString());
            // profileId fills the segment after the command just as trackRef does for track
            // artwork, and the reply text is returned unparsed.
            endPoint = endPoint.Replace("{ProfileId}", profileId);

            return this.Request("GET", endPoint, string.Empty);
        }

        public string SetMusicEventNow(int zoneIndex, string playlistName)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/{Name}/?apiKey={apiKey}";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.PlayPlaylistNow.ToString());
            // The playlist name becomes a path segment, and this command goes out as a GET, unlike
            // PostPlayerCommand's POST. SetMusicEventNext is identical apart from
            // PlayPlaylistNext.
            endPoint = endPoint.Replace("{Name}", playlistName);

            return this.Request("GET", endPoint, string.Empty);
        }

        public string SetMusicEventNext(int zoneIndex, string playlistName)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/{Name}/?apiKey={apiKey}";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.PlayPlaylistNext.ToString());
            endPoint = endPoint.Replace("{Name}", playlistName);

            return this.Request("GET", endPoint, string.Empty);
        }

        public PlayItemBase GetMusicZoneNowPlaying(int zoneIndex)
        {
            string endPoint = "zone/{ZoneIndex}/command/{CommandId}/?apiKey={apiKey}";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.NowPlaying.ToString());

            var response = this.Request("GET", endPoint, string.Empty);

            // The NowPlaying reply is deserialized into a single PlayItemBase with no empty check.
            return JsonSerializer.Deserialize<PlayItemBase>(response);
        }

        public string ArtworkEndPoint(int zoneIndex, string trackRef)
        {
            // The v1/remote/ prefix is written into the template rather than taken from Module, so
            // changing Module does not change this address.
            string endPoint = "v1/remote/zone/{ZoneIndex}/command/{CommandId}/{TrackRef}/?apiKey={apiKey}";

            endPoint = endPoint.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            endPoint = endPoint.Replace("{CommandId}", PlayerCommands.SubmitArtwork.ToString());
            endPoint = endPoint.Replace("{TrackRef}", trackRef);
            // {apiKey} is replaced here with AppSettings.ApiKey because this string is returned to
            // the caller instead of being passed to Request.
            endPoint = endPoint.Replace("{apiKey}", AppSettings.ApiKey);

            // BaseUrl and the path are joined with a single slash to form the absolute artwork
            // address. Nothing is sent.
            return BaseUrl + "/" + endPoint;
        }

        public bool Test(string endPoint)
        {
            try
            {
                // The given endPoint gets /test appended, so zone/1 becomes zone/1/test.
                endPoint = endPoint + "/test";
                // The timeout is set on AppSettings before the call rather than passed to Request.
                AppSettings.TimeoutInMilliSeconds = 10000; //quick timeout
                var response = Request("GET", endPoint, string.Empty);

                // Success is judged only by whether the reply text contains the HTTP/1.0 200 OK
                // status line. Any other text gives false.
                if (response.Contains("HTTP/1.0 200 OK"))
                    return true;

                return false;
            }
            finally
            {
                // Runs whether the request returns or throws, setting the timeout to 30000. An
                // exception from Request still propagates after this block.
                AppSettings.TimeoutInMilliSeconds = 30000;
            }
        }

        #endregion
    }
}
