/*
 * Drives one output channel. It owns up to four media players (two video decks and two audio
 * decks, A and B) and, in video mode, a display form whose message loop runs on its own STA
 * thread. Init builds the players and display for the chosen output mode. Play first reinitialises
 * if the channel configuration changed, then either sends the item to the display or toggles to
 * the other deck, plays the item there and fades the deck it left. The display thread publishes
 * VideoHandle and VideoWindowSize, and every player Play call receives them. Operating-system
 * display changes run CheckScreenConfiguration, which hides the display or retargets it and
 * reapplies its layout.
 */
using Microsoft.Win32;
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// Playout graph management class.
    /// </summary>
    public class PlaybackEngine : IDisposable
    {
        /// <summary>
        /// Last seen output mode, recorded by ConfigurationChanged together with the next two
        /// fields; all three start at their default values, so the first Play reinitialises only if
        /// the channel differs from them.
        /// </summary>
        private PlayerOutputMode _videoModeConfig;
        private string _soundCardConfig = "";
        private int _soundDeviceIdConfig;
        /// <summary>
        /// Set in Init's finally block, so it becomes true even when setup failed; Play uses it to
        /// decide whether Dispose must run before the next Init.
        /// </summary>
        private bool _isInitalized;
        /// <summary>
        /// Built once, on the first Init of a channel that has video; Dispose leaves it in place,
        /// so later Init calls reuse it.
        /// </summary>
        private VisualScenes _sceneCollection;
        /// <summary>
        /// The Ivideo mode creates all four players as DirectShowPlayer; the Audio, Bass and
        /// BassAsio modes create only the audio pair.
        /// </summary>
        private IVideoMediaPlayer _videoPlayerA;
        private IVideoMediaPlayer _videoPlayerB;
        private IVideoMediaPlayer _audioPlayerA;
        private IVideoMediaPlayer _audioPlayerB;
        /// <summary>
        /// Runs DisplayShowDialog; Init aborts any earlier instance before starting a new one, and
        /// Dispose aborts it too.
        /// </summary>
        private Thread _displayShowDialogThread;
        /// <summary>
        /// Screen mode captured by ForceResolution before it changes the mode; the finally block of
        /// DisplayShowDialog restores it when its width and height are non-zero.
        /// </summary>
        private DisplaySettings _currentDisplayMode;
        /// <summary>
        /// Size of the target screen, updated by FindDisplayTarget only when ScreenIndex is above
        /// zero; CheckScreenConfiguration compares it with the current screen to detect size or
        /// orientation changes.
        /// </summary>
        private Size _masterDisplaySize = new Size(800, 600);
        /// <summary>
        /// Both decks start at PlayerB, so the first toggle in Play selects PlayerA.
        /// </summary>
        private PlayerDeck _audioPlayerDeck = PlayerDeck.PlayerB;
        private PlayerDeck _videoPlayerDeck = PlayerDeck.PlayerB;
        /// <summary>
        /// Its DsSoundCards list is passed to every player Play call.
        /// </summary>
        private readonly DirectShowFilterBroker _dsBroker = new DirectShowFilterBroker();
        /// <summary>
        /// VideoHandle and VideoWindowSize are written on the display thread; Init polls
        /// VideoHandle until it is non-zero.
        /// </summary>
        public Size VideoWindowSize { get; private set; } = new Size(800, 600);
        public IntPtr VideoHandle { get; private set; } = IntPtr.Zero;
        /// <summary>
        /// Assigned on the display thread inside a using block, so it is disposed when that
        /// thread's message loop ends.
        /// </summary>
        public PlaybackDisplay Display { get; private set; }
        public PlayerSettings Settings { get; set; }
        public VisualScene CurrentScene { get; set; }

        /// <summary>
        /// Only stores the settings; no player, display or thread exists until Init runs.
        /// </summary>
        public PlaybackEngine(PlayerSettings playerSettings)
        {
            try
            {
                Settings = playerSettings;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("DirectXRenderer() " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }
                
        #region Public methods - Playout interactions.

        /// <summary>
        /// Each teardown step has its own try block, so a failure in one, such as a scene throwing
        /// from End, is logged and the later players are still stopped. The order is: end the
        /// scene, hide the display, abort the display thread, then stop and dispose each player.
        /// The fields are not cleared; Play calls Init afterwards, which creates new players for
        /// its mode.
        /// </summary>
        public void Dispose()
        {
            try
            {
                try
                {
                    if (CurrentScene != null)
                    { CurrentScene.End(Settings.Index); CurrentScene.Dispose(); }
                }
                catch (Exception exc)
                { LogWriter.WriteLine(Settings.Index, exc.Message, LogMode.Error, SourceThread.MediaPlayer); }

                try { Display?.HideDisplay(); } catch (Exception exc)
                { LogWriter.WriteLine(Settings.Index, exc.Message, LogMode.Error, SourceThread.MediaPlayer); }

                // Aborting exits the display thread's message loop; DisplayShowDialog ignores the
                // ThreadAbortException, and its finally block restores a forced resolution.
                try { _displayShowDialogThread?.Abort(); } catch (Exception exc)
                { LogWriter.WriteLine(Settings.Index, exc.Message, LogMode.Error, SourceThread.MediaPlayer); }

                // Dispose of all objects
                try
                {
                    if (_videoPlayerA != null)
                    { _videoPlayerA.Stop(Settings.Index); _videoPlayerA.Dispose(); }
                }
                catch (Exception exc)
                { LogWriter.WriteLine(Settings.Index, exc.Message, LogMode.Error, SourceThread.MediaPlayer); }

                try
                {
                    if (_videoPlayerB != null)
                    { _videoPlayerB.Stop(Settings.Index); _videoPlayerB.Dispose(); }
                }
                catch (Exception exc)
                { LogWriter.WriteLine(Settings.Index, exc.Message, LogMode.Error, SourceThread.MediaPlayer); }

                try
                {
                    if (_audioPlayerA != null)
                    { _audioPlayerA.Stop(Settings.Index); _audioPlayerA.Dispose(); }
                }
                catch (Exception exc)
                { LogWriter.WriteLine(Settings.Index, exc.Message, LogMode.Error, SourceThread.MediaPlayer); }

                try
                {
                    if (_audioPlayerB != null)
                    { _audioPlayerB.Stop(Settings.Index); _audioPlayerB.Dispose(); }
                }
                catch (Exception exc)
                { LogWriter.WriteLine(Settings.Index, exc.Message, LogMode.Error, SourceThread.MediaPlayer); }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Builds the players, and for Ivideo the display, for one output mode. Any failure is
        /// logged by the inner catch and never reaches the caller, and the finally block still
        /// marks the engine initialised. screenIndex is used only to name the display thread.
        /// </summary>
        public void Init(int screenIndex, PlayerOutputMode outputMode, string initialScene)
        {
            try
            {
                try
                {
                    // The scene collection is built only for channels with video, and only once.
                    if (Settings.HasVideo && _sceneCollection == null)
                    {
                        _sceneCollection = new VisualScenes();
                        _sceneCollection.MakeDefault(DownloadPlayer.GeneralSettings.ApplicationPath);
                    }

                    switch (outputMode)
                    {
                        case PlayerOutputMode.Ivideo:
                            // Any previous display thread is stopped before the resolution is
                            // forced and a new thread starts.
                            _displayShowDialogThread?.Abort();

                            // ForceResolution and FindDisplayTarget run before the thread starts
                            // because the form is built from Settings.LocationX/Y and SizeX/Y,
                            // which FindDisplayTarget overwrites with the screen bounds.
                            ForceResolution(Settings.ForceResolution);

                            FindDisplayTarget();

                            _displayShowDialogThread = new Thread(DisplayShowDialog) { Name = "Display " + screenIndex };
                            // Windows Forms needs a single-threaded apartment on the thread that
                            // runs the form's message loop.
                            _displayShowDialogThread.SetApartmentState(ApartmentState.STA);
                            _displayShowDialogThread.Start();

                            Thread.Sleep(0);

                            // Blocks until the display thread has created its form and published
                            // the handle; if the display thread ends first, Init stops waiting and
                            // logs the failure.
                            while (VideoHandle == IntPtr.Zero && _displayShowDialogThread.IsAlive) { Thread.Sleep(100); }
                            // After the handle appears, Init also waits for handle creation and
                            // then for loading, polling every 100 ms; each loop stops early if the
                            // thread died, and that case throws just below.
                            while (_displayShowDialogThread.IsAlive && !Display.IsHandleCreated) { Thread.Sleep(100); }
                            while (_displayShowDialogThread.IsAlive && !Display.IsLoaded) { Thread.Sleep(100); }
                            if (!_displayShowDialogThread.IsAlive) { throw new Exception("Video Player " + Settings.Index + " display thread ended before the window was ready"); }

                            // Passing true makes Init block until the display reports IsResized.
                            AdjustVideoWindow(true);

                            // An empty scene name falls back to "Full Screen.xml" in ScenePath.
                            if (!string.IsNullOrEmpty(initialScene))
                            { Display.ChangeLayout(initialScene, false, true); }
                            else
                            { Display.ChangeLayout(Path.Combine(DownloadPlayer.GeneralSettings.ScenePath, "Full Screen.xml"), false, true); }

                            // Polls every 100 ms until the display reports Initialized, before any
                            // player is created.
                            while (!Display.Initialized) { Thread.Sleep(100); }

                            // Each pair gets deck identities A and B, matching the deck toggling
                            // in Play.
                            _videoPlayerA = new DirectShowPlayer(Settings.Index, DownloadPlayer.GeneralSettings.MediaPath, PlayerDeck.PlayerA);
                            _videoPlayerB = new DirectShowPlayer(Settings.Index, DownloadPlayer.GeneralSettings.MediaPath, PlayerDeck.PlayerB);
                            _audioPlayerA = new DirectShowPlayer(Settings.Index, DownloadPlayer.GeneralSettings.MediaPath, PlayerDeck.PlayerA);
                            _audioPlayerB = new DirectShowPlayer(Settings.Index, DownloadPlayer.GeneralSettings.MediaPath, PlayerDeck.PlayerB);
                            // The handler is subscribed only here, so only Ivideo channels react
                            // to operating-system display changes.
                            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
                            break;

                        case PlayerOutputMode.Audio:
                            _audioPlayerA = new DirectShowPlayer(Settings.Index, DownloadPlayer.GeneralSettings.MediaPath, PlayerDeck.PlayerA);
                            _audioPlayerB = new DirectShowPlayer(Settings.Index, DownloadPlayer.GeneralSettings.MediaPath, PlayerDeck.PlayerB);
                            break;

                        // An empty AudioRenderer means device 0; a name lookup that returns -1 is
                        // treated as a lost device, and the exception is logged by the catch with
                        // no players created.
                        case PlayerOutputMode.Bass:
                            var deviceId = 0;
                            if (!string.IsNullOrEmpty(Settings.AudioRenderer))
                            {
                                deviceId = BassHelper.GetDeviceByName(Settings.AudioRenderer);
                            }
                            if (deviceId == -1) throw new Exception("Device Lost");
                            // The last argument, 1 or 2, separates the two decks on the same
                            // device.
                            _audioPlayerA = new BassPlayer(Settings.Index, DownloadPlayer.GeneralSettings.MediaPath, deviceId, 1);
                            _audioPlayerB = new BassPlayer(Settings.Index, DownloadPlayer.GeneralSettings.MediaPath, deviceId, 2);
                            break;

                        case PlayerOutputMode.BassAsio:
                            var deviceIdasio = BassHelper.GetAsioDeviceByName(Settings.AudioRenderer);
                            if (deviceIdasio == -1) throw new Exception("Device Lost");
                            // The resolved ASIO device id is written back into Settings before
                            // both players are built with it.
                            Settings.BassDeviceId = deviceIdasio;
                            _audioPlayerA = new BassAsioPlayer(Settings.Index, DownloadPlayer.GeneralSettings.MediaPath, Settings.BassDeviceId, Settings.BassChannelId, 1);
                            _audioPlayerB = new BassAsioPlayer(Settings.Index, DownloadPlayer.GeneralSettings.MediaPath, Settings.BassDeviceId, Settings.BassChannelId, 2);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(Settings.Index, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                }
            }
            finally
            {
                _isInitalized = true;
            }
        }

        /// <summary>
        /// Sends the item to the display as secondary visual content; does nothing when no display
        /// exists, as in the audio-only modes.
        /// </summary>
        public void Play(PlayItem mediaItem)
        {
            try
            {
                if (Display == null)
                { return; }

                Display.Play(mediaItem, PlaylistSource.VisualSecondary);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "DirectXRenderer Play Visual() :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Routes one playlist item. Reinitialisation runs in its own try block, so playback is
        /// still attempted after a failed reinit. Scene layouts, web adverts, secondary visuals and
        /// ticker items go to the display. Other items toggle the video or the audio deck and play
        /// there while the other deck fades down.
        /// </summary>
        public void Play(PlayerOutputMode mode, PlaylistSource source, PlayItem mediaItem, PlayerSettings channelSettings, CrossFade crossfadeSettings)
        {
            try
            {
                //Check if the settings have changed,
                //Any change requires the closing down of the playback engine and reinitialising
                if (ConfigurationChanged(channelSettings))
                {
                    // Dispose runs only after some Init has run, so the first reconfiguration
                    // skips it.
                    if (_isInitalized)
                    { Dispose(); }

                    // Init reads this instance's Settings, which is replaced from channelSettings
                    // only in the video branch further down.
                    Init(channelSettings.ScreenIndex, channelSettings.VideoOutputMode, string.Empty);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "Play() " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }

            try
            {
                //If this channels has video and its a scene, set the display to that scene.
                if (Settings.HasVideo)
                {
                    // A scene entry with neither audio nor video is a layout file: its full path
                    // is resolved and applied, and nothing is played.
                    if (source == PlaylistSource.Scenes && (!mediaItem.HasAudio && !mediaItem.HasVideo))
                    {
                        ChangeLayout(mediaItem.LongFileName(DownloadPlayer.GeneralSettings.MediaPath, DownloadPlayer.GeneralSettings.EncryptionEnabled), false);
                        return;
                    }

                    //Advert is a web address so fade the playback video surface so we can see the web page on top,
                    if (source == PlaylistSource.Adverts && mediaItem.BaseMediaType == 7)
                    {
                        LogWriter.WriteLine(Settings.Index, "Playing URL with audio, fade down players.", LogMode.Verbose, SourceThread.MediaPlayer);
                        Display.Play(mediaItem, PlaylistSource.VisualPrimary);

                        // All four decks fade down while the display shows the page; no deck is
                        // toggled for this item.
                        _audioPlayerA?.Fade(CrossfadeType.FadeDown, crossfadeSettings.Direction);
                        _audioPlayerB?.Fade(CrossfadeType.FadeDown, crossfadeSettings.Direction);
                        _videoPlayerA?.Fade(CrossfadeType.FadeDown, crossfadeSettings.Direction);
                        _videoPlayerB?.Fade(CrossfadeType.FadeDown, crossfadeSettings.Direction);
                        return;
                    }
                }

                //Determine the initial type for the player, audio based (radio, music, advert) or video base (image or video)
                var itemType = MediaType.Music;
                // Sources not listed here, such as Scenes, keep the Music default.
                switch (source)
                {
                    case PlaylistSource.Music:
                        itemType = MediaType.Music;
                        break;

                    case PlaylistSource.Adverts:
                        itemType = MediaType.Advert;
                        break;

                    case PlaylistSource.VisualPrimary:
                    case PlaylistSource.VisualSecondary:
                    case PlaylistSource.Ticker:
                        itemType = MediaType.Visual;
                        break;
                }

                // This overrides the source mapping: an Adverts item that is an Image ends up as
                // Visual.
                switch (mediaItem.MediaType)
                {
                    case PlayItemType.Image:
                    case PlayItemType.Web:
                        itemType = MediaType.Visual;
                        break;
                }

                //Actions this player responding to the type of media to be played.
                if (source == PlaylistSource.VisualSecondary)
                {
                    // Secondary visuals go only to the display; no deck is toggled.
                    Play(mediaItem);
                    return;
                }

                if (source == PlaylistSource.Ticker)
                {
                    // Ticker items are also handled by the display alone.
                    Display.Play(mediaItem, PlaylistSource.Ticker);
                    return;
                }

                //If this player has video and the item to playback has video,
                //select the next available video deck else do the same for audio playback.
                if (Settings.HasVideo && mediaItem.HasVideo)
                {
                    LogWriter.WriteLine(Settings.Index, "Previous Video Player " + _videoPlayerDeck, LogMode.Verbose, SourceThread.MediaPlayer);
                    // The video deck alternates: starting from PlayerB, the first video item plays
                    // on A, the second on B, the third on A again.
                    _videoPlayerDeck = _videoPlayerDeck == PlayerDeck.PlayerA ? PlayerDeck.PlayerB : PlayerDeck.PlayerA;
                    LogWriter.WriteLine(Settings.Index, "Next Video Player " + _videoPlayerDeck, LogMode.Verbose, SourceThread.MediaPlayer);
                }
                else if (Settings.HasAudio && mediaItem.HasAudio)
                {
                    LogWriter.WriteLine(Settings.Index, "Previous Video Player " + _audioPlayerDeck, LogMode.Verbose, SourceThread.MediaPlayer);
                    _audioPlayerDeck = _audioPlayerDeck == PlayerDeck.PlayerA ? PlayerDeck.PlayerB : PlayerDeck.PlayerA;
                    LogWriter.WriteLine(Settings.Index, "Next Video Player " + _audioPlayerDeck, LogMode.Verbose, SourceThread.MediaPlayer);
                }

                //Set the crossfade settings for the current player.
                if (_videoPlayerDeck == PlayerDeck.PlayerA)
                { if (_videoPlayerA != null) { _videoPlayerA.CrossfadeSettings = crossfadeSettings; } }
                else
                { if (_videoPlayerB != null) { _videoPlayerB.CrossfadeSettings = crossfadeSettings; } }

                //If the player has video and this media item has video
                //choose the next video player,
                //Fade down that deck
                //Send the media to that player to playback
                //If the media item has audio then fade down audio player A & B.
                if (Settings.HasVideo && mediaItem.HasVideo)
                {
                    // Settings is replaced by the caller's channel settings only in this branch.
                    Settings = channelSettings;
                    if (_videoPlayerDeck == PlayerDeck.PlayerA)
                    {
                        // Images and web pages are shown by the display alone; the video deck
                        // plays every other type. For all types the display shows the item as
                        // primary content and the other video deck fades down.
                        if (mediaItem.MediaType != PlayItemType.Image && mediaItem.MediaType != PlayItemType.Web)
                        {
                            LogWriter.WriteLine(Settings.Index, "Video Player A.", LogMode.Debug, SourceThread.MediaPlayer);
                            _videoPlayerA?.Play(mode, itemType, VideoHandle, VideoWindowSize, channelSettings, mediaItem, _dsBroker.DsSoundCards);
                        }
                        Display.Play(mediaItem, PlaylistSource.VisualPrimary);
                        _videoPlayerB?.Fade(CrossfadeType.FadeDown, crossfadeSettings.Direction);
                    }
                    else
                    {
                        if (mediaItem.MediaType != PlayItemType.Image && mediaItem.MediaType != PlayItemType.Web)
                        {
                            LogWriter.WriteLine(Settings.Index, "Video Player B.", LogMode.Debug, SourceThread.MediaPlayer);
                            _videoPlayerB?.Play(mode, itemType, VideoHandle, VideoWindowSize, channelSettings, mediaItem, _dsBroker.DsSoundCards);
                        }
                        Display.Play(mediaItem, PlaylistSource.VisualPrimary);
                        _videoPlayerA?.Fade(CrossfadeType.FadeDown, crossfadeSettings.Direction);
                    }

                    // A video item with its own sound fades both audio decks down.
                    if (mediaItem.HasAudio)
                    {
                        _audioPlayerA?.Fade(CrossfadeType.FadeDown, crossfadeSettings.Direction);
                        _audioPlayerB?.Fade(CrossfadeType.FadeDown, crossfadeSettings.Direction);
                    }
                }
                //else fade down video and choose the next audio player then play the media item.
                else
                {
                    // This branch also covers items without video on a video channel, and any item
                    // whose audio deck was not toggled above.
                    if (_audioPlayerDeck == PlayerDeck.PlayerA)
                    {
                        LogWriter.WriteLine(Settings.Index, "Audio Player A.", LogMode.Debug, SourceThread.MediaPlayer);
                        // The video handle and size are passed to audio players as well; the
                        // handle is IntPtr.Zero when no display was created.
                        _audioPlayerA?.Play(mode, itemType, VideoHandle, VideoWindowSize, channelSettings, mediaItem, _dsBroker.DsSoundCards);
                        _audioPlayerB?.Fade(CrossfadeType.FadeDown, crossfadeSettings.Direction);
                    }
                    else
                    {
                        LogWriter.WriteLine(Settings.Index, "Audio Player B.", LogMode.Debug, SourceThread.MediaPlayer);
                        _audioPlayerB?.Play(mode, itemType, VideoHandle, VideoWindowSize, channelSettings, mediaItem, _dsBroker.DsSoundCards);

                        _audioPlayerA?.Fade(CrossfadeType.FadeDown, crossfadeSettings.Direction);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "Play() " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Unlike Init and CheckScreenConfiguration, passes false as the last argument; needs the
        /// display to exist.
        /// </summary>
        public void ChangeLayout(string newLayout, bool deleteOnCompletion)
        {
            Display.ChangeLayout(newLayout, deleteOnCompletion, false);
        }

        /// <summary>
        /// Returns true when the display was hidden or reloaded, or when an exception occurred, and
        /// false when nothing needed doing. The system-event handler ignores the result.
        /// </summary>
        public bool CheckScreenConfiguration()
        {
            try
            {
                // Logged before the video check, so audio-only channels log this line as well.
                LogWriter.WriteLine(Settings.Index, "CheckScreenConfiguration :: Display settings changed", LogMode.Verbose, SourceThread.Player);

                //Exit if this player does not have video to check screens for.
                if (!Settings.HasVideo)
                { return false; }

                //Get a listing of all screens on the current system.
                Screen screenTarget = null;
                // With no screens, screenTarget stays null and the display is hidden below.
                if (Screen.AllScreens.Length != 0)
                {
                    //Automatically find a screen target that contains the LocationX/LocationY position.
                    if (Settings.ScreenIndex == -1)
                    {
                        // Only the left and top edges are compared. With screens at (0,0) and
                        // (1920,0) and a location of (1920,0), the (0,0) screen matches first if
                        // it is listed first.
                        foreach (Screen screen in Screen.AllScreens)
                        {
                            if (screen.Bounds.Left <= Settings.LocationX &&
                                screen.Bounds.Top <= Settings.LocationY)
                            {
                                screenTarget = screen;
                                break;
                            }
                        }
                    }
                    else
                    {
                        //Use the ScreenIndex property to find a screen target.
                        if (Screen.AllScreens.Length > Settings.ScreenIndex - 1)
                        { screenTarget = Screen.AllScreens[Settings.ScreenIndex - 1]; }
                    }
                }

                //Hide  Window.
                if ((screenTarget == null))
                {
                    // Returning false when the display is already hidden keeps repeated events
                    // from logging and hiding again.
                    if (Display.IsHidden)
                    { return false; }

                    LogWriter.WriteLine(Settings.Index, $"CheckScreenConfiguration :: Screen Index: {Settings.ScreenIndex}, Hiding Display, Display not found! Display hidden: {(Display.IsHidden ? "Yes" : "No")}, Previous: {_masterDisplaySize}", LogMode.Information, SourceThread.MediaPlayer);

                    Display.HideDisplay();
                    return true;
                }

                //Hide Window if the dimensions changed from landscape to portrait or vice versa. 
                //This stops a display window from being sent to another screen
                //with different dimensions causing it to clip when sizing.
                if ((_masterDisplaySize.Width > _masterDisplaySize.Height) != (screenTarget.Bounds.Width > screenTarget.Bounds.Height))
                {
                    if (Display.IsHidden)
                    { return false; }

                    LogWriter.WriteLine(Settings.Index, $"CheckScreenConfiguration :: Screen Index: {Settings.ScreenIndex}, Hiding Display, Display orientation has changed! Display hidden: {(Display.IsHidden ? "Yes" : "No")}, Previous: {_masterDisplaySize} -> Now: {screenTarget.Bounds.Size}", LogMode.Information, SourceThread.MediaPlayer);
                    Display.HideDisplay();
                    return true;
                }

                // A visible display on a screen of unchanged size needs nothing; a hidden display
                // on a matching screen falls through and is shown again.
                if (!Display.IsHidden && _masterDisplaySize == screenTarget.Bounds.Size)
                { return false; }

                LogWriter.WriteLine(Settings.Index, $"CheckScreenConfiguration :: Screen Index: {Settings.ScreenIndex}, Reloading Display, The screen configuration has changed! Display hidden: {(Display.IsHidden ? "Yes" : "No")}, Previous: {_masterDisplaySize} -> Now: {screenTarget.Bounds.Size}", LogMode.Information, SourceThread.MediaPlayer);
                // Refreshes the Settings bounds and the stored display size from the screen before
                // the window is resized to them.
                if (!FindDisplayTarget()) { return false; }

                Display.ShowDisplay();
                AdjustVideoWindow(true);
                // Reapplies the loaded scene so its layout is rebuilt for the new size.
                Display.ChangeLayout(Display.LoadedScene, false, true);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "CheckScreenConfiguration :: " + ex, LogMode.Error, SourceThread.MediaPlayer);
                return true;
            }
        }

        /// <summary>
        /// For a video channel outside visual mode, returns the current video deck; otherwise
        /// returns the current audio deck. The result can be null when that deck was not created
        /// for the current mode.
        /// </summary>
        public IVideoMediaPlayer GetCurrentPlayer(bool visualMode)
        {
            try
            {
                if (!visualMode && Settings.HasVideo)
                {
                    return _videoPlayerDeck == PlayerDeck.PlayerA ? _videoPlayerA : _videoPlayerB;
                }
                return _audioPlayerDeck == PlayerDeck.PlayerA ? _audioPlayerA : _audioPlayerB;
            }
            catch (Exception) { return null; }
        }
        #endregion

        #region Private methods - video engine.

        /// <summary>
        /// Runs on the display thread started by Init. It creates the form and publishes the handle
        /// and size that Init waits for. Application.Run then blocks until the form closes.
        /// </summary>
        public void DisplayShowDialog()
        {
            //Used for full screen mode to hide cursor when display is created.
            try
            {
                // The cursor is moved and hidden only for the channel with Index 1.
                if (Settings.Index == 1)
                {
                    SafeNativeMethods.SetCursorPos(Settings.SizeY, Settings.SizeY);
                    SafeNativeMethods.ShowHideCursor(false);
                }
            }
            catch (Exception ex)
            { LogWriter.WriteLine(Settings.Index, "Error setting cursor: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer); }

            try
            {
                // Create form and get video window handle.
                using (Display = new PlaybackDisplay(Settings.Index, Settings,
                    new Point(Settings.LocationX, Settings.LocationY),
                    new Size(Settings.SizeX, Settings.SizeY), Settings.VideoWindowsOnTop))
                {
                    //Adjust the video window size.
                    AdjustVideoWindow(false);

                    //Get handlers
                    VideoHandle = Display.DisplayHandle;
                    // The size is published for Init and the players; later changes arrive through
                    // the size-changed event.
                    VideoWindowSize = Display.VideoSize;
                    // The handlers are attached only after the handle and size have been read.
                    Display.VideoSizeChangedEvent += GDIDisplayForm_VideoSizeChangedEvent;
                    Display.LayoutChangedEvent += GDIDisplayForm_LayoutChangedEvent;

                    // A zero handle ends this thread after logging; Init's wait loops then see the
                    // thread is dead and throw.
                    if (VideoHandle == IntPtr.Zero) { throw new Exception("No handle for video window"); }

                    LogWriter.WriteLine(Settings.Index, "Presenting Video Window " + VideoHandle + " " + VideoWindowSize, LogMode.Information, SourceThread.MediaPlayer);
                    Application.Run(Display);

                    // Reached only when the form's message loop ends without an abort; the
                    // exception lands in the general catch below and is logged.
                    throw new Exception("Video Player " + Settings.Index + @" has closed unexpectedly");
                }
            }
            catch (ThreadAbortException)
            {
                // Ignore
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
            finally
            {
                //Restore the previous resolution if it was forced.
                if (Settings.ForceResolution)
                {
                    // A width or height of zero means no mode was captured by ForceResolution, so
                    // nothing is restored.
                    if (_currentDisplayMode.Width != 0 && _currentDisplayMode.Height != 0)
                    {
                        LogWriter.WriteLine(Settings.Index, "Setting Display to " + _currentDisplayMode.Width + "x" + _currentDisplayMode.Height + " " + _currentDisplayMode.Frequency + "Hz", LogMode.Information, SourceThread.Player);
                        DisplayManager.SetDisplaySettings(_currentDisplayMode);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless forcing is requested. It saves the current mode for later
        /// restoration, then applies the configured size, refresh rate and bit depth. A configured
        /// size with a zero width or height only saves the mode and changes nothing.
        /// </summary>
        private void ForceResolution(bool force)
        {
            try
            {
                if (!force) { return; }

                LogWriter.WriteLine(Settings.Index, "ForceResolution enabled.", LogMode.Information, SourceThread.Player);
                // A ScreenIndex other than -1 is converted to a zero-based index just below, so 2
                // becomes 1; -1 leaves the index unset.
                var displaySettings = new DisplaySettings
                {
                    Width = Settings.SizeX,
                    Height = Settings.SizeY,
                    Frequency = Settings.RefreshRate,
                    BitCount = Settings.BitDepth,
                    Orientation = Orientation.Default
                };

                //Set the display to use, if any, if this is not set then the first enabled screen will be used.
                if (Settings.ScreenIndex != -1)
                { displaySettings.Index = Settings.ScreenIndex - 1; }

                //Store the current display settings so we can revert back when closing the application.
                _currentDisplayMode = DisplayManager.GetCurrentSettings();

                //Set the size and refresh rate of the display if a size has been configured.
                if (displaySettings.Width != 0 && displaySettings.Height != 0)
                {
                    LogWriter.WriteLine(Settings.Index, "Setting Display to " + displaySettings.Width + "x" + displaySettings.Height + " " + displaySettings.Frequency + "Hz", LogMode.Information, SourceThread.Player);
                    DisplayManager.SetDisplaySettings(displaySettings);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Returns true when a screen is found. It writes that screen's bounds into Settings and
        /// the stored display size only when ScreenIndex is above zero, so auto mode (-1) keeps the
        /// configured location and size.
        /// </summary>
        private bool FindDisplayTarget()
        {
            //Get the display target to present on
            Screen screenTarget = null;

            try
            {
                LogWriter.WriteLine(Settings.Index, "Finding Display for screen index: " + Settings.ScreenIndex, LogMode.Verbose, SourceThread.MediaPlayer);

                // With no screens at all, the method reports failure at once.
                if (Screen.AllScreens.Length == 0)
                {
                    LogWriter.WriteLine(Settings.Index, "Unable to find any screens!", LogMode.Warning, SourceThread.MediaPlayer);
                    return false;
                }

                if (Settings.ScreenIndex == -1)
                {
                    foreach (Screen screen in Screen.AllScreens)
                    {
                        if (screen.Bounds.Left <= Settings.LocationX && screen.Bounds.Top <= Settings.LocationY)
                        {
                            screenTarget = screen;
                            break;
                        }
                    }
                }
                else
                {
                    // Any index of zero or below, other than -1, is clamped to 1 and saved back
                    // into Settings.
                    if (Settings.ScreenIndex <= 0)
                        Settings.ScreenIndex = 1;
                    // An index beyond the screen count finds no target, logs a warning and returns
                    // false.
                    if (Screen.AllScreens.Length > Settings.ScreenIndex - 1)
                    {
                        screenTarget = Screen.AllScreens[Settings.ScreenIndex - 1];
                    }
                }

                //Display Size
                if (screenTarget != null)
                {
                    LogWriter.WriteLine(Settings.Index, "Display Found: " + screenTarget.DeviceName + "\n" + screenTarget.Bounds, LogMode.Verbose, SourceThread.MediaPlayer);

                    //Finally set the display bounds to use if a screen has been defined.
                    if (Settings.ScreenIndex > 0)
                    {
                        // For example, ScreenIndex 2 with a second screen at (1920,0) sized
                        // 1280x1024 sets the location to (1920,0) and the size to 1280x1024.
                        Settings.LocationX = screenTarget.Bounds.Left;
                        Settings.LocationY = screenTarget.Bounds.Top;
                        Settings.SizeX = screenTarget.Bounds.Width;
                        Settings.SizeY = screenTarget.Bounds.Height;
                        _masterDisplaySize = new Size(screenTarget.Bounds.Width, screenTarget.Bounds.Height);
                    }

                    return true;
                }

                LogWriter.WriteLine(Settings.Index, "Unable to find Screen, please check screen " + Settings.ScreenIndex + " is attached to the computer", LogMode.Warning, SourceThread.MediaPlayer);
                return false;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "Error checking screen: " + Settings.ScreenIndex + @" :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return false;
            }
        }

        /// <summary>
        /// Returns true if the output mode, audio renderer name or device id differs from the
        /// stored values. It then always stores the new values, so a second call with the same
        /// settings returns false.
        /// </summary>
        private bool ConfigurationChanged(ChannelConfiguration channelSettings)
        {
            var requiresReset = _videoModeConfig != channelSettings.VideoOutputMode;

            //Check for audio change and reset if required
            if (_soundCardConfig != channelSettings.AudioRenderer)
            {
                requiresReset = true;
            }

            //Check for audio change and reset if required
            if (_soundDeviceIdConfig != channelSettings.BassDeviceId)
            {
                requiresReset = true;
            }

            _videoModeConfig = channelSettings.VideoOutputMode;
            _soundCardConfig = channelSettings.AudioRenderer;
            _soundDeviceIdConfig = channelSettings.BassDeviceId;
            return requiresReset;
        }

        /// <summary>
        /// Moves and sizes the display to the location and size held in Settings. With
        /// waitForResized true it polls every 100 ms until the display reports IsResized, with no
        /// timeout.
        /// </summary>
        private void AdjustVideoWindow(bool waitForResized)
        {
            try
            {
                if (Display == null)
                { return; }

                Display.ResizeDisplay(new Point(Settings.LocationX, Settings.LocationY), new Size(Settings.SizeX, Settings.SizeY), true);

                while (waitForResized && !Display.IsResized)
                { Thread.Sleep(100); }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        #endregion
        #region Events

        /// <summary>
        /// Event to resize the output of DirectShow video rendering based on display mode.
        /// </summary>      
        private void GDIDisplayForm_VideoSizeChangedEvent(object sender, VideoSizeEventArgs e)
        {
            try
            {
                // Stores the new size for later player Play calls, then asks the channel at
                // Settings.Index to run a VideoResize command with origin 0,0 and the new width
                // and height.
                VideoWindowSize = e.VideoSize;
                DownloadPlayer.Channels[Settings.Index].RequestCommand(PlayerCommands.VideoResize, 0, 0, e.VideoSize.Width, e.VideoSize.Height);
            }
            catch (Exception ex)
            { LogWriter.WriteLine(Settings.Index, "GDIDisplayForm_VideoSizeChangedEvent :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer); }
        }

        /// <summary>
        /// Event raised when the display layout changes.
        /// </summary>  
        private void GDIDisplayForm_LayoutChangedEvent(object sender, LayoutChangedEventArgs e)
        {
        }

        /// <summary>
        /// Raised by the operating system when display settings change; the return value of
        /// CheckScreenConfiguration is not used here.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                CheckScreenConfiguration();
            }
            catch (Exception ex)
            { LogWriter.WriteLine(Settings.Index, "SystemEvents_DisplaySettingsChanged :: " + ex.Message, LogMode.Error, SourceThread.Player); }
        }

        #endregion Events
    }
}
