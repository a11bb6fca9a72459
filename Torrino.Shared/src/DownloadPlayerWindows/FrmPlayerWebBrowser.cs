/*
 * Hosts the player's web interface in a window using the EO WebView. The constructor builds the
 * local HTTP address from the general settings and creates the view inside a PictureBox that fills
 * the form. The Load handler then maximizes the form and navigates the view to that address. Links
 * that ask for a new window open in the system's default browser, and EO runtime exceptions are
 * logged instead of being shown.
 */
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using Torrino.Shared.Web;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows.Forms;
using EO.WebBrowser;

namespace DownloadPlayerWindows {
    public class FrmPlayerWebBrowser : Form {
        private readonly WebView _webView1;
        private readonly string _baseUrl;
        private System.ComponentModel.IContainer components = null;

        public FrmPlayerWebBrowser() {
            InitializeComponent();
            // If anything here throws, the error is logged and the form still opens, but _webView1
            // may stay null; FrmPlayerWebBrowser_Load then fails on its Url assignment and only
            // logs it.
            try {
                LogWriter.WriteLine("Loading User Interface", LogMode.Information, SourceThread.System);
                _baseUrl = Path.Combine("http://" + DownloadPlayer.GeneralSettings.HttpIp + ":" + DownloadPlayer.GeneralSettings.HttpPort);

                _webView1 = new EO.WebBrowser.WebView();
                // The WebView draws into a native window handle, so a docked PictureBox supplies a
                // handle that resizes with the form.
                var box = new PictureBox {
                    Dock = System.Windows.Forms.DockStyle.Fill,
                };
                Controls.Add(box);
                _webView1.Create(box.Handle);
                _webView1.NewWindow += _webView1_NewWindow;

                Cursor.Show();

                // EO.Base.Runtime.Exception is a static event, so each new instance of this form
                // adds one more handler to it.
                EO.Base.Runtime.Exception += Runtime_Exception;
            } catch (Exception ex) {
                LogWriter.WriteLine("FrmPlayerWebBrowser " + ex.Message, LogMode.Error, SourceThread.Ui);
            }
        }

        /// <summary>
        ///     When a user tries to open a new window, we open it in their default browser.
        /// </summary>
        private void _webView1_NewWindow(object sender, NewWindowEventArgs e) {
            // UseShellExecute = true lets Windows open the URL with the default browser instead of
            // trying to run it as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.TargetUrl) { UseShellExecute = true });
        }

        private void FrmPlayerWebBrowser_Load(object sender, EventArgs e) {
            try {
                WindowState = FormWindowState.Maximized;
                // Navigation happens in Load, after the constructor has created the view, so the
                // page starts loading when the form is first shown.
                _webView1.Url = this._baseUrl;
            } catch (Exception ex) {
                LogWriter.WriteLine("FrmPlayerWebBrowser_Load " + ex.Message, LogMode.Error, SourceThread.Ui);
            }
        }

        private void Runtime_Exception(object sender, EO.Base.ExceptionEventArgs e) {
            // Runtime errors from the browser engine are logged only at Debug level.
            LogWriter.WriteLine(0, e.ErrorException.Message, LogMode.Debug, SourceThread.Ui);
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPlayerWebBrowser));
            //
            // FrmPlayerWebBrowser
            //
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(1280, 1209);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MinimumSize = new System.Drawing.Size(720, 1280);
            this.Name = "FrmPlayerWebBrowser";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Download Player";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += FrmPlayerWebBrowser_Load;
            this.ResumeLayout(false);
        }

        #endregion

    }
}
