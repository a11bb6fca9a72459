/*
 * Groups five enums: distribution state, download daemon state, per-file download state, download
 * mode and download phase.
 */
namespace Torrino.Shared.Downloader
{
    /// <summary>
    /// Numbering starts at 1, so a default-initialised value is 0 and matches no member.
    /// </summary>
    public enum DistributionStatus
    {
        Created = 1,
        Updating = 2,
        Completed = 3,
        Failed = 4,
        Disabled = 5,
        Warning = 6
    }

    /// <summary>
    /// Waiting is 0, so a default value reads as Waiting.
    /// </summary>
    public enum DownloadDaemonStatus
    {
        Complete = -2,
        Pause = -1,
        Waiting = 0,
        Downloading = 1
    }

    public enum DownloadFileStatus
    {
        Undetermined,
        InQueue,
        Downloading,
        Complete,
        Error
    }

    public enum DownloadMode
    {
        Normal,
        Stream
    }

    public enum DownloadPhase
    {
        CurrentPlaylist,
        BackCatalog
    }
}
