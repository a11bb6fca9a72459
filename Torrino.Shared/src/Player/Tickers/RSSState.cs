/*
 * Two enums: a three-step ticker state and an RSS source type.
 */
namespace Torrino.Shared.Player.Tickers
{
    public enum RSSState
    {
        Request,
        Playing,
        Completed
    }

    public enum RssType
    {
        User,
        Rss
    }
}
