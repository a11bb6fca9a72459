/*
 * System status, channel list, reboot and logs, plus file and directory queries that each take a
 * string and return a string.
 */
using System.Collections.Generic;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player.Remote.Interfaces
{
    public interface ISystem
    {
        string Status();
        PlayerConnection Channels();
        void Reboot();
        string File(string file);
        string Directory(string path);
        List<LogData> Logs();
    }
}
