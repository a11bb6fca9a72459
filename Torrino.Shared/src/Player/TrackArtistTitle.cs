/*
 * An artist and title pair marked for DataContract serialisation, with Artist written first and
 * Title second.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Player
{
    [DataContract(Name = "TrackArtistTitle")]
    public class TrackArtistTitle
    {
        /// <summary>
        /// Both fields start as empty strings rather than null.
        /// </summary>
        public TrackArtistTitle()
        {
            Artist = string.Empty;
            Title = string.Empty;
        }

        public TrackArtistTitle(string artist, string title)
        {
            Artist = artist;
            Title = title;
        }

        [DataMember(Name = "Artist", Order = 1)]
        public string Artist { get; set; }

        [DataMember(Name = "Title", Order = 2)]
        public string Title { get; set; }

    }
}
