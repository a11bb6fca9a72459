/*
 * Lists the delivery states of a distribution project, numbered from Unassigned at 0 to Completed
 * at 11.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Torrino.Shared.Downloader
{
    [DataContract(Name = "DistributionProjectStatus")]
    public enum DistributionProjectStatus
    {
        Unassigned,
        Created,
        Disabled,
        Cancelled,
        Caching,
        Delivering,
        Delivered,
        Delayed,
        Undeliverable,
        Warning,
        Failed,
        Completed
    }
}
