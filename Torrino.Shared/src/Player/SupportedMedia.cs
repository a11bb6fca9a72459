/*
 * Lists, by category, the lower-case extensions without dots that ParseMediaType matches. Each
 * list is a public static that can be changed, so adding to one changes how files are classified
 * for every caller.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Player
{
    public static class SupportedMedia
    {
        public static List<string> Audio = new List<string> { "mp3", "m4a", "aac", "ts", "flac", "ogg", "wav" };

        public static List<string> Video = new List<string> { "mov", "m4v", "mp4", "flv", "mpg", "avi", "wmv", "mkv", "vob", "webm" };

        /// <summary>
        /// 'mpg' also appears under Video, which ParseMediaType checks first, so it never matches
        /// as an image.
        /// </summary>
        public static List<string> Image = new List<string> { "jpg", "gif", "png", "bmp", "mpg", "webp", "tiff" };

        public static List<string> Rss = new List<string> { "xml", "rss" };

        /// <summary>
        /// These entries are matched as file extensions, e.g. a file named 'page.url'.
        /// </summary>
        public static List<string> Web = new List<string> { "http", "https", "url" };

        public static List<string> Streaming = new List<string> { "isl" };

        public static List<string> NowNext = new List<string> { "ims" };

        public static List<string> Command = new List<string> { "cmd" };

    }
}
