using System.Collections.Generic;
using System.Linq;

namespace Torrino.Shared.Logging
{
    /// <summary>
    /// In-memory log history holding at most maxLines entries; the oldest entries drop out first.
    /// </summary>
    public class LogFile
    {
        private readonly Queue<LogData> _lines = new Queue<LogData>();
        private readonly int _maxLines;

        public LogFile(int maxLines)
        {
            _maxLines = maxLines;
        }

        public void Add(LogData data)
        {
            lock (_lines)
            {
                _lines.Enqueue(data);
                while (_lines.Count > _maxLines) _lines.Dequeue();
            }
        }

        /// <summary>
        /// The last entries of a thread, oldest first. SourceThread.System returns every thread;
        /// channel 0 returns every channel, and entries written without a channel belong to all.
        /// </summary>
        public List<LogData> Get(int channel, SourceThread thread, int lines)
        {
            lock (_lines)
            {
                var found = _lines.Where(d => (thread == SourceThread.System || d.Thread == thread) &&
                                              (channel == 0 || d.Channel == 0 || d.Channel == channel)).ToList();
                return found.Skip(System.Math.Max(0, found.Count - lines)).ToList();
            }
        }
    }
}
