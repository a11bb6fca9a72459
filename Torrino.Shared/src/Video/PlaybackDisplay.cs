/*
 * Shows one playback channel as a borderless WinForms window that stacks GDI child controls
 * (background, ticker, ticker title, secondary web visual, primary video, OSD, two artist/title
 * texts and a date/time text) and places them from a layout file parsed by a VisualScene. The
 * constructor creates the children, with only the primary video visible, and feeds RSS items from
 * the channel's visual play event into the ticker. ChangeLayout moves work onto the UI thread and
 * calls InitializeLayout, which starts each element the scene defines, ends the rest, raises
 * LayoutChangedEvent and sets Initialized. Play, Stop, ShowDisplay, HideDisplay and ResizeDisplay
 * queue themselves with BeginInvoke when called from another thread, so callers poll Initialized,
 * IsResized and IsHidden to learn when the work has been applied. Key presses go to the channel as
 * commands and also drive ticker speed, the size toggle, skipping, cursor mode and exit.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using static Torrino.Shared.Logging.LogWriter;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// Image and Ticker Video
    /// </summary>
    public class PlaybackDisplay : Form
    {
        /// <summary>
        /// Full-size bounds of the window; ToggleVideoWindowSize compares the current size against
        /// them and restores them, and only ResizeDisplay with setDisplay true replaces them.
        /// </summary>
        private Size _parentSize;
        private Point _parentPosition;
        /// <summary>
        /// Index into DownloadPlayer.Channels for every channel lookup below, and the channel tag
        /// on every log line.
        /// </summary>
        private readonly int _channelIndex;
        private readonly PlayerSettings _videoPlayerOptions;
        private readonly GdiVisuals _windowPrimary;
        private readonly GdiVisuals _windowSecondary;
        private readonly GdiImage _background;
        private readonly GdiTicker _ticker;
        private readonly GdiText _tickerTitle;
        private readonly GdiImage _osd;
        private readonly GdiText _artistTitle;
        private readonly GdiText _artistTitle2;
        private readonly GdiText _dateTimeText;
        /// <summary>
        /// Holds the most recently parsed layout; its Scene value is compared with the requested
        /// file to decide whether a reload is needed.
        /// </summary>
        private readonly VisualScene _layoutLoader = new VisualScene();
        /// <summary>
        /// Set by InitializeLayout once a layout has been applied, and passed back in by
        /// ToggleVideoWindowSize so the same layout is re-placed at the new size.
        /// </summary>
        public string LoadedScene { get; private set; } = "";

        #region public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackDisplay"/> class.
        /// </summary>
        public PlaybackDisplay()
        {
            // Runs only the designer setup; channel, settings and child-control fields stay unset,
            // and the null checks in Play, Stop and the Is... methods return early for that case.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackDisplay"/> class.
        /// </summary>
        public PlaybackDisplay(int channelIndex, PlayerSettings settings, Point targetPosition, Size targetSize, bool topMostForm)
        {
            // Any exception here is logged and construction still completes, so fields assigned
            // after the failing step remain unset.
            try
            {
                // Initialized stays false until the first InitializeLayout reaches its finally
                // block.
                Initialized = false;
                IsHidden = false;

                InitializeComponent();
                _videoPlayerOptions = settings;
                _channelIndex = channelIndex;
                _parentPosition = targetPosition;
                _parentSize = targetSize;

                // These form properties are set after InitializeComponent, so the TopMost value
                // passed in decides the stacking against other windows.
                FormBorderStyle = FormBorderStyle.None;
                TopMost = topMostForm;
                ShowInTaskbar = false;
                // KeyPreview sends key presses to GDIDisplay_KeyPress even when a child control
                // has focus.
                KeyPreview = true;
                Focus();

                // The primary video starts visible and sized to the whole target area; every other
                // child starts hidden until PositionControl places it from a layout.
                _windowPrimary = new GdiVisuals(channelIndex, GdiVisuals.VisualModeType.Primary, settings.ShowWebViewLoading)
                {
                    Size = targetSize,
                    Visible = true
                };
                _windowSecondary = new GdiVisuals(channelIndex, GdiVisuals.VisualModeType.Secondary, settings.ShowWebViewLoading)
                {
                    Visible = false
                };

                _ticker = new GdiTicker(channelIndex) { Visible = false };
                _osd = new GdiImage(channelIndex) { Visible = false };
                _background = new GdiImage(channelIndex) { Visible = false };

                _artistTitle = new GdiText(channelIndex) { Visible = false };
                _artistTitle2 = new GdiText(channelIndex) { Visible = false };
                _dateTimeText = new GdiText(channelIndex) { Visible = false };
                _tickerTitle = new GdiText(channelIndex) { Visible = false };

                // The order of these Add calls sets the stacking order of the children, so
                // changing it changes which element overlaps which.
                Controls.Add(_background);
                Controls.Add(_ticker);
                Controls.Add(_tickerTitle);
                Controls.Add(_windowSecondary);
                Controls.Add(_windowPrimary);
                Controls.Add(_osd);
                Controls.Add(_artistTitle);
                Controls.Add(_artistTitle2);
                Controls.Add(_dateTimeText);

                // Only RSS items affect this form: a non-empty ExtraData string is handed to the
                // ticker as its new content, and items of other types or with empty ExtraData are
                // ignored here.
                DownloadPlayer.Channels[_channelIndex].PlayVisualItemEvent += delegate (object sender, PlayItemEventArgs e)
                {
                    if (e.Item.MediaType == PlayItemType.Rss)
                    {
                        if (_ticker != null)
                        {
                            if (!string.IsNullOrEmpty(e.Item.ExtraData))
                            {
                                _ticker.UpdateTicker(e.Item.ExtraData);
                            }
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                WriteLine(channelIndex, "GDIDisplay :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Toggle between 1/4 resolution screen or full screen
        /// </summary>
        public void ToggleVideoWindowSize()
        {
            try
            {
                // Compares against the stored full size: at full size the window shrinks to a
                // quarter of each side at the same position (1920x1080 becomes 480x270); at any
                // other size it goes back to full. setDisplay false keeps the stored full bounds
                // unchanged.
                if (Width == _parentSize.Width && Height == _parentSize.Height)
                {
                    ResizeDisplay(_parentPosition, new Size(_parentSize.Width / 4, _parentSize.Height / 4), false);
                    // Reload is forced because the scene is re-parsed with the form's new Size,
                    // which re-places every child for the smaller or larger window.
                    InitializeLayout(LoadedScene, false, true);
                }
                else
                {
                    ResizeDisplay(_parentPosition, _parentSize, false);
                    InitializeLayout(LoadedScene, false, true);
                }
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "ToggleVideoWindowSize :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }
        #endregion

        #region Private Methods

        private void GDIDisplay_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Every key is forwarded to the channel first, including the keys handled locally
                // below.
                DownloadPlayer.Channels[_channelIndex].RequestCommand(PlayerCommands.InterruptKeyboard, e.KeyChar);

                // 'k', '=' or char code 187 raises the ticker speed by one step, and 'm', '-' or
                // 189 lowers it; no limit is applied here. The checks are case-sensitive, so 'm'
                // and 'M' do different things.
                if (e.KeyChar == 'k' || e.KeyChar == 187 || e.KeyChar == '=')
                {
                    _ticker.Speed = _ticker.Speed + 1;
                }

                if (e.KeyChar == 'm' || e.KeyChar == 189 || e.KeyChar == '-' )
                {
                    _ticker.Speed = _ticker.Speed - 1;
                }

                // Enter toggles between full size and quarter size.
                if (e.KeyChar == (char)Keys.Enter)
                {
                    ToggleVideoWindowSize();
                }

                // Activate the main app window
                if (e.KeyChar == 'O')
                {
                    // Hiding and then showing the cursor leaves ModeHideCursor false and the
                    // pointer visible.
                    DownloadPlayer.ModeHideCursor = true;
                    SafeNativeMethods.ShowHideCursor(DownloadPlayer.ModeHideCursor);
                    DownloadPlayer.ModeHideCursor = false;
                    SafeNativeMethods.ShowHideCursor(DownloadPlayer.ModeHideCursor);

                    // The window is forced to the foreground only when it is topmost.
                    if (TopMost)
                    {
                        SafeNativeMethods.SetForegroundWindow(Handle);
                        BringToFront();
                        Activate();
                    }
                }

                // 'N', 'n' or char code 176 asks the channel to skip to the next item.
                if (e.KeyChar == 'N' || e.KeyChar == 'n' || e.KeyChar == 176)
                {
                    DownloadPlayer.Channels[_channelIndex].RequestCommand(PlayerCommands.Next, null);
                }

                if (e.KeyChar == (char)Keys.Escape)
                {
                    // Sets the shared shutdown flag, then asks the application to exit.
                    DownloadPlayer.ModeShutdownApp = true;
                    Application.Exit();
                }

                // 'M' flips cursor hiding. When hiding, the pointer also moves to the centre of
                // the primary screen, so on a 1920x1080 screen it lands at (960, 540).
                if (e.KeyChar == 'M')
                {
                    if (DownloadPlayer.ModeHideCursor)
                    {
                        DownloadPlayer.ModeHideCursor = false;
                        SafeNativeMethods.ShowHideCursor(DownloadPlayer.ModeHideCursor);
                    }
                    else
                    {
                        DownloadPlayer.ModeHideCursor = true;
                        SafeNativeMethods.ShowHideCursor(DownloadPlayer.ModeHideCursor);
                        SafeNativeMethods.SetCursorPos(Screen.PrimaryScreen.Bounds.Width / 2, Screen.PrimaryScreen.Bounds.Height / 2);
                    }
                }

                if (e.KeyChar == 'W')
                {
                    // 'W' opens the web view's debug interface.
                    EO.WebBrowser.WebView.ShowDebugUI();
                }
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "GDIDisplay_KeyPress :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        private void GDIDisplay_Load(object sender, EventArgs e)
        {
            try
            {
                // Window title from the settings, such as "ZONE 1, SCREEN 2".
                Text = "ZONE " + _videoPlayerOptions.Index + ", SCREEN " + _videoPlayerOptions.ScreenIndex;
                DoubleBuffered = true;

                // The channel's toggle request is subscribed here in Load, not in the constructor,
                // so it only takes effect once the form has loaded.
                DownloadPlayer.Channels[_channelIndex].ToggleVideoWindowChangedEvent += PlaybackDisplay_ToggleVideoWindowChangedEvent;
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "GDIDisplay_Load :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        private void PlaybackDisplay_ToggleVideoWindowChangedEvent(object sender, EventArgs e)
        {
            // A toggle raised by the channel uses the same path as the Enter key.
            ToggleVideoWindowSize();
        }

        private void PlaybackDisplay_Shown(object sender, EventArgs e)
        {
            // IsLoaded becomes true on Shown, after the form is first displayed, not on Load.
            IsLoaded = true;
        }

        /// <summary>
        /// Status flags for callers that poll: Initialized is false while a layout is pending, and
        /// IsResized is false while a resize is queued.
        /// </summary>
        public bool Initialized { get; set; }
        public bool IsLoaded { get; private set; }
        public bool IsResized { get; private set; }
        public bool IsHidden { get; private set; }

        #region Events

        public event VideoSizeChangedEventHandler VideoSizeChangedEvent;
        public event LayoutChangedEventHandler LayoutChangedEvent;

        protected virtual void OnVideoSizeChanged(VideoSizeEventArgs e)
        {
            // The null-conditional call makes raising the event a no-op when nothing is
            // subscribed.
            VideoSizeChangedEvent?.Invoke(this, e);
        }

        protected virtual void OnLayoutChanged(LayoutChangedEventArgs e)
        {
            LayoutChangedEvent?.Invoke(this, e);
        }

        public void SetTopMost()
        {
            // First determine if the TOP MOST layer is actually required (helps for multi-screen situation)
            // - Only use TOPMOST when top_most setting enabled... enable by default
            // - Only use TOPMOST when on second (or higher) screen. We don't want to block command options on screen 0
            try
            {
                // Three early exits: the on-top option is off, the screen index is 0 or less, or
                // the matching screen is not the primary display.
                if (!_videoPlayerOptions.VideoWindowsOnTop)
                {
                    return;
                }

                if (_videoPlayerOptions.ScreenIndex <= 0)
                {
                    return;
                }

                // Are we going to show overlay windows on the primary display?
                bool showOnPrimaryDisplay = false;

                // ScreenIndex is treated as one-based here. With two screens, ScreenIndex 2 checks
                // AllScreens[1].Primary; ScreenIndex 3 fails the length test (2 > 2 is false), so
                // the method returns without changing the Z-order.
                if (Screen.AllScreens.Length > (_videoPlayerOptions.ScreenIndex - 1))
                {
                    showOnPrimaryDisplay = Screen.AllScreens[_videoPlayerOptions.ScreenIndex - 1].Primary;
                }

                if (!showOnPrimaryDisplay)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // If the checks throw, the error is logged and execution still goes on to the
                // Z-order toggle below.
                WriteLine(_channelIndex, "SetTopMost :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }

            // Toggle the Z-Order position so the window is correct
            try
            {
                // Switching TopMost off and back on re-asserts the window above others, even when
                // it was already topmost.
                TopMost = false;
                TopMost = true;
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "SetTopMost :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        #endregion

        /// <summary>
        /// Swap layout, keep on top
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="deleteOnComplete"></param>
        /// <param name="reloadScene"></param>
        public void ChangeLayout(string layout, bool deleteOnComplete, bool reloadScene)
        {
            try
            {
                // An empty layout name returns without touching Initialized or raising
                // LayoutChangedEvent.
                if (string.IsNullOrEmpty(layout))
                {
                    return;
                }

                // Cleared before marshalling, so a caller sees false at once; InitializeLayout's
                // finally sets it back to true.
                Initialized = false;

                if (InvokeRequired)
                {
                    var d = new ChangeLayoutDelegate(ChangeLayout);
                    // BeginInvoke queues the call and returns at once, so the layout is not
                    // applied when ChangeLayout returns.
                    BeginInvoke(d, new object[] { layout, deleteOnComplete, reloadScene});
                    return;
                }

                InitializeLayout(layout, deleteOnComplete, reloadScene);
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "ResizeDisplay :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Works in two phases: it first decides whether to (re)parse the scene, then runs one
        /// guarded block per element, so a failure in one element does not stop the rest. Every
        /// return inside the try still runs the outer finally, so a missing file or an unchanged
        /// scene also raises LayoutChangedEvent and sets Initialized.
        /// </summary>
        private void InitializeLayout(string layoutFile, bool deleteOnComplete, bool reloadScene)
        {
            try
            {
                try
                {
                    // Z-order is re-asserted on every layout attempt, including ones that return
                    // early below.
                    SetTopMost();

                    if (string.IsNullOrEmpty(layoutFile))
                    {
                        return;
                    }

                    if (!File.Exists(layoutFile))
                    {
                        WriteLine(_channelIndex, "Warning LayoutFile does not exist", LogMode.Error, SourceThread.MediaPlayer);
                        return;
                    }

                    // Skips work when the same file is already loaded and neither delete nor
                    // reload is requested. For example, the same file with reloadScene false
                    // returns here, while with reloadScene true it is parsed again.
                    if (!deleteOnComplete)
                    {
                        if (!reloadScene)
                        {
                            if (_layoutLoader.Scene == layoutFile)
                            {
                                return;
                            }
                        }
                    }

                    if ((_layoutLoader.Scene != layoutFile) || deleteOnComplete || reloadScene)
                    {
                        WriteLine(_channelIndex, "Loading Layout " + layoutFile, LogMode.Information, SourceThread.MediaPlayer);

                        // The scene is parsed against the form's current Size, so element
                        // positions and sizes follow the window size.
                        _layoutLoader.Begin(_videoPlayerOptions.Index, layoutFile, Size, true, VisualSceneTypes.Primary);
                    }
                    else
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // After a failure while loading, the element blocks below still run against
                    // whatever scene the loader holds.
                    WriteLine(_channelIndex, "InitializeLayout :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                }

                try
                {
                    // Find returns null when the scene has no such element, and the element is
                    // then ended so nothing from a previous layout stays on screen. The using
                    // block disposes the found object once the control has started.
                    using (VisualObject vo = _layoutLoader.Find(VisualObjectType.Background))
                    {
                        if (vo != null)
                        {
                            // Resolves the image path against the application's startup folder and
                            // the layout file before the background starts.
                            vo.BackImage = vo.ResolveUri(Application.StartupPath, vo.BackImage, layoutFile);
                            PositionControl(_background, vo);
                            _background.Begin(vo, true);
                        }
                        else
                        {
                            _background.End();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLine(_channelIndex, "Init :: Background " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                }

                try
                {
                    using (VisualObject vo = _layoutLoader.Find(VisualObjectType.Video))
                    {
                        if (vo != null)
                        {
                            PositionControl(_windowPrimary, vo);
                            _windowPrimary.Begin(_channelIndex, _videoPlayerOptions.ZoneId, vo);

                            // Listeners get the primary window's size after it has been placed for
                            // this layout.
                            OnVideoSizeChanged(new VideoSizeEventArgs(_windowPrimary.Size));
                        }
                        else
                        {
                            _windowPrimary.End();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLine(_channelIndex, "Init :: Video " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                }

                try
                {
                    using (VisualObject vo = _layoutLoader.Find(VisualObjectType.Web))
                    {
                        if (vo != null)
                        {
                            PositionControl(_windowSecondary, vo);
                            _windowSecondary.Begin(_channelIndex, _videoPlayerOptions.ZoneId, vo);

                            // Whether the layout has a web area decides whether the channel's
                            // secondary playlist is enabled.
                            DownloadPlayer.Channels[_channelIndex].Settings.SecondaryPlaylistEnabled = true;
                        }
                        else
                        {
                            _windowSecondary.End();

                            DownloadPlayer.Channels[_channelIndex].Settings.SecondaryPlaylistEnabled = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLine(_channelIndex, "Init :: Web " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                }

                try
                {
                    using (VisualObject vo = _layoutLoader.Find(VisualObjectType.Osd))
                    {
                        if (vo != null)
                        {
                            PositionControl(_osd, vo);
                            _osd.Begin(vo, false);
                        }
                        else
                        {
                            _osd.End();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLine(_channelIndex, "Init :: OSD " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                }

                try
                {
                    using (VisualObject vo = _layoutLoader.Find(VisualObjectType.ArtistTitle))
                    {
                        if (vo != null)
                        {
                            PositionControl(_artistTitle, vo);
                            _artistTitle.Begin(vo);
                        }
                        else
                        {
                            _artistTitle.End();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLine(_channelIndex, "Init :: ArtistTitle " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                }

                try
                {
                    // The second artist/title element is found by type together with the name
                    // "artisttitle2".
                    using (VisualObject vo = _layoutLoader.Find(VisualObjectType.ArtistTitle, "artisttitle2"))
                    {
                        if (vo != null)
                        {
                            PositionControl(_artistTitle2, vo);
                            _artistTitle2.Begin(vo);
                        }
                        else
                        {
                            _artistTitle2.End();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLine(_channelIndex, "Init :: ArtistTitle 2 " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                }

                try
                {
                    using (VisualObject vo = _layoutLoader.Find(VisualObjectType.Datetime))
                    {
                        if (vo != null)
                        {
                            PositionControl(_dateTimeText, vo);
                            _dateTimeText.Begin(vo);
                        }
                        else
                        {
                            _dateTimeText.End();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLine(_channelIndex, "Init :: DateTime " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                }

                try
                {
                    using (VisualObject vo = _layoutLoader.Find(VisualObjectType.Ticker))
                    {
                        if (vo != null)
                        {
                            PositionControl(_ticker, vo);
                            // The ticker takes its zone, default message, speed override,
                            // character limit and update interval from the player settings.
                            _ticker.Begin(_videoPlayerOptions.ZoneId, vo, _videoPlayerOptions.DefaultTickerMessage, _videoPlayerOptions.TickerOverrideSpeedInPx, _videoPlayerOptions.TickerMaxCharacters, _videoPlayerOptions.TickerUpdateIntervalInMs);
                        }
                        else
                        {
                            _ticker.End();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLine(_channelIndex, "Init :: Ticker " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                }

                try
                {
                    using (VisualObject vo = _layoutLoader.Find(VisualObjectType.TickerTitle))
                    {
                        if (vo != null)
                        {
                            PositionControl(_tickerTitle, vo);
                            _tickerTitle.Begin(vo);
                        }
                        else
                        {
                            _tickerTitle.End();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLine(_channelIndex, "Init :: TickerTitle " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                }

                // Recorded even if some element blocks failed; the early returns above leave the
                // previous value.
                LoadedScene = layoutFile;

                WriteLine(_channelIndex, "InitializeLayout :: Loaded OK " + Path.GetFileName(layoutFile), LogMode.Information, SourceThread.MediaPlayer);

                // The layout file is deleted only after it has been applied, and a failed delete
                // is only logged. A later toggle that reloads LoadedScene then finds no file and
                // returns after logging a warning.
                if (deleteOnComplete)
                {
                    try
                    {
                        File.Delete(layoutFile);
                    }
                    catch (Exception ex)
                    {
                        WriteLine(_channelIndex, "Init :: Delete " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "InitializeLayout :: " + ex.Message, LogMode.Critical, SourceThread.MediaPlayer);
            }
            finally
            {
                // Runs on every path through the method, including early returns and exceptions.
                OnLayoutChanged(new LayoutChangedEventArgs(layoutFile));
                Initialized = true;
            }
        }

        /// <summary>
        /// Queues itself on the UI thread when needed. Hiding the control during the move and
        /// resize and showing it afterwards is what makes a positioned element visible.
        /// </summary>
        private void PositionControl(UserControl uc, VisualObject vo)
        {
            try
            {
                if (InvokeRequired)
                {
                    var d = new PositionControlDelegate(PositionControl);
                    BeginInvoke(d, new object[] { uc, vo });
                    return;
                }

                uc.Visible = false;
                uc.Location = vo.Location;
                uc.Size = vo.Size;
                uc.Visible = true;
            }
            catch (NullReferenceException)
            {
                // Logged without a message; this covers, for example, a null visual object.
                WriteLine(_channelIndex, "PositionControl :: NullReferenceException", LogMode.Error, SourceThread.MediaPlayer);
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "PositionControl :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        private void GDIDisplay_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                // Both mouse enter and mouse leave reapply the shared cursor-hide mode.
                SafeNativeMethods.ShowHideCursor(DownloadPlayer.ModeHideCursor);
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "IMSDisplay_MouseLeave :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        private void GDIDisplay_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                SafeNativeMethods.ShowHideCursor(DownloadPlayer.ModeHideCursor);
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "IMSDisplay_MouseEnter :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Queues itself on the UI thread when needed. Only Video and Web stop anything; other
        /// element types are ignored.
        /// </summary>
        public void Stop(VisualObjectType v)
        {
            try
            {
                if (InvokeRequired)
                {
                    var d = new StopMediaItem(Stop);
                    BeginInvoke(d, new object[] { v });
                    return;
                }

                switch (v)
                {
                    case VisualObjectType.Video:
                        if (_windowPrimary == null) return;
                        _windowPrimary.Stop();
                        break;

                    case VisualObjectType.Web:
                        if (_windowSecondary == null) return;
                        _windowSecondary.Stop();
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "GDIDisplay :: Stop " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Queues itself on the UI thread when needed and re-asserts the Z-order before each item.
        /// VisualPrimary goes to the primary window and VisualSecondary to the secondary one; other
        /// sources are ignored.
        /// </summary>
        public void Play(PlayItem p, PlaylistSource v)
        {
            try
            {
                if (InvokeRequired)
                {
                    var d = new PlayMediaItem(Play);
                    BeginInvoke(d, new object[] { p, v });
                    return;
                }

                SetTopMost();

                WriteLine(_channelIndex, "Playing Visual " + v.ToString() + p.Artist + " - " + p.Title, LogMode.Verbose, SourceThread.MediaPlayer);

                switch (v)
                {
                    case PlaylistSource.VisualPrimary:
                        if (_windowPrimary == null) return;
                        _windowPrimary.Play(p);
                        break;

                    case PlaylistSource.VisualSecondary:
                        if (_windowSecondary == null) return;
                        _windowSecondary.Play(p);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "GDIDisplay :: Play " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        public bool IsPrimaryFinished()
        {
            try
            {
                // A missing window or a thrown exception is reported as finished.
                if (_windowPrimary == null) return true;

                return _windowPrimary.IsPlayerFinished();
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "GDIDisplay :: IsPrimaryFinished " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);

                return true;
            }
        }

        public bool IsSecondaryFinished()
        {
            try
            {
                if (_windowSecondary == null) return true;

                // A hidden secondary window reports not finished; a missing window or an exception
                // reports finished.
                if (!_windowSecondary.Visible) return false;

                return _windowSecondary.IsPlayerFinished();
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "GDIDisplay :: IsSecondaryFinished " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);

                return true;
            }
        }

        public bool IsSecondaryEnabled()
        {
            if (_windowSecondary == null) return false;

            // The secondary window counts as enabled when it is visible, which PositionControl
            // sets when a layout has a web element.
            return _windowSecondary.Visible;
        }
        /// <summary>
        /// The handle comes from the primary video control; VideoLocation is always (0, 0),
        /// wherever the layout placed the video.
        /// </summary>
        public IntPtr DisplayHandle { get => _windowPrimary.VideoHandle; }
        public Size VideoSize { get => _windowPrimary.Size; }
        public Point VideoLocation { get => new Point(0, 0); }

        public void ShowDisplay()
        {
            try
            {
                // When marshalled, the form is shown later on the UI thread. IsHidden ends up
                // false on both the success and the error path.
                if (InvokeRequired)
                {
                    var d = new ShowDisplayDelegate(ShowDisplay);
                    BeginInvoke(d, new object[] { });
                    return;
                }

                base.Show();
                IsHidden = false;
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "ShowDisplay :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                IsHidden = false;
            }
        }

        public void HideDisplay()
        {
            try
            {
                // IsHidden is cleared first and becomes true only after Hide has run on the UI
                // thread, so a caller polling it sees true only once the form is actually hidden.
                IsHidden = false;

                if (InvokeRequired)
                {
                    var d = new HideDisplayDelegate(HideDisplay);
                    BeginInvoke(d, new object[] { });
                    return;
                }

                Hide();
                IsHidden = true;
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "HideDisplay :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                IsHidden = false;
            }
        }

        public void ResizeDisplay(Point p, Size s, bool setDisplay)
        {
            try
            {
                // IsResized stays false until the move has been applied on the UI thread. It is
                // set to true on the error path as well.
                IsResized = false;

                if (InvokeRequired)
                {
                    var d = new ResizeDisplayDelegate(ResizeDisplay);
                    BeginInvoke(d, new object[] { p, s, setDisplay });
                    return;
                }

                Location = p;
                Size = s;

                // Only with setDisplay true does the new bounds become the full size that
                // ToggleVideoWindowSize restores.
                if (setDisplay)
                {
                    _parentPosition = p;
                    _parentSize = s;
                }

                IsResized = true;
            }
            catch (Exception ex)
            {
                WriteLine(_channelIndex, "ResizeDisplay :: " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                IsResized = true;
            }
        }

        #endregion

        #region Designer

        private IContainer components = null;

        /// <summary>
        /// components is not assigned anywhere in this class, so only the base disposal does work
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: a black, borderless, double-buffered form with its icon loaded from
        /// resources, wired to the Load, Shown, KeyPress and mouse handlers above. The 1700x1069
        /// client size is the designer default; the form's bounds change through ResizeDisplay.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PlaybackDisplay));
            this.SuspendLayout();
            // 
            // PlaybackDisplay
            // 
            this.AutoScaleDimensions = new SizeF(12F, 25F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Black;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(1700, 1069);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(6);
            this.Name = "PlaybackDisplay";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new EventHandler(this.GDIDisplay_Load);
            this.Shown += new EventHandler(this.PlaybackDisplay_Shown);
            this.KeyPress += new KeyPressEventHandler(this.GDIDisplay_KeyPress);
            this.MouseEnter += new EventHandler(this.GDIDisplay_MouseEnter);
            this.MouseLeave += new EventHandler(this.GDIDisplay_MouseLeave);
            this.ResumeLayout(false);
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Each private delegate matches the method that passes itself to BeginInvoke, so the
        /// queued call gets the same arguments.
        /// </summary>
        private delegate void ChangeLayoutDelegate(string layoutFile, bool deleteOnComplete, bool reloadScene);
        private delegate void HideDisplayDelegate();
        private delegate void PlayMediaItem(PlayItem p, PlaylistSource v);
        private delegate void PositionControlDelegate(UserControl uc, VisualObject vo);
        private delegate void ResizeDisplayDelegate(Point p, Size s, bool setDisplay);
        private delegate void ShowDisplayDelegate();
        private delegate void StopMediaItem(VisualObjectType v);

        /// <summary>
        /// Handler types for VideoSizeChangedEvent and LayoutChangedEvent.
        /// </summary>
        public delegate void VideoSizeChangedEventHandler(object sender, VideoSizeEventArgs e);
        public delegate void LayoutChangedEventHandler(object sender, LayoutChangedEventArgs e);

        #endregion
    }
}
