using System;
using System.Collections.Generic;
using System.IO;

namespace Torrino.Shared.Logging
{
    /// <summary>
    /// Central logger: filters on LogLevel, keeps the history that the remote log commands return,
    /// raises LogChangedEvent and appends each entry to the extra log file. Playback entries of a
    /// zone go to their own daily file under ExtraLoggingPath\{zone}.
    /// </summary>
    public static class LogWriter
    {
        private static readonly object FileLock = new object();
        private static int _logFileCount = 1;

        public static int LogLevel { get; set; } = (int)LogMode.Information;
        public static bool Enabled { get; set; } = true;
        public static string ExtraLoggingPath { get; set; }
        public static string ExtraLoggingFile { get; set; }
        public static int ExtraLoggingMaxLength { get; set; } = 1048544;
        public static LogFile PlayerLogs { get; set; } = new LogFile(1000);

        public static event EventHandler<LogEventArgs> LogChangedEvent;

        /// <summary>
        /// Sets how many full log files are kept when the extra log file passes ExtraLoggingMaxLength.
        /// </summary>
        public static void Init(int logFileCount)
        {
            _logFileCount = Math.Max(1, logFileCount);
        }

        public static void WriteLine(string message, LogMode mode, SourceThread thread)
        {
            WriteLine(0, message, mode, thread);
        }

        public static void WriteLine(int channelIndex, string message, LogMode mode, SourceThread thread)
        {
            if (!Enabled || (int)mode > LogLevel) return;
            var data = new LogData { Time = DateTime.Now, Channel = channelIndex, Thread = thread, Mode = mode, Message = message };
            PlayerLogs?.Add(data);
            WriteFile(data);
            try
            {
                LogChangedEvent?.Invoke(null, new LogEventArgs { Name = thread, Mode = mode, Message = message });
            }
            catch
            {
                // A failing subscriber must not stop the caller.
            }
        }

        public static List<LogData> GetMessages(int channel, SourceThread thread, int lines)
        {
            return PlayerLogs?.Get(channel, thread, lines) ?? new List<LogData>();
        }

        private static void WriteFile(LogData data)
        {
            try
            {
                var file = ExtraLoggingFile;
                if (string.IsNullOrEmpty(file))
                {
                    if (string.IsNullOrEmpty(ExtraLoggingPath)) return;
                    var folder = data.Thread == SourceThread.Playback && data.Channel > 0
                        ? Path.Combine(ExtraLoggingPath, data.Channel.ToString())
                        : ExtraLoggingPath;
                    file = Path.Combine(folder, data.Time.ToString("yyyyMMdd") + ".log");
                }

                lock (FileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                    if (File.Exists(file) && new FileInfo(file).Length > ExtraLoggingMaxLength) Rotate(file);
                    File.AppendAllText(file, data.Time.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + data.Mode + "\t" +
                                             data.Thread + "\t" + data.Channel + "\t" + data.Message + Environment.NewLine);
                }
            }
            catch
            {
                // Logging never throws into the caller.
            }
        }

        private static void Rotate(string file)
        {
            File.Delete(file + "." + _logFileCount);
            for (var i = _logFileCount - 1; i >= 1; i--)
            {
                if (File.Exists(file + "." + i)) File.Move(file + "." + i, file + "." + (i + 1));
            }
            File.Move(file, file + ".1");
        }
    }
}
