/*
 * One named string setting for a channel, with empty strings by default.
 */
namespace Torrino.Shared.Player
{
    public class PlayerSettingCore
    {
        public int ChannelNo { get; set; }

        public string Name { get; set; } = "";

        public string Value { get; set; } = "";
    }
}
