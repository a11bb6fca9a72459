/*
 * Data contract for one track as it stands in a zone's playlist. It extends Track with scheduling
 * and request state: play time, playback and request status, channel request ID, rejection
 * message, playlist and requesting user, at DataMember orders 13 to 19. MusicZonePlaylistSnapshot
 * carries a list of these, and PlaylistTrackSorter orders them by artist or title. The
 * parameterless constructor overwrites what Track set with fixed placeholders. The long
 * constructor assigns every inherited and declared member from its arguments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
#pragma warning disable 1591

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "DiscoverPlaylistTrack")]
    public class DiscoverPlaylistTrack : Track 
    {
        /// <summary>
        /// Runs Track's constructor first and then replaces its values, so these defaults win.
        /// TrackId starts at 1 while the other numeric IDs start at 0 and Era at 1900.
        /// TrackPurchaseLinks is left null rather than empty, so anything iterating it must check
        /// for null first.
        /// </summary>
        public DiscoverPlaylistTrack() : base()
        {
            // Reset track defaults
            this.TrackId = 1;
            this.Reference = 0;
            this.Artist = string.Empty;
            this.Title = string.Empty;
            this.Genre = string.Empty;
            this.Duration = 0;
            this.Tempo = string.Empty;
            this.Era = 1900;
            this.Rating = 0;
            this.ArtworkUrl = string.Empty;
            this.PreviewUrl = string.Empty;
            this.OrderIndex = 0;

            // Reset track playlist defaults
            this.Playtime = DateTime.SpecifyKind(Convert.ToDateTime("1900-01-01 00:00:00"), DateTimeKind.Utc);
            this.TrackRequestStatusId = TrackRequestStatus.Profiled;
            this.TrackPlaybackStatusId = TrackPlaybackStatus.Now;
            this.ChannelTrackRequestId = 0;
            this.TrackRejectionMessageId = TrackRejectionMessage.NotApplicable;
            this.PlaylistId = 0;
            this.RequestedDiscoverUserId = 0;
            this.GenreId = 0;
            this.TempoId = 0;
            this.TrackPurchaseLinks = null;
        }

        /// <summary>
        /// Takes the playback status before the request status, although they are assigned the
        /// other way round. It implicitly calls Track's parameterless constructor before
        /// overwriting everything. intChannelTrackRequestId is widened from int to the long
        /// property, and intRequestedJukeboxUserId is stored as RequestedDiscoverUserId.
        /// oTrackPurchaseLinks is kept by reference, so the caller and the track share one list.
        /// </summary>
        public DiscoverPlaylistTrack(long intTrackId, int intReference, string strArtist, string strTitle, string strGenre, int intDuration, string strTempo, int intEra, int intRating, string strArtworkUrl, string strPreviewUrl, int intOrderIndex, DateTime dtPlaytime, TrackPlaybackStatus eTrackPlaybackStatus, TrackRequestStatus eTrackRequestStatus, int intChannelTrackRequestId, TrackRejectionMessage eTrackRejectionMessage, int intPlaylistId, int intRequestedJukeboxUserId, int intGenreId, int intTempoId, List<TrackPurchaseLink> oTrackPurchaseLinks)
        {
            this.TrackId = intTrackId;
            this.Reference = intReference;
            this.Artist = strArtist;
            this.Title = strTitle;
            this.Genre = strGenre;
            this.Duration = intDuration;
            this.Tempo = strTempo;
            this.Era = intEra;
            this.Rating = intRating;
            this.ArtworkUrl = strArtworkUrl;
            this.PreviewUrl = strPreviewUrl;
            this.OrderIndex = intOrderIndex;
            this.Playtime = dtPlaytime;
            this.TrackRequestStatusId = eTrackRequestStatus;
            this.TrackPlaybackStatusId = eTrackPlaybackStatus;
            this.ChannelTrackRequestId = intChannelTrackRequestId;
            this.TrackRejectionMessageId = eTrackRejectionMessage;
            this.PlaylistId = intPlaylistId;
            this.RequestedDiscoverUserId = intRequestedJukeboxUserId;
            this.GenreId = intGenreId;
            this.TempoId = intTempoId;
            this.TrackPurchaseLinks = oTrackPurchaseLinks;
        }

        [DataMember(Name = "Playtime", IsRequired = false, Order = 13)]
        public DateTime Playtime { get; set; }

        [DataMember(Name = "TrackPlaybackStatusId", IsRequired = false, Order = 14)]
        public TrackPlaybackStatus TrackPlaybackStatusId { get; set; }

        [DataMember(Name = "TrackRequestStatusId", IsRequired = false, Order = 15)]
        public TrackRequestStatus TrackRequestStatusId { get; set; }

        /// <summary>
        /// Declared long, but both constructors fill it from int sources; only a deserialized
        /// payload can put a value above int range here.
        /// </summary>
        [DataMember(Name = "ChannelTrackRequestId", IsRequired = false, Order = 16)]
        public long ChannelTrackRequestId { get; set; }

        [DataMember(Name = "TrackRejectionMessageId", IsRequired = false, Order = 17)]
        public TrackRejectionMessage TrackRejectionMessageId { get; set; }

        [DataMember(Name = "PlaylistId", IsRequired = false, Order = 18)]
        public int PlaylistId { get; set; }

        [DataMember(Name = "RequestedDiscoverUserId", IsRequired = false, Order = 19)]
        public int RequestedDiscoverUserId { get; set; }
    }
}
