/*
 * Checks how the player deals with a server end to end, by starting real player processes in their
 * own folders. FirstStartFixture runs one start and lets a download round finish, and its tests
 * read the config, logs, database and media left behind. Each DownloadTests test builds its own
 * server and player to check encrypted media, a database whose md5 check fails, and the restart
 * commands. ServerLoopFixture starts three players at once, and its tests wait with long timeouts
 * for passes of the server thread. The StandInServer keeps the requests and posted data under
 * admin paths, and the tests read them back to see what each player sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DownloadPlayer.Tests.Support;
using Xunit;

namespace DownloadPlayer.Tests
{
    /// <summary>
    /// A first start against the stand-in server: zones, database and media.
    /// </summary>
    public sealed class FirstStartFixture : IDisposable
    {
        public FirstStartFixture()
        {
            // Three media files the player must fetch: two under music and one under adverts, all
            // served from the server's content folder.
            Server = new StandInServer(media: new[] { ("music/Alpha Band - First Song.wav", 20), ("music/Beta Group - Second Song.wav", 25), ("adverts/Shop Sale.wav", 5) });
            Player = new PlayerFolder(Server);
            Player.Start("--service");
            // The constructor returns only after the first download round, so every test starts
            // with the files on disk.
            Player.WaitForLog("Downloads Complete.", 90);
        }

        public StandInServer Server { get; }
        public PlayerFolder Player { get; }

        public void Dispose()
        {
            Player.Dispose();
            Server.Dispose();
        }
    }

    public class FirstStartTests : IClassFixture<FirstStartFixture>
    {
        private readonly FirstStartFixture _start;

        public FirstStartTests(FirstStartFixture start)
        {
            _start = start;
        }

        [Fact]
        public void ZonesAreProvisionedFromTheServer()
        {
            // Only zone 1 is provisioned: Channel1.conf gets the name Zone 1 and the id 101, and
            // no Channel2.conf is written.
            var channel = File.ReadAllText(_start.Player.File("config", "Channel1.conf"));
            Assert.Contains("DEFAULT_NAME = Zone 1", channel);
            Assert.Contains("CHANNEL_ID = 101", channel);
            Assert.Contains("Starting Online.", _start.Player.Log());
            Assert.False(File.Exists(_start.Player.File("config", "Channel2.conf")));
        }

        [Fact]
        public void TheZoneDatabaseIsDownloadedVerifiedAndLoaded()
        {
            var log = _start.Player.Log();
            Assert.Contains("Database downloaded complete and verified with md5 check.", log);
            Assert.Contains("Adding profile 01/01/2000 00:00:00 Music", log);
            Assert.Contains("Loading Adverts 96", log);
            // The database on disk must match the group's file on the server byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_start.Server.Root, "groups", "1", "data.db")), File.ReadAllBytes(_start.Player.File("data", "1", "data.db")));
        }

        [Fact]
        public void MediaAreDownloadedCheckedAndTheDistributionReported()
        {
            // A later round of the downloader keeps what the first fetched.
            _start.Player.WaitForLog("Downloads Complete.", 120, 2);
            foreach (var file in new[] { "music/Alpha Band - First Song.wav", "music/Beta Group - Second Song.wav", "adverts/Shop Sale.wav" })
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(_start.Server.Root, "content", file)), File.ReadAllBytes(_start.Player.File("media", file)));
                // One Downloading line per file across both rounds shows that the second round
                // kept each file instead of fetching it again.
                Assert.Equal(1, PlayerFolder.Occurrences(_start.Player.Log(), "Downloading " + Path.GetFileName(file)));
            }
            // The distribution reports the player posted to the server must include both status 4
            // and status 11.
            var statuses = _start.Server.Get("admin/distribution");
            Assert.Contains("\"DistributionProjectStatus\":4", statuses);
            Assert.Contains("\"DistributionProjectStatus\":11", statuses);
        }
    }

    public class DownloadTests
    {
        [Fact]
        public void EncryptedMediaAreStoredAsXFilesAndPlayedFromTheCache()
        {
            // General.conf sets ENCRYPT = True and AUTOCONFIGURE = False. Channel1.conf places the
            // zone's RAMDISKPATH inside the player folder so that its cache can be inspected
            // afterwards.
            using (var server = new StandInServer())
            using (var player = new PlayerFolder(server, general: "ENCRYPT = True\r\nAUTOCONFIGURE = False\r\n"))
            {
                player.Conf("Channel1.conf", "RAMDISKPATH = " + player.File("ram") + "\r\nVIDEOMODE = Bass\r\nAUDIOCARD = Default\r\n");
                player.Start("--service");
                // Each file is fetched once and kept by a later round of the downloader.
                player.WaitForLog("Downloads Complete.", 150, 2);
                Assert.Equal(1, PlayerFolder.Occurrences(player.Log(), "Downloading Alpha Band - First Song.wav"));
                Assert.Contains("\"DistributionProjectStatus\":11", server.Get("admin/distribution"));
                var stored = player.File("media", "music", "Alpha Band - First Song.wav.x");
                var original = File.ReadAllBytes(Path.Combine(server.Root, "content", "music", "Alpha Band - First Song.wav"));
                // Only the .x file exists, and its bytes differ from the server's original, so the
                // media were stored in a changed form rather than copied.
                Assert.False(File.Exists(player.File("media", "music", "Alpha Band - First Song.wav")));
                Assert.NotEqual(original, File.ReadAllBytes(stored));

                // The next track is decrypted into the zone's cache and plays.
                player.WaitForLog("\tPlayback\t1\tMusic", 60, 3);
                PlayerFolder.Wait(() => (double)Newtonsoft.Json.Linq.JObject.Parse(player.Remote("zone/1/command/Status"))["NowPlaying"]["PositionInSeconds"] > 1, 30, "the track to play");
                // The zone's cache is ram/1. At least one file there must equal, byte for byte,
                // the server's music file of the same name, which shows the stored .x file was
                // restored in the cache.
                var cached = Directory.GetFiles(player.File("ram", "1"));
                Assert.NotEmpty(cached);
                Assert.Contains(cached, c => File.ReadAllBytes(c).SequenceEqual(File.ReadAllBytes(Path.Combine(server.Root, "content", "music", Path.GetFileName(c)))));
            }
        }

        [Fact]
        public void ADatabaseWithTheWrongMd5IsNotCommitted()
        {
            using (var server = new StandInServer())
            using (var player = new PlayerFolder(server))
            {
                File.WriteAllText(Path.Combine(server.Root, "groups", "1", "data.db.md5"), "00000000000000000000000000000000\tdata.db\n");
                player.Start("--service");
                // The abort line is awaited before the data folder is checked, so the check can't
                // run before the player has tried the commit.
                player.WaitForLog("Invalidated Database, Commit Aborted.", 60);
                Assert.False(File.Exists(player.File("data", "1", "data.db")));
            }
        }

        [Fact]
        public void RestartCommandsBringThePlayerBack()
        {
            using (var server = new StandInServer())
            using (var player = new PlayerFolder(server, patcher: true, general: "STARTUPPARAMS = --service\r\n"))
            {
                // The player starts with no arguments. WaitForRemote(n) waits for the nth time the
                // remote comes up, so each command must bring it back once more.
                player.Start("");
                player.WaitForRemote();
                Assert.Equal("821", player.Remote("zone/0/command/RestartPlayerSofware"));
                player.WaitForRemote(2);

                Assert.Equal("501", player.Remote("zone/0/command/RestartOperatingSystem"));
                player.WaitForRemote(3);
                // After both commands, exactly one player process is running.
                Assert.Single(player.Running());
            }
        }
    }

    /// <summary>
    /// Players whose server thread has made its first pass (69 to 118 s after the start) and, for
    /// the daily licence check, its second delay: one on the stand-in server with queued commands,
    /// one whose server answers every call with an empty body, and one with a daily reboot due.
    /// </summary>
    public sealed class ServerLoopFixture : IDisposable
    {
        private readonly HttpListener _empty = new HttpListener();

        public ServerLoopFixture()
        {
            // settings.json carries Sendplaybackreports with the value True and ChannelNo -1; the
            // settings test later finds it written to Channel1.conf.
            Server = new StandInServer(new Dictionary<string, string> { { "settings.json", "[{\"ChannelNo\":-1,\"Name\":\"Sendplaybackreports\",\"Value\":\"True\"}]" } });
            // Queues three commands before any player starts: Ids 7 and 8 for channel 1 with codes
            // 0 and 722, and Id 9 for channel 0 with code 317. The check-in test expects a result
            // for each Id.
            Server.Post("admin/commands", "[{\"Id\":7,\"Code\":0,\"Value\":[],\"ChNo\":1},{\"Id\":8,\"Code\":722,\"Value\":[],\"ChNo\":1},{\"Id\":9,\"Code\":317,\"Value\":[],\"ChNo\":0}]");
            // Three players run side by side here, so none of them checks for a running player.
            Player = new PlayerFolder(Server);
            // Plants logs aged 10 and 40 days by their write time. The cleaning test then expects
            // logs/old.log (10 days) gone, logs/1/old.log (40 days) gone and logs/1/recent.log (10
            // days) kept. The top folder therefore drops younger files than zone 1's folder does.
            foreach (var (log, days) in new[] { ("old.log", 10), ("1/old.log", 40), ("1/recent.log", 10) })
            {
                var file = Player.File("logs", log);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "an old log\n");
                File.SetLastWriteTime(file, DateTime.Now.AddDays(-days));
            }
            Player.Start("--service --multiple-instance");

            // Takes a free port for an HttpListener that closes every response without writing to
            // it, so every call made against it gets an empty body.
            var port = PlayerFolder.FreePort();
            _empty.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _empty.Start();
            // A background thread, so it can't keep the test host alive. Once Dispose closes the
            // listener, GetContext fails, the catch swallows the failure, and IsListening ends the
            // loop.
            new Thread(() =>
            {
                while (_empty.IsListening)
                {
                    try { _empty.GetContext().Response.Close(); } catch { }
                }
            }) { IsBackground = true }.Start();
            // Both the API URL and the download URL point at the empty listener.
            var empty = "ALTURL = http://127.0.0.1:" + port + "\r\nALTDOWNLOADURL = http://127.0.0.1:" + port + "/files/\r\n";

            Silent = new PlayerFolder();
            // Silent's Download.conf sends every call to the empty listener, so its check-ins all
            // get empty replies.
            Silent.Conf("Download.conf", empty);
            Silent.Start("--service --multiple-instance");

            // DAILYREBOOT is written as the clock time 130 seconds after now, in HH:mm:ss. For
            // example, a fixture built at 10:00:00 writes 10:02:10. STARTUPPARAMS adds
            // --multiple-instance so the restarted player can run beside the other two.
            Rebooted = new PlayerFolder(patcher: true, general: "DAILYREBOOT = " + DateTime.Now.AddSeconds(130).ToString("HH:mm:ss") + "\r\nSTARTUPPARAMS = --service --multiple-instance\r\n");
            Rebooted.Conf("Download.conf", empty);
            Rebooted.Start("");
        }

        public StandInServer Server { get; }
        public PlayerFolder Player { get; }
        public PlayerFolder Silent { get; }
        public PlayerFolder Rebooted { get; }

        public void Dispose()
        {
            // The players are disposed before the server and the listener they call.
            Player.Dispose();
            Silent.Dispose();
            Rebooted.Dispose();
            Server.Dispose();
            _empty.Close();
        }
    }

    public class ServerLoopTests : IClassFixture<ServerLoopFixture>
    {
        private readonly ServerLoopFixture _loop;

        public ServerLoopTests(ServerLoopFixture loop)
        {
            _loop = loop;
        }

        [Fact]
        public void CheckInRunsTheQueuedCommandsAndPostsTheirResults()
        {
            // Allows 180 seconds for the first server pass. The messages are then polled until the
            // 214 result for Id 9, the last command queued, has arrived.
            _loop.Player.WaitForLog("Connecting to server, attempt 1 OK", 180);
            PlayerFolder.Wait(() => _loop.Server.Get("admin/messages").Contains("{\"Code\":214,\"Value\":\"9\",\"ChNo\":0}"), 30, "the command results");
            var messages = _loop.Server.Get("admin/messages");
            Assert.Contains("{\"Code\":100,", messages);
            Assert.Contains("{\"Code\":214,\"Value\":\"7\",\"ChNo\":1},{\"Code\":208,\"Value\":\"{\\u0022Name\\u0022:\\u0022Zone 1\\u0022", messages);
            Assert.Contains("{\"Code\":214,\"Value\":\"8\",\"ChNo\":1},{\"Code\":208,\"Value\":\"722\"", messages);
        }

        [Fact]
        public void TheSettingsDownloadAppliesTheServersSetting()
        {
            _loop.Player.WaitForLog("Download Configuration Complete.", 180);
            // The setting appears in Channel1.conf in upper case as SENDPLAYBACKREPORTS = True. It
            // is polled because the write can land after the log line.
            PlayerFolder.Wait(() => File.ReadAllText(_loop.Player.File("config", "Channel1.conf")).Contains("SENDPLAYBACKREPORTS = True"), 30, "the setting");
            Assert.Contains("{\"Code\":300,", _loop.Server.Get("admin/messages"));
        }

        [Fact]
        public void PlayLogsAreWrittenAndUploadedOnCommand()
        {
            // Today's play log is licence/101/yyyyMMdd.log. The upload for zone 101 is awaited
            // before the file is read.
            var today = _loop.Player.File("licence", "101", DateTime.Now.ToString("yyyyMMdd") + ".log");
            PlayerFolder.Wait(() => _loop.Server.Get("admin/playlogs").Contains("\"ZoneId\":101"), 180, "the play log upload");
            Assert.Contains(",1,", File.ReadAllText(today));
            Assert.Contains("\"PlayLogItems\":[{\"Seconds\":", _loop.Server.Get("admin/playlogs"));
        }

        [Fact]
        public void TheRefusedLicenceCheckFallsBackToTheMissingCertificateAndReducesPlayback()
        {
            // Allows up to 300 seconds because the licence check follows the server thread's
            // second delay. The server recorded a 403 for the licencestatus request, the player
            // then disabled the licence, and no certificate file is kept.
            _loop.Player.WaitForLog("The certificate is invalid or expired, setting status to disabled.", 300);
            Assert.Contains("/licencestatus/?apiKey=YOUR_WINDOWS_API_KEY&macAddress=00-11-22-33-44-55 -> 403", _loop.Server.Requests);
            _loop.Player.WaitForLog("LicenseKey Disabled selected item", 60);
            Assert.False(File.Exists(_loop.Player.File("DownloadPlayer.cert")));
        }

        [Fact]
        public void TheFirstDailyPassCleansOldLogs()
        {
            _loop.Player.WaitForLog("Cleaning player logging.", 180);
            Assert.False(File.Exists(_loop.Player.File("logs", "old.log")));
            Assert.False(File.Exists(_loop.Player.File("logs", "1", "old.log")));
            Assert.True(File.Exists(_loop.Player.File("logs", "1", "recent.log")));
            // Today's log, still being written, survives the cleaning.
            Assert.True(File.Exists(_loop.Player.File("logs", DateTime.Now.ToString("yyyyMMdd") + ".log")));
        }

        [Fact]
        public void AnEmptyCheckInReplyCountsAsAFailedAttempt()
        {
            // Because Silent gets only empty bodies, it logs three failed attempts and never an
            // OK.
            _loop.Silent.WaitForLog("Connecting to server, attempt 3 failed.", 180);
            Assert.DoesNotContain("Connecting to server, attempt 1 OK", _loop.Silent.Log());
        }

        [Fact]
        public void TheDailyRebootStartsThePatcherWhichStartsThePlayerAgain()
        {
            // The reboot line comes first. A second Loading Internet Remote line then shows that a
            // player came up again after the reboot.
            _loop.Rebooted.WaitForLog("Server Raising Reboot Request.", 200);
            _loop.Rebooted.WaitForLog("Loading Internet Remote", 60, 2);
        }
    }
}
