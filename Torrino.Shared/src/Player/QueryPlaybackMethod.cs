/*
 * Two ways to query playback: GetPosition at 0 and GetTime at 1.
 */
namespace Torrino.Shared.Player
{
    public enum QueryPlaybackMethod
    {
        GetPosition,
        GetTime
    }
}
