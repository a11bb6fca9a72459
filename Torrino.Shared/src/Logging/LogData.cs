using System;

namespace Torrino.Shared.Logging
{
    /// <summary>
    /// One log entry, as the remote log commands return it.
    /// </summary>
    public class LogData
    {
        public DateTime Time { get; set; }
        public int Channel { get; set; }
        public SourceThread Thread { get; set; }
        public LogMode Mode { get; set; }
        public string Message { get; set; }
    }
}
