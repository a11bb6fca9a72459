/*
 * Wraps Linux command-line tools so other code can run them from C#. Each public method starts a
 * fixed executable from the Application* paths with ProcessStartInfo and waits a bounded time or
 * not at all, then turns the result into a bool, a string or nothing. Most methods first check
 * that the tool's file exists and log a warning through LogWriter when it doesn't; a few fall back
 * to .NET file calls instead. Methods that need shell pipelines follow one pattern: write a
 * /bin/sh script into a folder from CreatePrivateTmpFolder, make it executable with Chmod, run it,
 * read the file its output was redirected into, and delete the folder. Path arguments pass through
 * QuoteArgument, and most failures end up logged, swallowed, or turned into false or a fixed
 * string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Device
{
    public static class Exec
    {
        public const string OsDirDelimeter = "/";
        /// <summary>
        /// Kernel table of current mounts, which IsMounted scans line by line.
        /// </summary>
        public const string OsProcMounts = "/proc/mounts";

        /// <summary>
        /// The tool paths are public and writable rather than const, so other code may point them
        /// elsewhere. Each method checks File.Exists on the value current at call time before
        /// starting it.
        /// </summary>
        public static string ApplicationEject = "/usr/bin/eject";
        public static string ApplicationBeep = "/usr/bin/beep";
        public static string ApplicationMount = "/bin/mount";
        public static string ApplicationUmount = "/bin/umount";    
        public static string ApplicationKillall = "/usr/bin/killall";
        public static string ApplicationKill = "/bin/kill";
        public static string ApplicationPulseAudioCtl = "/usr/bin/pactl";
        public static string ApplicationChmod = "/bin/chmod";
        public static string ApplicationRm = "/bin/rm";
        public static string ApplicationCp = "/bin/cp";
        public static string ApplicationUnzip = "/usr/bin/unzip";
        public static string ApplicationReboot = "/sbin/reboot";

        /// <summary>
        /// Extracts with -o (overwrite existing files without prompting) and -d (target folder).
        /// Returns true only when unzip exits with code 0 within 60 s. A missing unzip binary, a
        /// null process, a timeout or a nonzero exit gives false. Exceptions from creating the
        /// folder or starting the process are not caught here and reach the caller.
        /// </summary>
        public static bool Unzip(string zipFile, string destinationFolder)
        {
            if (!File.Exists(ApplicationUnzip))  
            {
                return false;
            }

            if (!Directory.Exists(destinationFolder)) 
            {
                Directory.CreateDirectory(destinationFolder);
            }

            var processStartInfo = new ProcessStartInfo
            {
                FileName = ApplicationUnzip,
                Arguments = "-o " + QuoteArgument(zipFile) + " -d " + QuoteArgument(destinationFolder),
            };

            using (var re = Process.Start(processStartInfo))
            {
                // WaitForExit returns false if unzip is still running after 60000 ms (60 s), which
                // sends control to the kill branch.
                if (re != null && re.WaitForExit(60000))
                {
                    if (re.ExitCode != 0)
                    {
                        return false;
                    }
                    else return true;
                }
                else
                {
                    if (re != null) 
                    {
                        // On timeout the child is killed before its handle is closed, so no unzip
                        // keeps running after false is returned.
                        re.Kill();
                        re.Close();
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Wraps a value in double quotes after putting a backslash before each backslash and each
        /// double quote, so a path with spaces stays one argument. Null becomes an empty quoted
        /// argument. Example: my "file" becomes "my \"file\"", and a\b becomes "a\\b".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Creates a new folder under /tmp with a random name, readable only by its owner.
        /// </summary>
        private static string CreatePrivateTmpFolder()
        {
            string folder = "/tmp/" + Path.GetRandomFileName();
            Directory.CreateDirectory(folder);
            // The path is returned without a trailing slash, so callers append "/" plus a file
            // name.
            Chmod(folder, "700");
            return folder;
        }

        /// <summary>
        /// Starts the file directly with no arguments and waits up to execWaitMilliseconds. A
        /// missing file is ignored without logging. If the wait ends first, the process keeps
        /// running, because disposing only releases the handle.
        /// </summary>
        public static void Run(string applicationName, int execWaitMilliseconds)
        {
            if (!File.Exists(applicationName))
            {
            }
            else
            {
                var applicationProcess = new ProcessStartInfo(applicationName);
                
                using (var p = Process.Start(applicationProcess)) {
                    p?.WaitForExit(execWaitMilliseconds);
                }
            }
        }

        /// <summary>
        /// Runs a copy of the file from a private temp folder rather than the file at its own path,
        /// waiting up to execWaitMilliseconds. A missing source file is ignored without logging.
        /// </summary>
        public static void RunInTmpAsRoot(string applicationName, int execWaitMilliseconds)
        {
            if (!File.Exists(applicationName))
            {
            }
            else
            {
                // The copy goes to a new private folder under /tmp, keeping the same file name. It
                // is then marked executable so it can run from there.
                string tmpApp = CreatePrivateTmpFolder() + "/" + Path.GetFileName(applicationName);

                FileSystem.Copy(applicationName, tmpApp, true);
                Chmod(tmpApp, "+x");

                var applicationProcess = new ProcessStartInfo(tmpApp);

                using (var p = Process.Start(applicationProcess))
                {
                    p?.WaitForExit(execWaitMilliseconds);
                }
            }
        }

        /// <summary>
        /// Returns the last lines lines of a text file, trimmed at both ends, or the whole file
        /// when lines is 0. Any exception, such as a missing or unreadable file, is swallowed, and
        /// the fixed text "Logging Error" is returned in place of content.
        /// </summary>
        public static string Cat(string fileName, int lines)
        {
            try
            {
                string data;
                using (var streamReader = new StreamReader(fileName))
                {
                    data = streamReader.ReadToEnd();
                    streamReader.Close();
                }

                if (lines == 0) //get it all.
                {
                    return data.Trim();
                }
                // A file ending in a newline splits into a trailing empty element, which is why
                // the loop below stops one short of the upper bound.
                var s = data.Split('\n');
                if (s.GetUpperBound(0) > lines)
                {
                    string last = "";
                    for (int i = (s.GetUpperBound(0) - lines); i < s.GetUpperBound(0); i++)
                    {
                        last += s[i] + "\n";
                    }
                    return last.Trim();
                }
                // Reached when the split has no more than lines+1 parts, so the whole file is
                // returned.
                return data.Trim();
            }
            catch
            {
            }
            return "Logging Error";
        }

        /// <summary>
        /// Truncates to the first numberOfChars characters, or returns data unchanged when it is
        /// shorter. Example: ("abcdef", 3) gives "abc" and ("ab", 3) gives "ab". A null data throws
        /// NullReferenceException, and a negative count makes Substring throw.
        /// </summary>
        public static string CatChars(string data, int numberOfChars)
        {
            if (data.Length >= numberOfChars)
            {
                return data.Substring(0,numberOfChars);
            }           
            return data;
        }
        /// <summary>
        /// Returns the eth0 IPv4 address as printed by ifconfig, trimmed. A generated shell script
        /// runs the pipeline. The result is an empty string if the script left no output file, and
        /// also if anything throws.
        /// </summary>
        public static string GetIfConfig()
        {
            try
            {
                string tmpFolder = CreatePrivateTmpFolder();
                string tmpFile = tmpFolder + "/ipaddr";
                string tmpFile2 = tmpFolder + "/ip";
                string content = "#!/bin/sh" + "\n" +
                              "ifconfig eth0 | grep 'inet addr:' | cut -d: -f2 | awk '{ print $1}' >" + tmpFile2;

                using (var writer = new StreamWriter(tmpFile))
                {
                    writer.Write(content);
                }

                Chmod(tmpFile, "+x");

                var processStartInfo = new ProcessStartInfo(tmpFile);

                using (var p = Process.Start(processStartInfo))
                {
                    // Waits at most 2000 ms. The output file is read next whether or not the
                    // script finished.
                    p?.WaitForExit(2000);
                }

                var data = "";

                if (File.Exists(tmpFile2))
                {
                    using (var stream = new StreamReader(tmpFile2))
                    {
                        data = stream.ReadToEnd();
                    }
                }

                // Deleting the private folder removes the script and its output together.
                Directory.Delete(tmpFolder, true);

                return data.Trim();
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the Use% column of the df lines matching drive, without the percent sign, e.g.
        /// "42%" becomes "42". No output gives "0" and any exception gives an empty string, so
        /// callers can see three kinds of result.
        /// </summary>
        public static string GetDiskUsage(string drive)
        {
            try
            {
                // Shell single-quoting: each ' in drive becomes '\'' (close quote, escaped quote,
                // reopen), so grep receives the value as one literal pattern. Example: /dev/sda1
                // becomes '/dev/sda1'. Null becomes '', which grep matches against every line.
                string quotedDrive = "'" + (drive ?? string.Empty).Replace("'", "'\\''") + "'";
                string tmpFolder = CreatePrivateTmpFolder();
                string tmpFile = tmpFolder + "/diskusage";
                string tmpFile2 = tmpFolder + "/disk";
                string content = "#!/bin/sh" + "\n" +
                              "df | grep " + quotedDrive + " | awk '{ print $5}' >" + tmpFile2;

                using (var writer = new StreamWriter(tmpFile))
                {
                    writer.Write(content);
                }

                Chmod(tmpFile, "+x");

                var processStartInfo = new ProcessStartInfo(tmpFile);

                using (var p = Process.Start(processStartInfo))
                {
                    p?.WaitForExit(5000);
                }

                var data = "";

                if (File.Exists(tmpFile2))
                {
                    using (var stream = new StreamReader(tmpFile2))
                    {
                        data = stream.ReadToEnd();
                    }
                }

                Directory.Delete(tmpFolder, true);

                if (string.IsNullOrEmpty(data))
                {
                    return "0";
                }

                // Replacing % with a space and trimming turns "42%\n" into "42".
                if (data.Contains("%")) //remove % encase it isn't removed by awk.;
                {
                    data = data.Replace('%', ' ').Trim();
                }

                return data.Trim();
            }
            catch
            {
            }
            return string.Empty;
        }


        /// <summary>
        /// Runs killall with applicationName as the whole argument string, unquoted, and waits up
        /// to 2 s. The output streams are redirected and never read. A missing killall is logged;
        /// any exception is swallowed without logging.
        /// </summary>
        public static void KillAll(string applicationName)
        {
            try
            {
                if (!File.Exists(ApplicationKillall))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + ApplicationKillall + " please install it.", LogMode.Warning, SourceThread.Service);
                    return;
                }

                var processStartInfo = new ProcessStartInfo(ApplicationKillall)
                {
                    Arguments = applicationName,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                using (var p = Process.Start(processStartInfo))
                {
                    p?.WaitForExit(2000);
                }
            }
            catch  
            {
            }
        }

        /// <summary>
        /// Sends a numbered signal through kill: signal 15 and processId "1234" give the arguments
        /// "-15 1234". processId is passed unquoted. Waits up to 2 s, and exceptions are logged as
        /// errors.
        /// </summary>
        public static void TerminateProcess(string processId, int signal)
        {
            try
            {
                if (!File.Exists(ApplicationKill))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + ApplicationKill + " please install it.", LogMode.Warning, SourceThread.Service);
                    return;
                }

                var processStartInfo = new ProcessStartInfo(ApplicationKill)
                {
                    Arguments = "-" + signal + " " + processId,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                using (var p = Process.Start(processStartInfo))
                {
                    p?.WaitForExit(2000);
                }
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
            }
        }

        /// <summary>
        /// Returns true only when umount exits with 0. It waits up to 200000 ms (200 s), ten times
        /// the wait in Mount(device, mountPoint, fstype).
        /// </summary>
        public static bool Umount(string mountPoint)
        {
            try
            {
                if (!File.Exists(ApplicationUmount))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + ApplicationUmount + " please install it.", LogMode.Warning, SourceThread.Service);
                    return false;
                }

                var processStartInfo = new ProcessStartInfo(ApplicationUmount)
                {
                    Arguments = QuoteArgument(mountPoint),
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                using (var p = Process.Start(processStartInfo))
                {
                    if (p != null) {
                        // If the wait times out, reading ExitCode throws InvalidOperationException
                        // because the process has not exited. The catch below logs it and returns
                        // false.
                        p.WaitForExit(200000);
                        if (p.ExitCode == 0) {
                            return true;
                        }
                        else return false;
                    }
                    return false;
                }
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
                return false;
            }        
        }
        /// <summary>
        /// Runs a case-insensitive substring search over every line of /proc/mounts, so it can
        /// match the device column, the mount point or the options alike. Example: "/dev/sda" is
        /// reported as mounted when only /dev/sda1 appears. Returns false if the file is absent,
        /// and also on any exception, which is logged.
        /// </summary>
        public static bool IsMounted(string device)
        {
            try
            {
                if (!File.Exists(OsProcMounts)) {
                    return false;
                }

                using (var mnt = new StreamReader(OsProcMounts))
                {
                    var tmp = mnt.ReadToEnd().Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    foreach (var t in tmp)
                    {
                        if (t.IndexOf(device, StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
                return false;
            }
        }

        /// <summary>
        /// Mounts device at mountPoint, optionally with a filesystem type. Returns true only on
        /// exit code 0 within 20000 ms (20 s); a timeout ends, as in Umount, with ExitCode throwing
        /// and a logged false.
        /// </summary>
        public static bool Mount(string device, string mountPoint, string fstype)
        {
            try
            {
                if (!File.Exists(ApplicationMount))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + ApplicationMount + " please install it.", LogMode.Warning, SourceThread.Service);
                    return false;
                }

                // Adds the -t flag unless fstype already contains "-t": "vfat" becomes " -t vfat",
                // and "-t ext4" is kept as given. Null or empty adds nothing, and a null fstype
                // concatenates as empty text below.
                if (!string.IsNullOrEmpty(fstype))
                {
                    if (!fstype.Contains("-t"))
                    {
                        fstype = " -t " + fstype;
                    }
                }

                var processStartInfo = new ProcessStartInfo(ApplicationMount)
                {
                    Arguments = QuoteArgument(device) + " " + QuoteArgument(mountPoint) + " " + fstype,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                using (var p = Process.Start(processStartInfo))
                {
                    if (p != null) {
                        p.WaitForExit(20000);
                        if (p.ExitCode == 0) {
                            return true;
                        }
                        else return false;
                    }
                    return false;
                }
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
                return false;
            }        
        }

        /// <summary>
        /// Starts fileName with args as given and waits up to 2 s. Returns true whenever the start
        /// did not throw, regardless of exit code or whether the process finished. Returns false if
        /// the file is missing (logged as a warning) or on any exception (logged as an error).
        /// </summary>
        public static bool Run(string fileName, string args)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + fileName + " please install it.", LogMode.Warning, SourceThread.Service);
                    return false;
                }

                var processStartInfo = new ProcessStartInfo(fileName, args)
                {
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                using (var p = Process.Start(processStartInfo))
                {
                    p?.WaitForExit(2000);
                }
         
                return true;
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
                return false;
            }        
        }

        /// <summary>
        /// Runs chmod with arguments such as "700" or "+x", then "--" so that a path starting with
        /// '-' is not read as an option. Example: ("/tmp/x", "+x") gives  +x -- "/tmp/x". Returns
        /// true once chmod was started and waited on for up to 2 s; its exit code is not looked at.
        /// </summary>
        public static bool Chmod(string folder, string arguments)
        {
            try
            {
                if (!File.Exists(ApplicationChmod))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + ApplicationChmod + " please install it.", LogMode.Warning, SourceThread.Service);
                    return false;
                }

                var processStartInfo = new ProcessStartInfo(ApplicationChmod)
                {
                    Arguments = " " + arguments + " -- " + QuoteArgument(folder),
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                using (var p = Process.Start(processStartInfo))
                {
                    p?.WaitForExit(2000);
                }
         
                return true;
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
                return false;
            }        
        }

        /// <summary>
        /// Passes only a mount point, so mount looks the entry up in /etc/fstab for the device and
        /// type. It uses the same 200 s wait and exit-code rule as Umount.
        /// </summary>
        public static bool Mount(string mountPoint)
        {
            try
            {
                if (!File.Exists(ApplicationMount))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + ApplicationMount + " please install it.", LogMode.Warning, SourceThread.Service);
                    return false;
                }

                var processStartInfo = new ProcessStartInfo(ApplicationMount)
                {
                    Arguments = QuoteArgument(mountPoint),
                    RedirectStandardError =  true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                using (var mountStart = Process.Start(processStartInfo))
                {
                    if (mountStart != null) 
                    { 
                        mountStart.WaitForExit(200000);
                        if (mountStart.ExitCode == 0)
                        {
                            return true;
                        }
                        else return false;
                    }
                    return false;
                }
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
                return false;
            }
        }

        /// <summary>
        /// Starts eject with no arguments and returns at once without waiting for it to finish. A
        /// missing tool is logged as a warning and exceptions as errors.
        /// </summary>
        public static void Eject()
        {
            try
            {
                if (!File.Exists(ApplicationEject))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + ApplicationEject + " please install it.", LogMode.Warning, SourceThread.Service);
                    return;
                }

                var processStartInfo = new ProcessStartInfo(ApplicationEject)
                {
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                Process.Start(processStartInfo);
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
            }
        }

        /// <summary>
        /// Works like Eject: reboot is started and the method returns straight away without
        /// waiting.
        /// </summary>
        public static void Reboot()
        {
            try
            {
                if (!File.Exists(ApplicationReboot))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + ApplicationReboot + " please install it.", LogMode.Warning, SourceThread.Service);
                    return;
                }

                var processStartInfo = new ProcessStartInfo(ApplicationReboot)
                {
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                Process.Start(processStartInfo);
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
            }
        }

        /// <summary>
        /// Deletes with rm -f, which does not fail on a missing file, and waits up to 10 s. Without
        /// rm it logs a warning and falls back to File.Delete, which runs in this process and can
        /// throw.
        /// </summary>
        public static void DeleteFile(string filename)
        {
            if (!File.Exists(ApplicationRm))
            {
                Torrino.Shared.Logging.LogWriter.WriteLine("Application Required doesn't exist " + ApplicationRm + " please install it.", LogMode.Warning, SourceThread.Service);
                File.Delete(filename);
            }
            else
            {
                var processStartInfo = new ProcessStartInfo(ApplicationRm)
                {
                    Arguments = "-f -- " + QuoteArgument(filename),
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                using (var p = Process.Start(processStartInfo))
                {
                    p?.WaitForExit(10000);
                }
            }
        }

        /// <summary>
        /// Copies with cp -f, overwriting the destination, and waits up to 10 s without checking
        /// cp's exit code. Without cp it logs a warning and falls back to FileSystem.Copy.
        /// </summary>
        public static void CopyFile(string sourcefile, string destinationfile)
        {
            if (!File.Exists(ApplicationCp))
            {
                Torrino.Shared.Logging.LogWriter.WriteLine("Application Required doesn't exist " + ApplicationCp + " please install it.", LogMode.Warning, SourceThread.Service);
                FileSystem.Copy(sourcefile, destinationfile, true);
            }
            else
            {
                var processStartInfo = new ProcessStartInfo(ApplicationCp)
                {
                    Arguments = "-f " + QuoteArgument(sourcefile) + " " + QuoteArgument(destinationfile),
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                using (var p = Process.Start(processStartInfo))
                {
                    p?.WaitForExit(10000);
                }
            }
        }

        /// <summary>
        /// args goes directly in front of the quoted pattern with no separator, so it must end in a
        /// space: "-rf " and /tmp/x give -rf "/tmp/x". The pattern is quoted and no shell runs, so
        /// rm sees any wildcards literally. Waits up to 30 s. Without rm it falls back to
        /// File.Delete(pattern), which ignores args.
        /// </summary>
        public static void Delete(string pattern, string args)
        {
            if (!File.Exists(ApplicationRm))
            {
                Torrino.Shared.Logging.LogWriter.WriteLine("Application Required doesn't exist " + ApplicationRm + " please install it.", LogMode.Warning, SourceThread.Service);
                File.Delete(pattern);
            }
            else
            {
                var processStartInfo = new ProcessStartInfo(ApplicationRm)
                {
                    Arguments = args + QuoteArgument(pattern),
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                using (var p = Process.Start(processStartInfo))
                {
                    p?.WaitForExit(30000);
                }
            }
        }
        /// <summary>
        /// Plays one tone of 750 ms at 3000 Hz (beep's -l length and -f frequency) and returns
        /// without waiting.
        /// </summary>
        public static void BeepSuccess()
        {
            try
            {
                if (!File.Exists(ApplicationBeep))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + ApplicationBeep + " please install it.", LogMode.Warning, SourceThread.Service);
                    return;
                }

                var processStartInfo = new ProcessStartInfo(ApplicationBeep)
                {
                    Arguments = "-l 750 -f 3000",
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                Process.Start(processStartInfo);
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
            }
        }

        /// <summary>
        /// Unlike the other tools, no File.Exists check is made: "export" is a bare name that
        /// Process.Start resolves itself. The method returns without waiting, and any start failure
        /// is logged as an error.
        /// </summary>
        public static void ExportVariable(string var)
        {
            try
            {
                var processStartInfo = new ProcessStartInfo("export")
                {
                    Arguments = var,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                Process.Start(processStartInfo);
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);         
            }
        }

        /// <summary>
        /// Returns the combined text of several diagnostic commands, trimmed, or an empty string
        /// after logging any exception.
        /// </summary>
        public static string SystemInformation()
        {
            try
            {
                // Collects the output of lsusb (twice), free, df, ifconfig and route into
                // sysinfo in a new private folder under /tmp. The first line uses ">" to truncate
                // the file and the rest use ">>" to append.
                string tmpFolder = CreatePrivateTmpFolder();
                string tmpFile = tmpFolder + "/info";
                string tmpFile2 = tmpFolder + "/sysinfo";
                string content =
                    "#!/bin/sh" + "\n" +
                    "lsusb>" + tmpFile2 + "\n" +
                    "lsusb>>" + tmpFile2 + "\n" +
                    "free>>" + tmpFile2 + "\n" +
                    "df>>" + tmpFile2 + "\n" +
                    "ifconfig>>" + tmpFile2 + "\n" +
                    "route>>" + tmpFile2 + "\n";

                using (var writer = new StreamWriter(tmpFile))
                {
                    writer.Write(content);
                }

                Chmod(tmpFile, "+x");

                var processStartInfo = new ProcessStartInfo(tmpFile);

                using (var p = Process.Start(processStartInfo))
                {
                    // The six commands share one 30000 ms (30 s) wait, and whatever the file holds
                    // when the wait ends is returned.
                    p?.WaitForExit(30000);
                }

                var data = "";

                if (File.Exists(tmpFile2))
                {
                    using (var stream = new StreamReader(tmpFile2))
                    {
                        data = stream.ReadToEnd();
                    }
                }

                Directory.Delete(tmpFolder, true);

                return data.Trim();
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
            }

            return string.Empty;
            
        }

        /// <summary>
        /// Plays four tones of 750 ms at 500 Hz. Each is a separate process, and they are started
        /// back to back rather than each waiting for the previous tone to end.
        /// </summary>
        public static void BeepFailed()
        {
            try
            {
                if (!File.Exists(ApplicationBeep))
                {
                    LogWriter.WriteLine("Application Required doesn't exist " + ApplicationBeep + " please install it.", LogMode.Warning, SourceThread.Service);
                    return;
                }

                var processStartInfo = new ProcessStartInfo(ApplicationBeep)
                {
                    Arguments = "-l 750 -f 500",
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                Process.Start(processStartInfo);

                processStartInfo = new ProcessStartInfo(ApplicationBeep)
                {
                    Arguments = "-l 750 -f 500",
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                Process.Start(processStartInfo);

                processStartInfo = new ProcessStartInfo(ApplicationBeep)
                {
                    Arguments = "-l 750 -f 500",
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                Process.Start(processStartInfo);

                processStartInfo = new ProcessStartInfo(ApplicationBeep)
                {
                    Arguments = "-l 750 -f 500",
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                Process.Start(processStartInfo);
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(er.Message, LogMode.Error, SourceThread.Service);
            }
        }
    }
}
