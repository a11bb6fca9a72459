/*
 * Download status, restart, logs and settings; unlike IChannel, none of these takes an index.
 */
using System.Collections.Generic;
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player.Remote.Interfaces
{
    public interface IDownloads
    {
        string Status();
        void Restart();
        List<LogData> Logs();
        DownloadConfiguration Settings();
    }
}
