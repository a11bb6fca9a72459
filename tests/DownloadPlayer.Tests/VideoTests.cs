/*
 * Runs one video zone with a preset scene, images, tickers, interrupts and a serial device, and
 * checks what it logs and how it answers keys, console input and played tracks. The fixture fills
 * the server's root with a zone, a scene of three visuals stacked on an 800×600 area, two
 * interrupts, an RSS feed, three 30-second tracks, tickers and two generated images, then writes
 * the player's zone and device settings and starts it under script. The tests share that player:
 * the key test ends it with Escape and starts it again, so the others still find a running zone.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DownloadPlayer.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DownloadPlayer.Tests
{
    /// <summary>
    /// A video zone run headless on a terminal (script), so that its console reader has a keyboard:
    /// two images as the visual playlist, a preset scene with a clock and a ticker, a user ticker and
    /// an RSS feed, interrupts on the key g and on the track Beta, and a serial device whose port is
    /// not there.
    /// </summary>
    public sealed class VideoFixture : System.IDisposable
    {
        /// <summary>
        /// Alpha is the track played before each interrupt, and Gamma the track the g interrupt
        /// plays.
        /// </summary>
        public const string Alpha = "Alpha Band - First Song.wav";
        public const string Gamma = "Gamma Trio - Third Song.wav";

        public VideoFixture()
        {
            // Builds one visual 800 wide: only the type, which also names it with a trailing 1,
            // and its vertical place and height vary; the scene stacks video over 0–480, date and
            // time over 480–540 and the ticker over 540–600.
            string Visual(string type, int y, int height) => "<visual ControlType=\"" + type + "\" ControlName=\"" + type + "1\" ControlDescription=\"\" LocationX=\"0\" LocationY=\"" + y +
                "\" LocationZ=\"0\" SizeX=\"800\" SizeY=\"" + height + "\" BackImage=\"\" RSSURL=\"\" RSSName=\"\" RSSSpeed=\"5\" TypeX=\"" + type + "\" Text=\"\" Justify=\"Centre\" Channel=\"0\" Device=\"\" " +
                "Mute=\"False\" Video=\"\" URL=\"\" Forecolour=\"A=255,R=255,G=255,B=0\" Backcolour=\"A=255,R=0,G=0,B=0\" Font=\"N=DejaVu Sans,S=20,B=False\" Motion=\"None\" RotationCentre=\"X=0,Y=0\" " +
                "RotationAngle=\"0\" Transparent=\"False\" Pitch=\"0.0\" Yaw=\"0.0\" Roll=\"0.0\" MeshFile=\"\" SourceSizeX=\"0\" SourceSizeY=\"0\" AutoResizeFont=\"True\" />";
            Server = new StandInServer(new Dictionary<string, string>
                {
                    { "zones.json", "[{\"ZoneId\":101,\"ZoneName\":\"Screen\",\"ChannelGroupId\":1,\"HasAudio\":true,\"HasVideo\":true}]" },
                    { "content/skins/Channel1PresetScene1.xml", "<?xml version=\"1.0\"?><Scene><visuals Name=\"Ticker\" Description=\"Ticker\" Enabled=\"True\" Duration=\"0\" Width=\"800\" Height=\"600\">" +
                                                                Visual("video", 0, 480) + Visual("datetime", 480, 60) + Visual("ticker", 540, 60) + "</visuals></Scene>" },
                    { "interrupts.json", "[{\"Command\":\"InterruptPlayByFileName\",\"Args\":\"" + Gamma + "\",\"Interrupt\":\"g\"}," +
                                         "{\"Command\":\"ReloadTicker\",\"AssetId\":\"Beta Group - Second Song.wav\",\"Interrupt\":\"BETA\"}]" },
                    { "rss/feed.xml", "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Feed</title><item><title>First headline</title><description>One</description></item></channel></rss>" }
                },
                ("music/" + Alpha, 30), ("music/Beta Group - Second Song.wav", 30), ("music/" + Gamma, 30));
            // Written after the server is built because the second ticker's text is the feed's URL
            // on that server.
            File.WriteAllText(Path.Combine(Server.Root, "tickers.json"), "[{\"TickerId\":1,\"TypeId\":1,\"Title\":\"News\",\"Text\":\"Welcome to the shop\"}," +
                                                                       "{\"TickerId\":2,\"TypeId\":2,\"Title\":\"Feed\",\"Text\":\"" + Server.Url + "rss/feed.xml\"}]");
            // Each colour gives a 64×36 PNG filled with it in content/visuals, the two images of
            // the visual playlist.
            foreach (var (name, colour) in new[] { ("Blue", Color.Blue), ("Red", Color.Red) })
            {
                using (var image = new Bitmap(64, 36))
                {
                    using (var graphics = Graphics.FromImage(image)) graphics.Clear(colour);
                    Directory.CreateDirectory(Path.Combine(Server.Root, "content", "visuals"));
                    image.Save(Path.Combine(Server.Root, "content", "visuals", name + ".png"), ImageFormat.Png);
                }
            }
            Server.Post("admin/rebuild", "{}");

            // Channel1.conf makes zone 1 a video zone with id 101, matching zones.json, with
            // preset layouts and interrupts on and the device Screen, which names the section in
            // Devices.conf.
            Player = new PlayerFolder(Server, general: "LOGLEVEL = 4\r\n");
            Player.Conf("Channel1.conf", "AUDIOCARD = Default DirectSound Device\r\nHASVIDEO = True\r\nVIDEOMODE = Ivideo\r\nCHANNEL_ID = 101\r\n" +
                                         "LAYOUTPRESETENABLED = True\r\nINTERRUPTENABLED = True\r\nDEVICE = Screen\r\n");
            // The port is a path inside the player folder that nothing creates, so opening it
            // fails.
            File.WriteAllText(Player.File("config", "Devices.conf"), "[Screen]\r\nPORT = " + Player.File("ttyS9") + "\r\nBAUDRATE = 9600\r\nSTOPBITS = One\r\n");
            Start();
        }

        public StandInServer Server { get; }
        public PlayerFolder Player { get; }
        public System.Diagnostics.Process Terminal { get; private set; }

        public void Start()
        {
            // script gives the player a pseudo terminal so its console reader has a keyboard; -c
            // runs the command, -e passes on its exit code, -f flushes output, -q keeps script
            // quiet, and the transcript goes to /dev/null. Input written to Terminal reaches the
            // player's console.
            Terminal = Player.Start("/dev/null", "-qfec \"mono DownloadPlayer.exe --service\"", "script");
        }

        /// <summary>
        /// The zone's display window, once it is there.
        /// </summary>
        public string Window()
        {
            var window = "";
            // The search is repeated for up to 60 until it prints something; it may list several
            // windows, one per line, and the first is used.
            PlayerFolder.Wait(() => (window = StartTests.X("search --name \"ZONE 1, SCREEN\"")).Length > 0, 60, "the display window");
            return window.Split('\n').First();
        }

        public JObject Status() => JObject.Parse(Player.Remote("zone/1/command/Status"));

        public void Dispose()
        {
            Player.Dispose();
            Server.Dispose();
        }
    }

    public class VideoTests : IClassFixture<VideoFixture>
    {
        private readonly VideoFixture _video;

        public VideoTests(VideoFixture video)
        {
            _video = video;
        }

        [Fact]
        public void TheVideoZoneDrawsItsScenesVisualsAndTickers()
        {
            _video.Window();
            // Full Screen.xml is loaded and saved into the scenes folder before the preset scene
            // from the server.
            _video.Player.WaitForLog("InitializeLayout :: Loaded OK Full Screen.xml");
            Assert.True(File.Exists(_video.Player.File("scenes", "Full Screen.xml")));
            _video.Player.WaitForLog("InitializeLayout :: Loaded OK Channel1PresetScene1.xml", 90);
            _video.Player.WaitForLog("Blue.png, 10", 90);
            _video.Player.WaitForLog("Red.png, 10", 30);
            _video.Player.WaitForLog("Playing: Welcome to the shop", 90);
            // The feed's item appears as its title and description joined by a colon.
            _video.Player.WaitForLog("Playing: First headline: One", 90);
        }

        [Fact]
        public void TheDisplayKeysSkipResizeAndExit()
        {
            var window = _video.Window();
            _video.Player.WaitForRemote();
            // The key n in the display window runs Next.
            StartTests.X("key --window " + window + " n");
            _video.Player.WaitForLog("Executing Next", 20);

            // The geometry text is kept so that the window's change of size after Return can be
            // seen by comparison.
            var size = StartTests.X("getwindowgeometry " + window);
            StartTests.X("key --window " + window + " Return");
            PlayerFolder.Wait(() => StartTests.X("getwindowgeometry " + window) != size, 20, "the smaller window");

            // Now and then Mono under Xvfb starts a player whose keyboard, for its whole run, turns
            // no Escape into a character: the key comes down and no KeyPress follows. A player
            // that stays is stopped, and another one is given the key.
            for (var tries = 1; ; tries++)
            {
                StartTests.X("key --window " + window + " Escape");
                // Each try waits up to 30 s for the terminal to exit; after the third the loop
                // stops anyway and the assertion below reports the failure.
                if (_video.Terminal.WaitForExit(30000) || tries == 3) break;
                // Every running player process is killed, the terminal is awaited, and a fresh
                // player is started and its window and remote found before the next try.
                foreach (var id in _video.Player.Running()) System.Diagnostics.Process.GetProcessById(id).Kill();
                _video.Terminal.WaitForExit();
                _video.Start();
                window = _video.Window();
                _video.Player.WaitForRemote();
            }
            Assert.True(_video.Terminal.HasExited);
            // The player is started again so the other tests sharing the fixture find a running
            // zone.
            _video.Start();
            _video.Player.WaitForRemote(2);
        }

        [Fact]
        public void InterruptsComeFromTheConsoleTheDisplayAndPlayedAssets()
        {
            var window = _video.Window();
            _video.Player.WaitForRemote();
            // Both interrupts from interrupts.json must be loaded before any key is pressed.
            _video.Player.WaitForLog("Loading Interrupts 2");
            var presses = new Dictionary<string, System.Action>
            {
                { "the key g in the display window", () => StartTests.X("key --window " + window + " g") },
                { "g on the console", () => { _video.Terminal.StandardInput.Write("g"); _video.Terminal.StandardInput.Flush(); } }
            };
            foreach (var press in presses)
            {
                // A command may replace another not yet taken by the zone, so requests are repeated
                // until they act. Alpha lasts 30 s: only the interrupt brings Gamma within 20 s.
                PlayerFolder.Wait(() =>
                {
                    // The file name holds spaces, so it is escaped for the path.
                    _video.Player.Remote("zone/1/command/PlayByFileName/" + System.Uri.EscapeDataString(VideoFixture.Alpha));
                    System.Threading.Thread.Sleep(1000);
                    var playing = _video.Status()["NowPlaying"];
                    // Alpha counts as started only within its first 5 s, leaving about 25 s in
                    // which only the interrupt can bring Gamma.
                    return (string)playing["FileName"] == VideoFixture.Alpha && (double)playing["PositionInSeconds"] < 5;
                }, 30, "Alpha from its start");
                PlayerFolder.Wait(() =>
                {
                    // The press is repeated every 2 s until Gamma plays, for up to 20.
                    press.Value();
                    System.Threading.Thread.Sleep(2000);
                    return (string)_video.Status()["NowPlaying"]["FileName"] == VideoFixture.Gamma;
                }, 20, "the interrupt's track after " + press.Key);
            }
            // At least one of the presses was taken as the interrupt key g.
            Assert.Contains("Interrupt key g", _video.Player.Log());

            // The serial device is not there: the daemon keeps trying to open it.
            _video.Player.WaitForLog("RS232Daemon Error Opening Port", 30);
            // The track Beta hands its interrupt text to the serial daemon when it plays.
            _video.Player.WaitForLog("RS232Daemon Input Change Request. BETA", 120);
        }
    }
}
