/*
 * Four shuffle kinds numbered 0 to 3; Random is the default.
 */
namespace Torrino.Shared.Player
{
    public enum PlaylistShuffleType
    {
        Random,
        FeaturedArtist,
        BuildTempoUp,
        BuildTempoDown
    }
}
