/*
 * Event data for downloader progress: a message, a progress value, the daemon status, files and
 * bytes remaining, estimated time, speed text and storage used. The constructor sets every member,
 * and each stays settable afterwards.
 */
using System;

namespace Torrino.Shared.Downloader
{
    public class DownloaderEventArgs : EventArgs
    {
        /// <summary>
        /// The major argument becomes Progress, and the int storageUsed is widened into the long
        /// StorageUsed.
        /// </summary>
        public DownloaderEventArgs(string message, int major, DownloadDaemonStatus status, int remaining,
                                   int estimatedtime, int total, long bytesremaining, string speed, int storageUsed)
        {
            Message = message;
            Progress = major;
            Status = status;
            FilesRemaining = remaining;
            TimeRemaining = estimatedtime;
            Total = total;
            BytesRemaining = bytesremaining;
            // A null or empty speed becomes "0kbps", so Speed is never empty right after
            // construction.
            if(string.IsNullOrEmpty(speed))
                Speed = "0kbps";
            else
                Speed = speed;            
            StorageUsed = storageUsed;
        }

        public string Message { get; set; }

        public int Progress { get; set; }

        public DownloadDaemonStatus Status { get; set; }

        public string Speed { get; set; }

        public int TimeRemaining { get; set; }

        public int FilesRemaining { get; set; }

        public int Total { get; set; }

        public long BytesRemaining { get; set; }

        public long StorageUsed { get; set; }

        public override string ToString()
        {
            // Lists every property except StorageUsed, and shows Progress under the label
            // ProgressMajor.
            return string.Format("[DownloaderEventArgs: Message={0}, ProgressMajor={1}, Status={2}, Speed={3}, TimeRemaining={4}, FilesRemaining={5}, Total={6}, BytesRemaining={7}]", Message, Progress, Status, Speed, TimeRemaining, FilesRemaining, Total, BytesRemaining);
        }
    }
}
