using System;

namespace Torrino.Shared.Logging
{
    /// <summary>
    /// Raised by LogWriter for every entry that passes the log level.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        public SourceThread Name { get; set; }
        public LogMode Mode { get; set; }
        public string Message { get; set; }
    }
}
