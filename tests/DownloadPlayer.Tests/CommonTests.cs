/*
 * Tests the shared library directly in the test process: the logger's level filter, history,
 * per-channel files and rotation, the JSON serializer, play logs, machine-bound certificates, the
 * settings files and scene XML. Every test gets a fresh folder under the system temp path, made by
 * the constructor and deleted in Dispose, and passes it as the root to the code under test.
 * LogWriter keeps its settings in static members, so Dispose puts back the values the tests
 * change. The assembly's setting that runs tests one at a time keeps one test's logging from
 * reaching another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Torrino.Shared.Configuration;
using Torrino.Shared.Encryption;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Common;
using Torrino.Shared.Player;
using Torrino.Shared.Web;
using Xunit;

namespace DownloadPlayer.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test and calls Dispose after it, so each test has its
    /// own _root and the reset runs after every test, passed or failed.
    /// </summary>
    public class CommonTests : IDisposable
    {
        /// <summary>
        /// The trailing separator lets a test append a file name by plain concatenation, as the
        /// certificate test does. The "N" format writes the Guid as 32 hex digits without dashes,
        /// so runs do not share a folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dlp-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public CommonTests()
        {
            // The folder must exist before a test writes into it with File.WriteAllText, which
            // throws when the folder is missing.
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // Puts back a fresh history of 1000 entries, no extra log folder and the Information
            // level; the event handler and the rotation settings are undone inside the tests that
            // set them.
            LogWriter.PlayerLogs = new LogFile(1000);
            LogWriter.ExtraLoggingPath = null;
            LogWriter.LogLevel = (int)LogMode.Information;
            // Recursive, because the tests leave subfolders such as the channel log folder,
            // licence, returns and config.
            Directory.Delete(_root, true);
        }

        [Fact]
        public void LogWriterFiltersOnLevelKeepsHistoryAndRaisesEvents()
        {
            // A history of three entries is smaller than the four lines that pass the filter, so
            // the oldest of them, "zone one", is pushed out.
            LogWriter.PlayerLogs = new LogFile(3);
            // With a folder set, lines also go to disk; the asserts expect a zone's lines in a
            // subfolder named after its channel.
            LogWriter.ExtraLoggingPath = _root;
            LogWriter.LogLevel = (int)LogMode.Information;
            var raised = new List<LogEventArgs>();
            // Kept in a variable so the finally block removes this exact delegate; a handler left
            // on the static event would keep collecting lines from later tests.
            EventHandler<LogEventArgs> handler = (s, e) => raised.Add(e);
            LogWriter.LogChangedEvent += handler;
            try
            {
                // Debug is finer than the Information level set above, so this line raises no
                // event and never enters the history.
                LogWriter.WriteLine("too detailed", LogMode.Debug, SourceThread.Player);
                LogWriter.WriteLine(1, "zone one", LogMode.Error, SourceThread.Player);
                LogWriter.WriteLine(2, "zone two", LogMode.Warning, SourceThread.Player);
                LogWriter.WriteLine("server", LogMode.Information, SourceThread.Server);
                LogWriter.WriteLine(1, "played", LogMode.Information, SourceThread.Playback);
            }
            finally
            {
                LogWriter.LogChangedEvent -= handler;
            }

            // Four events for five writes: only the Debug line is filtered out, and the rest keep
            // their write order.
            Assert.Equal(new[] { "zone one", "zone two", "server", "played" }, raised.Select(e => e.Message));
            // The third event is the line written without a channel from the server thread, and
            // its Name carries that thread.
            Assert.Equal(SourceThread.Server, raised[2].Name);
            // The history holds the last three entries; zone 2's entry is not zone 1's.
            Assert.Empty(LogWriter.GetMessages(1, SourceThread.Player, 10));
            // Channel 0 is asked for and the entry of channel 2 comes back, so 0 matches any
            // channel; "zone two" is the only Player line left in the history.
            Assert.Equal("zone two", LogWriter.GetMessages(0, SourceThread.Player, 10).Single().Message);
            // SourceThread.System matches entries of every thread, returned oldest first: the
            // three that survive in the history.
            Assert.Equal(new[] { "zone two", "server", "played" }, LogWriter.GetMessages(0, SourceThread.System, 10).Select(d => d.Message));
            // A limit of 1 keeps the newest entry, "played", not the oldest.
            Assert.Equal(new[] { "played" }, LogWriter.GetMessages(0, SourceThread.System, 1).Select(d => d.Message));
            // Log files are named after the local date as yyyyMMdd plus ".log".
            var today = DateTime.Now.ToString("yyyyMMdd") + ".log";
            // The channel-1 line goes to the file in subfolder "1" and is absent from the file
            // directly in the folder.
            Assert.Contains("played", File.ReadAllText(Path.Combine(_root, "1", today)));
            Assert.DoesNotContain("played", File.ReadAllText(Path.Combine(_root, today)));
        }

        [Fact]
        public void LogWriterKeepsTheGivenNumberOfFullLogFiles()
        {
            var file = Path.Combine(_root, "player.log");
            // Init(2) keeps two rotated files beside the current one, as the asserts below show.
            LogWriter.Init(2);
            LogWriter.ExtraLoggingFile = file;
            LogWriter.ExtraLoggingMaxLength = 10;
            try
            {
                for (var i = 0; i < 5; i++) LogWriter.WriteLine("line " + i, LogMode.Error, SourceThread.System);
            }
            finally
            {
                // These members are static, so they are put back here even if a write throws,
                // rather than left set for later tests.
                LogWriter.ExtraLoggingFile = null;
                LogWriter.ExtraLoggingMaxLength = 1048544;
            }
            Assert.Contains("line 4", File.ReadAllText(file));
            Assert.Contains("line 3", File.ReadAllText(file + ".1"));
            Assert.Contains("line 2", File.ReadAllText(file + ".2"));
            Assert.False(File.Exists(file + ".3"));
        }

        [Fact]
        public void JsonSerializerRoundTripsAndWritesMicrosoftDates()
        {
            // A fixed UTC time is compared after each round trip, so any time-zone shift in
            // writing or reading shows up as a mismatch.
            var date = new DateTime(2026, 12, 14, 10, 30, 0, DateTimeKind.Utc);
            // The embedded quotes check that the message is escaped on writing and unescaped on
            // reading.
            var log = new LogData { Time = date, Channel = 2, Thread = SourceThread.Playback, Mode = LogMode.Warning, Message = "a \"quoted\" line" };

            // Wrapped in a list so an array goes through the serializer and back, then unwrapped
            // with Single.
            var back = JsonSerializer.Deserialize<List<LogData>>(JsonSerializer.Serialize(new List<LogData> { log })).Single();
            Assert.Equal(date, back.Time);
            Assert.Equal(SourceThread.Playback, back.Thread);
            Assert.Equal(log.Message, back.Message);
            // With the flag set, dates are written in the \/Date(...)\/ form; "\\/" in the C#
            // literal is the two characters backslash and slash.
            Assert.Contains("\\/Date(", JsonSerializer.Serialize(log, true));
            // Reading with the same flag gives back the same instant.
            Assert.Equal(date, JsonSerializer.Deserialize<LogData>(JsonSerializer.Serialize(log, true), true).Time);
            // An empty string yields null instead of an exception.
            Assert.Null(JsonSerializer.Deserialize<LogData>(""));
        }

        [Fact]
        public void PlayLogIsWrittenAndReadBackForTheConfiguredSources()
        {
            var playLog = new PlayLog();
            // Zone 77 gets a music play and an advert play; the last argument is a string that
            // reads back as Seconds, 33400 for the advert.
            playLog.ToProofOfPlayback(_root, 77, PlaylistSource.Music, "T1", "33330");
            playLog.ToProofOfPlayback(_root, 77, PlaylistSource.Adverts, "A9", "33400");
            // The licence return for channel 1 goes to a separate folder, returns/1.
            playLog.ToLicenseReturn(_root, 1, PlaylistSource.Music, new PlayItem { TrackId = "T1", Artist = "Artist", Title = "Title" });

            var folder = Path.Combine(_root, "licence", "77");
            // Both plays land in one file under licence/77, named after today's date plus
            // ExtLogsv1.
            var file = Directory.GetFiles(folder, "*" + PlayLog.ExtLogsv1).Single();
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + PlayLog.ExtLogsv1, Path.GetFileName(file));
            // The return line holds track id, artist and title, comma separated.
            Assert.Contains("T1,Artist,Title", File.ReadAllText(Directory.GetFiles(Path.Combine(_root, "returns", "1")).Single()));

            var read = new PlayLog();
            // The last argument lists the sources to read: "2" gives only the advert entry and
            // "1,2" gives both.
            Assert.True(read.FromFile(folder, file, 77, DateTime.Today, "2"));
            var item = read.PlayLogItems.Single();
            Assert.Equal("A9", item.TrackId);
            Assert.Equal(33400, item.Seconds);
            Assert.Equal(PlaylistSource.Adverts, item.Source);
            var both = new PlayLog();
            Assert.True(both.FromFile(folder, file, 77, DateTime.Today, "1,2"));
            Assert.Equal(2, both.PlayLogItems.Count);
            // A list that selects no entry returns false, as a missing file does.
            Assert.False(new PlayLog().FromFile(folder, file, 77, DateTime.Today, "5"));
            Assert.False(new PlayLog().FromFile(folder, Path.Combine(folder, "missing.log"), 77, DateTime.Today, "1"));
        }

        [Fact]
        public void CertificateOpensOnlyWithItsMachineKeyAndExpires()
        {
            // Only whether these keys equal or differ from the values passed below matters.
            const string licence = "6f1c2a9e-0000-4000-8000-000000000001";
            const string machine = "00-11-22-33-44-55";
            // Each certificate written here has expired, so none is one that the check accepts.
            Certificate.Create(licence, machine, _root, -1);
            // With -1 as the last Create argument the certificate is already past its end date, so
            // Validate returns InvalidDateTo and exposes the machine key it read as MacAddress.
            Assert.Equal(Certificate.CertificateCodes.InvalidDateTo, Certificate.Validate(licence, machine, _root));
            Assert.Equal(machine, Certificate.MacAddress);
            // A wrong licence key is reported as InvalidLicenceKey rather than the date code.
            Assert.Equal(Certificate.CertificateCodes.InvalidLicenceKey, Certificate.Validate("other", machine, _root));
            // Another machine key cannot open a file made for this one; the test only requires
            // that the result is not Valid.
            Assert.NotEqual(Certificate.CertificateCodes.Valid, Certificate.Validate(licence, "00-11-22-33-44-66", _root));

            // A certificate that opens with this machine's key but names another machine; the
            // program only writes certificates that name the machine whose key they open with.
            var contents = "MACHINEKEY=AA-BB-CC-DD-EE-FF\nLICENCEKEY=" + licence + "\nVALIDFROMDATE=20200101\nTokenDateNow=20200101\nVALIDTODATE=20200101\n";
            // Encrypts the hand-written contents with this machine's key under the
            // DownloadPlayer.cert name that Validate reads.
            new FileEncryption(machine).EncryptFile(Encoding.ASCII.GetBytes(contents), _root + "part", _root + "DownloadPlayer.cert", machine);
            // The file opens, but its MACHINEKEY line differs from the key given, so
            // InvalidMachineKey is returned.
            Assert.Equal(Certificate.CertificateCodes.InvalidMachineKey, Certificate.Validate(licence, machine, _root));

            // With no certificate file, Validate returns Missing rather than throwing.
            File.Delete(_root + "DownloadPlayer.cert");
            Assert.Equal(Certificate.CertificateCodes.Missing, Certificate.Validate(licence, machine, _root));
        }

        [Fact]
        public void SettingsFilesAreWrittenAndReadBack()
        {
            // Each settings class takes the root folder and writes its file under config when
            // Write is called.
            var general = new GeneralSettings(_root) { LicenceKey = "key-1", HttpPort = "18080", HttpDomain = "player.local", LogLevel = 5 };
            general.Write();
            // A proxy password is set so the test can check that it is not stored as plain text.
            var download = new DownloadSettings(_root) { AlternateUrl = "http://127.0.0.1:5000", ProxyPassword = "secret", DownloadDatabaseFromAltDownloadUrl = true };
            download.Write();
            // Channel settings are kept per channel number; this is channel 1's file for the
            // Windows platform.
            var channel = new PlayerSettings(1, _root, SupportedPlatforms.Windows) { ZoneName = "Bar", AudioRenderer = "Default DirectSound Device", MasterVolume = 42 };
            channel.Write();

            Assert.True(File.Exists(Path.Combine(_root, "config", "General.conf")));
            Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(_root, "config", "Download.conf")));
            // A new instance on the same root reads the files back as it is built, so its values
            // must match those written.
            var general2 = new GeneralSettings(_root);
            Assert.Equal("key-1", general2.LicenceKey);
            Assert.Equal("18080", general2.HttpPort);
            Assert.Equal("player.local", general2.HttpDomain);
            Assert.Equal(5, general2.LogLevel);
            var download2 = new DownloadSettings(_root);
            Assert.Equal("http://127.0.0.1:5000", download2.AlternateUrl);
            Assert.True(download2.DownloadDatabaseFromAltDownloadUrl);
            var channel2 = new PlayerSettings(1, _root, SupportedPlatforms.Windows);
            Assert.Equal("Bar", channel2.ZoneName);
            Assert.Equal("Default DirectSound Device", channel2.AudioRenderer);
            Assert.Equal(42, channel2.MasterVolume);
        }

        [Fact]
        public void ASceneFileThatDoesNotParseLoadsNoVisuals()
        {
            var file = Path.Combine(_root, "Broken.xml");
            // The markup is cut off inside an attribute, so it cannot parse.
            File.WriteAllText(file, "<Scene><visuals Name=");
            var scene = new Torrino.Shared.Video.VisualScene();
            // Begin must not throw on it; it leaves the collection empty and Find returns null.
            scene.Begin(1, file, new System.Drawing.Size(800, 600), false, Torrino.Shared.Video.VisualSceneTypes.Primary);
            Assert.Empty(scene.VisualObjectCollection);
            Assert.Null(scene.Find(Torrino.Shared.Video.VisualObjectType.Ticker));
        }

        [Fact]
        public void ASavedSceneLoadsBackAsItWasOnADecimalCommaMachine()
        {
            var file = Path.Combine(_root, "Saved.xml");
            // Name and Description carry characters such as & that XML needs escaped.
            var scene = new Torrino.Shared.Video.VisualScene { Name = "Bar & Grill", Description = "Evening 50%" };
            // Save reads the objects to store from the panel's child controls, so the ticker is
            // added as a control.
            var panel = new System.Windows.Forms.Panel { Size = new System.Drawing.Size(800, 600) };
            panel.Controls.Add(new Torrino.Shared.Video.VisualObject
            {
                VisualType = Torrino.Shared.Video.VisualObjectType.Ticker, Name = "Ticker1", Description = "News ticker", Device = "Speakers + Sub",
                MeshFile = @"C:\Media\my mesh.x", RssSpeed = 1.5f, VisualFont = new System.Drawing.Font("Arial", 8.25f)
            });
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so 1.5 and 8.25 written or read with
            // culture-dependent formatting would not come back as the same numbers.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // Saved and loaded under the same culture; the ticker's text with spaces, + and
                // backslashes, its speed and its font size must come back unchanged.
                scene.Save(1, file, panel);
                var loaded = new Torrino.Shared.Video.VisualScene();
                loaded.Begin(1, file, new System.Drawing.Size(800, 600), false, Torrino.Shared.Video.VisualSceneTypes.Primary);
                Assert.Equal("Bar & Grill", loaded.Name);
                Assert.Equal("Evening 50%", loaded.Description);
                var ticker = loaded.Find(Torrino.Shared.Video.VisualObjectType.Ticker);
                Assert.Equal("News ticker", ticker.Description);
                Assert.Equal("Speakers + Sub", ticker.Device);
                Assert.Equal(@"C:\Media\my mesh.x", ticker.MeshFile);
                Assert.Equal(1.5f, ticker.RssSpeed);
                Assert.Equal(8.25f, ticker.Font.Size);
            }
            finally
            {
                // Restores the thread's culture so later tests on this thread parse numbers as
                // before.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
