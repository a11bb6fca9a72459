/*
 * Five music exception categories numbered 0 to 4 by position; Normal is the default.
 */
namespace Torrino.Shared.Player
{
    public enum MusicExceptionType
    {
        Normal,
        Exceptions,
        Favorites,
        DisabledArtists,
        Skipped
    }
}
