/*
 * Data contract pairing a genre name with its numeric ID, serialized under the contract name
 * "Style" rather than the class name.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
#pragma warning disable 1591

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "Style")]
    public class DiscoverStyle 
    {
        [DataMember(Name = "Genre", Order = 1)]
        public string Genre { get; set; }

        [DataMember(Name = "GenreId", Order = 2)]
        public int GenreId { get; set; }
    }
}
