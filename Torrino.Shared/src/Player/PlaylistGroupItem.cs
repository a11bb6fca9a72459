/*
 * Named group of profile items with a footer and playlist mode. It starts with an empty list and
 * empty strings, not nulls.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Player
{
    public class PlaylistGroupItem
    {
        public PlaylistGroupItem()
        {
            Items = new List<ProfileItem>();
            Name = "";
            Footer = "";
        }

        public string Name { get; set; }

        public string Footer { get; set; }

        public PlaylistType PlaylistMode { get; set; }

        public List<ProfileItem> Items { get; set; }
    }
}
