/*
 * Describes a track as a data contract with fifteen members in Order 1 to 15, including its list
 * of purchase links; TrackRequest derives from it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torrino.Shared.Discover
{
    /// <summary>
    /// KnownType lets a DiscoverPlaylistTrack be serialized wherever a Track is declared, such as
    /// in UserDashboard's track lists.
    /// </summary>
    [DataContract(Name = "Track")]
    [KnownType(typeof(DiscoverPlaylistTrack))]
    public class Track
    {
        /// <summary>
        /// Defaults for tracks built in code are zero ids, empty strings, Era 1900 and a null link
        /// list, so callers must check TrackPurchaseLinks before iterating. Deserialization does
        /// not run this constructor.
        /// </summary>
        public Track()
        {
            TrackId = 0;
            Reference = 0;
            Artist = string.Empty;
            Title = string.Empty;
            Genre = string.Empty;
            Duration = 0;
            Tempo = string.Empty;
            Era = 1900;
            Rating = 0;
            ArtworkUrl = string.Empty;
            PreviewUrl = string.Empty;
            OrderIndex = 0;
            GenreId = 0;
            TempoId = 0;
            TrackPurchaseLinks = null;
        }

        /// <summary>
        /// Stores the given link list reference itself, so later changes to that list show through
        /// TrackPurchaseLinks.
        /// </summary>
        public Track(long trackId, int reference, string artist, string title, string genre, int duration, string tempo, int era, int rating, string artworkUrl, string previewUrl, int orderIndex, int genreId, int tempoId, List<TrackPurchaseLink> trackPurchaseLinks)
        {
            TrackId = trackId;
            Reference = reference;
            Artist = artist;
            Title = title;
            Genre = genre;
            Duration = duration;
            Tempo = tempo;
            Era = era;
            Rating = rating;
            ArtworkUrl = artworkUrl;
            PreviewUrl = previewUrl;
            OrderIndex = orderIndex;
            GenreId = genreId;
            TempoId = tempoId;
            TrackPurchaseLinks = trackPurchaseLinks;
        }

        [DataMember(Name = "TrackId", Order = 1)]
        public long TrackId { get; set; }

        [DataMember(Name = "Reference", Order = 2)]
        public int Reference { get; set; }

        [DataMember(Name = "Artist", Order = 3)]
        public string Artist { get; set; }

        [DataMember(Name = "Title", Order = 4)]
        public string Title { get; set; }

        [DataMember(Name = "Genre", Order = 5)]
        public string Genre { get; set; }

        [DataMember(Name = "Duration", Order = 6)]
        public int Duration { get; set; }

        [DataMember(Name = "Tempo", Order = 7)]
        public string Tempo { get; set; }

        [DataMember(Name = "Era", Order = 8)]
        public int Era { get; set; }

        [DataMember(Name = "Rating", Order = 9)]
        public int Rating { get; set; }

        [DataMember(Name = "ArtworkUrl", Order = 10)]
        public string ArtworkUrl { get; set; }

        [DataMember(Name = "PreviewUrl", Order = 11)]
        public string PreviewUrl { get; set; }

        [DataMember(Name = "OrderIndex", Order = 12)]
        public int OrderIndex { get; set; }

        [DataMember(Name = "GenreId", Order = 13)]
        public int GenreId { get; set; }

        [DataMember(Name = "TempoId", Order = 14)]
        public int TempoId { get; set; }

        /// <summary>
        /// EmitDefaultValue is left at true, so a null list is still written, as a nil element.
        /// </summary>
        [DataMember(Name = "TrackPurchaseLinks", Order = 15)]
        public List<TrackPurchaseLink> TrackPurchaseLinks { get; set; }

    }
}
