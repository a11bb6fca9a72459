/*
 * Data contract for one user's rating of one track, carrying a five-star value, a like/dislike
 * flag, the rating type and the application source, in Order 1 to 6 with none required.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "TrackRating")]

    public class TrackRating
    {
        /// <summary>
        /// Defaults are ApplicationSource.Unknown and TrackRatingType.None, with zero ids and a
        /// false flag. As with the other contracts here, deserialization skips this constructor, so
        /// the enums come back at their zero values when absent.
        /// </summary>
        public TrackRating()
        {
            TrackId = 0;
            ApplicationSourceId = ApplicationSource.Unknown;
            TrackRatingTypeId = TrackRatingType.None;
            FiveStarRatingValue = 0;
            LikeDislike = false;
            DiscoverUserId = 0;
        }

        /// <summary>
        /// Stores each argument as given; the trackRatingType argument goes into TrackRatingTypeId.
        /// </summary>
        public TrackRating(long trackId, ApplicationSource applicationSourceId,
            TrackRatingType trackRatingType, int fiveStarRatingValue, bool likeDislike, int discoverUserId)
        {
            TrackId = trackId;
            ApplicationSourceId = applicationSourceId;
            TrackRatingTypeId = trackRatingType;
            FiveStarRatingValue = fiveStarRatingValue;
            LikeDislike = likeDislike;
            DiscoverUserId = discoverUserId;
        }

        [DataMember(Name = "TrackId", IsRequired = false, Order = 1)]
        public long TrackId { get; set; }

        [DataMember(Name = "ApplicationSourceId", IsRequired = false, Order = 2)]
        public ApplicationSource ApplicationSourceId { get; set; }

        [DataMember(Name = "TrackRatingTypeId", IsRequired = false, Order = 3)]
        public TrackRatingType TrackRatingTypeId { get; set; }

        [DataMember(Name = "FiveStarRatingValue", IsRequired = false, Order = 4)]
        public int FiveStarRatingValue { get; set; }

        [DataMember(Name = "LikeDislike", IsRequired = false, Order = 5)]
        public bool LikeDislike { get; set; }

        [DataMember(Name = "DiscoverUserId", IsRequired = false, Order = 6)]
        public int DiscoverUserId { get; set; }
    }
}
