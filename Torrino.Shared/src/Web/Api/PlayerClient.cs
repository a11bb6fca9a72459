/*
 * Wraps a player web service for one licence and its zones. Each public method fills named
 * placeholders in a relative path template with string Replace, sends it through the inherited
 * Request with an HTTP verb and an optional JSON body, and turns the reply text into a typed
 * result. Every method except Test catches all exceptions, logs the method name and message at
 * verbose level on SourceThread, and returns a fixed failure value (null, false,
 * LicenceStatus.Error or -1). An empty reply returns that same value, so callers cannot tell a
 * failed call from an empty answer. The {apiKey} placeholder is never replaced here and reaches
 * Request as written.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Downloader;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Web;
using Torrino.Shared.Player;
using Torrino.Shared.Web.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Torrino.Shared.Web.Api
{
    #region Player API
    /// <summary>
    /// Declares no fields of its own; BaseUrl, Module and SourceThread used by every method come
    /// from BaseClient.
    /// </summary>
    public class PlayerClient : BaseClient, IPlayerApi
    {
        /// <summary>
        /// The Api-Player header is handed to BaseClient together with the settings and thread; how
        /// it reaches each request is decided there.
        /// </summary>
        public PlayerClient(WebApiClientConnectionSettings connectionSettings, SourceThread thread) : base(connectionSettings, new HttpHeader("Api-Player", "<API_PLAYER_KEY>"), thread)
        {
            // Defaults apply only when the settings left BaseUrl empty. Module is set in the same
            // branch, so a configured BaseUrl keeps whatever Module the base assigned, even an
            // empty one.
            if (string.IsNullOrEmpty(BaseUrl))
            {
                BaseUrl = "https://api-player.example";

                Module = "v7/player/";

                // BaseUrl and Module are joined with a slash for this log line only; no request
                // address is built from this string.
                LogWriter.WriteLine("WebApiClientPlayer " + BaseUrl + "/" + Module, LogMode.Verbose, SourceThread);
            }
        }

        public bool Test()
        {
            var endPoint = "test/?apiKey={apiKey}";
           // The reply is not read. The result is true whenever Request returns, and any exception
           // it throws reaches the caller because this method has no catch.
           var response = Request("GET", endPoint, string.Empty);
            return true;
        }

        public PlayerInfoCore SearchPlayer(string installCode)
        {
            try
            {
                // Only installCode is filled in. Unlike every other template here, this one has no
                // path segment before the query string.
                var endPoint = "?apiKey={apiKey}&installCode={installCode}";

                endPoint = endPoint.Replace("{installCode}", installCode);

                var response = Request("GET", endPoint, string.Empty);

                // A null or empty reply gives null. A non-empty reply that fails to deserialize
                // also ends as null through the catch.
                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<PlayerInfoCore>(response);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("SearchPlayer " + ex.Message, LogMode.Verbose, SourceThread);
                return null;
            }
        }

        public LicenceStatus GetLicenceStatus(string licenceKey, string macAddress)
        {
            try
            {
                var endPoint = "{licenceKey}/licencestatus/?apiKey={apiKey}&macAddress={macAddress}";

                // String Replace swaps every occurrence. A null argument removes its placeholder
                // instead of throwing, so a null licenceKey turns the path into
                // /licencestatus/?apiKey=...
                endPoint = endPoint.Replace("{licenceKey}", licenceKey);
                endPoint = endPoint.Replace("{macAddress}", macAddress);

                var response = Request("GET", endPoint, string.Empty);

                if (string.IsNullOrEmpty(response))
                {
                    return LicenceStatus.Error;
                }

                // The reply is read as a bare JSON integer and cast to LicenceStatus without a
                // range check. A reply of 42 yields (LicenceStatus)42 even when no member has that
                // value.
                return (LicenceStatus)JsonSerializer.Deserialize<int>(response);
            }
            catch (Exception ex)
            {
               LogWriter.WriteLine("GetLicenceStatus " + ex.Message, LogMode.Verbose, SourceThread);
                return LicenceStatus.Error;
            }
        }

        public List<ZoneCore> GetPlayerZones(string licenceKey)
        {
            try
            {
                var endPoint = "{licenceKey}/zone/?apiKey={apiKey}";

                endPoint = endPoint.Replace("{licenceKey}", licenceKey);

                var response = Request("GET", endPoint, string.Empty);

                // Null is returned here rather than an empty list. Callers must check for null,
                // while a reply of an empty JSON array still gives an empty list.
                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<List<ZoneCore>>(response);
            }
            catch (Exception ex)
            {
               LogWriter.WriteLine("GetPlayerZones " + ex.Message, LogMode.Verbose, SourceThread);
                return null;
            }
        }

        /// <summary>
        /// Fetches a single zone, addressed by position under the licence rather than by the zoneId
        /// used in the methods further down.
        /// </summary>
        public ZoneCore GetPlayerZone(string licenceKey, int channelIndex)
        {
            try
            {
                var endPoint = "{licenceKey}/zone/{zoneNo}/?apiKey={apiKey}";

                endPoint = endPoint.Replace("{licenceKey}", licenceKey);
                // The channel index is written as its decimal text into the {zoneNo} segment, so
                // channelIndex 3 gives {licenceKey}/zone/3/?apiKey=...
                endPoint = endPoint.Replace("{zoneNo}", channelIndex.ToString());

                var response = Request("GET", endPoint, string.Empty);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<ZoneCore>(response);
            }
            catch (Exception ex)
            {
               LogWriter.WriteLine("GetPlayerZone " + ex.Message, LogMode.Verbose, SourceThread);
                return null;
            }
        }

        public List<PlayerSettingCore> GetPlayerSettings(string licenceKey)
        {
            try
            {
                var endPoint = "{licenceKey}/setting/?apiKey={apiKey}";

                endPoint = endPoint.Replace("{licenceKey}", licenceKey);

                var response = Request("GET", endPoint, string.Empty);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<List<PlayerSettingCore>>(response);
            }
            catch (JsonSerializationException)
            {
                LogWriter.WriteLine("JsonSerializationException", LogMode.Verbose, SourceThread);
                return null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("GetPlayerSettings " + ex.Message, LogMode.Verbose, SourceThread);
                return null;
            }
        }

        public bool SubmitDistributionProjectStatus(string licenceKey, string macAddress, DistributionProject distributionProject, long distributionProjectId)
        {
            try
            {
                var endPoint = "{licenceKey}/distributionproject/{distributionProjectId}/?apiKey={apiKey}&macAddress={macAddress}";

                endPoint = endPoint.Replace("{licenceKey}", licenceKey);
                // The id is inserted as its decimal text, so 42 gives
                // {licenceKey}/distributionproject/42/?apiKey=...
                endPoint = endPoint.Replace("{distributionProjectId}", distributionProjectId.ToString());
                endPoint = endPoint.Replace("{macAddress}", macAddress);

                // The project object travels as the JSON body of a PUT to the path built above.
                var response = Request("PUT", endPoint, JsonSerializer.Serialize(distributionProject));

                if (string.IsNullOrEmpty(response))
                {
                    return false;
                }
                
                // Convert.ToBoolean accepts only the text True or False, in any case and with
                // surrounding whitespace ignored. A reply such as 1 or a quoted "true" throws
                // FormatException, which the catch turns into false.
                return Convert.ToBoolean(response);
            }
            catch (Exception ex)
            {
               LogWriter.WriteLine("SubmitDistributionProjectStatus " + ex.Message, LogMode.Verbose, SourceThread);
                return false;
            }
        }


        public List<PlayerCommand> SubmitPlayerStatus(string licenceKey, string macAddress, List<PlayerMessage> checkInMessages)
        {
            try
            {
                var endPoint = "{licenceKey}/message/?apiKey={apiKey}&macAddress={macAddress}";

                endPoint = endPoint.Replace("{licenceKey}", licenceKey);
                endPoint = endPoint.Replace("{macAddress}", macAddress);

                // The message list is serialized with a second argument of false, unlike the other
                // Serialize calls in this class.
                var requestContent = JsonSerializer.Serialize(checkInMessages, false);

                var response = Request("POST", endPoint, requestContent);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                // The reply holds the commands the service returns for this player after the
                // check-in. Null means an empty reply or any failure, not an empty command list.
                return JsonSerializer.Deserialize<List<PlayerCommand>>(response);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("SubmitPlayerStatus " + ex.Message, LogMode.Verbose, SourceThread);
                return null;
            }
        }


        public bool SubmitPlayLog(PlayLog playLog, string licenceKey)
        {
            try
            {
                var endPoint = "{licenceKey}/playlog/?apiKey={apiKey}";

                endPoint = endPoint.Replace("{licenceKey}", licenceKey);

                var requestContent = JsonSerializer.Serialize(playLog);
                // Unlike the other calls here, this one passes a fourth argument of 120000 to
                // Request.
                var response = Request("POST", endPoint, requestContent, 120000);

                if (string.IsNullOrEmpty(response))
                {
                    return false;
                }

                // The reply must deserialize as a JSON boolean. Any other text throws and is
                // reported as false.
                return JsonSerializer.Deserialize<bool>(response);

            }
            catch (Exception ex)
            {
               LogWriter.WriteLine("SubmitPlayLog " + ex.Message, LogMode.Verbose, SourceThread);
                return false;
            }
        }

        public List<Ticker> GetLiveTickers(string licenceKey, int zoneId, DateTime localDateTime)
        {
            try
            {
                // Fetches tickers for a zone, passing the player's local time in the query string.
                var endPoint = "{licenceKey}/zone/{zoneId}/ticker/?apiKey={apiKey}&localDateTime={localDateTime}";

                endPoint = endPoint.Replace("{licenceKey}", licenceKey);
                endPoint = endPoint.Replace("{zoneId}", zoneId.ToString());
                // The sortable "s" pattern yields yyyy-MM-ddTHH:mm:ss with no offset, so the
                // service receives wall-clock time only. The colons are inserted into the query
                // unescaped.
                endPoint = endPoint.Replace("{localDateTime}", localDateTime.ToString("s"));

                var response = Request("GET", endPoint, string.Empty);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<List<Ticker>>(response);
            }
            catch (Exception ex)
            {
               LogWriter.WriteLine("GetLiveTickers " + ex.Message, LogMode.Verbose, SourceThread);
                return null;
            }
        }

        public List<ZonePlaylist> GetZonePlaylistTracks(string licenceKey, int zoneId)
        {
            try
            {
                // GET on this path reads the zone's playlist tracks. SyncZonePlaylistTracks sends
                // a POST to the same path.
                var endPoint = "{licenceKey}/zone/{zoneId}/playlist/track/?apiKey={apiKey}";

                endPoint = endPoint.Replace("{licenceKey}", licenceKey);
                endPoint = endPoint.Replace("{zoneId}", zoneId.ToString());

                var response = Request("GET", endPoint, string.Empty);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<List<ZonePlaylist>>(response);
            }
            catch (Exception ex)
            {
               LogWriter.WriteLine("GetZonePlaylists " + ex.Message, LogMode.Verbose, SourceThread);
                return null;
            }
        }

        public int SyncZonePlaylistTracks(List<ZonePlaylist> zonePlaylists, string licenceKey, int zoneId)
        {
            try
            {
                // Same path as GetZonePlaylistTracks. The POST carries the caller's playlist list
                // as the JSON body, uploading it instead of reading.
                var endPoint = "{licenceKey}/zone/{zoneId}/playlist/track/?apiKey={apiKey}";

                endPoint = endPoint.Replace("{licenceKey}", licenceKey);
                endPoint = endPoint.Replace("{zoneId}", zoneId.ToString());

                var requestContent = JsonSerializer.Serialize(zonePlaylists);
                var response = Request("POST", endPoint, requestContent);

                // A reply of exactly the text 0 is mapped to -1 like an empty one. A reply of 5
                // returns 5, while 0 returns -1, the same value an exception gives.
                if (string.IsNullOrEmpty(response) || response == "0")
                {
                    return -1;
                }

                return JsonSerializer.Deserialize<int>(response);

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("SyncZonePlaylistTracks " + ex.Message, LogMode.Verbose, SourceThread);
                return -1;
            }
        }

        public Dictionary<string, string> GetZoneTelemetry(string licenceKey, int zoneId)
        {
            try
            {
                var endPoint = "{licenceKey}/zone/{zoneId}/telemetry/?apiKey={apiKey}";

                endPoint = endPoint.Replace("{licenceKey}", licenceKey);
                endPoint = endPoint.Replace("{zoneId}", zoneId.ToString());

                var response = Request("GET", endPoint, string.Empty);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                // The reply is read as a map of string keys to string values. Null covers both an
                // empty reply and any failure.
                return JsonSerializer.Deserialize<Dictionary<string, string>>(response);
            }
            catch (Exception ex)
            {
               LogWriter.WriteLine("GetZoneTelemetry " + ex.Message, LogMode.Verbose, SourceThread);
                return null;
            }
        }

        public Dictionary<string, string> GetZoneTriggers(string licenceKey, int zoneId)
        {
            try
            {
                // Reads content triggers from the zone's advert/content-trigger path and returns
                // them in the same string-map shape as the telemetry call.
                var endPoint = "{licenceKey}/zone/{zoneId}/advert/content-trigger/?apiKey={apiKey}";

                endPoint = endPoint.Replace("{licenceKey}", licenceKey);
                endPoint = endPoint.Replace("{zoneId}", zoneId.ToString());

                var response = Request("GET", endPoint, string.Empty);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<Dictionary<string, string>>(response);
            }
            catch (Exception ex)
            {
               LogWriter.WriteLine("GetZoneTriggers " + ex.Message, LogMode.Verbose, SourceThread);
                return null;
            }
        }

        public List<Schedule> GetAdvertSchedules(string licenseKey, int zoneId)
        {
            try
            {
                var endPoint = "{licenceKey}/zone/{zoneId}/advert/schedule/?apiKey={apiKey}";

                // The parameter is spelled licenseKey, but the template placeholder stays
                // {licenceKey}. Both spellings must stay as they are, or the placeholder is left
                // unreplaced.
                endPoint = endPoint.Replace("{licenceKey}", licenseKey);
                endPoint = endPoint.Replace("{zoneId}", zoneId.ToString());

                var response = Request("GET", endPoint, string.Empty);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<List<Schedule>>(response);
            }
            catch (Exception ex)
            {
               LogWriter.WriteLine("GetZoneTriggers " + ex.Message, LogMode.Verbose, SourceThread);
                return null;
            }
        }

        public WebSocketConnection GetConnectionSettings(string licenseKey)
        {
            try
            {
                // Reads the remote connection settings for a licence. Null covers both an empty
                // reply and any failure.
                var endPoint = "{licenceKey}/remote/connection/setting/?apiKey={apiKey}";

                endPoint = endPoint.Replace("{licenceKey}", licenseKey);

                var response = Request("GET", endPoint, string.Empty);

                if (string.IsNullOrEmpty(response))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<WebSocketConnection>(response);
            }
            catch (Exception ex)
            {
               LogWriter.WriteLine("GetConnectionSettings " + ex.Message, LogMode.Verbose, SourceThread);
                return null;
            }
        }


    }

    #endregion
}
