/*
 * Comparer that orders playlist tracks by artist or by title, chosen through the settable Sort
 * property, for List.Sort and other IComparer consumers.
 */
using System;
using System.Collections.Generic;


namespace Torrino.Shared.Discover
{
    public class PlaylistTrackSorter : IComparer<DiscoverPlaylistTrack>
    {
        public enum SortType
        {
            ArtistAz,
            TitleAz
        }

        public PlaylistTrackSorter(PlaylistTrackSorter.SortType sort)
        {
            Sort = sort;
        }

        public int Compare(DiscoverPlaylistTrack x, DiscoverPlaylistTrack y)
        {
            // When either track is null the pair is reported as equal, not placed first or last.
            if (x == null) return 0;
            if (y == null) return 0;

            switch (Sort)
            {
                case SortType.ArtistAz:
                    // Ordinal compares UTF-16 code units, so case matters: "Zed" (Z is 0x5A) sorts
                    // before "abba" (a is 0x61).
                    return string.Compare(x.Artist, y.Artist, StringComparison.Ordinal);
                case SortType.TitleAz:
                    return string.Compare(x.Title, y.Title, StringComparison.Ordinal);
                default:
                    return 0;
            }
        }

        public SortType Sort { get; set; }
    }
}
