/*
 * Data contract for one purchase link of a track: the link id, source id, URL and display order,
 * written in Order 1 to 4 with none required.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "TrackPurchaseLink")]
    public class TrackPurchaseLink
    {
        /// <summary>
        /// Defaults for links built in code; deserialized links do not run this constructor, so a
        /// missing PurchaseUrl comes back null rather than empty.
        /// </summary>
        public TrackPurchaseLink()
        {
            TrackPurchaseLinkId = 0;
            TrackPurchaseSourceId = 0;
            PurchaseUrl = string.Empty;
            DisplayOrder = 0;
        }

        public TrackPurchaseLink(long lngTrackPurchaseLinkId, int intTrackPurchaseSourceId, string strPurchaseUrl, int intDisplayOrder)
        {
            TrackPurchaseLinkId = lngTrackPurchaseLinkId;
            TrackPurchaseSourceId = intTrackPurchaseSourceId;
            PurchaseUrl = strPurchaseUrl;
            DisplayOrder = intDisplayOrder;
        }

        [DataMember(Name = "TrackPurchaseLinkId", IsRequired = false, Order = 1)]
        public long TrackPurchaseLinkId { get; set; }

        [DataMember(Name = "TrackPurchaseSourceId", IsRequired = false, Order = 2)]
        public int TrackPurchaseSourceId { get; set; }

        [DataMember(Name = "PurchaseUrl", IsRequired = false, Order = 3)]
        public string PurchaseUrl { get; set; }

        [DataMember(Name = "DisplayOrder", IsRequired = false, Order = 4)]
        public int DisplayOrder { get; set; }
    }
}
