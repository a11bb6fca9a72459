/*
 * Holds two text controls. GdiText shows one line whose content a UI timer refreshes, and
 * GdiTicker scrolls a message right to left from a background thread. Each GdiText tick rebuilds
 * the string from the parent VisualObject by its VisualType, re-reads size and location and
 * invalidates; Paint then draws it with the parent's justification. GdiTicker's worker thread
 * moves the x position left by Speed each interval and invalidates. Once the text is off the left
 * edge, the thread changes the channel's RssState from Playing to Request, and UpdateTicker takes
 * a new message and moves x back to the right edge.
 */
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using Torrino.Shared.Player.Tickers;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Torrino.Shared.Video
{
    public class GdiText : GdiBaseObject
    {
        private float _textX;
        private string _textString = "";
        /// <summary>
        /// Fixed vertical offset of 1 pixel for the drawn text.
        /// </summary>
        private readonly float _textY = 1;
        private System.Windows.Forms.Timer tmrDraw;
        private IContainer components = null;

        public GdiText(int channelIndex) : base(channelIndex)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Text stores the string and invalidates so the next paint shows it. For Text,
        /// ArtistTitle and Datetime types, the next timer tick overwrites it.
        /// </summary>
        public override string Text
        {
            get => _textString;
            set
            {
                _textString = value;
                Invalidate();
            }
        }

        public void Begin(VisualObject vo)
        {
            try
            {
                if (Initialized)
                {
                    LogWriter.WriteLine(ChannelIndex, "GDIText Begin() Already Initialised", LogMode.Verbose, SourceThread.Ticker);
                }

                LogWriter.WriteLine(ChannelIndex, "GDIText Begin()", LogMode.Verbose, SourceThread.DigitalSignage);

                base.Begin();

                ParentObject = vo;
                _textX = 0;

                GdiSetBaseFont(vo);
                GdiSetColors(vo);

                // The 1000 ms interval set here replaces the 40 ms from InitializeComponent, so
                // the content refreshes once a second.
                tmrDraw.Enabled = true;
                tmrDraw.Interval = 1000;

                Visible = true;
                BringToFront();
                Show();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
            }
            finally
            {
                Initialized = true;
            }
        }

        /// <summary>
        /// Stopping the timer freezes the shown string. The control is hidden but kept for a later
        /// Begin.
        /// </summary>
        public void End()
        {
            try
            {
                LogWriter.WriteLine(ChannelIndex, "GDIText End()", LogMode.Verbose, SourceThread.DigitalSignage);

                tmrDraw.Enabled = false;

                Hide();
                base.End();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }

        private void GDIText_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                if (ParentObject == null)
                {
                    e.Graphics.Clear(Color.Black);
                    return;
                }

                var stringAlignment = StringAlignment.Near;
                // Justify picks the anchor point. Centre uses the middle of the control with
                // Center alignment, Left uses x = 0 with Near, and Right uses the right edge with
                // Far so the text ends there. Any other value keeps the previous _textX with Near.
                switch (ParentObject.Justify)
                {
                    case JustifyText.Centre:
                        _textX = Width / 2;
                        stringAlignment = StringAlignment.Center;
                        break;

                    case JustifyText.Left:
                        _textX = 0;
                        break;

                    case JustifyText.Right:
                        _textX = Width;
                        stringAlignment = StringAlignment.Far;
                        break;
                }

                GdiDrawTextString(ParentObject, _textString, e, new Point((int)_textX, (int)_textY), Font, stringAlignment);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }

        private void TmrDraw_Tick(object sender, EventArgs e)
        {
            try
            {
                if (ParentObject != null)
                {
                    // Text copies the parent's text. ArtistTitle passes the channel's NowPlaying
                    // item and the parent's text to FormatTextWithPlayItemDetails, and Datetime
                    // passes the parent's text to FormatTextWithDateTime. TickerTitle and any
                    // other type keep the current string.
                    switch (ParentObject.VisualType)
                    {
                        case VisualObjectType.Text:
                            _textString = ParentObject.Text;
                            break;

                        case VisualObjectType.TickerTitle:
                            break;

                        case VisualObjectType.ArtistTitle:
                            _textString = VisualTextFormatting.FormatTextWithPlayItemDetails(DownloadPlayer.Channels[ChannelIndex].NowPlaying, ParentObject.Text);
                            break;

                        case VisualObjectType.Datetime:
                            _textString = VisualTextFormatting.FormatTextWithDateTime(ParentObject.Text);
                            break;
                    }
                }

                GdiSetSizeAndLocation(ParentObject);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
            }
            finally
            {
                // A repaint is requested on every tick, even after an error.
                Invalidate();
                Application.DoEvents();
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            tmrDraw = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            // 
            // tmrDraw
            // 
            tmrDraw.Interval = 40;
            tmrDraw.Tick += TmrDraw_Tick;
            // 
            // GDIText
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Paint += GDIText_Paint;
            Name = "GDIArtistTitle";
            ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code
    }

    public class GdiTicker : GdiBaseObject
    {
        /// <summary>
        /// Pixels moved left per worker-loop step. Begin takes overrideTickerSpeed when it is at
        /// least 1 and the parent's RssSpeed otherwise.
        /// </summary>
        public float Speed { get; set; } = 1.5f;
        private int _channelId;
        private string _defaultTickerMessage = "";
        private int _maxTickerChars = 255;
        private bool _tickerPaused;
        private Thread _tickerThread;
        private float _tickerX;
        private readonly float _tickerY = 1;
        private SizeF _textSize = new Size();
        /// <summary>
        /// Reading caps the message at _maxTickerChars. With the default of 255, a 300-character
        /// message becomes its first 255 characters plus "...", and a message of exactly 255
        /// characters also gets "..." appended.
        /// </summary>
        private string TickerString
        {
            get
            {
                if (_tickerMessage.Length >= _maxTickerChars)
                {
                    return _tickerMessage.Substring(0, _maxTickerChars) + "...";
                }
                else
                {
                    return _tickerMessage;
                }
            }
            set => _tickerMessage = value;
        }

        private string _tickerMessage = "";
        /// <summary>
        /// UpdateTicker sets this so the worker thread re-measures the new text on its next step,
        /// then clears it.
        /// </summary>
        private bool _tickerReady;
        private int _timerIntervalMilliseconds = 40;
        private IContainer components = null;

        public GdiTicker(int channelIndex) : base(channelIndex)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the message and restarts it from the right edge. Measuring is left to the
        /// worker thread through _tickerReady.
        /// </summary>
        public void UpdateTicker(string message)
        {
            try
            {
                _tickerMessage = message;
                _tickerX = (int)Width; // when we send a new line, reset to the far right
                _tickerReady = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Ticker);
            }
        }

        public void Begin(int channelId, VisualObject vo, string defaultMessage, int overrideTickerSpeed, int maxChars, int timerInterval)
        {
            try
            {
                if (Initialized)
                {
                    LogWriter.WriteLine(ChannelIndex, "GDITicker Begin() Already Initialised", LogMode.Verbose, SourceThread.Ticker);
                }

                LogWriter.WriteLine(ChannelIndex, "GDITicker Begin()", LogMode.Verbose, SourceThread.Ticker);

                base.Begin();

                ParentObject = vo;
                _channelId = channelId;

                _tickerX = Width;

                if (!string.IsNullOrEmpty(defaultMessage))
                {
                    _defaultTickerMessage = defaultMessage;
                }

                // A maxChars below 1 keeps the previous limit, which starts at 255.
                if (maxChars >= 1)
                {
                    _maxTickerChars = maxChars;
                }

                // A non-empty parent text becomes the starting message and is measured now, so the
                // off-screen test has a width before any UpdateTicker call.
                if (!string.IsNullOrEmpty(vo.Text))
                {
                    TickerString = vo.Text;
                    _defaultTickerMessage = vo.Text;

                    using (var g = CreateGraphics())
                    {
                        _textSize = g.MeasureString(TickerString, Font);
                    }
                }

                if (overrideTickerSpeed >= 1)
                {
                    Speed = overrideTickerSpeed;
                }
                else
                {
                    Speed = vo.RssSpeed;
                }

                GdiSetBaseFont(vo);
                GdiSetColors(vo);

                _timerIntervalMilliseconds = timerInterval;

                // Only the first Begin creates the thread. Later calls reuse it and only clear
                // _tickerPaused in the finally block.
                if (_tickerThread == null)
                {
                    _tickerThread = new Thread(TickerProcess) { Priority = ThreadPriority.AboveNormal, Name = $"Ticker{ChannelIndex}" };
                    _tickerThread.Start();
                }

                Visible = true;
                BringToFront();
                Show();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Ticker);
            }
            finally
            {
                Initialized = true;
                _tickerPaused = false;
            }
        }

        public override void End()
        {
            try
            {
                LogWriter.WriteLine(ChannelIndex, "GDITicker End()", LogMode.Verbose, SourceThread.Ticker);

                // The worker thread keeps running but skips every step while paused. It exits only
                // when the application shutdown flag is set.
                _tickerPaused = true;

                Hide();

                base.End();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Ticker);
            }
        }

        private void TickerProcess()
        {
            // ------------
            // Initial wait before scrolling - a max of 30 seconds
            // ------------
            for (var i = 0; i < 30; i++)
            {
                // Waits up to 30 seconds in one-second steps before scrolling, stopping early on
                // shutdown.
                if (DownloadPlayer.ModeShutdownApp)
                {
                    break;
                }

                Thread.Sleep(1000);
            }

            while (!DownloadPlayer.ModeShutdownApp)
            {
                try
                {
                    // Each step first sleeps the interval given to Begin; 40 ms is the default
                    // before Begin sets it.
                    Thread.Sleep(_timerIntervalMilliseconds);

                    if (_tickerPaused)
                    {
                        continue;
                    }

                    if (_tickerReady)
                    {
                        _tickerReady = false;

                        if (!string.IsNullOrEmpty(TickerString))
                        {
                            using (var g = CreateGraphics())
                            {
                                _textSize = GdiMeasureString(TickerString, Font, g);
                            }

                            LogWriter.WriteLine(ChannelIndex, "Playing: " + TickerString, LogMode.Information, SourceThread.Ticker);
                        }
                    }

                    // move left
                    _tickerX = _tickerX - Speed;

                    // The text is fully past the left edge once x reaches minus its width. For
                    // example, an 800-wide control, 500-wide text and Speed 1.5 take (800 + 500) /
                    // 1.5, about 867 steps, roughly 35 seconds at 40 ms.
                    var controlWidthInverse = (int)_textSize.Width * -1;
                    if (_tickerX <= controlWidthInverse || string.IsNullOrEmpty(TickerString) || _textSize.Width <= 0)
                    {
                        // Only a channel in the Playing state is switched to Request; the step
                        // then waits a second and skips the repaint. In any other state, x keeps
                        // decreasing and painting continues.
                        if (DownloadPlayer.Channels[ChannelIndex].RssState == RSSState.Playing)
                        {
                            DownloadPlayer.Channels[ChannelIndex].RssState = RSSState.Request; // flag the message as played, get next item
                            Thread.Sleep(1000);
                            continue;
                        }
                    }

                    Invalidate();
                    Application.DoEvents();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Ticker);
                }
            }
        }

        private void GDITicker_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(TickerString))
                {
                    return;
                }

                // Size and location are re-read from the parent on every paint. The text is then
                // drawn from the current x at y = 1 with Near alignment.
                GdiSetSizeAndLocation(ParentObject);
                GdiDrawTextString(ParentObject, TickerString, e, new Point((int)_tickerX, (int)_tickerY), Font, StringAlignment.Near);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Ticker);
            }
        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();
            // 
            // GDITicker
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            Paint += GDITicker_Paint;
            Name = "GdiTicker";
            ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code
    }
}
