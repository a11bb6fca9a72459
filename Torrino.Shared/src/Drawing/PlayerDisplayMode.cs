/*
 * Thirteen display modes with explicit values 0 to 12; Playlist is 0 and so is the default.
 */
namespace Torrino.Shared.Drawing
{
    public enum PlayerDisplayMode
    {
        Playlist = 0,
        Adverts = 1,
        TimeTable = 2,
        Visuals = 3,
        Messages = 4,
        Help = 5,
        Events = 6,
        Downloads = 7,
        Editor = 8,
        Live = 9,
        UserProfile = 10,
        UserPlaylist = 11,
        Jukebox = 12
    }
}
