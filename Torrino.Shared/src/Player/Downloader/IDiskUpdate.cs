/*
 * Declares Start, Stop and a Dispose method that is not tied to IDisposable.
 */
namespace Torrino.Shared.Player.Downloader
{
    public interface IDiskUpdate
    {
        void Start();
        void Stop();
        void Dispose();
    }
}
