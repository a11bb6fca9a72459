/*
 * Event payload carrying one PlayItem, optionally with a playlist source or a name and count.
 * Index is set only through its property.
 */
using System;

namespace Torrino.Shared.Player
{
    public class PlayItemEventArgs : EventArgs
    {
        /// <summary>
        /// Wrapping a base item goes through PlayItem(PlayItemBase), which keeps only artist, title
        /// and file name. Passing a PlayItem picks the overload below and keeps every field.
        /// </summary>
        public PlayItemEventArgs(PlayItemBase p)
        {
            Item = new PlayItem(p);
        }

        public PlayItemEventArgs(PlayItem p)
        {
            Item = p;
        }

        public PlayItemEventArgs(PlayItem p, PlaylistSource playlistSource)
        {
            Item = p;
            PlaylistSource = playlistSource;
        }

        public PlayItemEventArgs(PlayItem p, string name, int count)
        {
            Item = p;
            Name = name;
            Count = count;
        }

        public PlayItem Item { get; set; }

        public string Name { get; set; }

        public int Count { get; set; }

        public int Index { get; set; }

        public PlaylistSource PlaylistSource { get; set; }
    }
}
