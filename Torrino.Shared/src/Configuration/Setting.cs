/*
 * Gathers in one static class the configuration file base names, the key strings stored in those
 * files, and a few default values. The keys are plain strings; nothing here ties them to a file.
 * When they are passed to ConfigFile.Get or Set, they must match stored keys exactly, because that
 * comparison is case-sensitive. Nearly every member is const, so its value is copied into each
 * assembly that uses it at compile time, and changing one means rebuilding those assemblies.
 * SectionSetting and DefaultDateTime are static fields instead and can change at run time.
 */
using System;

namespace Torrino.Shared.Configuration
{
    /// <summary>
    /// Holds only values; nothing in the class reads or writes a file.
    /// </summary>
    public static class Setting
    {
        // Config Filenames
        public const string FileGeneral = "General";
        /// <summary>
        /// Base names carry no extension or folder. Extension and DirConfiguration hold those
        /// parts, and nothing here joins them.
        /// </summary>
        public const string FileDevices = "Devices";
        public const string FileChannel = "Channel";
        public const string FileDownload = "Download";

        // Config Settings
        public const string Extension = ".conf";
        /// <summary>
        /// A bare folder name with no separators, so on its own it is a relative path.
        /// </summary>
        public const string DirConfiguration = "config";

        /// <summary>
        /// Written as the section header, so "TORRINO" becomes "[TORRINO]". It is static rather
        /// than const, so it can be changed at run time and is not baked into other assemblies.
        /// </summary>
        public static string SectionSetting = "TORRINO";

        /// <summary>
        /// Keys are upper case, and ConfigFile.Read keeps a key's case as written, so a file with
        /// lower-case keys would not match these.
        /// </summary>
        public const string StorageMountPoint = "DISKMOUNTPOINT";
        public const string UpdateDevice = "DEVICEFORUPDATES";
        public const string UpdateFileSystem = "DEVICEFORUPDATEFS";
        public const string UpdateMountPoint = "DEVICEFORUPDATEMOUNTPOINT";
        public const string UpdateMountedOs = "DEVICEMOUNTEDBYOS";
        public const string DownloadApp = "DOWNLOADAPP";
        public const string DownloadAppArgs = "DOWNLOADARGS";
        public const string TempPath = "DOWNLOADTEMP";
        public const string ConnectionTimeOutMs = "DOWNLOADCONTIMEOUTMS";

        public const string DiskThreshold = "DISKSPACETHRESHOLD";
        public const string DiskWarning = "DISKSPACEWARNING";
        public const string DynamicDownloads = "DYNAMICDOWNLOAD";


        public const string ProxyServer = "PROXYSERVER";
        /// <summary>
        /// ProxyUser and ProxyPassword use generic words. ProxyPassword has the same value as
        /// Password, so within one ConfigFile list both name the same entry.
        /// </summary>
        public const string ProxyUser = "USERNAME";
        public const string ProxyPassword = "PASSWORD";
        public const string ProxyDomain = "DOMAIN";

        public const string DownloadMode = "DOWNLOADMODE";
        public const string DownloadMaxTracks = "DOWNLOADMAXTRACKS";

        public const string AltUrl = "ALTURL";
        public const string AltDownloadUrl = "ALTDOWNLOADURL";
        public const string AltPort = "ALTPORT";
        public const string WebMode = "WEBMODE";
        public const string DaysAllowed = "DAYSALLOWED";
        public const string HoursAllowed = "HOURSALLOWED";
        /// <summary>
        /// A different string from HoursAllowed, so a file holding only this key does not answer a
        /// lookup of HoursAllowed.
        /// </summary>
        public const string LegacyHoursAllowed = "DOWNLOADSALLOWED";
        public const string DownloadArtwork = "DOWNLOADARTWORK";

        public const string CheckMd5Sum = "CHECKMD5SUM";
        public const string DownloadPriority = "DOWNLOADPRIORITY";
        public const string DownloadDatabaseFromAltDownloadUrl = "DOWNLOADDATABASEBFROMALTURL";

        public const string LicenseKey = "LICENCEKEY";
        public const string MachineKey = "MACHINEKEY";

        public const string StorageRoot = "STORAGEROOT";
        public const string AudioCard = "AUDIOCARD";
        public const string AudioChannel = "AUDIOBALANCE";

        public const string Language = "LANGUAGE";
        public const string Branding = "BRANDING";

        public const string Logging = "LOGGING";
        public const string Verbose = "VERBOSE";
        public const string LogLevel = "LOGLEVEL";

        public const string AutoConfigure = "AUTOCONFIGURE";
        public const string LoadOnStartup = "LOADONSTARTUP";
        public const string MinimiseOnStartup = "MINIMISEONSTARTUP";

        /// <summary>
        /// Same string as ProxyPassword; one list cannot hold separate values for the two, since
        /// Get returns the first match and Set changes a matching entry.
        /// </summary>
        public const string Password = "PASSWORD";

        public const string RemoteIp = "HTTPDIP";
        public const string RemoteDomain = "HTTPDOMAIN";
        public const string RemotePort = "HTTPDPORT";
        public const string RemoteEnabled = "HTTPDENABLED";
        public const string RemoteKey = "HTTPDAUTHCODE";

        public const string SendPlaybackReports = "PLAYBACKREPORTS";
        public const string SyncPlaylists = "SYNCPLAYLISTS";

        public const string CheckInStatusPerTrack = "CHECKINPERTRACK";
        public const string ScreenIndexUi = "UISCREENINDEX";
        public const string StartupArgs = "STARTUPPARAMS";
        public const string CheckInStatusSeconds = "CHECKINSECONDS";
        public const string InhibitCheckInStatus = "INHIBITCHECKINSECONDS";
        /// <summary>
        /// These four are numbers rather than key strings. 30000 ms is 30 seconds.
        /// </summary>
        public const int DefaultTimeoutInMilliseconds = 30000;
        /// <summary>
        /// 900 seconds is 15 minutes.
        /// </summary>
        public const int UpdateStatusinSeconds = 900;
        /// <summary>
        /// 60 seconds, going by the unit in its neighbours' names.
        /// </summary>
        public const int InhibitCheckIn = 60;
        /// <summary>
        /// A plain count of 10 with no unit in its name.
        /// </summary>
        public const int DefaultDownloadTrackCache = 10;

        public const string EmailAddress = "USEREMAILADDRESS";
        public const string SiteName = "SITENAME";
        public const string SiteAddress = "SITEADDRESS";

        public const string KioskMode = "KIOSKMODE";
        public const string KioskModeWeb = "KIOSKWEBMODE";
        public const string KioskModeTimeOut = "KIOSKWEBTIMEOUT";

        public const string RebootTime = "DAILYREBOOT";
        public const string RebootOptionShutdown = "REBOOTOPTIONSHUTDOWN";

        public const string EncryptionEnabled = "ENCRYPT";
        public const string LockScreenEnabled = "LOCKSCREENENABLED";

        public const string DownloadTempDir = "DOWNLOADCACHE";
        public const string StartupInFullscreen = "STARTUPINFULLSCREEN";

        public const string RunPlayerAsWindowsService = "RUNPLAYERASWINDOWSSERVICE";

        public const string StoreId = "STOREID";
        public const string DaysOfflineAllowed = "OFFLINE";
        public const string GetTelemetryInSeconds = "GETTELEMETRYINSECONDS";
        public const string ExpireTelemetryInSeconds = "EXPIRETELEMETRYINSECONDS";

        public const string WebSocketPrimary = "WEBSOCKETPRIMARY";
        public const string WebSocketSecondary = "WEBSOCKETSECONDARY";
        public const string WebSocketHub = "WEBSOCKETHUB";

        public const string LockScreenShowTime = "LOCKSCREENSHOWTIME";
        public const string LockScreenShowPlayer = "LOCKSCREENSHOWPLAYER";

        public const string CheckForUpdatesInSeconds = "CHECKFORUPDATEINSECONDS";

        public const string MasterVolume = "MASTERVOLUME";

        public const string ArtistCollision = "ARTISTCOLLISIONDEPTH";
        public const string TrackCollision = "TRACKCOLLISIONDEPTH";

        // Channel
        public const string ChannelGroup = "CHANNELGROUP";
        /// <summary>
        /// The underscore is part of the key; ConfigFile.Read trims only the ends of a key, so
        /// "CROSSFADE_DURATION" must appear exactly so in the file.
        /// </summary>
        public const string CrossfadeDuration = "CROSSFADE_DURATION";
        public const string CrossfadeMin = "CROSSFADE_MIN";
        public const string CrossfadeMax = "CROSSFADE_MAX";
        public const string CrossfadeSpeed = "CROSSFADE_SPEED";
        public const string CrossfadeDirection = "CROSSFADE_DIRECTION";

        public const string CueOutMusicDuration = "CUEOUTMUSIC_DURATION";
        public const string CueOutAdvertDuration = "CUEOUTADVERT_DURATION";

        public const string LastUpdated = "LASTUPDATED";

        public const string LastDistributionId = "LASTDISTRIBUTIONID";
        public const string CompletedDistributionId = "COMPLETEDDISTRIBUTIONID";
        public const string PlaylistGenerator = "PLAYLISTMODE";
        /// <summary>
        /// The stored key is DEFAULT_NAME, not the member name, so search a file by this value.
        /// </summary>
        public const string ChannelName = "DEFAULT_NAME";
        /// <summary>
        /// CHANNEL_ID, with an underscore, is a different key from CHANNELID held by
        /// AudioBassChannelId.
        /// </summary>
        public const string ChannelId = "CHANNEL_ID";
        public const string EvenChristmas = "EVENCHRISTMAS";

        public const string DetectCrossfade = "AUTODETECTCROSSFADE";
        public const string DetectCrossfadeThreshold = "AUTODETECTCROSSFADETHRESHOLD";

        public const string FeatureArtist = "FEATUREARTIST";
        public const string FeatureArtistMax = "FEATUREARTISTDEPTH";

        public const string AdvertVolumeEnabled = "ADVERTVOLUMEENABLED";
        public const string AdvertVolumeValue = "ADVERTVOLUMEVALUE";

        public const string ScreenIndex = "SCREENINDEX";
        public const string AdapterIndex = "ADAPTERINDEX";
        public const string ForceResolution = "FORCERESOLUTION";

        public const string HasVideo = "HASVIDEO";
        public const string HasAudio = "HASAUDIO";

        public const string LocationX = "LOCATIONX";
        public const string LocationY = "LOCATIONY";

        public const string SizeX = "SIZEX";
        public const string SizeY = "SIZEY";

        public const string VideoBitDepth = "BITDEPTH";
        public const string VideoRefreshRate = "REFRESHRATE";

        public const string MixVideo = "MIXVIDEO";
        public const string VideoOnTop = "VIDEOONTOP";
        public const string VideoMode = "VIDEOMODE";

        public const string DiscoverEnabled = "JUKEBOX";
        public const string DiscoverSubmitPreviousTracks = "JUKEBOXPREVIOUS";
        public const string DiscoverVoteUp = "JUKEBOXVOTEUP";
        public const string DiscoverHoursAllowed = "JUKEBOXALLOWEDHOURS";
        public const string DiscoverDaysAllowed = "JUKEBOXALLOWEDDAYS";

        public const string DirectShowReinit = "REINITDIRECTSHOW";

        public const string WebBrowserTimeOutMs = "WEBBROWSERTIMEOUTINMILLISECONDS";
        public const string WebBrowserTimeOutImage = "WEBBROWSERTIMEOUTIMAGE";

        public const string DirectShowFilters = "CUSTOMFILTERS";

        public const string DistributionId = "DISTRIBUTIONID";

        public const string SubmitPlaybackReports = "SENDPLAYBACKREPORTS";

        public const string LayoutPresets = "LAYOUTPRESETENABLED";
        public const string PlaybackPositionMethod = "QUERYPLAYBACKMETHOD";
        public const string AudioVideoRatio = "INSERTRATIOAUDIO";
        public const string TickerSpeed = "OVERRIDETICKERSPEED";
        public const string TickerInterval = "TICKERINTERVALMS";
        public const string TickerDefaultMessage = "DEFAULTTICKERMESSAGE";

        public const string PlaybackSourceTypes = "PLAYBACKREPORTTYPES";
        public const string PlaybackSourceTriggers = "PLAYBACKTRIGGERS";
        public const string VisualCollision = "CONTENTCOLLISION";
        public const string UiMode = "USERINTERFACEMODE";

        /// <summary>
        /// Same string as Status further down; in one file both select the same entry.
        /// </summary>
        public const string LicenseStatus = "STATUS";

        public const string DeviceRs232 = "DEVICE";
        public const string DevicePoll = "DEVICEPOLLINSECONDS";
        public const string RamDiskPath = "RAMDISKPATH";
        public const string DisplayClockFormat = "VIDEOCLOCKFORMAT";

        public const string PlayerApp = "EXTERNALMEDIAAPP";
        public const string PlayerAppArgs = "EXTERNALMEDIAARGS";
        /// <summary>
        /// A value rather than a key.
        /// </summary>
        public const string DefaultBalance = "Centre";
        /// <summary>
        /// A .NET custom format: full day name, two-digit day, full month name, four spaces, then
        /// 24-hour time. With an English culture, DefaultDateTime formats as "Monday 01 January
        /// 00:00".
        /// </summary>
        public const string VideoDateTimeFormat = "dddd dd MMMM    HH:mm";
        public const string RemoteVolumeEnabled = "REMOTEVOLUMEALLOWED";
        public const string RemotePauseEnabled = "REMOTEPAUSEALLOWED";
        /// <summary>
        /// DEVICEID and CHANNELID are generic names. They stay distinct only from keys kept in
        /// other files.
        /// </summary>
        public const string AudioBassDeviceId = "DEVICEID";
        public const string AudioBassChannelId = "CHANNELID";

        public const string InterruptEnabled = "INTERRUPTENABLED";
        public const string MasterVideoSyncId = "MASTERVIDEOSYNC";

        public const string CrossfadeVisuals = "CROSSFADEVISUAL";      
        public const string ShowWebViewLoading = "SHOWWEBVIEWLOADING";
        
        public const string StreamingUrl = "STREAMINGURL";
        public const string AsioSetRate = "ASIOSETDEVICERATE";
        public const string HardwareDecoding =  "HARDWAREDECODING";
        public const string StreamApp = "EXTERNALSTREAMAPP";
        public const string StreamAppArgs = "EXTERNALSTREAMARGS";
        public const string ClearWebView = "CLEARWEBVIEW";
        public const string UseWebViewOffline = "USEWEBVIEWOFFLINE";
        public const string TickerForeColour = "TICKERFORECOLOUR";
        public const string TickerBackColour = "TICKERBACKCOLOUR";
        public const string UseStreamOffline = "IGNORESTREAMIFOFFLINE";

        public const string InteractiveUrl = "INTERACTIVEURL";

        public const string Compressor = "AUDIOCOMPRESSOR";
        public const string CompressorIndex = "AUDIOCOMPRESSORINDEX";

        /// <summary>
        /// Spelled LICENSE here and LICENCE on the next line, so replacing one token in a string
        /// leaves the other in place.
        /// </summary>
        public const string UrlPlaceholderLicenseKey = "#LICENSEKEY#";
        public const string UrlPlaceholderLicenceKey = "#LICENCEKEY#";
        public const string UrlPlaceholderChannelId = "#CHANNELID#";
        /// <summary>
        /// Each token is wrapped in '#' at both ends, so a plain string replace must include both
        /// '#' characters to match.
        /// </summary>
        public const string UrlPlaceholderParentDuration = "#PARENTDURATION#";
        
        public const string WavedClientId = "WAVEDCLIENTID";
        public const string WavedSecret = "WAVEDSECRET";
        public const string WavedVenueId = "WAVEDVENUEID";
        public const string WavedPollInSeconds = "WAVEDPOLLINSECONDS";

        /// <summary>
        /// Generic words such as PORT and STATUS; Status repeats LicenseStatus, so the two resolve
        /// to one entry if kept in the same list.
        /// </summary>
        public const string Port = "PORT";
        public const string BaudRate = "BAUDRATE";
        public const string DataBits = "DATABITS";
        public const string Parity = "PARITY";
        public const string FlowControl = "FLOWCONTROL";
        public const string StopBits = "STOPBITS";
        public const string CommandType = "COMMANDTYPE";
        public const string PowerOn = "POWERON";
        public const string PowerOff = "POWEROFF";
        public const string CecOn = "CECON";
        public const string CecOff = "CECOFF";
        public const string Status = "STATUS";
        public const string CommandDelimiter = "CMDDELIMETER";
        public const string CommandTerminator = "CMDTERMINATOR";
        public const string CommandMaxLength = "CMDMAXLENGTH";
        public const string ResponseTerminator = "RSPTERMINATOR";
        public const string ResponseStatus = "RSPSTATUS";
        public const string ResponseOk = "RSPOK";
        public const string ResponseHeader = "RSPHEADER";
        public const string OnConnect = "ONCONNECT";
        public const string OnDisconnect = "ONDISCONNECT";

        // Metadata
        public const string PlayingNowTag = "NOW";
        /// <summary>
        /// NOW and NEXT are tag values, not config keys.
        /// </summary>
        public const string PlayingNextTag = "NEXT";

        // System
        public const string DefaultHttpdPort = "8080";
        /// <summary>
        /// The loopback address, so a listener bound to it accepts connections only from the same
        /// machine.
        /// </summary>
        public const string DefaultHttpdIp = "127.0.0.1";
        public const string DefaultHttpdCode = "1234567890";

        /// <summary>
        /// Static and not readonly, so any code can reassign it; it is 1 January 1900 at midnight
        /// with DateTimeKind.Unspecified.
        /// </summary>
        public static DateTime DefaultDateTime = new DateTime(1900, 1, 1);
    }
}
