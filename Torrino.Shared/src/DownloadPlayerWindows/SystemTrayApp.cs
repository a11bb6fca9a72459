/*
 * Tray-icon application context whose message loop keeps the desktop player running. Its menu can
 * open the web interface, exit, and in compressor mode show the compressor settings. A one-second
 * Windows Forms timer watches DownloadPlayer.ModeShutdownApp, so a shutdown flagged elsewhere also
 * hides the icon and ends the loop.
 */
using Torrino.Shared.Device;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using System;
using System.Windows.Forms;
using DownloadPlayerWindows.Source.UI.Settings;
using DownloadPlayerWindows.Properties;

namespace DownloadPlayerWindows {
    public class SystemTrayApp : ApplicationContext {
        private readonly NotifyIcon trayIcon;
        public SystemTrayApp() {
            try {
                ContextMenu trayMenu;
                // The Compressor entry is added only when ModeCompressor is on at construction;
                // changing the mode later does not rebuild the menu.
                if (DownloadPlayer.ModeCompressor) {
                    trayMenu = new ContextMenu(new[] {
                        new MenuItem("Open", Open),
                        new MenuItem("Exit", Exit),
                        new MenuItem("Compressor", CompressorShow)
                    });
                } else {
                    trayMenu = new ContextMenu(new[] {
                        new MenuItem("Open", Open),
                        new MenuItem("Exit", Exit)
                    });
                }

                // If anything before this throws, trayIcon stays null and the later handlers fail
                // into their own catch blocks.
                trayIcon = new NotifyIcon {
                    Icon = Resources.icon_light,
                    ContextMenu = trayMenu,
                    Visible = true
                };
                // A command that ends the player (a restart) sets ModeShutdownApp: the icon is hidden
                // and the loop ends as Exit does, so that Main stops the player and restarts it as it
                // does after the console run.
                var shutdownCheck = new Timer { Interval = 1000, Enabled = true };
                // This is a Windows Forms timer, so Tick runs on the UI thread and may call
                // Application.Exit directly; it checks at most once per 1000 ms.
                shutdownCheck.Tick += (sender, e) => {
                    if (DownloadPlayer.ModeShutdownApp) {
                        trayIcon.Visible = false;
                        Application.Exit();
                    }
                };
            } catch (Exception ex) {
                LogWriter.WriteLine("SystemTray " + ex.Message, LogMode.Error, SourceThread.Ui);
            }
        }

        private void CompressorShow(object sender, EventArgs e) {
            try {
                // ShowDialog blocks until the dialog closes; the using block then disposes it, so
                // each click opens a new form.
                using (var frm = new CompressorSettings()) {
                    frm.ShowDialog();
                }
            } catch (Exception ex) {
                LogWriter.WriteLine("SystemTray.Test " + ex.Message, LogMode.Error, SourceThread.Ui);
            }
        }

        private void Exit(object sender, EventArgs e) {
            try {
                trayIcon.Visible = false;
                // Setting both flags marks this as a user exit; a restart command sets only
                // ModeShutdownApp.
                DownloadPlayer.ModeShutdownApp = true;
                DownloadPlayer.ModeShutdownByUser = true;
                Application.Exit();
            } catch (Exception ex) {
                LogWriter.WriteLine("SystemTray.Exit " + ex.Message, LogMode.Error, SourceThread.Ui);
            }
        }

        private void Open(object sender, EventArgs e) {
            try {
                // Closing a shown form disposes it, so a new browser form is created in that case.
                // Otherwise the existing one is shown again.
                if (Program.WebUI.IsDisposed) {
                    Program.WebUI = new FrmPlayerWebBrowser();
                }
                Program.WebUI.Show();
            } catch (Exception ex) {
                LogWriter.WriteLine("SystemTray.Open " + ex.Message, LogMode.Error, SourceThread.Ui);
            }
        }
    }
}
