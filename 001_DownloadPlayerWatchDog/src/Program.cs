using System;
using System.IO;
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
                    Process[] process_list = Process.GetProcessesByName("DownloadPlayer"); //Selects the processes named DownloadPlayer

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
				foreach (Process process in processList)
				{
					// Only the process name is compared, so an unrelated program with the same
					// name also blocks startup.
					if (currentProcess.Id != process.Id && currentProcess.ProcessName == process.ProcessName)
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
