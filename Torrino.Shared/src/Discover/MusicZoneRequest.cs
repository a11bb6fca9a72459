/*
 * Data contract pairing a music zone with a list of TrackRequest entries, limits on next and
 * previous tracks, a snapshot poll interval and an error code. As in the snapshot class, the full
 * constructor rebuilds the zone as a new MusicZone from the caller's values but stores the track
 * list by reference.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
#pragma warning disable 1591

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "MusicZoneRequest")]
    public class MusicZoneRequest 
    {
        private const int DefaultStatusPollInterval = 5;
        
        /// <summary>
        /// Unlike MusicZonePlaylistSnapshot's parameterless constructor, this sets ErrorCodeId
        /// explicitly to NotApplicable. It also leaves RequestedTracks null rather than empty, so
        /// readers must null-check it. Both track limits start at 0.
        /// </summary>
        public MusicZoneRequest()
        {
            this.RequestMusicZone = new MusicZone();
            this.RequestedTracks = null;
            this.ZoneSnapshotPollInterval = MusicZoneRequest.DefaultStatusPollInterval;
            this.ErrorCodeId = ErrorCode.NotApplicable;
            this.MaxNumberOfNextTracks = 0;
            this.MaxNumberOfPreviousTracks = 0;
        }

        /// <summary>
        /// The zoneStatusPollInterval argument is stored in ZoneSnapshotPollInterval. A null
        /// oMusicZone throws NullReferenceException while the zone is being copied.
        /// </summary>
        public MusicZoneRequest(MusicZone oMusicZone, List<TrackRequest> requestedTrackList, int zoneStatusPollInterval, ErrorCode errorCode, int maxNumberOfNextTracks, int maxNumberOfPreviousTracks)
        {
            this.RequestMusicZone = new MusicZone(oMusicZone.DiscoverZoneId, oMusicZone.PropertyId, oMusicZone.ZoneId, oMusicZone.ZoneNo, oMusicZone.ZoneName, oMusicZone.ZoneImageUrl, oMusicZone.ZoneInteractivityLevelId, oMusicZone.ZoneTypeId, oMusicZone.ZoneTypeName, oMusicZone.TrackArtworkDisplayTypeId);
            this.RequestedTracks = requestedTrackList;
            this.ZoneSnapshotPollInterval = zoneStatusPollInterval;
            this.ErrorCodeId = errorCode;
            this.MaxNumberOfNextTracks = maxNumberOfNextTracks;
            this.MaxNumberOfPreviousTracks = maxNumberOfPreviousTracks;
        }

        [DataMember(Name = "ZoneSnapshotPollInterval", IsRequired = false, Order = 1)]
        public int ZoneSnapshotPollInterval { get; set; }

        [DataMember(Name = "ErrorCodeId", IsRequired = false, Order = 2)]
        public ErrorCode ErrorCodeId { get; set; }

        [DataMember(Name = "MaxNumberOfNextTracks", IsRequired = false, Order = 3)]
        public int MaxNumberOfNextTracks { get; set; }

        [DataMember(Name = "MaxNumberOfPreviousTracks", IsRequired = false, Order = 4)]
        public int MaxNumberOfPreviousTracks { get; set; }

        [DataMember(Name = "RequestMusicZone", IsRequired = false, Order = 5)]
        public MusicZone RequestMusicZone { get; set; }

        [DataMember(Name = "RequestedTracks", IsRequired = false, Order = 6)]
        public List<TrackRequest> RequestedTracks { get; set; }
    }
}
