// Stand-in for the patcher, DownloadPatch.exe, which is not in this repository. The watchdog and
// the player's restart command start it; it updates nothing and starts DownloadPlayer.exe from its
// own folder, as the patcher does once it is done.
using System;
using System.Diagnostics;
using System.IO;

namespace DownloadPatch
{
    internal static class Program
    {
        private static void Main()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            Process.Start(new ProcessStartInfo(Path.Combine(folder, "DownloadPlayer.exe")) { WorkingDirectory = folder, UseShellExecute = false });
        }
    }
}
