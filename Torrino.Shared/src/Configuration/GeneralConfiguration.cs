/*
 * Holds general player settings as settable properties: paths, start-up, lock screen, licensing,
 * HTTP server, logging and web socket endpoints. The constructor assigns defaults to some of them.
 * Property initializers run before the constructor body, so the constructor's value wins wherever
 * both exist. Properties it leaves alone, such as the data and media paths, Branding or
 * DaysOfflineAllowed, start as null, false or zero.
 */
using Torrino.Shared.Models.Drawing;
using Torrino.Shared.Web;

namespace Torrino.Shared.Configuration
{
    public class GeneralConfiguration
    {
        /// <summary>
        /// This is a compile-time constant, so other assemblies keep the value they were built with
        /// until they are recompiled.
        /// </summary>
        public const int DefaultValidDaysOffline = 90;

        public GeneralConfiguration()
        {
            Password = "";
            LicenceKey = "";
            MachineKey = "";
            HttpIp = "";
            HttpPort = "8080";
            HttpdAuthorisationNumber = "1234567890";
            HttpdAutoStart = false;
            AutoConfigureSound = false;
            CheckInStatusPerTrack = false;
            StartupParams = "";

            // 15 * 60 gives 900 seconds, replacing the initializer's 0.
            CheckStatusInSeconds = 15 * 60;
            LicenceStatus = LicenceStatus.Created;
            LockScreenTimeOut = 180;
            SiteName = "";
            SiteAddress = "";
            LockScreenEnabled = true;
            ApplicationPath = "";
            PinCode = "";
            ShowPlayerOnLockScreen = true;
            ShowLockScreenDateTime = true;
            UserKioskMode = false;
            CachePath = "";
            StartOnBoot = true;
            StartupInFullscreen = false;
            SyncPlaylists = false;
            // Overrides the LogLevel initializer of 0, so a new instance reports 3.
            LogLevel = 3;
            InhibbitCheckin = 0;
            RunPlayerAsWindowsService = false;
            WebSocketHub = "";
            WebSocketPrimary = "";
            WebSocketSecondary = "";
        }


        /// <summary>
        /// The constructor does not touch this, so it stays true unless it is set later.
        /// </summary>
        public bool LoggingEnabled { get; set; } = true;
        public Branding Branding { get; set; }
        /// <summary>
        /// ApplicationPath and CachePath get an empty string from the constructor, but the other
        /// path properties here start as null.
        /// </summary>
        public string SettingsPath { get; set; }
        public string DataPath { get; set; }
        public string Artwork { get; set; }
        public string DownloadPath { get; set; }
        public string ApplicationPath { get; set; }
        public string MediaPath { get; set; }
        public string PlaylistPath { get; set; }
        public bool UserKioskMode { get; set; }
        public bool WebKioskMode { get; set; }

        /// <summary>
        /// The constructor does not set this, so it starts at 0.
        /// </summary>
        public int WebKioskTimeOut { get; set; }

        public string CachePath { get; set; }

        public string PlgStatePath { get; set; }

        //playback log storage
        public string PlaybackLogs { get; set; }

        public string UiPath { get; set; }
        public string UpdateTmp { get; set; }
        public bool FirstStartup { get; set; }
        public bool StartOnBoot { get; set; } 
        public bool StartupInFullscreen { get; set; }
        public bool RunPlayerAsWindowsService { get; set; } 

        public int PowerState { get; set; }
        public int StorageState { get; set; }
        public bool ShowLockScreenDateTime { get; set; }
        public bool ShowPlayerOnLockScreen { get; set; }
        public bool ShowLockScreen { get; set; }
        public string RebootTime { get; set; }
        public bool RebootOptionShutdown { get; set; }
        public string PinCode { get; set; }
        public string SiteName { get; set; }
        public string SiteAddress { get; set; }
        public int LockScreenTimeOut { get; set; }
        public bool LockScreenEnabled { get; set; }
        public LicenceStatus LicenceStatus { get; set; }
        /// <summary>
        /// Every initializer from here to SyncPlaylists is overwritten by the constructor, so
        /// changing a default only here has no effect. HttpPort, for instance, ends as "8080", not
        /// empty.
        /// </summary>
        public string Password { get; set; } = "";
        public bool MinimiseOnStartup { get; set; }
        public string LicenceKey { get; set; } = "";
        public string MachineKey { get; set; } = "";
        public string HttpIp { get; set; } = "";
        public string HttpDomain { get; set; }
        public string HttpPort { get; set; } = "";
        public string HttpdAuthorisationNumber { get; set; } = "";
        public bool HttpdAutoStart { get; set; } = false;
        public bool AutoConfigureSound { get; set; } = false;
        public bool CheckInStatusPerTrack { get; set; } = false;
        public string StartupParams { get; set; } = "";
        public int LogLevel { get; set; } = 0;
        public int CheckStatusInSeconds { get; set; } = 0;
        public bool SyncPlaylists { get; set; } = false;
        public bool EncryptionEnabled { get; set; }
        public int InhibbitCheckin { get; set; }
        public string StoreId { get; set; }
        /// <summary>
        /// Starts at 0; DefaultValidDaysOffline is not applied to it here.
        /// </summary>
        public int DaysOfflineAllowed { get; set; }

        public string WebSocketPrimary { get; set; }
        public string WebSocketSecondary { get; set; }
        public string WebSocketHub { get; set; } 
    }
}
