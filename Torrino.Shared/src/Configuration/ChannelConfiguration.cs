/*
 * Holds the settings for one playback channel on top of the zone fields it inherits from ZoneCore.
 * It also defines directory names and default values as constants. The constructor sets only some
 * properties: a few from those constants, a few from literals, and the rest keep their type
 * defaults. SetZone later copies a zone's identity onto the instance. The CrossFade property
 * bundles four separate integer properties into a fresh object each time it is read.
 * FormatSettings wraps one value in a tag for text output.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Discover;
using Torrino.Shared.Models.Ui;
using Torrino.Shared.Player;
using Torrino.Shared.Video;
using System;
using System.Globalization;

namespace Torrino.Shared.Configuration
{
    /// <summary>
    /// Adds channel, audio, video, ticker, jukebox and device settings to the inherited zone
    /// fields.
    /// </summary>
    public class ChannelConfiguration : ZoneCore
    {
        #region Constants

        /// <summary>
        /// Bare directory name segments with no separators, so callers combine them into paths.
        /// </summary>
        public const string DirRoot = "ims";
        public const string DirMedia = "media";
        public const string DirArtwork = "artwork";
        public const string DirPlaylists = "playlists";
        public const string DirConfig = "config";
        public const string DirData = "data";

        /// <summary>
        /// Comma-separated three-letter day names, Monday first.
        /// </summary>
        public const string DefaultPrefsDownloadDays = "mon,tue,wed,thu,fri,sat,sun";
        /// <summary>
        /// Two-digit hours 00 to 23; ConvertDownloadHours produces the same format.
        /// </summary>
        public const string DefaultPrefsDownloadHours = "00,01,02,03,04,05,06,07,08,09,10,11,12,13,14,15,16,17,18,19,20,21,22,23";
        /// <summary>
        /// These intervals are kept as strings of seconds; "3600" is one hour.
        /// </summary>
        public const string DefaultPrefsCheckIn = "3600";
        public const string DefaultPrefsCheckUpdates = "3600";
        /// <summary>
        /// Written in the same day/month layout as DefaultDateTimeFormat.
        /// </summary>
        public const string DefaultPrefsLastUpdated = "01/01/2000 00:00:00";
        /// <summary>
        /// Group ids default to "0" and are held as strings, unlike the numeric properties below.
        /// </summary>
        public const string DefaultPrefsLastGroup = "0";
        public const string DefaultPrefsLastDistributionGroup = "0";
        public const int DefaultOsdTimeout = 25;
        public const int DefaultArtisttitleTimeout = 20;
        /// <summary>
        /// The newline splits the clock display into a time line and a date line.
        /// </summary>
        public const string DefaultDisplayClockHhmm = "HH:mm\ndd MMMM yyyy";
        public const string DefaultDisplayClockHhmmss = "HH:mm:ss\ndd MMMM yyyy";
        public const int DefaultRssSpeed = 15;
        public const int DefaultRssSize = 48;
        /// <summary>
        /// -1 marks the OSD timeout as switched off, not as a duration.
        /// </summary>
        public const int OsdTimeoutDisabled = -1;
        public const string DisplayClockDisabled = "";
        /// <summary>
        /// Retry count of 3 as a plain integer.
        /// </summary>
        public const int DefaultDownloadRetrys = 3;
        public const int DiskTimeoutInSeconds = 10;
        public const int DefaultSettingError = -1;
        public const int DefaultPrefsMasterVolume = 100;
        public const int DefaultPrefsCrossfade = 3;
        public const int DefaultPrefsVisualCrossfade = 0;
        /// <summary>
        /// Comma-separated numeric report type codes, 1 through 9.
        /// </summary>
        public const string DefaultPlaybackReportTypes = "1,2,3,4,5,6,7,8,9";
        /// <summary>
        /// Matches the layout of DefaultPrefsLastUpdated, so "01/01/2000 00:00:00" fits this
        /// pattern.
        /// </summary>
        public const string DefaultDateTimeFormat = "dd/MM/yyyy HH:mm:ss";

        /// <summary>
        /// Crossfade volume bounds are negative numbers; the minimum (-5000) is lower than the
        /// maximum (-100).
        /// </summary>
        public const int DefaultCrossFadeMin = -5000;
        public const int DefaultCrossFadeMax = -100;
        /// <summary>
        /// Speed is negative like the volume bounds; the constructor passes both it and Duration to
        /// the properties read by CrossFade.
        /// </summary>
        public const int DefaultCrossFadeSpeed = -10;
        public const int DefaultCrossFadeDuration = 4;

        /// <summary>
        /// Copied by the constructor into ArtistCollisionDepth and TrackCollisionDepth.
        /// </summary>
        public const int DefaultArtistCollisionDepth = 5;
        public const int DefaultTrackCollisionDepth = 50;

        /// <summary>
        /// The constructor does not assign CueOutMusic or CueOutAdvert, so they start at 0, the
        /// same as these constants.
        /// </summary>
        public const int DefaultCueOutMusic = 0;
        public const int DefaultCueOutAdvert = 0;
        #endregion Constants

        #region Propeties

        /// <summary>
        /// Property initializers run before the constructor body, so CompressorIndex is -1 and the
        /// Waved strings are empty for every instance.
        /// </summary>
        public int CompressorIndex { get; set; } = -1;
        public string WavedClientId { get; set; } = "";
        public string WavedSecret { get; set; } = "";
        public string WavedVenueId { get; set; } = "";
        /// <summary>
        /// Read from WavedSettings.Url when each instance is created, so changing WavedUrl later
        /// does not affect WavedSettings.
        /// </summary>
        public string WavedUrl { get; set; } = Player.Trigger.Waved.WavedSettings.Url;
        #endregion


        #region constructor

        /// <summary>
        /// Same wrapping as SettingFormatter.FormatSettings, but the tag name is used as given,
        /// without lower-casing.
        /// </summary>
        protected string FormatSettings(string setting, string value)
        {
            // Example: FormatSettings("MasterVolume", "80") gives
            // "<MasterVolume>80</MasterVolume>"; the value goes in exactly as passed.
            return "<" + setting + ">" + value + "</" + setting + ">";
        }

        /// <summary>
        /// Only the settings listed here get non-default values; all other properties keep their
        /// type defaults (0, false or null).
        /// </summary>
        public ChannelConfiguration(int channelIndex)
        {
            Index = channelIndex;
            // The literal 3600 equals DefaultPrefsCheckUpdates, but it is written here as a number
            // instead of being parsed from that constant.
            CheckForUpdatesInSeconds = 3600;
            // Parsed with en-GB so "01/01/2000" reads as day/month whatever the machine culture
            // is.
            LastUpdated = DateTime.Parse(DefaultPrefsLastUpdated, new CultureInfo("en-GB"));
            // MasterVolume starts at 80 here, not at DefaultPrefsMasterVolume (100).
            MasterVolume = 80;
            // Keeps a play history depth of 50 entries by default.
            PlayHistoryRetension = 50;
            CollisionForUserSelection = false;
            // Ticker text is limited to 255 characters and updated every 50 ms until these are
            // changed.
            TickerMaxCharacters = 255;
            TickerUpdateIntervalInMs = 50;
            QueryPlaybackMethod = 0;
            InsertRatioAudio = 0;
            VisualContentCollision = true;
            // Set to an empty string, not null, so code that reads it can treat an unset port as
            // empty text.
            DeviceRs232 = "";
            DevicePollInterval = 0;
            LastDistributionProjectId = 0;
            // 0 here is a real value, not the OsdTimeoutDisabled marker (-1).
            OsdTrackInfoTimeOut = 0;
            OsdLogoTimeOut = 0;
            LeftVolume = 0;
            RightVolume = 0;
            FollowTrackPlaying = false;
            UserInterfaceMode = UserInterfaceType.Interactive;
            // With these four values, a fresh instance's CrossFade is CrossFade(-5000, -100, -10,
            // 4, "default").
            MinVolume = DefaultCrossFadeMin;
            MaxVolume = DefaultCrossFadeMax;
            Speed = DefaultCrossFadeSpeed;
            Duration = DefaultCrossFadeDuration;
            ArtistCollisionDepth = DefaultArtistCollisionDepth;
            TrackCollisionDepth = DefaultTrackCollisionDepth;
            // Colours are stored as name strings, not as colour objects.
            TickerForeColour = "White";
            TickerBackColour = "Black";
        }

        /// <summary>
        /// Copies only the zone identity and capability fields from zone; other ZoneCore members
        /// are left untouched.
        /// </summary>
        public void SetZone(ZoneCore zone)
        {
            // Throws NullReferenceException when zone is null, because the first member access
            // fails before anything is copied.
            ChannelGroupId = zone.ChannelGroupId;
            HasAudio = zone.HasAudio;
            HasVideo = zone.HasVideo;
            ZoneId = zone.ZoneId;
            ZoneImageLocation = zone.ZoneImageLocation;
            ZoneName = zone.ZoneName;
        }

        #endregion constructor

        #region Accessors
        /// <summary>
        /// A new CrossFade is built on every read from the current MinVolume, MaxVolume, Speed and
        /// Duration, so later changes to those do not reach instances already returned.
        /// </summary>
        public CrossFade CrossFade => new CrossFade(MinVolume, MaxVolume, Speed, Duration, "default");
        /// <summary>
        /// These four setters change what the next read of CrossFade returns.
        /// </summary>
        public int Duration { get; set; }
        public int MinVolume { get; set; }
        public int MaxVolume { get; set; }
        public int Speed { get; set; }
        public int CueOutMusic { get; set; }
        public int CueOutAdvert { get; set; }
        /// <summary>
        /// Not set by the constructor, so it holds the enum's zero value.
        /// </summary>
        public CrossfadeDirection Direction { get; set; }
        /// <summary>
        /// All jukebox flags start false; JukeboxAllowedHours and JukeboxAllowedDays start null,
        /// not DefaultPrefsDownloadHours or DefaultPrefsDownloadDays.
        /// </summary>
        public bool SecondaryPlaylistEnabled { get; set; }
        public bool InterruptEnabled { get; set; }
        public bool JukeboxEnabled { get; set; }
        public string JukeboxAllowedHours { get; set; }
        public string JukeboxAllowedDays { get; set; }
        public ZoneInteractivityLevel JukeboxInteractivity { get; set; }
        public bool JukeboxSubmitPreviousOnChangeTrack { get; set; }



        #region properties

        /// <summary>
        /// Seeded from DefaultArtistCollisionDepth (5) and DefaultTrackCollisionDepth (50) in the
        /// constructor.
        /// </summary>
        public int ArtistCollisionDepth { get; set; }
        public int TrackCollisionDepth { get; set; }
        public bool CollisionForUserSelection { get; set; }
        public int PlayHistoryRetension { get; set; }
        public bool FeaturedArtist { get; set; }
        public int FeaturedArtistMaxDepth { get; set; }
        public bool EvenChristmas { get; set; }
        /// <summary>
        /// Null until assigned; the constructor sets no paths.
        /// </summary>
        public string RamDiskMediaPath { get; set; }
        // playlist downloader config vars
        public int CheckForUpdatesInSeconds { get; set; }
        /// <summary>
        /// Starts at 80 from the constructor, below DefaultPrefsMasterVolume.
        /// </summary>
        public int MasterVolume { get; set; }
        public int InsertRatioAudio { get; set; }
        // playlist file source
        public string PlaylistSourceTypes { get; set; }
        public string PlaylistSourceTriggers { get; set; }
        // external player settings
        public string ExternalPlayerApp { get; set; }
        public string ExternalPlayerArgs { get; set; }

        /// <summary>
        /// Holds the channelIndex passed to the constructor.
        /// </summary>
        public int Index { get; set; }
        public string AudioRenderer { get; set; }
        public StereoChannel Balance { get; set; }
        public bool AutoDetectCrossfade { get; set; }
        public int AutoDetectCrossfadeThreshold { get; set; }
        /// <summary>
        /// Starts false on every instance.
        /// </summary>
        public bool SaveRequired { get; set; }
        public int AdvertVolumeValue { get; set; }

        #region video properties

        // video settings
        public int ScreenIndex { get; set; }
        /// <summary>
        /// None of the video properties are set by the constructor, so sizes, positions and indexes
        /// start at 0 and flags start false.
        /// </summary>
        public int AdapterIndex { get; set; }
        public bool ForceResolution { get; set; }
        public int RefreshRate { get; set; }
        public int BitDepth { get; set; }
        public int ScreenFormat { get; set; }
        public int LocationX { get; set; }
        public int LocationY { get; set; }
        public int SizeX { get; set; }
        public int SizeY { get; set; }
        public bool MixVideo { get; set; }
        public bool VideoWindowsOnTop { get; set; }
        public bool HardwareDecoding { get; set; }
        public string DefaultTickerMessage { get; set; }
        public int TickerMaxCharacters { get; set; }
        public int TickerUpdateIntervalInMs { get; set; }
        public int TickerOverrideSpeedInPx { get; set; }
        public string TickerForeColour { get; set; }
        public string TickerBackColour { get; set; }
        /// <summary>
        /// Starts at the enum's zero value because the constructor does not set it.
        /// </summary>
        public PlayerOutputMode VideoOutputMode { get; set; }
        public bool JukeboxVoteUp { get; set; }
        public int WebBrowserTimeoutInMilliSeconds { get; set; }
        public string WebBrowserTimeoutImage { get; set; }
        public string CustomFilters { get; set; }
        public bool LayoutPresetEnabled { get; set; }
        #endregion Video Properties

        /// <summary>
        /// Playback reports start off; DistributionId starts at 0.
        /// </summary>
        public bool SendPlaybackReports { get; set; }
        public long DistributionId { get; set; }

        public int QueryPlaybackMethod { get; set; }
        public bool VisualContentCollision { get; set; }

        // rs232 serial
        public string DeviceRs232 { get; set; }
        public int DevicePollInterval { get; set; }
        /// <summary>
        /// Both OSD timeouts are set to 0 in the constructor.
        /// </summary>
        public int OsdTrackInfoTimeOut { get; set; }
        public int OsdLogoTimeOut { get; set; }
        /// <summary>
        /// Float channel volumes start at 0 each; they are separate from the integer MasterVolume.
        /// </summary>
        public float LeftVolume { get; set; }
        public float RightVolume { get; set; }
        /// <summary>
        /// Starts null: neither DefaultDisplayClockHhmm nor the empty DisplayClockDisabled value.
        /// </summary>
        public string DisplayClockFormat { get; set; }
        public bool SendSignalData { get; set; }
        public UserInterfaceType UserInterfaceMode { get; set; }
        public bool FollowTrackPlaying { get; set; }

        public int PlaylistGenerationMode { get; set; }
        public bool RemoteVolumeAllowed { get; set; }
        public bool RemotePauseAllowed { get; set; }

        /// <summary>
        /// Both ids start at 0 because they are not assigned in the constructor.
        /// </summary>
        public int BassDeviceId { get; set; }
        public int BassChannelId { get; set; }
        public int MasterVideoSync { get; set; }
        public int AudioConnected { get; set; }
        public int ShuffleDepth { get; set; }

        public bool ShowLockScreenDateTime { get; set; }
        public int CrossFadeVisual { get; set; }
        public bool ShowWebViewLoading { get; set; }
        public string StreamingUrl { get; set; }
        public string ExternalStreamApp { get; set; }
        public string ExternalStreamArgs { get; set; }
        public bool ClearWebView { get; set; }
        public bool UseWebViewOffline { get; set; }
        public bool UseStreamOffline { get; set; }
        /// <summary>
        /// Telemetry intervals start at 0 seconds.
        /// </summary>
        public int GetTelemetryInSeconds { get; set; }
        public int ExpireTelemetryInSeconds { get; set; }
        /// <summary>
        /// Starts false, while CompressorIndex starts at -1 from its initializer.
        /// </summary>
        public bool Compressor { get; set; }
        /// <summary>
        /// Poll interval starts at 0 because the constructor does not set it.
        /// </summary>
        public int WavedPollInSeconds { get; set; }
        #endregion
        #endregion Accessors
    }
}
