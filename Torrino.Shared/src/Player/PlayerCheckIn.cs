/*
 * Bundle exchanged at player check-in: messages, commands, zone playlist snapshots and zone
 * requests, serialized in that order.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Torrino.Shared.Discover;

namespace Torrino.Shared.Player
{
    [DataContract(Name = "PlayerCheckIn")]
    public class PlayerCheckIn
    {
        /// <summary>
        /// Every list starts null rather than empty, so readers must test for null before
        /// iterating.
        /// </summary>
        public PlayerCheckIn()
        {
            Messages = null;
            Commands = null;
            MusicZonePlaylistSnapshots = null;
            MusicZoneRequests = null;
        }

        /// <summary>
        /// Stores the caller's list references, so later changes to those lists show through here.
        /// </summary>
        public PlayerCheckIn(List<PlayerMessage> messages, List<PlayerCommand> commands,
                             List<MusicZonePlaylistSnapshot> musicZonePlaylistSnapshots,
                             List<MusicZoneRequest> musicZoneRequests)
        {
            Messages = messages;
            Commands = commands;
            MusicZonePlaylistSnapshots = musicZonePlaylistSnapshots;
            MusicZoneRequests = musicZoneRequests;
        }

        [DataMember(Name = "Messages", Order = 1)]
        public List<PlayerMessage> Messages { get; set; }

        [DataMember(Name = "Commands", Order = 2)]
        public List<PlayerCommand> Commands { get; set; }

        [DataMember(Name = "MusicZonePlaylistSnapshots", Order = 3)]
        public List<MusicZonePlaylistSnapshot> MusicZonePlaylistSnapshots { get; set; }

        [DataMember(Name = "MusicZoneRequests", Order = 4)]
        public List<MusicZoneRequest> MusicZoneRequests { get; set; }
    }
}
