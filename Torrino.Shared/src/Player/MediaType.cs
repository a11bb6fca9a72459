/*
 * Media kinds numbered 1 to 9, with no zero member. The enum is marked for data-contract
 * serialization, which writes members by name, so renaming a member changes the serialized output.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Player
{
    [DataContract(Name = "MediaType")]
    public enum MediaType
    {
        [EnumMember] Music = 1,
        [EnumMember] Advert = 2,
        [EnumMember] Visual = 3,
        [EnumMember] Scene = 4,
        [EnumMember] Image = 5,
        [EnumMember] TrackPlayingInfo = 6,
        [EnumMember] WebsiteUrl = 7,
        [EnumMember] UserCanvas = 8,
        [EnumMember] App = 9
    }
}
