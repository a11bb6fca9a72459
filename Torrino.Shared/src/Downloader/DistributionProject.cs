/*
 * Data contract carrying a distribution project's id, status and message, serialized in order 1 to
 * 3, with no member marked required.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Downloader
{
    [DataContract(Name="DistributionProject")]
    public class DistributionProject
    {
        /// <summary>
        /// Defaults are id 0, status Unassigned and an empty message. Deserialization does not call
        /// this constructor.
        /// </summary>
        public DistributionProject()
        {
            DistributionProjectId = 0;
            DistributionProjectStatus = DistributionProjectStatus.Unassigned;
            Message = string.Empty;
        }

        /// <summary>
        /// Stores the arguments unchecked, so message may be null.
        /// </summary>
        public DistributionProject(long distributionProjectId, DistributionProjectStatus distributionProjectStatus, string message)
        {
            DistributionProjectId = distributionProjectId;
            DistributionProjectStatus = distributionProjectStatus;
            Message = message;
        }

        [DataMember(Name = "DistributionProjectId", Order = 1)]
        public long DistributionProjectId { get; set; }

        [DataMember(Name="DistributionProjectStatus", Order=2)]
        public DistributionProjectStatus DistributionProjectStatus { get; set; }

        [DataMember(Name="Message", Order=3)]
        public string Message { get; set; }
    }
}
