using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Torrino.Shared.Database;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Common;
using Torrino.Shared.Player;
using Torrino.Shared.Player.App;
using Torrino.Shared.Player.Interrupts;
using Torrino.Shared.Player.UI;
using Torrino.Shared.Video;

namespace DownloadPlayerWindows {
    /// <summary>
    /// Entry point of the Windows app: the tray app with its splash, a console run (--service) or
    /// the Windows service host (--windowsservice or RUNPLAYERASWINDOWSSERVICE).
    /// </summary>
    public static class Program {
        private static string _appPath;
        private static Thread _serviceThread;

        public static FrmPlayerWebBrowser WebUI { get; set; }

        public static volatile bool IsLoaded;

        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [STAThread]
        public static void Main(string[] args) {
            _appPath = AppDomain.CurrentDomain.BaseDirectory;
            Environment.CurrentDirectory = _appPath;

            DownloadPlayer.Init(SupportedPlatforms.Windows, _appPath);
            if (DownloadPlayer.ProcessArgs(args)) {
                return;
            }
            if (DownloadPlayer.ModeVerboseLogging) {
                LogWriter.LogLevel = (int)LogMode.Verbose;
            }
            if (!DownloadPlayer.ModeNoDpiAware) {
                try {
                    SetProcessDPIAware();
                } catch (Exception ex) {
                    LogWriter.WriteLine("Main() DPI " + ex.Message, LogMode.Debug, SourceThread.System);
                }
            }
            WindowsRegistry.UpdatePath(_appPath);

            if (DownloadPlayer.ModeRunAsWindowsService || DownloadPlayer.GeneralSettings.RunPlayerAsWindowsService) {
                ServiceBase.Run(new DownloadPlayerService());
                return;
            }

            if (DownloadPlayer.IsPlayerRunning()) {
                return;
            }

            Prepare();
            DownloadPlayer.StartWatchDog();
            if (DownloadPlayer.ModeRunAsService) {
                RunConsole();
            } else {
                RunDesktop();
            }
            DownloadPlayer.Stop();
            BassHelper.Stop();

            if (DownloadPlayer.ModeShutdownByUser) {
                DownloadPlayer.StopWatchDog();
            }
            if (DownloadPlayer.RestartRequired) {
                // The new instance waits (--delay) for this one to end before it looks for a running player.
                var arguments = args.Contains(DownloadPlayer.ArgsDelayStartup) ? args : args.Concat(new[] { DownloadPlayer.ArgsDelayStartup, "5" });
                Process.Start(Application.ExecutablePath, string.Join(" ", arguments));
            }
            // Threads still winding down must not keep this instance alive beside the next one.
            Environment.Exit(0);
        }

        /// <summary>
        /// Called by the Windows service on start: the player starts on a worker thread, without UI.
        /// </summary>
        public static void StartService() {
            _serviceThread = new Thread(() => {
                Prepare();
                Start();
            }) { Name = "Service", IsBackground = true };
            _serviceThread.Start();
        }

        public static void StopService() {
            DownloadPlayer.Stop();
            BassHelper.Stop();
        }

        /// <summary>
        /// Settings, registration on the console run when no licence key is configured, and the
        /// audio devices. The desktop and the service have no console to type an install code into.
        /// </summary>
        private static void Prepare() {
            DownloadPlayer.LoadSettings(_appPath);
            if (DownloadPlayer.ModeRunAsService && string.IsNullOrEmpty(DownloadPlayer.GeneralSettings.LicenceKey)) {
                IRegisterPlayer registration = new ConsolePinEntry();
                registration.Register(DownloadPlayer.GeneralSettings.MachineKey);
            }
            BassHelper.Start();
        }

        private static void Start() {
            if (!DownloadPlayer.Start(new SqliteDatabase())) {
                LogWriter.WriteLine("The player did not start.", LogMode.Critical, SourceThread.System);
            }
            DownloadPlayer.DiskUpdate = new SharedDiskUpdate(DownloadPlayer.DownloaderSettings);
            DownloadPlayer.DiskUpdate.Start();
        }

        private static void RunConsole() {
            Start();
            DownloadPlayer.Interrupts = new SharedInterruptHandler();
            DownloadPlayer.Interrupts.Start();
            DownloadPlayer.Join();
        }

        private static void RunDesktop() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var loader = new Thread(() => {
                Start();
                IsLoaded = true;
            }) { Name = "Start", IsBackground = true };
            loader.Start();
            Application.Run(new FrmSplash());

            WebUI = new FrmPlayerWebBrowser();
            if (DownloadPlayer.ModeWebDebug) {
                WebUI.Show();
            }
            if (!DownloadPlayer.ModeShutdownApp) {
                Application.Run(new SystemTrayApp());
            }
        }
    }
}
