/*
 * Starts the Windows app under Mono in each of its modes and checks from outside what each run
 * did: the folders and config it wrote, log lines, console output, which processes are still
 * running and, on a desktop, its tray menu. Most tests get a fresh PlayerFolder, with a
 * StandInServer when the run needs one, inside using blocks. The splash test instead builds the
 * form in this process and has to reset the static state it changes. The tray test drives the X
 * display through xdotool using X and Menu, clicking on a panel that trayer provides.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DownloadPlayer.Tests.Support;
using DownloadPlayerWindows;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Common;
using Xunit;

namespace DownloadPlayer.Tests
{
    /// <summary>
    /// The start of the Windows app: desktop, console, service, watchdog, one-shot arguments.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void DesktopStartWritesTheFoldersAndSettingsAndKeepsRunning()
        {
            using (var player = new PlayerFolder())
            {
                // --multiple-instance stops this desktop run from checking for a running player.
                var process = player.Start("--multiple-instance");
                player.WaitForLog("Loading User Interface");
                // The folders a first start creates, including zone 1's data/1/check, playlists/1
                // and state/1. The folder name doubles as the assertion message.
                foreach (var folder in new[] { "app", "data/1/check", "artwork", "downloads", "media", "playlists/1", "cache", "state/1", "logs", "scenes", "updates" })
                    Assert.True(Directory.Exists(player.File(folder)), folder);
                Assert.Contains("CHECKINSECONDS = 900", File.ReadAllText(player.File("config", "General.conf")));
                Assert.Contains("CHECKMD5SUM = True", File.ReadAllText(player.File("config", "Download.conf")));
                // WaitForExit(2000) returning false means the process was still running two
                // seconds later.
                Assert.False(process.WaitForExit(2000));
            }
        }

        [Fact]
        public void SplashShowsSystemInformationLinesAndClosesWhenLoaded()
        {
            // A unique temporary root for the static Init, deleted again in finally.
            var root = Path.Combine(Path.GetTempPath(), "splash-" + Guid.NewGuid().ToString("N")) + "/";
            Torrino.Shared.Player.DownloadPlayer.Init(SupportedPlatforms.Windows, root);
            try
            {
                // IsLoaded is static and the splash reads it, so it is reset in finally for later
                // tests in the same process.
                Program.IsLoaded = false;
                var splash = new FrmSplash();
                splash.Show();
                // DoEvents lets the form handle showing itself, and later the log lines, before
                // the label is read.
                Application.DoEvents();
                var label = splash.Controls.OfType<Label>().Single();
                // Of three lines, only the System information line reaches the label. A Player
                // line and a System warning are left out, so the label keeps Zones Started 2.
                LogWriter.WriteLine("Zones Started 2", LogMode.Information, SourceThread.System);
                LogWriter.WriteLine("not shown", LogMode.Information, SourceThread.Player);
                LogWriter.WriteLine("not shown either", LogMode.Warning, SourceThread.System);
                Application.DoEvents();
                Assert.Equal("Zones Started 2", label.Text);

                Program.IsLoaded = true;
                // With IsLoaded true the splash must close itself. Each check pumps messages so
                // that the close can run, for up to 10 seconds.
                PlayerFolder.Wait(() => { Application.DoEvents(); return splash.IsDisposed; }, 10, "the splash to close");
            }
            finally
            {
                Program.IsLoaded = false;
                // The static logging path is cleared before the root is deleted.
                LogWriter.ExtraLoggingPath = null;
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ConsoleRunStartsTheZonesAndSecondStartOnlyOpensTheRunningPlayer()
        {
            using (var server = new StandInServer())
            using (var player = new PlayerFolder(server))
            {
                var first = player.Start("--service");
                player.WaitForLog("Zones Started 1");
                // A second start with the same arguments must exit within 30 seconds and log that
                // a player is already running, while the first keeps running.
                var second = player.Start("--service");
                Assert.True(second.WaitForExit(30000));
                Assert.Contains("The DownloadPlayer.exe is already running on this machine.", player.Log());
                Assert.False(first.HasExited);
            }
        }

        [Fact]
        public void WindowsServiceStartsAndStopsThePlayer()
        {
            using (var server = new StandInServer())
            using (var player = new PlayerFolder(server))
            {
                var events = player.File("events");
                var lockFile = player.File("service.lock");
                // mono-service hosts the exe as a service: -d sets the working folder and -l the
                // lock file that receives its process id. MONO_IOMAP makes file paths
                // case-insensitive, and MONO_EVENTLOG_TYPE writes event log entries as files under
                // events.
                var info = new ProcessStartInfo("mono-service", "-d:" + player.Path + " -l:" + lockFile + " DownloadPlayer.exe --windowsservice") { UseShellExecute = false };
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + events;
                // mono-service returns once the service is launched, so the zones log line is
                // awaited separately.
                Process.Start(info).WaitForExit();
                player.WaitForLog("Zones Started 1");

                // Sends SIGTERM to the process id in the lock file. The event log files must then
                // hold both Starting and Stopping, and the player log the downloader's stop line.
                Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()).WaitForExit();
                PlayerFolder.Wait(() => player.Running().Count == 0, 30, "the service to end");
                var entries = string.Concat(Directory.GetFiles(Path.Combine(events, "Application")).Select(File.ReadAllText));
                Assert.Contains("Starting", entries);
                Assert.Contains("Stopping", entries);
                Assert.Contains("Downloader\t0\tStop", player.Log());
            }
        }

        [Fact]
        public void WatchdogStartsThePatcherWhichStartsThePlayerAgain()
        {
            using (var player = new PlayerFolder(watchdog: true, general: "STARTUPPARAMS = --service\r\n"))
            {
                // Only the watchdog is started here. The Internet Remote log line shows that a
                // player came up through it.
                player.Start("", "DownloadPlayer.WatchDog.exe");
                player.WaitForLog("Loading Internet Remote", 40);
                Assert.Single(player.Running("DownloadPlayer.WatchDog.exe"));

                // Killing the one player process must bring a second Loading Internet Remote line,
                // and afterwards exactly one player and one watchdog are running.
                Process.GetProcessById(player.Running().Single()).Kill();
                player.WaitForLog("Loading Internet Remote", 40, 2);
                Assert.Single(player.Running());
                Assert.Single(player.Running("DownloadPlayer.WatchDog.exe"));
            }
        }

        [Fact]
        public void OneShotArgumentsPrintAndExit()
        {
            using (var server = new StandInServer())
            using (var player = new PlayerFolder(server))
            {
                // Each one-shot argument must exit within 30 seconds, and WaitForOutput then
                // checks what it printed.
                Assert.True(player.Start("--version").WaitForExit(30000));
                player.WaitForOutput("v: Assembly : 8.0.22.611Build    : 8.0.22.611 : Windows");

                Assert.True(player.Start("--test").WaitForExit(30000));
                player.WaitForOutput("Name: Zone 1");
                player.WaitForOutput("Video:False");

                // This folder holds no certificate, so --cert prints Missing.
                Assert.True(player.Start("--cert").WaitForExit(30000));
                player.WaitForOutput("Missing");

                var folder = player.File("toencrypt");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "a.mp3"), "not really audio");
                // --encrypt replaces a.mp3 with a.mp3.x in the same folder: the folder then holds
                // only the .x file, and its text differs from what was written.
                Assert.True(player.Start("--encrypt " + folder).WaitForExit(30000));
                Assert.Equal(new[] { "a.mp3.x" }, Directory.GetFiles(folder).Select(Path.GetFileName));
                Assert.NotEqual("not really audio", File.ReadAllText(Path.Combine(folder, "a.mp3.x")));
            }
        }

        [Fact]
        public void RegistrationByInstallCodeIsRefused()
        {
            using (var server = new StandInServer())
            using (var player = new PlayerFolder(server, registered: false))
            {
                // The desktop run has no console to ask: it goes on without starting the player.
                var desktop = player.Start("--multiple-instance");
                // With standard input closed the desktop run has no code to read. The log says the
                // player did not start, the process stays up, and the Install Code prompt never
                // appears.
                desktop.StandardInput.Close();
                player.WaitForLog("The player did not start.");
                Assert.False(desktop.HasExited);
                // Output is read while holding its lock.
                lock (player.Output) Assert.DoesNotContain("Install Code", player.Output.ToString());
                desktop.Kill();
                desktop.WaitForExit();

                var process = player.Start("--service");
                // The service run reads the code from standard input. The server answers 123456
                // with 403, and General.conf must not gain LICENCEKEY = 6.
                process.StandardInput.WriteLine("123456");
                player.WaitForOutput("Incorrect code, no results were returned by the server.");
                Assert.Contains("GET /v7/player/?apiKey=YOUR_WINDOWS_API_KEY&installCode=123456 -> 403", server.Requests);
                Assert.DoesNotContain("LICENCEKEY = 6", File.ReadAllText(player.File("config", "General.conf")));
            }
        }
        [Fact]
        public void TrayMenuOpensTheWebWindowAndExits()
        {
            using (var player = new PlayerFolder(general: "LOGLEVEL = 4\r\n"))
            {
                // trayer opens a 100 by 30 pixel panel at the top right to hold the tray icon;
                // finally kills it even when an assertion fails.
                var tray = Process.Start(new ProcessStartInfo("trayer", "--edge top --align right --widthtype pixel --width 100 --heighttype pixel --height 30") { UseShellExecute = false });
                try
                {
                    var process = player.Start("--multiple-instance");
                    player.WaitForLog("Loading User Interface");
                    player.WaitForRemote();
                    // Finds the panel with xdotool, then parses the Position line of its geometry.
                    // Splitting on the colon, then the bracket, then the comma leaves x and y; for
                    // example, "Position: 1820,0 (screen: 0)" gives 1820 and 0. The offsets of 87
                    // and 13 move the click to 1907,13.
                    var panel = X("search --name panel").Split('\n').First();
                    var position = X("getwindowgeometry " + panel).Split('\n')[1].Split(':')[1].Split('(')[0].Split(',');
                    var x = int.Parse(position[0].Trim()) + 87;
                    var y = int.Parse(position[1].Trim()) + 13;

                    // Clicks menu item 0 until a window named Download Player exists, for up to 20
                    // seconds.
                    PlayerFolder.Wait(() => { Menu(x, y, 0); return X("search --name \"Download Player\"").Length > 0; }, 20, "the web window");
                    // The window's browser loads the page of the local remote control.
                    player.WaitForLog("index.html", 30);
                    Assert.Contains("http sending : " + player.File("app"), player.Log());
                    // A restart command ends the desktop run as Exit does (a tray icon left shown keeps
                    // Mono's process alive), and the player starts again with its icon.
                    Assert.Equal("821", player.Remote("zone/0/command/RestartPlayerSofware"));
                    // The restart ends the desktop run within 30 seconds, and a second remote
                    // start follows.
                    Assert.True(process.WaitForExit(30000));
                    player.WaitForRemote(2);
                    // Counts the downloader stop lines before clicking item 1, so that a higher
                    // count afterwards shows that Exit stopped the player.
                    var stops = PlayerFolder.Occurrences(player.Log(), "Downloader\t0\tStop");
                    PlayerFolder.Wait(() => { Menu(x, y, 1); return player.Running().Count == 0; }, 30, "Exit to end the player");
                    Assert.True(PlayerFolder.Occurrences(player.Log(), "Downloader\t0\tStop") > stops);
                }
                finally
                {
                    tray.Kill();
                }
            }
        }

        [Fact]
        public void TheDiskUpdateAppliesTheUpdateFolderOfAMountedDisk()
        {
            // A temporary folder used as the disk: the mount point of the update, deleted after
            // the player is disposed.
            var disk = Path.Combine(Path.GetTempPath(), "disk-" + Guid.NewGuid().ToString("N"));
            using (var server = new StandInServer())
            using (var player = new PlayerFolder(server, general: "LOGLEVEL = 4\r\n"))
            {
                // The update: a database of the zone's group whose only music is a track that the
                // server doesn't have, its md5, and the instruction for this licence, zone 1 and
                // group 1; the track beside them.
                var group = Path.Combine(disk, Torrino.Shared.Common.Folders.DirUpdateOffline, "1");
                Directory.CreateDirectory(group);
                // Starts from the server's group 1 database and edits the copy.
                File.Copy(Path.Combine(server.Root, "groups", "1", "data.db"), Path.Combine(group, "data.db"));
                var track = Path.Combine(disk, "Delta - From Disk.wav");
                StandInServer.Tone(track, 5);
                using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(group, "data.db")))
                {
                    connection.Open();
                    // Replaces the playlist with one row for track 9. Track 9 is a copy of track
                    // 1's library row with the title, artist, file name, length and md5 of the new
                    // file put in.
                    using (var command = new Mono.Data.Sqlite.SqliteCommand("DELETE FROM PLAYLIST; INSERT INTO PLAYLIST VALUES (1, 9, 1, 1); INSERT INTO LIBRARY SELECT 9, 'From Disk', 'Delta', GENRE1, GENRE1_ID, ERA, 5, 5000, 'Delta - From Disk', ARTIST_ID, BPM, " +
                        "'Delta - From Disk.wav', PATH, HASAUDIO, HASVIDEO, $length, MEDIATYPE_ID, LOGPLAY, HASARTWORK, $hash FROM LIBRARY WHERE TRACK_ID = 1", connection))
                    {
                        command.Parameters.AddWithValue("$length", new FileInfo(track).Length);
                        command.Parameters.AddWithValue("$hash", Torrino.Shared.Utilities.Md5Sum.GetMd5Sum(track));
                        command.ExecuteNonQuery();
                    }
                }
                // The md5 file uses the same hash, tab, name layout, computed after the edit.
                File.WriteAllText(Path.Combine(group, "data.db.md5"), Torrino.Shared.Utilities.Md5Sum.GetMd5Sum(Path.Combine(group, "data.db")) + "\tdata.db\n");
                // A tab-separated header and one row: this licence, zone 1 and group 1.
                var instruction = System.Text.Encoding.ASCII.GetBytes("LICENCE\tZONE\tGROUP\n" + PlayerFolder.Licence + "\t1\t1\n");
                // The instruction is encrypted with the file token into update.txt, using
                // update.tmp along the way.
                new Torrino.Shared.Encryption.FileEncryption(Torrino.Shared.Common.Security.File.Token()).EncryptFile(instruction, Path.Combine(disk, "update.tmp"), Path.Combine(group, "update.txt"), Torrino.Shared.Common.Security.File.Token());

                // The mount point of the disk is appended to Download.conf.
                File.AppendAllText(player.File("config", "Download.conf"), "DEVICEFORUPDATEMOUNTPOINT = " + disk + "\r\nDEVICEMOUNTEDBYOS = True\r\n");
                player.Conf("Channel1.conf", "AUDIOCARD = Default DirectSound Device\r\n");
                player.Start("--service");
                player.WaitForLog("USB update completed.", 120);

                // The player writes OK into a file named after its licence on the disk, and track
                // 9 appears in the zone's database.
                Assert.Equal("OK", File.ReadAllText(Path.Combine(disk, PlayerFolder.Licence)).Trim());
                using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + player.File("data", "1", "data.db")))
                {
                    connection.Open();
                    using (var command = new Mono.Data.Sqlite.SqliteCommand("SELECT TITLE FROM LIBRARY WHERE TRACK_ID = 9", connection)) Assert.Equal("From Disk", command.ExecuteScalar());
                }
                // The downloader moves the track from the media root into its folder, keeps it and plays it.
                player.WaitForLog("Music Delta, From Disk", 120);
                // The track must end up under media/music once the downloader has handled it.
                Assert.True(File.Exists(player.File("media", "music", "Delta - From Disk.wav")));
            }
            Directory.Delete(disk, true);
        }

        /// <summary>
        /// Opens the tray icon's menu at x, y and clicks its item.
        /// </summary>
        private static void Menu(int x, int y, int item)
        {
            // A right click opens the menu. Items start 60 pixels left of and 13 below the click,
            // 19 pixels apart, so item 1 sits at y + 32. Each sleep gives the menu a second to
            // respond.
            X("mousemove " + x + " " + y + " click 3");
            System.Threading.Thread.Sleep(1000);
            X("mousemove " + (x - 60) + " " + (y + 13 + 19 * item) + " click 1");
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Runs xdotool and returns its trimmed output. Standard output is read to the end before
        /// WaitForExit, so a full pipe can't leave the child stuck.
        /// </summary>
        internal static string X(string arguments)
        {
            var info = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }
    }
}
