/*
 * Builds a throwaway player install. It copies the build output into a new temp folder, leaving
 * out the watchdog and patch programs unless asked, and writes config files that point the player
 * at a StandInServer or at a closed local port. Tests start programs in the folder with Start,
 * whose console output collects in Output. They talk to the player's local HTTP remote control on
 * HttpPort and poll for log lines or output with the Wait helpers. Running finds this folder's
 * processes through /proc, so Dispose can kill them all, including those the player itself
 * launched, before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DownloadPlayer.Tests.Support
{
    /// <summary>
    /// A player installed in a folder of its own, with the configuration a registration leaves
    /// (licence and machine key), run as its own process under Mono.
    /// </summary>
    public sealed class PlayerFolder : IDisposable
    {
        public const string Licence = "6f1c2a9e-0000-4000-8000-000000000001";
        public const string Machine = "00-11-22-33-44-55";
        /// <summary>
        /// Processes launched through Start; Dispose kills any that are still running.
        /// </summary>
        private readonly List<Process> _processes = new List<Process>();

        /// <param name="watchdog">with the watchdog and the patcher</param>
        /// <param name="patcher">with the patcher</param>
        public PlayerFolder(StandInServer server = null, bool registered = true, bool watchdog = false, string general = "", bool patcher = false)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(System.IO.Path.Combine(Path, "config"));
            foreach (var file in Directory.GetFiles(Repository.Output))
            {
                var name = System.IO.Path.GetFileName(file);
                // DownloadPlayer.WatchDog files are copied only with watchdog. DownloadPatch files
                // are copied with either watchdog or patcher.
                if (!watchdog && name.StartsWith("DownloadPlayer.WatchDog")) continue;
                if (!watchdog && !patcher && name.StartsWith("DownloadPatch")) continue;
                System.IO.File.Copy(file, System.IO.Path.Combine(Path, name));
            }
            // The app subfolder of the output is copied one level deep; its own subfolders are not
            // copied.
            Directory.CreateDirectory(File("app"));
            foreach (var file in Directory.GetFiles(System.IO.Path.Combine(Repository.Output, "app")))
                System.IO.File.Copy(file, File("app", System.IO.Path.GetFileName(file)));
            // The remote-control port is picked here and written to General.conf as HTTPDPORT, so
            // Remote, Post and WaitForRemote all call the port the player listens on.
            HttpPort = FreePort();
            // An unregistered folder gets no LICENCEKEY or MACHINEKEY lines. The general argument
            // is appended as raw text after HTTPDPORT, so it must carry its own CRLF line ends.
            Conf("General.conf", (registered ? "LICENCEKEY = " + Licence + "\r\nMACHINEKEY = " + Machine + "\r\n" : "") +
                                 "HTTPDPORT = " + HttpPort + "\r\n" + general);
            // Without a server the player is pointed at a local port where nothing listens, so it
            // never reaches outside this machine.
            var url = server?.Url ?? "http://127.0.0.1:9/";
            // The download URL is the base URL plus files/, so the base must end with a slash, as
            // both Url and the default do.
            Conf("Download.conf", "ALTURL = " + url + "\r\nALTDOWNLOADURL = " + url + "files/\r\nDOWNLOADDATABASEBFROMALTURL = True\r\n");
        }

        public string Path { get; }
        public int HttpPort { get; }
        public StringBuilder Output { get; } = new StringBuilder();

        /// <summary>
        /// Joins the folder path with any number of parts. For example, File("config",
        /// "General.conf") gives Path/config/General.conf.
        /// </summary>
        public string File(params string[] parts) => System.IO.Path.Combine(new[] { Path }.Concat(parts).ToArray());

        /// <summary>
        /// Runs a command of the local HTTP remote control and returns its answer.
        /// </summary>
        public string Remote(string path)
        {
            // WebClient throws a WebException when nothing listens on HttpPort or the answer has
            // an error status.
            using (var client = new System.Net.WebClient()) return client.DownloadString("http://127.0.0.1:" + HttpPort + "/v1/remote/" + path + "?1234567890");
        }

        /// <summary>
        /// Waits until the local HTTP remote control answers (count log lines of its start, then
        /// its test route).
        /// </summary>
        public void WaitForRemote(int count = 1)
        {
            // Counting start lines lets a caller wait through a restart. With count 2, polling
            // /test begins only after the log shows the remote starting a second time; the poll
            // ends when the answer contains 200 OK.
            WaitForLog("Starting Remote on 127.0.0.1", 60, count);
            Wait(() =>
            {
                try
                {
                    using (var client = new System.Net.WebClient()) return client.DownloadString("http://127.0.0.1:" + HttpPort + "/test").Contains("200 OK");
                }
                catch (System.Net.WebException)
                {
                    return false;
                }
            }, 30, "the remote control");
        }

        /// <summary>
        /// Posts a body to a command of the local HTTP remote control and returns its answer.
        /// </summary>
        public string Post(string path, string body)
        {
            using (var client = new System.Net.WebClient()) return client.UploadString("http://127.0.0.1:" + HttpPort + "/v1/remote/" + path + "?1234567890", body);
        }

        public void Conf(string name, string lines)
        {
            // Every config file starts with the [TORRINO] section header, followed by the given
            // lines as they are. An existing file is overwritten.
            System.IO.File.WriteAllText(File("config", name), "[TORRINO]\r\n" + lines);
        }

        public static int FreePort()
        {
            // Port 0 asks the system for any free loopback port. The listener stops at once, so
            // the number is held only while this method runs.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts a program of the folder under Mono (the player by default), with the folder as
        /// its working directory.
        /// </summary>
        public Process Start(string arguments, string program = "DownloadPlayer.exe", string runtime = "mono")
        {
            var info = new ProcessStartInfo(runtime, program + " " + arguments)
            {
                WorkingDirectory = Path,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all makes Mono resolve file paths regardless of case and of backslash
            // separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            var process = Process.Start(info);
            // Both streams feed the shared Output from other threads, hence the lock, which
            // WaitForOutput also takes. At end of stream e.Data is null, and only a line break is
            // appended.
            process.OutputDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            _processes.Add(process);
            return process;
        }

        public string Log()
        {
            var logs = File("logs");
            if (!Directory.Exists(logs)) return "";
            // Every .log file under logs, at any depth, is read in path order and joined, so
            // counts over Log() span all of them. Before the folder exists, the logs read as
            // empty.
            return string.Concat(Directory.GetFiles(logs, "*.log", SearchOption.AllDirectories).OrderBy(f => f).Select(Read));
        }

        public static string Read(string file)
        {
            // The share flags let the file be opened while the player still has it open for
            // writing or deleting.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
        }

        /// <summary>
        /// Waits until the text has appeared in the logs count times.
        /// </summary>
        public void WaitForLog(string text, int seconds = 60, int count = 1)
        {
            // The failure text, with the last 3000 characters of the logs, is built once when the
            // wait starts. It therefore shows the logs as they were then, not at the timeout.
            Wait(() => Occurrences(Log(), text) >= count, seconds, "log line \"" + text + "\"\n" + Tail(Log()));
        }

        public void WaitForOutput(string text, int seconds = 60)
        {
            Wait(() => { lock (Output) return Output.ToString().Contains(text); }, seconds, "output \"" + text + "\"\n" + Output);
        }

        public static int Occurrences(string text, string part)
        {
            var count = 0;
            // Counts matches that do not overlap, since each search resumes just past the last
            // match: "aa" in "aaaa" counts 2, not 3.
            for (var i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + part.Length, StringComparison.Ordinal)) count++;
            return count;
        }

        public static void Wait(Func<bool> condition, int seconds, string what)
        {
            // The condition is tested before the deadline, so it always runs at least once, then
            // again every 250 ms. An exception from the condition ends the wait with that
            // exception.
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("Waited " + seconds + " s for " + what);
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Keeps the last 3000 characters; for example, a 5000-character log keeps characters 2000
        /// to 4999.
        /// </summary>
        private static string Tail(string text) => text.Length > 3000 ? text.Substring(text.Length - 3000) : text;

        /// <summary>
        /// The processes running a program of this folder, whoever started them.
        /// </summary>
        public List<int> Running(string program = "DownloadPlayer.exe")
        {
            // Reads the NUL-separated cmdline of each numbered /proc entry and takes the first
            // argument ending with the program name. The process belongs to this folder if that
            // argument starts with Path or, for a relative name such as DownloadPlayer.exe under
            // mono, if the process's working directory is Path.
            var found = new List<int>();
            foreach (var folder in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (!int.TryParse(System.IO.Path.GetFileName(folder), out var id)) continue;
                    var arguments = System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "cmdline")).Split('\0');
                    var target = arguments.FirstOrDefault(a => a.EndsWith(program, StringComparison.Ordinal));
                    if (target == null) continue;
                    if (target.StartsWith(Path, StringComparison.Ordinal) || ReadLink(System.IO.Path.Combine(folder, "cwd")) == Path) found.Add(id);
                }
                catch
                {
                    // A process that ended meanwhile.
                }
            }
            return found;
        }

        private static string ReadLink(string link)
        {
            var info = new ProcessStartInfo("readlink", link) { UseShellExecute = false, RedirectStandardOutput = true };
            // readlink prints the link target with a trailing newline, which Trim removes so that
            // the result can equal Path.
            using (var process = Process.Start(info)) return process.StandardOutput.ReadToEnd().Trim();
        }

        public void Dispose()
        {
            // Kills by what is running from this folder, so processes this class did not start are
            // included, in the order watchdog, patcher, player. Then it kills whatever it started
            // itself.
            foreach (var program in new[] { "DownloadPlayer.WatchDog.exe", "DownloadPatch.exe", "DownloadPlayer.exe" })
            {
                foreach (var id in Running(program))
                {
                    try { Process.GetProcessById(id).Kill(); } catch { }
                }
            }
            foreach (var process in _processes)
            {
                try { if (!process.HasExited) process.Kill(); } catch { }
            }
            // Gives the killed processes half a second to exit before the folder is deleted. A
            // failed delete is ignored.
            Thread.Sleep(500);
            try { Directory.Delete(Path, true); } catch { }
        }
    }
}
