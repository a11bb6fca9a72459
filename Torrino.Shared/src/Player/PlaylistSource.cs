/*
 * Playlist sources numbered 1 to 8 with no zero member, marked for data-contract serialization,
 * which writes members by name.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Player
{
    [DataContract]
    public enum PlaylistSource
    {
        [EnumMember] Music=1,
        [EnumMember] Adverts=2,
        [EnumMember] VisualPrimary=3,
        [EnumMember] VisualSecondary=4,
        [EnumMember] Ticker=5,
        [EnumMember] Scenes=6,
        [EnumMember] DeviceStatus=7,
        [EnumMember] Interrupt=8
    }
}
