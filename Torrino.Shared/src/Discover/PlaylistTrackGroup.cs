/*
 * Groups playlist tracks under a name and a footer; the constructor starts with empty strings and
 * an empty list, so Items is not null on a new instance.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Discover
{
    public class PlaylistTrackGroup
    {
        public string Name { get; set; }
        public string Footer { get; set; }

        public List<DiscoverPlaylistTrack> Items { get; set; }

        public PlaylistTrackGroup()
        {
            Name = string.Empty;
            Footer = string.Empty;
            Items = new List<DiscoverPlaylistTrack>();
        }
    }

}
