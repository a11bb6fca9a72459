/*
 * Holds one output channel's player settings, starting from constructor defaults and then overlaid
 * from a per-channel key-value file by Read. CheckConfiguration then reconciles the output mode
 * with HasVideo, the ASIO query method and the iOS remote-volume rule. Write saves the same keys
 * back. Update applies a compact ChannelSettings summary from outside, checks it and saves it,
 * while GetChannelSettings produces that summary. Channel 0 or an empty root path makes Read and
 * Write leave the disk alone; ToString renders a readable dump through SettingFormatter, and the
 * static AttributeMap ties attribute identifiers to property names.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Text;
using Torrino.Shared.Device;
using Torrino.Shared.Discover;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Common;
using Torrino.Shared.Models.Ui;
using Torrino.Shared.Player;
using Torrino.Shared.Video;

namespace Torrino.Shared.Configuration
{
    /// <summary>
    /// Settings for one output channel. Channel 0 is never read from or written to disk, so its
    /// values are only the constructor defaults after CheckConfiguration.
    /// </summary>
    public class PlayerSettings : ChannelConfiguration
    {
        #region Variables

        /// <summary>
        /// Root folder that holds the config folder and file; when null or empty, Read and Write
        /// both return before touching disk, so the settings live in memory only.
        /// </summary>
        private readonly string _appPath;
        /// <summary>
        /// Fixed channel number used for the file name, for the log entries of every method except
        /// ToString, and for the channel-0 rule that disables Read and Write.
        /// </summary>
        private readonly int _channelIndex;
        /// <summary>
        /// Platform given at construction and passed to each CheckConfiguration call this class
        /// makes; inside the check it decides only the default audio renderer, because the iOS rule
        /// reads DownloadPlayer.Platform instead.
        /// </summary>
        private readonly SupportedPlatforms _platform;
     
        #endregion Variables

        #region Constructors

        /// <summary>
        /// A new instance already reflects the channel file, so callers need no separate load call;
        /// the base class receives the same channel index.
        /// </summary>
        public PlayerSettings(int channelIndex, string appRootPath, SupportedPlatforms platform) : base(channelIndex)
        {
            // Stored without validation; Read and Write check it for null or empty.
            _appPath = appRootPath;
            _channelIndex = channelIndex;
            _platform = platform;

            // Collision depths default to 5 artists and 50 tracks; both are read back from the
            // file with these values as fallbacks, so changing them here changes the fallback too.
            ArtistCollisionDepth = 5;
            TrackCollisionDepth = 50;
            // Empty name matches the DEFAULT_NAME fallback in Read, so a file missing that key
            // leaves the zone unnamed.
            ZoneName = "";
            // Parsed with the en-GB culture so the day and month order of the default stamp is
            // fixed regardless of the machine's regional settings.
            LastUpdated = DateTime.Parse(DefaultPrefsLastUpdated, new CultureInfo("en-GB"));
            // Centre is also Read's fallback for AUDIOBALANCE and the value Update uses for an
            // unrecognised balance name.
            Balance = StereoChannel.Centre;
            // Starts at -1, but a file without CHANNEL_ID gives 0, because Read's fallback for
            // that key is the literal "0" rather than the current value.
            ZoneId = -1;
            // Matches Read's literal "True" fallback for EVENCHRISTMAS.
            EvenChristmas = true;
            AutoDetectCrossfade = false;
            // 100 is also Read's fallback for AUTODETECTCROSSFADETHRESHOLD, so this value survives
            // a file that lacks the key.
            AutoDetectCrossfadeThreshold = 100;
            FeaturedArtist = false;
            // 0 matches the FEATUREARTISTDEPTH fallback in Read.
            FeaturedArtistMaxDepth = 0;
            SaveRequired = false;
            // Advert volume starts at 0, and Read falls back to 0 as well.
            AdvertVolumeValue = 0;
            // Screen index starts at 2 rather than 0; a file value or a summary applied through
            // Update replaces it.
            ScreenIndex = 2;
            // AdapterIndex, like the geometry values below, is Read's fallback through its current
            // value, so whatever is set here carries through when the file omits the key.
            AdapterIndex = 0;
            ForceResolution = false;
            // Refresh rate 60 and bit depth 32 become Read's fallbacks for REFRESHRATE and
            // BITDEPTH.
            RefreshRate = 60;
            BitDepth = 32;
            ScreenFormat = 0;
            LocationX = 0;
            LocationY = 0;
            // The default window is 800 by 600 at position 0,0; SIZEX, SIZEY, LOCATIONX and
            // LOCATIONY fall back to these when missing.
            SizeX = 800;
            SizeY = 600;
            // HasVideo false paired with output mode Audio is already consistent, so the first
            // CheckConfiguration leaves the mode alone.
            HasVideo = false;
            HasAudio = true;
            VideoWindowsOnTop = true;
            // If the file sets HASVIDEO to True, this Audio default is turned into Ivideo by the
            // check in Read's finally block.
            VideoOutputMode = PlayerOutputMode.Audio;
            JukeboxEnabled = false;
            // Jukebox hours and days default to the same shared constants that Read uses as
            // fallbacks for JUKEBOXALLOWEDHOURS and JUKEBOXALLOWEDDAYS.
            JukeboxAllowedHours = DefaultPrefsDownloadHours;
            JukeboxAllowedDays = DefaultPrefsDownloadDays;
            JukeboxSubmitPreviousOnChangeTrack = false;
            // Interactivity is set here, but Read and Write in this class neither load nor save
            // it.
            JukeboxInteractivity = ZoneInteractivityLevel.FullInteractive;
            // Timeout is in milliseconds; Read falls back to this current value for
            // WEBBROWSERTIMEOUTINMILLISECONDS.
            WebBrowserTimeoutInMilliSeconds = 3000;
            WebBrowserTimeoutImage = string.Empty;
            // CustomFilters and WebBrowserTimeoutImage use their current values as Read fallbacks,
            // so the empty strings set here remain when those keys are absent.
            CustomFilters = string.Empty;
            LayoutPresetEnabled = false;
            SendPlaybackReports = false;
            DistributionId = 0;
            JukeboxVoteUp = false;
            // Ticker speed override 0 and the empty default message match Read's literal
            // fallbacks.
            TickerOverrideSpeedInPx = 0;                     
            DefaultTickerMessage = "";
            // Query method 0 is the starting point; CheckConfiguration raises it to 1 only when
            // the output mode is BassAsio.
            QueryPlaybackMethod = 0;
            InsertRatioAudio = 0;
            // Defaults to DefaultPlaybackReportTypes, but Read's fallback for PLAYBACKREPORTTYPES
            // is an empty string, so a file without that key clears this default.
            PlaylistSourceTypes = DefaultPlaybackReportTypes;
            PlaylistSourceTriggers = "";
            VisualContentCollision = false;
            RamDiskMediaPath = "";
            // 80 is also the literal fallback for MASTERVOLUME in Read.
            MasterVolume = 80;
            PlaylistGenerationMode = 0;
            InterruptEnabled = false;
            // Empty here, yet once a file is read, a missing VIDEOCLOCKFORMAT yields the fixed
            // pattern given in Read rather than empty.
            DisplayClockFormat = "";
            ExternalPlayerApp = "";
            ExternalPlayerArgs = "";
            // Starts at 3, while Read's fallback for CROSSFADEVISUAL is 0, so a read file without
            // the key replaces 3 with 0.
            CrossFadeVisual = 3;
            StreamingUrl = "";
            ClearWebView = true;
            RemotePauseAllowed = true;
            // Remote volume starts disabled; on iOS, CheckConfiguration keeps it disabled whatever
            // the file says.
            RemoteVolumeAllowed = false;
            // Matches Read's "True" fallback for HARDWAREDECODING.
            HardwareDecoding = true;
            // Cue-out durations start at 0, the same as their Read fallbacks.
            CueOutMusic = 0;
            CueOutAdvert = 0;
            ExternalStreamApp = "";
            ExternalStreamArgs = "";
            // Empty here; Read passes any loaded value through placeholder substitution.
            InteractiveUrl = "";        
            // Normalises the defaults before the file is read, then Read runs the same check again
            // in its finally block, so a conflicting mode is corrected whether or not a file
            // exists.
            CheckConfiguration(_channelIndex, _platform);
            // Read only overrides these defaults for a channel other than 0 with an existing,
            // non-empty file; otherwise the values set above stand.
            Read();
        }

        /// <summary>
        /// Builds the compact summary sent elsewhere; it carries only the audio, crossfade, volume,
        /// screen, output mode and collision fields, and Update consumes the same shape.
        /// </summary>
        public ChannelSettings GetChannelSettings()
        {
            // Each field is copied straight from a property, and enum values travel as their names
            // so Update can parse them back case-insensitively; for example, Balance Centre is
            // sent as "Centre" and returns as Centre.
            var channelSettings = new ChannelSettings
            {

                AudioCard = AudioRenderer,  
                Balance = Balance.ToString(),
                AudioCardIndex = BassDeviceId, 
                AudioChannelIndex = BassChannelId,
                CrossFade = CrossFade.Duration,  
                Volume = MasterVolume, 
                ScreenIndex = ScreenIndex,
                OutputMode = VideoOutputMode.ToString(),
                ArtistCollisionDepth  = ArtistCollisionDepth,
                TrackCollisionDepth  = TrackCollisionDepth,
            };

            // A new object is built on each call, so changing it does not affect these settings
            // until it is passed to Update.
            return channelSettings;
        }

        /// <summary>
        /// Applies a summary from GetChannelSettings, re-runs the mode checks and persists at once,
        /// so any mode conflict is corrected before it reaches the file.
        /// </summary>
        public void Update(ChannelSettings configuration)
        {
            // AudioRenderer is copied before OutputMode is parsed, so if that parse throws, the
            // renderer has already changed in memory even though nothing is written.
            AudioRenderer = configuration.AudioCard;

            // Parsing is case-insensitive, but an unknown or null OutputMode throws here, before
            // any later field is copied and before Write, so the stored file is unchanged.
            VideoOutputMode = (PlayerOutputMode)Enum.Parse(typeof(PlayerOutputMode), configuration.OutputMode, true);
            // Balance is taken only for audio-only and Ivideo output; for other modes the incoming
            // Balance is ignored and the current value kept.
            if (VideoOutputMode == PlayerOutputMode.Audio || VideoOutputMode == PlayerOutputMode.Ivideo)
            {
                // A null Balance keeps the current value, while an unrecognised name falls back to
                // Centre rather than failing the whole update.
                if (configuration.Balance != null)
                {
                    try
                    {
                        // Enum.Parse also accepts a numeric string as the underlying value, so
                        // such input is taken rather than reaching the catch.
                        Balance = (StereoChannel)Enum.Parse(typeof(StereoChannel), configuration.Balance, true);
                    }
                    catch
                    {
                        // Any parse failure, including an empty string, ends here; the catch is
                        // bare, so nothing is logged.
                        Balance = StereoChannel.Centre;
                    }
                }
            }
            // AudioCardIndex and AudioChannelIndex go back into the Bass device and channel ids,
            // the reverse of the mapping in GetChannelSettings.
            BassDeviceId = configuration.AudioCardIndex;
            BassChannelId = configuration.AudioChannelIndex;
            // Sets the base-class Duration, the same value GetChannelSettings reads back as
            // CrossFade.Duration.
            Duration = configuration.CrossFade;
            // Volume and screen index are copied without range checks; any integer the caller
            // sends is kept and saved.
            MasterVolume = configuration.Volume;
            ScreenIndex = configuration.ScreenIndex;
            // Collision depths replace both the constructor defaults and any values loaded from
            // the file.
            ArtistCollisionDepth = configuration.ArtistCollisionDepth;
            TrackCollisionDepth = configuration.TrackCollisionDepth;

            // The check runs after every field is copied, since it reads HasVideo, VideoOutputMode
            // and QueryPlaybackMethod together.
            CheckConfiguration(_channelIndex, _platform);
            // Write's result is ignored, so for channel 0 or an empty root path the update stays
            // in memory only. Example: with HasVideo false, an OutputMode of "ivideo" parses to
            // Ivideo and the balance is taken; the check then moves the mode to Audio, and Audio
            // is what gets saved.
            Write();
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Rewrites settings that conflict with each other or with the platform. Every branch only
        /// moves values to a supported state, so running it more than once gives the same result.
        /// Any exception is logged and swallowed, leaving whatever was already changed.
        /// </summary>
        public void CheckConfiguration(int channelIndex, SupportedPlatforms platform)
        {
            // Steps run in a fixed order, each reading the results of the earlier ones; an
            // exception in one step skips all the steps after it.
            try
            {
                //Forced Migration
                if (UserInterfaceMode == UserInterfaceType.Standard)
                {
                    // Standard is rewritten to Interactive on every check, so a file holding
                    // Standard is converted in memory and is saved as Interactive by the next
                    // Write.
                    UserInterfaceMode = UserInterfaceType.Interactive;
                }

                // Only channel 1 on Windows gets a named default renderer; other channels and
                // platforms keep an empty renderer.
                if (string.IsNullOrEmpty(AudioRenderer) && channelIndex == 1 && platform == SupportedPlatforms.Windows)
                {
                    // Applies only when the renderer is null or empty, so a renderer that is
                    // already set is never overwritten here.
                    AudioRenderer = "Default DirectSound Device";
                }

                //Forced Migration
                if (VideoOutputMode == PlayerOutputMode.DirectX) VideoOutputMode = PlayerOutputMode.Ivideo;

                // Output mode must agree with HasVideo: a video channel cannot stay on an
                // audio-only renderer, and a non-video channel cannot stay on Ivideo. Example:
                // HasVideo true with Bass becomes Ivideo; HasVideo false with Ivideo becomes
                // Audio.
                if (HasVideo)
                {
                    // The DirectX migration just above has already run, so this test never sees
                    // DirectX; video modes other than Audio, Bass and BassAsio are kept as they
                    // are.
                    if (VideoOutputMode == PlayerOutputMode.Audio || VideoOutputMode == PlayerOutputMode.Bass || VideoOutputMode == PlayerOutputMode.BassAsio)
                    {
                        VideoOutputMode = PlayerOutputMode.Ivideo;
                    }
                }
                else
                {
                    // Example: with HasVideo false, DirectX first becomes Ivideo above and then
                    // Audio here, so two rewrites happen in one pass.
                    if (VideoOutputMode == PlayerOutputMode.Ivideo)
                    {
                        VideoOutputMode = PlayerOutputMode.Audio;
                    }
                }

                // Runs after the HasVideo correction, so a channel just switched away from
                // BassAsio is not forced onto query 1.
                if (VideoOutputMode == PlayerOutputMode.BassAsio)
                {
                    //ASIO output does not support query 0 mode due to countdown low threshold issues so overriding with query 1
                    if (QueryPlaybackMethod != 1)
                    {
                        // Logged as a warning for each correction; once QueryPlaybackMethod is 1,
                        // later checks stay silent.
                        LogWriter.WriteLine(_channelIndex, "Asio does not support playback query 0, setting to 1",LogMode.Warning, SourceThread.Player);
                        QueryPlaybackMethod = 1;
                    }
                }

                //Forced over-ride - ios does not support remote volume seeek
                if (DownloadPlayer.Platform == SupportedPlatforms.Ios)
                {
                    // Reads the static DownloadPlayer.Platform rather than the platform argument,
                    // so this rule follows the running platform whatever was passed in.
                    if (RemoteVolumeAllowed)
                    {
                        LogWriter.WriteLine(_channelIndex,"Remote volume changes are not supported on this iOS.",LogMode.Warning, SourceThread.Player);
                        // Only the in-memory flag changes; this overrides the REMOTEVOLUMEALLOWED
                        // value from Read on each check, and the next Write stores False.
                        RemoteVolumeAllowed = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged as an error and not rethrown, so the
                // constructor, Update and Read carry on with partly corrected values.
                LogWriter.WriteLine(_channelIndex,"CheckConfigurationMismatch " + ex,LogMode.Error, SourceThread.Player);
            }
        }

        #endregion Public Methods

        /// <summary>
        /// Path of a channel's settings file, for example channel 3 gives the config folder under
        /// the root with file Channel3.conf. Static so other code can locate the file without
        /// building the settings.
        /// </summary>
        public static String FileName(Int32 channelIndex, string appRootPath)
        {
            // The channel number is appended with default integer formatting, so channel 12 gives
            // Channel12.conf and a negative index keeps its minus sign.
            return Path.Combine(appRootPath, DirConfig, "Channel" + channelIndex + ".conf");
        }
        
        /// <summary>
        /// Loads this channel's file over the current values. Keys absent from the file take the
        /// fallback shown in each line; several of those are literals, not the constructor
        /// defaults, so a missing key can change a value set in the constructor.
        /// </summary>
        public void Read()
        {
            // Errors from folder creation, file access or parsing are caught by the catch at the
            // end and logged there rather than thrown to the caller.
            try
            {
                //Do not save default channel
                if (_channelIndex == 0)
                {
                    return;
                }

                if (string.IsNullOrEmpty(_appPath))
                {
                    return;
                }

                var dir = Path.Combine(_appPath, DirConfig);
                if (!Directory.Exists(dir))
                {
                    // Reading creates the config folder when it is missing, so even a channel with
                    // no file leaves that folder behind.
                    Directory.CreateDirectory(dir);
                }

                // This is the same path Write uses, so values saved for a channel are found again
                // by its next Read.
                var fileName = FileName(_channelIndex, _appPath);

                // Clears a zero-length file first, so an empty file is treated the same as no file
                // and the defaults stand.
                FileSystem.DeleteIf0KFile(fileName);

                if (!File.Exists(fileName))
                {
                    // A missing file returns without changing any property.
                    return;
                }

                // The file is opened with the Setting.SectionSetting section, which Write also
                // uses.
                var config = new ConfigFile(fileName, Setting.SectionSetting);
                // Invariant culture is used only for the LASTUPDATED stamp; every other conversion
                // below uses Convert's default culture handling.
                var culture = CultureInfo.InvariantCulture;

                // Read first because CheckConfiguration later relies on HasVideo and
                // VideoOutputMode being consistent.
                HasVideo = Convert.ToBoolean(config.Get("HASVIDEO", HasVideo.ToString()));
                // Boolean values round-trip as "True" and "False", the form bool.ToString writes;
                // any other text makes Convert.ToBoolean throw and ends the read.
                HasAudio = Convert.ToBoolean(config.Get("HASAUDIO", HasAudio.ToString()));

                // A stored DirectX still parses here and is moved to Ivideo by the check in the
                // finally block; an unknown name throws and leaves the mode at its previous value.
                VideoOutputMode = (PlayerOutputMode)Enum.Parse(typeof(PlayerOutputMode), Convert.ToString(config.Get("VIDEOMODE", VideoOutputMode.ToString())), true);
                // Fallbacks written as X.ToString() use the value already in memory, while literal
                // fallbacks reset the property, so a second call to Read after changes keeps
                // in-memory values only for the first kind.
                ArtistCollisionDepth = Convert.ToInt32(config.Get("ARTISTCOLLISIONDEPTH", ArtistCollisionDepth.ToString()));
                // No file value means an empty renderer; CheckConfiguration in the finally block
                // then supplies the default device for channel 1 on Windows.
                AudioRenderer = Convert.ToString(config.Get("AUDIOCARD", ""));
                // ChannelGroupId is not set in the constructor, so a missing key sets it to 0.
                ChannelGroupId = Convert.ToInt32(config.Get("CHANNELGROUP", "0"));
                // Crossfade duration falls back to 4 when absent; here the fallback is an int
                // rather than a string, and Convert.ToInt32 accepts either.
                Duration = Convert.ToInt32(config.Get("CROSSFADE_DURATION", 4));
                CueOutMusic = Convert.ToInt32(config.Get("CUEOUTMUSIC_DURATION", 0));
                CueOutAdvert = Convert.ToInt32(config.Get("CUEOUTADVERT_DURATION", 0));

                // Any single bad value throws out to the outer catch, leaving every later key at
                // its earlier value; only LastUpdated and the interface mode have their own
                // recovery.
                Balance = (StereoChannel)Enum.Parse(typeof(StereoChannel), Convert.ToString(config.Get("AUDIOBALANCE", StereoChannel.Centre.ToString())), true);
                try
                {
                    // Written with DefaultDateTimeFormat and the invariant culture, so reading
                    // uses the exact same pair; a mismatch falls back to the default stamp parsed
                    // as en-GB.
                    LastUpdated = DateTime.ParseExact(Convert.ToString(config.Get("LASTUPDATED", DefaultPrefsLastUpdated)), DefaultDateTimeFormat, culture);
                }
                catch (Exception ex)
                {
                    // The failure is logged with the full exception before the default stamp is
                    // applied.
                    LogWriter.WriteLine(_channelIndex, "Player Settings Read Last Updated " + ex, LogMode.Error, SourceThread.Player);                                     
                    try
                    {
                        // If even the default stamp fails to parse, the empty catch leaves
                        // LastUpdated at its earlier value.
                        LastUpdated = Convert.ToDateTime(DefaultPrefsLastUpdated, new CultureInfo("en-GB"));
                    }
                    catch
                    {

                    }
                }

                // The file key CHANNEL_ID holds the zone id, while CHANNELID further down holds
                // the BASS channel id; the two must not be swapped.
                ZoneId = Convert.ToInt32(config.Get("CHANNEL_ID", "0"));
                // Parsed as a 64-bit value, so ids above the Int32 range load without overflow.
                DistributionId = Convert.ToInt64((config.Get("DISTRIBUTIONID", "0").ToString()));
                ZoneName = Convert.ToString(config.Get("DEFAULT_NAME", ""));
                // Crossfade min, max, speed and direction are read into base-class members that
                // Write saves back through CrossFade.
                MinVolume = Convert.ToInt32(config.Get("CROSSFADE_MIN", DefaultCrossFadeMin));
                // MaxVolume and Speed fall back to fixed literals and MinVolume to the shared
                // DefaultCrossFadeMin constant; the constructor sets none of these three.
                MaxVolume = Convert.ToInt32(config.Get("CROSSFADE_MAX", -100));
                Speed = Convert.ToInt32(config.Get("CROSSFADE_SPEED", -10));
                // Direction names are matched case-insensitively, and a missing key gives Both.
                Direction = (CrossfadeDirection)Enum.Parse(typeof(CrossfadeDirection), Convert.ToString(config.Get("CROSSFADE_DIRECTION", CrossfadeDirection.Both.ToString())), true);
                EvenChristmas = Convert.ToBoolean(config.Get("EVENCHRISTMAS", "True"));
                FeaturedArtist = Convert.ToBoolean(config.Get("FEATUREARTIST", "False"));
                FeaturedArtistMaxDepth = Convert.ToInt32(config.Get("FEATUREARTISTDEPTH", "0"));
                TrackCollisionDepth = Convert.ToInt32(config.Get("TRACKCOLLISIONDEPTH", TrackCollisionDepth.ToString()));
                AutoDetectCrossfade = Convert.ToBoolean(config.Get("AUTODETECTCROSSFADE", "False"));
                AutoDetectCrossfadeThreshold = Convert.ToInt32(config.Get("AUTODETECTCROSSFADETHRESHOLD", "100"));        
                AdvertVolumeValue = Convert.ToInt32(config.Get("ADVERTVOLUMEVALUE", "0"));
                // Falls back to the current ScreenIndex, which on the first read is the
                // constructor's 2.
                ScreenIndex = Convert.ToInt32(config.Get("SCREENINDEX", ScreenIndex.ToString()));
                AdapterIndex = Convert.ToInt32(config.Get("ADAPTERINDEX", AdapterIndex.ToString()));
                ForceResolution = Convert.ToBoolean(config.Get("FORCERESOLUTION", ForceResolution.ToString()));
                LocationX = Convert.ToInt32(config.Get("LOCATIONX", LocationX.ToString()));
                LocationY = Convert.ToInt32(config.Get("LOCATIONY", LocationY.ToString()));
                SizeX = Convert.ToInt32(config.Get("SIZEX", SizeX.ToString()));
                SizeY = Convert.ToInt32(config.Get("SIZEY", SizeY.ToString()));
                BitDepth = Convert.ToInt32(config.Get("BITDEPTH", BitDepth.ToString()));
                RefreshRate = Convert.ToInt32(config.Get("REFRESHRATE", RefreshRate.ToString()));
                VideoWindowsOnTop = Convert.ToBoolean(config.Get("VIDEOONTOP", VideoWindowsOnTop.ToString()));
                // Jukebox enable and previous-track flags keep their current values when absent,
                // whereas JukeboxVoteUp below resets to False.
                JukeboxEnabled = Convert.ToBoolean(config.Get("JUKEBOX", JukeboxEnabled.ToString()));
                JukeboxSubmitPreviousOnChangeTrack = Convert.ToBoolean(config.Get("JUKEBOXPREVIOUS", JukeboxSubmitPreviousOnChangeTrack.ToString()));
                WebBrowserTimeoutInMilliSeconds = Convert.ToInt32(config.Get("WEBBROWSERTIMEOUTINMILLISECONDS", WebBrowserTimeoutInMilliSeconds.ToString()));
                WebBrowserTimeoutImage = Convert.ToString(config.Get("WEBBROWSERTIMEOUTIMAGE", WebBrowserTimeoutImage));
                CustomFilters = Convert.ToString(config.Get("CUSTOMFILTERS", CustomFilters));
                // These three flags use literal False fallbacks, so a missing key switches them
                // off even if they were on in memory.
                SendPlaybackReports = Convert.ToBoolean(config.Get("SENDPLAYBACKREPORTS", "False"));
                JukeboxVoteUp = Convert.ToBoolean(config.Get("JUKEBOXVOTEUP", "False"));
                LayoutPresetEnabled = Convert.ToBoolean(config.Get("LAYOUTPRESETENABLED", "False"));  
                DefaultTickerMessage = Convert.ToString(config.Get("DEFAULTTICKERMESSAGE", ""));
                TickerOverrideSpeedInPx = Convert.ToInt32(config.Get("OVERRIDETICKERSPEED", "0"));
                // Ticker interval falls back to 40 ms when the key is missing.
                TickerUpdateIntervalInMs = Convert.ToInt32(config.Get("TICKERINTERVALMS", "40"));
                // A stored 0 combined with BassAsio output is raised to 1 by the check in the
                // finally block, and the next Write saves that corrected value.
                QueryPlaybackMethod = Convert.ToInt32(config.Get("QUERYPLAYBACKMETHOD", "0"));
                InsertRatioAudio = Convert.ToInt32(config.Get("INSERTRATIOAUDIO", "0"));
                PlaylistSourceTypes = Convert.ToString(config.Get("PLAYBACKREPORTTYPES", String.Empty));
                PlaylistSourceTriggers = Convert.ToString(config.Get("PLAYBACKTRIGGERS", String.Empty));        
                VisualContentCollision = Convert.ToBoolean(config.Get("CONTENTCOLLISION", "False"));
                // Device text and its poll interval fall back to empty and 0; the constructor sets
                // neither.
                DeviceRs232 = Convert.ToString(config.Get("DEVICE", ""));
                DevicePollInterval = Convert.ToInt32(config.Get("DEVICEPOLLINSECONDS", "0"));
                try
                {
                    // An unknown stored interface name is replaced by Interactive instead of
                    // aborting the rest of the read.
                    UserInterfaceMode = (UserInterfaceType)Enum.Parse(typeof(UserInterfaceType), Convert.ToString(config.Get("USERINTERFACEMODE", UserInterfaceMode.ToString())), true);
                }
                catch
                {
                    // Forced migration
                    UserInterfaceMode = UserInterfaceType.Interactive;
                }
                RamDiskMediaPath = Convert.ToString(config.Get("RAMDISKPATH", ""));
                ExternalPlayerApp = Convert.ToString(config.Get("EXTERNALMEDIAAPP", ""));
                ExternalPlayerArgs = Convert.ToString(config.Get("EXTERNALMEDIAARGS", ""));
                MasterVolume = Convert.ToInt32(config.Get("MASTERVOLUME", "80"));
                // The update check interval falls back to 3600 seconds.
                CheckForUpdatesInSeconds = Convert.ToInt32(config.Get("CHECKFORUPDATEINSECONDS", "3600"));
                // Both distribution project ids are parsed as 64-bit values from the text form of
                // the stored value.
                LastDistributionProjectId = Convert.ToInt64(config.Get("LASTDISTRIBUTIONID", "0").ToString());
                CompletedDistributionProjectId = Convert.ToInt64(config.Get("COMPLETEDDISTRIBUTIONID", "0").ToString());
                PlaylistGenerationMode = Convert.ToInt32(config.Get("PLAYLISTMODE", "0"));
                RemoteVolumeAllowed = Convert.ToBoolean(config.Get("REMOTEVOLUMEALLOWED", "False"));
                RemotePauseAllowed = Convert.ToBoolean(config.Get("REMOTEPAUSEALLOWED", "True"));
                // DEVICEID and CHANNELID fill the Bass device and channel ids, which
                // GetChannelSettings reports as AudioCardIndex and AudioChannelIndex.
                BassDeviceId = Convert.ToInt32(config.Get("DEVICEID", "0"));
                BassChannelId = Convert.ToInt32(config.Get("CHANNELID", "0"));
                InterruptEnabled = Convert.ToBoolean(config.Get("INTERRUPTENABLED", "False"));
                // The fallback is a date-time format pattern with several spaces between the date
                // part and the time part, and it is applied whenever the key is missing.
                DisplayClockFormat = Convert.ToString(config.Get("VIDEOCLOCKFORMAT", "dddd dd MMMM    HH:mm"));
                JukeboxAllowedDays = Convert.ToString(config.Get("JUKEBOXALLOWEDDAYS", DefaultPrefsDownloadDays));
                JukeboxAllowedHours = Convert.ToString(config.Get("JUKEBOXALLOWEDHOURS", DefaultPrefsDownloadHours));
                MasterVideoSync = Convert.ToInt32(config.Get("MASTERVIDEOSYNC", "0"));
                CrossFadeVisual = Convert.ToInt32(config.Get("CROSSFADEVISUAL", 0));
                // The constructor does not set ShowWebViewLoading, UseWebViewOffline or
                // UseStreamOffline, so in this class these reads are where they get values.
                ShowWebViewLoading = Convert.ToBoolean(config.Get("SHOWWEBVIEWLOADING", "False"));
                StreamingUrl = Convert.ToString(config.Get("STREAMINGURL", ""));
                HardwareDecoding = Convert.ToBoolean(config.Get("HARDWAREDECODING", "True"));
                ExternalStreamApp = Convert.ToString(config.Get("EXTERNALSTREAMAPP", ""));
                ExternalStreamArgs = Convert.ToString(config.Get("EXTERNALSTREAMARGS", ""));
                // When the key is missing ClearWebView becomes false, unlike the constructor
                // default of true.
                ClearWebView = Convert.ToBoolean(config.Get("CLEARWEBVIEW", "False"));
                // Falls back to True when absent.
                UseWebViewOffline = Convert.ToBoolean(config.Get("USEWEBVIEWOFFLINE", "True"));
                // Ticker colours are stored as colour-name strings and fall back to White on
                // Black.
                TickerForeColour = Convert.ToString(config.Get("TICKERFORECOLOUR", "White"));
                TickerBackColour = Convert.ToString(config.Get("TICKERBACKCOLOUR", "Black"));
                // The IGNORESTREAMIFOFFLINE key fills UseStreamOffline; the key name and property
                // name differ, so a rename must touch Read, Write and AttributeMap together.
                UseStreamOffline = Convert.ToBoolean(config.Get("IGNORESTREAMIFOFFLINE", "False"));
                InteractiveUrl = Convert.ToString(config.Get("INTERACTIVEURL", string.Empty));
                // Placeholders are replaced using the zone id read above, so this line must stay
                // after CHANNEL_ID is read; the substituted URL, not the template, is what Write
                // later saves.
                InteractiveUrl = PlayItemTimed.ReplaceUrlPlaceHolders(InteractiveUrl, DownloadPlayer.GeneralSettings.LicenceKey, ZoneId.ToString(), DownloadPlayer.GeneralSettings.StoreId, 0);
                // Telemetry intervals fall back to 0 seconds.
                GetTelemetryInSeconds = Convert.ToInt32(config.Get("GETTELEMETRYINSECONDS", 0));
                ExpireTelemetryInSeconds = Convert.ToInt32(config.Get("EXPIRETELEMETRYINSECONDS", 0));          
                Compressor = Convert.ToBoolean(config.Get("AUDIOCOMPRESSOR", "False"));
                // The compressor index falls back to -1, while the compressor flag falls back to
                // False.
                CompressorIndex = Convert.ToInt32(config.Get("AUDIOCOMPRESSORINDEX", -1));
                // The Waved client id, secret and venue fall back to empty strings.
                WavedClientId = Convert.ToString(config.Get("WAVEDCLIENTID", ""));
                WavedSecret = Convert.ToString(config.Get("WAVEDSECRET", ""));
                WavedVenueId = Convert.ToString(config.Get("WAVEDVENUEID", ""));
                WavedPollInSeconds = Convert.ToInt32(config.Get("WAVEDPOLLINSECONDS", 0));
                // Without a stored URL, the static WavedSettings.Url is used, so changing that
                // static changes the fallback for every channel file that lacks the key.
                WavedUrl = Convert.ToString(config.Get("WAVEDURL", Player.Trigger.Waved.WavedSettings.Url));
            }
            catch (Exception ex)
            {
                // Only the first failing key is logged, because the read stops at that point.
                LogWriter.WriteLine(_channelIndex, "Player Settings Read " + ex, LogMode.Error, SourceThread.Player);
            }
            finally
            {
                // Runs on every path, including the early returns and a failed read, so a partly
                // read file still ends in a consistent mode set.
                CheckConfiguration(_channelIndex,_platform);
            }
        }

        /// <summary>
        /// Saves every setting to this channel's file. Returns false for channel 0, an empty root
        /// path, or any exception, which is logged; true only after the file is written.
        /// </summary>
        public bool Write()
        {
            // Key names here must match the ones Read looks up exactly, since a key renamed on one
            // side makes the other side use its fallback.
            try
            {
                //Do not save default channel
                if (_channelIndex == 0)
                {
                    // Returning false for channel 0 is expected here and is not logged.
                    return false;
                }

                if (string.IsNullOrEmpty(_appPath))
                {
                    // An empty or null root likewise returns false without logging.
                    return false;
                }

                var dir = Path.Combine(_appPath, DirConfig);

                if (!Directory.Exists(dir))
                {
                    // The folder is created so that the file path exists before config.Write.
                    Directory.CreateDirectory(dir);
                }

                // Invariant culture applies only to LASTUPDATED; numbers are written through their
                // default ToString.
                var culture = CultureInfo.InvariantCulture;

                var fileName = FileName(_channelIndex, _appPath);
                // A new ConfigFile is built on each call, using the same section as Read.
                var config = new ConfigFile(fileName, Setting.SectionSetting);
                config.Set("DEFAULT_NAME", ZoneName);
                config.Set("CHANNEL_ID", ZoneId.ToString());
                config.Set("USERINTERFACEMODE", UserInterfaceMode.ToString());
                config.Set("AUDIOCARD", AudioRenderer);
                // Convert.ToString of an enum writes its name, which Read parses back
                // case-insensitively.
                config.Set("AUDIOBALANCE", Convert.ToString(Balance));
                config.Set("HASVIDEO", HasVideo.ToString());
                config.Set("HASAUDIO", HasAudio.ToString());
                config.Set("DEVICEID", BassDeviceId.ToString());
                config.Set("CHANNELID", BassChannelId.ToString());

                // The output mode is saved as its name, including any change CheckConfiguration
                // made.
                config.Set("VIDEOMODE", VideoOutputMode.ToString());
                config.Set("CROSSFADEVISUAL", CrossFadeVisual.ToString());
                // If CheckConfiguration has run since the mode last changed, a BassAsio channel
                // stores 1 here.
                config.Set("QUERYPLAYBACKMETHOD", QueryPlaybackMethod.ToString());
                //Gain
                config.Set("MASTERVOLUME", MasterVolume.ToString());
                config.Set("ADVERTVOLUMEVALUE", AdvertVolumeValue.ToString());

                //Crossfade
                config.Set("CROSSFADE_DURATION", CrossFade.Duration.ToString());
                config.Set("CROSSFADE_MIN", CrossFade.MinVolume.ToString());
                config.Set("CROSSFADE_MAX", CrossFade.MaxVolume.ToString());
                config.Set("CROSSFADE_SPEED", CrossFade.Speed.ToString());
                config.Set("CROSSFADE_DIRECTION", CrossFade.Direction.ToString());

                config.Set("AUTODETECTCROSSFADE", AutoDetectCrossfade.ToString());
                config.Set("AUTODETECTCROSSFADETHRESHOLD", AutoDetectCrossfadeThreshold.ToString());

                config.Set("CUEOUTMUSIC_DURATION", CueOutMusic.ToString());
                config.Set("CUEOUTADVERT_DURATION", CueOutAdvert.ToString());

                // ChannelGroupId is saved under CHANNELGROUP, and ToString shows it under the
                // Lastgroup label.
                config.Set("CHANNELGROUP", ChannelGroupId.ToString());
                // Must use the same format and culture as the ParseExact in Read, or the stored
                // stamp will fail to parse and revert to the default.
                config.Set("LASTUPDATED", LastUpdated.ToString(DefaultDateTimeFormat, culture));
                // Three separate distribution keys follow, and Read parses each one back as a
                // 64-bit value.
                config.Set("DISTRIBUTIONID", DistributionId.ToString());
                config.Set("LASTDISTRIBUTIONID", LastDistributionProjectId.ToString());
                config.Set("COMPLETEDDISTRIBUTIONID", CompletedDistributionProjectId.ToString());
                config.Set("CHECKFORUPDATEINSECONDS", CheckForUpdatesInSeconds.ToString());
                config.Set("PLAYLISTMODE", PlaylistGenerationMode.ToString());

                config.Set("EVENCHRISTMAS", EvenChristmas.ToString());
                config.Set("FEATUREARTIST", FeaturedArtist.ToString());
                config.Set("FEATUREARTISTDEPTH", FeaturedArtistMaxDepth.ToString());
                config.Set("INSERTRATIOAUDIO", InsertRatioAudio.ToString());
                config.Set("INTERRUPTENABLED", InterruptEnabled.ToString());

                // The saved collision depths are the ones Update last received or Read last
                // loaded.
                config.Set("ARTISTCOLLISIONDEPTH", ArtistCollisionDepth.ToString());
                config.Set("TRACKCOLLISIONDEPTH", TrackCollisionDepth.ToString());
                config.Set("CONTENTCOLLISION", VisualContentCollision.ToString());
               
                // Window geometry and display values are stored as plain integers and booleans,
                // and each has a current-value fallback in Read.
                config.Set("SCREENINDEX", ScreenIndex.ToString());
                config.Set("ADAPTERINDEX", AdapterIndex.ToString());
                config.Set("FORCERESOLUTION", ForceResolution.ToString());
                config.Set("LOCATIONX", LocationX.ToString());
                config.Set("LOCATIONY", LocationY.ToString());
                config.Set("SIZEX", SizeX.ToString());
                config.Set("SIZEY", SizeY.ToString());
                config.Set("BITDEPTH", BitDepth.ToString());
                config.Set("REFRESHRATE", RefreshRate.ToString());
                config.Set("VIDEOONTOP", VideoWindowsOnTop.ToString());
                config.Set("CUSTOMFILTERS", CustomFilters);
                config.Set("LAYOUTPRESETENABLED", LayoutPresetEnabled.ToString());
                config.Set("MASTERVIDEOSYNC",MasterVideoSync.ToString());
                config.Set("VIDEOCLOCKFORMAT", DisplayClockFormat);

                config.Set("DEFAULTTICKERMESSAGE", DefaultTickerMessage);
                config.Set("OVERRIDETICKERSPEED", TickerOverrideSpeedInPx.ToString());
                // TICKERINTERVALMS is saved from the current value, so a channel that once took
                // the 40 ms fallback now stores 40 explicitly.
                config.Set("TICKERINTERVALMS", TickerUpdateIntervalInMs.ToString());
                config.Set("TICKERFORECOLOUR", TickerForeColour.ToString());
                config.Set("TICKERBACKCOLOUR", TickerBackColour.ToString());

                config.Set("WEBBROWSERTIMEOUTINMILLISECONDS", WebBrowserTimeoutInMilliSeconds.ToString());
                config.Set("WEBBROWSERTIMEOUTIMAGE", WebBrowserTimeoutImage);
                // Jukebox enable, previous-track and vote flags are saved as "True" or "False".
                config.Set("JUKEBOX", JukeboxEnabled.ToString());
                config.Set("JUKEBOXPREVIOUS", JukeboxSubmitPreviousOnChangeTrack.ToString());
                config.Set("JUKEBOXVOTEUP", JukeboxVoteUp.ToString());
                config.Set("JUKEBOXALLOWEDDAYS", JukeboxAllowedDays);
                config.Set("JUKEBOXALLOWEDHOURS", JukeboxAllowedHours);
                config.Set("SENDPLAYBACKREPORTS", SendPlaybackReports.ToString());
                // PLAYBACKTRIGGERS and PLAYBACKREPORTTYPES store PlaylistSourceTriggers and
                // PlaylistSourceTypes; the key names differ from the property names.
                config.Set("PLAYBACKTRIGGERS",PlaylistSourceTriggers.ToString());
                config.Set("PLAYBACKREPORTTYPES", PlaylistSourceTypes);

                //Misc
                config.Set("EXTERNALMEDIAAPP", ExternalPlayerApp);
                config.Set("EXTERNALMEDIAARGS", ExternalPlayerArgs);
                config.Set("EXTERNALSTREAMAPP", ExternalStreamApp);
                config.Set("EXTERNALSTREAMARGS", ExternalStreamArgs);
                config.Set("RAMDISKPATH", RamDiskMediaPath);               
                // DEVICE holds the DeviceRs232 text, paired with its poll interval on the next
                // line.
                config.Set("DEVICE", DeviceRs232);
                config.Set("DEVICEPOLLINSECONDS", DevicePollInterval.ToString());
                // RemoteVolumeAllowed is saved with any iOS override applied, so on iOS it is
                // stored as False once a check has run.
                config.Set("REMOTEVOLUMEALLOWED", RemoteVolumeAllowed.ToString());
                config.Set("REMOTEPAUSEALLOWED", RemotePauseAllowed.ToString());
                config.Set("SHOWWEBVIEWLOADING",ShowWebViewLoading.ToString());
                config.Set("STREAMINGURL",StreamingUrl.ToString());
                config.Set("HARDWAREDECODING",HardwareDecoding.ToString());
                config.Set("CLEARWEBVIEW", ClearWebView.ToString());
                config.Set("USEWEBVIEWOFFLINE", UseWebViewOffline.ToString());
                config.Set("IGNORESTREAMIFOFFLINE", UseStreamOffline.ToString());
                // Stores the URL after placeholder substitution from Read, so the original
                // placeholders are not kept in the file.
                config.Set("INTERACTIVEURL", InteractiveUrl.ToString());
                config.Set("GETTELEMETRYINSECONDS", GetTelemetryInSeconds.ToString());
                config.Set("EXPIRETELEMETRYINSECONDS", ExpireTelemetryInSeconds.ToString());
                config.Set("AUDIOCOMPRESSOR", Compressor.ToString());
                config.Set("AUDIOCOMPRESSORINDEX", CompressorIndex.ToString());
                // The Waved values are saved unchanged under their own keys, which are the names
                // Read looks up.
                config.Set("WAVEDCLIENTID", WavedClientId.ToString());
                config.Set("WAVEDSECRET", WavedSecret.ToString());
                config.Set("WAVEDVENUEID", WavedVenueId.ToString());
                config.Set("WAVEDPOLLINSECONDS", WavedPollInSeconds.ToString());
                config.Set("WAVEDURL", WavedUrl);

                // The method returns true only after config.Write returns without throwing; any
                // failure before or during it returns false through the catch.
                config.Write(fileName);

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "Player Settings Write " + ex, LogMode.Error, SourceThread.Player);
                // The error is logged with the channel index and the full exception text.
                return false;
            }
        }

        /// <summary>
        /// Builds the line-per-setting summary using SettingFormatter. A failure partway is logged
        /// and the lines built so far are still returned.
        /// </summary>
        public override string ToString()
        {
            // Built in a fixed order with one AppendLine per setting, so the output has one
            // setting per line.
            var response = new StringBuilder();

            try
            {
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Artistcollision,ArtistCollisionDepth.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Trackcollision, TrackCollisionDepth.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Audiorenderer, AudioRenderer));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Balance, Balance.ToString()));
                // ChannelGroupId appears under the Lastgroup label.
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Lastgroup, ChannelGroupId.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Autodetectcrossfade, AutoDetectCrossfade.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Autodetectcrossfadethreshold, AutoDetectCrossfadeThreshold.ToString()));
                // Crossfade lines read from the CrossFade object, the same source Write saves.
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Crossfadeduration, CrossFade.Duration.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Crossfademin, CrossFade.MinVolume.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Crossfademax, CrossFade.MaxVolume.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Crossfadespeed, CrossFade.Speed.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Crossfadedirection, CrossFade.Direction.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.CueOutMusic, CueOutMusic.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.CueOutAdvert, CueOutAdvert.ToString()));
                // Uses the invariant culture here, not DefaultDateTimeFormat, so this text differs
                // in form from the stamp stored in the file.
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Lastupdated, LastUpdated.ToString(CultureInfo.InvariantCulture)));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Name, ZoneName));
                // ZoneId appears under the Channelid label.
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Channelid, ZoneId.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Distributionid, DistributionId.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Evenchristmas, EvenChristmas.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Featuredartist, FeaturedArtist.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Featuredartistmaxdepth, FeaturedArtistMaxDepth.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Advertvolumevalue, AdvertVolumeValue.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Screenindex, ScreenIndex.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Forceresolution, ForceResolution.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Locationx, LocationX.ToString()));
                // Locaationy is the attribute name used for the Y position.
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Locaationy, LocationY.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Sizex, SizeX.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Sizey, SizeY.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Refreshrate, RefreshRate.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Bitdepth, BitDepth.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Hasvideo, HasVideo.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Hasaudio, HasAudio.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Videoontop, VideoWindowsOnTop.ToString()));
                // Videomode here is a different attribute from Videooutputmode in AttributeMap,
                // though both concern VideoOutputMode.
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Videomode, VideoOutputMode.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Jukeboxenabled, JukeboxEnabled.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Jukeboxprevious, JukeboxSubmitPreviousOnChangeTrack.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Jukeboxvoteup, JukeboxVoteUp.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Jukeboxalloweddays, JukeboxAllowedDays));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Jukeboxallowedhours, JukeboxAllowedHours));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Webbrowsertimeoutinmilliseconds, WebBrowserTimeoutInMilliSeconds.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Webbrowsertimeoutimage,WebBrowserTimeoutImage));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Customfilters, CustomFilters));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Sendplaybackreports, SendPlaybackReports.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Layoutpresetenabled, LayoutPresetEnabled.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Defaulttickermessage, DefaultTickerMessage));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Overridetickerspeed, TickerOverrideSpeedInPx.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Tickerupdateintervalms, TickerUpdateIntervalInMs.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.TickerForeColour, TickerForeColour));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.TickerBackColour, TickerBackColour));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Queryplaybackmethod, QueryPlaybackMethod.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Insertaudioratio, InsertRatioAudio.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Playlistsourcetypes, PlaylistSourceTypes));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Playlistsourcetriggers, PlaylistSourceTriggers));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Contentcollision, VisualContentCollision.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Devicepoll, DevicePollInterval.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Device, DeviceRs232));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Ramdiskpath, RamDiskMediaPath));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Extapp, ExternalPlayerApp));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Extargs, ExternalPlayerArgs));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.ExtStreamApp, ExternalStreamApp));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.ExtStreamArgs, ExternalStreamArgs));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Mastervolume, MasterVolume.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Checkforupdatesinseconds, CheckForUpdatesInSeconds.ToString()));
                // Labelled with the Distributionid attribute already used for DistributionId
                // above, so the summary holds that label twice with two different values.
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Distributionid, LastDistributionProjectId.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.CompletedDistributionid, CompletedDistributionProjectId.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Playlistgeneratormode, PlaylistGenerationMode.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Remotevolumeallowed, RemoteVolumeAllowed.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Remotepauseallowed, RemotePauseAllowed.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Uimode, UserInterfaceMode.ToString()));
                // Bassdevice and Basschannel lines show BassDeviceId and BassChannelId, not the
                // zone id.
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Bassdevice, BassDeviceId.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Basschannel, BassChannelId.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Interruptenabled, InterruptEnabled.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Videodatetimeformat, DisplayClockFormat));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Mastervideosync, MasterVideoSync.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Crossfadevisual, CrossFadeVisual.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.ShowWebViewLoading, ShowWebViewLoading.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.StreamingUrl, StreamingUrl.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.HardwareDecoding, HardwareDecoding.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.ClearWebView, ClearWebView.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.UseWebViewOffline, UseWebViewOffline.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.UseStreamOffline, UseStreamOffline.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.InteractiveUrl, InteractiveUrl.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.GetTelemetryInSeconds, GetTelemetryInSeconds.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.ExpireTelemetryInSeconds, ExpireTelemetryInSeconds.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Compressor, Compressor.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.CompressorIndex, CompressorIndex.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.WavedClientId, WavedClientId.ToString()));
                // The WavedSecret value is included like any other setting, so the summary text
                // contains it.
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.WavedSecret, WavedSecret.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.WavedVenueId, WavedVenueId.ToString()));
                response.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.WavedPollInSeconds, WavedPollInSeconds.ToString()));
            }
            catch (Exception ex)
            {
                // Logs under the base-class Index rather than _channelIndex.
                LogWriter.WriteLine(Index, "Player Settings ToString " + ex, LogMode.Error, SourceThread.Player);
            }
            // Returns whatever was appended before any failure, which can be an empty string.
            return response.ToString();
        }

        /// <summary>
        /// Maps each attribute to the property name it sets. Several attributes share a property,
        /// such as Userinterfacemode and Uimode, and Checkinseconds and Checkforupdatesinseconds.
        /// Crossfade attributes name the base-class members Duration, MinVolume, MaxVolume and
        /// Speed.
        /// </summary>
        public static readonly Hashtable AttributeMap = new Hashtable()
        {
            {ConfigurationAttribute.Hasvideo, "HasVideo"},
            {ConfigurationAttribute.Playlistgeneratormode, "PlaylistGenerationMode"},
            {ConfigurationAttribute.Playlistsourcetypes, "PlaylistSourceTypes"},
            {ConfigurationAttribute.Playlistsourcetriggers, "PlaylistSourceTriggers"},
            {ConfigurationAttribute.Userinterfacemode, "UserInterfaceMode"},
            {ConfigurationAttribute.Uimode, "UserInterfaceMode"},
            {ConfigurationAttribute.Jukeboxenabled, "JukeboxEnabled"},
            {ConfigurationAttribute.Mastervolume, "MasterVolume"},
            {ConfigurationAttribute.Sendsignaldata, "SendSignalData"},
            {ConfigurationAttribute.Trackcollision, "TrackCollisionDepth"},
            {ConfigurationAttribute.Artistcollision, "ArtistCollisionDepth"},
            {ConfigurationAttribute.Videoartisttitle, "OsdTrackInfoTimeOut"},
            {ConfigurationAttribute.Videodatetimeformat, "DisplayClockFormat"},
            {ConfigurationAttribute.Videoosdlogo, "OsdLogoTimeOut"},
            {ConfigurationAttribute.Checkinseconds, "CheckForUpdatesInSeconds"},
            {ConfigurationAttribute.Checkforupdatesinseconds, "CheckForUpdatesInSeconds"},
            {ConfigurationAttribute.Contentcollision, "VisualContentCollision"},
            {ConfigurationAttribute.Videooutputmode, "VideoOutputMode"},
            {ConfigurationAttribute.Insertaudioratio, "InsertRatioAudio"},
            {ConfigurationAttribute.Sendplaybackreports, "SendPlaybackReports"},
            {ConfigurationAttribute.Queryplaybackmethod, "QueryPlaybackMethod"},
            {ConfigurationAttribute.Remotepauseallowed, "RemotePauseAllowed"},
            {ConfigurationAttribute.Remotevolumeallowed, "RemoteVolumeAllowed"},
            {ConfigurationAttribute.Layoutpresetenabled, "LayoutPresetEnabled"},
            {ConfigurationAttribute.Jukeboxvoteup, "JukeboxVoteUp"},
            {ConfigurationAttribute.Jukeboxalloweddays, "JukeboxAllowedDays"},
            {ConfigurationAttribute.Jukeboxallowedhours, "JukeboxAllowedHours"},
            {ConfigurationAttribute.Defaulttickermessage, "DefaultTickerMessage"},
            {ConfigurationAttribute.Jukeboxprevious, "JukeboxSubmitPreviousOnChangeTrack"},
            {ConfigurationAttribute.Overridetickerspeed, "TickerOverrideSpeedInPx"},
            {ConfigurationAttribute.Tickerupdateintervalms, "TickerUpdateIntervalInMs"},
            { ConfigurationAttribute.Crossfadeduration, "Duration"},
            { ConfigurationAttribute.Crossfademin, "MinVolume"},
            { ConfigurationAttribute.Crossfademax, "MaxVolume"},
            { ConfigurationAttribute.Crossfadespeed, "Speed"},
            { ConfigurationAttribute.Autodetectcrossfade, "AutoDetectCrossfade"},
            { ConfigurationAttribute.Autodetectcrossfadethreshold, "AutoDetectCrossfadeThreshold"},
            { ConfigurationAttribute.Featuredartist, "FeaturedArtist"},
            { ConfigurationAttribute.Featuredartistmaxdepth, "FeaturedArtistMaxDepth"},
            { ConfigurationAttribute.Webbrowsertimeoutinmilliseconds, "WebBrowserTimeoutInMilliSeconds"},
            { ConfigurationAttribute.Webbrowsertimeoutimage, "WebBrowserTimeoutImage"},
            { ConfigurationAttribute.Customfilters, "CustomFilters"},
            { ConfigurationAttribute.Interruptenabled, "InterruptEnabled"},
            { ConfigurationAttribute.Crossfadevisual, "CrossFadeVisual"},
            { ConfigurationAttribute.ShowWebViewLoading,"ShowWebViewLoading"},
            { ConfigurationAttribute.StreamingUrl,"StreamingUrl"},
            { ConfigurationAttribute.HardwareDecoding,"HardwareDecoding"},
            { ConfigurationAttribute.CueOutMusic ,"CueOutMusic"},
            { ConfigurationAttribute.CueOutAdvert,"CueOutAdvert"},
            { ConfigurationAttribute.Extapp,"ExternalPlayerApp"},
            { ConfigurationAttribute.Extargs,"ExternalPlayerArgs"},
            { ConfigurationAttribute.ExtStreamApp,"ExternalStreamApp"},
            { ConfigurationAttribute.ExtStreamArgs,"ExternalStreamArgs"},
            { ConfigurationAttribute.ClearWebView, "ClearWebView"},
            { ConfigurationAttribute.UseWebViewOffline,"UseWebViewOffline"},
            { ConfigurationAttribute.TickerForeColour,"TickerForeColour"},
            { ConfigurationAttribute.TickerBackColour,"TickerBackColour"},
            { ConfigurationAttribute.Evenchristmas, "EvenChristmas"},
            { ConfigurationAttribute.UseStreamOffline, "UseStreamOffline"},
            { ConfigurationAttribute.InteractiveUrl, "InteractiveUrl"},
            { ConfigurationAttribute.GetTelemetryInSeconds, "GetTelemetryInSeconds"},
            { ConfigurationAttribute.ExpireTelemetryInSeconds, "ExpireTelemetryInSeconds"},
            { ConfigurationAttribute.Compressor, "Compressor"},
            { ConfigurationAttribute.CompressorIndex, "CompressorIndex"},
            { ConfigurationAttribute.WavedClientId, "WavedClientId"},
            { ConfigurationAttribute.WavedSecret, "WavedSecret"},
            { ConfigurationAttribute.WavedVenueId, "WavedVenueId"},
            { ConfigurationAttribute.WavedPollInSeconds, "WavedPollInSeconds"},
        };

    }
}
