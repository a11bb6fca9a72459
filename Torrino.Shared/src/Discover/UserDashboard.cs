/*
 * Bundles a user's visited properties, requested tracks and rated tracks as a data contract with
 * three optional members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "UserDashboard")]

    public class UserDashboard
    {
        /// <summary>
        /// The lists start null rather than empty, so callers must check them before iterating; the
        /// full constructor stores the given list references as they are.
        /// </summary>
        public UserDashboard()
        {
            PropertiesVisited = null;
            RequestedTracks = null;
            RatedTracks = null;
        }

        public UserDashboard(List<Property> listPropertiesVisited, List<Track> listRequestedTracks,
            List<Track> listRatedTracks)
        {
            PropertiesVisited = listPropertiesVisited;
            RequestedTracks = listRequestedTracks;
            RatedTracks = listRatedTracks;
        }

        [DataMember(Name = "PropertiesVisited", IsRequired = false, Order = 1)]
        public List<Property> PropertiesVisited { get; set; }

        [DataMember(Name = "RequestedTracks", IsRequired = false, Order = 2)]
        public List<Track> RequestedTracks { get; set; }

        [DataMember(Name = "RatedTracks", IsRequired = false, Order = 3)]
        public List<Track> RatedTracks { get; set; }

    }
}
