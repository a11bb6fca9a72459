/*
 * Windows-specific downloader that adds two reactions to the shared downloader's events: when
 * settings change, it saves them as channel 0; on any downloader change, it checks disk usage.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using Torrino.Shared.Player.App;
using Torrino.Shared.Server;
using Torrino.Shared.Web;

namespace DownloadPlayerWindows {
    public class NativeDownloader : SharedDownloader {
        public NativeDownloader(DownloadConfiguration appConfig) : base(appConfig) {
            DownloaderSettingsChangedEvent += (a, b) => {
                LogWriter.WriteLine("Saving Native Settings.", LogMode.Warning, SourceThread.Downloader);
                DownloadPlayer.SaveSettings(0);
            };

            DownloaderChangedEvent += (a, b) => {
                // The disk check runs only when DiskSpaceManagement is set; an empty or null value
                // turns disk monitoring off entirely.
                if (!string.IsNullOrEmpty(Settings.DiskSpaceManagement)) {
                    DiskUsageMonitor.GetDiskUsage(Settings.DiskSpaceManagement, Settings.DiskSpaceWarning, Settings.DiskSpaceThreshold);
                }
            };
        }
    }
}
