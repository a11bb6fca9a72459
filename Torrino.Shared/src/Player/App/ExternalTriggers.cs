/*
 * Runs an external program for a media file on a background thread. RunTrigger does nothing for an
 * empty program path. Otherwise it stores the program and file name in static fields and starts a
 * thread. That thread launches the program with the quoted file name as its only argument,
 * provided the program file exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Torrino.Shared.Device;

namespace Torrino.Shared.Player.App
{
    public class ExternalTriggers
    {
        private static Thread _triggerThread;
        private static string _triggerSoftware;
        private static string _assetReference;
        public ExternalTriggers()
        {
        }

        public void RunTrigger(PlaylistSource playlistSourceId, string filename, string playlistSourceTriggers)
        {
            if (String.IsNullOrEmpty(playlistSourceTriggers)) return;

            _triggerSoftware = playlistSourceTriggers;
            _assetReference = filename;

            // Any earlier trigger thread is aborted, so only the newest trigger thread is kept in
            // the static field.
            _triggerThread?.Abort();

            _triggerThread = new Thread(ExecuteTriggers)
            {
                Name = "Trigger",
                Priority = ThreadPriority.Normal
            };
            _triggerThread.Start();
            Thread.Sleep(0);
        }

        private static void ExecuteTriggers()
        {
            if (!File.Exists(_triggerSoftware)) return;

            Process.Start(new ProcessStartInfo(_triggerSoftware, "\"" + _assetReference + "\""));
        }
    }
}
