// Stand-in for the patcher, DownloadPatch.exe, which is not in this repository. The watchdog and
// the player's restart command start it. It updates nothing: as a patcher must, it waits for the
// player to end, then starts DownloadPlayer.exe from its own folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace DownloadPatch
{
    internal static class Program
    {
        private static void Main()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var deadline = DateTime.Now.AddMinutes(1);
            while (PlayerRunning() && DateTime.Now < deadline) Thread.Sleep(500);
            Process.Start(new ProcessStartInfo(Path.Combine(folder, "DownloadPlayer.exe")) { WorkingDirectory = folder, UseShellExecute = false });
        }

        /// <summary>
        /// A DownloadPlayer process, or one that Mono runs DownloadPlayer.exe in (Mono names it
        /// after the runtime).
        /// </summary>
        private static bool PlayerRunning()
        {
            return Process.GetProcesses().Any(p =>
            {
                try
                {
                    if (p.ProcessName == "DownloadPlayer") return true;
                    return p.ProcessName.StartsWith("mono", StringComparison.Ordinal) &&
                           File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0').Any(a => Path.GetFileName(a) == "DownloadPlayer.exe");
                }
                catch
                {
                    return false;
                }
            });
        }
    }
}
