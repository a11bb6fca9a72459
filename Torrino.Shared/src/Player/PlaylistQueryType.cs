/*
 * Fourteen query kinds numbered by position. None is 11, so a default value is Artist, not None.
 */
namespace Torrino.Shared.Player
{
    public enum PlaylistQueryType
    {
        Artist,
        Title,
        Genre,
        Era,
        EraBasic,
        Bpm,
        BpmBasic,
        All,
        Favorites,
        Disabled,
        Skin,
        None,
        Complete,
        Search
    }
}
