/*
 * Describes a player's connection and licensing data: address, channels, zones, network entries,
 * licence key and status, version, platform, UI type and branding. PlayerConnectionIndex adds a
 * channel name and index, and can be built by copying an existing connection.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Torrino.Shared.Models.Common;
using Torrino.Shared.Models.Drawing;
using Torrino.Shared.Models.Ui;
using Torrino.Shared.Web;

namespace Torrino.Shared.Player
{
    public class PlayerConnection
    {
        public System.String Name { get; set; }

        public System.String Address { get; set; }

        public List<System.String> Channels { get; set; }

        public List<ZoneCore> Zones { get; set; }

        public List<System.String> Network { get; set; }

        public System.Guid LicenceKey { get; set; }

        public System.String AuthCode { get; set; }

        public System.String MacAddress { get; set; }

        public LicenceStatus LicenceKeyStatus { get; set; }

        public System.String Version { get; set; }

        public SupportedPlatforms Platform { get; set; }

        public UserInterfaceType UserInterface { get; set; }

        public Branding Branding { get; set; }
    }

    public class PlayerConnectionIndex : PlayerConnection
    {
        public PlayerConnectionIndex()
        {
        }

        /// <summary>
        /// Copies the source's list references rather than the lists. Platform, UserInterface and
        /// Branding are not copied and keep their defaults.
        /// </summary>
        public PlayerConnectionIndex(PlayerConnection connection, string channelName, int index)
        {
            Name = connection.Name;
            ChannelName = channelName;
            Address = connection.Address;
            Channels = connection.Channels;
            Zones = connection.Zones;
            Network = connection.Network;
            LicenceKey = connection.LicenceKey;
            AuthCode = connection.AuthCode;
            MacAddress = connection.MacAddress;
            LicenceKeyStatus = connection.LicenceKeyStatus;
            Version = connection.Version;
            Index = index;
        }

        [DataMember(Name = "Index", IsRequired = false, Order = 1)]
        public int Index { get; set; }

        [DataMember(Name = "ChannelName", IsRequired = false, Order = 2)]
        public string ChannelName { get; set; }
    }
}
