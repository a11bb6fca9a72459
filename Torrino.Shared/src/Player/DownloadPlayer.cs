/*
 * Keeps the player's process-wide state in one static class: mode flags, the general and
 * downloader settings, and references to every running subsystem (channel players, downloader,
 * disk update, API server, local HTTP remote, web-socket remote and interrupt handler). Init sets
 * the platform, logging, settings, storage folders and licence key. ProcessArgs turns arguments
 * into mode flags. Start builds one channel player per zone, taken from local files or fetched
 * with the licence key, and then starts the downloader and servers. Join parks the caller until
 * Dispose sets ModeShutdownApp. Start, CheckStorage and SaveSettings dereference both settings
 * objects, so Init or LoadSettings must run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using DirectShowLib;
using Torrino.Shared.Common;
using Torrino.Shared.Configuration;
using Torrino.Shared.Database;
using Torrino.Shared.Device;
using Torrino.Shared.Drawing;
using Torrino.Shared.Encryption;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Common;
using Torrino.Shared.Models.Ui;
using Torrino.Shared.Player.App;
using Torrino.Shared.Player.Downloader;
using Torrino.Shared.Player.Interrupts;
using Torrino.Shared.Player.Remote.Internet;
using Torrino.Shared.Player.Remote.Server;
using Torrino.Shared.Server;
using Torrino.Shared.Utilities;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Api;

namespace Torrino.Shared.Player;

/// <summary>
/// Every member is static, so all callers share one copy of this state. Most mode flags and
/// subsystem references are volatile, so a value written on one thread is seen by polling loops on
/// another, such as Join or a channel's own thread.
/// </summary>
public static class DownloadPlayer
{
    // Config version - Bump minor if things aren't super important which the user to upgrade but will
    // get new features such as new types of settings
    public static string PlayerVersionMajor = "8";
    public static string PlayerVersionFeature = "0";
    public static string PlayerVersionMinor = "22";

    /// <summary>
    /// Static field initializers run in declaration order, so the three version parts above are
    /// already assigned here. With the current values each string reads "8.0.22." followed by
    /// Build.Version. Moving these lines above the parts would turn each unassigned part into an
    /// empty string in the concatenation.
    /// </summary>
    public static string WindowsVersionFull = PlayerVersionMajor + "." + PlayerVersionFeature + "." + PlayerVersionMinor + "." + Build.Version;
    public static string AndroidVersionFull = PlayerVersionMajor + "." + PlayerVersionFeature + "." + PlayerVersionMinor + "." + Build.Version;
    public static string IosVersionFull = PlayerVersionMajor + "." + PlayerVersionFeature + "." + PlayerVersionMinor + "." + Build.Version;
    public static string LinuxVersionFull = PlayerVersionMajor + "." + PlayerVersionFeature + "." + PlayerVersionMinor + "." + Build.Version;
    public static string OsxVersionFull = PlayerVersionMajor + "." + PlayerVersionFeature + "." + PlayerVersionMinor + "." + Build.Version;
    /// <summary>
    /// Chooses the full string that matches Platform. Osx, Test and Browser fall through to the
    /// default and return Build.Version alone, without the major, feature and minor prefix.
    /// </summary>
    public static string Version
    {
        get
        {
            switch (Platform)
            {
                case SupportedPlatforms.Android:
                    return AndroidVersionFull;
                case SupportedPlatforms.Ios:
                    return IosVersionFull;
                case SupportedPlatforms.Linux:
                    return LinuxVersionFull;
                case SupportedPlatforms.Windows:
                    return WindowsVersionFull;
                default: return Build.Version;
            }
        }
    }

    public static string PatcherVersion { get; set; } = "";

    #region Command line args
    /// <summary>
    /// ProcessArgs compares these in two ways. --test, --web, --encrypt and --cert must equal a
    /// token after lower-casing and trimming. --version and the flag options only need to appear
    /// inside a token, so a token such as "--single2" still sets single-channel mode.
    /// </summary>
    public const string ArgsStartChannel = "--channel";
    public const string ArgsDebug = "--debugger";
    public const string ArgsLogVerbose = "--verbose";
    public const string ArgsSingleChannel = "--single";
    public const string ArgsMultiInstance = "--multiple-instance";
    public const string ArgsWebBrowser = "--web";
    public const string ArgsVersion = "--version";
    public const string ArgsTest = "--test";
    public const string ArgsNoDownloader = "--nodownloader";
    public const string ArgsNoServer = "--noserver";
    public const string ArgsNoRemote = "--nohttpd";
    public const string ArgsService = "--service";
    public const string ArgsWindowsService = "--windowsservice";
    public const string ArgsDelayStartup = "--delay";
    public const string ArgsEncrypt = "--encrypt";
    public const string ArgsPrintCert = "--cert";
    public const string ArgsCompressor = "--compressor";
    public const string ArgsNoDpiAware = "--nodpi";
    #endregion

    /// <summary>
    /// Counts polls of 200 ms, so Start waits at most about 60 seconds (300 × 200 ms) for one
    /// channel to leave its initialising state before it moves on to the next.
    /// </summary>
    private const int ChannelStartTimeOut = 300;
    /// <summary>
    /// Init uses this name for the Linux, Test and Browser log file, which it places under the
    /// /var/log/ folder.
    /// </summary>
    public const string FilePlayerLog = "player.log";

    //************** STATIC ***********************//

    #region  STATIC CONFIGURATION
    public static Process WatchDog;

    /// <summary>
    /// Init sets this and nothing else in this class does. Version, CheckLicense, CheckStorage
    /// calls, OpenDefaultBrowser and UpdateSoftware all branch on it, so they give platform-neutral
    /// results until Init has run.
    /// </summary>
    public static SupportedPlatforms Platform;

    /// <summary>
    /// True if player should be closed and application shutdown
    /// </summary>
    public static volatile bool ModeShutdownApp;

    /// <summary>
    /// True if player has been instructed by ServerClient user
    /// </summary>
    public static volatile bool ModeShutdownByUser;

    /// <summary>
    ///   <para>True if verbose logging has been enabled - this gives as much information as possible to match old logging. </para>
    /// </summary>
    public static volatile bool ModeVerboseLogging;

    public static volatile bool ModeHideCursor = false;

    /// <summary>
    ///  <para>True if single channel has been enable - this starts on 1 zone only</para> 
    /// </summary>
    public static volatile bool ModeSingleChannel;

    /// <summary>
    /// Used for setup purpose as a service but not a Windows Service
    /// </summary>
    public static volatile bool ModeRunAsService;

    /// <summary>
    /// Run as a windows service
    /// </summary>
    public static volatile bool ModeRunAsWindowsService;

    /// <summary>
    /// Run without downloader
    /// </summary>
    public static volatile bool ModeNoDownloader;

    /// <summary>
    /// Run without remote endpoint
    /// </summary>
    public static volatile bool ModeNoRemote;

    /// <summary>
    /// Run without server
    /// </summary>
    public static volatile bool ModeNoServer;

    /// <summary>
    /// Add a delay to the start
    /// </summary>
    public static volatile bool ModeDelayStartup;

    /// <summary>
    /// Enable check for running instance of player
    /// </summary>
    public static volatile bool ModeInstanceCheck = true;

    /// <summary>
    /// Set when the --web token is present in ProcessArgs; this class only records it.
    /// </summary>
    public static volatile bool ModeWebDebug;

    /// <summary>
    /// Set by --compressor and --nodpi respectively in ProcessArgs; this class only stores them.
    /// </summary>
    public static volatile bool ModeCompressor;
    public static volatile bool ModeNoDpiAware;

    /// <summary>
    /// Video synchronisation state
    /// </summary>
    public static class Video
    {
        /// <summary>
        /// Holds a DirectShow reference clock and two flags as plain static fields, without
        /// volatile or locking, unlike the mode flags above.
        /// </summary>
        public static IReferenceClock ReferenceClock;
        public static bool VideoReset;
        public static bool SyncInProgress;
    }

    /// <summary>
    /// Settings configuration
    /// </summary>
    public static volatile DownloadSettings DownloaderSettings;

    /// <summary>
    /// General configuration settings
    /// </summary>
    public static volatile GeneralSettings GeneralSettings;

    /// <summary>
    /// List of zone/scene/channel players
    /// </summary>
    public static volatile List<SharedPlayerChannel> Channels;

    /// <summary>
    /// Download manager for engagement content
    /// </summary>
    public static volatile SharedDownloader Downloader;

    /// <summary>
    /// Disk update handler
    /// </summary>
    public static volatile IDiskUpdate DiskUpdate;

    /// <summary>
    /// Http Server - Server Endpoints for music playback and managenment
    /// </summary>
    public static volatile SharedServer Server;

    /// <summary>
    /// GPIO Timer handler - e.g. to handle Raspberry Pi GPIOs
    /// </summary>
    public static volatile IInterruptHandler Interrupts;

    /// <summary>
    /// Local Content URL Server - Remote Control & Access to Player UI
    /// for control in the store via local HTTP Browser
    /// </summary>
    public static volatile HttpServer RemoteServer;

    /// <summary>
    /// Remote access control to any player - this is a web socket service
    /// that uses Microsoft Azure PubSub for WebSockets
    /// </summary>
    public static IWebSockets WebSocketServer;

    /// <summary>
    /// for Restart if required to restart player
    /// </summary>
    public static bool RestartRequired { get; set; }

    /// <summary>
    /// application name
    /// </summary>
    public static string ApplicationName = "DownloadPlayer";

    /// <summary>
    /// application executable
    /// </summary>
    public static string ApplicationExe = "DownloadPlayer.exe";

    /// <summary>
    /// Total zones configured
    /// </summary>
    public static int TotalChannels { get; private set; }

    /// <summary>
    /// Show running status if player in started state.
    /// </summary>
    public static bool IsRunning { get; private set; }

    /// <summary>
    /// Zone configuration index from start up
    /// </summary>
    public static int Index = 1;

    /// <summary>
    /// API KEY for identified client access
    /// </summary>
    public static string ApiWindows = "YOUR_WINDOWS_API_KEY";
    /// <summary>
    /// Init copies one of these keys into CurrentApiKey by platform. The Osx branch uses ApiIos,
    /// and the Test and Browser branches use ApiLinux. Init's finally block then passes the chosen
    /// key to DownloaderSettings.ApiKey.
    /// </summary>
    public static string ApiAndroid = "YOUR_ANDROID_API_KEY";
    public static string ApiIos = "YOUR_IOS_API_KEY";
    public static string ApiLinux = "YOUR_LINUX_API_KEY";
    public static string ApiOsx = "YOUR_OSX_API_KEY";

    /// <summary>
    /// API KEY in use for the current platform
    /// </summary>
    public static string CurrentApiKey = "";

    /// <summary>
    /// Muting of master audio output control
    /// </summary>
    public static bool MasterVolumeMute;

    /// <summary>
    /// Enabled screen timeout - once expired bootstrap is displayed
    /// </summary>
    public static int ScreenTimeOutCount;

    public static bool PinTimeOut = true;

    /// <summary>
    /// UI Views for Playlist and Albums
    /// </summary>
    public static UiPlaylistMode ViewPlaylistMode = UiPlaylistMode.Playlist;

    /// <summary>
    /// Keep track of web browser instances for leak detection
    /// </summary>
    public static long WebviewCreationCount;

    /// <summary>
    /// Keep track of web browser instances for leak detection
    /// </summary>
    public static long WebviewDestructionCount;

    /// <summary>
    /// Global settings for fonts and title casing
    /// </summary>
    public static class Style
    {
        /// <summary>
        /// Both casing defaults start as normal case and can be reassigned at runtime by any
        /// caller, since they are public static fields.
        /// </summary>
        public static ChangeCase TitleCase = ChangeCase.NormalCase;
        public static ChangeCase BodyCase = ChangeCase.NormalCase;
    }

    /// <summary>
    /// List of existing views
    /// </summary>
    public enum UiPlaylistMode
    {
        Playlist,
        Albums,
    }

    /// <summary>
    /// In this class only SetDefaultSkin assigns the skin, and Init calls that only in its Windows
    /// branch.
    /// </summary>
    public static PlayerSkin Skin;

    public static object WebviewCreationLock = new();

    #endregion

    /// <summary>
    /// Bootstrap the DLP
    /// </summary>
    /// <param name="dataSource"> A database datasource</param>
    /// <returns></returns>
    public static bool Start(IDataSource dataSource)
    {
        // The finally block runs on every exit, including the early returns and the caught
        // exception. So IsRunning becomes true even when Start reports failure, and the one-shot
        // AutoConfigureSound flag is cleared in every case.
        try
        {
            // Starts as an empty list rather than null. When the settings file for channel 1
            // already exists and no server request is made, the zero-count test below still routes
            // Start into offline mode.
            List<ZoneCore> zones = new List<ZoneCore>();
            // The client gets a clone of the downloader settings, so anything it changes stays out
            // of the shared DownloaderSettings. If DownloaderSettings is null, this line throws,
            // and Start logs the error and returns false.
            PlayerClient playerClient = new PlayerClient(DownloaderSettings.Clone(), SourceThread.System);

            // CheckLicense returns the number of failed checks, from 0 to 4. Any non-zero score
            // marks the licence disabled, but Start goes on loading zones and services.
            if (CheckLicense() >= 1)
            {
                LogWriter.WriteLine("Your license key is invalid and music service will be reduced.", LogMode.Information, SourceThread.System);
                GeneralSettings.LicenceStatus = LicenceStatus.Disabled;
            }

            // reset downloader cache of customer files
            playerClient.CleanCache();

            // waitCount counts 200 ms polls against ChannelStartTimeOut. index is the 1-based
            // channel slot that new players occupy.
            int waitCount = 0;
            int index = 1;
            // Because slot 0 is already taken, each Add puts the new player at the position equal
            // to its configuration index. That is what makes Channels[index] right after the Add
            // refer to the player just created.
            Channels = new List<SharedPlayerChannel>
            {
                // Channel Configuration must start at 1 with null on 0.
                null
            };


            // Returning here still runs the finally block, so IsRunning is set even though no
            // channel was created.
            if (GeneralSettings == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(GeneralSettings.LicenceKey))
            {
                return false;
            }

            // The server is asked for zones only while no settings file exists for channel 1. The
            // online branch writes those files, so later starts take the offline path and use
            // local files without contacting the server. A failed request is logged and leaves
            // zones empty, which also leads to offline mode.
            try
            {
                if (!File.Exists(PlayerSettings.FileName(index, GeneralSettings.ApplicationPath)))
                {
                    zones = playerClient.GetPlayerZones(GeneralSettings.LicenceKey);
                    LogWriter.WriteLine("Zones Found " + zones?.Count, LogMode.Information, SourceThread.System);
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("GetPlayerZones " + e.Message, LogMode.Error, SourceThread.System);
            }

            // Both a null result from GetPlayerZones and an empty list end up here. Null only logs
            // as "Zones Found " with no count, because of the null-conditional.
            if( zones == null || zones.Count == 0 ) { 
                //
                // offline mode - credentials failed on startup or no zones
                //
                LogWriter.WriteLine("Starting Offline Mode.", LogMode.Information, SourceThread.System);
                index = 1;
                // Counts consecutive settings files from 1 upward and stops at the first gap. With
                // files for zones 1, 2 and 4, this counts 2, and zone 4 is never loaded.
                // TotalChannels is replaced after both branches anyway.
                for (; index < 256; index++)
                {
                    if (!File.Exists(PlayerSettings.FileName(index, GeneralSettings.ApplicationPath)))
                    {
                        break;
                    }
                    TotalChannels++;
                }
                index = 1;
                // Loads each consecutive settings file into a player and starts it. Players start
                // one after another: each waits up to ChannelStartTimeOut polls before the next is
                // created, and a player still initialising at the timeout is left as it is.
                for (; index < 256; index++)
                {
                    if (!File.Exists(PlayerSettings.FileName(index, GeneralSettings.ApplicationPath)))
                    {
                        LogWriter.WriteLine("No more configurations found at " + index, LogMode.Information, SourceThread.System);
                        break;
                    }
                    PlayerSettings configuration = new PlayerSettings(index, GeneralSettings.ApplicationPath, Platform);
                    // CheckStorage rewrites the shared GeneralSettings paths from the application
                    // path and creates this channel's database, playlist and state subfolders
                    // before the player is built.
                    CheckStorage(configuration.Index, Platform, GeneralSettings.ApplicationPath);
                    Channels.Add(new DownloadPlayerWindows.NativePlayer(configuration, dataSource));
                    LogWriter.WriteLine("Loading " + configuration.Index + " " + configuration.ZoneName, LogMode.Information, SourceThread.System);
                    Channels[index].Start();
                    waitCount = 0;
                    while (Channels[index].Initalising)
                    {
                        Thread.Sleep(200);
                        waitCount++;
                        if( waitCount >= ChannelStartTimeOut ) {
                            break;
                        }
                    }

                    // With --single, the loop stops after the first player, before the for
                    // statement advances index.
                    if (ModeSingleChannel)
                    {
                        break;
                    }
                }
            }
            else
            {
                //
                // online mode - get all zones and configure config files
                //
                LogWriter.WriteLine("Starting Online. ", LogMode.Information, SourceThread.System);
                // This count is provisional; after the zone loop TotalChannels is set from index.
                TotalChannels = zones.Count;

                foreach (var zone in zones)
                {
                    // Each fetched zone is applied to a settings object, checked for this index
                    // and platform, and written to disk. This is the point where the online path
                    // creates the files that the offline path reads on the next start.
                    PlayerSettings configure = new PlayerSettings(index, GeneralSettings.ApplicationPath, Platform);
                    configure.SetZone(zone);
                    configure.CheckConfiguration(index, Platform);
                    configure.Write();
                    CheckStorage(configure.Index, Platform, GeneralSettings.ApplicationPath);
                    Channels.Add(new DownloadPlayerWindows.NativePlayer(configure, dataSource));
                    LogWriter.WriteLine("Loading " + configure.Index + " " + configure.ZoneName, LogMode.Information, SourceThread.System);
                    Channels[index].Start();
                    waitCount = 0;
                    while (Channels[index].Initalising)
                    {
                        Thread.Sleep(200);
                        waitCount++;
                        if (waitCount >= ChannelStartTimeOut)
                        {
                            break;
                        }
                    }
                    // Advances the slot by hand because foreach has no counter. Unlike the offline
                    // loop, the increment comes before the --single break, so index is 2 after a
                    // single online zone.
                    index++;
                    if (ModeSingleChannel)
                    {
                        break;
                    }
                }
            }


            // After two zones, in the online path or in the offline path without --single, index
            // is 3. The log then reports 2 zones, and TotalChannels becomes 3, equal to
            // Channels.Count because it includes the null slot 0.
            LogWriter.WriteLine("Zones Started " + (index - 1), LogMode.Information, SourceThread.System);
            TotalChannels = index;
            // TotalChannels includes slot 0 here, so seven loaded zones give 8, which is enough
            // for CheckInhibitor's threshold.
            CheckInhibitor(TotalChannels);

            // and startup downloader
            Downloader = new DownloadPlayerWindows.NativeDownloader(DownloaderSettings);

            // and startup downloader
            if (!ModeNoDownloader)
            {
                LogWriter.WriteLine("Loading Downloads", LogMode.Information, SourceThread.System);
                Downloader.Start();
            }

            // Server API Service endpoint
            Server = new DownloadPlayerWindows.NativeServer(GeneralSettings);
            if (!ModeNoServer)
            {
                Server.Start(DownloaderSettings);
            }

            // start the HTTP Server for local endpoint
            if (!ModeNoRemote)
            {
                LogWriter.WriteLine("Loading Local Remote Control", LogMode.Information, SourceThread.System);
                // Collects zone names from slot 1 upward. Every slot past 0 holds a player,
                // because only newly built players are added to the list.
                var channelNames = new List<string>();
                for (int i = 1; i < Channels.Count; i++)
                {
                    channelNames.Add(Channels[i].Settings.ZoneName);
                }
                RemoteServer = new HttpServer();
                RemoteServer.Start(GeneralSettings, channelNames);
            }

            // Start Internet Remote
            LogWriter.WriteLine("Loading Internet Remote", LogMode.Information, SourceThread.System);
            // The internet remote has no mode flag and is always initialised and started. It
            // receives TotalChannels, which counts the null slot.
            WebSocketServer = new WebSocketService();
            WebSocketServer.Init(GeneralSettings, TotalChannels);
            WebSocketServer.Start();


            return true;
        }
        catch (Exception e)
        {
            // Players and services started before the exception keep running. Only the false
            // result and the log entry signal the failure.
            LogWriter.WriteLine("Start " + e.Message, LogMode.Critical, SourceThread.System);
            return false;
        }
        finally
        {
            IsRunning = true;
            if (GeneralSettings != null)
            {
                // AutoConfigureSound acts as a one-shot request: after the first Start attempt it
                // is switched off and saved, whatever the outcome.
                if (GeneralSettings.AutoConfigureSound)
                {
                    GeneralSettings.AutoConfigureSound = false;
                    GeneralSettings.Write();
                }
            }
        }
    }

    /// <summary>
    /// Restart Zones
    /// </summary>
    /// <param name="channelIndex"></param>
    public static void Restart(int channelIndex)
    {
        // The channel's settings file must exist before a restart is attempted; otherwise the
        // method only logs and returns.
        try
        {
            if (!File.Exists(PlayerSettings.FileName(channelIndex, GeneralSettings.ApplicationPath)))
            {
                LogWriter.WriteLine("No configuration found for channel " + channelIndex, LogMode.Information, SourceThread.System);
                return;
            }

            // Unlike Start, this loop has no timeout and waits as long as the channel reports it
            // is initialising. If the slot is null, Restart is skipped, the property read below
            // throws, and the catch logs it under "Stop". The finally block sets IsRunning to
            // false however the method ends.
            Channels[channelIndex]?.Restart();
            while (Channels[channelIndex].Initalising)
            {
                Thread.Sleep(200);
            }
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("Stop " + e.Message, LogMode.Critical, SourceThread.System);
        }
        finally
        {
            IsRunning = false;
        }
    }

    /// <summary>
    /// Shutdown player
    /// </summary>
    public static void Stop()
    {
        // Dispose catches and logs its own exceptions. This wrapper's catch therefore sees little,
        // and its main effect is the final IsRunning reset.
        try
        {
            Dispose();
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("Stop " + e.Message, LogMode.Critical, SourceThread.System);
        }
        finally
        {
            IsRunning = false;
        }
    }

    /// <summary>
    /// Destroy all players and subsystems
    /// </summary>
    public static void Dispose()
    {
        // Setting ModeShutdownApp first releases Join and any loop that polls the flag while
        // teardown is still in progress. The order is: remote shutdown notice, local HTTP remote,
        // interrupt handler, every channel (stopped, then disposed), downloader, disk update
        // handler, server. An exception partway through skips the remaining steps, which are only
        // logged.
        try
        {
            ModeShutdownApp = true;

            PlayerEventHandler.OnRemoteShutdown();
            RemoteServer?.Stop();
            RemoteServer = null;

            if (Interrupts != null)
            {
                Interrupts.Stop();
                Interrupts = null;
            }

            if (Channels != null)
            {
                // The null-conditional calls skip slot 0 and any empty slot. After clearing,
                // Channels is set to null, so SaveSettings and BrandFile see that no channels
                // exist.
                foreach (var player in Channels)
                {
                    player?.Stop();
                    player?.Dispose();
                }
                Channels.Clear();
                Channels = null;
            }

            Downloader?.Stop();
            Downloader?.Dispose();
            Downloader = null;

            DiskUpdate?.Stop();
            DiskUpdate?.Dispose();
            DiskUpdate = null;

            Server?.Stop();
            Server?.Dispose();
            Server = null;

        }
        catch (Exception e)
        {
            LogWriter.WriteLine("Dispose " + e.Message, LogMode.Critical, SourceThread.System);
        }
        finally
        {
            IsRunning = false;
        }
    }

    /// <summary>
    /// Suspend and wait for players and services to wait on - stop releasing main thread
    /// </summary>
    public static void Join()
    {
        // Blocks the calling thread, polling once a second until ModeShutdownApp turns true, which
        // Dispose sets. Because the field is volatile, the write made on another thread is seen
        // here.
        try
        {
            // Allow for other threads
            while (!ModeShutdownApp)
            {
                Thread.Sleep(1000);
            }
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("Join " + e.Message, LogMode.Critical, SourceThread.System);
        }
    }

    /// <summary>
    /// Resolve branding file to absolute path
    /// </summary>
    /// <param name="brandFile"></param>
    /// <returns></returns>
    public static string BrandFile(string brandFile)
    {
        // Looks the name up in the branding list of the channel at the static Index, which
        // defaults to 1. A match resolves to its long file name under MediaPath; otherwise the
        // bare name is combined with MediaPath. For example, an unmatched "logo.png" becomes
        // MediaPath followed by "logo.png".
        try
        {
            if (GeneralSettings == null)
            {
                return string.Empty;
            }

            if (Channels[Index].Branding == null)
            {
                return string.Empty;
            }

            foreach (var item in Channels[Index].Branding)
            {
                if (item.FileName == brandFile)
                {
                    return Path.Combine(GeneralSettings.MediaPath, item.LongFileName(GeneralSettings.MediaPath, false));
                }
            }

            return Path.Combine(GeneralSettings.MediaPath, brandFile);
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Load master player configuration
    /// </summary>
    /// <param name="appPath"></param>
    public static void LoadSettings(string appPath)
    {
        // appPath is used only when a settings object does not exist yet. Existing objects just
        // re-read their current files, so a different appPath passed later has no effect on them.
        try
        {
            if (GeneralSettings == null)
            {
                GeneralSettings = new GeneralSettings(appPath);
            }
            else
            {
                GeneralSettings.Read();
            }
            if (DownloaderSettings == null)
            {
                DownloaderSettings = new DownloadSettings(appPath);
            }
            else
            {
                DownloaderSettings.Read();
            }
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("LoadSettings " + e.Message, LogMode.Error, SourceThread.Server);
        }
    }

    /// <summary>
    /// Save the master player configuration (zone index needed to change config)
    /// </summary>
    /// <param name="channelIndex"></param>
    public static void SaveSettings(int channelIndex)
    {
        // Both settings files are written before anything else. An out-of-range channel index then
        // throws after the files are already saved. While Channels is null, as during Init before
        // Start, only the files are written, and the web-socket update is skipped.
        try
        {
            GeneralSettings.Write();
            DownloaderSettings.Write();
            if (Channels == null)
            {
                return;
            }

            // Index 0 means every channel, skipping empty slots. An index of 1 or more targets one
            // channel. A negative index requests nothing from any channel but still updates the
            // web-socket service.
            if (channelIndex == 0)
            {
                for (int i = 1; i < Channels.Count; i++)
                {
                    if (Channels[i] == null)
                    {
                        continue;
                    }
                    Channels[i].RequestCommand(PlayerCommands.SaveSettings);
                }
            }
            else if (channelIndex >= 1)
            {
                Channels[channelIndex].RequestCommand(PlayerCommands.SaveSettings);
            }
            WebSocketServer?.Update(GeneralSettings);
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("SaveSettings " + e.Message, LogMode.Error, SourceThread.System);
        }
    }

    /// <summary>
    /// Set and enable inhibbit checkin if not already configured
    /// </summary>
    /// <param name="totalChannels"></param>
    public static void CheckInhibitor(int totalChannels)
    {
        // The threshold counts the null slot 0 when called from Start, so seven zones already
        // qualify. An existing non-zero InhibbitCheckin is kept. The new value is only in memory
        // until something later writes GeneralSettings.
        if (totalChannels >= 8)
        {
            if (GeneralSettings.InhibbitCheckin == 0)
            {
                GeneralSettings.InhibbitCheckin = 60;
            }
        }
    }

    /// <summary>
    /// Configure the storage location for all files and folders for platform differences
    /// </summary>
    /// <param name="channelIndex"></param>
    /// <param name="platform"></param>
    /// <param name="storageRoot"></param>
    public static void CheckStorage(int channelIndex, SupportedPlatforms platform, string storageRoot)
    {
        try
        {
            // An empty root falls back to "./", so every derived path is relative to the working
            // directory.
            if (string.IsNullOrEmpty(storageRoot))
            {
                storageRoot = "./";
            }

            // On Linux the root folder itself is not created here; only the subfolders below are.
            if (platform != SupportedPlatforms.Linux)
            {
                FileSystem.CreateDirectory(storageRoot);
            }

            // The stored application path always ends with the separator. For example, "/data"
            // becomes "/data/" on a platform using "/", and a second call with that value leaves
            // it unchanged. Start relies on this when it calls CheckStorage for each channel.
            if (!storageRoot.EndsWith(Folders.DirSeperator, StringComparison.Ordinal))
            {
                GeneralSettings.ApplicationPath = storageRoot + Folders.DirSeperator;
            }
            else
            {
                GeneralSettings.ApplicationPath = storageRoot;
            }

            // The derived folders are built from storageRoot, with or without its trailing
            // separator, because Path.Combine inserts one where needed. Each gets a trailing
            // separator appended.
            GeneralSettings.Artwork = Path.Combine(storageRoot, Folders.DirArtwork) + Folders.DirSeperator;
            GeneralSettings.MediaPath = Path.Combine(storageRoot, Folders.DirMedia) + Folders.DirSeperator;
            GeneralSettings.DataPath = Path.Combine(storageRoot, Folders.DirDatabase) + Folders.DirSeperator;

            // On Linux this also replaces the downloader's external temp path with "/tmp/" in
            // memory. Init's later SaveSettings(0) then writes that value to disk. DownloadPath is
            // assigned for every platform by the line after this branch.
            if (platform == SupportedPlatforms.Linux)
            {
                DownloaderSettings.ExternalDownloadTempPath = "/tmp/";
            }
            else
            {
                GeneralSettings.DownloadPath = Path.Combine(storageRoot, Folders.DirDownloads) + Folders.DirSeperator;
            }

            GeneralSettings.DownloadPath = Path.Combine(storageRoot, Folders.DirDownloads) + Folders.DirSeperator;
            GeneralSettings.SettingsPath = Path.Combine(storageRoot, Folders.DirConfiguration) + Folders.DirSeperator;
            GeneralSettings.PlaylistPath = Path.Combine(storageRoot, Folders.DirPlaylists) + Folders.DirSeperator;
            GeneralSettings.CachePath = Path.Combine(storageRoot, Folders.DirMediaCache) + Folders.DirSeperator;
            GeneralSettings.PlgStatePath = Path.Combine(storageRoot, Folders.DirState) + Folders.DirSeperator;
            GeneralSettings.PlaybackLogs = Path.Combine(storageRoot, Folders.DirLogs) + Folders.DirSeperator;
            GeneralSettings.UiPath = Path.Combine(storageRoot, Folders.DirHttpRoot) + Folders.DirSeperator;
            GeneralSettings.UpdateTmp = Path.Combine(storageRoot, Folders.DirUpdates) + Folders.DirSeperator;

            // Only channel-specific folders are named after channelIndex, for example a subfolder
            // "2" under the database, playlist and state folders for channel 2. ScenePath is not
            // derived in this method and is created from whatever value GeneralSettings already
            // holds.
            FileSystem.CreateDirectory(GeneralSettings.UiPath);
            FileSystem.CreateDirectory(GeneralSettings.DataPath);
            FileSystem.CreateDirectory(Path.Combine(GeneralSettings.DataPath, channelIndex.ToString()));
            FileSystem.CreateDirectory(Path.Combine(GeneralSettings.DataPath, channelIndex.ToString(), Folders.DirDatabaseCheck));
            FileSystem.CreateDirectory(GeneralSettings.Artwork);
            FileSystem.CreateDirectory(GeneralSettings.DownloadPath);
            FileSystem.CreateDirectory(GeneralSettings.MediaPath);
            FileSystem.CreateDirectory(GeneralSettings.SettingsPath);
            FileSystem.CreateDirectory(GeneralSettings.PlaylistPath);
            FileSystem.CreateDirectory(GeneralSettings.CachePath);
            FileSystem.CreateDirectory(Path.Combine(GeneralSettings.PlaylistPath, channelIndex.ToString()));
            FileSystem.CreateDirectory(GeneralSettings.PlgStatePath);
            FileSystem.CreateDirectory(Path.Combine(GeneralSettings.PlgStatePath, channelIndex.ToString()));
            FileSystem.CreateDirectory(GeneralSettings.PlaybackLogs);
            FileSystem.CreateDirectory(GeneralSettings.ScenePath);
            FileSystem.CreateDirectory(GeneralSettings.UpdateTmp);
        }
        catch (Exception e)
        {
            // A failure part-way leaves later folders uncreated. The exception is only logged, so
            // callers carry on with whatever paths were assigned before the failure.
            LogWriter.WriteLine("CheckStorage " + e.Message, LogMode.Error, SourceThread.System);
        }
    }

    /// <summary>
    /// Validate Player certificate and License for use
    /// </summary>
    /// <returns>Validity as a score of 0 if fine</returns>
    public static int CheckLicense()
    {
        try 
        {
            // Android and iOS skip all checks and report a clean score.
            if (Platform == SupportedPlatforms.Android || Platform == SupportedPlatforms.Ios) return 0;
            int score = 0;
            var result = Certificate.Validate(GeneralSettings.LicenceKey, GeneralSettings.MachineKey, GeneralSettings.ApplicationPath);
            // A missing certificate counts as a pass with score 0, so Start does not disable the
            // licence in that case.
            if (result == Certificate.CertificateCodes.Missing)
            {
                LogWriter.WriteLine("No certificate result missing." + result, LogMode.Warning, SourceThread.System);
                return 0;
            }
            // Each failed check below adds one point, giving a range from 0 to 4. For example, a
            // valid certificate whose MAC differs from the configured one, with the configured MAC
            // absent from the hardware, scores 2. The MAC comparisons ignore case.
            if (result != Certificate.CertificateCodes.Valid)
            {
                LogWriter.WriteLine("Certificate result invalid, disable license key. " + result, LogMode.Warning, SourceThread.System);
                GeneralSettings.LicenceStatus = LicenceStatus.Disabled;
                score++;
            }
            if (!GeneralSettings.MachineKey.ToLower().Equals(Certificate.MacAddress.ToLower()))
            {
                LogWriter.WriteLine("Certificate mac address " + Certificate.MacAddress.ToLower() + " doesn't match configuration file " + GeneralSettings.MachineKey, LogMode.Warning, SourceThread.System);
                score++;
            }
            if (!NetworkDevice.MacAddressExists(GeneralSettings.MachineKey))
            {
                LogWriter.WriteLine("Configuration mac address doesn't exist in hardware.", LogMode.Warning, SourceThread.System);
                score++;
            }
            if (!NetworkDevice.MacAddressExists(Certificate.MacAddress))
            {
                LogWriter.WriteLine("Certificate mac address doesn't exist in hardware.", LogMode.Warning, SourceThread.System);
                score++;
            }
            LogWriter.WriteLine("License score. " + score, LogMode.Warning, SourceThread.System);
            return score;
        }
        catch (Exception e)
        {
            // Any exception during validation returns 0, which Start treats as a valid licence.
            LogWriter.WriteLine("CheckMacAddress " + e.Message, LogMode.Error, SourceThread.System);
            return 0;
        }
    }

    /// <summary>
    /// Initialise Background & Windows
    /// </summary>
    /// <param name="platform"></param>
    /// <param name="overrideApplicationPath"></param>
    public static void Init(SupportedPlatforms platform, string? overrideApplicationPath)
    {
        // A null override becomes an empty string, so later string operations on it do not meet
        // null, and an empty value means "no override".
        overrideApplicationPath ??= "";

        // The first stage sets the shutdown flag, platform, logging and path separator before
        // anything builds paths. CheckStorage depends on DirSeperator already being set here. Any
        // failure in this stage is swallowed silently, and Init carries on with whatever state was
        // reached.
        try
        {
            ModeShutdownApp = false;
            Platform = platform;
            LogWriter.Init(3);
            LogWriter.ExtraLoggingMaxLength = 1048544;
            Folders.DirSeperator = platform == SupportedPlatforms.Windows ? "\\" : "/";
            GeneralSettings = new GeneralSettings(overrideApplicationPath);
            DownloaderSettings = new DownloadSettings(overrideApplicationPath);
            // A non-empty override wins over any path loaded into the settings. The downloader
            // then inherits the general application path whenever its own is empty.
            if (!string.IsNullOrEmpty(overrideApplicationPath))
            { 
                GeneralSettings.ApplicationPath = overrideApplicationPath;
                DownloaderSettings.ApplicationPath = overrideApplicationPath;
            }
            if (string.IsNullOrEmpty(DownloaderSettings.ApplicationPath))
            {
                DownloaderSettings.ApplicationPath = GeneralSettings.ApplicationPath;
            }
            LogWriter.LogLevel = GeneralSettings.LogLevel;
            LogWriter.Enabled = GeneralSettings.LoggingEnabled;
            if (!string.IsNullOrEmpty(GeneralSettings?.ApplicationPath))
            { 
                CheckStorage(1, Platform, GeneralSettings.ApplicationPath);
            }
        }
        catch
        {
        }

        // The licence key file is only consulted when the loaded settings carry no licence key,
        // and only after GeneralSettings exists.
        CheckLicenseKeyFile();

        try
        {
            switch (platform)
            {
                case SupportedPlatforms.Windows:
                    SetDefaultSkin();
                    CurrentApiKey = ApiWindows;
                    // With an empty override, this Logs folder is relative to the working
                    // directory.
                    LogWriter.ExtraLoggingPath = Path.Combine(overrideApplicationPath ?? "./", Folders.DirLogs);
                    LogWriter.ExtraLoggingMaxLength = 2097088;
                    LogWriter.PlayerLogs = new LogFile(5000);
                    break;

                case SupportedPlatforms.Android:
                    CurrentApiKey = ApiAndroid;
                    DownloaderSettings.WebServiceMode = WebClientMode.HttpRequest;
                    DownloaderSettings.DeviceMountedbyOs = true;
                    break;

                case SupportedPlatforms.Test:
                case SupportedPlatforms.Linux:
                case SupportedPlatforms.Browser:
                    CurrentApiKey = ApiLinux;
                    // This default is filled only while the temp path is empty. On Linux,
                    // CheckStorage already sets it to "/tmp/" whenever ApplicationPath is known,
                    // so this default applies there only when there is no application path.
                    if (string.IsNullOrEmpty(DownloaderSettings.ExternalDownloadTempPath))
                    {
                        DownloaderSettings.ExternalDownloadTempPath = Path.Combine(GeneralSettings.ApplicationPath, Folders.DirDownloads) + Folders.DirSeperator;
                        DownloaderSettings.Write();
                    }

                    string logFolder = "/var/log/";
                    LogWriter.ExtraLoggingPath = logFolder;
                    LogWriter.ExtraLoggingFile = Path.Combine(logFolder, FilePlayerLog);
                    LogWriter.WriteLine("Starting Application. " + ApplicationName + " v" + Version, LogMode.Information, SourceThread.System);
                    break;

                case SupportedPlatforms.Ios:
                    CurrentApiKey = ApiIos;
                    // Prefers an existing lower-case root folder. When the correctly-cased folder
                    // also exists alongside it, that folder is deleted. Otherwise it uses the
                    // correctly-cased folder, creating it if neither exists. In each case both
                    // settings objects are rebuilt from the chosen folder.
                    string lowerCaseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Folders.DirDlpRootFolder.ToLower());
                    string correctCaseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Folders.DirDlpRootFolder);

                    if (Directory.Exists(lowerCaseFolder))
                    {
                        LogWriter.WriteLine("Using " + lowerCaseFolder, LogMode.Information, SourceThread.System);
                        GeneralSettings = new GeneralSettings(lowerCaseFolder);
                        GeneralSettings.Read();
                        DownloaderSettings = new DownloadSettings(lowerCaseFolder);
                        DownloaderSettings.Read();
                        if (Directory.Exists(correctCaseFolder))
                        {
                            LogWriter.WriteLine("Delete Folder", LogMode.Information, SourceThread.System);
                            // Remove the bad case dir entirely
                            FileSystem.DeleteDirectory(correctCaseFolder);
                        }
                    }
                    else if (Directory.Exists(correctCaseFolder))
                    {
                        LogWriter.WriteLine("Using " + correctCaseFolder, LogMode.Information, SourceThread.System);
                        GeneralSettings = new GeneralSettings(correctCaseFolder);
                        GeneralSettings.Read();
                        DownloaderSettings = new DownloadSettings(correctCaseFolder);
                        DownloaderSettings.Read();
                    }
                    //No configure files, so creating new setting in correct case 
                    else
                    {
                        LogWriter.WriteLine("Using " + correctCaseFolder, LogMode.Information, SourceThread.System);
                        GeneralSettings = new GeneralSettings(correctCaseFolder);
                        GeneralSettings.Read();
                        DownloaderSettings = new DownloadSettings(correctCaseFolder);
                        DownloaderSettings.Read();
                        FileSystem.CreateDirectory(correctCaseFolder);
                    }

                    // These downloader options are forced on every iOS start, whatever the
                    // settings file holds. Empty disk-space and application paths fall back to the
                    // general application path.
                    DownloaderSettings.ArtworkQuality = ImageQuality.High;

                    DownloaderSettings.WebServiceMode = WebClientMode.HttpRequest;
                    DownloaderSettings.IgnoreCertificates = false;

                    if (string.IsNullOrEmpty(DownloaderSettings.DiskSpaceManagement))
                    {
                        DownloaderSettings.DiskSpaceManagement = GeneralSettings.ApplicationPath;
                    }

                    if (string.IsNullOrEmpty(DownloaderSettings.ApplicationPath))
                    {
                        DownloaderSettings.ApplicationPath = GeneralSettings.ApplicationPath;
                    }

                    break;

                case SupportedPlatforms.Osx:

                    // ApplicationPath is first set to the personal folder only to derive the root
                    // folder. The settings objects are then replaced by instances reading from
                    // that root.
                    CurrentApiKey = ApiIos;
                    GeneralSettings.ApplicationPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string rootFolder = Path.Combine(GeneralSettings.ApplicationPath, Folders.DirDlpRootFolder);
                    if (!Directory.Exists(rootFolder))
                    {
                        FileSystem.CreateDirectory(rootFolder);
                    }
                    GeneralSettings = new GeneralSettings(rootFolder);
                    GeneralSettings.Read();
                    DownloaderSettings = new DownloadSettings(rootFolder);
                    DownloaderSettings.Read();
                    break;

            }

            // This runs again because the platform branches may have replaced the settings objects
            // or their paths, so folders and derived paths follow the final application path.
            if (!string.IsNullOrEmpty(GeneralSettings?.ApplicationPath))
            { 
                CheckStorage(1, Platform, GeneralSettings.ApplicationPath);
            }

            // Index 0 saves both settings files and, only if channels already exist, asks every
            // channel to save as well.
            SaveSettings(0);
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("Init " + e.Message, LogMode.Debug, SourceThread.System);
        }
        finally
        {
            // The finally block hands the platform's key to the downloader even when the platform
            // setup threw. For an unlisted platform, CurrentApiKey keeps its previous value, which
            // starts as an empty string.
            DownloaderSettings.ApiKey = CurrentApiKey;
        }
    }

    /// <summary>
    /// Update the DLP Software by starting the patcher
    /// </summary>
    public static void UpdateSoftware()
    {
        try
        {
            // Only Linux does anything here. The patcher is launched through the shell from a
            // fixed folder after its script file is deleted.
            if (Platform == SupportedPlatforms.Linux)
            {
                FileSystem.DeleteFile(Path.Combine("/ims/patch/", "script"));
                // remove key file to tell patcher new update required
                FileSystem.DeleteFile(Path.Combine("/ims/patch/", GeneralSettings.LicenceKey + ".txt"));

                ProcessStartInfo updateInfo = new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = Path.Combine("/ims/patch/", "DownloadPlayerPatch")
                };

                Process.Start(updateInfo);

            }
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("UpdateSoftware " + e.Message, LogMode.Error, SourceThread.System);
        }
    }

    /// <summary>
    /// Building player properties from started patcher
/// </summary>
/// <param name="playerInfo"></param>
/// <exception cref="Exception"></exception>
    public static void Create(PlayerInfoCore playerInfo)
    {
        // Both arguments are checked first. The copied identity values stay in memory until
        // something such as SaveSettings writes GeneralSettings.
        _ = GeneralSettings ?? throw new Exception("General Settings must be initalised before calling DownloadPlayer.Create");
        _ = playerInfo ?? throw new Exception("PlayerInfo must be initalised and set before passing to DownloadPlayer.Create");
        GeneralSettings.LicenceKey = playerInfo.LicenceKey.ToString();
        GeneralSettings.MachineKey = playerInfo.MacAddress;
        GeneralSettings.SiteName = playerInfo.Sitename;
        GeneralSettings.SiteAddress = playerInfo.Address;
        GeneralSettings.StoreId = playerInfo.StoreCode;
    }

    /// <summary>
    /// Look up the licence key in the licence key file if none is configured
    /// </summary>
    private static void CheckLicenseKeyFile()
    {
        try
        {
            // An existing licence key is never replaced by the key file.
            if (!string.IsNullOrEmpty(GeneralSettings.LicenceKey))
            {
                return;
            }

            var licenseKeyFile = new LicenseKeyFile(GeneralSettings.ApplicationPath);
            string key;

            // When no machine key is configured, the eth0 interface address is used and becomes
            // the MachineKey that the key file is searched by.
            if (string.IsNullOrEmpty(GeneralSettings.MachineKey)) {

                string macAddress = NetworkDevice.GetInterface("eth0");
                if (!string.IsNullOrEmpty(macAddress))
                {
                    LogWriter.WriteLine("CheckLicenseKeyFile using hardware address: " + macAddress, LogMode.Verbose, SourceThread.System);
                    GeneralSettings.MachineKey = macAddress;
                }
            }

            key = licenseKeyFile.CheckLicenseKey(GeneralSettings.MachineKey);
            if (!string.IsNullOrEmpty(key))
            {
                LogWriter.WriteLine("CheckLicenseKeyFile found key.", LogMode.Verbose, SourceThread.System);
                GeneralSettings.LicenceKey = key;
            }
        }
        catch (FileNotFoundException)
        {
            // pass
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("CheckLicenseKeyFile " + e.Message, LogMode.Debug, SourceThread.System);
        }
    }

    /// <summary>
    /// Process the command line arguments passed to singleton
    /// </summary>
    /// <remarks>
    /// As a singleton the arguments can be passed to an exist player at runtime to
    /// change the mode - How wonderful, but requires some cross thread stuff.
    /// </remarks>
    /// <param name="args"></param>
    /// <returns></returns>
    public static bool ProcessArgs(IEnumerable<string> args)
    {
        try
        {
            // Command-line arguments are joined with spaces, and the configured StartupParams are
            // appended, so configured options are handled after those on the command line.
            // Splitting on single spaces can produce empty tokens, which match no option.
            var value = "";
            // paramIndex follows the position in splits so options that take a value (--encrypt
            // and --delay) can read the next token. The value token is then examined as an option
            // on the following pass.
            int paramIndex = 0;
            foreach (var arg in args)
            {
                value += arg + " ";
            }
            value += GeneralSettings.StartupParams;
            var splits = value.Split(' ');

            foreach (var split in splits)
            {
                // Returns true right after a one-shot action (version, test, encrypt, cert) or an
                // exception. It returns false when tokens only set mode flags.
                if (split.Contains(ArgsVersion))
                {
                    Console.WriteLine(Build.Copyright + " v: Assembly : " + Assembly.GetExecutingAssembly().GetName().Version +
                                       "Build    : " + DownloadPlayer.Version + " : " + DownloadPlayer.Platform);
                    return true;
                }
                if (split.ToLower().Trim() == ArgsTest)
                {
                    ConnectionTests();
                    return true;
                }

                if (split.ToLower().Trim() == ArgsWebBrowser)
                {
                    DownloadPlayer.ModeWebDebug = true;
                }
                else
                {
                    if (split.ToLower().Trim() == ArgsEncrypt)
                    {
                        // If no path follows --encrypt, this indexer throws, and the outer catch
                        // logs and returns true.
                        var path = splits[paramIndex + 1]!;
                        Aes.EncryptFolder(path, Torrino.Shared.Common.Security.File.Extension());
                        return true;
                    }
                    if (split.ToLower().Trim() == ArgsPrintCert)
                    {
                        Console.WriteLine(Certificate.Validate(GeneralSettings.LicenceKey, GeneralSettings.MachineKey, GeneralSettings.ApplicationPath));
                        Console.WriteLine("License: " + Certificate.Licence);
                        Console.WriteLine("Machine: " + Certificate.MacAddress);
                        Console.WriteLine("From:    " + Certificate.From);
                        Console.WriteLine("To:      " + Certificate.To);
                        return true;
                    }
                    // The else-if chain sets at most one flag per token. Tokens are matched with
                    // Contains on the original text, with no lower-casing.
                    if (split.Contains(ArgsNoDownloader))
                    {
                        DownloadPlayer.ModeNoDownloader = true;
                    }
                    else if (split.Contains(ArgsNoServer))
                    {
                        DownloadPlayer.ModeNoServer = true;
                    }
                    else if (split.Contains(ArgsMultiInstance))
                    {
                        DownloadPlayer.ModeInstanceCheck = false;
                    }
                    else if (split.Contains(ArgsLogVerbose))
                    {
                        DownloadPlayer.ModeVerboseLogging = true;
                    }
                    else if (split.Contains(ArgsSingleChannel))
                    {
                        DownloadPlayer.ModeSingleChannel = true;
                    }
                    else if (split.Contains(ArgsService))
                    {
                        DownloadPlayer.ModeRunAsService = true;
                    }
                    else if (split.Contains(ArgsWindowsService))
                    {
                        DownloadPlayer.ModeRunAsWindowsService = true;
                    }
                    else if (split.Contains(ArgsNoRemote))
                    {
                        DownloadPlayer.ModeNoRemote = true;
                    }
                    else if (split.Contains(ArgsCompressor))
                    {
                        DownloadPlayer.ModeCompressor = true;
                    }
                    else if (split.Contains(ArgsNoDpiAware))
                    {
                        DownloadPlayer.ModeNoDpiAware = true;
                    }
                    else if (split.Contains(ArgsDelayStartup))
                    {
                        // For example, "--delay 5" sleeps five seconds inside ProcessArgs,
                        // blocking the caller before any later token is handled. A non-numeric or
                        // missing value skips the wait silently, but ModeDelayStartup stays true.
                        DownloadPlayer.ModeDelayStartup = true;
                        try
                        {
                            if (paramIndex + 1 < splits.Length)
                            {
                                int numSeconds = Convert.ToInt32(splits[paramIndex + 1]);
                                for (int i = 0; i < numSeconds; i++)
                                    Thread.Sleep(1000);
                            }
                        }
                        catch
                        {
                            // pass
                        }
                    }
                }
                paramIndex++;
            }
            return false;
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("ProcessArgs() " + e, LogMode.Error, SourceThread.System);
            return true;
        }
    }

    /// <summary>
    /// Run the connection tests with configuration and Downloader to identify issues
    /// </summary>
    private static void ConnectionTests()
    {
        try
        { 
            Console.WriteLine(Build.Copyright + " v: \\nRunning Connection Tests, please wait...");
            // LoadSettings re-reads the existing settings objects here, so the appPath argument
            // does not change which files are read.
            LoadSettings(GeneralSettings.ApplicationPath);
            if (string.IsNullOrEmpty(GeneralSettings.LicenceKey))
            {
                Console.WriteLine("No license key found.");
                return;
            }
            Console.WriteLine("Configuration:\\n" + 
                                "License:        " + GeneralSettings.LicenceKey + "\\n" +
                                "Proxy:          " + DownloaderSettings.ProxyUser + " " + DownloaderSettings.ProxyPassword + " " + DownloaderSettings.ProxyServer + "\\n" +
                                "Web mode:        " + DownloaderSettings.WebServiceMode + "\\n" +
                                "Alternate URL:  " + DownloaderSettings.AlternateUrl + "\\n" +
                                "Certificates:   " + DownloaderSettings.IgnoreCertificates + "\\n");

            // This client uses the shared DownloaderSettings directly, unlike Start, which passes
            // a clone.
            PlayerClient playerClient = new PlayerClient(DownloaderSettings, SourceThread.System);

            try
            {
                // A null zone list makes the foreach throw; the inner catch prints the message and
                // the configuration is still printed afterwards.
                var zones = playerClient.GetPlayerZones(GeneralSettings.LicenceKey);
                foreach (var zone in zones)
                {
                    Console.WriteLine("Id: " + zone.ZoneId);
                    Console.WriteLine("Name: " + zone.ZoneName);
                    Console.WriteLine("Audio: " + zone.HasAudio);
                    Console.WriteLine("Video:" + zone.HasVideo);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Console.WriteLine("Configuration:\\n" +
                              "License:        " + GeneralSettings.LicenceKey + "\\n" +
                              "Proxy:          " + DownloaderSettings.ProxyUser + " " + DownloaderSettings.ProxyPassword + " " + DownloaderSettings.ProxyServer + "\\n" +
                              "Webmode:        " + DownloaderSettings.WebServiceMode + "\\n" +
                              "Alternate URL:  " + DownloaderSettings.AlternateUrl + "\\n" +
                              "Certificates:   " + DownloaderSettings.IgnoreCertificates + "\\n");
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// Start the player - which opens up the system console browser if multiple media channels are installed
    /// (or occupied IP address)
    /// </summary>
    /// <returns>True if application already started</returns>
    public static bool IsPlayerRunning()
    {
        try
        {
            // The single-instance check is skipped when --multiple-instance cleared
            // ModeInstanceCheck.
            if (DownloadPlayer.ModeInstanceCheck)
            {
                // Ensure singleton
                if (!ProcessUtils.IsOneInstance())
                {
                    // When another instance exists, this one opens the local web UI and reports
                    // true. An exception during the check reports false, so the caller proceeds as
                    // the only instance.
                    LogWriter.WriteLine("The DownloadPlayer.exe is already running on this machine.", LogMode.Information, SourceThread.System);
                    // and start the default browser if still in use.
                    OpenDefaultBrowser();
                    return true;
                }
            }
            return false;
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("OpenDefaultBrowser() " + e, LogMode.Error, SourceThread.System);
            return false;
        }
    }

    public static void OpenDefaultBrowser()
    {
        try
        {
            if (Platform == SupportedPlatforms.Linux) return;
            string ip = GeneralSettings.HttpIp;
            string port = "";
            port = GeneralSettings.HttpPort;
            if (Directory.Exists(GeneralSettings.ApplicationPath + "\\electron"))
            {
                // This path joins "electron" directly to ApplicationPath, so it relies on the
                // trailing separator that CheckStorage leaves on that path.
                string appPath = GeneralSettings.ApplicationPath + "electron\\dist\\electron.exe";
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Normal,
                    FileName = appPath,
                    Arguments = "http://" + ip + ":" + port
                };
                process.StartInfo = startInfo;
                process.Start();
            }
            else
            {
                // Open our default browser
                Process.Start("http://" + ip + ":" + port);
            }
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("OpenDefaultBrowser() " + e, LogMode.Error, SourceThread.System);
        }
    }

    public static void StopWatchDog()
    {
        try
        {
            // Only a watchdog started by StartWatchDog is held in WatchDog. One that was already
            // running when StartWatchDog was called is not tracked and is left alone.
            WatchDog?.Kill();
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("StopWatchDog " + e.Message, LogMode.Error, SourceThread.Player);
        }
    }

    public static void StartWatchDog()
    {
        try
        {
            // Any process with the watchdog name means nothing is started. The executable is
            // looked up relative to the current working directory.
            Process[] processes = ProcessUtils.GetProcessesByName("DownloadPlayer.WatchDog");
            if (processes.Length > 0) return;
            // Start Watch Dog is essential for core service player and requires a restart function.
            if (File.Exists("DownloadPlayer.WatchDog.exe"))
            {
                LogWriter.WriteLine("WatchDog found, starting...", LogMode.Information, SourceThread.Player);
                WatchDog = Process.Start("DownloadPlayer.WatchDog.exe");
            }
        }
        catch (Exception e)
        {
            LogWriter.WriteLine("StartWatchDog " + e.Message, LogMode.Error, SourceThread.Player);
        }
    }

    public static void SetDefaultSkin()
    {
        // Builds a new skin on every call and replaces any previous one. Colours are passed as
        // four byte components, in the order shown by the hex comments on the first entries.
        Skin =
        new PlayerSkin()
        {
            ImageSeed = "0",

            ButtonBackgroundColor1 = new SkinColor(38, 43, 56, 255), //#262b38ff - DARK BLUE
            ButtonBackgroundColor2 = new SkinColor(0, 0, 0, 255),

            ButtonForegroundColor1 = new SkinColor(255, 255, 255, 255), //#fff
            ButtonForegroundColor2 = new SkinColor(255, 255, 255, 255),

            BackgroundColor1 = new SkinColor(38, 43, 56, 255), // #262b38ff - DARK BLUE
            BackgroundControlColor1 = new SkinColor(42, 42, 42, 255),
            
            HighlightColor1 = new SkinColor(51, 211, 250, 255), // LIGHT BLUE #33d3fa

            FontHeading1 = "Segoe UI",
            FontTitle1 = "Segoe UI",
            FontBody1 = "Segoe UI",
            FontButton1 = "Segoe UI",

            TextColor1 = new SkinColor(255, 255, 255, 255), //#fff;
            TextColor2 = new SkinColor(51, 211, 250, 255), // LIGHT BLUE #33d3fa
            TextColor3 = new SkinColor(250, 250, 250, 250),
            TextColor4 = new SkinColor(250, 250, 250, 250),
            TextColor5 = new SkinColor(220, 0, 0, 0),
            
            TextShadow1 = new SkinColor(0, 0, 0, 255),

            OverlayTransparent1 = new SkinColor(14, 14, 14, 120)
        };
    }
}
