/*
 * Periodically fetches live mood and vibe readings for one zone of a venue from the Waved web
 * service and stores them as telemetry for rule evaluation. Run counts its own calls. When the
 * count passes the configured poll setting, it starts GetTelemetry on a fresh thread, aborting any
 * earlier one. GetTelemetry obtains a bearer token, lists the zones and reads the live state of
 * the zone matching the channel index. It then writes mood, vibe and their sum into Telemetry. The
 * constructor also installs three rules, Low, Medium and High, keyed by mood range.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Web;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Clients;
using Torrino.Shared.Web.Interfaces;

namespace Torrino.Shared.Player.Trigger.Waved
{
    public class TelemetryWorker : ITelemetryWorker
    {  
        IWebClient _webClient;
        ChannelConfiguration _settings;
        WavedSettings _wavedConnection;

        /// <summary>
        /// Starts at the poll setting, so the first Run call already exceeds it and fetches at
        /// once.
        /// </summary>
        int timeoutCounter;

        Thread _thread;

        
        TokenResponse _tokenResponse;
        ZoneResponse _zonesResponse;
        LiveResponse _liveResponse;

        public const string KeyMood = "mood";
        public const string KeyVibe = "vibe";
        public const string KeyResult = "result";
        
        public ITelemetry Telemetry { get; set; }
        public ITriggers Triggers { get; set; }

        public TelemetryWorker(ChannelConfiguration channelSettings, DownloadConfiguration downloadConfiguration)
        {
            _settings = channelSettings;
            _webClient = new HttpClient(downloadConfiguration, SourceThread.Trigger);
            timeoutCounter = channelSettings.WavedPollInSeconds;
            Telemetry = new Telemetry();

            Triggers = new Triggers();
            // Moods 0 to 3, 4 to 7 and 8 to 10 select the files named Low, Medium and High. Mood 5
            // gives "5 >= 4 and 5 <= 7", which is True, so Medium activates while Low and High
            // evaluate to False.
            Triggers.Assets.Add("Low", "mood >= 0 and mood <= 3");
            Triggers.Assets.Add("Medium", "mood >= 4 and mood <= 7");
            Triggers.Assets.Add("High", "mood >= 8 and mood <= 10");
        }

        /// <summary>
        /// Only checks that the client id, secret and venue code are all non-empty. It makes no
        /// request and leaves the call counter as it is.
        /// </summary>
        public bool Init(ChannelConfiguration channelSettings)
        {
            try
            {
                _settings = channelSettings;

                if (string.IsNullOrEmpty(_settings.WavedClientId)) 
                    return false;

                if (string.IsNullOrEmpty(_settings.WavedSecret))
                    return false;

                if (string.IsNullOrEmpty(_settings.WavedVenueId)) 
                    return false;

                return true;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Init() "+e.Message, LogMode.Error, SourceThread.Trigger);
                return false;
            }
        }

        public void Run()
        {
            try
            {
                // Fires when the count exceeds the poll setting. With a setting of 60, a fetch
                // happens on every 61st call after the first.
                timeoutCounter++;

                if (timeoutCounter <= _settings.WavedPollInSeconds)
                    return;

                timeoutCounter = 0;
                LogWriter.WriteLine("Starting Waved Telemetry ",LogMode.Information,SourceThread.Trigger);
                // A previous fetch thread that is still running is aborted before the new one
                // starts.
                _thread?.Abort();
                _thread = new Thread(GetTelemetry) { Name = "Waved Telemetry " + _settings.Index, Priority = ThreadPriority.Normal };
                _thread.Start();
                Thread.Sleep(0);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Run() "+e.Message, LogMode.Error, SourceThread.Trigger);
            }
        }

        void GetTelemetry()
        {
            try
            {
                // Settings are read again on each fetch, so settings passed to Init take effect on
                // the next one.
                _wavedConnection = new WavedSettings(_settings.WavedClientId,_settings.WavedSecret,_settings.WavedVenueId);

                // The token call authenticates with the client id and secret as headers and sends
                // the venue connection code as the JSON body.
                List<HttpHeader> headers = new List<HttpHeader>()
                {
                    new HttpHeader("client_id",_wavedConnection.ClientId),
                    new HttpHeader("client_secret",_wavedConnection.ClientSecret)
                };

                var venue = new VenueAccess()
                {
                    venue_connection_code = _wavedConnection.VenueAccess
                };

                var json = JsonSerializer.Serialize(venue);

                var result = _webClient.Request("POST", _settings.WavedUrl + WavedSettings.token, json, 30000,headers);

                _tokenResponse = JsonSerializer.Deserialize<TokenResponse>(result);
               
                // Without a token nothing further is requested, and the earlier telemetry stays in
                // place.
                if (_tokenResponse == null)
                    return;

                // The zone and live calls authenticate with the returned token only.
                headers = new List<HttpHeader>()
                {
                    new HttpHeader("Authorization","Bearer "+_tokenResponse.Token)
                };

                var zonesResult = _webClient.Request("GET", _settings.WavedUrl + WavedSettings.zones, "", 30000, headers);
                _zonesResponse = JsonSerializer.Deserialize<ZoneResponse>(zonesResult);

                 // The channel index is 1-based against the zone list, so channel 1 reads
                 // Zones[0]. An index past the end throws and is logged. The chosen zone id
                 // replaces ZoneParameter in the live path.
                 var 
                zone = _settings.Index - 1;

                //Resolve the live-stream
                var liveResult = _webClient.Request("GET", _settings.WavedUrl + WavedSettings.live.Replace(WavedSettings.ZoneParameter, _zonesResponse.Zones[zone].ZoneId), "", 30000, headers);
                _liveResponse = JsonSerializer.Deserialize<LiveResponse>(liveResult,true);

                // result is the mood index plus the vibe level: mood 6 and vibe 3 give 9.
                var sum = _liveResponse.Mood.Index + _liveResponse.Vibe.Level;

                var dic = new Dictionary<string, string>()
                {
                    {KeyMood,_liveResponse.Mood.Index.ToString()},
                    {KeyVibe,_liveResponse.Vibe.Level.ToString()},
                    {KeyResult,sum.ToString()}
                };

                // Stored with a one-hour interval and a one-day expiry, so the readings stay
                // usable for 25 hours unless a newer fetch replaces them.
                LogWriter.WriteLine("Updating Waved Telemetry Dictionary",LogMode.Verbose,SourceThread.Trigger);
               
                //Store the latest telemetry.
                Telemetry.Update(dic,3600,24*3600);
            }
            catch (Exception e)
            {
                // Any failure is logged, and Telemetry keeps its earlier data.
                LogWriter.WriteLine("GetTelemetry() "+e.Message, LogMode.Error, SourceThread.Trigger);
            }
        }
    }
}
