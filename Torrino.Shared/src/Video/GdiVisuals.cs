/*
 * A per-channel WinForms control that shows one play item at a time: a still image, a video
 * surface, a web page, or "playing now/next" artwork. It stacks two hidden child controls at the
 * origin: a PictureBox whose window handle hosts an EO.WebBrowser WebView, and a VisualObject
 * whose handle is exposed through VideoHandle for video. Play records the item, shows or hides the
 * children, and sets _operatingMode, which the form's own Paint handler uses to decide what to
 * draw. Play stamps each item's end time; IsPlayerFinished polls that time together with the
 * WebView load state set by the load events. WebView creation and destruction counters live on
 * DownloadPlayer and are changed under its WebviewCreationLock.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;

using EO.Base;
using EO.Base.UI;
using EO.WebBrowser;
using System.Threading;

namespace Torrino.Shared.Video {
    /// <summary>
    /// GDIVisuals is a GDI Window that is responsible for video and image playback. Internally uses the EO.Web Browser and DirectShow .Net (Generic Library) for playback.
    /// </summary>
    public class GdiVisuals : GdiBaseObject {
        /// <summary>
        /// File names combined with SkinPath in the Default paint case. The landscape name is used
        /// when Width &gt; Height, otherwise the portrait name; if the file does not exist nothing
        /// is drawn.
        /// </summary>
        private const string FilesignageFallbackLandscape = "default-landscape.png";
        private const string FilesignageFallbackPortrait = "default-portrait.png";

        /// <summary>
        /// Seconds after the item's StartTimeInSeconds during which a still-Loading web page counts
        /// as in time; past that, IsPlayerFinished writes an information log line.
        /// </summary>
        private const int WebViewMaxLoadTimeInSeconds = 120;

        /// <summary>
        /// The mode is used only as the prefix of log messages.
        /// </summary>
        public enum VisualModeType { Primary = 0, Secondary = 1 };

        private readonly VisualModeType _instanceType = VisualModeType.Primary;
        /// <summary>
        /// When true, Play shows the web host as soon as the URL is set, so the page is seen while
        /// it loads. When false, the host stays hidden until LoadCompleted shows it.
        /// </summary>
        private readonly bool _showWebViewLoading;

        /// <summary>
        /// Item being played. Play replaces it and Stop swaps in an empty PlayItem.
        /// IsPlayerFinished treats null as finished.
        /// </summary>
        private PlayItem _currentPlayitem;

        /// <summary>
        /// Draws artwork for the NowPlaying and NextPlaying modes; it is set up again whenever
        /// InitRequired reports a different item.
        /// </summary>
        private readonly GdiDrawArtwork _drawArtwork;
        /// <summary>
        /// Used only as the host window for the WebView. Its Handle is passed to WebView.Create,
        /// and its Visible and Size decide whether the page can be seen.
        /// </summary>
        private readonly PictureBox _webControl1;
        /// <summary>
        /// Null until CreateWebView runs; DestroyWebView disposes it and sets it back to null.
        /// </summary>
        private WebView _webView1;
        private readonly VisualObject _video1 = new VisualObject();
        /// <summary>
        /// Selects what GDIVisuals_Paint draws; Play and Clear change it.
        /// </summary>
        private PlayItemType _operatingMode = PlayItemType.Video;
        /// <summary>
        /// Load state of the current web item. Play sets Loading, LoadCompleted sets Success,
        /// LoadFailed sets Failure, and CreateWebView resets it to Initialised.
        /// </summary>
        private WebViewState _webViewStatus = WebViewState.Initialised;

        enum WebViewState { 
            Initialised,
            Loading,
            Success,
            Failure
        }

        /// <summary>
        /// Internally the Visual object is a composition of two windows, one is a video window and another a webview. This method returns the handle of the 
        /// winform that the video renders to.
        /// </summary>
        public IntPtr VideoHandle => _video1.Handle;

        /// <summary>
        /// Both children are added hidden and sized later by Begin. Any exception here is logged
        /// instead of thrown.
        /// </summary>
        public GdiVisuals(int channelIndex, VisualModeType modeType, bool showWebViewLoading) : base(channelIndex) {
            try {                
                InitializeComponent();
                _showWebViewLoading = showWebViewLoading;
                _instanceType = modeType;
               
                _drawArtwork = new GdiDrawArtwork(channelIndex);

                _webControl1 = new PictureBox();

                // Both controls sit at the origin; later BringToFront calls decide which one
                // covers the other.
                Controls.Add(_webControl1);
                Controls.Add(_video1);

                _video1.Visible = false;
                _webControl1.Visible = false;

                // Runtime.Exception is a static library event, so every instance adds its own
                // handler and logs each runtime error under its channel.
                EO.Base.Runtime.Exception += Runtime_Exception;
                LogWriter.WriteLine(ChannelIndex, _instanceType + " View Initalised", LogMode.Verbose, SourceThread.Playback);
            } catch (Exception ex) {
                LogWriter.WriteLine(channelIndex, _instanceType.ToString() + " " + ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }

        private void Runtime_Exception(object sender, ExceptionEventArgs e) {
            LogWriter.WriteLine(ChannelIndex, _instanceType + " Web view Runtime Exception() " +
                                              e.ErrorException, LogMode.Error, SourceThread.Playback);
        }

        /// <summary>
        /// Disposes the WebView and counts the destruction under the shared lock. The counter is
        /// raised only on the normal path; on an exception the view is disposed again and nulled
        /// without counting.
        /// </summary>
        private void DestroyWebView() {
            try {
                if (_webView1 == null) {
                    LogWriter.WriteLine(ChannelIndex, _instanceType + " DestroyWebView Called but not required", LogMode.Verbose, SourceThread.Playback);
                    return;
                }                
               
                _webView1.Dispose();
                _webView1 = null;

                // These counters are shared across all instances and printed by Begin's finally
                // block.
                lock (DownloadPlayer.WebviewCreationLock) { 
                    DownloadPlayer.WebviewDestructionCount++;
                }
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " Web view Dispose() " +
                                                  ex.Message, LogMode.Error, SourceThread.Playback);

                _webView1?.Dispose();
                _webView1 = null;
            }
        }

        /// <summary>
        /// Blanks the page and shrinks the host to 0x0 but keeps the WebView alive, so the next web
        /// item can reuse it. It returns early when there is no view or the view is not yet
        /// created.
        /// </summary>
        private void StopWebView() {
            try {
                if (_webView1 == null) {
                    LogWriter.WriteLine(ChannelIndex, _instanceType + " StopWebView Called but not required, instance is null.", LogMode.Verbose, SourceThread.Playback);
                    return;
                }
             
                if (!_webView1.IsCreated) {
                    LogWriter.WriteLine(ChannelIndex, _instanceType + " StopWebView Called but not required, instance IsCreated = false", LogMode.Verbose, SourceThread.Playback);
                    return;
                }

                LogWriter.WriteLine(ChannelIndex, _instanceType + " StopWebView() Clear Url", LogMode.Verbose, SourceThread.Playback);
                _webView1.Url = "";
                _webControl1.Location = new Point(0, 0);
                _webControl1.Size = new Size(0, 0);
                
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " Webview Stop() " +  
                                                  ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }

        /// <summary>
        /// With force=false, a WebView is created only when none exists, so repeated calls reuse
        /// one view. force=true destroys the current one first, which Play uses after a failed URL
        /// assignment.
        /// </summary>
        private void CreateWebView(bool force) {
            try {

                if (force) {
                    DestroyWebView();
                }

                if (_webView1 == null) {
                    
                    // Creation, the status reset and the creation counter all happen inside the
                    // same lock that guards the counters.
                    lock (DownloadPlayer.WebviewCreationLock) {
                        _webViewStatus = WebViewState.Initialised;
                        LogWriter.WriteLine(ChannelIndex, _instanceType + " Web view Create() " + _webControl1.Handle.ToString(), LogMode.Verbose, SourceThread.Playback);
                        _webView1 = new WebView();
                        _webView1.Create(_webControl1.Handle);                        
                        DownloadPlayer.WebviewCreationCount++;
                    }
                    
                    
                    // Removing each handler before adding it leaves it attached exactly once. On a
                    // freshly created WebView the removals have nothing to remove.
                    _webView1.FileDialog -= WebView_FileDialog;
                    _webView1.JSDialog -= WebView_JSDialog;
                    _webView1.LoadCompleted -= WebView_LoadCompleted;
                    _webView1.LoadFailed -= WebView_LoadFailed;
                    _webView1.CertificateError -= WebView_CertificateError;
                    _webView1.KeyDown -= WebView1_KeyDown;


                    _webView1.FileDialog += WebView_FileDialog;
                    _webView1.JSDialog += WebView_JSDialog;
                    _webView1.LoadCompleted += WebView_LoadCompleted;
                    _webView1.LoadFailed += WebView_LoadFailed;
                    _webView1.CertificateError += WebView_CertificateError;
                    _webView1.KeyDown += WebView1_KeyDown;

                    LogWriter.WriteLine(ChannelIndex, _instanceType + " Web view Create() completed.", LogMode.Verbose, SourceThread.Playback);
                }
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " " + ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }

        /// <summary>
        /// Any key press inside the page toggles the channel's video window, passing null sender
        /// and args.
        /// </summary>
        private void WebView1_KeyDown(object sender, WndMsgEventArgs e) {          
            LogWriter.WriteLine(ChannelIndex, _instanceType + " Web view key down fired. " + e.ToString(), LogMode.Verbose, SourceThread.Playback);
            DownloadPlayer.Channels[ChannelIndex].OnToggleVideoWindow(null, null);
        }

        /// <summary>
        /// Begins the playback on the visual instance. Used to sync the channel start time and for setting the players colours.
        /// </summary>
        public void Begin(int channelIndex, int channelId, VisualObject vo) {
            try {
                // Only logs when already initialised; Begin still continues through the full
                // setup.
                if (Initialized) {
                    LogWriter.WriteLine(channelIndex, _instanceType + " GDIVisuals Begin() Already Initialised", LogMode.Verbose, SourceThread.Playback);
                }
                base.Begin();
                ParentObject = vo;

                // Children are sized to this control here, so a resize after Begin is only picked
                // up when Play or LoadCompleted sizes them again.
                GdiSetColors(vo);
                _webControl1.Location = new Point(0, 0);
                _video1.Location = new Point(0, 0);                
                _webControl1.Size = Size;
                _webControl1.Visible = false;

                _video1.Size = Size;
                Visible = true;
                BringToFront();
                Show();

                CreateWebView(false);                

                // A Web parent with a URL and a non-zero duration starts playing the page at once.
                // A zero duration or empty URL leaves it idle.
                if (ParentObject.VisualType == VisualObjectType.Web) {
                    if (!string.IsNullOrEmpty(ParentObject.Url)) {
                        if (ParentObject.DurationInSeconds != 0) {
                            var playerItem = new PlayItem(ParentObject.Url, ParentObject.Url, PlayItemType.Web, ParentObject.DurationInSeconds, false);
                            playerItem.ParseMediaType(DownloadPlayer.GeneralSettings.MediaPath, DownloadPlayer.GeneralSettings.LicenceKey, channelId.ToString(), DownloadPlayer.GeneralSettings.StoreId, ParentObject.DurationInSeconds);
                            LogWriter.WriteLine(ChannelIndex, _instanceType + " Begin() playing " + playerItem.FileName, LogMode.Verbose, SourceThread.Playback);
                            Play(playerItem);
                        }
                    }
                }

                // A BackImage with a non-zero duration is played after the web step. For example,
                // with both Url and BackImage set, the image Play runs second: it stops the web
                // view and becomes the current item.
                if (!string.IsNullOrEmpty(ParentObject.BackImage)) {
                    if (ParentObject.DurationInSeconds != 0) {
                        var playerItem = new PlayItem(ParentObject.BackImage, ParentObject.Url, PlayItemType.Image, ParentObject.DurationInSeconds, false);
                        playerItem.ParseMediaType(DownloadPlayer.GeneralSettings.MediaPath, DownloadPlayer.GeneralSettings.LicenceKey, channelId.ToString(), DownloadPlayer.GeneralSettings.StoreId, ParentObject.DurationInSeconds);
                        LogWriter.WriteLine(ChannelIndex, _instanceType + " Begin() playing " + playerItem.FileName, LogMode.Verbose, SourceThread.Playback);
                        Play(playerItem);
                    }
                }
                
            } catch (Exception ex) {
                LogWriter.WriteLine(channelIndex, _instanceType + " " + ex.Message, LogMode.Error, SourceThread.Playback);
            } finally {
                // Runs even after an exception, so the instance always counts as initialised once
                // Begin returns.
                Initialized = true;
                lock (DownloadPlayer.WebviewCreationLock) {
                    LogWriter.WriteLine(channelIndex, _instanceType + " GDIVisuals Finally() C=" + DownloadPlayer.WebviewCreationCount + " D=" + DownloadPlayer.WebviewDestructionCount, LogMode.Verbose, SourceThread.Playback);
                }
            }
        }

        /// <summary>
        /// Stops the web view without disposing it, then hides both children and the control.
        /// Initialized is cleared even if a step throws.
        /// </summary>
        public override void End() {
            try {               
                LogWriter.WriteLine(ChannelIndex, _instanceType + " End()", LogMode.Verbose, SourceThread.Playback);
                StopWebView();
                _webControl1.Visible = false;
                _video1.Visible = false;
                Hide();
                base.End();
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
            } finally {
                Initialized = false;
            }
        }

        /// <summary>
        /// Paints the background colour straight away through CreateGraphics rather than through
        /// Paint. _operatingMode is left unchanged, so the next repaint draws by the previous mode.
        /// </summary>
        public void Stop() {
            try {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " Stop()", LogMode.Verbose, SourceThread.Playback);
                _currentPlayitem = new PlayItem();
                
                StopWebView();                
                _video1.Visible = false;
                _webControl1.Visible = false;
                LogWriter.WriteLine(ChannelIndex, _instanceType + " Clear Graphics()", LogMode.Verbose, SourceThread.Playback);                
                CreateGraphics().Clear(BackColor);
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " " + ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }

        /// <summary>
        /// Only sets the mode and queues a repaint; the fill with ParentObject.BackColor happens
        /// when Paint runs.
        /// </summary>
        public void Clear() {
            try {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " Clear() ", LogMode.Verbose, SourceThread.Playback);
                _operatingMode = PlayItemType.Clear;
                Invalidate();
                
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " " + ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }
      
        /// <summary>
        /// Steps: record the item, blank the web view for non-web items, switch the visible child
        /// and paint mode by MediaType, then stamp the end time in finally.
        /// </summary>
        public void Play(PlayItem p) {

            try {
                _currentPlayitem = p;
                // ExtraData holds the URL for web items. Replacing null with an empty string keeps
                // the log line and the Url assignment working on a string.
                if (_currentPlayitem.ExtraData == null)
                    _currentPlayitem.ExtraData = "";
             
                LogWriter.WriteLine(ChannelIndex, _instanceType + " Visual Playing " + _currentPlayitem.Title + " " + _currentPlayitem.DurationInSeconds + "s " + _currentPlayitem.ExtraData, LogMode.Verbose, SourceThread.Playback);
                // Every non-web item clears the page first, so the WebView stops its previous page
                // while staying available for reuse.
                if (_currentPlayitem.MediaType != PlayItemType.Web) {
                    try {
                        StopWebView();
                    } catch (Exception ex) {
                        LogWriter.WriteLine(ChannelIndex, _instanceType + " " + ex.Message, LogMode.Error, SourceThread.Playback);
                    }                    
                }
                switch (_currentPlayitem.MediaType) {

                    case PlayItemType.Image:
                        _video1.Visible = false;
                        _webControl1.Visible = false;
                        _operatingMode = PlayItemType.Image;
                        Invalidate();
                        break;

                    // NowPlaying falls through to NextPlaying. The mode becomes the item's own
                    // type, and Paint then fetches the matching item from the channel.
                    case PlayItemType.NowPlaying:

                    case PlayItemType.NextPlaying:
                        _operatingMode = _currentPlayitem.MediaType;
                        if (_video1.Visible)
                            _video1.Visible = false;
                        if (_webControl1.Visible)
                            _webControl1.Visible = false;
                        Invalidate();
                        break;

                    case PlayItemType.Web:
                        _operatingMode = PlayItemType.Web;
                        // Loading is set before the URL is assigned, so a later LoadCompleted or
                        // LoadFailed overwrites it.
                        _webViewStatus = WebViewState.Loading;
                        if (_video1.Visible)
                            _video1.Visible = false;

                        LogWriter.WriteLine(ChannelIndex, _instanceType + " WebView visible = " + _showWebViewLoading + " size = " + Size.Width + "x" + Size.Height, LogMode.Verbose, SourceThread.Playback);
                        _webControl1.Visible = _showWebViewLoading;
                        _webControl1.Location = new Point(0, 0);
                        _webControl1.Size = Size;
                        try {
                            // If setting the URL throws, the WebView is rebuilt with force=true
                            // and the URL is set once more. A second failure falls to the outer
                            // catch.
                            _webView1.Url = _currentPlayitem.ExtraData;
                        } catch (Exception ex) {
                            LogWriter.WriteLine(ChannelIndex, _instanceType + " Webview Error: " + ex.Message, LogMode.Error, SourceThread.Playback);
                            CreateWebView(true);
                            _webView1.Url = _currentPlayitem.ExtraData;
                        }                            
                              
                        _webControl1.BringToFront();
                        
                        // Painting the fallback skin image under the web pane needs the mode to be
                        // Default while the paint runs. Update runs the queued paint at once, so
                        // the fallback is drawn before the mode is put back to Web.
                        _operatingMode = PlayItemType.Default;
                        Invalidate();
                        Update();
                        
                        // After the forced paint, the mode goes back to Web, so later repaints
                        // take the Web case, which draws nothing.
                        _operatingMode = PlayItemType.Web;
                        
                        break;

                    case PlayItemType.Video:
                        _operatingMode = PlayItemType.Video;
                        if (_webControl1.Visible)
                            _webControl1.Visible = false;
                        // Position and size are reset only when the video window was hidden; an
                        // already visible window keeps its current bounds.
                        if (!_video1.Visible) {
                            _video1.Visible = true;

                            _video1.Location = new Point(0, 0);
                            _video1.Size = Size;
                            _video1.Visible = true;
                            _video1.BringToFront();
                        }
                        break;
                }
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
            } finally {
                // Runs even when playback failed. DateTime.Now.Ticks / TicksPerSecond gives whole
                // local seconds since year 1. For example, a now of 63,800,000,000 and a 30 s
                // duration give an end time of 63,800,000,030.
                _currentPlayitem.EndTimeInSeconds = DateTime.Now.Ticks / TimeSpan.TicksPerSecond + _currentPlayitem.DurationInSeconds;
                LogWriter.WriteLine(ChannelIndex, _instanceType + " Visual EndTime is " + _currentPlayitem.EndTimeInSeconds + " " + _currentPlayitem.DurationInSeconds, LogMode.Verbose, SourceThread.Playback);
            }
        }

        /// <summary>
        /// Checks are made in order: no item, no end time, parent item, crossfade window, failed
        /// web load. Any exception also returns true. For example, with EndTime 1000 and CrossFade
        /// 5, the item counts as finished once the clock reads 996.
        /// </summary>
        public bool IsPlayerFinished() {            
            try {
                if (_currentPlayitem == null) {
                    return true;
                }
                if (_currentPlayitem.EndTimeInSeconds == 0)
                    return true;

                if (_currentPlayitem.IsParent) {
                    return true;
                }

                // Same seconds scale that Play uses for EndTimeInSeconds, so the two values can be
                // compared directly.
                long unixTimestamp = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                if (unixTimestamp > _currentPlayitem.EndTimeInSeconds - _currentPlayitem.CrossFade)
                    return true;

                // A failed web load ends the item early, before its duration runs out.
                if (_currentPlayitem.MediaType == PlayItemType.Web && _webViewStatus == WebViewState.Failure) {
                    LogWriter.WriteLine(ChannelIndex, "WebView Loading Failed and Completed.", LogMode.Information, SourceThread.Playback);
                    return true;
                }

                //Check for Timeout.
                if (_webViewStatus == WebViewState.Loading) { 
                    if(unixTimestamp > _currentPlayitem.StartTimeInSeconds + WebViewMaxLoadTimeInSeconds) { 
                      LogWriter.WriteLine(ChannelIndex, "WebView Loading TimeOut after " + WebViewMaxLoadTimeInSeconds +  " seconds.", LogMode.Information, SourceThread.Playback);
                    }
                }

                return false;
                
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " " + ex.Message, LogMode.Error, SourceThread.Playback);
                //Safe Option
                return true;
            }
        }

        /// <summary>
        /// Draws according to _operatingMode. Without a parent object the control is filled black,
        /// since the Clear and artwork cases need ParentObject.
        /// </summary>
        private void GDIVisuals_Paint(object sender, PaintEventArgs e) {
            try {
                if (ParentObject == null) {
                    e.Graphics.Clear(Color.Black);
                    return;
                }

                switch (_operatingMode) {
                    case PlayItemType.Clear:
                        e.Graphics.Clear(ParentObject.BackColor);
                        break;

                    case PlayItemType.Default:
                        string filename;
                        // Width > Height picks landscape, so a square control gets the portrait
                        // image.
                        if (Width > Height) {
                            filename = Path.Combine(DownloadPlayer.GeneralSettings.SkinPath, FilesignageFallbackLandscape);
                        } else {
                            filename = Path.Combine(DownloadPlayer.GeneralSettings.SkinPath, FilesignageFallbackPortrait);
                        }
                        if (File.Exists(filename)) {
                             GdiDrawImage(filename, new Point(0, 0), Size, e, 100);
                        }
                        break;

                    case PlayItemType.Image:

                        // The path comes from LongFileName using the media path and encryption
                        // flag, and the image is drawn over the whole control.
                        GdiDrawImage(_currentPlayitem.LongFileName(DownloadPlayer.GeneralSettings.MediaPath, DownloadPlayer.GeneralSettings.EncryptionEnabled), new Point(0, 0), Size, e, 100);
                        break;

                    // Video and Web draw nothing here because their child windows cover the
                    // control.
                    case PlayItemType.Video:
                        break;

                    case PlayItemType.Web:
                        break;
                    case PlayItemType.NowPlaying:
                        // Reads the channel's current item on every paint. Adverts and items
                        // without an Artist return without drawing.
                        PlayItem playing = DownloadPlayer.Channels[ChannelIndex].NowPlaying;
                        if (playing != null) {
                            if (playing.IsAdvert) {
                                return;
                            }
                            if (string.IsNullOrEmpty(playing.Artist)) {
                                return;
                            }
                            // Begin runs only when InitRequired reports it is needed for this
                            // item. Both branches then call Update to draw into this paint's
                            // Graphics.
                            if (_drawArtwork.InitRequired(playing)) {
                                _drawArtwork.Begin(DownloadPlayer.GeneralSettings.ArtworkPath, "PLAYING NOW", ParentObject, playing);
                                _drawArtwork.Update(e);
                            } else {
                                _drawArtwork.Update(e);
                            }
                        }
                        break;

                    case PlayItemType.NextPlaying:
                        // Same flow as NowPlaying but for the channel's next item, with the
                        // "PLAYING NEXT" caption.
                        PlayItem next = DownloadPlayer.Channels[ChannelIndex].NextPlaying;
                        if (next != null) {
                            if (next.IsAdvert) {
                                return;
                            }
                            if (string.IsNullOrEmpty(next.Artist)) {
                                return;
                            }
                            if (_drawArtwork.InitRequired(next)) {
                                _drawArtwork.Begin(DownloadPlayer.GeneralSettings.ArtworkPath, "PLAYING NEXT", ParentObject, next);
                                _drawArtwork.Update(e);
                            } else {
                                _drawArtwork.Update(e);
                            }
                        }
                        break;
                }
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " " + ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }

        /// <summary>
        /// The host is shown only if the mode is still Web, so a load finishing after a switch to
        /// image or video does not cover the new item.
        /// </summary>
        private void WebView_LoadCompleted(object sender, LoadCompletedEventArgs e) {
            try {
                if (_operatingMode == PlayItemType.Web) _webControl1.Visible = true;
                _webControl1.Location = new Point(0, 0);
                _webControl1.Size = Size;

                _webViewStatus = WebViewState.Success;
                
                LogWriter.WriteLine(ChannelIndex, _instanceType + " WebView Loading Complete. " + e.HttpStatusCode, LogMode.Verbose, SourceThread.Playback);
                
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " " + ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }

        /// <summary>
        /// Only writes a warning; it changes no state.
        /// </summary>
        private void WebView_CertificateError(object sender, CertificateErrorEventArgs e) {
            try {
                LogWriter.WriteLine(ChannelIndex, $"{_instanceType} WebView Certificate Error Handled :: {e.ErrorCode}\t{e.ResourceType}\t" + e.Url, 
                                    LogMode.Warning, SourceThread.Playback);
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, $"{_instanceType} WebView Certificate Error :: {ex.Message}", 
                                    LogMode.Error, SourceThread.Playback);
            }
        }

        /// <summary>
        /// Setting Failure makes IsPlayerFinished report a web item as finished on its next poll.
        /// </summary>
        private void WebView_LoadFailed(object sender, LoadFailedEventArgs e) {
            try {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " WebView LoadFailed :: " + e.ErrorCode + "\t" + e.ErrorMessage + "\t" + _currentPlayitem.ExtraData, 
                                    LogMode.Verbose, SourceThread.Playback);

                _webViewStatus = WebViewState.Failure;

            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " " + ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }

        /// <summary>
        /// Sets Handled on every file-dialog request without opening any dialog.
        /// </summary>
        private void WebView_FileDialog(object sender, FileDialogEventArgs e) {
            try {
                e.Handled = true;
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " " + ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }      

        /// <summary>
        /// Answers every JavaScript dialog by calling OK, so no page dialog waits for input.
        /// </summary>
        private void WebView_JSDialog(object sender, JSDialogEventArgs e) {
            try {
                e.OK();
            } catch (Exception ex) {
                LogWriter.WriteLine(ChannelIndex, _instanceType + " " + ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }
      
        /// <summary>
        /// Disposes the designer container and then the base control; the WebView is released only
        /// through DestroyWebView.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hooks GDIVisuals_Paint as the only painter. The white BackColor is the colour Stop
        /// clears to.
        /// </summary>
        private void InitializeComponent() {
            components = new Container();
            SuspendLayout();
            BackColor = Color.White;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "GdiVisuals";            
            Paint += GDIVisuals_Paint;
            ResumeLayout(false);
        }

        /// <summary>
        /// Designer component container, created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private IContainer components = null;
    }
}
