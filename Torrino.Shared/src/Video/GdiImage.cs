/*
 * Paints the parent VisualObject's back image across a control, placed in front of or behind its
 * siblings. Begin stores the VisualObject, applies its colours, shows the control and requests a
 * repaint. The Paint handler wired in InitializeComponent then draws BackImage at the origin at
 * the control's size. End hides the control.
 */
using Torrino.Shared.Logging;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrino.Shared.Video
{
    public class GdiImage : GdiBaseObject
    {
        private IContainer components = null;

        public GdiImage(int channelIndex) : base(channelIndex)
        {
            InitializeComponent();
            ChannelIndex = channelIndex;

            // Sets user painting with double buffering, redraw on resize and all painting in
            // WM_PAINT. Opaque is added so the background is not erased before GDIOSD_Paint draws.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, true);

            BackColor = Color.Transparent;
        }

        public void Begin(VisualObject vo, bool background)
        {
            try
            {
                if (Initialized)
                {
                    LogWriter.WriteLine(ChannelIndex, "GDIImage Begin() Already Initalised", LogMode.Verbose, SourceThread.Ticker);
                }

                LogWriter.WriteLine(ChannelIndex, "GDIImage Begin()", LogMode.Verbose, SourceThread.Playback);

                base.Begin();

                ParentObject = vo;

                GdiSetColors(vo);

                Visible = true;

                // Passing background as true puts the control behind its siblings so they draw
                // over it; otherwise it is brought to the front.
                if (!background)
                {
                    BringToFront();
                }
                else
                {
                    SendToBack();
                }

                Show();

                Invalidate();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
            }
            finally
            {
                // Marks the control initialized even when Begin threw part way.
                Initialized = true;
            }
        }

        public override void End()
        {
            try
            {
                LogWriter.WriteLine(ChannelIndex, "GDIImage End()", LogMode.Verbose, SourceThread.Playback);

                Hide();
                base.End();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }

        private void GDIOSD_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // Before Begin there is no parent, so nothing is drawn.
                if (ParentObject != null)
                {
                    GdiDrawImage(ParentObject.BackImage, new Point(0, 0), Size, e, 100);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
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
            AutoScaleMode = AutoScaleMode.Font;
            Paint += GDIOSD_Paint;
        }

        #endregion Windows Form Designer generated code
    }
}
