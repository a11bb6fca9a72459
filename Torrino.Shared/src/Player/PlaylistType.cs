/*
 * Eleven playlist kinds numbered 0 to 10 by position; Daily is the default.
 */
namespace Torrino.Shared.Player
{
    public enum PlaylistType
    {
        Daily,
        Event,
        Favourite,
        History,
        Disabled,
        Discover,
        Preview,
        NewPlaylist,
        Skipped,
        Advert,
        Spa
    }
}
