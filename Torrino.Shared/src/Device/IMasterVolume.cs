/*
 * Defines disk-usage levels and a contract for per-channel mute, unmute and master volume.
 */
namespace Torrino.Shared.Device
{
    public enum DiskUsageStatus
    {
        Normal, Warning, Stop
    }

    public interface IMasterVolume
    {
        void Mute(int channelIndex);
        void UnMute(int channelIndex);
        void SetVolume(int channelIndex, int masterVolume);
    }
}
