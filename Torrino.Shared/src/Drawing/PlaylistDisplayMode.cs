/*
 * Three playlist display modes numbered 0 to 2; Playlist is the default.
 */
namespace Torrino.Shared.Drawing
{
    public enum PlaylistDisplayMode
    {
        Playlist = 0,
        Library = 1,
        Mixed = 2
    }
}
