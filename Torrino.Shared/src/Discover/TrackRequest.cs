/*
 * Extends Track with request data: the application source, a channel request id, a rejection
 * message and the user id.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Discover
{
    /// <summary>
    /// The derived members restart at Order 1; DataContractSerializer writes all Track members
    /// first, then these four.
    /// </summary>
    [DataContract(Name = "TrackRequest")]

    public class TrackRequest: Track
    {
        /// <summary>
        /// The implicit Track() call runs first, then these lines overwrite most fields. TrackId
        /// starts at 1 rather than 0, while OrderIndex, GenreId, TempoId and TrackPurchaseLinks
        /// keep Track's defaults of zero and null.
        /// </summary>
        public TrackRequest()
        {
            TrackId = 1;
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
            ApplicationSourceId = ApplicationSource.Unknown;
            ChannelTrackRequestId = 0;
            TrackRejectionMessageId = TrackRejectionMessage.NotApplicable;
            DiscoverUserId = 0;
        }

        /// <summary>
        /// Also relies on the implicit Track() call, so GenreId and TempoId are 0 and
        /// TrackPurchaseLinks is null after construction.
        /// </summary>
        public TrackRequest(long intTrackId, int intReference, string strArtist, string strTitle, string strGenre, int intDuration, string strTempo, int intEra, int intRating, string strArtworkUrl, string strPreviewUrl, int intOrderIndex, ApplicationSource eApplicationSource, int intChannelTrackRequestId, TrackRejectionMessage eTrackRejectionMessageId, int discoverUserId)
        {
            TrackId = intTrackId;
            Reference = intReference;
            Artist = strArtist;
            Title = strTitle;
            Genre = strGenre;
            Duration = intDuration;
            Tempo = strTempo;
            Era = intEra;
            Rating = intRating;
            ArtworkUrl = strArtworkUrl;
            PreviewUrl = strPreviewUrl;
            OrderIndex = intOrderIndex;
            ApplicationSourceId = eApplicationSource;
            ChannelTrackRequestId = intChannelTrackRequestId;
            TrackRejectionMessageId = eTrackRejectionMessageId;
            DiscoverUserId = discoverUserId;
        }

        [DataMember(Name = "ApplicationSourceId", IsRequired = false, Order = 1)]
        public ApplicationSource ApplicationSourceId { get; set; }

        [DataMember(Name = "ChannelTrackRequestId", IsRequired = false, Order = 2)]
        public int ChannelTrackRequestId { get; set; }

        [DataMember(Name = "TrackRejectionMessageId", IsRequired = false, Order = 3)]
        public TrackRejectionMessage TrackRejectionMessageId { get; set; }

        [DataMember(Name = "DiscoverUserId", IsRequired = false, Order = 4)]
        public int DiscoverUserId { get; set; }
    }
}
