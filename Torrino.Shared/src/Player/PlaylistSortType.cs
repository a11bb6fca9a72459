/*
 * Eleven sort kinds numbered 0 to 10, with None first, so it is the default.
 */
namespace Torrino.Shared.Player
{
    public enum PlaylistSortType
    {
        None,
        Artist,
        Title,
        Era,
        Genre,
        BpmUp,
        BpmDown,
        DownloadTime,
        ProfileItem,
        Votes,
        ProfileName
    }
}
