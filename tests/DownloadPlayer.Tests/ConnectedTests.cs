/*
 * End-to-end tests run the player as a separate process against a StandInServer and drive it over
 * HTTP. They cover the internet remote relayed through the server's pub/sub endpoints, the jukebox
 * request queue reported through playlist snapshots, and adverts gated by telemetry rules. xUnit
 * builds one ConnectedFixture for the class and shares it, so the player keeps running between
 * tests, and volume, queue and playlist changes made by one test are still in place for the next.
 * Results come from the server's admin endpoints or the player's remote and log, always through
 * polls with a time limit, because the player acts on its own schedule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DownloadPlayer.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DownloadPlayer.Tests
{
    /// <summary>
    /// A zone with the jukebox on, telemetry and content-trigger rules from the stand-in server,
    /// the Waved readings of its venue, and the internet remote. Three adverts with rules are due
    /// 40, 80 and 120 s after the start.
    /// </summary>
    public sealed class ConnectedFixture : IDisposable
    {
        // The stand-in numbers the files in path order: adverts first, then music. The jukebox
        // sends a track's reference, its file name, as a number: the music is named by its id.
        public static readonly Dictionary<string, int> TrackIds = new Dictionary<string, int>
        {
            { "4.wav", 4 }, { "5.wav", 5 }, { "6.wav", 6 }
        };

        public ConnectedFixture()
        {
            // Advert times are absolute local clock times taken from this moment, so the 40, 80
            // and 120 s offsets count from when the fixture is built, before the player has
            // started.
            var start = DateTime.Now;
            string At(int seconds) => start.AddSeconds(seconds).ToString("HH:mm:ss");
            string Advert(string name, int seconds) => "{\"File\":\"adverts/" + name + ".wav\",\"Timed\":false,\"Times\":[\"" + At(seconds) + "\"]}";
            // The dictionary holds the JSON files the server hands out, and the pairs after it are
            // audio files with their length in seconds. The telemetry reads 25 and Rain, so only
            // Rainy Spot's rule passes, Sunny Spot's fails on the forecast, and Broken Spot's rule
            // stops after its operator.
            Server = new StandInServer(new Dictionary<string, string>
                {
                    { "telemetry.json", "{\"Temperature\":\"25\",\"Forecast\":\"Rain\"}" },
                    { "rules.json", "{\"Sunny Spot\":\"Temperature == 25 and Forecast == Sun\",\"Rainy Spot\":\"Temperature >= 20 and Forecast == Rain\",\"Broken Spot\":\"Temperature ==\"}" },
                    { "adverts.json", "[" + Advert("Sunny Spot", 40) + "," + Advert("Rainy Spot", 80) + "," + Advert("Broken Spot", 120) + "]" },
                    { "waved/venue-zone.json", "{\"mood\":{\"index\":1},\"vibe\":{\"level\":1}}" }
                },
                ("music/4.wav", 30), ("music/5.wav", 30), ("music/6.wav", 30),
                ("adverts/Broken Spot.wav", 4), ("adverts/Rainy Spot.wav", 4), ("adverts/Sunny Spot.wav", 4));
            Player = new PlayerFolder(Server, general: "LOGLEVEL = 4\r\n");
            // Telemetry is fetched every 5 s and the Waved readings every 10 s, from the server's
            // waved/ path, which serves waved/venue-zone.json.
            Player.Conf("Channel1.conf", "AUDIOCARD = Default DirectSound Device\r\nJUKEBOX = True\r\nGETTELEMETRYINSECONDS = 5\r\n" +
                                         "WAVEDCLIENTID = client\r\nWAVEDSECRET = secret\r\nWAVEDVENUEID = venue\r\nWAVEDPOLLINSECONDS = 10\r\nWAVEDURL = " + Server.Url + "waved/\r\n");
            Player.Start("--service");
            // The constructor returns only once the player's remote answers, so each test can send
            // commands at once.
            Player.WaitForRemote();
        }

        public StandInServer Server { get; }
        public PlayerFolder Player { get; }

        /// <summary>
        /// Status and Command both address zone 1, the only zone configured here.
        /// </summary>
        public JObject Status() => JObject.Parse(Player.Remote("zone/1/command/Status"));

        public string Command(string command) => Player.Remote("zone/1/command/" + command);

        public void Dispose()
        {
            Player.Dispose();
            Server.Dispose();
        }
    }

    public class ConnectedTests : IClassFixture<ConnectedFixture>
    {
        private readonly ConnectedFixture _connected;

        public ConnectedTests(ConnectedFixture connected)
        {
            _connected = connected;
        }

        /// <summary>
        /// Every message the server's relay has pushed out carries its payload as a JSON string in
        /// data; each is parsed here so tests can read its Response.
        /// </summary>
        private List<JObject> Sent() => JArray.Parse(_connected.Server.Get("admin/pubsub/sent")).Select(m => JObject.Parse((string)m["data"])).ToList();

        [Fact]
        public void TheInternetRemoteRunsGroupAndServerMessagesPushesStatusAndReconnects()
        {
            // The group name joins the licence, the lower-cased machine value and the zone number;
            // messages posted to it reach the player, and its replies come back through the relay.
            var group = PlayerFolder.Licence + "-" + PlayerFolder.Machine.ToLower() + "-1";
            // The connection settings come with the server settings, one to two minutes after the start.
            PlayerFolder.Wait(() => _connected.Server.Get("admin/pubsub/connections") == "1", 180, "the relay connection");
            // A status push is recognised by a NowPlaying field inside the Response text.
            PlayerFolder.Wait(() => Sent().Any(m => ((string)m["Response"]).Contains("\"NowPlaying\"")), 60, "a status push");

            _connected.Server.Post("admin/pubsub/groups/" + group, "{\"Command\":\"Volume\",\"ChannelIndex\":1,\"Arguments\":[\"35\"]}");
            // A group request is answered through the relay with the command's reply, the same 107
            // that the local Volume command returns in ControlTests.
            PlayerFolder.Wait(() => Sent().Any(m => (string)m["Response"] == "107"), 20, "the answer to the group");
            Assert.Equal(35, (int)_connected.Status()["Volume"]);

            _connected.Server.Post("admin/pubsub/users/" + PlayerFolder.Machine, "{\"Command\":\"Volume\",\"ChannelIndex\":1,\"Arguments\":[\"45\"]}");
            PlayerFolder.Wait(() => (int)_connected.Status()["Volume"] == 45, 20, "the server message");
            // There is still only one 107 in total: the message to the machine's user changes the
            // volume but sends no reply back through the relay.
            Assert.Single(Sent(), m => (string)m["Response"] == "107");

            _connected.Server.Post("admin/pubsub/groups/" + group, "not a request");
            // The malformed body makes the handler log a Newtonsoft.Json exception under
            // Client_GroupMessageReceived instead of dropping the connection.
            _connected.Player.WaitForLog("Client_GroupMessageReceived Newtonsoft.Json", 20);
            // The connection goes on: the next request acts at once.
            _connected.Server.Post("admin/pubsub/groups/" + group, "{\"Command\":\"Volume\",\"ChannelIndex\":1,\"Arguments\":[\"55\"]}");
            PlayerFolder.Wait(() => (int)_connected.Status()["Volume"] == 55, 10, "the request after the malformed one");

            // Closing from the server side must be noticed and followed by a fresh connection,
            // which leaves the count at one rather than zero or two.
            _connected.Server.Post("admin/pubsub/close", "");
            _connected.Player.WaitForLog("Client_Disconnected", 20);
            _connected.Player.WaitForLog("\tConnected\n", 60, 2);
            Assert.Equal("1", _connected.Server.Get("admin/pubsub/connections"));
        }

        [Fact]
        public void JukeboxRequestsAreQueuedBeforeTheMusicAndTheQueueFollowsTheCommands()
        {
            // Pause and resume are checked through the interactivity level of the latest snapshot,
            // 3 while paused and 6 after resuming, so at least one snapshot must exist first.
            PlayerFolder.Wait(() => JArray.Parse(_connected.Server.Get("admin/snapshots")).Count > 0, 90, "a playlist snapshot");
            Assert.Equal("736", _connected.Command("DiscoverPause"));
            PlayerFolder.Wait(() => LastSnapshot()["SnapshotMusicZone"]["ZoneInteractivityLevelId"].Value<int>() == 3, 30, "a snapshot of the paused jukebox");
            Assert.Equal("781", _connected.Command("DiscoverResume"));
            PlayerFolder.Wait(() => LastSnapshot()["SnapshotMusicZone"]["ZoneInteractivityLevelId"].Value<int>() == 6, 30, "a snapshot of the resumed jukebox");

            // Requests for the two tracks that don't play, one of them twice, early in a track.
            var others = Queue(others => "[" + Request(others[0], 71) + "," + Request(others[1], 72) + "," + Request(others[0], 73) + "]");
            PlayerFolder.Wait(() => Discover().SequenceEqual(others), 30, "the requests to be queued");
            PlayerFolder.Wait(() => Rejects().Any(t => (int)t["ChannelTrackRequestId"] == 73 && (int)t["TrackRejectionMessageId"] == 2), 30, "the repeated request to be rejected");
            // Clearing empties the queue and reports the cleared request 72 with message id 6.
            Assert.Equal("735", _connected.Command("DiscoverClear"));
            PlayerFolder.Wait(() => Discover().Count == 0, 10, "the cleared queue");
            PlayerFolder.Wait(() => Rejects().Any(t => (int)t["ChannelTrackRequestId"] == 72 && (int)t["TrackRejectionMessageId"] == 6), 30, "the cleared request to be reported");

            // Two fresh requests are queued and then moved: reordering 1 to 0 puts others[1]
            // first, and removing index 1 then drops others[0].
            others = Queue(o => "[" + Request(o[0], 81) + "," + Request(o[1], 82) + "]");
            PlayerFolder.Wait(() => Discover().Count == 2, 30, "the requests to be queued");
            Assert.Equal("825", _connected.Command("DiscoverReorderItem/1/0"));
            PlayerFolder.Wait(() => Discover().SequenceEqual(new[] { others[1], others[0] }), 10, "the reordered queue");
            Assert.Equal("734", _connected.Command("DiscoverRemoveItem/1"));
            PlayerFolder.Wait(() => Discover().SequenceEqual(new[] { others[1] }), 10, "the shortened queue");
            // The next non-advert track must be the one request left, which shows that queued
            // requests play before the playlist's own music.
            var now = (string)_connected.Status()["NowPlaying"]["FileName"];
            PlayerFolder.Wait(() => (string)_connected.Status()["NowPlaying"]["FileName"] != now && (string)_connected.Status()["NowPlaying"]["Artist"] != "ADVERT", 60, "the next track");
            Assert.Equal(others[1], (string)_connected.Status()["NowPlaying"]["FileName"]);
        }

        [Fact]
        public void AdvertsPlayWhenTheirRulePassesAndTheWavedEnergySwitchesThePlaylist()
        {
            // The Waved readings served for the venue lead the player to log energy 2 and load the
            // Energy Mid Tempo playlist as RemoteUser.
            _connected.Player.WaitForLog("Waved Energy 2 changing playlist.", 90);
            _connected.Player.WaitForLog("LoadPlaylist Energy Mid Tempo by user RemoteUser 3", 10);

            // Broken Spot is due last, at 120 s, so once its rejection is logged all three rule
            // checks are in the log. Each line shows the rule, the same rule with the telemetry
            // values put in, and the result; the right-hand side is lower-cased, so Rain matches
            // rain but not sun.
            _connected.Player.WaitForLog("Broken Spot, Broken Spot.wav, 4 play request rejected on rule engine Index was outside the bounds of the array.", 200);
            var log = _connected.Player.Log();
            Assert.Contains("Sunny Spot, Sunny Spot.wav, 4 play request rejected on rule engine (Temperature == 25 and Forecast == Sun) => (25 == 25 and Rain == sun) => (False)", log);
            Assert.Contains("Rainy Spot, Rainy Spot.wav, 4 play request accepted on rule engine (Temperature >= 20 and Forecast == Rain) => (25 >= 20 and Rain == rain) => (True)", log);

            // The remote gives the same telemetry and rules: 25 as the temperature, one play rule
            // per advert, and the Sunny Spot rule evaluating to False.
            Assert.Equal("25", (string)JObject.Parse(_connected.Command("GetTelemetry"))["Data"]["Temperature"]);
            Assert.Equal(3, JObject.Parse(_connected.Command("GetPlayRules"))["Assets"].Count());
            Assert.EndsWith("(False)", _connected.Command("GetEvalRuleByFileName/" + Uri.EscapeDataString("Sunny Spot.wav")));
        }

        /// <summary>
        /// The request needs a numeric TrackId, looked up in TrackIds by file name; a file missing
        /// from the map throws KeyNotFoundException.
        /// </summary>
        private static string Request(string file, int requestId) => "{\"TrackId\":" + ConnectedFixture.TrackIds[file] + ",\"ChannelTrackRequestId\":" + requestId + "}";

        /// <summary>
        /// Queues requests for the tracks that aren't playing, at the start of a track so that
        /// they arrive before it ends.
        /// </summary>
        private List<string> Queue(Func<List<string>, string> requests)
        {
            // A non-advert track less than 3 s in leaves most of its 30 s for the requests to
            // reach the player before it ends.
            PlayerFolder.Wait(() =>
            {
                var playing = _connected.Status()["NowPlaying"];
                return (string)playing["Artist"] != "ADVERT" && (double)playing["PositionInSeconds"] < 3;
            }, 60, "the start of a track");
            var now = (string)_connected.Status()["NowPlaying"]["FileName"];
            var others = ConnectedFixture.TrackIds.Keys.Where(f => f != now).ToList();
            // The requests are posted to the server's track request endpoint, and the two file
            // names go back to the caller for checking the queue order.
            _connected.Server.Post("admin/trackrequests/101", requests(others));
            return others;
        }

        private List<string> Discover() => JArray.Parse(_connected.Command("Discover")).Select(t => (string)t["FileName"]).ToList();

        private JObject LastSnapshot() => (JObject)JArray.Parse(_connected.Server.Get("admin/snapshots")).Last();

        /// <summary>
        /// Collects, across every snapshot, the tracks whose TrackRequestStatusId is 2; a snapshot
        /// without SnapshotTracks counts as empty instead of throwing.
        /// </summary>
        private IEnumerable<JToken> Rejects() => JArray.Parse(_connected.Server.Get("admin/snapshots")).SelectMany(s => s["SnapshotTracks"] as JArray ?? new JArray()).Where(t => (int)t["TrackRequestStatusId"] == 2);
    }
}
