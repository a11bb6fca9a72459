using System;
using Torrino.Shared.Player;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// Fills the text of on-screen objects: {artist}, {title} and {album} from the item playing,
    /// and date and time objects through a .NET date format.
    /// </summary>
    public static class VisualTextFormatting
    {
        public static string FormatTextWithPlayItemDetails(PlayItem item, string text)
        {
            if (item == null) return string.Empty;
            if (string.IsNullOrEmpty(text)) return item.Artist + " - " + item.Title;
            return text.Replace("{artist}", item.Artist).Replace("{title}", item.Title).Replace("{album}", item.Album);
        }

        public static string FormatTextWithDateTime(string text)
        {
            try
            {
                return DateTime.Now.ToString(string.IsNullOrEmpty(text) ? "HH:mm" : text);
            }
            catch (FormatException)
            {
                return text;
            }
        }
    }
}
