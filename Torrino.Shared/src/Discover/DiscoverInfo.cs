/*
 * Describes one discover entry as a data contract, serialized in the fixed order 1 to 8. Only
 * DiscoverId and DiscoverUrl are marked required, so the data contract serializer rejects input
 * that lacks either of them. Every other member may be absent.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace Torrino.Shared.Discover
{
    [DataContract(Name="DiscoverInfo")]
    public class DiscoverInfo
    {
        /// <summary>
        /// Sets the text members to empty and the lists to null, and leaves CompanyId at 0. The
        /// data contract serializer does not run this constructor when it deserializes, so absent
        /// members come back null or zero rather than taking these values.
        /// </summary>
        public DiscoverInfo()
        {
            DiscoverId = 0;
            DiscoverName = string.Empty;
            DiscoverUrl = string.Empty;
            TrackRatingTypeId = TrackRatingType.None;
            AvailableLanguages = null;
            SupportEmailAddress = string.Empty;
            StyleSheets = null;
        }

        /// <summary>
        /// Copies each argument as given, with no null checks. The lists are stored by reference,
        /// so later changes the caller makes to them show through here.
        /// </summary>
        public DiscoverInfo(int discoverId, string discoverName, string discoverUrl, TrackRatingType trackRatingType, List<Language> availableLanguages, string supportEmailAddress, List<string> styleSheets, int companyId)
        {
            DiscoverId = discoverId;
            DiscoverName = discoverName;
            DiscoverUrl = discoverUrl;
            TrackRatingTypeId = trackRatingType;
            AvailableLanguages = availableLanguages;
            SupportEmailAddress = supportEmailAddress;
            StyleSheets = styleSheets;
            CompanyId = companyId;
        }

        [DataMember(Name = "DiscoverId", IsRequired = true, Order = 1)]
        public int DiscoverId { get; set; }

        [DataMember(Name = "DiscoverName", IsRequired = false, Order = 2)]
        public string DiscoverName { get; set; }

        [DataMember(Name = "DiscoverUrl", IsRequired = true, Order = 3)]
        public string DiscoverUrl { get; set; }

        [DataMember(Name = "TrackRatingTypeId", IsRequired = false, Order = 4)]
        public TrackRatingType TrackRatingTypeId { get; set; }

        [DataMember(Name = "AvailableLanguages", IsRequired = false, Order = 5)]
        public List<Language> AvailableLanguages { get; set; }

        [DataMember(Name = "SupportEmailAddress", IsRequired = false, Order = 6)]
        public string SupportEmailAddress { get; set; }

        [DataMember(Name = "StyleSheets", IsRequired = false, Order = 7)]
        public List<string> StyleSheets { get; set; }

        [DataMember(Name = "CompanyId", IsRequired = false, Order = 8)]
        public int CompanyId { get; set; }
    }
}
