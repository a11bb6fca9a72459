using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Torrino.Shared.Common;

namespace Torrino.Shared.Player
{
    /// <summary>
    /// One play of the proof-of-play log.
    /// </summary>
    public class PlayLogItem
    {
        public int Seconds { get; set; }
        public PlaylistSource Source { get; set; }
        public string TrackId { get; set; }
    }

    /// <summary>
    /// Proof-of-play log of a zone, one file a day: licence\{ZoneId}\yyyyMMdd.log with a line
    /// "seconds since midnight,source,track id" per play. The licence returns of a channel go to
    /// returns\{channel}\yyyyMMdd.log. A loaded day is posted to the server as JSON.
    /// </summary>
    public class PlayLog
    {
        public const string ExtLogsv1 = ".log";
        private static readonly object FileLock = new object();

        public int ZoneId { get; set; }
        public DateTime Date { get; set; }
        public List<PlayLogItem> PlayLogItems { get; set; } = new List<PlayLogItem>();

        public void ToProofOfPlayback(string applicationPath, int zoneId, PlaylistSource source, string trackId, string secondsSinceMidnight)
        {
            Append(Path.Combine(applicationPath, Folders.DirLicense, zoneId.ToString()),
                   secondsSinceMidnight + "," + (int)source + "," + trackId);
        }

        public void ToLicenseReturn(string applicationPath, int channelIndex, PlaylistSource source, PlayItem request)
        {
            Append(Path.Combine(applicationPath, Folders.DirReturns, channelIndex.ToString()),
                   DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + "," + (int)source + "," +
                   request.TrackId + "," + request.Artist + "," + request.Title);
        }

        /// <summary>
        /// Loads the plays of one day whose source is among playlistSourceTypes (the same substring
        /// test as the writer). False when the file can't be read or holds no such play.
        /// </summary>
        public bool FromFile(string path, string file, int zoneId, DateTime date, string playlistSourceTypes)
        {
            try
            {
                ZoneId = zoneId;
                Date = date;
                PlayLogItems = new List<PlayLogItem>();
                foreach (var line in File.ReadAllLines(Path.Combine(path, file)))
                {
                    var parts = line.Split(',');
                    if (parts.Length < 3 || !int.TryParse(parts[1], out var source)) continue;
                    if (playlistSourceTypes != null && !playlistSourceTypes.Contains(parts[1])) continue;
                    PlayLogItems.Add(new PlayLogItem
                    {
                        Seconds = int.Parse(parts[0], CultureInfo.InvariantCulture),
                        Source = (PlaylistSource)source,
                        TrackId = parts[2]
                    });
                }
                return PlayLogItems.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        private static void Append(string folder, string line)
        {
            lock (FileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ExtLogsv1), line + Environment.NewLine);
            }
        }
    }
}
