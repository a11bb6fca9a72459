/*
 * Data contract identifying one music zone by its IDs, number, name, image, interactivity level,
 * type and track artwork display type. MusicZoneRequest and MusicZonePlaylistSnapshot both copy
 * zones through the ten-argument constructor. A new member therefore has to be added to that
 * constructor and to both copy sites, or those copies will drop it.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
#pragma warning disable 1591

namespace Torrino.Shared.Discover
{
    /// <summary>
    /// The serialized contract name is "Musiczone", spelled differently from the class name;
    /// renaming the class does not change it.
    /// </summary>
    [DataContract(Name = "Musiczone")]
    public class MusicZone 
    {
        /// <summary>
        /// ZoneNo and TrackArtworkDisplayTypeId both start at 1 while the IDs start at 0, so a new
        /// zone already reports zone number 1 before any ID is assigned.
        /// </summary>
        public MusicZone()
        {
            // Set defaults
            this.DiscoverZoneId = 0;
            this.PropertyId = 0;
            this.ZoneId = 0;
            this.ZoneNo = 1;
            this.ZoneName = string.Empty;
            this.ZoneImageUrl = string.Empty;
            this.ZoneInteractivityLevelId = ZoneInteractivityLevel.NotApplicable;
            this.ZoneTypeId = 0;
            this.ZoneTypeName = string.Empty;
            this.TrackArtworkDisplayTypeId = 1;
        }

        public MusicZone(int intDiscoverZoneId, int intPropertyId, int intZoneId, int intZoneNo, string strZoneName, string strZoneImageUrl, ZoneInteractivityLevel eZoneInteractivityLevel, int intZoneTypeId, string strZoneTypeName, int intTrackArtworkDisplayTypeId)
        {
            this.DiscoverZoneId = intDiscoverZoneId;
            this.PropertyId = intPropertyId;
            this.ZoneId = intZoneId;
            this.ZoneNo = intZoneNo;
            this.ZoneName = strZoneName;
            this.ZoneImageUrl = strZoneImageUrl;
            this.ZoneInteractivityLevelId = eZoneInteractivityLevel;
            this.ZoneTypeId = intZoneTypeId;
            this.ZoneTypeName = strZoneTypeName;
            this.TrackArtworkDisplayTypeId = intTrackArtworkDisplayTypeId;
        }

        [DataMember(Name = "DiscoverZoneId", IsRequired = false, Order = 1)]
        public int DiscoverZoneId { get; set; }

        [DataMember(Name = "PropertyId", IsRequired = false, Order = 2)]
        public int PropertyId { get; set; }

        [DataMember(Name = "ZoneId", IsRequired = false, Order = 3)]
        public int ZoneId { get; set; }

        [DataMember(Name = "ZoneNo", IsRequired = false, Order = 4)]
        public int ZoneNo { get; set; }

        [DataMember(Name = "ZoneName", IsRequired = false, Order = 5)]
        public string ZoneName { get; set; }

        [DataMember(Name = "ZoneImageUrl", IsRequired = false, Order = 6)]
        public string ZoneImageUrl { get; set; }

        [DataMember(Name = "ZoneInteractivityLevelId", IsRequired = false, Order = 7)]
        public ZoneInteractivityLevel ZoneInteractivityLevelId { get; set; }

        [DataMember(Name = "ZoneTypeId", IsRequired = false, Order = 8)]
        public int ZoneTypeId { get; set; }

        [DataMember(Name = "ZoneTypeName", IsRequired = false, Order = 9)]
        public string ZoneTypeName { get; set; }

        /// <summary>
        /// Held as a plain int here, whereas DiscoverPlaylist holds its TrackArtworkDisplayTypeId
        /// as the ArtworkDisplayType enum; moving a value between the two needs an explicit cast.
        /// </summary>
        [DataMember(Name = "TrackArtworkDisplayTypeId", IsRequired = false, Order = 10)]
        public int TrackArtworkDisplayTypeId { get; set; }
    }
}
