/*
 * Base playlist record for a zone. It holds the name, ids, profile and playlist types, last sync
 * time, start and end times, duration, a deletion flag and the track list. BaseItem copies these
 * values into a plain ZonePlaylist.
 */
using System;
using System.Collections.Generic;
using Torrino.Shared.Discover;

namespace Torrino.Shared.Player
{
    public class ZonePlaylist
    {
        public Discover.ProfileType ProfileTypeId { get; set; } = Discover.ProfileType.NotApplicable;

        public string PlaylistName { get; set; } = "";

        /// <summary>
        /// LastSyncDate defaults to the UTC time at which the object is created.
        /// </summary>
        public DateTime LastSyncDate { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Tracks starts as an empty list, so callers can add to it without creating one.
        /// </summary>
        public List<string> Tracks { get; set; } = new List<string>();

        public int PlaylistId { get; set; }

        public ProfileType PlaylistTypeId { get; set; }

        public int ProfileId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int DurationInSeconds { get; set; }

        public bool Deleted { get; set; }

        /// <summary>
        /// Returns a plain ZonePlaylist with the same values, so a ProfileItem can be reduced to
        /// its base data. The new object refers to the same Tracks list, so changes to the tracks
        /// show in both.
        /// </summary>
        public ZonePlaylist BaseItem()
        {
            return new ZonePlaylist
            {
                PlaylistId = PlaylistId,
                PlaylistTypeId = PlaylistTypeId,
                ProfileTypeId = ProfileTypeId,
                PlaylistName = PlaylistName,
                LastSyncDate = LastSyncDate,
                Tracks = Tracks,
                ProfileId = ProfileId,
                StartTime = StartTime,
                EndTime = EndTime,
                DurationInSeconds = DurationInSeconds,
                Deleted = Deleted
            };
        }


    }
}
