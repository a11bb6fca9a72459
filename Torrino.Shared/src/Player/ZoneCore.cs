using System;

namespace Torrino.Shared.Player
{
    /// <summary>
    /// Per-zone settings. The defaults keep a new zone usable before any settings arrive.
    /// </summary>
    public class ZoneCore
    {
        /// <summary>
        /// Convert.ToDateTime uses the current culture, though this date reads the same day-first
        /// or month-first.
        /// </summary>
        public DateTime LastUpdated { get; set; } = Convert.ToDateTime("01/01/2000");

        public string ZoneImageLocation { get; set; } = "";

        public string ZoneName { get; set; } = "";

        public int ChannelGroupId { get; set; }

        public int ZoneNo { get; set; } = 1;

        public string InteractiveUrl { get; set; } = "";

        public bool HasAudio { get; set; } = false;

        public bool HasVideo { get; set; } = false;

        /// <summary>
        /// This is the most recent settings harvested from the portal API
        /// </summary>
        public long LastDistributionProjectId { get; set; } = 0;

        /// <summary>
        /// if content has been copied down to the player then this will be populated with the id of the content
        /// when syncs are complete this will be updated with lastdistributionprojectid
        /// </summary>
        public long CompletedDistributionProjectId { get; set; } = 0; 

        public int ZoneId { get; set; }
    }
}
