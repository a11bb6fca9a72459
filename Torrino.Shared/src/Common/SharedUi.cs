/*
 * Holds shared string constants: a playlist-creation label and a genre marker.
 */
namespace Torrino.Shared.Common
{
    public static class SharedUi
    {
        public const string UiCreatePlaylist = "Create Playlist";
        public const string ExceptionGenreSilence = "SILENCE";
    }
}
