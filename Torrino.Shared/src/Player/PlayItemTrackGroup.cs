/*
 * Holds a named group of PlayItem entries with a footer; Items starts as an empty list kept in a
 * protected field.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Player
{
    public class PlayItemTrackGroup
    {
        public string Name { get; set; }

        public string Footer { get; set; }

        public List<PlayItem> Items { get => items; set => items = value; }

        protected List<PlayItem> items = new List<PlayItem>();
    }
}
