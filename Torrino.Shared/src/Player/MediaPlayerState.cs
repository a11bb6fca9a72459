/*
 * Snapshot of the player's state, position, duration, progress and current file name; FileName
 * starts empty, not null.
 */
namespace Torrino.Shared.Player
{
    public class MediaPlayerState
    {
        public PlayerState State { get; set; }

        public int Position { get; set; }

        public int Duration { get; set; }

        public int Progress { get; set; }

        public string FileName { get; set; } = "";

    }
}
