using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Threading;

namespace DownloadPlayer.WatchDog
{
    class Program
    {
        static void Main()
        {
            if (!Program.IsOneInstance())
            {
                EventLog.WriteEntry("DownloadPlayer", "DownloadPlayer WatchDog is already running, aborting.", EventLogEntryType.Warning);
                return;
            }

            while (true)
            {
                try
                {
                    // The sleep comes before the check, so the first check happens ten seconds
                    // after startup.
                    Thread.Sleep(10000); //check every 10 secs, also gives the DownloadPlayer.exe time to start
                    // The name is matched without the ".exe" extension; any process with that name
                    // counts as running.
                    Process[] process_list = ProcessesNamed("DownloadPlayer"); //Selects the processes named DownloadPlayer

                    if (process_list.Length < 1)
					{
                        // CodeBase is a file URI; going through Uri.LocalPath turns it into a
                        // plain directory path.
                        string FileLocation = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath); // Directory of Executable (in this case DownloadPlayer.WatchDog.exe)

                        // Create a new process with the executable path
                        ProcessStartInfo startInfo = new ProcessStartInfo();

                        startInfo.WorkingDirectory = FileLocation;
                        // With shell execute on, the relative FileName is looked up in
                        // WorkingDirectory, so these two settings must stay together.
                        startInfo.UseShellExecute = true;
                        startInfo.WindowStyle = ProcessWindowStyle.Normal;
                        startInfo.FileName = "DownloadPatch.exe";

                        Process.Start(startInfo);
                        EventLog.WriteEntry("DownloadPlayer", "DownloadPlayer was not running, restarting...", EventLogEntryType.Error);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// The processes with this name. Mono names the processes it hosts after the runtime
        /// (mono, mono-sgen), so those whose command line runs name.exe count too.
        /// </summary>
        private static Process[] ProcessesNamed(string name)
        {
            var found = new List<Process>(Process.GetProcessesByName(name));
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (!process.ProcessName.StartsWith("mono", StringComparison.Ordinal)) continue;
                    string[] arguments = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0');
                    if (arguments.Any(a => Path.GetFileName(a.Replace('\\', '/')) == name + ".exe")) found.Add(process);
                }
                catch { }
            }
            return found.ToArray();
        }

        public static bool IsOneInstance()
        {
            // Any failure while listing processes returns false, so the watchdog exits as if
            // another copy were running.
            try
            {
                // Getting Current Process
                Process currentProcess = Process.GetCurrentProcess();

                // Getting the list of all running processes
                Process[] processList = Process.GetProcesses();

                // Check if this process is not the only instance of its own
				foreach (Process process in ProcessesNamed(currentProcess.ProcessName))
				{
					// Only the process name is compared, so an unrelated program with the same
					// name also blocks startup.
					if (currentProcess.Id != process.Id)
						return false;
                    else
                        continue;
                }

                // Returns true since there's only one process
                return true;
            }
            catch { return false; }
        }
    }
}
