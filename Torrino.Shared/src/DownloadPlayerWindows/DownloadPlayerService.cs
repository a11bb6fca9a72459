/*
 * Runs the player as a Windows service: the service name comes from
 * DownloadPlayer.ApplicationName, and start and stop are handed to Program. Each is logged to the
 * Windows event log under that same name before Program is called.
 */
using Torrino.Shared.Player;
using System.ServiceProcess;

namespace DownloadPlayerWindows {
    public class DownloadPlayerService : ServiceBase {
        private System.ComponentModel.IContainer components = null;
        public DownloadPlayerService() {
            InitializeComponent();
        }

        /// <summary>
        /// The "Starting" entry is written before Program.StartService, so it appears in the event
        /// log even if startup fails or hangs.
        /// </summary>
        protected override void OnStart(string[] args) {
            System.Diagnostics.EventLog.WriteEntry(DownloadPlayer.ApplicationName, "Starting", System.Diagnostics.EventLogEntryType.Information);
            Program.StartService();
            base.OnStart(args);
        }

        protected override void OnStop() {
            System.Diagnostics.EventLog.WriteEntry(DownloadPlayer.ApplicationName, "Stopping", System.Diagnostics.EventLogEntryType.Information);
            Program.StopService();
            base.OnStop();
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

        /// <summary>
        /// ServiceName must be set before the service control manager starts the service, which is
        /// why it is assigned here, in the constructor path.
        /// </summary>
        private void InitializeComponent() {
            //
            // downloadPlayerService
            //
            this.ServiceName = DownloadPlayer.ApplicationName;

        }
    }
}
