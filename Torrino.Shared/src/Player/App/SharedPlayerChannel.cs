/*
 * Runs one playback channel on its own thread. PlayerProcess waits for a channel database and a
 * ready downloader, then calls Init to load the timetables, adverts, interrupts, library and
 * visuals. After that it loops, ticking about every 100 ms to run the pending command and decide
 * what plays next. Nothing is rendered here: play, pause, seek, visual and status changes go out
 * as events. Other threads put work in the single _channelCommand slot, and RunCommand maps it
 * through CommandTable to a nested handler created by reflection. Periodic update checks run on a
 * second thread and set a flag that makes the player thread re-run Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Torrino.Shared.Configuration;
using Torrino.Shared.Database;
using Torrino.Shared.Device;
using Torrino.Shared.Discover;
using Torrino.Shared.Downloader;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Common;
using Torrino.Shared.Models.Ui;
using Torrino.Shared.Player.Command;
using Torrino.Shared.Player.Tickers;
using Torrino.Shared.Player.Trigger;
using Torrino.Shared.Player.Trigger.Waved;
using Torrino.Shared.Server;
using Torrino.Shared.Utilities;
using Torrino.Shared.Video;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Api;

namespace Torrino.Shared.Player.App
{
    /// <summary>
    /// The heart and soul of the player.
    /// Primary aim was to keep all non video UI components outside of this class e.g. webbrowser, bass.dll etc
    /// So no notion of an onscreen image, video preview or sound but all these need to occur.
    /// Therefore the entire functionality of the player is driven by calls to background intents e.g. play, next, next on completion
    /// Animations or third party software handle the visual output etc
    /// The assumption being that the player could produce sound but no visuals if animations or third party output not enabled.
    /// </summary>
    public class SharedPlayerChannel
    {
        /// <summary>
        ///  No Advert
        /// </summary>
        private const int CrossfadeZero = 0;
        /// <summary>
        /// Fade the advert after the track
        /// </summary>
        private const int CrossfadeOne = 1;
        /// <summary>
        /// Play advert immediately
        /// </summary>
        private const int CrossfadeInterrupt = -1;
        /// <summary>
        /// Scene preset names are built as prefix + channel index + preset file. For example,
        /// channel 2 with preset 1 looks up "Channel2PresetScene1.xml" in the branding playlist,
        /// which Init fills through LoadSkins.
        /// </summary>
        private const string FileScenePrefix = "Channel";
        /// <summary>
        /// Preset 1 is sent from Init once visuals are loaded, when layout presets are enabled.
        /// Play also sends it when a visual request starts.
        /// </summary>
        private const string FileScenePreset1 = "PresetScene1.xml";
        /// <summary>
        /// Play chooses preset 2 for an advert that carries both audio and video.
        /// </summary>
        private const string FileScenePreset2 = "PresetScene2.xml";
        /// <summary>
        /// Play chooses preset 3 for a non-advert item that has audio but no video.
        /// </summary>
        private const string FileScenePreset3 = "PresetScene3.xml";

        /// <summary>
        /// Play state changed
        /// </summary>
        public delegate void ChangePlayState(object sender, PlayStateEventArgs e);

        /// <summary>
        /// Interrupt processed
        /// </summary>
        public delegate void InterruptChanged(object sender,InterruptItemEventArgs e);

        /// <summary>
        /// Is the channel playing?
        /// </summary>
        public delegate bool IsPlayerPlaying(object sender, PlayItemEventArgs e);

        /// <summary>
        /// Jukebox requests changed
        /// </summary>
        public delegate void JukeboxRequestsChanged(object sender, EventArgs e);

        /// <summary>
        /// Item changed
        /// </summary>
        public delegate void MediaRatingChanged(object sender, PlayItemEventArgs e);

        /// <summary>
        /// Play request
        /// </summary>
        public delegate void PlayTrack(object sender, PlayItemEventArgs e);

        /// <summary>
        /// Visual Item changed
        /// </summary>
        public delegate void PlayVisualItem(object sender, PlayItemEventArgs e);

        /// <summary>
        /// Playlist changed
        /// </summary>
        public delegate void PlaylistChanged(object sender, PlaylistEventArgs e);

        /// <summary>
        /// Playlist loading
        /// </summary>
        public delegate void PlaylistLoading(object sender, PlaylistEventArgs e);

        /// <summary>
        /// Update user interface
        /// </summary>
        public delegate void PositionChanged(object sender, PlayItemEventArgs e);

        /// <summary>
        /// Settings changed
        /// </summary>
        public delegate void SettingsChanged(object sender, EventArgs e);

        /// <summary>
        /// Video Window changed
        /// </summary>
        public delegate void ToggleVideoWindowChanged(object sender, EventArgs e);

        /// <summary>
        /// Track changed
        /// </summary>
        public delegate void TrackChanged(object sender, PlayItemEventArgs e);

        /// <summary>
        /// Unable to play
        /// </summary>
        public delegate void UnableToPlayTrack(object sender, PlayItemEventArgs e);

        /// <summary>
        /// User play lists
        /// </summary>
        public delegate void UserPlaylistChanged(object sender, EventArgs e);

        /// <summary>
        /// Scrubber changed
        /// </summary>
        public delegate void UserSeekChanged(object sender, float position);

        /// <summary>
        /// Maps player commands to their command handlers
        /// </summary>
        public static readonly Hashtable CommandTable = new Hashtable
        {
            {PlayerCommands.StreamOnHour, typeof(StreamUrlOnHour).FullName},
            {PlayerCommands.StreamUrlNow, typeof(StreamUrlNow).FullName},
            {PlayerCommands.ResumeTimeTableOnHour, typeof(ResumeTimeTableOnHour).FullName},
            {PlayerCommands.DiscoverRemoveItem, typeof(DiscoverRemoveItem).FullName},
            {PlayerCommands.DiscoverReorderItem, typeof(DiscoverReorderItem).FullName},
            {PlayerCommands.DiscoverClear, typeof(DiscoverClear).FullName},
            {PlayerCommands.DiscoverPause, typeof(DiscoverPause).FullName},
            {PlayerCommands.DiscoverResume, typeof(DiscoverResume).FullName},
            {PlayerCommands.InterruptTouch, typeof(InterruptTouch).FullName},
            {PlayerCommands.InterruptKeyboard, typeof(InterruptKeyboard).FullName},
            {PlayerCommands.PlayAdvertByName, typeof(PlayAdvertByName).FullName},
            {PlayerCommands.ResyncUserPlaylists, typeof(ResyncUserPlaylists).FullName},
            {PlayerCommands.SaveChannelSettings, typeof(SaveChannelSettings).FullName},
            {PlayerCommands.SaveSettings, typeof(SaveSettings).FullName},
            {PlayerCommands.Next, typeof(PlayNextTrack).FullName},
            {PlayerCommands.Previous, typeof(PlayPreviousTrack).FullName},
            {PlayerCommands.PlayByIndex, typeof(PlayByIndex).FullName},
            {PlayerCommands.PlayByFileName, typeof(PlayByFileName).FullName},
            {PlayerCommands.QueueByFileName, typeof(QueueByFileName).FullName},
            {PlayerCommands.PlayNextByIndex, typeof(PlayNextByIndex).FullName},
            {PlayerCommands.UpdateStop, typeof(UpdateStop).FullName},
            {PlayerCommands.UpdateStart, typeof(UpdateStart).FullName},
            {PlayerCommands.Play, typeof(StatePlay).FullName},
            {PlayerCommands.Pause, typeof(StatePause).FullName},
            {PlayerCommands.Seek, typeof(StateSeek).FullName},
            {PlayerCommands.RatingChange, typeof(RatingChange).FullName},
            {PlayerCommands.LoadPreviewPlaylist, typeof(LoadPreviewPlaylist).FullName},
            {PlayerCommands.Shuffle, typeof(PlaylistShuffle).FullName},
            {PlayerCommands.ShuffleFeatureArtist, typeof(PlaylistFeaturedArtist).FullName},
            {PlayerCommands.ShuffleBpm, typeof(PlaylistShuffleBpm).FullName},
            {PlayerCommands.ReturnToTimeTable, typeof(ReturnToTimeTable).FullName},
            {PlayerCommands.ResumeTimetable, typeof(ReturnToTimeTable).FullName},
            {PlayerCommands.DeleteUserPlaylist, typeof(UserPlaylistDelete).FullName},
            {PlayerCommands.CreateUserPlaylist, typeof(UserPlaylistCreate).FullName},
            {PlayerCommands.SaveAppendPlaylist, typeof(UserPlaylistSave).FullName},
            {PlayerCommands.SaveUserPreviewPlaylist, typeof(UserPlaylistSavePreview).FullName},
            {PlayerCommands.SaveAndPlayUserPreviewPlaylist, typeof(UserPlaylistSavePreviewPlay).FullName},
            {PlayerCommands.PlayUserPlaylist, typeof(LoadUserPlaylist).FullName},
            {PlayerCommands.PlayUserPlaylistNow, typeof(LoadUserPlaylist).FullName},
            {PlayerCommands.PlayUserPlaylistNext, typeof(LoadUserPlaylist).FullName},
            {PlayerCommands.SchedulePlaylist, typeof(ScheduleUserPlaylist).FullName},
            {PlayerCommands.LoadPlaylist, typeof(LoadPlaylist).FullName},
            {PlayerCommands.Reinit, typeof(ReInitialise).FullName},
            {PlayerCommands.CheckForUpdates, typeof(CheckForInternetUpdates).FullName},
            {PlayerCommands.DownloadUpdatesNow, typeof(CheckForInternetUpdates).FullName},
            {PlayerCommands.RefreshUserLists, typeof(LoadUserPlaylists).FullName},
            {PlayerCommands.ReloadChannelSettingsFromDisk, typeof(LoadChannelSettingsFromDisk).FullName},
            {PlayerCommands.SetAudioCard, typeof(SaveAudioVideo).FullName},
            {PlayerCommands.InterruptCameraPlayByFileName, typeof(InterruptCameraPlayFile).FullName},
            {PlayerCommands.InterruptCamera, typeof(InterruptCamera).FullName},
            {PlayerCommands.InterruptPlayByFileName, typeof(InterruptPlayFile).FullName},
            {PlayerCommands.InterruptLoadPlaylist,typeof(InterruptLoadPlaylist).FullName},
            {PlayerCommands.PlayUrl, typeof(PlayUrl).FullName},
            {PlayerCommands.ReloadTicker,typeof(ReloadTicker).FullName},
            {PlayerCommands.SetEnergy, typeof(LoadEnergyPlaylist).FullName}
        }; 

        /// <summary>
        /// Database Access Object
        /// </summary>
        protected IDataSource Database;

        /// <summary>
        /// Advert to interrupt play request after playback item
        /// </summary>
        protected PlayItem CurrentAdvert;

        /// <summary>
        /// Timed advert to interrupt play request
        /// </summary>
        protected PlayItem CurrentTimedAdvert;

        /// <summary>
        /// Change track on the next back ground worker call?
        /// </summary>
        protected bool NextTrack;

        /// <summary>
        /// Working variable, counter until server updates checked
        /// </summary>
        private int _checkForUpdatesCount;

        /// <summary>
        /// Working variable, update check completed
        /// </summary>
        private bool _checkForUpdatesReady;

        /// <summary>
        /// Working variable, focus timer
        /// </summary>
        private int _osdOnScreenCounter;

        /// <summary>
        /// Working variable, focus timer
        /// </summary>
        private int _textOnScreenCounter;

        /// <summary>
        /// Today's date
        /// </summary>
        private DateTime _todaysDate;

        /// <summary>
        /// Backing store for current time table profile
        /// </summary>
        private TimeTableBase _visualsTimeTablePrimary;

        /// <summary>
        /// Backing store for current time table profile
        /// </summary>
        private TimeTableBase _visualTimeTableSecondary;

        /// <summary>
        /// Adverts that play according to the current playlist
        /// </summary>
        private Playlist _advertPlaylist;

        /// <summary>
        /// Adverts that play according to the current time
        /// </summary>
        private Playlist _timedAdvertPlaylist;

        /// <summary>
        /// Store UI Skins in this list.
        /// </summary>
        private Playlist _playerBranding;

        /// <summary>
        /// Local files
        /// </summary>
        private Playlist _playerDownloads;

        /// <summary>
        /// Cached library list for dynamic playlist creation
        /// </summary>
        private Playlist _playerEventDownloads;

        /// <summary>
        /// Create preview playlists using this list.
        /// </summary>
        private Playlist _playerPreview;

        /// <summary>
        /// Tickers
        /// </summary>
        protected RssFeeds RssFeeds;

        /// <summary>
        /// Play back list
        /// </summary>
        protected PlayHistory PlayBack;

        /// <summary>
        /// User Playlists
        /// </summary>
        protected PlaylistIo PlaylistHandler;

        /// <summary>
        /// Moves local files to a temporary media store for video and cleanup playback
        /// </summary>
        private RamDiskFileSystem _ramDiskManager;

        /// <summary>
        /// Main player thread
        /// </summary>
        private Thread _playerThread;

        /// <summary>
        /// Thread to check for internet updates at specified interval.
        /// </summary>
        private Thread _playerUpdateThread;

        /// <summary>
        /// Call Waved api
        /// </summary>
        private ITelemetryWorker _wavedTelemetry;

        /// <summary>
        /// Gets or sets the player settings.
        /// </summary>
        /// <value>
        /// The player settings.
        /// </value>
        public PlayerSettings Settings;

        /// <summary>
        /// Time slot trigger assets
        /// </summary>
        public ITriggers Rules { get; set; }

        /// <summary>
        /// Time slot trigger engine
        /// </summary>
        private IRuleEngine _ruleEngine { get; set; }

        /// <summary>
        /// Get the current time table
        /// </summary>
        public TimeTableBase MusicTimeTable { get; private set; }

        /// <summary>
        /// Backing store for player commands
        /// </summary>
        public PlayerInterrupts Interrupts;

        /// <summary>
        /// Unique Adverts that play according to the current playlist
        /// </summary>
        public Playlist DistinctAdverts { get; set; }

        /// <summary>
        /// Allow the first initialisation on the player to ignore handling the player thread, which would cause a deadlock.
        /// </summary>
        public bool PlayerInitRunFirstTime { get; set; }

        /// <summary>
        /// Gets or sets the user play lists.
        /// </summary>
        /// <value>
        /// The user play lists.
        /// </value>
        public List<ProfileItem> UserLists => PlaylistHandler?.UserPlaylists;

        /// <summary>
        /// Gets or sets the jukebox.
        /// </summary>
        /// <value>
        /// The jukebox.
        /// </value>
        public ZoneJukebox Jukebox { get; private set; }

        /// <summary>
        /// Gets the current play state.
        /// </summary>
        /// <value>
        /// The current play state.
        /// </value>
        public PlayerState StatusId => CurrentState;

        /// <summary>
        /// Gets or sets the styles.
        /// </summary>
        /// <value>
        /// The styles.
        /// </value>
        public List<QueryRecord> Styles { get; set; }

        /// <summary>
        /// Gets or sets the eras.
        /// </summary>
        /// <value>
        /// The eras.
        /// </value>
        public List<QueryRecord> Eras { get; set; }

        /// <summary>
        /// Gets or sets the bp ms.
        /// </summary>
        /// <value>
        /// The bp ms.
        /// </value>
        public List<QueryRecord> BpMs { get; set; }

        /// <summary>
        /// Energy Map
        /// </summary>
        public EnergyMapper EnergyMap { get; private set; }

        /// <summary>
        /// returns the play list items only.
        /// </summary>
        /// <value>
        /// The play list items.
        /// </value>
        public List<PlayItem> PlayListItems => MusicTimeTable?.PlayList?.Items;

        /// <summary>
        /// Gets the events.
        /// </summary>
        /// <value>
        /// The events.
        /// </value>
        public Profile Events => PlaylistHandler?.PlayerEvents;

        /// <summary>
        /// Get player events
        /// </summary>
        public List<ProfileItem> UserEvents => PlaylistHandler?.PlayerEvents?.Items;

        /// <summary>
        /// Gets the playlists.
        /// </summary>
        /// <value>
        /// The playlists.
        /// </value>
        public List<ProfileItem> Playlists => PlaylistHandler?.UserPlaylists;

        /// <summary>
        /// Gets the profile.
        /// </summary>
        /// <value>
        /// The profile.
        /// </value>
        public Profile Profile => MusicTimeTable?.CurrentTimeTable;

        /// <summary>
        /// Gets the favorites.
        /// </summary>
        /// <value>
        /// The favorites.
        /// </value>
        public List<PlayItem> Favorites => PlaylistHandler?.PlayerFavorites;

        /// <summary>
        /// Gets the disabled.
        /// </summary>
        /// <value>
        /// The disabled.
        /// </value>
        public List<PlayItem> Disabled => PlaylistHandler?.PlayerDisabled;

        /// <summary>
        /// Gets the skipped.
        /// </summary>
        /// <value>
        /// The skipped.
        /// </value>
        public List<PlayItem> Skipped => PlaylistHandler?.PlayerSkipped;

        /// <summary>
        /// Gets the history.
        /// </summary>
        /// <value>
        /// The history.
        /// </value>
        public List<PlayItem> History => PlayBack.Items;

        /// <summary>
        /// Get Adverts
        /// </summary>
        public List<PlayItem> Adverts => _advertPlaylist.Items;

        /// <summary>
        /// Get timed adverts
        /// </summary>
        public List<PlayItem> AdvertsTimed => _timedAdvertPlaylist.Items;

        /// <summary>
        /// Get skins
        /// </summary>
        public List<PlayItem> Branding => _playerBranding.Items;

        /// <summary>
        /// Get downloads
        /// </summary>
        public List<TrackInfo> Downloads => _playerDownloads?.DownloadItems;

        /// <summary>
        /// Get event downloads
        /// </summary>
        public List<TrackInfo> EventDownloads => _playerEventDownloads?.DownloadItems;

        /// <summary>
        /// Gets the library.
        /// </summary>
        /// <value>
        /// The library.
        /// </value>
        public List<PlayItem> Library => _playerDownloads.Items;

        /// <summary>
        /// Gets whether the list is a stream overriding the timetable.
        /// </summary>
        /// <value>
        /// The override type.
        /// </value>
        public ProfileOverrideType IsProfile => MusicTimeTable.OverrideProfile;

        /// <summary>
        /// Gets the profile playing.
        /// </summary>
        /// <value>
        /// The profile playing.
        /// </value>
        public ProfileItem ProfilePlaying => MusicTimeTable.CurrentTimeSlot;

        /// <summary>
        /// Get main primary video
        /// </summary>
        public List<PlayItem> PrimaryVisuals => _visualsTimeTablePrimary?.PlayList?.Items;

        /// <summary>
        /// Get main secondary video
        /// </summary>
        public List<PlayItem> SecondaryVisuals => _visualTimeTableSecondary?.PlayList?.Items;

        /// <summary>
        /// Play streamed program on specified hour
        /// </summary>
        protected bool StreamOnHour { get; set; }

        /// <summary>
        /// Resume play list on timetable
        /// </summary>
        protected bool ResumeOnHour { get; set; }

        /// <summary>
        /// Play url on specified hour
        /// </summary>
        protected PlayItem StreamUrl { get; set; }

        /// <summary>
        /// Provides communication between player and view.
        /// </summary>
        public event PositionChanged PositionChangedEvent;

        /// <summary>
        /// Occurs when [is player playing event].
        /// </summary>
        public event IsPlayerPlaying IsPlayerPlayingEvent;

        /// <summary>
        /// Occurs when [track changed event].
        /// </summary>
        public event TrackChanged TrackChangedEvent;

        /// <summary>
        /// Occurs when [settings changed event].
        /// </summary>
        public event SettingsChanged SettingsChangedEvent;

        /// <summary>
        /// Occurs when [jukebox requests changed event].
        /// </summary>
        public event JukeboxRequestsChanged JukeboxRequestsChangedEvent;

        /// <summary>
        /// Occurs when [playlist changed event].
        /// </summary>
        public event PlaylistChanged PlaylistChangedEvent;

        /// <summary>
        /// Occurs when [playlist loading event].
        /// </summary>
        public event PlaylistChanged PlaylistLoadingEvent;

        /// <summary>
        /// Occurs when [user playlist changed event].
        /// </summary>
        public event UserPlaylistChanged UserPlaylistChangedEvent;

        /// <summary>
        /// Occurs when [play visual item event].
        /// </summary>
        public event PlayVisualItem PlayVisualItemEvent;

        /// <summary>
        /// Occurs when [media rating changed event].
        /// </summary>
        public event MediaRatingChanged PlaylistItemChangedEvent;

        /// <summary>
        /// Occurs when [interrupt changed event].
        /// </summary>
        public event InterruptChanged InterruptChangedEvent;

        /// <summary>
        /// Occurs when [unable to play track event].
        /// </summary>
        public event UnableToPlayTrack UnableToPlayTrackEvent;

        /// <summary>
        /// Occurs when [play track event].
        /// </summary>
        public event PlayTrack PlayTrackEvent;

        /// <summary>
        /// Occurs when [change play state event].
        /// </summary>
        public event ChangePlayState ChangePlayStateEvent;

        /// <summary>
        /// Occurs when [user seek changed event].
        /// </summary>
        public event UserSeekChanged UserSeekChangedEvent;

        /// <summary>
        /// Occurs when [toggle video window changed event].
        /// </summary>
        public event ToggleVideoWindowChanged ToggleVideoWindowChangedEvent;

        /// <summary>
        /// Forces updates for the interface.
        /// </summary>
        /// <param name="mediaItem">The media item.</param>
        public void OnPositionChanged(PlayItem mediaItem)
        {
            // Returns early when nothing is subscribed. Otherwise the item goes out with Index set
            // to this channel's Settings.Index. The sender passed here is null, so the index is
            // the only way a listener serving several channels can tell them apart.
            if (PositionChangedEvent == null) return;
            PositionChangedEvent(null, new PlayItemEventArgs(mediaItem) {Index = Settings.Index});
        }

        /// <summary>
        /// Rule trigger invocation method.
        /// </summary>
        /// <param name="e">The e.</param>
        public void OnTrackChanged(PlayItemEventArgs e)
        {
            // CheckPlayback calls this on each playing tick that gets past the timed-advert check,
            // and Play calls it when a non-visual item starts. Listeners therefore receive
            // repeated updates for the same track, not only changes.
            TrackChangedEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Event to toggle video window view.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The EventArgs.</param>
        public void OnToggleVideoWindow(object sender, EventArgs e)
        {
            // Passes the caller's sender through unchanged, whereas most raisers in this class
            // send null or the channel index.
            ToggleVideoWindowChangedEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Settings rule trigger
        /// </summary>
        /// <param name="e">The e.</param>
        public void OnSettingsChanged(EventArgs e)
        {
            // CheckForUpdatesSync raises this after writing new zone details. That runs on the
            // update thread, or on the player thread when CheckPrerequisites calls it, so handlers
            // cannot assume which thread they are on.
            SettingsChangedEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Occurs when [jukebox requests changed].
        /// </summary>
        /// <param name="e">The e.</param>
        public void OnJukeboxRequestsChanged(EventArgs e)
        {
            JukeboxRequestsChangedEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Occurs when [playlist changed].
        /// </summary>
        /// <param name="e">The <see cref="PlaylistEventArgs"/> instance containing the event data.</param>
        public void OnPlaylistChanged(PlaylistEventArgs e)
        {
            // The downloader restart comes before the subscriber check. An existing downloader
            // that is not in the Downloading state is therefore restarted on every playlist
            // change, even when nothing listens to PlaylistChangedEvent.
            if (DownloadPlayer.Downloader != null)
            {
                if (DownloadPlayer.Downloader.DaemonStatus != DownloadDaemonStatus.Downloading)
                    DownloadPlayer.Downloader.Restart();
            }

            // With no subscribers the method stops here, which also skips the per-track check-in
            // below.
            if (PlaylistChangedEvent == null)
                return;
            // With CheckInStatusPerTrack on, each playlist change also asks the server for a
            // check-in. DownloadPlayer.Server is read directly here, so it has to exist whenever
            // that setting is on.
            if (DownloadPlayer.GeneralSettings.CheckInStatusPerTrack)
            {
                DownloadPlayer.Server.RequestCheckIn();
            }

            PlaylistChangedEvent(null, e);
        }

        /// <summary>
        /// Occurs when [playlist loading].
        /// </summary>
        /// <param name="e">The e.</param>
        public void OnPlaylistLoading(PlaylistEventArgs e)
        {
            PlaylistLoadingEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Raises the <see cref="E:UserPlaylistChanged" /> event.
        /// </summary>
        /// <param name="e">The e.</param>
        protected virtual void OnUserPlaylistChanged(EventArgs e)
        {
            // Protected and virtual so a derived channel can react. The nested handlers for
            // creating, saving, deleting, resyncing and reloading user playlists call it after
            // they change PlaylistHandler.
            UserPlaylistChangedEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Occurs when [play visual item].
        /// </summary>
        /// <param name="mediaItem">The media item.</param>
        public void OnPlayVisualItem(PlayItem mediaItem)
        {
            // Carries non-track visuals to the output: ticker text from CheckRssEvent, the hide
            // messages for the logo and track-info overlays, and the camera switch sent by
            // InterruptCameraPlayFile.
            PlayVisualItemEvent?.Invoke(null, new PlayItemEventArgs(mediaItem));
        }

        /// <summary>
        /// Called when [playlist item changed].
        /// </summary>
        /// <param name="mediaItem">The media item.</param>
        public void OnPlaylistItemChanged(PlayItem mediaItem)
        {
            // Tells the UI listener first, then asks PlayerEventHandler to publish this channel's
            // status. Play calls this twice per request: just before OnPlayTrack and again from
            // its finally block. Status therefore also goes out for requests Play rejected.
            PlaylistItemChangedEvent?.Invoke(null, new PlayItemEventArgs(mediaItem));
            PlayerEventHandler.OnPlayerStatus(Settings.Index);
        }

        /// <summary>
        /// Runs the interrupt attached to the media item, if any.
        /// </summary>
        /// <param name="mediaItem">The media item.</param>
        private void OnPlayItemInterrupt(PlayItem mediaItem)
        {
            // Interrupts linked to a played file run only when the channel setting allows
            // interrupts.
            if (!Settings.InterruptEnabled)
            {
                return;
            }

            // Init creates Interrupts, so before the first load the null-conditional call yields
            // null and nothing runs. The lookup uses the played item's FileName.
            var interrupt = Interrupts?.FindAsset(mediaItem.FileName);
            if (interrupt == null)
            {
                return;
            }

            // Listeners hear about the interrupt before its command runs. The command runs at once
            // through RunCommand on the calling thread, not through the slot that RequestCommand
            // fills, so it does not overwrite a command still waiting there.
            InterruptChangedEvent?.Invoke(null, new InterruptItemEventArgs(interrupt));
            RunCommand(this, new ChannelCommand(interrupt.CommandId, interrupt.Args()));
        }

        /// <summary>
        /// Occurs when [unable to play track].
        /// </summary>
        /// <param name="mediaItem">The media item.</param>
        public void OnUnableToPlayTrack(PlayItem mediaItem)
        {
            UnableToPlayTrackEvent?.Invoke(null, new PlayItemEventArgs(mediaItem));
        }

        /// <summary>
        /// Sends a play request to the output.
        /// </summary>
        /// <param name="mediaItem">The media item.</param>
        /// <param name="playlistSource">The playlist source.</param>
        public void OnPlayTrack(PlayItem mediaItem, PlaylistSource playlistSource)
        {
            // The state is set to Playing before anything else. Even a scene preset sent from
            // Init, or an item with no end time, leaves the channel marked as playing.
            CurrentState = PlayerState.Playing;
            try
            {
                // PrepareRequest fills in EndTimeInSeconds. An item without a positive value only
                // skips the log line: the return still runs the finally block, which raises the
                // play event.
                if (mediaItem.EndTimeInSeconds <= 0)
                {
                    return;
                }

                // EndTimeInSeconds counts whole seconds from DateTime's zero point.
                // TimeSpan.FromSeconds turns that into days plus a time of day, and the hh:mm:ss
                // format keeps only the time of day. For example, a 200-second item stamped at
                // 14:05:00 logs End=14:08:20.
                var end = TimeSpan.FromSeconds(mediaItem.EndTimeInSeconds);
                // Written at Verbose level with the text duration, artist, title and file name,
                // giving a one-line record of each track start.
                LogMessage("Start=" + DateTime.Now.ToString("HH:mm:ss") + " End=" + end.ToString(@"hh\:mm\:ss") + " " + mediaItem.Duration + " " + mediaItem.Artist + ", " + mediaItem.Title + ", " + mediaItem.FileName, LogMode.Verbose, SourceThread.Player);
            }
            catch (Exception e)
            {
                // A failure while building the log line is logged under this label. It does not
                // stop the play request from being raised below.
                LogMessage("PlayerJukebox_MusicZoneRequestEvent " + e, LogMode.Error, SourceThread.Player);
            }
            finally
            {
                // Raised in finally, so neither the early return above nor a logging error keeps
                // the output from receiving the request and its playlist source.
                PlayTrackEvent?.Invoke(null, new PlayItemEventArgs(mediaItem, playlistSource));
            }
        }

        /// <summary>
        /// Asks the output whether the item is still playing.
        /// </summary>
        /// <param name="mediaItem">The media item.</param>
        /// <returns></returns>
        public bool OnIsPlayerPlaying(PlayItem mediaItem)
        {
            // With no listener the channel cannot learn whether audio is running, so it reports
            // not playing. In CheckPlayback's non-daily path, that makes it start the next content
            // on every tick.
            if (IsPlayerPlayingEvent == null)
            {
                return false;
            }

            // The channel index goes out both as the sender object and in the args. With several
            // subscribers, a multicast delegate returns only the last handler's answer.
            return IsPlayerPlayingEvent(Settings.Index, new PlayItemEventArgs(mediaItem) {Index = Settings.Index});
        }

        /// <summary>
        /// Occurs when [change play state].
        /// </summary>
        /// <param name="state">The state.</param>
        public void OnChangePlayState(PlayerState state)
        {
            // Only notifies listeners. Each caller sets CurrentState itself, some before this call
            // and some after.
            ChangePlayStateEvent?.Invoke(null, new PlayStateEventArgs(state));
        }

        /// <summary>
        /// Occurs when [user seek changed].
        /// </summary>
        /// <param name="position">The position.</param>
        public void OnUserSeekChanged(float position)
        {
            // Forwards the seek value that StateSeek received to the output unchanged.
            UserSeekChangedEvent?.Invoke(null, position);
        }

        /// <summary>
        /// CheckTimedTasks polls this once per main-loop pass. A reported change re-runs Init and
        /// moves straight on to the next content.
        /// </summary>
        private readonly TimeZoneChanged _timeZone = new TimeZoneChanged();
        /// <summary>
        /// The pending-command slot. It starts as None, which CheckCommandsUnlocked skips.
        /// RequestCommand replaces the whole object rather than queueing, so a command not yet
        /// picked up is lost when another one arrives.
        /// </summary>
        private ChannelCommand _channelCommand = new ChannelCommand(PlayerCommands.None, new object());
        /// <summary>
        /// The item last handed to the output for audio and for video adverts. Play replaces it,
        /// restamps a running stream, and resets it to an empty item when the media folder or file
        /// is missing.
        /// </summary>
        protected PlayItem PlayingNow = new PlayItem();
        /// <summary>
        /// The last parent item. NowPlaying falls back to it when PlayingNow is a visual, Status
        /// reports it, and the visual timetables are given its DurationInSeconds when they prepare
        /// their next item.
        /// </summary>
        protected PlayItem PlayingNowParent = new PlayItem();

        /// <summary>
        /// Refreshed from the music playlist's previous track whenever Play handles a music
        /// request. Status reads it to report the previous track.
        /// </summary>
        private PlayItemBase PreviousPlaying { get; set; } = new PlayItemBase();

        /// <summary>
        /// Writes the proof-of-play and licence-return records in UpdatePlayLogging.
        /// </summary>
        private readonly PlayLog _playLog = new PlayLog();
        /// <summary>
        /// The last energy value applied from _wavedTelemetry. Because it starts at -1, the first
        /// reading of any other value issues SetEnergy.
        /// </summary>
        private int LastWavedEnergy = -1;
        /// <summary>
        /// Runs the channel's configured triggers for each accepted request, from
        /// RunExternalTriggers.
        /// </summary>
        private ExternalTriggers _externalTrigger = new ExternalTriggers();

        #region Properties

        /// <summary>
        /// Gets the current state.
        /// </summary>
        /// <value>
        /// The current state.
        /// </value>
        public PlayerState CurrentState = PlayerState.Playing;

        /// <summary>
        /// Visual playlists are playing
        /// </summary>
        protected bool VisualModeOn = true;

        #endregion

        /// <summary>
        /// Shared resource will be loaded on a few threads
        /// </summary>
        public bool Initalising { get; private set; } = true;

        /// <summary>
        /// Hour no to switch program over
        /// </summary>
        protected int NextHour { get; set; } = -1;

        /// <summary>
        /// Telemetry interval in seconds
        /// </summary>
        protected int TelemetryCounter = 0;

        /// <summary>
        /// Data store for telemetry.
        /// </summary>
        public ITelemetry Telemetry = new Telemetry();

        /// <summary>
        /// Indicate an update from client is required
        /// </summary>
        public RSSState RssState { get; set; } = RSSState.Request;

        /// <summary>
        /// Initializes a new instance of the <see cref="SharedPlayerChannel"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="dataSource">The data source.</param>
        public SharedPlayerChannel(PlayerSettings settings,IDataSource dataSource)
        {
            // Failures here are only logged, so a channel can exist without an opened database.
            // Later calls that use Database then fail inside their own handlers and log there.
            try
            {
                Settings = settings;
                // ZoneNo is set from Index, so both refer to the same channel number.
                Settings.ZoneNo = Settings.Index;
                Database = new SqliteDatabase();
                // Each channel opens its own SQLite database file. Its path is built from the
                // application path and the channel index.
                Database.Init(Settings.Index, DownloadDatabase.DatabasePathFile(DownloadPlayer.GeneralSettings.ApplicationPath, Settings.Index));
                // Initalising stays true until the finally block of the first Init clears it.
                Initalising = true;
            }
            catch (Exception ex)
            {
                LogMessage("SharedPlayerChannel " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Cleanup.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) stops both threads, then releases the database and the RAM disk
            // manager. Finalisation is suppressed afterwards.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Restarts the player.
        /// </summary>
        public void Restart()
        {
            // Stop raises the Dispose play state and aborts both threads. Start then creates a new
            // player thread that runs PlayerProcess from the beginning, including the waiting
            // stages and a full Init.
            Stop();
            Start();
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        public void Start()
        {
            try
            {
                LogMessage("Start() Channel", LogMode.Information, SourceThread.Player);
                // Threads are named after the channel. For example, channel 3 runs on a thread
                // named "Player3".
                _playerThread = new Thread(PlayerProcess) {Name = @"Player" + Settings.Index, Priority = ThreadPriority.Normal};
                _playerThread.Start();
                // Sleep(0) gives up the rest of the time slice so the new thread can begin.
                Thread.Sleep(0);
            }
            catch (Exception ex)
            {
                LogMessage("Start " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Stop this instance.
        /// </summary>
        public void Stop()
        {
            try
            {
                // Listeners are told to dispose their output before the threads are aborted.
                OnChangePlayState(PlayerState.Dispose);
                // Aborting raises ThreadAbortException inside PlayerProcess, whose catch blocks
                // end the thread without logging it as an error.
                _playerThread?.Abort();
                // A running update check is aborted as well. It may therefore stop before it
                // writes settings or sets the ready flag.
                _playerUpdateThread?.Abort();
            }
            catch (Exception ex)
            {
                LogMessage("Stop " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Loads a new time table and playlist for the player to play back.
        /// </summary>
        /// <param name="rootDirectory">The root directory.</param>
        /// <param name="newUpdateReady">if set to <c>true</c> [new update ready].</param>
        /// <param name="firstInit">Primarily for song location adjustments on the device.</param>
        protected virtual void Init(string rootDirectory, bool newUpdateReady,bool firstInit)
        {
            // Initalising is true for the whole load. The finally block clears it however Init
            // exits, including the early return for an unusable database.
            Initalising = true;
            // A pending ready flag is cleared first, so CheckForUpdates does not run Init again
            // for an update that finished before this load started.
            _checkForUpdatesReady = false;
            try
            {
                // The counter starts at the full interval. CheckTelemetry increments it before
                // comparing, so the first pass after each Init fetches telemetry.
                TelemetryCounter = Settings.GetTelemetryInSeconds;

                // The downloader is asked to restart work for this channel before anything is
                // loaded. A second request at the end is made only during the first Init, and only
                // if that Init gets that far.
                DownloadPlayer.Downloader?.RequestRestart(Settings.Index);
                LogMessage("Player Init() ZoneIndex " + Settings.Index, LogMode.Information,SourceThread.Player);

                // The preview list, play history, RAM disk manager and playlist handler are
                // created once and kept across later Init calls. Most of what follows is rebuilt
                // on every call.
                if (_playerPreview == null)
                {
                    _playerPreview = new Playlist(rootDirectory);
                }
                if (PlayBack == null)
                {
                    PlayBack = new PlayHistory();
                }
                if (_ramDiskManager == null)
                {
                    // Created with the media path, the channel's RAM disk path and the encryption
                    // flag. Play later passes it the files around each request so they can be
                    // cached.
                    _ramDiskManager = new RamDiskFileSystem(Settings.Index, DownloadPlayer.GeneralSettings.MediaPath, Settings.RamDiskMediaPath,DownloadPlayer.GeneralSettings.EncryptionEnabled);
                }
                if (PlaylistHandler == null)
                {
                    PlaylistHandler = new PlaylistIo(Settings.Index, rootDirectory);
                }
                // While Check0KDatabase reports true for this channel's database, nothing further
                // is loaded. The finally block still runs: it clears Initalising, and because
                // MusicTimeTable may still be null, the playlist notification is skipped.
                if (DownloadDatabase.Check0KDatabase(DownloadPlayer.GeneralSettings.ApplicationPath, Settings.Index))
                {
                    return;
                }

                try
                {
                    // The rule engine is created once. The rule set below is rebuilt on every
                    // Init.
                    if (_ruleEngine == null)
                    {
                        LogMessage("Loading RuleEngine.", LogMode.Information, SourceThread.Player);
                        _ruleEngine = new RuleEngine();
                    }
                    
                    // A new Triggers object drops the rules from the previous load, so a missing
                    // rules file leaves no rules at all.
                    Rules = new Triggers();
                    // Rule assets are read only when telemetry polling is on. Play consults the
                    // rule engine under the same condition.
                    if (Settings.GetTelemetryInSeconds > 0)
                    {
                        var file = DownloadDatabase.RulesFile(rootDirectory, Settings.Index);
                        if (System.IO.File.Exists(file))
                        {
                            // The whole rules file is read and deserialised as a string-to-string
                            // dictionary into Rules.Assets.
                            Rules.Assets = JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(file));
                        }
                    }
                }
                catch (Exception e)
                {
                    LogMessage(e.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    // The jukebox is created once. Removing the handler before adding it keeps the
                    // request handler from being attached twice.
                    if (Jukebox == null)
                    {
                        LogMessage("Loading Discover", LogMode.Information, SourceThread.Player);
                        Jukebox = new ZoneJukebox(rootDirectory, Settings.ZoneId, DownloadPlayer.DownloaderSettings.Clone());
                        Jukebox.MusicZoneRequestEvent -= PlayerJukebox_MusicZoneRequestEvent;
                        Jukebox.MusicZoneRequestEvent += PlayerJukebox_MusicZoneRequestEvent;
                    }
                }
                catch (Exception e)
                {
                    LogMessage(e.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    // With the non-short-circuit | both bools are read, which gives the same
                    // result as ||. Interrupts are rebuilt when missing, or when newUpdateReady
                    // says fresh data has arrived.
                    if (Interrupts == null | newUpdateReady)
                    {
                        LogMessage("Loading Interrupts", LogMode.Debug, SourceThread.Player);
                        Interrupts = new PlayerInterrupts(Settings.Index, rootDirectory);
                        // Interrupt definitions are read from the channel database, and the count
                        // is logged afterwards.
                        Interrupts.Load(Database);
                        LogMessage("Loading Interrupts " + Interrupts.Count, LogMode.Information, SourceThread.Player);
                    }
                }
                catch (Exception e)
                {
                    LogMessage(e.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    // The map is created once. On each Init it is replaced by whatever
                    // LoadEnergyMap returns for this channel's database.
                    if(EnergyMap == null) EnergyMap = new EnergyMapper();
                    EnergyMap = Database.LoadEnergyMap(EnergyMap);
                }
                catch (Exception e)
                {
                    LogMessage(e.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    // The worker is created once from the channel and downloader settings.
                    // CheckWavedTelemetry checks it for null before each use.
                    if(_wavedTelemetry == null) _wavedTelemetry = new TelemetryWorker(Settings,DownloadPlayer.DownloaderSettings);
                }
                catch (Exception e)
                {
                    LogMessage(e.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    LogMessage("Loading TimeTable", LogMode.Debug, SourceThread.Player);

                    // A new music timetable replaces the old one on every Init. A playlist loaded
                    // earlier by a command therefore gives way to the timetable's own, loaded with
                    // the Profile override.
                    MusicTimeTable = new TimeTableBase(Settings.Index, rootDirectory, ProfileType.Music);
                    // PlayBack is passed by ref, so loading may replace the history object this
                    // channel holds.
                    MusicTimeTable.LoadMusic(Settings, DownloadPlayer.GeneralSettings, Database, ProfileOverrideType.Profile, ref PlayBack, EnergyMap);
                    // In daily playlist mode, remote pause is switched off for this channel.
                    if (MusicTimeTable.PlayList.DailyPlaylist)
                    {
                        Settings.RemotePauseAllowed = false;
                    }
                    LogMessage("TimeTable Playlist " + MusicTimeTable.PlayList.Items.Count, LogMode.Information, SourceThread.Player);
                }
                catch (Exception e)
                {
                    LogMessage("Loading " + e.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    // Both advert lists are recreated on each Init. In daily playlist mode they
                    // are not filled, so CheckAdvert and CheckTimedAdverts find nothing to play.
                    _advertPlaylist = new Playlist(rootDirectory);
                    _timedAdvertPlaylist = new Playlist(rootDirectory);

                    // In daily playlist mode adverts come through the timetable itself:
                    // CheckPlayback plays items of advert type returned by MusicTimeTable.Playing.
                    if (!MusicTimeTable.PlayList.DailyPlaylist)
                    {
                        LogMessage("Loading Adverts", LogMode.Debug, SourceThread.Player);
                        _advertPlaylist.LoadAdverts(Settings.Index, Database, Rules);
                        // The clock is turned into seconds through an HH:mm:ss string; for
                        // example, 13:30:15 gives 48615. The first advert due from that time
                        // becomes CurrentAdvert.
                        CurrentAdvert = _advertPlaylist.RequestTrackByTime(TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss")));

                        LogMessage("Loading Adverts " + _advertPlaylist.Items.Count, LogMode.Information, SourceThread.Player);

                        foreach (var advert in _advertPlaylist.Items)
                        {
                            // Each loaded advert is written to the debug log in playback-log form.
                            LogMessage("Normal: " + advert.ToPlayBackLog(ProfileType.Adverts), LogMode.Debug, SourceThread.Player);
                        }

                        LogMessage("Loading Timed Adverts", LogMode.Debug, SourceThread.Player);

                        _timedAdvertPlaylist.LoadTimedAdverts(Settings.Index, Database);
                        // The timed advert for the current time is fetched with the NoIndexChange
                        // request, unlike the normal advert fetch above.
                        CurrentTimedAdvert = _timedAdvertPlaylist.RequestTimedTrackNoIndexChange(TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss")));

                        LogMessage("Loading Timed Adverts " + _timedAdvertPlaylist.Items.Count, LogMode.Information, SourceThread.Player);

                        foreach (var advert in _timedAdvertPlaylist.Items)
                        {
                            LogMessage("Timed: " + advert.ToPlayBackLog(ProfileType.Adverts), LogMode.Debug, SourceThread.Player);
                        }
                    }
                    else
                    {
                        LogMessage("Daily playlist mode enabled, not loading advert playlist.", LogMode.Information, SourceThread.Player);
                    }

                    LogMessage("Loading Distinct Adverts", LogMode.Debug, SourceThread.Player);
                    // Distinct adverts load in both modes. PlayAdvertByName looks adverts up by
                    // file name in this list.
                    DistinctAdverts = new Playlist(rootDirectory);
                    DistinctAdverts.LoadAdvertsDistinct(Settings.Index, Database);
                    LogMessage("Loading Distinct Adverts " + DistinctAdverts.Items.Count, LogMode.Information, SourceThread.Player);
                    
                }
                catch (Exception ex)
                {
                    LogMessage("Loading Adverts " + ex.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    // User playlists and the related lists held by PlaylistHandler are reloaded
                    // from the database on each Init.
                    PlaylistHandler.LoadPlaylists(Database);
                    LogMessage("Loading Playlists ", LogMode.Information, SourceThread.Player);
                }
                catch (Exception ex)
                {
                    LogMessage("Loading Playlists " + ex.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    LogMessage("Loading Branding", LogMode.Debug, SourceThread.Player);
                    // Branding holds the skins and the scene preset files that are looked up with
                    // FileScenePrefix.
                    _playerBranding = new Playlist(rootDirectory);
                    _playerBranding.LoadSkins(Settings.Index, Database);
                    LogMessage("Loading Branding " + _playerBranding.Count, LogMode.Information, SourceThread.Player);
                }
                catch (Exception ex)
                {
                    LogMessage("Loading Branding " + ex.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    // Event tracks load only when dynamic downloads are on. Otherwise
                    // EventDownloads keeps what an earlier Init loaded, or stays null.
                    if (DownloadPlayer.DownloaderSettings.DynamicDownloads)
                    {
                        LogMessage("Loading Dynamic Downloads", LogMode.Debug, SourceThread.Player);
                        _playerEventDownloads = new Playlist(rootDirectory);
                        _playerEventDownloads.LoadEventTracks(Settings.Index, Database);
                        LogMessage("Loading Dynamic Downloads " + _playerEventDownloads.Count, LogMode.Information, SourceThread.Player);
                    }
                }
                catch (Exception ex)
                {
                    LogMessage("Loading Downloads " + ex.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    // The library loads on the first Init and again only after an update.
                    // PlayByFileName, QueueByFileName, the file interrupts and jukebox matching
                    // all search it.
                    if (_playerDownloads == null | newUpdateReady)
                    {
                        LogMessage("Loading Downloads", LogMode.Debug, SourceThread.Player);
                        _playerDownloads = new Playlist(rootDirectory);
                        _playerDownloads.LoadLibrary(Settings.Index, Database, Rules);
                        LogMessage("Loading Downloads " + _playerDownloads.Count, LogMode.Information, SourceThread.Player);
                    }
                }
                catch (Exception ex)
                {
                    LogMessage("Loading Downloads " + ex.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    // Tickers and both visual timetables exist only on video channels. On other
                    // channels they stay null, which the visual getters and CheckRssEvent allow
                    // for.
                    if (Settings.HasVideo)
                    {
                        LogMessage("Video Mode Enabled", LogMode.Information, SourceThread.Player);

                        if (RssFeeds == null)
                        {
                            RssFeeds = new RssFeeds(Settings.Index, Settings.ZoneId, DownloadPlayer.DownloaderSettings.Clone(), DownloadPlayer.GeneralSettings.LicenceKey);
                        }
                        if (_visualsTimeTablePrimary == null)
                        {
                            _visualsTimeTablePrimary = new TimeTableBase(Settings.Index, rootDirectory, ProfileType.PrimaryVisuals);
                        }
                        if (_visualTimeTableSecondary == null)
                        {
                            _visualTimeTableSecondary = new TimeTableBase(Settings.Index, rootDirectory, ProfileType.SecondaryVisuals);
                        }
                        
                        // The visual timetable objects are reused, but their content is reloaded
                        // on every Init.
                        _visualsTimeTablePrimary.Load(Settings, Database, Rules);
                        LogMessage("Loading Primary Visuals " + _visualsTimeTablePrimary.PlayList.Count, LogMode.Information, SourceThread.Player);

                        _visualTimeTableSecondary.Load(Settings, Database, Rules);
                        LogMessage("Loading Secondary Visuals " + _visualTimeTableSecondary.PlayList.Count, LogMode.Information, SourceThread.Player);

                        // With layout presets on, scene preset 1 goes straight to the output
                        // through OnPlayTrack, bypassing Play's checks. It is skipped when the
                        // branding lookup returns an item with no file name.
                        if (Settings.LayoutPresetEnabled)
                        {
                            var scene = _playerBranding.RequestTrackByFileNameNoIndexChange(FileScenePrefix + Settings.Index + FileScenePreset1);
                            if (!string.IsNullOrEmpty(scene.FileName))
                            {
                                OnPlayTrack(scene, PlaylistSource.Scenes);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessage("Loading Video " + ex.Message, LogMode.Error, SourceThread.Player);
                }

                try
                {
                    LogMessage("Loading Filters", LogMode.Information,SourceThread.Player);

                    // Filter lists for the library preview. ClearLibrarySelection and the
                    // save-preview commands use them.
                    Styles = Database.GetStyles();
                    Eras = Database.GetEras();
                    BpMs = Database.GetBpms();
                }
                catch (Exception ex)
                {
                    // A failure while loading filters is logged at Information level, and loading
                    // carries on.
                    LogMessage(ex.Message, LogMode.Information,SourceThread.Player);
                }

                // PlayerInitRunFirstTime becomes true in finally, so only the first Init makes
                // this closing restart request.
                if (!PlayerInitRunFirstTime)
                {
                    DownloadPlayer.Downloader?.RequestRestart(Settings.Index);
                }

                LogMessage("Init() Complete.", LogMode.Information,SourceThread.Player);
            }
            catch (Exception e)
            {
                LogMessage("Init() " + e.Message, LogMode.Error,SourceThread.Player);
            }
            finally
            {
                // Set even when Init failed or returned early, so the closing restart request is
                // never repeated.
                PlayerInitRunFirstTime = true;
                Initalising = false;
                // If Init returned before the timetable was created, there is no playlist to
                // report.
                if (MusicTimeTable?.PlayList != null) OnPlaylistChanged(new PlaylistEventArgs(MusicTimeTable.PlayList.ShortName, MusicTimeTable.PlayList.Items.Count));
            }
        }

        /// <summary>
        /// Updates a player setting in memory.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void UpdateSetting(string name, object value)
        {
            try
            {
                // Sets a public PlayerSettings property by name through reflection. An unknown
                // name is ignored, and a value of the wrong type throws inside SetValue and is
                // logged. Nothing is written to disk here; SaveSettings does that.
                var t = typeof(PlayerSettings);
                var prop = t.GetProperty(name);
                if (prop != null) prop.SetValue(Settings, value, null);
            }
            catch (Exception ex)
            {
                LogMessage("Set Player Setting " + ex.Message, LogMode.Error,SourceThread.Player);
            }
        }

        /// <summary>
        /// Used in synchronisation call.
        /// </summary>
        /// <value>
        /// The playlists for synchronise.
        /// </value>
        public List<ZonePlaylist> GetPlaylistsForSync
        {
            get
            {
                // Returns null before Init has created the handler, so callers must allow for
                // null.
                if (PlaylistHandler == null)
                {
                    return null;
                }
                if (Settings == null)
                {
                    return null;
                }
                return PlaylistHandler.GetPlaylistsForSync(Settings.Index);
            }
        }

        /// <summary>
        /// Selects the user play lists.
        /// </summary>
        /// <value>
        /// The user lists less deleted.
        /// </value>
        public List<ProfileItem> UserListsLessDeleted
        {
            get
            {
                if (PlaylistHandler == null)
                {
                    return null;
                }

                var list = new List<ProfileItem>();
                // Builds a new list on each call, keeping the rows not marked Deleted in their
                // original order.
                foreach (var row in PlaylistHandler.UserPlaylists)
                {
                    if (!row.Deleted)
                    {
                        list.Add(row);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Gets the name of the play list.
        /// </summary>
        /// <value>
        /// The name of the play list.
        /// </value>
        public string PlaylistName
        {
            get
            {
                // Returns an empty string rather than null while no playlist is loaded.
                if (MusicTimeTable?.PlayList == null)
                {
                    return string.Empty;
                }

                return MusicTimeTable.PlaylistName;
            }
        }

        /// <summary>
        /// Gets the play list count.
        /// </summary>
        /// <value>
        /// The play list count.
        /// </value>
        public int PlaylistCount
        {
            get
            {
                // Zero while no playlist is loaded.
                if (MusicTimeTable?.PlayList == null)
                {
                    return 0;
                }

                return MusicTimeTable.PlayList.Count;
            }
        }

        /// <summary>
        /// Gets the channel status.
        /// </summary>
        /// <value>
        /// The channel status.
        /// </value>
        public ChannelStatus Status()
        {
            // Builds a snapshot for remote status. Any exception yields an empty ChannelStatus
            // instead of reaching the caller.
            try
            {
                var status = new ChannelStatus
                {
                    Name = Settings.ZoneName,
                    Index = Settings.Index,
                    Playlist = PlaylistName,
                    Volume = Settings.MasterVolume,
                    RemoteVolumeAllowed = Settings.RemoteVolumeAllowed,
                    RemotePauseAllowed = Settings.RemotePauseAllowed,
                    PlayState = CurrentState,
                    UiMode = Settings.UserInterfaceMode
                };
                
                // PlayIndex and Energy are filled only once a playlist exists; otherwise they keep
                // the ChannelStatus defaults.
                if (MusicTimeTable != null)
                {
                    if(MusicTimeTable.PlayList != null){
                        status.PlayIndex = MusicTimeTable.PlayList.PlayIndex;
                        status.Energy = MusicTimeTable.PlayList.Energy;
                    }
                }
                // The nested checks let Status run before Init has created the jukebox and its
                // request list.
                if (Jukebox != null)
                {
                    if (Jukebox.Requests != null)
                    {
                        if (Jukebox.Requests.Items != null)
                        {
                            status.Requests = Jukebox.Requests.Items.Count;
                        }
                    }
                }
                // The parent item is reported rather than NowPlaying, so an interrupt or a visual
                // child is not shown as the current track.
                if (PlayingNowParent != null)
                {
                    status.NowPlaying = PlayingNowParent.BaseItem();
                }
                // NextPlaying is a computed property, so reading it twice runs the lookup twice.
                // It is null when nothing is due.
                if (NextPlaying != null)
                {
                    status.NextPlaying = NextPlaying.BaseItem();
                }
                if (PreviousPlaying != null)
                {
                    status.PreviousPlaying = PreviousPlaying.BaseItem();
                }

                return status;
            }
            catch (Exception e)
            {
                LogMessage("Status() " + e.Message, LogMode.Error, SourceThread.Player);
                return new ChannelStatus();
            }
        }

        /// <summary>
        /// Event order: 1. Play, 2. Now, 3. Next on completion 4. On Can Play
        /// If there a no files to play returns an empty item
        /// </summary>
        public PlayItem NowPlaying
        {
            get
            {
                try
                {
                    // Init creates Interrupts, so its absence means the channel has not loaded. A
                    // blank placeholder with an empty FileName is returned instead of null.
                    if(Interrupts == null)
                    {
                        // Channel hasn't been initialised
                        return new PlayItem("0", "", "") { FileName = "" };
                    }
                    
                    // When no interrupt is being read, the first non-visual item wins: PlayingNow,
                    // then PlayingNowParent. A visual parent still counts when it is flagged
                    // IsParent.
                    if (!Interrupts.ReadInterrupt)
                    {
                        if (!PlayingNow.IsVisual)
                        {
                            return PlayingNow;
                        }
                        if (!PlayingNowParent.IsVisual)
                        {
                            return PlayingNowParent;
                        }
                        if (PlayingNowParent.IsParent)
                            return PlayingNowParent;
                        // Both items are visuals and neither is a parent, so a blank placeholder
                        // is returned.
                        return new PlayItem("0", "", "") { FileName = "" };
                    }
                    // While ReadInterrupt is set, the interrupt item is reported instead of the
                    // music.
                    return Interrupts.PlayingInterrupt;
                }
                catch
                {
                    // Any failure, such as PlayingNow being null, gives the same blank
                    // placeholder.
                    return new PlayItem("0", "", "") { FileName = "" };
                }  
            }
        }

        /// <summary>
        /// Query the next track, can be null
        /// </summary>
        public PlayItem NextPlaying
        {
            get
            {
                // Starts as an empty item. If the lookup throws, the catch falls through and this
                // empty item is returned rather than null.
                var requestNext = new PlayItem();
                try
                {
                    // Queued jukebox requests come first, but only while the jukebox is enabled.
                    // The first request is only read here, not removed from the queue.
                    if (Jukebox.Requests.Count >= 1 && Jukebox.Enabled)
                    {
                        requestNext = Jukebox.Requests.Items[0];
                    }
                    else
                    {
                        // Otherwise the playlist's next track for this channel is used.
                        requestNext = MusicTimeTable.PlayList.NextTrack(Settings.Index);
                    }
                    // An item with no file name means nothing is due, and it is reported as null.
                    if (string.IsNullOrEmpty(requestNext.FileName))
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    LogMessage("NextPlaying " + ex.Message, LogMode.Error, SourceThread.Player);
                }
                return requestNext;
            }
        }

        /// <summary>
        /// Gets the progress.
        /// </summary>
        /// <value>
        /// The progress.
        /// </value>
        public int Progress
        {
            get
            {
                try
                {
                    // Returns 0 when there is no item or when reading it throws.
                    if(NowPlaying == null)
                    {
                        return 0;
                    }
                    return NowPlaying.Progress;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public string Position
        {
            get
            {
                try
                {
                    // Any failure, such as a null item, gives an empty string.
                    return TimeUtils.FormatToHourMinutesSeconds(NowPlaying.PositionInSeconds, false);
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Gets the play index.
        /// </summary>
        /// <value>
        /// The play index.
        /// </value>
        public int PlayIndex
        {
            get
            {
                // Zero before a playlist loads and also at the first item, so this value alone
                // cannot tell those two apart.
                if (MusicTimeTable == null)
                {
                    return 0;
                }
                if (MusicTimeTable?.PlayList == null)
                {
                    return 0;
                }

                return MusicTimeTable.PlayList.PlayIndex;
            }
        }

        /// <summary>
        /// Get/Set the preview items in list.
        /// </summary>
        /// <value>
        /// The preview.
        /// </value>
        public List<PlayItem> Preview
        {
            // Reads return null until Init creates the preview list. The setter needs that list to
            // exist already.
            get => _playerPreview?.Items;
            set => _playerPreview.Items = value;
        }

        /// <summary>
        /// Current Video for primary video
        /// </summary>
        public PlayItem PrimaryVisualNowPlaying
        {
            get
            {
                // With visual mode off, an empty item is returned; null means no primary visual
                // timetable is loaded. Play turns visual mode off while a track or advert carries
                // its own video.
                if (!VisualModeOn)
                {
                    return new PlayItem();
                }
                if (_visualsTimeTablePrimary?.PlayList == null)
                {
                    return null;
                }

                return _visualsTimeTablePrimary.CurrentItem;
            }
        }

        /// <summary>
        /// Current Video for secondary video
        /// </summary>
        public PlayItem SecondaryVisualNowPlaying
        {
            get {
                // Secondary visuals also need SecondaryPlaylistEnabled. If either condition is
                // off, an empty item is returned.
                if (!VisualModeOn | !Settings.SecondaryPlaylistEnabled)
                {
                    return new PlayItem();
                }
                if (_visualTimeTableSecondary?.PlayList == null)
                {
                    return null;
                }

                return _visualTimeTableSecondary.CurrentItem;
            }
        }

        /// <summary>
        /// Does the player manage time slot transitions.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [daily playlist]; otherwise, <c>false</c>.
        /// </value>
        public bool TimedPlaylist
        {
            get
            {
                // Reports daily playlist mode, in which CheckPlayback follows the timetable clock
                // instead of waiting for track ends.
                if (MusicTimeTable?.PlayList == null)
                {
                    return false;
                }

                return MusicTimeTable.PlayList.DailyPlaylist;
            }
        }

        #region Private Methods

        /// <summary>
        /// Adds the log message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="mode"></param>
        /// <param name="thread"></param>
        public void LogMessage(string message, LogMode mode, SourceThread thread)
        {
            try
            {
                // Writes through LogWriter for this channel. Modes at or below Warning in the enum
                // order also go out as remote notifications.
                LogWriter.WriteLine(Settings.Index, message, mode, thread);
                if (mode <= LogMode.Warning)
                {
                    PlayerEventHandler.OnRemoteNotification(this, new NotificationEventArgs(Settings.Index, 1,DownloadPlayer.ApplicationName, message));
                }
            }
            catch (Exception e)
            {
                // A failure while logging is written to the console, so it does not reach the
                // caller.
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Handles jukebox requests on whichever thread the jukebox raises its event. After the
        /// early exits, each requested track is either added to Jukebox.Requests or put in
        /// Jukebox.Rejects with a reason. Remote views are refreshed at the end.
        /// </summary>
        private void PlayerJukebox_MusicZoneRequestEvent(object sender, JukeboxEventArgs e)
        {
            try
            {
                if (e.ZoneRequest?.RequestedTracks == null)
                {
                    // No requests exist.
                    return;
                }

                // Discover is off
                if (!Settings.JukeboxEnabled)
                {
                    return;
                }
                // Is on holiday?
                if (!DownloadHelper.DownloadTimeReady(Settings.JukeboxAllowedDays, Settings.JukeboxAllowedHours))
                {
                    return;
                }
                // Not available in timed playlist mode.
                if (MusicTimeTable.PlayList.DailyPlaylist)
                {
                    // Every request is rejected as UserDisabled, and one warning is logged per
                    // request.
                    foreach (var request in e.ZoneRequest.RequestedTracks)
                    {
                        LogMessage("All Discover request rejected in timed playlist mode.", LogMode.Warning,SourceThread.Player);

                        request.TrackRejectionMessageId = TrackRejectionMessage.UserDisabled;
                        Jukebox.Rejects.Add(request);
                    }
                    return;
                }

                // Three checks run per request: already queued, now playing, or listed in the
                // playlist's exceptions. A later check overwrites the reason set by an earlier
                // one. For example, a track that is both queued and playing is rejected as
                // CurrentlyPlaying.
                foreach (var request in e.ZoneRequest.RequestedTracks)
                {
                    var rejected = false;
                    var added = false;
                    var reject = TrackRejectionMessage.NotApplicable;

                    foreach (var item in Jukebox.Requests.Items)
                    {
                        // Queued items hold TrackId as text and requests hold a number, hence the
                        // conversion. A non-numeric id throws and ends the whole batch in the
                        // catch below.
                        if (Convert.ToInt32(item.TrackId) == request.TrackId)
                        {
                            // exists
                            rejected = true;
                            reject = TrackRejectionMessage.AlreadyRequested;
                            break;
                        }
                    }
                    
                    // Already playing the request
                    if (request.TrackId == Convert.ToInt32(NowPlaying.TrackId))
                    {
                        rejected = true;
                        reject = TrackRejectionMessage.CurrentlyPlaying;
                    }
                    // Handle "Exceptions"
                    if (MusicTimeTable.PlayList.ExceptionsList != null)
                    {
                        // The exceptions list holds track ids as strings, which are compared with
                        // the request id's text.
                        foreach (var disabled in MusicTimeTable.PlayList.ExceptionsList)
                        {
                            if (disabled == request.TrackId.ToString())
                            {
                                // exists
                                rejected = true;
                                reject = TrackRejectionMessage.UserDisabled;
                            }
                        }
                    }
                    
                    // Rejected requests stop here and never reach the library scan.
                    if (rejected)
                    {
                        request.TrackRejectionMessageId = reject;
                        Jukebox.Rejects.Add(request);
                        continue;
                    }

                    // Server didn't return any reason to reject
                    foreach (var scan in _playerDownloads.Items)
                    {
                        // The request is matched against the local library by numeric TrackId. A
                        // matching library item records the server's request id.
                        if (Convert.ToInt32(scan.TrackId) != request.TrackId)
                        {
                            continue;
                        }

                        scan.ChannelTrackRequestId = request.ChannelTrackRequestId;

                        // PlayBack.Add tests the track and artist collision depths against
                        // history, using the zone request's MaxNumberOfPreviousTracks. A false
                        // result gives FailedOnCollision.
                        if (PlayBack.Add(scan, Settings.TrackCollisionDepth, Settings.ArtistCollisionDepth, true, false, false,
                            MusicTimeTable.PlayList.Count, e.ZoneRequest.MaxNumberOfPreviousTracks, out var output))
                        {
                            // The media file must also exist at its real path, which depends on
                            // encryption, before the item is queued with status RequestRetrieved.
                            if (System.IO.File.Exists(scan.LongFileName(DownloadPlayer.GeneralSettings.MediaPath, DownloadPlayer.GeneralSettings.EncryptionEnabled)))
                            {
                                reject = TrackRejectionMessage.NotApplicable;
                                added = true;
                                scan.TrackRequestStatusId = TrackRequestStatus.RequestRetrieved;
                                Jukebox.Requests.Add(scan);
                            }
                            else
                            {
                                reject = TrackRejectionMessage.MissingFromPlayer;
                            }
                        }
                        else
                        {
                            reject = TrackRejectionMessage.FailedOnCollision;
                        }
                    }
                    // A request that matched nothing in the library still has reason
                    // NotApplicable, which becomes MissingFromZoneCollection. Otherwise the last
                    // reason from the scan is kept.
                    if (!added)
                    {
                        if (reject == TrackRejectionMessage.NotApplicable)
                        {
                            reject = TrackRejectionMessage.MissingFromZoneCollection;
                        }
                        request.TrackRejectionMessageId = reject;
                        Jukebox.Rejects.Add(request);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage("PlayerJukebox_MusicZoneRequestEvent " + ex, LogMode.Error, SourceThread.Player);
            }
            finally
            {
                // Remote views refresh after every call, including early exits and exceptions.
                PlayerEventHandler.OnRemoteRefresh(Settings.Index);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged
        /// resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Threads are stopped before the database and the RAM disk manager are disposed, so
            // the player thread is no longer using them.
            if (disposing)
            {
                Stop();
                Database?.Dispose();
                _ramDiskManager?.Dispose();
            }
        }

        #endregion
        
        /// <summary>
        /// Main thread processing method.
        /// </summary>
        private void PlayerProcess()
        {
            try
            {
                // Stage one: until CheckPrerequisites finds a usable database, retry every five
                // seconds. Each failed check runs a forced update on this thread.
                while (!DownloadPlayer.ModeShutdownApp)
                {
                    if (CheckPrerequisites())
                    {
                        break;
                    }
                    Thread.Sleep(5000);
                }

                // Kept so CheckTimedTasks can spot a new calendar day.
                _todaysDate = DateTime.Now;

                // The first Init runs on this thread before any playback starts.
                Init(DownloadPlayer.GeneralSettings.ApplicationPath, false, true);

                // Stage two: wait for a licence key, a downloader with content and, on Windows, an
                // audio device. Commands run between tries, so SetAudioCard can supply the missing
                // device while the channel waits.
                while (!DownloadPlayer.ModeShutdownApp)
                {
                    if (CheckChannelCanStart())
                    {
                        break;
                    }
                    CheckCommands();
                    Thread.Sleep(1000);
                }

                // The counter starts at the interval, so the first pass of the main loop starts an
                // update check.
                _checkForUpdatesCount = Settings.CheckForUpdatesInSeconds;
                // Stage three begins in the Playing state, replacing the Waiting state set by
                // CheckChannelCanStart.
                CurrentState = PlayerState.Playing;

                while (!DownloadPlayer.ModeShutdownApp)
                {
                    try
                    {
                        // A pass is ten 100 ms ticks of commands and playback, followed by the
                        // slower checks. The update, telemetry and jukebox snapshot counters
                        // therefore count passes of roughly one second each. Play's own sleeps
                        // make a pass longer.
                        CheckForUpdates();
                        for (var loop = 0; loop < 10; loop++)
                        {
                            // Add a breakout capabilities to the main thread routine, every 100 milliseconds
                            Thread.Sleep(100);
                            CheckCommands();
                            // The clock is read fresh on each tick and passed on as seconds parsed
                            // from HH:mm:ss.
                            CheckPlayback(TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss")));
                        }

                        CheckJukebox();
                        CheckTimedTasks();
                        CheckForTimeSlotChanged(this.EnergyMap);
                        CheckTelemetry();
                        CheckWavedTelemetry();
                    }
                    catch (ThreadAbortException)
                    {
                        // An abort from Stop ends the loop quietly. Any other error is logged and
                        // the loop continues.
                        return;
                    }
                    catch (Exception e)
                    {
                        LogMessage("PlayerProcess " + e.Message, LogMode.Error, SourceThread.Player);
                    }
                }
            }
            catch (ThreadAbortException)
            {}
            catch (Exception e)
            {
                // Errors that escape the loops end the thread and are logged as Critical.
                LogMessage("PlayerProcess " + e.Message, LogMode.Critical,SourceThread.Player);
            }
        }

        private void CheckTelemetry()
        {
            try
            {
                // An interval of zero turns telemetry off, including the expiry log below.
                if (Settings.GetTelemetryInSeconds == 0)
                {
                    return;
                }

                // One step per main-loop pass. For example, with an interval of 60 the server is
                // asked on every 60th pass, and the counter then restarts at 0.
                TelemetryCounter++;
                if (TelemetryCounter >= Settings.GetTelemetryInSeconds)
                {
                    TelemetryCounter = 0;
                    LogMessage("Getting Telemetry from Server", LogMode.Verbose,SourceThread.Player);
                    // A new client is created for each fetch from a Clone() of the downloader
                    // settings.
                    var client = new PlayerClient(DownloadPlayer.DownloaderSettings.Clone(), SourceThread.Player);
                    // Store telemetry in database, and timestamp
                    // Expire telemetry after time period.
                    Telemetry.Update(client.GetZoneTelemetry(DownloadPlayer.GeneralSettings.LicenceKey, Settings.ZoneId),Settings.GetTelemetryInSeconds,Settings.ExpireTelemetryInSeconds);
                }
                // Expiry is only logged here; nothing else happens in this method because of it.
                if (Telemetry.Expired())
                {
                    LogMessage("Telemetry has Expired", LogMode.Verbose, SourceThread.Player);
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckTelemetry " + e.Message,LogMode.Error,SourceThread.Player);
            }
        }

        private void CheckWavedTelemetry()
        {
            try
            {
                // Polling needs a positive interval, a worker created by Init, and a successful
                // worker Init with the current settings on each pass.
                if (Settings.WavedPollInSeconds <= 0) return;
                if (_wavedTelemetry == null) return;
                if (!_wavedTelemetry.Init(Settings)) return;

                // Expired data queues ResumeTimetable, which returns to the timetable playlist. As
                // with any RequestCommand, it replaces a command that has not run yet.
                if (_wavedTelemetry.Telemetry.Expired())
                {
                    LogMessage("Waved Energy Telemetry Expired, Resuming Timetabled Music.", LogMode.Information, SourceThread.Player);
                    RequestCommand(PlayerCommands.ResumeTimetable, Array.Empty<object>());
                    return;
                }
                // Run fetches fresh data. An empty result leaves the current energy playlist in
                // place.
                _wavedTelemetry.Run();
                if (_wavedTelemetry.Telemetry.Data.Count <= 0) return;
                // The "result" entry is read as the energy level. A missing entry throws and is
                // logged.
                int energy = Convert.ToInt32(_wavedTelemetry.Telemetry.Data["result"]);
                // Only a changed value loads a playlist, so repeated readings do not restart it.
                // For example, readings 3, 3, 5 after start issue SetEnergy for 3 and then for 5.
                if (LastWavedEnergy != energy)
                {
                    LogMessage("Waved Energy " + energy + " changing playlist.", LogMode.Information, SourceThread.Player);
                    LastWavedEnergy = energy;
                    // LoadEnergyPlaylist handles SetEnergy: the level is parameter 0, and false
                    // and true land in parameters 1 (loop) and 2 (shuffle).
                    RequestCommand(PlayerCommands.SetEnergy,energy,false,true,PlayerUser.RemoteApi);
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckWavedTelemetry " + e.Message,LogMode.Error,SourceThread.Player);
            }
        }

        /// <summary>
        /// Checks for updates.
        /// </summary>
        private void CheckForUpdates()
        {
            try
            {
                // One step per main-loop pass. For example, with an interval of 3600 an update
                // check starts about once an hour.
                _checkForUpdatesCount++;

                if (_checkForUpdatesCount >= Settings.CheckForUpdatesInSeconds)
                {
                    _checkForUpdatesCount = 0;

                    // The check runs on its own thread, so this tick continues at once instead of
                    // waiting for a download.
                    CheckForUpdatesAsync(false);
                }

                // The update thread only sets this flag. Init then runs here on the player thread
                // with newUpdateReady true, so interrupts and the library are reloaded as well.
                if (_checkForUpdatesReady)
                {
                    _checkForUpdatesReady = false;
                    Init(DownloadPlayer.GeneralSettings.ApplicationPath, true, false);
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckForUpdates " + e.Message,LogMode.Error,SourceThread.Player);
            }
        }

        /// <summary>
        /// Checks for updates asynchronously.
        /// prevent a dead lock
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        private void CheckForUpdatesAsync(bool force)
        {
            try
            {
                // A check that is still running is aborted before a new one starts, so at most one
                // background update thread is kept per channel.
                _playerUpdateThread?.Abort();
                _playerUpdateThread = null;
                _playerUpdateThread = new Thread(CheckForUpdatesSync) { Name = @"UpdateCheck" + Settings.Index };
                // The force flag is passed as the thread's start object and read back with
                // Convert.ToBoolean.
                _playerUpdateThread.Start(force);
                Thread.Sleep(0);
            }
            catch (Exception e)
            {
                LogMessage("CheckForUpdatesAsync " + e.Message, LogMode.Error,SourceThread.Player);
            }
        }

        /// <summary>
        /// Checks for updates synchronously.
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        private void CheckForUpdatesSync(object force)
        {
            try
            {
                LogMessage("Checking for Updates", LogMode.Information,SourceThread.Player);

                // A database flagged by Check0KDatabase forces a full download even when force is
                // false.
                var forceDownload = DownloadDatabase.Check0KDatabase(DownloadPlayer.GeneralSettings.ApplicationPath, Settings.Index) || Convert.ToBoolean(force);
                var ops = new DownloadDatabase();

                // When no update is found, settings stay untouched and the ready flag is cleared.
                if (!ops.CheckforUpdate(forceDownload, DownloadPlayer.GeneralSettings.ApplicationPath, Settings, DownloadPlayer.DownloaderSettings, DownloadPlayer.GeneralSettings))
                {
                    LogMessage("Updates completed, no updates found.", LogMode.Information, SourceThread.Player);
                    _checkForUpdatesReady = false;
                    return;
                }
                try
                {
                    LogMessage("Update Downloaded", LogMode.Information,SourceThread.Player);

                    // Zone details from the downloaded update replace the channel's own. The
                    // last-updated time is stored in UTC.
                    Settings.LastUpdated = ops.Zone.LastUpdated.ToUniversalTime();
                    Settings.ChannelGroupId = ops.Zone.ChannelGroupId;
                    Settings.ZoneId = ops.Zone.ZoneId;
                    Settings.ZoneName = ops.Zone.ZoneName;
                    Settings.LastDistributionProjectId = ops.Zone.LastDistributionProjectId;
                }
                catch (Exception e)
                {
                    LogMessage("SaveSettings " + e.Message,LogMode.Error,SourceThread.Player);
                }

                // Settings are written even if copying the zone details failed. The ready flag is
                // then set, which makes the player thread run Init on its next pass.
                Settings.Write();

                // Raised on whichever thread runs this check: the update thread, or the player
                // thread when CheckPrerequisites calls it.
                OnSettingsChanged(EventArgs.Empty);
                _checkForUpdatesReady = true;
                LogMessage( "Updates completed.", LogMode.Information,SourceThread.Player);
            }
            catch (Exception e)
            {
                LogMessage("CheckForUpdatesSync " + e.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Checks the playback.
        /// </summary>
        /// <param name="timeNowInSeconds"></param>
        private void CheckPlayback(int timeNowInSeconds)
        {
            try
            {
                // While the channel is not playing, only the position is pushed to listeners; no
                // track decisions are made while paused or waiting.
                if (CurrentState != PlayerState.Playing)
                {
                    OnPositionChanged(NowPlaying);
                    return;
                }

                // A due timed advert takes the whole tick. Visuals and the track change event wait
                // until the next tick.
                if (CheckTimedMessages(timeNowInSeconds))
                {
                    return;
                }

                // Daily playlist mode follows the clock. Whatever the timetable schedules for now
                // is played as soon as its start time differs from what is playing, without
                // waiting for the track to end.
                if (MusicTimeTable.PlayList.DailyPlaylist)
                {
                    // Check for a match on song time
                    var request = MusicTimeTable.Playing(Settings.CrossFade.Duration, timeNowInSeconds);
                    // A different PlayTimeInSeconds marks a new slot. For example, if the current
                    // item started at 36000 and the timetable now returns one at 36240, that new
                    // item is played.
                    if (request.PlayTimeInSeconds != NowPlaying.PlayTimeInSeconds)
                    {
                        // New request issued
                        if (request.BaseMediaType == (int)PlayItemType.Advert)
                        {
                            // Adverts from the schedule play without cross-fade; music uses the
                            // configured cross-fade duration.
                            Play(request, 0, PlaylistSource.Adverts);
                        }
                        else
                        {
                            Play(request, Settings.CrossFade.Duration, PlaylistSource.Music);
                        }
                    }
                    // Run the trigger to update player ui. Shared interface updates the ui.
                    OnIsPlayerPlaying(NowPlaying);
                }
                else
                {
                    // Check the end of song event to decide whether to play next content.
                    if (OnIsPlayerPlaying(NowPlaying) && !NextTrack)
                    {
                    }
                    else
                    {
                        // The empty branch above keeps playing while the output reports the track
                        // running and no skip is pending. Otherwise NextTrack is cleared and the
                        // next content starts, so a command that sets NextTrack forces a change on
                        // the following tick.
                        NextTrack = false;
                        PlayNextContent();
                    }
                }
                // Visuals are checked after the audio decision, so a new visual is prepared with
                // the new parent's duration.
                CheckVideoPlaylist();
                // Raised on every playing tick that reaches here, with the playlist's short name
                // and count.
                OnTrackChanged(new PlayItemEventArgs(PlayingNow, MusicTimeTable.PlayList.ShortName, MusicTimeTable.PlayList.Count));
            }
            catch (Exception e)
            {
                LogMessage("CheckPlayback " + e.Message,LogMode.Critical,SourceThread.Player);
            }
        }

        /// <summary>
        /// Plays the next content.
        /// </summary>
        private void PlayNextContent()
        {
            try
            {
                // Precedence is: a due advert first, then queued jukebox requests, then the
                // playlist's next track.
                if (CheckAdvert())
                {
                    Play(CurrentAdvert, 0, PlaylistSource.Adverts);
                    // Clearing CurrentAdvert makes CheckAdvert choose the next advert by time on
                    // its next call.
                    CurrentAdvert = null;
                }
                else
                {
                    // Queued requests are taken through Jukebox.NextPlay and played with the music
                    // cross-fade.
                    if (Jukebox.Requests.Count >= 1)
                    {
                        Play(Jukebox.NextPlay(), Settings.CrossFade.Duration, PlaylistSource.Music);
                    }
                    else
                    {
                        // A disabled licence sets the demo argument of the playlist request.
                        var demo = DownloadPlayer.GeneralSettings.LicenceStatus == LicenceStatus.Disabled;
                        var request = MusicTimeTable.PlayList.RequestNextTrack(Settings.Index, DownloadPlayer.GeneralSettings.EncryptionEnabled,demo);
                        Play(request,
                            Settings.CrossFade.Duration, PlaylistSource.Music);
                    }
                }
            }
            catch (Exception e)
            {
                LogMessage("PlayNextContent " + e.Message, LogMode.Error,SourceThread.Player);
            }
        }

        /// <summary>
        /// Get the day's time slots
        /// </summary>
        /// <param name="date">Server date</param>
        /// <returns></returns>
        public List<ProfileItem> GetTimeSlotForDay(DateTime date)
        {
            try
            {
                // Builds a separate Profile for the given date from the channel database, without
                // touching the live timetable. Failures return null.
                var profile = new Profile(Settings.Index, DownloadPlayer.GeneralSettings.ApplicationPath);
                profile.Load(Settings.Index, Database, ProfileType.Music, date);
                return profile.Items;
            }
            catch (Exception e)
            {
                LogMessage("GetTimeSlotForDay " + e.Message, LogMode.Error,SourceThread.Player);
                return null;
            }
        }

        private bool CheckTimedMessages(int timeNowInSeconds)
        {
            try
            {
                // Timed adverts play at once with the interrupt cross-fade value of -1.
                if (CheckTimedAdverts(timeNowInSeconds))
                {
                    Play(CurrentTimedAdvert, CrossfadeInterrupt, PlaylistSource.Adverts);
                    // For a video advert, the secondary visual's current item is cleared.
                    if(CurrentTimedAdvert.HasVideo && _visualTimeTableSecondary != null) _visualTimeTableSecondary.CurrentItem = null;
                    // The pending timed advert is cleared even if Play rejected it, so it is not
                    // retried; CheckTimedAdverts picks the next one.
                    CurrentTimedAdvert = null;
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                LogMessage("CheckTimedMessages " + e.Message, LogMode.Error,SourceThread.Player);
                return false;
            }
        }

        /// <summary>
        /// Checks for time slot change.
        /// </summary>
        private void CheckForTimeSlotChanged(EnergyMapper energyMap)
        {
            try
            {
                // In SpaMode user interface mode this check does nothing.
                if (Settings.UserInterfaceMode == UserInterfaceType.SpaMode)
                {
                    return;
                }

                // PlayBack is passed by ref, so the timetable may swap the history object.
                // Listeners are told only when a slot change actually happened.
                if (MusicTimeTable.CheckTimeSlotChanged(Settings, Database, false, DownloadPlayer.GeneralSettings, ref PlayBack, Rules, energyMap))
                {
                    OnPlaylistChanged(new PlaylistEventArgs(MusicTimeTable.PlayList.ShortName, MusicTimeTable.PlayList.Items.Count));
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckForTimeSlotChanged " + e.Message, LogMode.Error,SourceThread.Player);
            }
        }

        private void CheckVideoPlaylist()
        {
            try
            {
                // Only video channels run visuals and overlay timers.
                if (!Settings.HasVideo)
                {
                    return;
                }

                CheckVideoSurface();
                // Overlay counters count down once per playing tick, which is about every 100 ms,
                // not every second.
                CheckArtistTitleOsdEvent();
                CheckOsdEvent();
                CheckRssEvent();
                

                // The & reads both sides. The primary visual moves on only when visual mode is on
                // and its current item has finished.
                if (VisualModeOn & _visualsTimeTablePrimary != null)
                {
                    if (_visualsTimeTablePrimary.IsVisualFinished(Settings))
                    {
                        //Check for changed timeslot
                        _visualsTimeTablePrimary.CheckIfTimeSlotChanged(Settings, Database, false, Rules);
                        // The next visual is prepared with the parent track's duration and played
                        // with no cross-fade.
                        var next = _visualsTimeTablePrimary.PrepareNextPlayItem(Settings, DownloadPlayer.GeneralSettings, PlayingNowParent.DurationInSeconds);
                        Play(next, CrossfadeZero, PlaylistSource.VisualPrimary);
                    }
                }

                // Secondary visuals run only when enabled. Init must then have created their
                // timetable, because this code reads it directly.
                if (!Settings.SecondaryPlaylistEnabled)
                {
                    return;
                }
                if (!_visualTimeTableSecondary.IsVisualFinished(Settings))
                {
                    return;
                }
                //Check for changed timeslot
                _visualTimeTableSecondary.CheckIfTimeSlotChanged(Settings, Database, false, Rules);
            
                // The same step for the secondary visual, played from the VisualSecondary source,
                // which Play sends straight to the output.
                var nextSecondary = _visualTimeTableSecondary.PrepareNextPlayItem(Settings, DownloadPlayer.GeneralSettings, PlayingNowParent.DurationInSeconds);
                Play(nextSecondary, CrossfadeZero, PlaylistSource.VisualSecondary);
            }
            catch (Exception e)
            {
                LogMessage("CheckVideoPlaylist " + e.Message, LogMode.Error,SourceThread.Player);
            }
        }

        private void CheckTimedTasks()
        {
            try
            {
                // Dates are compared as day text, so the first pass after midnight reloads
                // everything through Init.
                if (DateTime.Now.ToString("dd MMMM yyyy") != _todaysDate.ToString("dd MMMM yyyy"))
                {
                    // it is a brand new day! :)
                    Init(DownloadPlayer.GeneralSettings.ApplicationPath, false, false);
                    // Stored after Init returns. Init catches its own errors, so this reload
                    // happens once per day.
                    _todaysDate = DateTime.Now;
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckDailyTasks " + e.Message,LogMode.Error,SourceThread.Player);
            }

            try
            {
                // A time zone change reloads the channel and starts the next content at once,
                // instead of waiting for the current track to end.
                if (_timeZone.Changed())
                {
                    LogMessage("TimeZone changed", LogMode.Error,SourceThread.Player);
                    Init(DownloadPlayer.GeneralSettings.ApplicationPath, false, false);
                    PlayNextContent();
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckForTimeAdjustments " + e.Message,LogMode.Error,SourceThread.Player);
            }

            #region Streaming Timed Program

            try
            {
                // A value below zero means no hour-based switch is pending.
                if (NextHour < 0)
                {
                    return;
                }
                // Fires on the first tick in NextHour. StreamUrlOnHour sets the current hour + 1,
                // so at 23:xx it is 24, which is hour 0 of the next day.
                if (DateTime.Now.Hour != NextHour % 24)
                {
                    return;
                }

                // Cleared before acting, so the switch fires only once even if what follows fails.
                NextHour = -1;

                // Resume and stream are exclusive: each scheduling command clears the other flag.
                if (ResumeOnHour)
                {
                    ResumeOnHour = false;
                    // Resuming goes through the command slot, so it runs in CheckCommands on a
                    // later tick.
                    RequestCommand(PlayerCommands.ResumeTimetable, Array.Empty<object>());
                }

                if (StreamOnHour)
                {
                    StreamOnHour = false;
                    // The stream is played from the Adverts source with the music cross-fade, so
                    // Play refuses it while a different stream is already running.
                    Play(StreamUrl, Settings.CrossFade.Duration, PlaylistSource.Adverts);
                }
            }
            catch (Exception e)
            {
                LogMessage("Stream Program " + e.Message,LogMode.Error,SourceThread.Player);
            }

            #endregion
        }

        private bool CheckChannelCanStart()
        {
            try
            {
                // Waiting is set on each try. PlayerProcess replaces it with Playing once it
                // leaves the wait loop.
                CurrentState = PlayerState.Waiting;
                // Each failed condition sleeps before returning. Together with the loop's
                // one-second sleep, a retry comes about every two seconds, or every six when the
                // audio device is missing.
                if (string.IsNullOrEmpty(DownloadPlayer.GeneralSettings.LicenceKey))
                {
                    LogMessage("LicenseNotFoundException", LogMode.Warning,SourceThread.Player);
                    Thread.Sleep(1000);
                    return false;
                }

                if (DownloadPlayer.Downloader == null)
                {
                    Thread.Sleep(1000);
                    return false;
                }

                // Start waits until the downloader's TotalDownloaded is non-zero.
                if (DownloadPlayer.Downloader.TotalDownloaded == 0)
                {
                    Thread.Sleep(1000);
                    return false;
                }
                // Called for its side effect of fetching a database when none is usable.
                CheckPrerequisites();
                // An audio renderer is required only on Windows; other platforms start without
                // one.
                if (DownloadPlayer.Platform == SupportedPlatforms.Windows)
                {
                    if (string.IsNullOrEmpty(Settings.AudioRenderer))
                    {
                        LogMessage("No audio device set", LogMode.Warning,SourceThread.Player);
                        Thread.Sleep(5000);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogMessage("CheckChannelCanStart " + e.Message, LogMode.Error,SourceThread.Player);
                return false;
            }
        }

        private bool CheckPrerequisites()
        {
            try
            {
                // Returns true only when the database check passes. Otherwise a forced update runs
                // on this thread and false is returned, so the caller tries again later.
                if (DownloadDatabase.Check0KDatabase(DownloadPlayer.GeneralSettings.ApplicationPath, Settings.Index))
                {
                    LogMessage("Database not found, Checking for Updates", LogMode.Warning,SourceThread.Player);
                    CheckForUpdatesSync(true);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckPrerequisites " + e.Message,LogMode.Error,SourceThread.Player);
            }
            return false;
        }

        private void CheckJukebox()
        {
            try
            {
                if (!Settings.JukeboxEnabled)
                {
                    return;
                }

                if (Jukebox == null)
                {
                    return;
                }
                // Snapshots pause while the current item's Genre1 is "SILENCE".
                if (NowPlaying.Genre1 == "SILENCE")
                {
                    return;
                }
                // Check time available
                if (!DownloadHelper.DownloadTimeReady(Settings.JukeboxAllowedDays, Settings.JukeboxAllowedHours))
                {
                    return;
                }

                // One step per main-loop pass. For example, with PushSnapshotInSeconds at 30 a
                // snapshot goes out on every 30th pass and the counter resets.
                Jukebox.SnapshotTimer++;
                if (Jukebox.SnapshotTimer >= Jukebox.PushSnapshotInSeconds)
                {
                    Jukebox.SnapshotTimer = 0;

                    // The same snapshot that Play sends when a new parent track starts, except
                    // that the last argument is false here and true there.
                    Jukebox.SubmitSnapshot(
                        Jukebox.CreateSnapshot(
                            Settings.Index, 
                            Convert.ToInt32(Settings.ZoneId),
                            Settings.JukeboxSubmitPreviousOnChangeTrack,
                            Settings.JukeboxInteractivity,
                            PlayingNow,
                            MusicTimeTable.PlayList,
                            PlayBack,
                            MusicTimeTable.OverrideProfile,
                            MusicTimeTable.PlaylistName,
                            false));
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckJukebox " + e.Message,LogMode.Error,SourceThread.Player);
            }
        }

        /// <summary>
        /// Runs once per tick on the player thread. The pending command is captured, run while
        /// holding its own lock, and then marked complete under that same lock.
        /// </summary>
        private void CheckCommands()
        {
            // Only the command taken here is completed below; one requested while it runs waits
            // for the next tick.
            var command = _channelCommand;
            try
            {
                // Holding this lock makes RequestCommand calls from other threads wait until the
                // command finishes. A handler that calls RequestCommand itself, such as
                // InterruptTouch or SaveAudioVideo, takes the same lock again on the same thread,
                // which Monitor allows.
                lock (command.CommandLock)
                {
                    CheckCommandsUnlocked(command);
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckCommands " + e, LogMode.Error, SourceThread.Player);
            }
            finally
            {
                lock (command.CommandLock)
                {
                    // Complete is called even when the command threw.
                    command.Complete();
                }
            }
        }
        
        private void CheckCommandsUnlocked(ChannelCommand command)
        {
            try
            {
                // None is the idle state and is skipped silently. Any other command is logged with
                // its parameters and handed to RunCommand.
                switch (command.Command)
                {
                    case PlayerCommands.None:
                        break;
                    default:
                        LogMessage("Executing " + command.Command + " with parameters " + command.PrintParameters(), LogMode.Information, SourceThread.Player);
                        RunCommand(this, command);
                        break;
                }
            }
            catch (Exception e)
            {
                LogMessage("PlayerCommand " + e, LogMode.Error,SourceThread.Player);
            }
        }

        /// <summary>
        /// Collect a value given to the player from an external device.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="value">Values can be pooled</param>
        public void RequestCommand(PlayerCommands command, params object[] value)
        {
            try
            {
                // Locks the current command's lock and swaps in a new object. A command that has
                // not run yet is replaced rather than queued, and later callers lock the new
                // object's lock.
                lock (_channelCommand.CommandLock)
                {
                    _channelCommand = new ChannelCommand(command, value);
                }
            }
            catch (Exception e)
            {
                LogMessage("RequestCommand " + e.Message,LogMode.Error,SourceThread.Player);
            }
        }

        public void RequestCommand(ChannelCommand command)
        {
            try
            {
                lock (_channelCommand.CommandLock)
                {
                    // Stores the caller's object itself; it becomes the command that CheckCommands
                    // runs and completes.
                    _channelCommand = command;
                }
            }
            catch (Exception e)
            {
                LogMessage("RequestCommand " + e.Message, LogMode.Error, SourceThread.Player);
            }
        }

        public void RequestCommand(InterruptItem interrupt)
        {
            try
            {
                lock (_channelCommand.CommandLock)
                {
                    // Built from the interrupt's CommandId and Args the same way
                    // OnPlayItemInterrupt does, but queued for a later tick instead of run at
                    // once.
                    _channelCommand = new ChannelCommand(interrupt.CommandId, interrupt.Args());
                }
            }
            catch (Exception e)
            {
                LogMessage("RequestCommand " + e.Message, LogMode.Error, SourceThread.Player);
            }
        }
        
        private void CheckRssEvent()
        {
            try
            {
                // Tickers exist only on video channels, after Init.
                if (RssFeeds == null)
                {
                    return;
                }
                // if preview is playing the default message don't requeue.
                if(RssState == RSSState.Request)
                {
                    // A message goes out only in Request state. Switching to Playing stops further
                    // messages until something sets RssState back to Request.
                    if (RssFeeds.Feeds.Count >= 1)
                    {
                        // Returns null if there are no ticker message items
                        var msg = RssFeeds.Next;
                        // An empty message leaves the state at Request, so the next tick asks
                        // again.
                        if (!string.IsNullOrEmpty(msg))
                        {
                            RssState = RSSState.Playing;
                            OnPlayVisualItem(new PlayItem(string.Empty, msg, PlayItemType.Rss));
                        }
                    }
                    else
                    {
                        // If the default ticker text is empty, nothing is sent and the state stays
                        // at Request.
                        if (!string.IsNullOrEmpty(Settings.DefaultTickerMessage))
                        {
                            // No feeds just send a default message.
                            RssState = RSSState.Playing;
                            OnPlayVisualItem(new PlayItem(string.Empty, Settings.DefaultTickerMessage, PlayItemType.Rss));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckRSSEvent " + e.Message,LogMode.Error,SourceThread.Player);
            }
        }

        private void CheckOsdEvent()
        {
            try
            {
                // A zero timeout turns the countdown off. A positive counter falls by one per
                // playing tick; at 0 the logo is hidden and the counter is parked at -1, so the
                // hide message goes out only once. For example, a counter of 50 hides the logo
                // after about five seconds.
                if (Settings.OsdLogoTimeOut != 0)
                {
                    if (_osdOnScreenCounter > 0)
                    {
                        _osdOnScreenCounter--;
                        if (_osdOnScreenCounter == 0)
                        {
                            _osdOnScreenCounter = -1;
                            OnPlayVisualItem(new PlayItem(PlayItemType.Osd) { IsVisible = false });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckOSDEvent " + e.Message,LogMode.Error,SourceThread.Player);
            }
        }

        private void CheckArtistTitleOsdEvent()
        {
            try
            {
                // The same countdown as the logo, applied to the artist and title overlay. The
                // hide item is flagged IsParent.
                if (Settings.OsdTrackInfoTimeOut != 0)
                {
                    if (_textOnScreenCounter > 0)
                    {
                        _textOnScreenCounter--;
                        if (_textOnScreenCounter == 0)
                        {
                            _textOnScreenCounter = -1;
                            OnPlayVisualItem(new PlayItem(PlayItemType.TrackInfo) { IsParent = true, IsVisible = false });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogMessage("CheckArtistTitleOSD " + e.Message,LogMode.Error,SourceThread.Player);
            }
        }

        private void CheckVideoSurface()
        {
            try
            {

            }
            catch (Exception e)
            {
                LogMessage("CheckVideoSurface " + e.Message,LogMode.Error,SourceThread.Player);
            }
        }

        /// <summary>
        /// The common path for music, adverts, visuals, streams and interrupts. It rejects unusable
        /// requests, stamps times, logs the play, picks a scene and cross-fade, updates now-playing
        /// state, caches files and raises PlayTrackEvent. The finally block always refreshes
        /// status, but early returns skip the closing one-second pause.
        /// </summary>
        protected void Play(PlayItem request, int crossfade, PlaylistSource source)
        {
            try
            {
                try
                {
                    // Every request clears the interrupt flag first. The interrupt commands set it
                    // again after Play returns.
                    Interrupts.InterruptPlaying = false;
                    // An empty file name means the item is not downloaded yet. The player thread
                    // sleeps ten seconds here, which holds up commands and playback for that time.
                    if (string.IsNullOrEmpty(request.FileName))
                    {
                        LogMessage("Waiting for content to be downloaded.", LogMode.Warning, SourceThread.Player);
                        Thread.Sleep(10000);
                        return;
                    }
                    // Disabled tracks are skipped, and a remote notice is sent.
                    if (PlaylistHandler.IsDisabled(Settings.Index, request))
                    {
                        PlayerEventHandler.OnRemoteNotification(this,new NotificationEventArgs(Settings.Index, 1, DownloadPlayer.ApplicationName, "Track is disabled."));
                        LogMessage("Skipping disabled track " + request.Artist + " " + request.Title, LogMode.Warning, SourceThread.Player);
                        return;
                    }
                    // PreviousPlaying changes only for music, so adverts and visuals leave it as
                    // it was.
                    if (source == PlaylistSource.Music)
                    {
                        PreviousPlaying = MusicTimeTable.PlayList.RequestPreviousTrackNoIndexChange();
                    }
                    // Check the media claims
                    if (request.FileExits)
                    {
                        // For items backed by a file, the media type is parsed from
                        // MediaPath/ServerPath with licence, zone and store details, and the
                        // position is reset to the start.
                        request.ParseMediaType(System.IO.Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, request.ServerPath), DownloadPlayer.GeneralSettings.LicenceKey, Settings.ZoneId.ToString(), DownloadPlayer.GeneralSettings.StoreId, request.DurationInSeconds);
                        request.PositionInSeconds = 0;
                        request.PositionInMilliSeconds = 0;                            
                    }
                    // In case an advert compared to video streaming client it is unable to play
                    if (!Settings.HasVideo)
                    {
                        if (request.HasVideo)
                        {
                            LogMessage("The channel does not have the capability to play video requests, rejected." + request.Artist + " " + request.Title, LogMode.Warning, SourceThread.Player);
                            return;
                        }
                    }

                    //Ruleset switch based on source and rule engine capabilities
                    var ruleEngineResult = "";
                    // Rules apply only with telemetry on, and only to advert and visual sources;
                    // music requests are not evaluated.
                    if (Settings.GetTelemetryInSeconds > 0)
                    {
                        switch (source)
                        {
                            case PlaylistSource.Adverts:
                            case PlaylistSource.VisualPrimary:
                            case PlaylistSource.VisualSecondary:
                                var result = _ruleEngine.Evaluate(request.FileName, Rules, Telemetry, out var rule);
                                // A Rejection or Exception result skips the item. Activation
                                // records the rule name for the play log. Any other result plays
                                // the item without a note.
                                if (result == RuleEngineResult.Rejection || result == RuleEngineResult.Exception)
                                {
                                    // Move on the next track
                                    LogMessage(request.ToPlayBackLog((ProfileType)request.BaseMediaType) + " play request rejected on rule engine " + rule, LogMode.Warning, SourceThread.Playback);
                                    return;
                                }

                                if (result == RuleEngineResult.Activation)
                                {
                                    ruleEngineResult = rule;
                                }
                                break;
                        }
                    }

                    // Forced streams always override normal behaviour.
                    if (NowPlaying.MediaType == PlayItemType.Streaming && request.MediaType == PlayItemType.Streaming)
                    {
                        // Already running
                        if (NowPlaying.ExtraData == request.ExtraData)
                        {
                            // Update now playing
                            LogMessage("Stream running, updating now playing.", LogMode.Information, SourceThread.Player);
                            // Asking again for the stream that is already running only restamps
                            // its times and logs it; the output is not asked to play it again.
                            PlayingNow = PrepareRequest(PlayingNow);
                            PlayingNowParent = PlayingNow;
                            UpdatePlayLogging(request, source, ruleEngineResult);
                            return;
                        }
                    }
                    // While a stream plays, any Adverts-source request that is not the running
                    // stream is refused. StreamUrlOnHour, PlayByFileName and PlayUrl all use that
                    // source.
                    if (NowPlaying.MediaType == PlayItemType.Streaming && source == PlaylistSource.Adverts)
                    {
                        // Block advert interrupts on streamed music programs.
                        LogMessage("Advert play requests are not allowed during streamed programs.", LogMode.Warning, SourceThread.Player);
                        return;
                    }
                    // A missing media folder clears PlayingNow, so now playing shows an empty item
                    // rather than the last track.
                    if (!Directory.Exists(DownloadPlayer.GeneralSettings.MediaPath))
                    {
                        LogMessage("Media Path does not exit, make sure it is mounted.", LogMode.Error, SourceThread.Player);
                        PlayingNow = new PlayItem();
                        return;
                    }
                    if (request.FileExits)
                    {
                        // A file-backed item is checked at its real path, which depends on
                        // encryption. A missing file also clears PlayingNow.
                        if (!System.IO.File.Exists(request.LongFileName(DownloadPlayer.GeneralSettings.MediaPath, DownloadPlayer.GeneralSettings.EncryptionEnabled)))
                        {
                            LogMessage("Track Rejected, does not exist. " + request.FileName, LogMode.Error, SourceThread.Player);
                            // Current playing info does not have a bad status.
                            PlayingNow = new PlayItem();
                            return;
                        }
                    }
                    // PrepareRequest stamps the start, end and played times. It returns null on
                    // failure, which ends this request in the catch below.
                    request = PrepareRequest(request);
                    // Web content needs the server to be online unless UseWebViewOffline is set.
                    // With no server object, the content is let through.
                    if(!Settings.UseWebViewOffline){
                        if (request.MediaType == PlayItemType.Web)
                        {
                            if(DownloadPlayer.Server != null)
                            {
                                if(!DownloadPlayer.Server.Online)
                                {
                                    LogMessage("Web content Rejected, player is offline. " + request.FileName, LogMode.Error, SourceThread.Player);
                                    return;
                                }
                            }    
                        }
                    }
                    // Streams follow the same online rule, controlled by UseStreamOffline.
                    if(!Settings.UseStreamOffline){
                        if (request.MediaType == PlayItemType.Streaming)
                        {
                            if(DownloadPlayer.Server != null)
                            {
                                if(!DownloadPlayer.Server.Online)
                                {
                                    LogMessage("Streaming content Rejected, player is offline. " + request.FileName, LogMode.Error, SourceThread.Player);
                                    return;
                                }
                            }    
                        }
                    }
                    // History, proof of play and triggers are handled before the output is told to
                    // play, so they also count requests the output may still fail to play.
                    UpdatePlayLogging(request, source, ruleEngineResult);
                    RunExternalTriggers(request, source);

                    // Secondary visuals go straight to the output after logging. No scene change,
                    // cross-fade, now-playing update, caching or interrupt applies to them.
                    if (source == PlaylistSource.VisualSecondary)
                    {
                        // Don't change scenes, if the primary visual changes it will trigger it's own scene task.
                        OnPlayTrack(request, source);
                        return;
                    }

                    if (Settings.HasVideo)
                    {
                        // Scene choice: preset 2 for adverts with audio and video, preset 3 for
                        // music with audio only, and preset 1 for visuals. Other combinations keep
                        // the current scene.
                        if (source != PlaylistSource.VisualSecondary && Settings.LayoutPresetEnabled)
                        {
                            if (request.IsAdvert && request.HasAudio && request.HasVideo)
                            {
                                PlayItem scene = _playerBranding.RequestTrackByFileNameNoIndexChange(FileScenePrefix + Settings.Index + FileScenePreset2);
                                OnPlayTrack(scene, PlaylistSource.Scenes);
                            }
                            else if (!request.IsAdvert && request.HasAudio && !request.HasVideo)
                            {
                                PlayItem scene = _playerBranding.RequestTrackByFileNameNoIndexChange(FileScenePrefix + Settings.Index + FileScenePreset3);
                                OnPlayTrack(scene, PlaylistSource.Scenes);
                            }
                            else if (request.IsVisual)
                            {
                                PlayItem scene = _playerBranding.RequestTrackByFileNameNoIndexChange(FileScenePrefix + Settings.Index + FileScenePreset1);
                                OnPlayTrack(scene, PlaylistSource.Scenes);
                            }
                        }
                    }

                    // Assume stream have no continuous music.
                    if (!request.IsVisual)
                    {
                        // Use system audio
                        if (source == PlaylistSource.Adverts | request.IsAdvert)
                        {
                            // Adverts, whether marked by source or by flag, get no cross-fade and
                            // the advert cue-out. Music gets the caller's cross-fade and the music
                            // cue-out.
                            request.CrossFade = CrossfadeZero;
                            request.CueOut = Settings.CueOutAdvert;
                            LogMessage("Advert now crossfade " + request.CrossFade + " cue out " + request.CueOut, LogMode.Information, SourceThread.Player);
                        }
                        else if (!request.IsAdvert)
                        {
                            request.CrossFade = crossfade;
                            request.CueOut = Settings.CueOutMusic;
                            LogMessage("Track now crossfade " + request.CrossFade + " cue out " + request.CueOut, LogMode.Information, SourceThread.Player);
                        }
                        // Only parent items become the new now-playing item; other audio leaves
                        // PlayingNow as it was.
                        if (request.IsParent)
                        {
                            PlayingNow = request;
                            PlayingNowParent = PlayingNow;
                            // A track with its own video clears the primary visual's current item.
                            if (PlayingNow.HasVideo)
                            {
                                if (_visualsTimeTablePrimary != null) _visualsTimeTablePrimary.CurrentItem = new PlayItem();
                            }
                            // On a video channel, an audio-only track turns visual mode back on
                            // and, if the primary visual has finished, starts its next item. A
                            // track with its own video turns visual mode off.
                            if (Settings.HasVideo)
                            {
                                if (!PlayingNow.HasVideo)
                                {
                                    
                                    if (!VisualModeOn)
                                    {
                                        VisualModeOn = true;
                                        if (_visualsTimeTablePrimary != null)
                                        {
                                            if (_visualsTimeTablePrimary.IsVisualFinished(Settings))
                                            {
                                                _visualsTimeTablePrimary.CheckIfTimeSlotChanged(Settings, Database, false, Rules);
                                                var next = _visualsTimeTablePrimary.PrepareNextPlayItem(Settings, DownloadPlayer.GeneralSettings, PlayingNowParent.DurationInSeconds);
                                                // This nested Play runs the whole path, including
                                                // its one-second pause, before the track itself
                                                // reaches the output.
                                                Play(next, CrossfadeZero, PlaylistSource.VisualPrimary);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    VisualModeOn = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Use Video Audio
                        if (source == PlaylistSource.Adverts)
                        {
                            // A visual from the Adverts source takes over now playing and turns
                            // visual mode off. Visuals from other sources turn visual mode on.
                            if (request.IsParent) PlayingNowParent = request;
                            if (_visualsTimeTablePrimary != null) _visualsTimeTablePrimary.CurrentItem = new PlayItem();
                            PlayingNow = request;
                            VisualModeOn = false;
                        }
                        else
                        {
                            VisualModeOn = true;
                        }
                    }

                    // CheckAdvertNext looks ahead by the request's duration. If a normal advert
                    // falls due before the track ends, the track gets cross-fade 1 so the advert
                    // follows it. For example, at 36000 a 240-second track with an advert due at
                    // 36200 gets cross-fade 1 if the advert file exists. Adverts keep cross-fade 0
                    // and the advert cue-out.
                    if (CheckAdvertNext(request.DurationInSeconds) | request.IsAdvert)
                    {
                        if (!request.IsAdvert)
                        {
                            request.CrossFade = CrossfadeOne;
                            request.CueOut = Settings.CueOutMusic;
                            LogMessage("Advert next crossfade " + request.CrossFade + " cue out " + request.CueOut, LogMode.Information, SourceThread.Player);
                        }
                        else
                        {
                            request.CrossFade = CrossfadeZero;
                            request.CueOut = Settings.CueOutAdvert;
                            LogMessage("Advert next crossfade " + request.CrossFade + " cue out " + request.CueOut, LogMode.Information, SourceThread.Player);
                        }
                    }
                    // The RAM disk manager is given the request, now playing, next, and both
                    // pending adverts, with nulls left out.
                    _ramDiskManager.CacheFiles(BuildPlaybackList(request));
                    // Listeners get the now-playing item before the play request goes out.
                    OnPlaylistItemChanged(NowPlaying);
                    OnPlayTrack(request, source);
                    
                    // An interrupt linked to this file runs straight after the play request.
                    OnPlayItemInterrupt(request);
                    
                    // The track change event, the check-in and the jukebox snapshot apply only
                    // when the item now reported is not a visual.
                    if (!NowPlaying.IsVisual)
                    {
                        OnTrackChanged(new PlayItemEventArgs(NowPlaying));
                        // A per-track check-in is requested only for parent items, and only when
                        // CheckInStatusPerTrack is on.
                        if (request.IsParent & DownloadPlayer.GeneralSettings.CheckInStatusPerTrack)
                        {
                            if (DownloadPlayer.Server != null)
                            {
                                DownloadPlayer.Server.RequestNormalCheckIn();
                            }
                        }
                        
                        // Snapshots for a new parent track go out only within the jukebox's
                        // allowed days and hours.
                        if (Settings.JukeboxEnabled && request.IsParent)
                        {
                            // Check time available
                            if (DownloadHelper.DownloadTimeReady(Settings.JukeboxAllowedDays, Settings.JukeboxAllowedHours))
                            {
                                //Handle click to action trigger
                                Jukebox?.SubmitSnapshot(
                                    Jukebox.CreateSnapshot(
                                        Settings.Index, 
                                        Convert.ToInt32(Settings.ZoneId),
                                        Settings.JukeboxSubmitPreviousOnChangeTrack,
                                        Settings.JukeboxInteractivity,
                                        PlayingNow,
                                        MusicTimeTable.PlayList,
                                        PlayBack,
                                        MusicTimeTable.OverrideProfile,
                                        MusicTimeTable.PlaylistName,
                                        true));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessage("Play " + ex, LogMode.Error,SourceThread.Player);
                }
            }
            finally
            {
                // This runs in finally, so remote views refresh for music and advert requests even
                // when they were rejected.
                if (RemoteRefresh(source))
                {
                    PlayerEventHandler.OnRemoteRefresh(Settings.Index);
                }
                // Status goes out again after every outcome, so listeners see the state the
                // request left behind.
                OnPlaylistItemChanged(NowPlaying);
            }
            // Reached only when the inner block ran to its end or caught an error. The early
            // returns leave the method after finally and skip this pause.
            Thread.Sleep(1000);
        }

        private PlayItem PrepareRequest(PlayItem request)
        {
            try
            {
                // Start and end are whole seconds of DateTime ticks. For example, a 180-second
                // item stamped at second T ends at T+180.
                request.StartTimeInSeconds = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond);
                request.EndTimeInSeconds = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond) + request.DurationInSeconds;
                request.DateTimePlayed = DateTime.Now;
                request.PlayTime24Hrs = (DateTime.Now.ToString("HH:mm:ss"));
                // The text end time adds the parsed Duration string to the start time, while
                // EndTimeInSeconds uses DurationInSeconds, so the two values must agree. For
                // example, 10:00:00 with Duration 00:03:00 gives 10:03:00.
                request.EndTime24Hrs = (TimeUtils.FormatToHourMinutesSeconds(TimeUtils.FormatToSeconds(request.PlayTime24Hrs) + TimeUtils.FormatToSeconds(request.Duration),false));
                return request;
            }
            catch (Exception e)
            {
                LogMessage("PrepareRequest " + e, LogMode.Error,SourceThread.Player);
                // Callers receive null when stamping fails.
                return null;
            }
        }

        private void RunExternalTriggers(PlayItem request, PlaylistSource source)
        {
            try
            {
                // When no triggers are configured, nothing runs.
                if (string.IsNullOrEmpty(Settings.PlaylistSourceTriggers))
                    return;

                // Runs for forced-logging items, or whenever PlaylistSourceTypes has any content
                // at all; the list is not matched against this source here.
                if (request.ForcePlayLogging || !string.IsNullOrEmpty(Settings.PlaylistSourceTypes))
                {
                    _externalTrigger.RunTrigger(source, request.FileName, Settings.PlaylistSourceTriggers);
                }
            }
            catch (Exception e)
            {
                LogMessage("RunExternalTriggers " + e, LogMode.Error,SourceThread.Player);
            }
        }

        private void UpdatePlayLogging(PlayItem request, PlaylistSource source,string ruleEngineResult)
        {
            try
            {
                // Adds the item to play history with the collision depths, the featured-artist
                // setting and the history retention.
                PlayBack.Add(request, Settings.TrackCollisionDepth, Settings.ArtistCollisionDepth, false, true, Settings.FeaturedArtist,MusicTimeTable.PlayList.Count, Settings.PlayHistoryRetension, out var output);
                // A rule activation is appended to the playback log line.
                if (!string.IsNullOrEmpty(ruleEngineResult))
                    LogMessage(request.ToPlayBackLog((ProfileType)request.BaseMediaType) + " play request accepted on rule engine " + ruleEngineResult, LogMode.Information, SourceThread.Playback);
                else
                    LogMessage(request.ToPlayBackLog((ProfileType)request.BaseMediaType), LogMode.Information, SourceThread.Playback);

                // Proof of play and licence returns are written for forced items or for listed
                // sources. The time is rounded seconds since midnight; for example, 14:00:05.2 is
                // written as "50405".
                if (request.ForcePlayLogging || LogProofOfPlay((int)source, Settings.PlaylistSourceTypes))
                {
                    _playLog.ToProofOfPlayback(DownloadPlayer.GeneralSettings.ApplicationPath, Settings.ZoneId, source, request.TrackId, Convert.ToInt32(DateTime.Now.TimeOfDay.TotalSeconds).ToString(CultureInfo.InvariantCulture));
                    _playLog.ToLicenseReturn(DownloadPlayer.GeneralSettings.ApplicationPath, Settings.Index, source, request);
                }
            }
            catch (Exception e)
            {
                LogMessage("UpdatePlayLogging " + e, LogMode.Error,SourceThread.Player);
            }
        }

        private bool LogProofOfPlay(int source, string sourceTypes)
        {
            try
            {
                // A null list means nothing is logged.
                if(sourceTypes == null)return false;
                // The source number is searched for as text inside the list. For example, source 2
                // with the list "2,5" is logged.
                if (sourceTypes.Contains(source.ToString()))
                    return true;
                return false;
            }
            catch (Exception e)
            {
                LogMessage("LogProofOfPlay " + e, LogMode.Error,SourceThread.Player);
                return false;
            }
        }

        private bool RemoteRefresh(PlaylistSource playlistSource)
        {
            try
            {
                // Only music and advert plays trigger a remote refresh; visual and scene sources
                // do not.
                switch (playlistSource)
                {
                    case PlaylistSource.Music:
                    case PlaylistSource.Adverts:
                        return true;
                }
                return false;
            }
            catch (Exception e)
            {
                LogMessage("RemoteRefresh " + e, LogMode.Error,SourceThread.Player);
                return false;
            }
        }

        private void ClearLibrarySelection()
        {
            try
            {
                // Styles, BpMs and Eras are loaded by Init. If any is still null, the loop throws
                // and the error is logged.
                foreach (var style in Styles)
                {
                    style.Selected = false;
                }
                foreach (var bpm in BpMs)
                {
                    bpm.Selected = true;
                }
                foreach (var era in Eras)
                {
                    era.Selected = true;
                }
            }
            catch (Exception e)
            {
                LogMessage("ClearLibrarySelection " + e, LogMode.Error,SourceThread.Player);
            }
        }

        private List<PlayItem> BuildPlaybackList(PlayItem playRequest)
        {
            try
            {
                // The order is: request, now playing, next, then the pending normal and timed
                // adverts.
                var items = new List<PlayItem>();
                if (playRequest != null) items.Add(playRequest);
                if (NowPlaying != null) items.Add(NowPlaying);
                if (NextPlaying != null) items.Add(NextPlaying);
                if (CurrentAdvert != null) items.Add(CurrentAdvert);
                if (CurrentTimedAdvert != null) items.Add(CurrentTimedAdvert);

                return items;
            }
            catch (Exception e)
            {
                LogMessage("BuildPlaybackList " + e,LogMode.Error,SourceThread.Player);
                return new List<PlayItem>();
            }
        }

        /// <summary>
        /// Applies the rating to every copy of the file in the live playlist, the preview and the
        /// history. It then records favourite, disabled and skipped state as channel exceptions and
        /// reloads the exception list.
        /// </summary>
        private void SetRating(string filename, bool enabled, bool favorite, bool skipped)
        {
            try
            {
                // Update play list.
                foreach (var scan in PlayListItems)
                {
                    // Matching uses the exact, case-sensitive file name.
                    if (scan.FileName.Equals(filename))
                    {
                        scan.Enabled = enabled;
                        scan.Favorite = favorite;
                    }
                }

                // Update preview list, for example user may have selected to show blacklisted items.
                foreach (var scan in _playerPreview.Items)
                {
                    if (scan.FileName.Equals(filename))
                    {
                        scan.Enabled = enabled;
                        scan.Favorite = favorite;
                    }
                }

                // Update play history list
                foreach (var scan in PlayBack.Items)
                {
                    if (scan.FileName.Equals(filename))
                    {
                        scan.Enabled = enabled;
                        scan.Favorite = favorite;
                    }
                }
                
                // Favourite wins over disabled. A favourite is added to Favorites and removed from
                // Exceptions; a disabled non-favourite goes the other way; otherwise both entries
                // are removed.
                if (favorite)
                {
                    PlaylistHandler.AppendChannelExceptions(Settings.Index,filename,MusicExceptionType.Favorites);
                    PlaylistHandler.RemoveChannelExceptions(Settings.Index, filename, MusicExceptionType.Exceptions);
                }
                else if (!enabled)
                {
                    PlaylistHandler.RemoveChannelExceptions(Settings.Index, filename, MusicExceptionType.Favorites);
                    PlaylistHandler.AppendChannelExceptions(Settings.Index, filename, MusicExceptionType.Exceptions);
                }
                else
                {
                    PlaylistHandler.RemoveChannelExceptions(Settings.Index,filename,MusicExceptionType.Favorites);
                    PlaylistHandler.RemoveChannelExceptions(Settings.Index,filename,MusicExceptionType.Exceptions);
                }

                // Skipped entries are only ever added in this method.
                if (skipped)
                {
                    PlaylistHandler.AppendChannelExceptions(Settings.Index,filename,MusicExceptionType.Skipped);
                }

                // Exceptions are reloaded from the database so the changes take effect.
                PlaylistHandler.LoadExceptionList(Settings.Index,Database);
            }
            catch (Exception e)
            {
                LogMessage("CheckRating " + e.Message,LogMode.Error,SourceThread.Player);
            }
        }

        private bool CheckAdvert()
        {
            try
            {
                // Returns true only when a normal, non-timed advert is due and its file exists.
                // That advert stays in CurrentAdvert for PlayNextContent to play.
                if (_advertPlaylist?.Items == null)
                {
                    return false;
                }

                if (_advertPlaylist.Items.Count < 1)
                {
                    return false;
                }
                // An index at or past the end means no adverts are left in the list.
                if (_advertPlaylist.PlayIndex >= _advertPlaylist.Items.Count)
                {
                    return false;
                }
                // A new advert is picked by the current time only when none is pending.
                if (CurrentAdvert == null) CurrentAdvert = _advertPlaylist.RequestTrackByTime(TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss")));
                if (CurrentAdvert == null)
                {
                    return false;
                }
                // Timed adverts are left to CheckTimedAdverts.
                if (CurrentAdvert.Timed)
                {
                    return false;
                }
                // An advert is due once its play time is at or before now. For example, an advert
                // at 43200 is due from 12:00:00.
                if (CurrentAdvert.PlayTimeInSeconds <= TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss")))
                {
                    if (File.Exists(CurrentAdvert.LongFileName(DownloadPlayer.GeneralSettings.MediaPath, DownloadPlayer.GeneralSettings.EncryptionEnabled)))
                    {
                        return true;
                    }
                    LogMessage("Advert does not exist " + CurrentAdvert.LongFileName(DownloadPlayer.GeneralSettings.MediaPath, DownloadPlayer.GeneralSettings.EncryptionEnabled), LogMode.Warning, SourceThread.Player);
                    // A missing file is logged and the advert for the current time is fetched
                    // again; this call returns false.
                    CurrentAdvert = _advertPlaylist.RequestTrackByTime(TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss")));
                }
                return false;
            }
            catch (Exception e)
            {
                LogMessage("CheckAdvert " + e.Message,LogMode.Error,SourceThread.Player);
                return false;
            }
        }

        private bool CheckTimedAdverts(int timeNowInSeconds)
        {
            try
            {
                // Returns true when the pending timed advert's time has come and its file exists.
                // CheckTimedMessages then plays it and clears it.
                if (_timedAdvertPlaylist?.Items == null)
                {
                    return false;
                }

                if (_timedAdvertPlaylist.Items.Count == 0)
                {
                    return false;
                }

                if (_timedAdvertPlaylist.PlayIndex > _timedAdvertPlaylist.Items.Count)
                {
                    return false;
                }

                if (CurrentTimedAdvert == null)
                {
                    // A pending timed advert is chosen by the current time only when none is held.
                    CurrentTimedAdvert = _timedAdvertPlaylist.RequestTimedTrackNoIndexChange(TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss")));
                }

                if (CurrentTimedAdvert == null)
                {
                    return false;
                }

                // Uses the tick's time. If the file is missing, the same advert stays pending and
                // is tried again on each tick.
                if (timeNowInSeconds >= CurrentTimedAdvert.PlayTimeInSeconds)
                {
                    if (File.Exists(CurrentTimedAdvert.LongFileName(DownloadPlayer.GeneralSettings.MediaPath, DownloadPlayer.GeneralSettings.EncryptionEnabled)))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                LogMessage("CheckTimedAdverts " + e.Message,LogMode.Error,SourceThread.Player);
                return false;
            }
        }

        /// <summary>
        /// Looks ahead: returns true when a normal advert falls due within offSetInSeconds from now
        /// and its file exists. CurrentAdvert is not assigned here.
        /// </summary>
        private bool CheckAdvertNext(int offSetInSeconds)
        {
            try
            {
                if (_advertPlaylist?.Items == null)
                {
                    return false;
                }

                if (_advertPlaylist.Items.Count == 0)
                {
                    return false;
                }
                if (_advertPlaylist.Items.Count >= 1)
                {
                    if (_advertPlaylist.PlayIndex < _advertPlaylist.Items.Count)
                    {
                        PlayItem next;
                        if (CurrentAdvert == null)
                        {
                            next = _advertPlaylist.RequestTrackByTimeNoIndexChange(TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss")) + offSetInSeconds);
                        }
                        else
                        {
                            // The pending advert is used if it falls inside the window; otherwise
                            // the advert for now plus the offset is looked up. For example, with
                            // now 36000, offset 240 and CurrentAdvert at 36500, the pending advert
                            // lies outside, so the advert for 36240 is requested.
                            next = CurrentAdvert.PlayTimeInSeconds < (TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss")) + offSetInSeconds) ? CurrentAdvert : _advertPlaylist.RequestTrackByTimeNoIndexChange(TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss")) + offSetInSeconds);
                        }
                        if (next == null)
                        {
                            return false;
                        }

                        // Timed adverts are excluded from the look-ahead.
                        if (next.Timed)
                        {
                            return false;
                        }

                        // An advert after the window does not count; for example, one at 36300
                        // against a window ending at 36240.
                        if (next.PlayTimeInSeconds > (TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss")) + offSetInSeconds))
                        {
                            return false;
                        }
                        return File.Exists(next.LongFileName(DownloadPlayer.GeneralSettings.MediaPath, DownloadPlayer.GeneralSettings.EncryptionEnabled));
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                LogMessage("CheckAdvertNext " + e.Message,LogMode.Error,SourceThread.Player);
                return false;
            }
        }

        /// <summary>
        /// Dispatches by command. The handler's full type name comes from CommandTable,
        /// Type.GetType resolves it, and a new instance is created on every call. Unknown commands
        /// return false.
        /// </summary>
        public static bool RunCommand(SharedPlayerChannel channel, ChannelCommand action)
        {
            try
            {
                if (!CommandTable.ContainsKey(action.Command))
                    return false;
                var type = CommandTable[action.Command];
                // Type.GetType with a full name and no assembly resolves types in the calling
                // assembly, which holds these nested handlers. Each handler needs a public
                // parameterless constructor.
                var run = (ICommand)Activator.CreateInstance(Type.GetType(type.ToString()));
                // A true return means the handler ran without throwing.
                run.Run(channel, action);
                return true;
            }
            catch (Exception e)
            {
                // Logged against channel index 0 rather than the calling channel.
                LogWriter.WriteLine(0,"Run " + e, LogMode.Error,SourceThread.Player);
                return false;
            }
        }

        /// <summary>
        /// Moves a queued jukebox request between the positions given by parameters 0 and 1, which
        /// default to -1 when missing.
        /// </summary>
        public class DiscoverReorderItem : ICommand
        {
            /// <summary>
            /// Discover reorder item.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var index = Convert.ToInt32(command.GetParameter(0, -1));
                    var newIndex = Convert.ToInt32(command.GetParameter(1, -1));

                    // Any negative position rejects the command.
                    if (index < 0 || newIndex < 0)
                    {
                        channel.LogMessage("Reordering Discover Item, Invalid Index(es).", LogMode.Warning,SourceThread.Player);
                        return false;
                    }
                    channel.LogMessage(string.Format("Reordering Discover Item from position {0} to {1}", index, newIndex), LogMode.Information, SourceThread.Player);

                    channel.Jukebox.ReorderRequest(index, newIndex, channel.NowPlaying);

                    // Remote views and player status are refreshed after the move.
                    PlayerEventHandler.OnRemoteRefresh(channel.Settings.Index);
                    PlayerEventHandler.OnPlayerStatus(channel.Settings.Index);

                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("DiscoverReorderItem " + e.Message, LogMode.Error, SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Loads a profile into the music timetable. Options come from parameters 1 (loop), 2
        /// (shuffle), 4 (resume type), 5 (resume time) and 6 (energy).
        /// </summary>
        public class LoadPlaylist : ICommand
        {
            /// <summary>
            /// Load playlist.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    ProfileItem profile = new ProfileItem();

                    try
                    {
                        // Parameter 0 is first read as a ProfileItem. If that throws, it is read
                        // as a name and looked up in PlayerEvents.
                        profile = (ProfileItem) command.GetParameter(0, new ProfileItem());
                    }
                    catch
                    {
                        profile = channel.PlaylistHandler.PlayerEvents.SelectProfileByName(command.GetParameter(0, ""));
                    }

                    var loop = command.GetParameter(1, true);
                    var shuffle = command.GetParameter(2, true);
                    var user = PlayerUser.RemoteUser;
                    // The resume type text is parsed case-insensitively and defaults to Day. An
                    // unknown name throws and fails the command.
                    var resumeType = (ProfileResumeType)Enum.Parse(typeof(ProfileResumeType), command.GetParameter(4, ProfileResumeType.Day.ToString()), true);
                    var resumeTime = command.GetParameter(5, "23:59:59");
                    var energyLevel = command.GetParameter(6, false);

                    // An event profile without an id is looked up again by its name.
                    if (profile.PlaylistTypeId == ProfileType.Events & profile.ProfileId == 0)
                    {
                        profile = channel.PlaylistHandler.PlayerEvents.SelectProfileByName(profile.PlaylistName);
                    }

                    // PlayBack is passed by ref, so loading may replace the history object.
                    channel.MusicTimeTable.LoadPlaylist(profile, shuffle, channel.Settings, channel.Database, ref channel.PlayBack, DownloadPlayer.GeneralSettings, resumeType, resumeTime, energyLevel,channel.EnergyMap);
                    // A true loop value makes CheckPlayback start the new playlist on its next
                    // tick; false lets the current track finish first.
                    channel.NextTrack = loop;
                    channel.LogMessage("LoadPlaylist " + profile.PlaylistName + " by user " + user + " " + channel.MusicTimeTable.PlayList.TotalCount, LogMode.Information, SourceThread.Player);

                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    channel.OnPlaylistItemChanged(channel.NowPlaying);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("LoadPlaylist " + e.Message, LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Loads a user playlist by name. PlayUserPlaylist, PlayUserPlaylistNow and
        /// PlayUserPlaylistNext all map here, so they differ only in the parameters sent.
        /// </summary>
        public class LoadUserPlaylist : ICommand
        {
            /// <summary>
            /// Load user playlist.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var playlist = command.GetParameter(0,string.Empty);
                    if (string.IsNullOrEmpty(playlist))
                    {
                        channel.LogMessage("LoadUserPlayllist, request playlist is empty.", LogMode.Warning,SourceThread.Player);
                        return false;
                    }

                    // Parameter positions here are one lower than in LoadPlaylist: resume type is
                    // 3, resume time 4 and energy 5.
                    var profile = channel.PlaylistHandler.SelectUserPlaylistByName(playlist);
                    var loop = command.GetParameter(1, true);
                    var shuffle = command.GetParameter(2, true);
                    var resumeType = (ProfileResumeType)Enum.Parse(typeof(ProfileResumeType), command.GetParameter(3, ProfileResumeType.Day.ToString()), true);
                    var resumeTime = command.GetParameter(4, "23:59:59");
                    var energyLevel = command.GetParameter(5, false);

                    channel.MusicTimeTable.LoadPlaylist(profile, shuffle, channel.Settings, channel.Database, ref channel.PlayBack, DownloadPlayer.GeneralSettings, resumeType, resumeTime, energyLevel,channel.EnergyMap);
                    // As in LoadPlaylist, a true loop value changes track on the next tick.
                    channel.NextTrack = loop;

                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("LoadUserPlaylist " + e.Message, LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds a named playlist to the current timetable, starting at the time in parameter 7
        /// (default now), and loads it at once.
        /// </summary>
        public class ScheduleUserPlaylist : ICommand
        {
            /// <summary>
            /// Dynamic playlist.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var profile = new ProfileItem();
                    var playlist = command.GetParameter(0, "");
                    // Only the name is set on the new profile; its other fields keep the
                    // ProfileItem defaults.
                    profile.PlaylistName = playlist;

                    var loop = command.GetParameter(1, true);
                    var shuffle = command.GetParameter(2, true);
                    var user = PlayerUser.RemoteUser;
                    var resumeType = (ProfileResumeType)Enum.Parse(typeof(ProfileResumeType), command.GetParameter(4, "Day"), true);
                    var resumeTime = command.GetParameter(5, "23:59:59");
                    var energyLevel = command.GetParameter(6, false);


                    // DateTime.Parse turns time-only text such as "14:30:00" into that time on
                    // today's date.
                    profile.StartTime = DateTime.Parse(command.GetParameter(7, DateTime.Now.ToString("HH:mm:ss")));
                    profile.StartDate = DateTime.Now;
                    profile.Shuffle = command.GetParameter(2, true);

                    // Parameter 5 is parsed again, this time as the profile's resume time.
                    profile.ResumeProfileTime = DateTime.Parse(command.GetParameter(5, "23:59:59"));

                    if (profile.PlaylistTypeId == ProfileType.Events)
                    {
                        if (profile.ProfileId == 0)
                        {
                            profile = channel.Events.SelectProfileByName(profile.PlaylistName);
                        }
                    }

                    // The profile is added to the live timetable before loading, so it becomes
                    // part of the current schedule.
                    channel.MusicTimeTable.CurrentTimeTable.Add(profile);

                    channel.MusicTimeTable.LoadPlaylist(profile, shuffle, channel.Settings, channel.Database, ref channel.PlayBack, DownloadPlayer.GeneralSettings, resumeType, resumeTime, energyLevel,channel.EnergyMap);
                    channel.LogMessage("LoadPlaylist " + profile.PlaylistName + " by user " + user + " " + channel.MusicTimeTable.PlayList.TotalCount, LogMode.Information, SourceThread.Player);

                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    channel.OnPlaylistItemChanged(channel.NowPlaying);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("ScheduleUserPlaylist " + e.Message, LogMode.Error, SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true without doing anything.
        /// </summary>
        public class RunPlayerCommand : ICommand
        {
            /// <summary>
            /// Run command.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                return true;
            }
        }

        /// <summary>
        /// Handles both ReturnToTimeTable and ResumeTimetable. It clears the override, forces a
        /// reload of the current slot and, when parameter 0 is true (the default), starts the next
        /// track at once.
        /// </summary>
        public class ReturnToTimeTable : ICommand
        {
            
            /// <summary>
            /// Return to timetable.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="channelCommand"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand channelCommand)
            {
                try
                {
                    var play = channelCommand.GetParameter(0, true);
                    // The override is reset before the forced slot check, so the check loads the
                    // timetable's own playlist.
                    channel.MusicTimeTable.OverrideProfile = ProfileOverrideType.Profile;
                    // Reload timetablemusic
                    channel.MusicTimeTable.CheckIfTimeSlotChanged(channel.Settings, channel.Database, true, DownloadPlayer.GeneralSettings, ref channel.PlayBack, channel.Rules, channel.EnergyMap);
                    if (play)
                    {
                        var track = channel.MusicTimeTable.PlayList.RequestNextTrack(channel.Settings.Index, DownloadPlayer.GeneralSettings.EncryptionEnabled);
                        // Plays with the interrupt cross-fade value.
                        channel.Play(track, CrossfadeInterrupt, PlaylistSource.Music);
                    }
                    // Listeners hear about the playlist even when play is false.
                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    channel.OnPlaylistItemChanged(channel.NowPlaying);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("ReturnToTimeTable " + e.Message, LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Schedules a stream for the next hour. It writes the URL into temp/stream.isl under the
        /// media path, builds a four-hour stream item, and sets NextHour for CheckTimedTasks to
        /// watch.
        /// </summary>
        public class StreamUrlOnHour : ICommand
        {
            /// <summary>
            /// Stream a url from the next hour.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // The settings URL is both the default for parameter 0 and the fallback when
                    // that parameter is empty.
                    var url = command.GetParameter(0, channel.Settings.StreamingUrl);
            
                    if (string.IsNullOrEmpty(url))
                    {
                        if (!string.IsNullOrEmpty(channel.Settings.StreamingUrl))
                        {
                            channel.LogMessage("StreamOnHour no url found, using StreamingUrl from settings.", LogMode.Warning, SourceThread.Player);
                            url = channel.Settings.StreamingUrl;
                        }
                        else
                        {
                            channel.LogMessage("StreamOnHour no url found, aborting.", LogMode.Warning, SourceThread.Player);
                            return false;
                        }
                    }
                    
                    var path = System.IO.Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, "temp");
                    var file = System.IO.Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, "temp", "stream.isl");
                    
                    // The stream file's content is the URL. The item below points at it through
                    // FileName and ServerPath.
                    FileSystem.CreateDirectory(path, false);
                    FileSystem.Touch(file, url);
            
                    // For example, a command at 14:20 sets 15, and the stream starts on the first
                    // pass after 15:00.
                    channel.NextHour = DateTime.Now.Hour + 1;
                    channel.StreamOnHour = true;
                    channel.ResumeOnHour = false;
                    // DurationInSeconds of 14400 gives four hours, which PrepareRequest adds to
                    // the start time to set the end time.
                    channel.StreamUrl = new PlayItem("", url, PlayItemType.Streaming)
                    {
                        Artist = @"Streaming [Live]",
                        Title = System.IO.Path.GetFileNameWithoutExtension(url),
                        IsParent = true,
                        DurationInSeconds = 14400,
                        FileName = @"stream.isl",
                        ServerPath = "temp",
                        HasAudio = true,
                        IsVisual = false
                    };
            
                    channel.LogMessage("StreamUrlOnHour " + url + @" @ " + channel.NextHour, LogMode.Information, SourceThread.Player);
                    return true;    
                }
                catch (Exception e)
                {
                    channel.LogMessage("StreamUrlOnHour " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Schedules a return to the timetable at the next hour, when CheckTimedTasks queues
        /// ResumeTimetable. Any scheduled stream is cancelled.
        /// </summary>
        public class ResumeTimeTableOnHour : ICommand
        {
            /// <summary>
            /// Change to timetable music at the next hour interval.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="channelCommand"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand channelCommand)
            {
                try
                {
                    channel.NextHour = DateTime.Now.Hour + 1;
                    channel.ResumeOnHour = true;
                    channel.StreamOnHour = false;
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("ResumeTimeTableOnHour " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Removes the queued jukebox request at the index in parameter 0. A value of -1, the
        /// default when the parameter is missing, rejects the command.
        /// </summary>
        public class DiscoverRemoveItem : ICommand
        {
            /// <summary>
            /// Discover remove item.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var index = Convert.ToInt32(command.GetParameter(0, -1));
                    if (index == -1)
                    {
                        channel.LogMessage("Removing Discover Item, Invalid Index.", LogMode.Warning,SourceThread.Player);
                        return false;
                    }
                    channel.LogMessage("Removing Discover Item " + index, LogMode.Information,SourceThread.Player);
                    channel.Jukebox.RemoveRequest(index, channel.NowPlaying);

                    PlayerEventHandler.OnRemoteRefresh(channel.Settings.Index);
                    PlayerEventHandler.OnPlayerStatus(channel.Settings.Index);

                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("DiscoverRemoveItem " + e.Message, LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Empties the jukebox queue and refreshes remote views and status.
        /// </summary>
        public class DiscoverClear : ICommand
        {
            /// <summary>
            /// Clear discover items.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    channel.Jukebox.ClearRequests();
                    PlayerEventHandler.OnRemoteRefresh(channel.Settings.Index);
                    PlayerEventHandler.OnPlayerStatus(channel.Settings.Index);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("DiscoverClear " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Sets Jukebox.Enabled to false; NextPlaying checks this flag before showing queued
        /// requests.
        /// </summary>
        public class DiscoverPause : ICommand
        {
            /// <summary>
            /// Discover pause.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    channel.Jukebox.Enabled = false;
                    PlayerEventHandler.OnRemoteRefresh(channel.Settings.Index);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("DiscoverPause " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Sets Jukebox.Enabled back to true and refreshes remote views.
        /// </summary>
        public class DiscoverResume : ICommand
        {
            /// <summary>
            /// Discover resume.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    channel.Jukebox.Enabled = true;
                    PlayerEventHandler.OnRemoteRefresh(channel.Settings.Index);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("DiscoverResume " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Turns a touch event into the command of the matching interrupt, queued for a later tick.
        /// </summary>
        public class InterruptTouch : ICommand
        {
            /// <summary>
            /// Action interrupt.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Touches are ignored while an interrupt item is playing.
                    if (channel.Interrupts.InterruptPlaying)
                    {
                        channel.LogMessage("Interrupt Ignored, content playing", LogMode.Verbose,SourceThread.Player);
                        return false;
                    }
                    // Nop, the default, means no touch event was given.
                    var evt = (TouchEvents)command.GetParameter(0, TouchEvents.Nop);
                    if (evt == TouchEvents.Nop)
                    {
                        return false;
                    }
                    // Interrupts are matched by the event's name.
                    InterruptItem interrupt = channel.Interrupts.Find(evt.ToString());
                    if (interrupt != null)
                    {
                        // Queued from inside a running command, so it replaces the slot.
                        // CheckCommands completes the old command, and this one runs on the next
                        // tick.
                        channel.RequestCommand(interrupt.Command());
                    }

                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("InterruptTouch " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Looks up an interrupt by the key text in parameter 0 and queues its command.
        /// </summary>
        public class InterruptKeyboard : ICommand
        {
            /// <summary>
            /// Keyboard Interrupt.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var keyData = Convert.ToString(command.GetParameter(0, string.Empty));
                    var interrupt = channel.Interrupts.Find(keyData);
                    if (interrupt == null)
                    {
                        return false;
                    }
                    channel.LogMessage("Interrupt request item " + interrupt, LogMode.Information, SourceThread.Player);
                    channel.RequestCommand(interrupt);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("InterruptKeyboard " + e.Message, LogMode.Error, SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Plays an advert from the distinct list by file name at once, with the interrupt
        /// cross-fade value.
        /// </summary>
        public class PlayAdvertByName : ICommand
        {
            /// <summary>
            /// Play advert.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var name = command.GetParameter(0, string.Empty);
                    if (string.IsNullOrEmpty(name))
                    {
                        channel.LogMessage("PlayAdvertByName, request is empty.", LogMode.Warning,SourceThread.Player);
                        return false;
                    }

                    var item = channel.DistinctAdverts.RequestTrackByFileNameNoIndexChange(name);
                    channel.Play(item, CrossfadeInterrupt, PlaylistSource.Adverts);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("PlayAdvertByName " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Parameter 0 must be a List&lt;ZonePlaylist&gt; or null. Listeners are notified either
        /// way.
        /// </summary>
        public class ResyncUserPlaylists : ICommand
        {
            /// <summary>
            /// Resync user playlists.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var playlists = (List<ZonePlaylist>)command.Params[0];
                    if (playlists != null)
                    {
                        channel.PlaylistHandler.SynchronisePlaylists(channel.Settings.Index, channel.Database, playlists);
                    }
                    channel.OnUserPlaylistChanged(EventArgs.Empty);
                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("ResyncUserPlaylists " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Applies the ChannelSettings in parameter 0 to the live settings and writes them to disk.
        /// </summary>
        public class SaveChannelSettings : ICommand
        {
            /// <summary>
            /// Save channel settings.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var request = (ChannelSettings)command.Params[0];
                    channel.Settings.Update(request);
                    channel.Settings.Write();
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("SaveChannelSettings " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes the in-memory settings to disk, for example after UpdateSetting.
        /// </summary>
        public class SaveSettings : ICommand
        {
            /// <summary>
            /// Save settings.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    channel.Settings.Write();
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("SaveSettings " + e.Message, LogMode.Error, SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Skips ahead with the same precedence as a track end: due advert, then jukebox, then
        /// playlist.
        /// </summary>
        public class PlayNextTrack : ICommand
        {
            /// <summary>
            /// Playback items sequentially.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    channel.PlayNextContent();
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("PlayNextTrack " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class PlayPreviousTrack : ICommand
        {
            /// <summary>
            /// Play previous track.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    channel.LogMessage("Previous", LogMode.Information, SourceThread.Player);

                    // Steps the playlist back one track and plays it with the music cross-fade.
                    var request = channel.MusicTimeTable.PlayList.RequestPreviousTrack();
                    channel.Play(request, channel.Settings.CrossFade.Duration, PlaylistSource.Music);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("PlayPreviousTrack " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class PlayByIndex : ICommand
        {
            /// <summary>
            /// Play an item
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // param starts at 1
                    int index = Convert.ToInt32(command.Params[0]);
                    // Stored zero-based, so 5 becomes 4, for the next-track request that follows.
                    channel.MusicTimeTable.PlayList.OverrideIndex = index - 1;
                    channel.LogMessage("Play by Index " + index, LogMode.Information, SourceThread.Player);

                    var request = channel.MusicTimeTable.PlayList.RequestNextTrack(channel.Settings.Index, DownloadPlayer.GeneralSettings.EncryptionEnabled);
                    channel.Play(request, channel.Settings.CrossFade.Duration, PlaylistSource.Music);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("PlayByIndex " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Plays a given item, then sets the play index to its Index once Play has returned.
        /// </summary>
        public class PlayByPlayItem : ICommand
        {
            /// <summary>
            /// Play by playitem
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var request = (PlayItem)command.Params[0];

                    channel.LogMessage("Playing " + request.TrackId, LogMode.Information, SourceThread.Player);
                    channel.Play(request, channel.Settings.CrossFade.Duration, PlaylistSource.Music);
                    channel.MusicTimeTable.PlayList.PlayIndex = request.Index;
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("PlayByPlayItem " + e.Message, LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Finds a file in the local library. If the channel is paused and the file is found, the
        /// command only resumes playback and returns false.
        /// </summary>
        public class PlayByFileName : ICommand
        {
            /// <summary>
            /// Play by file name.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var filename = (string)command.Params[0];
                    var request = channel._playerDownloads.RequestTrackByFileNameNoIndexChange(filename);
                    if (channel.CurrentState == PlayerState.Paused && request.FileName == filename)
                    {
                        channel.CurrentState = PlayerState.Playing;
                        channel.OnChangePlayState(PlayerState.Playing);
                        return false;
                    }
                    channel.LogMessage("Playing " + request.Artist + @" " + request.Title, LogMode.Information, SourceThread.Player);
                    // Library files play from the Adverts source, so they are refused while a
                    // stream runs and they trigger a remote refresh.
                    channel.Play(request, channel.Settings.CrossFade.Duration, PlaylistSource.Adverts);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("PlayByFileName " + e.Message, LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds a library file to the jukebox queue unless it is already there.
        /// </summary>
        public class QueueByFileName : ICommand
        {
            /// <summary>
            /// Queue by file name.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var filename = (string)command.Params[0];
                    var request = channel._playerDownloads.RequestTrackByFileNameNoIndexChange(filename);
                    if (channel.Jukebox.Requests.Exists(request))
                    {
                        channel.LogMessage("Request " + request.Artist + " " + request.Title + " rejected, already exists.", LogMode.Warning,SourceThread.Player);
                        return false;
                    }
                    channel.LogMessage("Queue " + request.Artist + @" " + request.Title, LogMode.Information,SourceThread.Player);

                    channel.Jukebox.Requests.Add(request, channel.NowPlaying);
                    PlayerEventHandler.OnRemoteRefresh(channel.Settings.Index);
                    PlayerEventHandler.OnPlayerStatus(channel.Settings.Index);

                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("QueueByFileName " + e.Message, LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class PlayNextByIndex : ICommand
        {
            /// <summary>
            /// Play next by index.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    int index = Convert.ToInt32(command.Params[0]);

                    channel.LogMessage("Next Play Index " + index, LogMode.Information, SourceThread.Player);
                    // Sets only the next index, 1-based as in PlayByIndex; the current track
                    // finishes first.
                    channel.MusicTimeTable.PlayList.OverrideIndex = index - 1;
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("PlayNextByIndex " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Pauses the channel while an update runs. Listeners hear first, then CurrentState
        /// changes, after which CheckPlayback only pushes the position.
        /// </summary>
        public class UpdateStop : ICommand
        {
            /// <summary>
            /// Update stop.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    channel.LogMessage("Update Running, Stopping Player", LogMode.Information,SourceThread.Player);
                    channel.OnChangePlayState(PlayerState.Paused);
                    channel.CurrentState = PlayerState.Paused;
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("UpdateStart " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class UpdateStart : ICommand
        {
            /// <summary>
            /// Update start.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // PlayingNow is cleared before playback resumes.
                    channel.PlayingNow = new PlayItem();
                    channel.OnChangePlayState(PlayerState.Playing);
                    channel.CurrentState = PlayerState.Playing;
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("UpdateStart " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Sets Playing and notifies listeners; the current item is left as it is.
        /// </summary>
        public class StatePlay : ICommand
        {
            /// <summary>
            /// State play.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    channel.CurrentState = PlayerState.Playing;
                    channel.OnChangePlayState(PlayerState.Playing);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("StatePlay " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class StatePause : ICommand
        {
            /// <summary>
            /// State pause.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Toggles between Paused and Playing. Any other state, such as Waiting, stays
                    // as it is, and true is still returned.
                    switch (channel.CurrentState)
                    {
                        case PlayerState.Paused:
                            channel.LogMessage("Play", LogMode.Information,SourceThread.Player);
                            channel.CurrentState = PlayerState.Playing;
                            channel.OnChangePlayState(PlayerState.Playing);
                            channel.OnPositionChanged(channel.PlayingNowParent);
                            break;
                        case PlayerState.Playing:
                            channel.LogMessage("Pause", LogMode.Information,SourceThread.Player);
                            channel.CurrentState = PlayerState.Paused;
                            channel.OnChangePlayState(PlayerState.Paused);
                            channel.OnPositionChanged(channel.PlayingNowParent);
                            break;
                    }
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("StatePause " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class StateSeek : ICommand
        {
            /// <summary>
            /// Seek by state.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Converted through double before being narrowed to float.
                    var position = Convert.ToDouble(command.Params[0]);
                    channel.OnUserSeekChanged((float)position);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("StateSeek " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class RatingChange : ICommand
        {
            /// <summary>
            /// Rating change.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // The parameters are file name, enabled (default true) and favourite (default
                    // false). This command always passes skipped as false.
                    var filename = command.GetParameter(0, string.Empty);
                    bool enabled = Convert.ToBoolean(command.GetParameter(1, true));
                    bool favorite = Convert.ToBoolean(command.GetParameter(2, false));

                    if (string.IsNullOrEmpty(filename))
                    {
                        return false;
                    }
                    channel.LogMessage("Change Track Rating " + filename, LogMode.Information,SourceThread.Player);

                    channel.SetRating(filename, enabled, favorite, false);
                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("RatingChange " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }
        /// <summary>
        /// Turns the preview into the live playlist, shuffled, and marks the timetable as
        /// user-overridden.
        /// </summary>
        public class LoadPreviewPlaylist : ICommand
        {
            /// <summary>
            /// Load preview.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    channel.MusicTimeTable.OverrideProfile = ProfileOverrideType.User;
                    var playlist = command.GetParameter(0, string.Empty);

                    if (string.IsNullOrEmpty(playlist))
                    {
                        channel.LogMessage("LoadPreviewPlaylist, request playlist is empty.", LogMode.Warning,SourceThread.Player);
                        return false;
                    }

                    channel.LogMessage("Load Preview Playlist",LogMode.Information,SourceThread.Player);
                    // Shuffled using the artist and track collision depths, the EvenChristmas
                    // setting and the audio insert ratio.
                    channel.MusicTimeTable.PlayList.Items = channel.MusicTimeTable.PlayList.ShuffleArray(channel.Settings.Index, channel._playerPreview.Items,
                        channel.Settings.ArtistCollisionDepth, channel.Settings.TrackCollisionDepth, channel.Settings.EvenChristmas, channel.Settings.InsertRatioAudio);
                    // PlayIndex goes back to -1 after the list is rebuilt, as in the other shuffle
                    // commands.
                    channel.MusicTimeTable.PlayList.PlayIndex = -1;
                    channel.MusicTimeTable.PlayList.ShortName = playlist;
                    // Filters are reset once the preview has become the playlist.
                    channel.ClearLibrarySelection();

                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("LoadPreviewPlaylist " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class PlaylistShuffle : ICommand
        {
            /// <summary>
            /// Shuffle.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Reshuffles the current items with the same settings as the preview shuffle.
                    channel.MusicTimeTable.PlayList.Items = channel.MusicTimeTable.PlayList.ShuffleArray(channel.Settings.Index, channel.MusicTimeTable.PlayList.Items, channel.Settings.ArtistCollisionDepth, channel.Settings.TrackCollisionDepth, channel.Settings.EvenChristmas, channel.Settings.InsertRatioAudio);
                    channel.MusicTimeTable.PlayList.PlayIndex = -1;

                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("PlaylistShuffle " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class PlaylistFeaturedArtist : ICommand
        {
            /// <summary>
            /// Featured artist.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Reorders the playlist around featured artists, up to FeaturedArtistMaxDepth.
                    channel.MusicTimeTable.PlayList.Items = Playlist.FeaturedArtist(channel.Settings.Index,
                        channel.MusicTimeTable.PlayList.Items, channel.Settings.EvenChristmas,channel.Settings.FeaturedArtistMaxDepth);
                    channel.MusicTimeTable.PlayList.PlayIndex = -1;

                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("PlaylistFeaturedArtist " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class PlaylistShuffleBpm: ICommand
        {
            /// <summary>
            /// Shuffle beats per minute.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Parameter 0 must be a boxed int and parameter 1 a PlaylistSortType; other
                    // types fail the cast and the command.
                    channel.MusicTimeTable.PlayList.Items = Playlist.BuildBpm(channel.Settings.Index,
                        channel.MusicTimeTable.PlayList.Items, (int)command.Params[0], (PlaylistSortType)command.Params[1],
                        channel.Settings.ArtistCollisionDepth, channel.Settings.TrackCollisionDepth);
                    channel.MusicTimeTable.PlayList.PlayIndex = -1;

                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("PlaylistShuffleBpm " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class UserPlaylistDelete : ICommand
        {
            /// <summary>
            /// Delete user playlist.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    string name = (string)command.Params[0];
                    channel.PlaylistHandler.RemoveUserPlaylist(name);

                    channel.OnUserPlaylistChanged(EventArgs.Empty);
                    // A server check-in follows the delete, so DownloadPlayer.Server must exist.
                    DownloadPlayer.Server.RequestCheckIn();

                    PlayerEventHandler.OnRemoteRefresh(channel.Settings.Index);

                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("UserPlaylistDelete " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class UserPlaylistCreate : ICommand
        {
            /// <summary>
            /// Create user playlist.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    string name = (string)command.Params[0];
                    // Saving with an empty item array creates the playlist with no tracks.
                    channel.PlaylistHandler.SavePlaylist(name, new string[0]);

                    channel.OnUserPlaylistChanged(EventArgs.Empty);
                    PlayerEventHandler.OnRemoteRefresh(channel.Settings.Index);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("UserPlaylistCreate " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class UserPlaylistSave : ICommand
        {
            /// <summary>
            /// Save user playlist.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    string name = (string)command.Params[0];
                    // Parameter 1 must be a string array of items.
                    string[] items = (string[])command.Params[1];
                    channel.PlaylistHandler.SavePlaylist(name, items);

                    channel.OnUserPlaylistChanged(EventArgs.Empty);
                    PlayerEventHandler.OnRemoteRefresh(channel.Settings.Index);

                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("UserPlaylistSave " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class UserPlaylistSavePreview : ICommand
        {
            /// <summary>
            /// Save user playlist preview.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var name = (string)command.Params[0];
                    // Saves the preview items with the current style, era and BPM selections, then
                    // resets the filters.
                    channel.PlaylistHandler.SavePlaylist(name, channel.Preview, channel.Styles, channel.Eras, channel.BpMs);
                    channel.ClearLibrarySelection();

                    channel.OnUserPlaylistChanged(EventArgs.Empty);
                    PlayerEventHandler.OnRemoteRefresh(channel.Settings.Index);

                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("UserPlaylistSavePreview " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class UserPlaylistSavePreviewPlay : ICommand
        {
            /// <summary>
            /// Save user playlist preview and play it.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    string name = (string)command.Params[0];

                    channel.PlaylistHandler.SavePlaylist(name, channel.Preview, channel.Styles, channel.Eras, channel.BpMs);
                    channel.ClearLibrarySelection();

                    var profile = channel.PlaylistHandler.SelectUserPlaylistByName(name);
                    // The new playlist is loaded shuffled with resume type Never and played at
                    // once with the music cross-fade.
                    channel.MusicTimeTable.LoadPlaylist(profile, true, channel.Settings, channel.Database, ref channel.PlayBack, DownloadPlayer.GeneralSettings, ProfileResumeType.Never, String.Empty, false,channel.EnergyMap);

                    var track = channel.MusicTimeTable.PlayList.RequestNextTrack(channel.Settings.Index, DownloadPlayer.GeneralSettings.EncryptionEnabled);
                    channel.Play(track, channel.Settings.CrossFade.Duration, PlaylistSource.Music);

                    channel.OnUserPlaylistChanged(EventArgs.Empty);
                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));

                    PlayerEventHandler.OnRemoteRefresh(channel.Settings.Index);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("UserPlaylistSavePreviewPlay " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class ReInitialise : ICommand
        {
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Pickup from the UI choice box.
                    var moveItems = Convert.ToBoolean(command.Params[0]);

                    // Parameter 0 becomes newUpdateReady, so true also reloads interrupts and the
                    // library.
                    channel.Init(DownloadPlayer.GeneralSettings.ApplicationPath,moveItems,false);

                    // A paused channel is set playing again after the reload.
                    if (channel.CurrentState == PlayerState.Paused)
                    {
                        channel.CurrentState = PlayerState.Playing;
                        channel.OnChangePlayState(PlayerState.Playing);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("ReInitialise " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class CheckForInternetUpdates : ICommand
        {
            /// <summary>
            /// Check for internet updates.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Handles CheckForUpdates and DownloadUpdatesNow. It starts a forced check on
                    // the update thread and returns; the reload follows later through the ready
                    // flag.
                    channel.CheckForUpdatesAsync(true);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("CheckForInternetUpdates " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class LoadUserPlaylists : ICommand
        {
            /// <summary>
            /// Load user playlists.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Reloads user playlists from the database and notifies listeners.
                    channel.PlaylistHandler.LoadPlaylists(channel.Database);
                    channel.OnUserPlaylistChanged(EventArgs.Empty);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("LoadUserPlaylists " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class SaveAudioVideo : ICommand
        {
            /// <summary>
            /// Save audio and video settings.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Stores the card's name and its device and channel ids. Balance is parsed
                    // from the card's Channel text only in Audio and Ivideo modes.
                    var device = (AudioCard)command.Params[0];
                    channel.Settings.AudioRenderer = device.Name;
                    channel.Settings.BassDeviceId = device.DeviceId;
                    channel.Settings.BassChannelId = device.ChannelId;

                    if (device.Mode == PlayerOutputMode.Audio | device.Mode == PlayerOutputMode.Ivideo)
                    {
                        channel.Settings.Balance = (StereoChannel)Enum.Parse(typeof(StereoChannel), device.Channel, true);
                    }
                    if (channel.Settings.VideoOutputMode != device.Mode)
                    {
                        channel.Settings.VideoOutputMode = device.Mode;
                    }

                    channel.Settings.Write();
                    // Next is queued after the settings are written, replacing this command in the
                    // slot, so a following tick moves on to the next content.
                    channel.RequestCommand(PlayerCommands.Next);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("SaveAudioVideo " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class LoadChannelSettingsFromDisk : ICommand
        {
            /// <summary>
            /// Load channel settings from disk.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Reloads settings from disk into the same Settings object.
                    channel.Settings.Read();
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("LoadChannelSettingsFromDisk " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class InterruptCameraPlayFile : ICommand
        {
            /// <summary>
            /// Play interrupt by file name.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var interrupt = channel._playerDownloads.RequestTrackByFileNameNoIndexChange(command.GetParameter(0, ""));
                    // The camera visual is sent first. After 100 ms the file is recorded as the
                    // interrupt and played as a primary visual.
                    channel.OnPlayVisualItem(new PlayItem() { MediaType = PlayItemType.Camera});
                    Thread.Sleep(100);
                    channel.Interrupts.PlayingInterrupt = interrupt;
                    channel.LogMessage("Interrupt request item " + interrupt, LogMode.Information, SourceThread.Player);

                    channel.Play(interrupt, CrossfadeInterrupt,PlaylistSource.VisualPrimary);
                    // Set after Play, because Play clears the flag at its start.
                    channel.Interrupts.InterruptPlaying = true;

                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("CheckForInternetUpdates " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class InterruptCamera : ICommand
        {
            /// <summary>
            /// Play camera interrupt.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Plays a blank camera item as a primary visual with the interrupt cross-fade.
                    channel.Play(new PlayItem() { MediaType = PlayItemType.Camera }, CrossfadeInterrupt, PlaylistSource.VisualPrimary);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("CheckForInternetUpdates " + e.Message, LogMode.Error, SourceThread.Player);
                    return false;
                }
            }
        }

        public class InterruptPlayFile : ICommand
        {
            /// <summary>
            /// Play interrupt by file name.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var interrupt = channel._playerDownloads.RequestTrackByFileNameNoIndexChange(command.GetParameter(0, ""));

                    // Recorded before Play, so NowPlaying can report the interrupt.
                    channel.Interrupts.PlayingInterrupt = interrupt;
                    channel.LogMessage("Interrupt request item " + interrupt,LogMode.Information,SourceThread.Player);
                    
                    channel.Play(interrupt, CrossfadeInterrupt,PlaylistSource.VisualPrimary);
                    // Set after Play, which clears it first.
                    channel.Interrupts.InterruptPlaying = true;

                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("CheckForInternetUpdates " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class InterruptLoadPlaylist : ICommand
        {
            /// <summary>
            /// Load interrupt profile.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // Loads an event profile by name with its own shuffle setting and resume type
                    // Day at 00:00:00, then plays its first track with no cross-fade.
                    var profile = channel.PlaylistHandler.PlayerEvents.SelectProfileByName(command.GetParameter(0, ""));
                    
                    channel.LogMessage("Interrupt request " + profile.PlaylistName, LogMode.Information,SourceThread.Player);

                    channel.MusicTimeTable.LoadPlaylist(profile, profile.Shuffle, channel.Settings, channel.Database, ref channel.PlayBack, DownloadPlayer.GeneralSettings, ProfileResumeType.Day, "00:00:00", false,channel.EnergyMap);

                    var playItem = channel.MusicTimeTable.PlayList.RequestNextTrack(channel.Settings.Index, DownloadPlayer.GeneralSettings.EncryptionEnabled);
                    channel.Play(playItem, CrossfadeZero,PlaylistSource.Music);
                    // Marked as an interrupt after Play, so touches are ignored while it plays.
                    channel.Interrupts.InterruptPlaying = true;

                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    channel.OnPlaylistItemChanged(channel.NowPlaying);

                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("CheckForInternetUpdates " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        public class StreamUrlNow : ICommand
        {
            /// <summary>
            /// Stream url now.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var url = command.GetParameter(0, channel.Settings.StreamingUrl);

                    if (string.IsNullOrEmpty(url))
                    {
                        if (!string.IsNullOrEmpty(channel.Settings.StreamingUrl))
                        {
                            channel.LogMessage("StreamUrlNow no url found, using StreamingUrl from settings.", LogMode.Warning, SourceThread.Player);
                            url = channel.Settings.StreamingUrl;
                        }
                        else
                        {
                            channel.LogMessage("StreamUrlNow no url found, aborting.", LogMode.Error, SourceThread.Player);
                            return false;
                        }
                    }

                    var path = System.IO.Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, "temp");
                    var file = System.IO.Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, "temp", "stream.isl");

                    FileSystem.CreateDirectory(path, false);
                    FileSystem.Touch(file, url);

                    // Setting the current hour makes CheckTimedTasks start the stream on its next
                    // pass.
                    channel.NextHour = DateTime.Now.Hour;
                    channel.StreamOnHour = true;
                    channel.ResumeOnHour = false;
                    channel.StreamUrl = new PlayItem("", url, PlayItemType.Streaming)
                    {
                        Artist = @"Streaming [Live]",
                        Title = System.IO.Path.GetFileNameWithoutExtension(url),
                        IsParent = true,
                        DurationInSeconds = 14400,
                        FileName = @"stream.isl",
                        ServerPath = "temp",
                        HasAudio = true,
                        IsVisual = false
                    };

                    channel.LogMessage("StreamUrlNow " + url, LogMode.Information, SourceThread.Player);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("StreamUrlNow " + e.Message,LogMode.Error,SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Play url.
        /// </summary>
        public class PlayUrl : ICommand
        {
            /// <summary>
            /// Plays the url.
            /// </summary>
            /// <param name="channel">The channel.</param>
            /// <param name="command">The command.</param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    var url = (string)command.Params[0];
                    // Placeholders in the URL are filled with licence, zone and store details,
                    // with 7200 passed as the duration argument.
                    url = PlayItemTimed.ReplaceUrlPlaceHolders(url, DownloadPlayer.GeneralSettings.LicenceKey, channel.Settings.ZoneId.ToString(), DownloadPlayer.GeneralSettings.StoreId, 7200);

                    // A two-hour web advert with audio and video. FileExits false skips Play's
                    // media parsing and disk checks. ForcePlayLogging makes it logged and
                    // triggered whatever the source lists say.
                    var request = new PlayItem()
                    {
                        Artist = "ADVERT",
                        Title = "InteractiveUrl",
                        ForcePlayLogging = true,
                        HasAudio = true,
                        HasVideo = true,
                        IsParent = true,
                        IsAdvert = true,
                        Duration = "02:00:00",
                        DurationInSeconds = 7200,
                        DurationInMs = 7200000,
                        ExtraData = url,
                        BaseMediaType = 7,
                        MediaType = PlayItemType.Web,
                        ServerPath = "NotRequired",
                        FileName = "NotRequired",
                        FileExits = false
                    };

                    channel.LogMessage("Playing " + request.Artist + @" " + request.Title + @" " + request.ExtraData, LogMode.Information, SourceThread.Player);
                    // It needs the server online unless UseWebViewOffline is set, and as an
                    // Adverts request it is refused while a stream plays.
                    channel.Play(request, channel.Settings.CrossFade.Duration, PlaylistSource.Adverts);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("PlayByFileName " + e.Message, LogMode.Error, SourceThread.Player);
                    return false;
                }
            }
        }

        public class ReloadTicker : ICommand
        {
            /// <summary>
            /// Reload tickers from database
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                // Only video channels with tickers created by Init can reload. This handler has no
                // try block, so RunCommand catches its errors.
                if (!channel.Settings.HasVideo)
                {
                    channel.LogMessage("Channel doesn't have video enabled, cannot reload tickers.", LogMode.Information, SourceThread.Player);
                    return false;
                }
                if (channel.RssFeeds == null)
                {
                    channel.LogMessage("Channel tickers have not been initialised, cannot reload tickers.", LogMode.Information, SourceThread.Player);
                    return false;
                }
                channel.LogMessage("Loading RssFeeds.",LogMode.Information,SourceThread.Player);
                channel.RssFeeds.Read();
                return true;
            }
        }

        public class LoadEnergyPlaylist : ICommand
        {
            /// <summary>
            /// Load energy level playlist.
            /// </summary>
            /// <param name="channel"></param>
            /// <param name="command"></param>
            /// <returns></returns>
            public bool Run(SharedPlayerChannel channel, ChannelCommand command)
            {
                try
                {
                    // The parameters are level 0, loop 1, shuffle 2, resume type 4, resume time 5
                    // and energy 6.
                    var level = Convert.ToInt32(command.GetParameter(0,0));
                    var loop = command.GetParameter(1, true);
                    var shuffle = command.GetParameter(2, true);
                    var user = PlayerUser.RemoteUser;
                    var resumeType = (ProfileResumeType)Enum.Parse(typeof(ProfileResumeType), command.GetParameter(4, ProfileResumeType.Day.ToString()), true);
                    var resumeTime = command.GetParameter(5, "23:59:59");
                    var energyLevel = command.GetParameter(6, false);

                    // The level passes through EnergyMap.CheckIndex before it is used to index
                    // Map.
                    level = channel.EnergyMap.CheckIndex(level);
                    // Tracks for the level come from the database and are loaded under the name
                    // "Energy " plus the map entry's name.
                    List<PlayItem> lst = channel.Database.LoadPlaylist(channel.EnergyMap, level);
                    var shortName = "Energy " + channel.EnergyMap.Map[level].Name;

                    channel.MusicTimeTable.LoadPlaylist(lst, shortName, shuffle, channel.Settings, channel.Database, ref channel.PlayBack, DownloadPlayer.GeneralSettings, resumeType, resumeTime, energyLevel,channel.EnergyMap);
                    // The energy level is stored on the playlist, so Status reports it.
                    channel.MusicTimeTable.PlayList.Energy = level;
                    // As with the other loads, a true loop value changes track on the next tick.
                    channel.NextTrack = loop;
                    channel.LogMessage("LoadPlaylist " + shortName + " by user " + user + " " + channel.MusicTimeTable.PlayList.TotalCount, LogMode.Information, SourceThread.Player);

                    channel.OnPlaylistChanged(new PlaylistEventArgs(channel.MusicTimeTable.PlayList.ShortName, channel.MusicTimeTable.PlayList.Items.Count));
                    channel.OnPlaylistItemChanged(channel.NowPlaying);
                    return true;
                }
                catch (Exception e)
                {
                    channel.LogMessage("LoadPlaylist " + e.Message, LogMode.Error, SourceThread.Player);
                    return false;
                }
            }
        }
    }
}
