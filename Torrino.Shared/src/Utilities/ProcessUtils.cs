/*
 * Finds, counts and kills processes by name. Programs hosted by Mono carry the runtime's process
 * name, not their own, so on Linux they are found by reading /proc/<id>/cmdline. The kill methods
 * match a fixed lowercase name prefix, and they log failures instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Utilities
{
	public static class ProcessUtils
	{
		//Summary
		//Checks if more than one instance of the current assembly is running.

		//Return Value
		//True if no other instance is running, false otherwise.
		public static bool IsOneInstance()
		{
			// Returns true only when both checks find nothing. The first looks for a process with
			// the same name and a different id; the second looks for a Mono process whose command
			// line contains the current name plus ".exe" anywhere. Any exception, including an
			// unreadable /proc entry, gives false, so callers treat an error as another instance
			// running.
			try {
				var current = Process.GetCurrentProcess();
				LogWriter.WriteLine("Check for existing process !" + current.Id + " name:" + current.ProcessName, LogMode.Verbose, SourceThread.System);
				// HasName drops processes that ended after the list was taken, so the name reads
				// below don't throw for them.
				var processList = Process.GetProcesses().Where(HasName).ToArray();

				foreach (var pr in processList) {
					LogWriter.WriteLine(pr.Id + " " + pr.ProcessName, LogMode.Debug, SourceThread.System);
					if (current.Id != pr.Id && current.ProcessName == pr.ProcessName) {
						LogWriter.WriteLine(pr.ProcessName + " found.", LogMode.Information, SourceThread.System);
						return false;
					}
				}
				foreach (var pr in processList) {
					LogWriter.WriteLine(pr.Id + " " + pr.ProcessName, LogMode.Debug, SourceThread.System);
					if (current.Id != pr.Id && pr.ProcessName.StartsWith("mono", StringComparison.Ordinal)) {
						var monoCommandLine = File.ReadAllText("/proc/" + pr.Id + "/cmdline");
						if (!string.IsNullOrEmpty(monoCommandLine)) {
							if (monoCommandLine.IndexOf(current.ProcessName + ".exe", StringComparison.Ordinal) >= 0) {
								LogWriter.WriteLine("mono " + pr.ProcessName + " found.", LogMode.Information, SourceThread.System);
								return false;
							}
						}
					}
				}
				LogWriter.WriteLine(current.Id + " " + current.ProcessName + " not found.", LogMode.Verbose, SourceThread.System);
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// A process that ended after the list was taken has no name to read: it is not a running
		/// player. A name once read stays readable.
		/// </summary>
		private static bool HasName(Process process)
		{
			try {
				return process.ProcessName != null;
			} catch (InvalidOperationException) {
				return false;
			}
		}

		/// <summary>
		/// The processes of a program by name. Mono names the processes it hosts after the runtime
		/// (mono, mono-sgen), so those whose command line runs name.exe count too.
		/// </summary>
		public static Process[] GetProcessesByName(string name)
		{
			// Starts from the exact-name matches, then adds Mono processes with an argument whose
			// file name equals name.exe. Backslashes become '/' so Windows-style paths match too,
			// and the exact compare skips longer names that merely contain name.
			var found = new List<Process>(Process.GetProcessesByName(name));
			foreach (var pr in Process.GetProcesses()) {
				try {
					if (!pr.ProcessName.StartsWith("mono", StringComparison.Ordinal)) continue;
					// cmdline holds the arguments separated by NUL characters.
					var arguments = File.ReadAllText("/proc/" + pr.Id + "/cmdline").Split('\0');
					if (arguments.Any(a => Path.GetFileName(a.Replace('\\', '/')) == name + ".exe")) found.Add(pr);
				} catch {
					// A process that ended or can't be read is not counted.
				}
			}
			return found.ToArray();
		}

		/// <summary>
		/// Is the Process Running
		/// </summary>
		/// <param name="appName"></param>
		/// <returns></returns>
		public static int IsAppRunning(string appName)
		{
			try {
				// Matches the exact process name only, without the Mono lookup of
				// GetProcessesByName. Returns 1 when found, 0 when not and -1 after an exception.
				var myProcess = Process.GetProcessesByName(appName);
				if (myProcess == null) {
					LogWriter.WriteLine(appName + " not found.", LogMode.Verbose, SourceThread.System);
					return 0;
				}
				if (myProcess.Length == 0) {
					LogWriter.WriteLine(appName + " not found.", LogMode.Verbose, SourceThread.System);
					return 0;
				}
				LogWriter.WriteLine(appName + " found.", LogMode.Debug, SourceThread.System);
				return 1;
			} catch (Exception ex) {
				LogWriter.WriteLine("IsAppRunning() " + ex, LogMode.Error, SourceThread.System);
				return -1;
			}
		}

		/// <summary>
		/// Kill all process with same name including previous instance of myApp
		/// </summary>
		public static void KillAllInstances()
		{
			// Matches any process whose lowercased name starts with "downloadplayer", the current
			// one included. One try covers the whole loop, so an exception from any Kill ends it
			// and leaves the remaining processes running.
			try {
				var processList = Process.GetProcesses();

				foreach (var pr in processList) {
					if (pr.ProcessName.ToLower().StartsWith("downloadplayer", StringComparison.Ordinal))
						pr.Kill();
				}
			} catch (Exception ex) {
				LogWriter.WriteLine("KillAllInstances() " + ex, LogMode.Error, SourceThread.System);
			}
		}

		/// <summary>
		/// Kill all process with same name except the current running one
		/// </summary>
		public static void KillPreviousInstance()
		{
			try {
				var processList = Process.GetProcesses();

				foreach (var pr in processList) {
					if (pr.ProcessName.ToLower().StartsWith("downloadplayer", StringComparison.Ordinal)) {
						// The current process is skipped by id, so the caller survives; otherwise
						// this behaves like KillAllInstances.
						if (pr.Id != Process.GetCurrentProcess().Id)//not it self
							pr.Kill();
					}
				}
			} catch (Exception ex) {
				LogWriter.WriteLine("KillPreviousInstance() " + ex, LogMode.Error, SourceThread.System);
			}
		}

		/// <summary>
		/// Kill the process with the given id
		/// </summary>
		public static void KillInstance(int pid)
		{
			// Scans every process for the id; an unknown id kills nothing and logs nothing.
			try {
				var processList = Process.GetProcesses();

				foreach (var pr in processList) {
					if (pr.Id == pid)
						pr.Kill();
				}
			} catch (Exception ex) {
				LogWriter.WriteLine("KillInstance() " + ex, LogMode.Error, SourceThread.System);
			}
		}
	}
}
