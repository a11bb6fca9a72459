/*
 * Groups dialog menu entries under a title name and a footer; the constructor sets the item list
 * and both strings, so none of them start null.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Models.Ui
{
    public class DialogGroupMenuItem
    {
        public DialogGroupMenuItem()
        {
            Items = new List<DialogMenuItem>();
            Name = "";
            Footer = "";
        }

        public string Name { get; set; } = ""; // Playlist Group Name for title
        public string Footer { get; set; } = "";
        public List<DialogMenuItem> Items { get; set; }  // Dialog Menu Item
    }
}
