/*
 * Chooses the volume backend: a PulseMixer when the pactl path it names exists, otherwise an
 * AlsaMixer, without checking the amixer path. The choice is logged. If an exception occurs, it is
 * logged as an error and null is returned, so callers must handle null.
 */
using Torrino.Shared.Logging;
using System;
using System.IO;

namespace Torrino.Shared.Device
{
    public static class MixerFactory
    {
        /// <summary>
        /// crude test to work out if alsa or pulse
        /// </summary>
        /// <returns>instantiated mixer</returns>
        public static IMasterVolume GetMixer()
        {
            try
            {
                if (File.Exists(PulseMixer.VolumeMixer))
                {
                    LogWriter.WriteLine("PulseAudio detected, using " + PulseMixer.VolumeMixer, LogMode.Information, SourceThread.Service);

                    return new PulseMixer();
                }
                LogWriter.WriteLine("AlsaMixer detected, using " + AlsaMixer.VolumeMixer, LogMode.Information, SourceThread.Service);
                return new AlsaMixer();

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.Service);
            }
            return null;
        }
    }
}
