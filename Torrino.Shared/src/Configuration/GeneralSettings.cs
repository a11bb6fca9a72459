/*
 * Loads and saves the player's general settings in a sectioned text file, config/General.conf,
 * under the application root, and exposes them as properties inherited from GeneralConfiguration.
 * The constructor stores the root and calls Read, which creates the folder and a seed file when
 * needed and then loads each key with a default. Write saves every property back under the same
 * keys and then passes LogLevel on to LogWriter. Read and Write share one lock, and both return at
 * once while the root is empty. The three WebSocket values go through Des with File.Token() in
 * both directions, ToString renders a readable list, and the static AttributeMap links
 * ConfigurationAttribute keys to property names.
 */
using System;
using System.Collections;
using System.Text;

using Torrino.Shared.Device;
using Torrino.Shared.Encryption;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Drawing;
using Torrino.Shared.Web;

using static Torrino.Shared.Common.Security;
using Torrino.Shared.Common;

namespace Torrino.Shared.Configuration
{

    /// <summary>
    /// Class for General Settings
    /// </summary>
    public class GeneralSettings : GeneralConfiguration
    {
        /// <summary>
        /// Root folder for the settings file; Read and Write both return without doing anything
        /// while this is null or empty.
        /// </summary>
        private string _appPath;

        /// <summary>
        /// File name for the settings
        /// </summary>
        /// <param name="appRootPath">Apps root folder</param>
        /// <returns>File Name with path</returns>
        private static string FileName(string appRootPath)
        {
            // For example, a root of "/opt/player" gives "/opt/player/config/General.conf" with
            // Path.Combine on Unix; Read and Write both locate the file through this method.
            return System.IO.Path.Combine(appRootPath, "config", "General.conf");
        }

        /// <summary>
        /// Taken by Read and Write so the two never run at the same time on one instance.
        /// </summary>
        private readonly object _readWriteLock = new object();

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="appPath"></param>
        public GeneralSettings(string appPath)
        {
            // The path must be set before Read, because Read returns early on an empty path and
            // leaves the inherited properties at their initial values.
            _appPath = appPath;
            Read();
        }

        public void UpdateAppPath(String appPath)
        {
            // Only replaces the stored root; it neither reads nor writes. ApplicationPath, and so
            // every folder path below, keeps the old root until Read runs again, while the next
            // Write already targets the new location.
            _appPath = appPath;
        }

        /// <summary>
        /// Path to the web folder
        /// </summary>
        public string WebPath
        {
            // Built from ApplicationPath, which is assigned in Read, not from _appPath. The
            // trailing separator lets callers append a file name directly; the other folder paths
            // below follow the same pattern.
            get { return System.IO.Path.Combine(ApplicationPath, Folders.DirWeb) + Folders.DirSeperator; }
        }

        /// <summary>
        /// Path to skins folder
        /// </summary>
        public string SkinPath
        {
            // Same pattern as WebPath, under the skins folder.
            get { return System.IO.Path.Combine(ApplicationPath, Folders.DirSkins) + Folders.DirSeperator; }
        }

        /// <summary>
        /// Licence Path
        /// </summary>
        public string LicensePath
        {
            get { return System.IO.Path.Combine(ApplicationPath, Folders.DirLicense) + Folders.DirSeperator; }
        }

        /// <summary>
        /// Scene Path
        /// </summary>
        public string ScenePath
        {
            // Same pattern as WebPath, under the scenes folder.
            get { return System.IO.Path.Combine(ApplicationPath, Folders.DirScenes) + Folders.DirSeperator; }
        }

        /// <summary>
        /// Artwork Path
        /// </summary>
        public string ArtworkPath
        {
            get { return System.IO.Path.Combine(ApplicationPath, Folders.DirArtwork) + Folders.DirSeperator; }
        }

        /// <summary>
        /// Read, Write and ToString never touch this, so it lives in memory only.
        /// </summary>
        public string HelpPageUrl
        {
            get; set;
        }

        /// <summary>
        /// Like HelpPageUrl, this is neither loaded from nor saved to the settings file.
        /// </summary>
        public string MenuPinCode
        {
            get;
            set;
        }

        /// <summary>
        /// Updates the settings taken over from the given configuration and saves them
        /// </summary>
        /// <param name="configuration"></param>
        public void Update(GeneralConfiguration configuration)
        {
            // Only these six values are copied from the argument; all other properties keep their
            // current values.
            LogLevel = configuration.LogLevel;
            HttpdAuthorisationNumber = configuration.HttpdAuthorisationNumber;
            SyncPlaylists = configuration.SyncPlaylists;
            StartOnBoot = configuration.StartOnBoot;
            StartupInFullscreen = configuration.StartupInFullscreen;

            RunPlayerAsWindowsService = configuration.RunPlayerAsWindowsService;

            // Saves the whole current state, not just the copied fields, and also applies LogLevel
            // to LogWriter.
            Write();
        }
        
        /// <summary>
        /// Syncs the three WebSocket properties with the connection and reports whether any of them
        /// changed. It does not save, so a caller that wants the change on disk must call Write
        /// when this returns true.
        /// </summary>
        public bool Update(WebSocketConnection webSocketConnection)
        {
            bool changed = false;

            // A null connection clears each non-empty value. For example, with a hub of "h" and an
            // empty primary, only the hub is reset and the method returns true.
            if (webSocketConnection == null)
            {
                //clear

                if (!String.IsNullOrEmpty(WebSocketHub))
                {
                    WebSocketHub = "";
                    changed = true;
                }
                if (!String.IsNullOrEmpty(WebSocketPrimary))
                {
                    WebSocketPrimary = "";
                    changed = true;
                }
                if (!String.IsNullOrEmpty(WebSocketSecondary))
                {
                    WebSocketSecondary = "";
                    changed = true;
                }

                return changed;
            }

            // String != compares values ordinally, and null and "" count as different, so a null
            // HubName replacing "" still reports a change.
            if (WebSocketHub != webSocketConnection.HubName)
            {
                WebSocketHub = webSocketConnection.HubName;
                changed = true;
            }
            if (WebSocketPrimary != webSocketConnection.PrimaryConnection)
            {
                WebSocketPrimary = webSocketConnection.PrimaryConnection;
                changed = true;
            }
            if (WebSocketSecondary != webSocketConnection.SecondaryConnection)
            {
                WebSocketSecondary = webSocketConnection.SecondaryConnection;
                changed = true;
            }

            // False means all three values already matched and nothing was assigned.
            return changed;

        }


        /// <summary>
        /// Reads the general settings from the config file
        /// </summary>
        public void Read()
        {
            // Same lock as Write, so a save cannot interleave with this load.
            lock (_readWriteLock)
            {
                try
                {
                    // With no root there is nowhere to read from, so the properties stay as they
                    // are.
                    if (String.IsNullOrEmpty(_appPath)) return;

                    // Makes sure the config folder exists, removes a zero-length settings file,
                    // writes a fresh file holding only the section header when none exists, and
                    // then opens that section. An empty file is therefore replaced rather than
                    // read as if it had no keys.
                    string fullPath = System.IO.Path.Combine(_appPath, "config");
                    // Check if the directory exists
                    if (!System.IO.Directory.Exists(fullPath))
                    {
                        // If not create it
                        System.IO.Directory.CreateDirectory(fullPath);
                    }

                    // Get the file name
                    string file = FileName(_appPath);

                    // Delete if the file is 0k length, its probably corrupted
                    FileSystem.DeleteIf0KFile(file);

                    // Check if the file exsits already
                    if (!System.IO.File.Exists(file))
                    {
                        // If not make a new generic one
                        using (var sw = new System.IO.StreamWriter(file, false, System.Text.Encoding.Unicode))
                        {
                            // Write the string directly, it will get stored as unicode
                            sw.WriteLine("[" + Setting.SectionSetting + "]");
                        }
                    }

                    // Create the config file
                    var configFile = new ConfigFile(file, Setting.SectionSetting);

                    //Set all the settings according to the defaults or the settings in the file
                    LicenceKey = Convert.ToString(configFile.Get("LICENCEKEY", ""));
                    // Convert.ToBoolean and Convert.ToInt32 throw FormatException on text they
                    // cannot parse, so one malformed value jumps to the outer catch and leaves
                    // every later property unread.
                    MachineKey = Convert.ToString(configFile.Get("MACHINEKEY", ""));
                    // Taken from the constructor argument rather than from the file, so the
                    // STORAGEROOT key that Write saves is never read back.
                    ApplicationPath = _appPath;
                    LoggingEnabled = Convert.ToBoolean(configFile.Get("LOGGING", "True"));
                    // Default level 3 when the key is absent.
                    LogLevel = Convert.ToInt32(configFile.Get("LOGLEVEL", "3"));
                    StartupParams = Convert.ToString(configFile.Get("STARTUPPARAMS", ""));
                    Password = Convert.ToString(configFile.Get("PASSWORD", ""));
                    HttpIp = Convert.ToString(configFile.Get("HTTPDIP", "127.0.0.1"));
                    HttpDomain = Convert.ToString(configFile.Get("HTTPDOMAIN", ""));
                    HttpPort = Convert.ToString(configFile.Get("HTTPDPORT", "8080"));
                    HttpdAutoStart = Convert.ToBoolean(configFile.Get("HTTPDENABLED", "False"));
                    HttpdAuthorisationNumber = Convert.ToString(configFile.Get("HTTPDAUTHCODE", "1234567890"));
                    AutoConfigureSound = Convert.ToBoolean(configFile.Get("AUTOCONFIGURE", "True"));
                    CheckInStatusPerTrack = Convert.ToBoolean(configFile.Get("CHECKINPERTRACK", "False"));
                    // 900.ToString() yields "900", so the check-in interval defaults to 900.
                    CheckStatusInSeconds = Convert.ToInt32(configFile.Get("CHECKINSECONDS", 900.ToString()));
                    // Parsing ignores case, so "created" matches Created. An unknown name throws
                    // ArgumentException and aborts the rest of Read, unlike Branding below, which
                    // has its own fallback.
                    LicenceStatus = (LicenceStatus)Enum.Parse(typeof(LicenceStatus), Convert.ToString(configFile.Get("STATUS", LicenceStatus.Created.ToString())), true);
                    SiteName = Convert.ToString(configFile.Get("SITENAME", ""));
                    SiteAddress = Convert.ToString(configFile.Get("SITEADDRESS", ""));
                    CachePath = Convert.ToString(configFile.Get("DOWNLOADCACHE", ""));
                    SyncPlaylists = Convert.ToBoolean(configFile.Get("SYNCPLAYLISTS", "False"));
                    UserKioskMode = Convert.ToBoolean(configFile.Get("KIOSKMODE", "False"));
                    WebKioskMode = Convert.ToBoolean(configFile.Get("KIOSKWEBMODE", "False"));
                    WebKioskTimeOut = Convert.ToInt32(configFile.Get("KIOSKWEBTIMEOUT", "42"));
                    EncryptionEnabled = Convert.ToBoolean(configFile.Get("ENCRYPT", "False"));
                    RebootOptionShutdown = Convert.ToBoolean(Convert.ToString(configFile.Get("REBOOTOPTIONSHUTDOWN", "False")));
                    // Here the default is the int 60 rather than a string; Convert.ToInt32 accepts
                    // either.
                    InhibbitCheckin = Convert.ToInt32(configFile.Get("INHIBITCHECKINSECONDS", 60));
                    StartupInFullscreen = Convert.ToBoolean(configFile.Get("STARTUPINFULLSCREEN", "False"));
                    RunPlayerAsWindowsService = Convert.ToBoolean(configFile.Get("RUNPLAYERASWINDOWSSERVICE", "False"));
                    StoreId = Convert.ToString(configFile.Get("STOREID", ""));
                    DaysOfflineAllowed = Convert.ToInt32(configFile.Get("OFFLINE", 90.ToString()));

                    // The stored values are read raw first; the file holds them as produced by
                    // Des.EncryptText in Write.
                    var webSocketHub = Convert.ToString(configFile.Get("WEBSOCKETHUB", ""));
                    var webSocketPrimary = Convert.ToString(configFile.Get("WEBSOCKETPRIMARY", ""));
                    var webSocketSecondary = Convert.ToString(configFile.Get("WEBSOCKETSECONDARY", ""));

                    // Uses the same Des and File.Token() pair as Write, so the properties hold the
                    // values as they were before Write stored them.
                    WebSocketHub = Des.DecryptText(webSocketHub, File.Token());
                    WebSocketPrimary = Des.DecryptText(webSocketPrimary, File.Token());
                    WebSocketSecondary = Des.DecryptText(webSocketSecondary, File.Token());

                    ShowLockScreenDateTime = Convert.ToBoolean(configFile.Get("LOCKSCREENSHOWTIME", "False"));
                    ShowPlayerOnLockScreen = Convert.ToBoolean(configFile.Get("LOCKSCREENSHOWPLAYER", "False"));

                    // Has its own empty catch, so a failure here leaves RebootTime unchanged and
                    // loading continues.
                    try
                    {
                        RebootTime = Convert.ToString(configFile.Get("DAILYREBOOT", "00:00:00"));
                    }
                    catch
                    { }
                    // An unrecognised branding name falls back to Torrino instead of ending the
                    // load.
                    try
                    {
                        Branding = (Branding)Enum.Parse(typeof(Branding), Convert.ToString(configFile.Get("BRANDING", Branding.Torrino.ToString())), true);
                    }
                    catch (Exception)
                    {
                        Branding = Branding.Torrino;
                    }

                }
                catch (Exception ex)
                {
                    // The error is logged at level 0 and not rethrown, so the constructor never
                    // fails from here. Properties set before the failure keep their new values,
                    // and later ones keep their old ones.
                    LogWriter.WriteLine(0, "General Settings Read " + ex, LogMode.Error, SourceThread.Player);
                }
            }
        }

        /// <summary>
        /// Writes the general settings to the config file
        /// </summary>
        public void Write()
        {
            // Same lock as Read.
            lock (_readWriteLock)
            {
                // Before any keys are saved: return while there is no root, create the config
                // folder when needed, and write a new file with a comment line and the section
                // header when none exists.
                try
                {
                    //Bail early if we are not startup yet
                    if (String.IsNullOrEmpty(_appPath)) return;

                    //Check if we have a folder already
                    if (!System.IO.Directory.Exists(_appPath + Folders.DirSeperator + "config"))
                    {
                        //If not make it
                        System.IO.Directory.CreateDirectory(_appPath + Folders.DirSeperator + "config");
                    }

                    // Get the settings file name
                    string file = FileName(_appPath);

                    // Check if the file already exists
                    if (!System.IO.File.Exists(file))
                    {
                        // If no make a new one
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(file))
                        {
                            // Write a generic first line
                            sw.WriteLine(";New File Started " + DateTime.Now.ToString());
                            sw.WriteLine("[" + Setting.SectionSetting + "]");
                        }
                    }

                    // Create the config file
                    var configFile = new ConfigFile(file, Setting.SectionSetting);

                    //Set all the settings and write the file
                    configFile.Set("LICENCEKEY", LicenceKey);
                    // Keys mirror the ones Read uses; configFile.Write further down stores them to
                    // disk in one call.
                    configFile.Set("MACHINEKEY", MachineKey);
                    configFile.Set("STOREID", StoreId);
                    // Saved for reference only; Read takes ApplicationPath from _appPath.
                    configFile.Set("STORAGEROOT", ApplicationPath);
                    configFile.Set("LOGGING", LoggingEnabled.ToString());
                    configFile.Set("LOGLEVEL", LogLevel.ToString());
                    configFile.Set("STARTUPPARAMS", StartupParams);
                    configFile.Set("PASSWORD", Password);
                    configFile.Set("HTTPDIP", HttpIp);
                    configFile.Set("HTTPDOMAIN", HttpDomain);
                    configFile.Set("HTTPDPORT", HttpPort);
                    configFile.Set("HTTPDENABLED", HttpdAutoStart.ToString());
                    configFile.Set("HTTPDAUTHCODE", HttpdAuthorisationNumber);
                    configFile.Set("AUTOCONFIGURE", AutoConfigureSound.ToString());
                    configFile.Set("CHECKINPERTRACK", CheckInStatusPerTrack.ToString());
                    configFile.Set("CHECKINSECONDS", CheckStatusInSeconds.ToString());
                    // Saved under INHIBITCHECKINSECONDS, the key Read loads InhibbitCheckin from.
                    configFile.Set("INHIBITCHECKINSECONDS", InhibbitCheckin.ToString());
                    configFile.Set("SITENAME", SiteName);
                    configFile.Set("SITEADDRESS", SiteAddress);
                    configFile.Set("DOWNLOADCACHE", CachePath);
                    configFile.Set("SYNCPLAYLISTS", SyncPlaylists.ToString());
                    configFile.Set("BRANDING", Branding.ToString());
                    configFile.Set("DAILYREBOOT", RebootTime);
                    configFile.Set("REBOOTOPTIONSHUTDOWN", (RebootOptionShutdown).ToString());
                    configFile.Set("KIOSKMODE", UserKioskMode.ToString());
                    configFile.Set("KIOSKWEBMODE", WebKioskMode.ToString());
                    configFile.Set("KIOSKWEBTIMEOUT", WebKioskTimeOut.ToString());
                    configFile.Set("ENCRYPT", EncryptionEnabled.ToString());
                    configFile.Set("STARTUPINFULLSCREEN", StartupInFullscreen.ToString());
                    configFile.Set("RUNPLAYERASWINDOWSSERVICE", RunPlayerAsWindowsService.ToString());
                    configFile.Set("OFFLINE", DaysOfflineAllowed.ToString());

                    // Passed through Des.EncryptText with File.Token(), which Read reverses with
                    // DecryptText.
                    configFile.Set("WEBSOCKETHUB", Des.EncryptText(WebSocketHub, File.Token()));
                    configFile.Set("WEBSOCKETPRIMARY",Des.EncryptText(WebSocketPrimary, File.Token()));
                    configFile.Set("WEBSOCKETSECONDARY", Des.EncryptText(WebSocketSecondary, File.Token()));

                    configFile.Set("LOCKSCREENSHOWPLAYER", ShowPlayerOnLockScreen.ToString());
                    configFile.Set("LOCKSCREENSHOWTIME", ShowLockScreenDateTime.ToString());

                    // Nothing reaches the file before this call, so an exception while setting
                    // keys leaves the saved file as it was.
                    configFile.Write(file);


                    // Passes the saved level on to the logger; the check skips the assignment when
                    // the level is already the same.
                    if (LogWriter.LogLevel != LogLevel)
                    {
                        LogWriter.LogLevel = LogLevel;
                    }
                }
                catch (Exception ex)
                {
                    // Logged and not rethrown, so callers such as Update(GeneralConfiguration)
                    // cannot tell that the save failed.
                    LogWriter.WriteLine(0, "General Settings Write " + ex, LogMode.Error, SourceThread.Player);
                }
            }
        }

        /// <summary>
        /// For writing the General Settings as a string
        /// </summary>
        /// <returns>General Settings as a string</returns>
        public string ToString()
        {
            // Builds one formatted line per setting through SettingFormatter. It does not take the
            // read/write lock.
            var returnMe = new StringBuilder();

            try
            {
                // The labels come from ConfigurationAttribute values and are not the file keys;
                // MachineKey, for instance, is listed under Macaddress.
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Licence, LicenceKey));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Macaddress, MachineKey));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.StoreId, StoreId));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Storageroot, ApplicationPath));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Logging, LoggingEnabled.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.LogLevel, LogLevel.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Startupparams, StartupParams));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Password, Password));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Remoteip, HttpIp));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.RemoteDomain, HttpDomain));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Remoteport, HttpPort));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Remotecode, HttpdAuthorisationNumber));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Remoteenabled, HttpdAutoStart.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Autoconfiguresound, AutoConfigureSound.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Checkinstatuspertrack, CheckInStatusPerTrack.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Checkinseconds, CheckStatusInSeconds.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Name, SiteName));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Address, SiteAddress));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.CachePath, CachePath));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Syncplaylists, SyncPlaylists.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Reboot,RebootTime));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.RebootOptionShutdown,RebootOptionShutdown.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Branding, Branding.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Kioskmode, UserKioskMode.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Webkioskmode, WebKioskMode.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Webkiosktimeout, WebKioskTimeOut.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Encryptionenabled, EncryptionEnabled.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.InhibitCheckin,InhibbitCheckin.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.DaysOfflineAllowed, DaysOfflineAllowed.ToString()));
                // If any WebSocket value is null, .ToString() throws NullReferenceException. The
                // catch below logs it, and the result holds only the lines built before that
                // point.
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.WebSocketHub, WebSocketHub.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.WebSocketPrimary, WebSocketPrimary.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.WebSocketSecondary, WebSocketSecondary.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.LockScreenShowTime, ShowLockScreenDateTime.ToString()));
                returnMe.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.LockScreenShowPlayer, ShowPlayerOnLockScreen.ToString()));
            }
            catch (Exception ex)
            {
                // The error is logged rather than thrown, so a partial string is returned instead
                // of an exception.
                LogWriter.WriteLine(0, "General Settings ToString " + ex, LogMode.Error, SourceThread.Player);
            }

            // Each AppendLine ends its entry with a newline, so the result also ends with one.
            return returnMe.ToString();
        }

        /// <summary>
        /// Create a list of all the different settings available to the Player
        /// </summary>
        public static readonly Hashtable AttributeMap = new Hashtable()
		{
			{ ConfigurationAttribute.Encryptionenabled, "EncryptionEnabled"},
			{ ConfigurationAttribute.Branding , "Branding"},
			{ ConfigurationAttribute.Pincode , "PinCode"}, 
			{ ConfigurationAttribute.Statuscheckin, "CheckStatusInSeconds"},
			{ ConfigurationAttribute.Checkinseconds, "CheckStatusInSeconds" },
			{ ConfigurationAttribute.InhibitCheckin, "InhibbitCheckin" },
			{ ConfigurationAttribute.Checkinstatuspertrack, "CheckInStatusPerTrack" },
			{ ConfigurationAttribute.Reboot, "RebootTime" },
			{ ConfigurationAttribute.RebootOptionShutdown, "RebootOptionShutdown" },
			{ ConfigurationAttribute.Syncplaylists, "SyncPlaylists" },
			{ ConfigurationAttribute.Remotecode, "HttpdAuthorisationNumber" },
			{ ConfigurationAttribute.Remoteip, "HttpIp" },
			{ ConfigurationAttribute.RemoteDomain, "HttpDomain" },
			{ ConfigurationAttribute.Remoteport, "HttpPort" },
			{ ConfigurationAttribute.Remoteenabled, "HttpdAutoStart" },
			{ ConfigurationAttribute.Kioskmode, "UserKioskMode" },
			{ ConfigurationAttribute.Webkioskmode, "WebKioskMode" },
			{ ConfigurationAttribute.Webkiosktimeout, "WebKioskTimeOut"},
			{ ConfigurationAttribute.LogLevel, "LogLevel"},
			{ ConfigurationAttribute.Logging, "LoggingEnabled"},
			{ ConfigurationAttribute.Name, "SiteName"},
			{ ConfigurationAttribute.Address, "SiteAddress"},
			{ ConfigurationAttribute.StoreId, "StoreId"},
            { ConfigurationAttribute.DaysOfflineAllowed, "DaysOfflineAllowed" },
            { ConfigurationAttribute.WebSocketHub, "WebSocketHub" },
            { ConfigurationAttribute.WebSocketPrimary, "WebSocketPrimary" },
            { ConfigurationAttribute.WebSocketSecondary, "WebSocketSecondary" },
            { ConfigurationAttribute.LockScreenShowPlayer, "ShowPlayerOnLockScreen" },
            { ConfigurationAttribute.LockScreenShowTime, "ShowLockScreenDateTime"}
        };
    }
}
