/*
 * Payload type codes are explicit and not declared in numeric order, so compare them by value,
 * never by position.
 */
namespace Torrino.Shared.Web
{
    public enum PayloadType
    {

        PlaybackState = 0x1,
        ChannelState = 0x2,
        DownloaderState = 0x3,
        ServerState = 0x4,
        Refresh = 0x5,
        Logout = 0x8,
        Notification = 0x9,
        SetChannel = 0x6,
        SetUrl = 0x7,
        PlayerMessages = 0xB,
        PlayerCommands = 0xC

    }
}
