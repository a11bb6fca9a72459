/*
 * Drives the system-wide ALSA Master control by launching the amixer program, as one
 * implementation of IMasterVolume. Each of the three methods first checks that the program path
 * exists. If it does not, the method logs a warning and returns; otherwise it starts a process
 * with shell execution off, so the path runs directly. Only SetVolume waits for that process, and
 * then for at most two seconds.
 */
using Torrino.Shared.Logging;
using System;
using System.Diagnostics;
using System.IO;

namespace Torrino.Shared.Device
{
    /// <summary>
    /// class to adjust the volume
    /// </summary>
    public class AlsaMixer : IMasterVolume
    {
        /// <summary>
        /// Public and static, so the path can be changed before use; MixerFactory logs this value
        /// when it picks this mixer.
        /// </summary>
        public static string VolumeMixer = "/usr/bin/amixer";

        /// <summary>
        /// mute on zone
        /// </summary>
        /// <param name="channelIndex"></param>
        public void Mute(int channelIndex)
        {
            try
            {
                if (!File.Exists(VolumeMixer))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + VolumeMixer + " please install it.", LogMode.Warning, SourceThread.Service);
                    return;
                }
                var start = new ProcessStartInfo(VolumeMixer)
                {
                    Arguments = " set Master mute",
                    UseShellExecute = false
                };
                // The process is started without waiting, so Mute returns before amixer has run.
                Process.Start(start);
            }
            catch
            {
            }
        }

        /// <summary>
        /// set volume 0-100
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="masterVolume"></param>
        public void SetVolume(int channelIndex, int masterVolume)
        {
            try
            {
                if (!File.Exists(VolumeMixer))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + VolumeMixer + " please install it.", LogMode.Warning, SourceThread.Service);
                    return;
                }

                var start = new ProcessStartInfo(VolumeMixer)
                {
                    UseShellExecute = false,
                    Arguments = " set Master " + masterVolume.ToString() + "%"
                };
                var process = Process.Start(start);
                // Blocks this call for at most two seconds; Process.Start can return null, which
                // the null-conditional call tolerates.
                process?.WaitForExit(2000);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.Service);
            }
        }

        /// <summary>
        /// mute off zone
        /// </summary>
        /// <param name="channelIndex"></param>
        public void UnMute(int channelIndex)
        {
            try
            {
                if (!File.Exists(VolumeMixer))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + VolumeMixer + " please install it.", LogMode.Warning, SourceThread.Service);
                    return;
                }

                var start = new ProcessStartInfo(VolumeMixer)
                {
                    Arguments = " set Master unmute",
                    UseShellExecute = false
                };
                Process.Start(start);
            }
            catch
            {
            }
        }
    }
}
