/*
 * End-to-end tests that start the player through PlayerFolder against a StandInServer, drive it
 * through its local remote control and read its log and config files. Each fixture starts one
 * player that xUnit shares among the tests of its class, so those tests see whatever state earlier
 * ones left, in no fixed order. ScheduleTests watch a timetable unfold in real time, ControlTests
 * send transport, rating, playlist and streaming commands, OnTheHourTests runs the player on a
 * shifted clock near midnight, and OutputTests switches audio outputs, each switch restarting the
 * player. Timing checks use ranges because playback runs in real time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DownloadPlayer.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DownloadPlayer.Tests
{
    /// <summary>
    /// A zone whose schedule changes while it plays: a second music profile starts 100 s after the
    /// start (its row comes first in the database), an interval advert is due at 45 s and a timed
    /// message at 75 s.
    /// </summary>
    public sealed class ScheduleFixture : IDisposable
    {
        /// <summary>
        /// Start is taken first and every scheduled time is an offset from it, so the tests can
        /// check plays against Start.
        /// </summary>
        public ScheduleFixture()
        {
            Start = DateTime.Now;
            // Times of day are written to the second, the precision the schedule files carry.
            string At(int seconds) => Start.AddSeconds(seconds).ToString("HH:mm:ss");
            // Early starts at 00:00:00 so it covers the day until Later's time; the pairs after
            // the dictionary give each served file's length in seconds, the same lengths the
            // timing test checks against.
            Server = new StandInServer(new Dictionary<string, string>
                {
                    { "profiles.json", "[{\"Name\":\"Later\",\"StartTime\":\"" + At(100) + "\",\"Folder\":\"later\",\"PlayOrder\":\"1\"},{\"Name\":\"Early\",\"StartTime\":\"00:00:00\",\"Folder\":\"music\",\"PlayOrder\":\"1\"}]" },
                    { "adverts.json", "[{\"File\":\"adverts/Interval Spot.wav\",\"Timed\":false,\"Times\":[\"" + At(45) + "\"]},{\"File\":\"adverts/Timed Message.wav\",\"Timed\":true,\"Times\":[\"" + At(75) + "\"]}]" }
                },
                ("music/Alpha Band - First Song.wav", 16), ("music/Beta Group - Second Song.wav", 18), ("music/Gamma Trio - Third Song.wav", 14),
                ("later/Delta - Late One.wav", 15), ("later/Epsilon - Late Two.wav", 15),
                ("adverts/Interval Spot.wav", 5), ("adverts/Timed Message.wav", 5));
            Player = new PlayerFolder(Server);
            // The zone keeps its playlist state between generations (PLAYLISTMODE 1).
            Player.Conf("Channel1.conf", "AUDIOCARD = Default DirectSound Device\r\nPLAYLISTMODE = 1\r\n");
            // The fixture waits for the remote control to answer before any test starts polling
            // it.
            Player.Start("--service");
            Player.WaitForRemote();
        }

        public DateTime Start { get; }
        public StandInServer Server { get; }
        public PlayerFolder Player { get; }

        /// <summary>
        /// The plays of the Playback log: time, source and file.
        /// </summary>
        public List<(DateTime Time, string Source, string File)> Plays()
        {
            // Zone 1 writes its own log under logs/1, one file per local date.
            var log = Player.File("logs", "1", DateTime.Now.ToString("yyyyMMdd") + ".log");
            // Before the first line is written there is no file, and an empty list keeps the Wait
            // conditions polling.
            if (!File.Exists(log)) return new List<(DateTime, string, string)>();
            // Lines are tab separated; only those whose thread column is Playback are plays.
            return PlayerFolder.Read(log).Split('\n').Where(l => l.Contains("\tPlayback\t")).Select(l =>
            {
                var columns = l.Split('\t');
                // The fifth column is split on ", "; the first word of its first field is the
                // source and its second-to-last field is the file name, so a music play of the
                // first song yields ("Music", "Alpha Band - First Song.wav").
                var play = columns[4].Split(new[] { ", " }, StringSplitOptions.None);
                // The first column is a timestamp with milliseconds, parsed with the invariant
                // culture so the machine's culture does not matter.
                return (DateTime.ParseExact(columns[0], "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), play[0].Split(' ')[0], play[play.Length - 2]);
            }).ToList();
        }

        public void Dispose()
        {
            // The player is stopped before the server it was started against.
            Player.Dispose();
            Server.Dispose();
        }
    }

    public class ScheduleTests : IClassFixture<ScheduleFixture>
    {
        private readonly ScheduleFixture _schedule;

        public ScheduleTests(ScheduleFixture schedule)
        {
            _schedule = schedule;
        }

        [Fact]
        public void TracksPlayForTheirLengthLessTheCrossfadeAndTheNextTimeSlotSwitchesThePlaylist()
        {
            // Waits up to 90 s for three music plays.
            PlayerFolder.Wait(() => _schedule.Plays().Count(p => p.Source == "Music") >= 3, 90, "three tracks");
            var music = _schedule.Plays().Where(p => p.Source == "Music").ToList();
            var lengths = new Dictionary<string, int> { { "Alpha Band - First Song.wav", 16 }, { "Beta Group - Second Song.wav", 18 }, { "Gamma Trio - Third Song.wav", 14 } };
            // Each music play is compared with whatever plays next; if that is an advert the gap
            // is skipped, and the last music play has no successor to compare.
            for (var i = 0; i + 1 < music.Count; i++)
            {
                var next = _schedule.Plays().First(p => p.Time > music[i].Time);
                if (next.Source != "Music") continue;
                // The next track starts a crossfade early, taken here as 4 s, with 1.5 s of slack:
                // after the 16 s first song the next play must start 10.5 to 13.5 s later.
                Assert.InRange((next.Time - music[i].Time).TotalSeconds, lengths[music[i].File] - 4 - 1.5, lengths[music[i].File] - 4 + 1.5);
            }
            // Later's slot, 100 s after Start, has not begun yet, so the zone still reports Early.
            Assert.Equal("Early", (string)Status()["Playlist"]);
            // With PLAYLISTMODE 1 the zone keeps its playlist state on disk in state/1.
            Assert.NotEmpty(Directory.GetFiles(_schedule.Player.File("state", "1")));

            // Up to 150 s, enough to reach the slot 100 s after Start even if the earlier waits
            // returned quickly.
            PlayerFolder.Wait(() => (string)Status()["Playlist"] == "Later", 150, "the later time slot");
            // Delta and Epsilon are the only files in Later's folder.
            PlayerFolder.Wait(() => _schedule.Plays().Any(p => p.File.StartsWith("Delta") || p.File.StartsWith("Epsilon")), 30, "a track of the later playlist");
        }

        [Fact]
        public void TheIntervalAdvertFollowsItsTimeAndTheTimedMessageInterruptsAtItsTime()
        {
            // Waits for the message due 75 s after Start.
            PlayerFolder.Wait(() => _schedule.Plays().Any(p => p.File == "Timed Message.wav"), 120, "the timed message");
            var plays = _schedule.Plays();
            // Single requires that each advert has played exactly once by then.
            var interval = plays.Single(p => p.File == "Interval Spot.wav");
            var timed = plays.Single(p => p.File == "Timed Message.wav");
            Assert.Equal("Adverts", interval.Source);
            // The times are written to the second, so an advert may play up to a second early.
            Assert.InRange(interval.Time, _schedule.Start.AddSeconds(44), _schedule.Start.AddSeconds(45 + 20));
            // The timed message has only 4 s of slack, since it interrupts what plays instead of
            // waiting.
            Assert.InRange(timed.Time, _schedule.Start.AddSeconds(74), _schedule.Start.AddSeconds(78));
            // The play logged just before the interval advert is music.
            Assert.Equal("Music", plays[plays.IndexOf(interval) - 1].Source);

            // Music resumes once the message ends.
            PlayerFolder.Wait(() => _schedule.Plays().Any(p => p.Time > timed.Time && p.Source == "Music"), 30, "music after the timed message");
        }

        /// <summary>
        /// The zone's status as JSON, read fresh from the remote control on each call.
        /// </summary>
        private JObject Status() => JObject.Parse(_schedule.Player.Remote("zone/1/command/Status"));
    }

    /// <summary>
    /// A zone controlled through the local remote control.
    /// </summary>
    public sealed class ControlFixture : IDisposable
    {
        public ControlFixture()
        {
            // One server playlist, "Theirs", which the sync test expects to appear in the zone's
            // playlists folder.
            Server = new StandInServer(new Dictionary<string, string> { { "playlists.json", "[{\"ProfileTypeId\":5,\"PlaylistName\":\"Theirs\",\"PlaylistId\":9,\"Tracks\":[\"1\"]}]" } });
            // SYNCPLAYLISTS is set for the playlist test's SyncPlaylists command.
            Player = new PlayerFolder(Server, general: "LOGLEVEL = 4\r\nAUTOCONFIGURE = False\r\nSYNCPLAYLISTS = True\r\n");
            Triggered = Player.File("triggered.txt");
            // The script appends its arguments as one line to triggered.txt, so a test can see
            // what the player passed it.
            File.WriteAllText(Player.File("trigger.sh"), "#!/bin/sh\necho \"$@\" >> " + Triggered + "\n");
            // Made executable, and waited for, before the player starts so it can be run from the
            // first play.
            System.Diagnostics.Process.Start("chmod", "+x " + Player.File("trigger.sh")).WaitForExit();
            // The zone's own configuration names the trigger program and the stream.
            Player.Conf("Channel1.conf", "AUDIOCARD = Default DirectSound Device\r\nPLAYBACKREPORTTYPES = 1,2\r\nPLAYBACKTRIGGERS = " + Player.File("trigger.sh") + "\r\n" +
                                         "STREAMINGURL = " + Server.Url + "files/content/music/Alpha%20Band%20-%20First%20Song.wav\r\n");
            Player.Start("--service");
            Player.WaitForRemote();
            // The tests assume downloads are complete and a track is more than 1 s in, so the
            // fixture waits for both.
            Player.WaitForLog("Downloads Complete.", 90);
            PlayerFolder.Wait(() => (string)Status()["NowPlaying"]["FileName"] != null && (double)Status()["NowPlaying"]["PositionInSeconds"] > 1, 60, "a playing track");
        }

        public StandInServer Server { get; }
        public PlayerFolder Player { get; }
        public string Triggered { get; }

        /// <summary>
        /// Public so the tests' own wait helper can reuse it.
        /// </summary>
        public JObject Status() => JObject.Parse(Player.Remote("zone/1/command/Status"));

        public void Dispose()
        {
            Player.Dispose();
            Server.Dispose();
        }
    }

    public class ControlTests : IClassFixture<ControlFixture>
    {
        private const string Alpha = "Alpha Band - First Song.wav";
        private const string Gamma = "Gamma Trio - Third Song.wav";
        private readonly ControlFixture _control;

        public ControlTests(ControlFixture control)
        {
            _control = control;
        }

        /// <summary>
        /// Builds the remote-control path for zone 1; the reply is the response body, a number for
        /// most commands and JSON for the list commands.
        /// </summary>
        private string Command(string command) => _control.Player.Remote("zone/1/command/" + command);

        /// <summary>
        /// Polls the status for up to 20 s until the condition holds.
        /// </summary>
        private void WaitFor(Func<JObject, bool> condition, string what) => PlayerFolder.Wait(() => condition(_control.Status()), 20, what);

        [Fact]
        public void TransportCommandsChangeWhatPlays()
        {
            // File names are escaped because they contain spaces; each command's reply is checked
            // against the number the test expects.
            Assert.Equal("758", Command("PlayByFileName/" + Uri.EscapeDataString(Gamma)));
            WaitFor(s => (string)s["NowPlaying"]["FileName"] == Gamma, "the track by file name");

            // The check after the seek asks only for a position of 6 s or later in the Gamma
            // track.
            Assert.Equal("759", Command("Seek/50"));
            WaitFor(s => (double)s["NowPlaying"]["PositionInSeconds"] >= 6, "the seek");

            Assert.Equal("102", Command("Pause"));
            // PlayState reads 2 while paused and 1 while playing.
            WaitFor(s => (int)s["PlayState"] == 2, "the pause");
            var paused = (double)_control.Status()["NowPlaying"]["PositionInSeconds"];
            // Two seconds with an unchanged position show playback is frozen, not just slow.
            System.Threading.Thread.Sleep(2000);
            Assert.Equal(paused, (double)_control.Status()["NowPlaying"]["PositionInSeconds"]);
            Assert.Equal("101", Command("Play"));
            WaitFor(s => (int)s["PlayState"] == 1 && (double)s["NowPlaying"]["PositionInSeconds"] > paused, "the play");

            // A queued track shows up as NextPlaying before Next makes it current.
            Assert.Equal("806", Command("QueueByFileName/" + Uri.EscapeDataString(Alpha)));
            WaitFor(s => (string)s["NextPlaying"]["FileName"] == Alpha, "the queued track");
            Assert.Equal("103", Command("Next"));
            WaitFor(s => (string)s["NowPlaying"]["FileName"] == Alpha, "the next track");

            // The playlist is read before PlayByIndex so its first and last names stay fixed for
            // the checks.
            var playlist = JArray.Parse(Command("SubmitCurrentPlaylist"));
            var first = (string)playlist.First["FileName"];
            Assert.Equal("755", Command("PlayByIndex/0"));
            WaitFor(s => (string)s["NowPlaying"]["FileName"] == first, "the first track");
            // Previous from the first entry wraps to the last.
            Assert.Equal("104", Command("Previous"));
            WaitFor(s => (string)s["NowPlaying"]["FileName"] == (string)playlist.Last["FileName"], "the previous track, wrapped to the last");

            // An unknown zone makes the remote call fail, which surfaces as a WebException.
            Assert.Throws<System.Net.WebException>(() => _control.Player.Remote("zone/5/command/Status"));
        }

        [Fact]
        public void VolumeAndChannelSettingsArePersisted()
        {
            // The volume change is applied and also written to the channel file as MASTERVOLUME.
            Assert.Equal("107", Command("Volume/33"));
            WaitFor(s => (int)s["Volume"] == 33, "the volume");
            PlayerFolder.Wait(() => File.ReadAllText(_control.Player.File("config", "Channel1.conf")).Contains("MASTERVOLUME = 33"), 10, "the saved volume");

            // Posted as JSON; Volume and CrossFade land as MASTERVOLUME and CROSSFADE_DURATION in
            // Channel1.conf.
            var settings = "{\"AudioCard\":\"Default DirectSound Device\",\"OutputMode\":\"Audio\",\"Volume\":66,\"CrossFade\":3,\"ArtistCollisionDepth\":5,\"TrackCollisionDepth\":50}";
            Assert.Equal("732", _control.Player.Post("zone/1/command/SaveChannelSettings", settings));
            PlayerFolder.Wait(() => File.ReadAllText(_control.Player.File("config", "Channel1.conf")).Contains("MASTERVOLUME = 66"), 10, "the saved settings");
            // Checked only after the volume appeared, since both values come from the same save.
            Assert.Contains("CROSSFADE_DURATION = 3", File.ReadAllText(_control.Player.File("config", "Channel1.conf")));
        }

        [Fact]
        public void PlaylistsRatingsAndUserPlaylistsFollowTheCommands()
        {
            Assert.Equal("705", Command("Shuffle"));
            // Waiting for a position of 3 to 5 s first means a drop below 3 s within the next 4 s
            // shows playback restarted rather than the position still advancing.
            WaitFor(s => (double)s["NowPlaying"]["PositionInSeconds"] >= 3 && (double)s["NowPlaying"]["PositionInSeconds"] < 5, "a track some seconds in");
            // Plays the Music profile now; the log then shows LoadPlaylist executing.
            Assert.Equal("205", Command("PlayProfileNow/Music"));
            PlayerFolder.Wait(() => _control.Player.Log().Contains("Executing LoadPlaylist"), 10, "the profile to load");
            // Now starts the profile at once, not when the track ends.
            PlayerFolder.Wait(() => (double)_control.Status()["NowPlaying"]["PositionInSeconds"] < 3, 4, "the profile to start at once");
            // Returns the zone to its timetable, seen in the log as ReturnToTimeTable.
            Assert.Equal("200", Command("ResumeTimetable"));
            PlayerFolder.Wait(() => _control.Player.Log().Contains("Executing ReturnToTimeTable"), 10, "the timetable to resume");

            // Rating takes the file name and two flags; per the checks the first sets Enabled and
            // the second Favorite, and a favourite is listed by UserFavourites.
            Assert.Equal("723", Command("Rating/" + Uri.EscapeDataString(Alpha) + "/true/true"));
            PlayerFolder.Wait(() => JArray.Parse(Command("SubmitCurrentPlaylist")).Any(t => (string)t["FileName"] == Alpha && (bool)t["Favorite"]), 10, "the favourite");
            Assert.Contains(JArray.Parse(Command("UserFavourites")), t => (string)t["FileName"] == Alpha);
            // A disabled track is listed by UserDisabled.
            Assert.Equal("723", Command("Rating/" + Uri.EscapeDataString(Gamma) + "/false/false"));
            PlayerFolder.Wait(() => JArray.Parse(Command("SubmitCurrentPlaylist")).Any(t => (string)t["FileName"] == Gamma && !(bool)t["Enabled"]), 10, "the disabled track");
            Assert.Contains(JArray.Parse(Command("UserDisabled")), t => (string)t["FileName"] == Gamma);
            Assert.Equal("723", Command("Rating/" + Uri.EscapeDataString(Gamma) + "/true/false"));
            // With the first flag true again, every playlist entry is enabled.
            PlayerFolder.Wait(() => JArray.Parse(Command("SubmitCurrentPlaylist")).All(t => (bool)t["Enabled"]), 10, "the track enabled again");

            // A user playlist is a folder under playlists/1 named after it.
            Assert.Equal("782", Command("CreateUserPlaylist/Mine"));
            PlayerFolder.Wait(() => Directory.Exists(_control.Player.File("playlists", "1", "Mine")), 10, "the user playlist");
            // The posted body is a JSON array of track ids.
            Assert.Equal("728", _control.Player.Post("zone/1/command/SaveUserPlaylist/Mine", "[\"1\",\"2\"]"));
            PlayerFolder.Wait(() => Directory.GetFiles(_control.Player.File("playlists", "1", "Mine")).Length > 0, 10, "the saved user playlist");
            // The server's playlists arrive beside the user's own.
            Assert.Equal("739", Command("SyncPlaylists"));
            PlayerFolder.Wait(() => File.Exists(_control.Player.File("playlists", "1", "Theirs", "playlist")), 10, "the server's playlist");
            // Syncing the server's playlists keeps the user's own.
            Assert.True(Directory.Exists(_control.Player.File("playlists", "1", "Mine")));
            // Deleting a user playlist removes its folder.
            Assert.Equal("730", Command("DeleteUserPlaylist/Mine"));
            PlayerFolder.Wait(() => !Directory.Exists(_control.Player.File("playlists", "1", "Mine")), 10, "the deleted user playlist");
        }

        [Fact]
        public void TheStreamingUrlPlaysAsALiveStream()
        {
            // Switches the zone to the stream named by STREAMINGURL.
            Assert.Equal("826", Command("StreamUrlNow"));
            try
            {
                // While streaming, the zone reports the artist "Streaming [Live]".
                WaitFor(s => (string)s["NowPlaying"]["Artist"] == "Streaming [Live]", "the stream");
                // The position passes 25 s, which the wait takes as the stream running longer than
                // the file it streams.
                PlayerFolder.Wait(() => (double)_control.Status()["NowPlaying"]["PositionInSeconds"] > 25, 40, "the stream to outlast the file");
                // The server records the escaped path the player asked for.
                Assert.Contains("/files/content/music/Alpha%20Band%20-%20First%20Song.wav", _control.Server.Requests);
            }
            finally
            {
                // In finally so the other tests of this class find the timetable playing again
                // even when an assert above fails.
                Assert.Equal("200", Command("ResumeTimetable"));
                WaitFor(s => (string)s["NowPlaying"]["Artist"] != "Streaming [Live]", "the timetable");
            }
        }

        [Fact]
        public void PlaybackTriggersRunTheProgramWithTheAsset()
        {
            // Waits up to 60 s for the first trigger run to create the file.
            PlayerFolder.Wait(() => File.Exists(_control.Triggered), 60, "the trigger");
            // Takes the file name of the first History entry and expects the trigger output to
            // name it.
            var played = (string)JArray.Parse(Command("History"))[0]["FileName"];
            PlayerFolder.Wait(() => File.ReadAllText(_control.Triggered).Contains(played), 10, "the trigger of " + played);
        }
    }
    public class OnTheHourTests
    {
        [Fact]
        public void AStreamGivesWayToTheTimetableOnTheHourAlsoAtMidnight()
        {
            // Its own server and player, since this player runs on a shifted clock.
            using (var server = new StandInServer())
            using (var player = new PlayerFolder(server))
            {
                player.Conf("Channel1.conf", "AUDIOCARD = Default DirectSound Device\r\nSTREAMINGURL = " + server.Url + "files/content/music/Alpha%20Band%20-%20First%20Song.wav\r\n");
                // The player's clock (faketime) starts 90 s before midnight.
                player.Start("-f \"@" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " 23:58:30\" mono DownloadPlayer.exe --service", "", "faketime");
                player.WaitForRemote();
                JObject Status() => JObject.Parse(player.Remote("zone/1/command/Status"));
                // A track must be playing before the stream can replace it.
                PlayerFolder.Wait(() => (double)Status()["NowPlaying"]["PositionInSeconds"] > 1, 60, "a playing track");
                Assert.Equal("826", player.Remote("zone/1/command/StreamUrlNow"));
                PlayerFolder.Wait(() => (string)Status()["NowPlaying"]["Artist"] == "Streaming [Live]", 20, "the stream");

                // Asks the zone to leave the stream at the next hour.
                Assert.Equal("811", player.Remote("zone/1/command/ResumeTimeTableOnHour"));
                player.WaitForLog("Executing ResumeTimeTableOnHour", 10);
                // The command is logged with a 23:5x time, before midnight on the player's clock,
                // so the ResumeTimetable that follows has to come at the turn of the day.
                Assert.Contains(" 23:5", player.Log().Split('\n').First(l => l.Contains("Executing ResumeTimeTableOnHour")));
                // Up to 90 s, covering the rest of the time to midnight on the player's clock.
                player.WaitForLog("Executing ResumeTimetable", 90);
                // Music from the timetable then replaces the stream.
                PlayerFolder.Wait(() => (string)Status()["NowPlaying"]["Artist"] != "Streaming [Live]", 10, "the timetable's music");
            }
        }
    }

    public class OutputTests
    {
        [Fact]
        public void EachOutputPlaysAndAnAllocationSwitchesTheZonesOutputWithARestart()
        {
            using (var server = new StandInServer())
            using (var player = new PlayerFolder(server, general: "LOGLEVEL = 4\r\nAUTOCONFIGURE = False\r\n"))
            {
                player.Start("--service");
                player.WaitForRemote();
                // Each output kind lists its devices through its own command on zone 0.
                Assert.Equal("[\"No sound\",\"Default\"]", player.Remote("zone/0/command/GetBass"));
                Assert.Equal("[\"ASIO Stand-in\"]", player.Remote("zone/0/command/GetAsio"));
                Assert.Equal("[\"Default DirectSound Device\"]", player.Remote("zone/0/command/GetDShow"));
                Assert.Contains("\"Name\":\"Default DirectSound Device\"", player.Remote("zone/0/command/GetAllAudioAllocations"));
                // The zone starts on the DirectShow output, seen in the log as the graph running.
                player.WaitForLog("SetGraphBuilderRun() Playing", 90);
                // The zone takes one command at a time; the allocation waits for the start's own to pass.
                player.WaitForLog("Downloads Complete.", 60);
                System.Threading.Thread.Sleep(3000);

                // Allocating the "Default" device in Mode 2 restarts the player, which then waits
                // until the remote answers again.
                Assert.Equal("798", player.Post("zone/0/command/SetAllAudioAllocations", "[{\"Mode\":2,\"Name\":\"Default\",\"DeviceId\":1,\"ChannelId\":0,\"Allocated\":1}]"));
                player.WaitForRemote(2);
                // The restarted player rewrites its settings as it starts.
                PlayerFolder.Wait(() => PlayerFolder.Read(player.File("config", "Channel1.conf")).Contains("VIDEOMODE = Bass\r"), 30, "the Bass output");
                // A Bass playback of a file from the media folder is logged.
                player.WaitForLog("BASS_ChannelPlay() " + player.File("media"), 60);

                // Mode 3 with the ASIO device switches to BassAsio, again with a restart.
                Assert.Equal("798", player.Post("zone/0/command/SetAllAudioAllocations", "[{\"Mode\":3,\"Name\":\"ASIO Stand-in\",\"DeviceId\":0,\"ChannelId\":0,\"Allocated\":1}]"));
                player.WaitForRemote(3);
                // The restarted player rewrites its settings as it starts.
                PlayerFolder.Wait(() => PlayerFolder.Read(player.File("config", "Channel1.conf")).Contains("VIDEOMODE = BassAsio\r"), 30, "the BassAsio output");
                // The log shows the ASIO channel using float samples.
                player.WaitForLog("BASS_ASIO_ChannelGetFormat BASS_ASIO_FORMAT_FLOAT", 60);
                // Zone 1's position passing 1 s shows that playback advances through the ASIO
                // output.
                PlayerFolder.Wait(() => (double)JObject.Parse(player.Remote("zone/1/command/Status"))["NowPlaying"]["PositionInSeconds"] > 1, 30, "the ASIO output to play");
            }
        }
    }
}
