/*
 * A named row of ProfileItem entries with a footer; both constructors start Items as an empty
 * list, and the parameterless one uses an empty name and footer.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Player
{
    public class ProfileItemGroup
    {
        public ProfileItemGroup()
        {
            Name = "";
            Footer = "";
            Items = new List<ProfileItem>();
        }

        public ProfileItemGroup(string name, string footer)
        {
            Name = name;
            Footer = footer;
            Items = new List<ProfileItem>();
        }

        public List<ProfileItem> Items { get; set; }

        public string Name { get; set; }

        public string Footer { get; set; }

    }
}
