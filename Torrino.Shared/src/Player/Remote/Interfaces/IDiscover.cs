/*
 * Per-index discover controls: Start, Stop, Clear, Reject of one track by trackIndex, and Logs.
 */
using System.Collections.Generic;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player.Remote.Interfaces
{
    public interface IDiscover
    {
        void Start(int index);
        void Stop(int index);
        void Clear(int index);
        void Reject(int index, int trackIndex);
        List<LogData> Logs(int index);
    }
}
