/*
 * Describes the track now playing, with Duration held as text and the time the player last made
 * contact.
 */
using System;

namespace Torrino.Shared.Models.Web
{
    public class NowPlayingTrack
    {
        public NowPlayingTrack() { }

        public string Artist { get; set; }
        public string ArtworkUrl { get; set; }
        public string Duration { get; set; }
        public DateTime LastPlayerContact { get; set; }
        public string Playlist { get; set; }
        public int SecondsUntilNextTrack { get; set; }
        public string Title { get; set; }

    }
}
