/*
 * Data contract for a playlist's descriptive and display settings, carried alongside a music zone
 * in MusicZonePlaylistSnapshot. The parameterless constructor gives every member a placeholder so
 * a fresh object has no null strings. The second constructor takes all eight values in member
 * order, and the snapshot's constructor uses it to copy a playlist field by field. The Order
 * values keep the serialized member sequence the same as the declaration order.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
#pragma warning disable 1591

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "DiscoverPlaylist")]
    public class DiscoverPlaylist 
    {
        /// <summary>
        /// Placeholders are ID 0, empty name and image URL, NotApplicable enums and false flags. A
        /// serializer that creates objects without running constructors, as DataContractSerializer
        /// does, will not apply them.
        /// </summary>
        public DiscoverPlaylist()
        {
            this.PlaylistId = 0;
            this.PlaylistName = string.Empty;
            this.ProfileTypeId = ProfileType.NotApplicable;
            this.PlaylistImageUrl = string.Empty;
            // SpecifyKind only labels the parsed 1900-01-01 midnight as UTC and does not shift it,
            // so the sentinel is not read as local time and moved by the machine's offset when
            // serialized or compared.
            this.ExpiryDateTime = DateTime.SpecifyKind(Convert.ToDateTime("1900-01-01"), DateTimeKind.Utc);
            this.EnablePlaylistSearchFilters = false;
            this.EnablePlaylistSearchSorting = false;
            this.TrackArtworkDisplayTypeId = ArtworkDisplayType.NotApplicable;
        }

        public DiscoverPlaylist(int intPlaylistId, string strPlaylistName, ProfileType eProfileTypeId, string strPlaylistImageUrl, DateTime dtExpiryDateTime, bool blnEnablePlaylistSearchFilters, bool blnEnablePlaylistSearchSorting, ArtworkDisplayType eTrackArtworkDisplayTypeId)
        {
            this.PlaylistId = intPlaylistId;
            this.PlaylistName = strPlaylistName;
            this.ProfileTypeId = eProfileTypeId;
            this.PlaylistImageUrl = strPlaylistImageUrl;
            this.ExpiryDateTime = dtExpiryDateTime;
            this.EnablePlaylistSearchFilters = blnEnablePlaylistSearchFilters;
            this.EnablePlaylistSearchSorting = blnEnablePlaylistSearchSorting;
            this.TrackArtworkDisplayTypeId = eTrackArtworkDisplayTypeId;
        }

        [DataMember(Name = "PlaylistId", IsRequired = false, Order = 1)]
        public int PlaylistId { get; set; }

        [DataMember(Name = "PlaylistName", IsRequired = false, Order = 2)]
        public string PlaylistName { get; set; }

        [DataMember(Name = "ProfileTypeId", IsRequired = false, Order = 3)]
        public ProfileType ProfileTypeId { get; set; }

        [DataMember(Name = "PlaylistImageUrl", IsRequired = false, Order = 4)]
        public string PlaylistImageUrl { get; set; }

        [DataMember(Name = "ExpiryDateTime", IsRequired = false, Order = 5)]
        public DateTime ExpiryDateTime { get; set; }

        [DataMember(Name = "EnablePlaylistSearchFilters", IsRequired = false, Order = 6)]
        public bool EnablePlaylistSearchFilters { get; set; }

        [DataMember(Name = "EnablePlaylistSearchSorting", IsRequired = false, Order = 7)]
        public bool EnablePlaylistSearchSorting { get; set; }

        [DataMember(Name = "TrackArtworkDisplayTypeId", IsRequired = false, Order = 8)]
        public ArtworkDisplayType TrackArtworkDisplayTypeId { get; set; }
    }
}
