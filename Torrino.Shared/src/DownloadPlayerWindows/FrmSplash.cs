/*
 * Splash screen shown while the player loads. It shows the latest System-source Information log
 * message in its bottom label. A 100 ms timer closes the form once Program.IsLoaded becomes true.
 * The label can be updated from any thread: calls from other threads are moved to the UI thread
 * with Invoke. Skin colors and fonts are applied after the designer layout, so they replace the
 * designer defaults.
 */
using System;
using System.Windows.Forms;
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;

namespace DownloadPlayerWindows {
    public class FrmSplash : Form {
        private System.Windows.Forms.PictureBox PicLogo;
        private System.Windows.Forms.Label LblProgress;
        private System.Windows.Forms.Timer TmrLoadingCaption;
        private System.ComponentModel.IContainer components = null;

        public FrmSplash() {
            InitializeComponent();
            // Runs after InitializeComponent because it restyles LblProgress, which must already
            // exist.
            SetSkinForView();
        }
        private void FrmSplash_Load(object sender, EventArgs e) {
            TmrLoadingCaption.Interval = 100;
            TmrLoadingCaption.Enabled = true;

            // The subscription starts in Load, after the handle exists, so UpdateProgressText can
            // accept messages from then on.
            LogWriter.LogChangedEvent += LogWriter_LogChangedEvent;
        }

        /// <summary>
        /// Only messages with Name System and Mode Information reach the label. For example, an
        /// Error from SourceThread.Ui, or a Verbose System message, is ignored.
        /// </summary>
        private void LogWriter_LogChangedEvent(object sender, LogEventArgs e) {
            if (e.Name != SourceThread.System) {
                return;
            }
            if (e.Mode != LogMode.Information) {
                return;
            }
            UpdateProgressText(e.Message);
        }

        private delegate void SafeCallDelegate(string text);
        /// <summary>
        /// Log events can arrive on any thread and after the form has closed. The first check drops
        /// text once the label is disposed or has no handle. The check is repeated before Invoke
        /// because the form can close between the two.
        /// </summary>
        private void UpdateProgressText(string text) {
            try {
                if (LblProgress.IsDisposed || !LblProgress.IsHandleCreated) {
                    return;
                }
                if (LblProgress.InvokeRequired) {
                    var d = new SafeCallDelegate(UpdateProgressText);
                    if (!LblProgress.IsDisposed && LblProgress.IsHandleCreated) {
                        LblProgress.Invoke(d, new object[] { text });
                    }
                } else {
                    // Reached on the UI thread: either called there directly, or re-entered
                    // through Invoke.
                    LblProgress.Text = text;
                }
            } catch (Exception ex) {
                LogWriter.WriteLine("UpdateProgressText " + ex.Message, LogMode.Error, SourceThread.Ui);
            }
        }

        private void SetSkinForView() {
            try {
                // If the skin values fail, the error is logged and the designer colors (white
                // Arial text on dark blue-grey) stay in place.
                UiHelper.SkinControl(LblProgress, UiHelper.UiFromSkinColor(DownloadPlayer.Skin.TextColor1), DownloadPlayer.Skin.FontHeading1);
                BackColor = UiHelper.UiFromSkinColor(DownloadPlayer.Skin.BackgroundColor1);
            } catch (Exception ex) {
                LogWriter.WriteLine("SetSkinForView " + ex.Message, LogMode.Error, SourceThread.Ui);
            }
        }

        private void TmrLoadingCaption_Tick(object sender, EventArgs e) {
            // Polling every 100 ms means the splash closes within about a tenth of a second after
            // loading finishes.
            if (Program.IsLoaded) {
                Close();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSplash));
            this.PicLogo = new System.Windows.Forms.PictureBox();
            this.LblProgress = new System.Windows.Forms.Label();
            this.TmrLoadingCaption = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.PicLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // PicLogo
            // 
            this.PicLogo.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("PicLogo.BackgroundImage")));
            this.PicLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.PicLogo.Location = new System.Drawing.Point(300, 165);
            this.PicLogo.Name = "PicLogo";
            this.PicLogo.Size = new System.Drawing.Size(300, 85);
            this.PicLogo.TabIndex = 0;
            this.PicLogo.TabStop = false;
            // 
            // LblProgress
            // 
            this.LblProgress.AutoEllipsis = true;
            this.LblProgress.BackColor = System.Drawing.Color.Transparent;
            this.LblProgress.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LblProgress.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LblProgress.ForeColor = System.Drawing.Color.White;
            this.LblProgress.Location = new System.Drawing.Point(0, 378);
            this.LblProgress.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.LblProgress.Name = "LblProgress";
            this.LblProgress.Size = new System.Drawing.Size(900, 42);
            this.LblProgress.TabIndex = 120;
            this.LblProgress.Text = "Loading...";
            this.LblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // TmrLoadingCaption
            // 
            this.TmrLoadingCaption.Tick += new System.EventHandler(this.TmrLoadingCaption_Tick);
            // 
            // FrmSplash
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(38, 43, 56);
            this.ClientSize = new System.Drawing.Size(900, 420);
            this.Controls.Add(this.LblProgress);
            this.Controls.Add(this.PicLogo);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmSplash";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.FrmSplash_Load);
            ((System.ComponentModel.ISupportInitialize)(this.PicLogo)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
