/*
 * Comparer that orders PlayItems by the field selected with the PlaylistSortType.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Player
{
    public class PlayItemSorter : IComparer<PlayItem>, System.Collections.IComparer
    {
        private PlaylistSortType _sortType;

        public PlayItemSorter(PlaylistSortType sort)
        {
            _sortType = sort;
        }

        /// <summary>
        /// Arguments that are not PlayItems become null and therefore compare as equal.
        /// </summary>
        public int Compare(object x, object y)
        {
            return Compare(x as PlayItem, y as PlayItem);
        }

        /// <summary>
        /// A null on either side returns 0, so nulls stay wherever the sort algorithm leaves them.
        /// </summary>
        public int Compare(PlayItem x, PlayItem y)
        {
            if (x is null)
            {
                return 0;
            }

            if (y is null)
            {
                return 0;
            }

            switch (_sortType)
            {
                case PlaylistSortType.Artist:
                    return string.Compare(x.Artist, y.Artist, System.StringComparison.Ordinal);
                case PlaylistSortType.Title:
                    return string.Compare(x.Title, y.Title, System.StringComparison.Ordinal);
                case PlaylistSortType.Era:
                    // Numbers are zero-padded so that an ordinal string compare follows numeric
                    // order while values fit the width. For example, Bpm 95 gives "095", which
                    // sorts before "120". A wider value such as 1000 sorts before 999.
                    return string.Compare(x.Era.ToString("000"), y.Era.ToString("000"),
                        System.StringComparison.Ordinal);
                case PlaylistSortType.Votes:
                    // The arguments are swapped so that higher vote counts come first. BpmDown and
                    // DownloadTime below are descending in the same way.
                    return string.Compare(y.JukeboxVotes.ToString("000"), x.JukeboxVotes.ToString("000"),
                        System.StringComparison.Ordinal);
                case PlaylistSortType.Genre:
                    return string.Compare(x.Genre1, y.Genre1, System.StringComparison.Ordinal);
                case PlaylistSortType.BpmUp:
                    return string.Compare(x.Bpm.ToString("000"), y.Bpm.ToString("000"),
                        System.StringComparison.Ordinal);
                case PlaylistSortType.BpmDown:
                    return string.Compare(y.Bpm.ToString("000"), x.Bpm.ToString("000"),
                        System.StringComparison.Ordinal);
                case PlaylistSortType.DownloadTime:
                    return string.Compare(y.DownloadTime.ToString("00000000"), x.DownloadTime.ToString("00000000"),
                        System.StringComparison.Ordinal);
            }

            // Sort types with no case above leave the order unchanged.
            return 0;
        }

        public PlaylistSortType Sort
        {
            get => _sortType;
            set => _sortType = value;
        }
    }
}
