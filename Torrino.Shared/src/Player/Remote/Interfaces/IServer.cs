/*
 * Server status, sync, logs and settings calls. Only SyncPlaylist takes an index; the rest act
 * without one.
 */
using System.Collections.Generic;
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player.Remote.Interfaces
{
    public interface IServer
    {
        string Status();
        void SyncStatus();
        void SyncPlaylist(int index);
        void SyncPlayLogs();
        void SyncSettings();
        List<LogData> Logs();
        GeneralConfiguration Settings();
    }
}
