/*
 * Tags log output with its source. The 27 members take implicit values 0 to 26 in declaration
 * order, so inserting one mid-list shifts the number of every member after it.
 */
namespace Torrino.Shared.Logging
{
    public enum SourceThread
    {
        Service,
        Server,
        MediaPlayer,
        Messenger,
        Player,
        User,
        Playback,
        Downloader,
        Ui,
        System,
        Video,
        OfflineUpdater,
        Ticker,
        DigitalSignage,
        ComDevice,
        LogCleanUp,
        Api,
        RemoteClient,
        RemoteServer,
        Discover,
        HttpRequest,
        Interrupt,
        Home,
        Global,
        WebSocketService,
        Trigger,
        Test
    }
}
