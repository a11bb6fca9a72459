/*
 * Dispose is -2 and Waiting -1, so the default value is Default.
 */
namespace Torrino.Shared.Player
{
    public enum PlayerState
    {
        Dispose = -2,
        Waiting = -1,
        Default = 0,
        Playing = 1,
        Paused = 2,
        Stopped = 3,
        Initalising = 4
    }
}
