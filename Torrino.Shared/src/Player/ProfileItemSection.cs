/*
 * A named section holding rows of ProfileItemGroup, tagged with a playlist mode; it starts with an
 * empty name, an empty footer and an empty list.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Player
{
    public class ProfileItemSection
    {
        public ProfileItemSection()
        {
            Name = "";
            Footer = "";
            Items = new List<ProfileItemGroup>();
        }

        public List<ProfileItemGroup> Items { get; set; }

        public string Name { get; set; }

        public string Footer { get; set; }

        public PlaylistType PlaylistMode { get; set; }

    }
}
