/*
 * Starts one player with two zones against a StandInServer and shares it across all RemoteTests
 * through xunit's class fixture, so its state carries over between tests in an order xunit does
 * not fix. Tests reach the player's local HTTP port in several ways: the PlayerFolder Remote and
 * Post helpers, plain GETs through RemoteFixture.Get, a raw TCP socket, a browser, a raw web
 * socket and the typed API clients. A command in one test can change what another sees, such as
 * zone 1's track, the saved screen or zone 2's user playlist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DownloadPlayer.Tests.Support;
using Newtonsoft.Json.Linq;
using Torrino.Shared.Logging;
using Torrino.Shared.Player.Remote.Client;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Api;
using Xunit;

namespace DownloadPlayer.Tests
{
    /// <summary>
    /// A player with two zones, running, with its local remote control ready.
    /// </summary>
    public sealed class RemoteFixture : IDisposable
    {
        public RemoteFixture()
        {
            // The server offers two zones in one channel group, with ids 101 and 102; the tests
            // address them by zone numbers 1 and 2.
            Server = new StandInServer(new Dictionary<string, string>
            {
                { "zones.json", "[{\"ZoneId\":101,\"ZoneName\":\"Zone 1\",\"ChannelGroupId\":1},{\"ZoneId\":102,\"ZoneName\":\"Zone 2\",\"ChannelGroupId\":1}]" }
            });
            Player = new PlayerFolder(Server);
            // The waits run in order, so the fixture is ready only once the remote answers,
            // downloads are complete within 90 and a Playback line for channel 1 music is logged
            // within 60; every test can therefore assume zone 1 is already playing.
            Player.Start("--service");
            Player.WaitForRemote();
            Player.WaitForLog("Downloads Complete.", 90);
            // Matches a tab-separated log line whose fields include Playback, 1 and Music.
            Player.WaitForLog("\tPlayback\t1\tMusic", 60);
        }

        public StandInServer Server { get; }
        public PlayerFolder Player { get; }

        /// <summary>
        /// The path must start with a slash because it is appended straight after the port. An
        /// error status such as 403 or 404 arrives as a WebException carrying a response, which is
        /// read like a success so tests can check error bodies; a WebException with no response,
        /// such as a refused connection, is not caught.
        /// </summary>
        public string Get(string path, out HttpStatusCode status, out string contentType)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Player.HttpPort + path);
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse()) return Read(response, out status, out contentType);
            }
            catch (WebException e) when (e.Response is HttpWebResponse failed)
            {
                return Read(failed, out status, out contentType);
            }
        }

        /// <summary>
        /// Status and content type are taken before the body is read, and disposing the reader also
        /// closes the response stream.
        /// </summary>
        private static string Read(HttpWebResponse response, out HttpStatusCode status, out string contentType)
        {
            status = response.StatusCode;
            contentType = response.ContentType;
            using (var reader = new StreamReader(response.GetResponseStream())) return reader.ReadToEnd();
        }

        /// <summary>
        /// The player is stopped before the server it was started against.
        /// </summary>
        public void Dispose()
        {
            Player.Dispose();
            Server.Dispose();
        }
    }

    public class RemoteTests : IClassFixture<RemoteFixture>
    {
        private readonly RemoteFixture _remote;

        public RemoteTests(RemoteFixture remote)
        {
            _remote = remote;
        }

        /// <summary>
        /// Shorthand for tests that only need the body and status, discarding the content type.
        /// </summary>
        private string Get(string path, out HttpStatusCode status) => _remote.Get(path, out status, out _);

        [Fact]
        public void CommandsAnswerWithJsonOrTheirNumberAndRefuseWhatTheyCantRun()
        {
            // Status answers with a JSON object and Zones with a JSON array of names, while Pause,
            // Play and the posted SetScreens answer with a bare number as text.
            Assert.Equal("Zone 2", (string)JObject.Parse(_remote.Player.Remote("zone/2/command/Status"))["Name"]);
            Assert.Equal("[\"Zone 1\",\"Zone 2\"]", _remote.Player.Remote("zone/0/command/Zones"));
            Assert.Equal("102", _remote.Player.Remote("zone/1/command/Pause"));
            Assert.Equal("101", _remote.Player.Remote("zone/1/command/Play"));
            Assert.Equal("800", _remote.Player.Post("zone/0/command/SetScreens", "[{\"Index\":2,\"Allocated\":2}]"));
            // The trailing carriage return makes the match exact, so a saved index of 20 or 21
            // would not pass as 2.
            PlayerFolder.Wait(() => PlayerFolder.Read(_remote.Player.File("config", "Channel2.conf")).Contains("SCREENINDEX = 2\r"), 10, "the saved screen");
            // Both zones show on screen 2, which Xvfb lacks: its one screen has no zone's audio or video.
            var screen = JArray.Parse(_remote.Player.Remote("zone/1/command/GetScreens"))[1];
            // Index 1 is the second entry of the screen list, the one screen that exists.
            Assert.Equal(0, (int)screen["Allocated"]);
            Assert.False((bool)screen["HasAudio"]);

            // A request that fails to parse, here one with an unusable query or none at all, gets
            // 403 with "Failed to parse request"; a well-formed request naming a command the
            // version or zone cannot run gets "Failed to parse command".
            Assert.Contains("403 Forbidden: Failed to parse request.", Get("/v1/remote/zone/1/command/Status?0000000000", out var status));
            Assert.Equal(HttpStatusCode.Forbidden, status);
            Assert.Contains("403 Forbidden: Failed to parse request.", Get("/v1/remote/zone/1/command/Status", out _));
            Assert.Contains("403 Forbidden: Failed to parse command.", Get("/v2/remote/zone/1/command/LicenceStatus?1234567890", out _));
            Assert.Contains("403 Forbidden: Failed to parse command.", Get("/v1/remote/zone/0/command/Status?1234567890", out _));

            // A raw socket is used because WebRequest cannot send a request line without a method,
            // path and version.
            using (var client = new TcpClient("127.0.0.1", _remote.Player.HttpPort))
            {
                // The empty line ends the header block, so the server parses the request instead
                // of waiting for more.
                var request = Encoding.ASCII.GetBytes("GARBAGE\r\n\r\n");
                client.GetStream().Write(request, 0, request.Length);
                // Only the status line is read, and it must be an HTTP/1.0 400 answer.
                Assert.StartsWith("HTTP/1.0 400 Bad request", new StreamReader(client.GetStream()).ReadLine());
            }
        }

        [Fact]
        public void StaticFilesAreServedFromTheAppFolderAndThePlayerFolders()
        {
            // The root path serves the web page from the app folder as text/html.
            Assert.Contains("<title>Download Player</title>", _remote.Get("/", out var status, out var contentType));
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("text/html", contentType);
            // Files inside the player's own folders, such as a zone's data folder, are served as
            // well.
            Get("/data/1/data.db", out status);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("200 OK", Get("/any/thing/test", out _));
            // An empty path segment from a double slash is refused as a malformed url before any
            // file lookup.
            Assert.Contains("403 Forbidden: Malformed url", Get("/app//index.html", out _));
            // System.Uri resolves the dot segments before sending, so the path that arrives is
            // /config/General.conf, which is not served and answers 404.
            Get("/index.html/../../config/General.conf", out status);
            Assert.Equal(HttpStatusCode.NotFound, status);
            Get("/missing.html", out status);
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        [Fact]
        public void TheWebPageShowsEachZoneAndItsNextButtonChangesTheTrack()
        {
            using (var browser = new Browser())
            {
                browser.Navigate("http://127.0.0.1:" + _remote.Player.HttpPort + "/");
                // The page is polled until its connect button exists, then the key is typed into
                // the code field and connect is clicked.
                PlayerFolder.Wait(() => (bool)browser.Evaluate("document.getElementById('connect') != null"), 20, "the page");
                browser.Evaluate("document.getElementById('code').value = '1234567890'; document.getElementById('connect').click()");
                // Returns an empty string while zone 1's block is not yet drawn, so the length
                // check below cannot fail on a missing element.
                const string playing = "document.querySelector('#zone1 .playing') ? document.querySelector('#zone1 .playing').textContent : ''";
                PlayerFolder.Wait(() => ((string)browser.Evaluate(playing)).Length > 3, 20, "zone 1's status");
                Assert.Equal("Zone 2", (string)browser.Evaluate("document.querySelector('#zone2 h2').textContent"));

                var before = (string)browser.Evaluate(playing);
                // The next title is read before Next is clicked, because afterwards the status
                // already describes the track after that.
                var title = (string)JObject.Parse(_remote.Player.Remote("zone/1/command/Status"))["NextPlaying"]["Title"];
                browser.Evaluate("Array.from(document.querySelectorAll('#zone1 button')).find(b => b.textContent == 'Next').click()");
                PlayerFolder.Wait(() => (string)browser.Evaluate(playing) != before, 20, "the next track");
                // EndsWith is used because the shown text may carry more before the title.
                Assert.EndsWith(title, (string)browser.Evaluate(playing));
            }
        }

        [Fact]
        public void TheWebSocketPushesTheStatesAndSwitchesZone()
        {
            // The API key travels in the query of the upgrade request.
            using (var socket = new RawWebSocket(_remote.Player.HttpPort, "/v1/remote/zone/1/command/Status?apiKey=1234567890"))
            {
                Assert.StartsWith("HTTP/1.1 101 Switching Protocols", socket.Handshake);
                // PlaybackState, ChannelState, DownloaderState and ServerState.
                var seen = new HashSet<int>();
                // At most 100 messages are read, stopping as soon as ids 1 to 4 have all appeared;
                // if the cap ends the loop, the subset check below fails.
                for (var i = 0; i < 100 && !seen.IsSupersetOf(new[] { 1, 2, 3, 4 }); i++) seen.Add((int)JObject.Parse(socket.Receive())["Id"]);
                Assert.Subset(seen, new HashSet<int> { 1, 2, 3, 4 });

                // A message with id 6 asks the socket to follow zone 2 instead of zone 1.
                socket.Send("{\"Id\":6,\"Value\":2}");
                // A state of zone 1 may still be on its way when the switch lands.
                var zones = new List<string>();
                for (var i = 0; i < 100 && !zones.Contains("Zone 2"); i++)
                {
                    var message = JObject.Parse(socket.Receive());
                    // Only id 2 messages are kept, and their Value is JSON text that must be
                    // parsed a second time to reach the zone name.
                    if ((int)message["Id"] == 2) zones.Add((string)JObject.Parse((string)message["Value"])["Name"]);
                }
                Assert.Contains("Zone 2", zones);
            }
        }

        [Fact]
        public void TheClientLibraryReturnsTypedResults()
        {
            // The clients go straight to the player's port with plain HTTP requests, using the
            // same key as the other tests and the player's folder as application path.
            var settings = new WebApiClientConnectionSettings
            {
                AlternateUrl = "http://127.0.0.1:" + _remote.Player.HttpPort, ApiKey = "1234567890", WebServiceMode = WebClientMode.HttpRequest, ApplicationPath = _remote.Player.Path
            };
            var channel = new ChannelApi(settings, SourceThread.RemoteClient);
            Assert.Equal("Zone 1", channel.Status(1).Name);
            Assert.Equal(3, channel.Playlist(2).Count);
            Assert.Contains(channel.Logs(1), l => l.Message == "Init() Complete.");
            Assert.Contains("Zone 2", new SystemApi(settings, SourceThread.RemoteClient).Channels().Channels);
            Assert.Contains(new DownloadApi(settings, SourceThread.RemoteClient).Logs(), l => l.Message == "Downloads Complete.");
            Assert.Equal("Zone 2", new RemoteClient(settings, SourceThread.RemoteClient).GetMusicZoneStatus(2).Name);

            // Ratings and user playlists reach the player with their values in the path, in the
            // order that it reads them.
            var file = channel.Playlist(2)[0].FileName;
            // The favourite list is then polled, since the rating takes effect only after the zone
            // runs it.
            channel.Rating(2, file, true, false);
            PlayerFolder.Wait(() => JArray.Parse(_remote.Player.Remote("zone/2/command/UserFavourites")).Any(t => (string)t["FileName"] == file), 10, "the favourite");
            // The zone takes one command at a time: each step waits for the one before.
            _remote.Player.Remote("zone/2/command/CreateUserPlaylist/Mix");
            PlayerFolder.Wait(() => Directory.Exists(_remote.Player.File("playlists", "2", "Mix")), 10, "the user playlist");
            channel.SavePlaylist(2, "Mix", new[] { Path.GetFileNameWithoutExtension(file) });
            PlayerFolder.Wait(() => Directory.GetFiles(_remote.Player.File("playlists", "2", "Mix")).Length > 0, 10, "the saved user playlist");
            channel.LoadUserPlaylist(2, "Mix", true, false);
            // The load is confirmed through the typed status, whose Playlist becomes the user
            // playlist's name.
            PlayerFolder.Wait(() => channel.Status(2).Playlist == "Mix", 10, "the loaded user playlist");

            // The server has no SubmitSystemInformation command: the client gets no answer.
            Assert.Null(new ServerApi(settings, SourceThread.RemoteClient).Status());
        }

        [Fact]
        public void TheLogCommandsReturnWhatWasLogged()
        {
            // Each log command returns a JSON list that this local helper turns into LogData
            // entries.
            List<LogData> Logs(string command) => JsonSerializer.Deserialize<List<LogData>>(_remote.Player.Remote("zone/1/command/" + command));
            Assert.Contains(Logs("AllLogs"), l => l.Message == "Zones Started 2" && l.Thread == SourceThread.System);
            Assert.Contains(Logs("PlayerLogs"), l => l.Message == "Init() Complete." && l.Channel == 1);
            // PlayerLogs is asked through zone 1 and must hold only zone 1's entries.
            Assert.DoesNotContain(Logs("PlayerLogs"), l => l.Channel == 2);
            Assert.Contains(Logs("DownloaderLog"), l => l.Message == "Downloads Complete.");
            Assert.Contains(Logs("RemoteLog"), l => l.Message == "Starting Remote on 127.0.0.1");
            Assert.Contains(Logs("Playback"), l => l.Message.StartsWith("Music "));
            // Assert.All also passes on an empty list, so this checks only that any server log
            // entries come from the service thread.
            Assert.All(Logs("ServerLog"), l => Assert.Equal(SourceThread.Service, l.Thread));
        }
    }
}
