/*
 * Extends ZonePlaylist with scheduling, ordering, shuffle and resume settings for one profile
 * playlist. It can be built empty, copied from a ZonePlaylist with a given playlist type, or
 * loaded from a text file whose non-blank lines become Tracks.
 */
using System;
using System.IO;

namespace Torrino.Shared.Player
{
    public class ProfileItem : ZonePlaylist
    {
        public ProfileItem()
        {
            Init();
        }

        /// <summary>
        /// This constructor skips Init, so Shuffle stays false and PlayOrder and PlaylistFileName
        /// stay null. Tracks refers to the same list object as the source's. PlaylistTypeId takes
        /// the profileTypeId argument, while ProfileTypeId comes from the source.
        /// </summary>
        public ProfileItem(ZonePlaylist zonePlaylist, ProfileType profileTypeId)
        {
            PlaylistId = zonePlaylist.PlaylistId;
            PlaylistName = zonePlaylist.PlaylistName;
            ProfileTypeId = zonePlaylist.ProfileTypeId;
            Tracks = zonePlaylist.Tracks;
            LastSyncDate = zonePlaylist.LastSyncDate;
            PlaylistTypeId = profileTypeId;
            StartTime = zonePlaylist.StartTime;
        }

        /// <summary>
        /// PlaylistFileName joins path and name by plain concatenation, so path must already end
        /// with a separator, e.g. 'lists/' and 'a.m3u' give 'lists/a.m3u'.
        /// </summary>
        public ProfileItem(string path, string name, int index)
        {
            Init();

            PlaylistName = name;
            PlaylistFileName = path + name;
            Index = index;

            // A missing file leaves Tracks empty and TrackCount at 0.
            if (File.Exists(path + name))
            {
                using (var input = new StreamReader(path + name))
                {

                    var tmp = input.ReadToEnd();
                    // Splitting on both '\r' and '\n' with empty entries removed drops blank
                    // lines, so three lines with Windows line endings and a trailing blank line
                    // give a TrackCount of 3.
                    var line = tmp.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    TrackCount = line.GetUpperBound(0) + 1;

                    foreach (var str in line)
                    {
                        // Lines are appended to the Tracks list that the ZonePlaylist initializer
                        // created.
                        Tracks.Add(str);
                    }
                }
            }
        }

        public int Index { get; set; }

        public Guid Id { get; set; }

        public DateTime StartDate { get; set; }

        public bool Shuffle { get; set; }

        public PlaylistBase PlayList { get; set; }

        public string PlaylistFileName { get; set; }

        public bool ValidMonday { get; set; }

        public bool ValidTuesday { get; set; }

        public bool ValidWednesday { get; set; }

        public bool ValidThursday { get; set; }

        public bool ValidFriday { get; set; }

        public bool ValidSaturday { get; set; }

        public bool ValidSunday { get; set; }

        public long SortNumber { get; set; }
        
        public ProfileResumeType ResumeProfile { get; set; }

        public DateTime ResumeProfileTime { get; set; }

        public string PlayOrder { get; set; }

        public int BpmOrder { get; set; }

        public int TrackCount { get; set; }
        
        public bool SyncServer { get; set; }

        public void Init()
        {
            // new Guid() gives the same default value every time, so all items built through Init
            // share one Id until it is set.
            Id = new Guid();

            PlaylistName = "";
            PlaylistFileName = "";
            ResumeProfile = ProfileResumeType.Day;

            PlayOrder = "0";

            // Items made through Init start with Shuffle true, ResumeProfile at Day and PlayOrder
            // "0".
            Shuffle = true;
        }

    }
}
