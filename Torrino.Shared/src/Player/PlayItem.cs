/*
 * Full playable item: a track, advert or other media entry, built on PlayItemTimed and
 * PlayItemBase and adding download, scheduling, weekday-validity, jukebox and file data. Every
 * constructor runs Init first, so the values it assigns afterwards replace the defaults. The
 * LongFileName overloads resolve where the item's file lives from a media root, a per-channel
 * RAM-disk folder and the server path. ToString, ToPlayBackLog and ToTrackInfo turn the item into
 * a tab-separated record, a log line and a downloader descriptor.
 */
using Torrino.Shared.Player;

namespace Torrino.Shared.Player
{
    public class PlayItem : PlayItemTimed
    {
        public bool FileExits { get; set; } = true;

        public PlayItem(PlayItemType playType)
        {
            Init();
            MediaType = playType;
        }

        /// <summary>
        /// Copies only artist, title and file name, so other base fields keep Init defaults. The
        /// overload taking an index copies more.
        /// </summary>
        public PlayItem(PlayItemBase item)
        {
            Init();
            Artist = item.Artist;
            Title = item.Title;
            FileName = item.FileName;
        }

        public PlayItem(PlayItemBase item, int index)
        {
            Init();
            Index = index;
            Artist = item.Artist;
            Title = item.Title;
            FileName = item.FileName;
            Genre1 = item.Genre1;
            Era = item.Era;
            Bpm = item.Bpm;
            Favorite = item.Favorite;
            Enabled = item.Enabled;
        }

        public PlayItem(string sourceFileName, string extraDataString, PlayItemType itemType)
        {
            Init();
            FileName = sourceFileName;
            ExtraData = extraDataString;
            MediaType = itemType;
        }

        /// <summary>
        /// Also fills the Duration text from the seconds value, for example 185 gives "00:03:05".
        /// The three-string-and-durationS overload below sets only DurationInSeconds.
        /// </summary>
        public PlayItem(string sourceFileName, string extraDataString, int extraDuration, PlayItemType itemType)
        {
           Init();
            FileName = sourceFileName;
            ExtraData = extraDataString;
            DurationInSeconds = extraDuration;
            try
            {
                Duration = System.TimeSpan.FromSeconds(extraDuration).ToString();
            }
            catch
            {
            }
            MediaType = itemType;
        }

        public PlayItem(string sourceFileName, string extraDataString, PlayItemType itemType, int durationS,
            bool parent)
        {
            Init();
            FileName = sourceFileName;
            ExtraData = extraDataString;
            MediaType = itemType;
            DurationInSeconds = durationS;
            IsParent = parent;
        }

        public PlayItem()
        {
            Init();
        }

        public PlayItem(string trackid, string artist, string title)
        {
            Init();
            TrackId = trackid;
            Artist = artist;
            Title = title;
        }

        public string TrackId { get; set; }

        public string Album { get; set; }

        public bool Encryption { get; set; }

        public int Size { get; set; }

        public int DownloadTime { get; set; }

        public System.DateTime DateAquired { get; set; }

        public string Status { get; set; }

        public Shared.Downloader.DownloadFileStatus FileStatus { get; set; }

        public int CrossFade { get; set; }

        public int CueIn { get; set; }

        public int CueOut { get; set; }

        public long FileLength { get; set; }

        public string ServerPath { get; set; }

        public int ScheduleId { get; set; }

        public System.DateTime ValidFrom { get; set; }

        public System.DateTime ValidTo { get; set; }

        public bool Timed { get; set; }

        public bool Played { get; set; }

        public bool ValidMonday { get; set; }

        public bool ValidTuesday { get; set; }

        public bool ValidWednesday { get; set; }
        public bool ValidThursday { get; set; }

        public bool ValidFriday { get; set; }

        public bool ValidSaturday { get; set; }

        public bool ValidSunday { get; set; }

        public string KeyboardInterupt { get; set; }

        public int Volume { get; set; }

        public int Balance { get; set; }

        public int FromProfileId { get; set; }

        public System.DateTime DateTimePlayed { get; set; }

        public int ChannelTrackRequestId { get; set; }

        public int TrackRejectionMessage { get; set; }

        public Shared.Discover.TrackRequestStatus TrackRequestStatusId { get; set; }

        public int JukeboxVotes { get; set; }

        public bool HasArtwork { get; set; }

        public string Md5Sum { get; set; }

        /// <summary>
        /// Defaults shared by every constructor. A Volume of -10000 equals CrossFade.VolumeMute.
        /// DateTimePlayed is parsed with the current culture, and this date reads the same in
        /// month-first and day-first order.
        /// </summary>
        public void Init()
        {
            Volume = -10000;
            DateTimePlayed = System.DateTime.Parse("01/01/1990 00:00:00");
            TrackRequestStatusId = Shared.Discover.TrackRequestStatus.Profiled;
            Favorite = false;
            Enabled = true;
            StyleId = 0;
            JukeboxVotes = 0;
            Genre1 = "";
        }

        /// <summary>
        /// A null ServerPath yields an empty string. When encrypted, the extension from
        /// Security.File.Extension() is appended to the file name. Path.Combine drops earlier
        /// segments if a later one is rooted.
        /// </summary>
        public string LongFileName(string mediaPath, bool encrypted)
        {
            if (ServerPath is null)
            {
                return string.Empty;
            }
            else if (encrypted)
            {
                return System.IO.Path.Combine(mediaPath, ServerPath, FileName + Shared.Common.Security.File.Extension());
            }
            else
                return System.IO.Path.Combine(mediaPath, ServerPath, FileName);
        }

        /// <summary>
        /// Resolution order: a non-empty ExtraData path wins as-is. Next comes a copy under
        /// ramDiskPath/channelIndex/FileName, but only if that file exists. Last comes the server
        /// location, as in the shorter overload. The RAM-disk path never gets the encryption
        /// extension.
        /// </summary>
        public string LongFileName(string mediaPath, string ramDiskPath, int channelIndex, bool encrypted)
        {
            if (!string.IsNullOrEmpty(ExtraData))
            {
                return ExtraData;
            }

            // Check for file localy to support Audio files
            if (!string.IsNullOrEmpty(ramDiskPath))
            {
                var musicFile = System.IO.Path.Combine(ramDiskPath, channelIndex.ToString(), FileName);
                if (System.IO.File.Exists(musicFile)) return System.IO.Path.Combine(ramDiskPath, channelIndex.ToString(), FileName);
            }

            if (ServerPath is null) return string.Empty;

            if (!encrypted)
            {
                return System.IO.Path.Combine(mediaPath, ServerPath, FileName);
            }

            return System.IO.Path.Combine(mediaPath, ServerPath, FileName + Shared.Common.Security.File.Extension());
        }

        /// <summary>
        /// The path is plain concatenation, so mediaPath must already end in a separator. Only CR
        /// and LF are trimmed from both ends of the file's content.
        /// </summary>
        public string Url(string mediaPath)
        {
            string url;
            using (var sr = new System.IO.StreamReader(mediaPath + FileName))
            {
                url = sr.ReadToEnd().Trim('\r', '\n');
            }

            return url;
        }

        public void Print()
        {
            System.Console.WriteLine(TrackId + "\t"
                               + Artist + "\t"
                               + Title);
        }

        /// <summary>
        /// The enum value's name prefixes the line, followed by artist, title, file name and
        /// seconds.
        /// </summary>
        public string ToPlayBackLog(ProfileType parentPlaylist)
        {
            return parentPlaylist + " " + Artist + ", " + Title + ", " + FileName + ", " + DurationInSeconds;
        }

        /// <summary>
        /// Tab-separated fields in a fixed order. The last field, Index, has no trailing tab.
        /// </summary>
        public override string ToString()
        {
            var dataString = TrackId + "\t"
                            + Artist + "\t"
                            + Title + "\t"
                            + Album + "\t"
                            + FileName + "\t"
                            + Enabled + "\t"
                            + Duration + "\t"
                            + DurationInSeconds + "\t"
                            + PlayTimeInSeconds + "\t"
                            + PlayTime24Hrs + "\t"
                            + Encryption + "\t"
                            + HasAudio + "\t"
                            + HasVideo + "\t"
                            + Size + "\t"
                            + Reference + "\t"
                            + Genre1 + "\t"
                            + Era + "\t"
                            + Bpm + "\t"
                            + DateAquired
                            + "\t" + Status + "\t"
                            + Enabled + "\t"
                            + FileStatus + "\t"
                            + PositionInSeconds + "\t"
                            + IsAdvert + "\t";

            dataString = dataString + ScheduleId + "\t"
                        + ValidFrom + "\t"
                        + ValidTo + "\t"
                        + Timed + "\t"
                        + Played + "\t"
                        + ValidMonday + "\t"
                        + ValidTuesday + "\t"
                        + ValidWednesday + "\t"
                        + ValidThursday + "\t"
                        + ValidFriday + "\t"
                        + ValidSaturday + "\t"
                        + ValidSunday + "\t"
                        + Index;
            return dataString;
        }

        /// <summary>
        /// ServerPath and FileName are joined with a forward slash whatever the platform, and
        /// BaseMediaType is always 1 here.
        /// </summary>
        public Shared.Downloader.TrackInfo ToTrackInfo()

        {
            var newProperties = new Shared.Downloader.TrackInfo
                                {
                                    FileName = ServerPath + "/" + FileName,
                                    Length = FileLength,
                                    BaseMediaType = 1,
                                    Md5Sum = Md5Sum,
                                    HasArtwork = HasArtwork,
                                    Artist = Artist,
                                    Title = Title
                                };

            return newProperties;
        }
    }
}
