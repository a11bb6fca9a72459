/*
 * Describes a schedule entry: start and end as text, one flag for each weekday, a shuffle flag and
 * an integer Playlist list, which stays null until it is set.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Player
{
    public class Schedule
    {
        public string End { get; set; }

        public bool Fri { get; set; }

        public int Id { get; set; }

        public bool Mon { get; set; }

        public List<int> Playlist { get; set; }

        public bool Sat { get; set; }

        public bool ShufflePlaylist { get; set; }

        public string Start { get; set; }

        public bool Sun { get; set; }

        public bool Thu { get; set; }

        public bool Tue { get; set; }

        public bool Wed { get; set; }

    }
}
