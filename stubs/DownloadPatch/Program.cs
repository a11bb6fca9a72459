// Stand-in for the patcher, DownloadPatch.exe, which is not in this repository. The watchdog and
// the player's restart command start it. It updates nothing: as a patcher must, it waits for the
// player of its folder to end, then starts DownloadPlayer.exe from there.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace DownloadPatch
{
    internal static class Program
    {
        private static void Main()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var deadline = DateTime.Now.AddMinutes(1);
            while (PlayerRunning(folder) && DateTime.Now < deadline) Thread.Sleep(500);
            Process.Start(new ProcessStartInfo(Path.Combine(folder, "DownloadPlayer.exe")) { WorkingDirectory = folder, UseShellExecute = false });
        }

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// A process that Mono runs this folder's DownloadPlayer.exe in (Mono names it after the
        /// runtime); a relative path counts from the process's working directory.
        /// </summary>
        private static bool PlayerRunning(string folder)
        {
            var player = Path.Combine(folder, "DownloadPlayer.exe");
            return Process.GetProcesses().Any(p =>
            {
                try
                {
                    var buffer = new byte[4096];
                    var length = readlink("/proc/" + p.Id + "/cwd", buffer, buffer.Length);
                    var directory = Encoding.UTF8.GetString(buffer, 0, Math.Max(0, length));
                    return File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0').Any(a => a.EndsWith("DownloadPlayer.exe", StringComparison.Ordinal) && Path.Combine(directory, a) == player);
                }
                catch
                {
                    return false;
                }
            });
        }
    }
}
