/*
 * Controls PulseAudio sinks per zone by running pactl, as an implementation of IMasterVolume. Each
 * method maps channelIndex to a sink named ZONE followed by the index and checks that the program
 * path exists, logging a warning and returning if it does not. It then logs the full command line
 * at verbose level and starts the process with shell execution off. Only SetVolume waits for the
 * process to finish.
 */
using Torrino.Shared.Logging;
using System;
using System.Diagnostics;
using System.IO;

namespace Torrino.Shared.Device
{
    /// <summary>
    /// class to adjust the pulseaudio volume
    /// </summary>
    public class PulseMixer : IMasterVolume
    {
        public static string VolumeMixer = "/usr/bin/pactl";
        /// <summary>
        /// Prefix of the sink names the methods build; zone 2 becomes sink ZONE2.
        /// </summary>
        public const string ZonePrefix = "ZONE";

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
                    Arguments = " set-sink-mute ZONE" + channelIndex.ToString() + " 1",
                    UseShellExecute = false
                };
                LogWriter.WriteLine("SetVolume " + start.FileName + " " + start.Arguments, LogMode.Verbose, SourceThread.Service);
                // Started without waiting, so the call returns before pactl has finished.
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
                    Arguments = " -- set-sink-volume ZONE" + channelIndex.ToString() + " " + masterVolume.ToString() + "%"
                };

                LogWriter.WriteLine("SetVolume " + start.FileName + " " + start.Arguments, LogMode.Verbose, SourceThread.Service);
                var process = Process.Start(start);
                // Waits at most two seconds, so a stalled pactl cannot hold the caller longer; a
                // null from Process.Start is tolerated.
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
                    Arguments = " set-sink-mute ZONE" + channelIndex.ToString() + " 0",
                    UseShellExecute = false
                };

                LogWriter.WriteLine("SetVolume " + start.FileName + " " + start.Arguments, LogMode.Verbose, SourceThread.Service);
                Process.Start(start);
            }
            catch
            {
            }
        }
    }
}
