/*
 * Data contract bundling a music zone, its playlist and that playlist's tracks with a poll
 * interval and an error code. The full constructor copies the zone and the playlist into new
 * objects field by field, detaching them from the caller's instances. The caller's track list,
 * however, is kept as the same reference, so later changes to it show up in the snapshot.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

#pragma warning disable 1591

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "MusicZonePlaylistSnapshot")]
    public class MusicZonePlaylistSnapshot
    {
        private const int DefaultStatusPollInterval = 5;
        
        /// <summary>
        /// Sets no ErrorCodeId, so it stays at the ErrorCode enum's zero value; the track list
        /// starts empty rather than null.
        /// </summary>
        public MusicZonePlaylistSnapshot()
        {
            this.SnapshotMusicZone = new MusicZone();
            this.SnapshotPlaylist = new DiscoverPlaylist();
            this.SnapshotTracks = new List<DiscoverPlaylistTrack>();
            ZoneStatusPollInterval = MusicZonePlaylistSnapshot.DefaultStatusPollInterval;
        }

        /// <summary>
        /// A null oMusicZone or oPlaylist throws NullReferenceException on the first member read. A
        /// null snapshotTrackList is stored as null, unlike the empty list from the parameterless
        /// constructor.
        /// </summary>
        public MusicZonePlaylistSnapshot(MusicZone oMusicZone, DiscoverPlaylist oPlaylist, List<DiscoverPlaylistTrack> snapshotTrackList, int intZoneStatusPollInterval, ErrorCode eErrorCode)
        {
            this.SnapshotMusicZone = new MusicZone(oMusicZone.DiscoverZoneId, oMusicZone.PropertyId, oMusicZone.ZoneId, oMusicZone.ZoneNo, oMusicZone.ZoneName, oMusicZone.ZoneImageUrl, oMusicZone.ZoneInteractivityLevelId, oMusicZone.ZoneTypeId, oMusicZone.ZoneTypeName, oMusicZone.TrackArtworkDisplayTypeId);
            this.SnapshotPlaylist = new DiscoverPlaylist(oPlaylist.PlaylistId, oPlaylist.PlaylistName, oPlaylist.ProfileTypeId, oPlaylist.PlaylistImageUrl, oPlaylist.ExpiryDateTime, oPlaylist.EnablePlaylistSearchFilters, oPlaylist.EnablePlaylistSearchSorting, oPlaylist.TrackArtworkDisplayTypeId);
            this.SnapshotTracks = snapshotTrackList;
            this.ZoneStatusPollInterval = intZoneStatusPollInterval;
            this.ErrorCodeId = eErrorCode;
        }

        [DataMember(Name = "ZoneStatusPollInterval", IsRequired = false, Order = 1)]
        public int ZoneStatusPollInterval { get; set; }

        [DataMember(Name = "ErrorCodeId", IsRequired = false, Order = 2)]
        public ErrorCode ErrorCodeId { get; set; }

        [DataMember(Name = "SnapshotMusicZone", IsRequired = false, Order = 3)]
        public MusicZone SnapshotMusicZone { get; set; }

        [DataMember(Name = "SnapshotPlaylist", IsRequired = false, Order = 4)]
        public DiscoverPlaylist SnapshotPlaylist { get; set; }

        [DataMember(Name = "SnapshotTracks", IsRequired = false, Order = 5)]
        public List<DiscoverPlaylistTrack> SnapshotTracks { get; set; }
    }
}
