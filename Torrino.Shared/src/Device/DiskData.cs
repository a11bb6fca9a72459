/*
 * Tracks disk state for one location by filling the inherited DiskData fields. DiskUsage reads the
 * mount table, probes a directory for write access, and measures used space against warning and
 * stop percentages. GetWriteStatus sets WriteAccess and WriteMessage, and GetDiskUsage sets the
 * space fields, Value, Message and Status. Thresholds and results stay on the instance between
 * calls, so a later GetDiskUsage call with non-positive levels reuses the levels from an earlier
 * call. Each method catches its own failures and reports them through messages or a list, not by
 * throwing.
 */
using System;

namespace Torrino.Shared.Device
{
    public class DiskData
    {
        public bool WriteAccess { get; set; }
        public string WriteMessage { get; set; } = "";
        public bool Recheck { get; set; }

        /// <summary>
        /// Both limits are compared with strict greater-than in GetDiskUsage: with the defaults,
        /// Value 90 stays Normal, 91 to 95 give Warning, and 96 or more give Stop.
        /// </summary>
        public int WarningLevel { get; set; } = 90;

        public int ThresholdLevel { get; set; } = 95;

        public int Value { get; set; } // percentage disk full
        public string Message { get; set; } = "";

        public string ExtraMessage { get; set; } = "";

        public DiskUsageStatus Status { get; set; } = DiskUsageStatus.Normal;

        /// <summary>
        /// Returns DiskPath with backslashes turned into forward slashes, e.g. C:\data becomes
        /// C:/data.
        /// </summary>
        public string Path => DiskPath.Replace('\\', '/');

        public long TotalSpace { get; set; }
        public long FreeSpace { get; set; }
        public long UsedSpace { get; set; }
        protected string DiskPath = "";
    }

    public class DiskUsage : DiskData
    {

        /// <summary>
        /// Public, static and writable, so every instance reads the same mount-table path, and it
        /// can be changed before GetDevices runs.
        /// </summary>
        public static string ProcMounts = "/proc/mounts";

        /// <summary>
        /// Read the devices mounted on this system
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<string> GetDevices()
        {
            var list = new System.Collections.Generic.List<string>();
            try
            {
                using (var r = new System.IO.StreamReader(ProcMounts))
                {
                    string[] part;
                    // Each line of the mount table is split on single spaces, and field 1 is taken
                    // as the mount point.
                    string[] results = r.ReadToEnd().Split('\n');
                    foreach (var z in results)
                    {
                        part = z.Split(' ');
                        // Skips lines with fewer than two fields, such as the empty string left
                        // after the final newline.
                        if (part.GetUpperBound(0) < 1) continue;
                        // Keeps only mount points that are absolute paths; the ordinal comparison
                        // avoids culture rules.
                        if (part[1].StartsWith("/", StringComparison.Ordinal))
                        {
                            list.Add(part[1]);
                        }
                    }
                }
            }
            catch (System.UnauthorizedAccessException) { }
            catch { }

            // Any exception is swallowed, so callers get whatever was added before the failure,
            // possibly an empty list, and cannot tell a read error from no mounts.
            return list;
        }

        public bool GetWriteStatus(string path, out string message)
        {
            try
            {
                // A null or empty path returns before WriteAccess and WriteMessage are reset, so
                // both keep their values from the previous call.
                if (string.IsNullOrEmpty(path))
                {
                    message = "Path cannot be null or empty.";
                    return false;
                }

                // Ensures the probe file names are joined as children of the directory.
                if (!path.EndsWith(Common.Folders.DirSeperator, StringComparison.Ordinal)) path += Common.Folders.DirSeperator;

                WriteMessage = "";
                WriteAccess = false;
                if (!System.IO.Directory.Exists(path))
                {
                    // Creating a missing directory is part of the probe; if it fails, the catch
                    // blocks handle it like a failed write.
                    System.IO.Directory.CreateDirectory(path);
                }

                // Probe files left from an earlier run are removed first, so StreamWriter creates
                // a fresh file.
                if (System.IO.File.Exists(path + "ims.txt")) System.IO.File.Delete(path + "ims.txt");
                if (System.IO.File.Exists(path + "dlp.txt")) System.IO.File.Delete(path + "dlp.txt");

                // The actual write test: creating and writing this file throws if the directory
                // cannot be written to.
                using (var s = new System.IO.StreamWriter(path + "ims.txt"))
                {
                    s.Write("test");
                }

                // Both probe files are deleted again, so a successful check leaves no probe files
                // behind, though it may have created the directory.
                if (System.IO.File.Exists(path + "dlp.txt")) System.IO.File.Delete(path + "dlp.txt");
                if (System.IO.File.Exists(path + "ims.txt")) System.IO.File.Delete(path + "ims.txt");
                WriteMessage = "Write Access OK";
                message = WriteMessage;
                WriteAccess = true;
                Logging.LogWriter.WriteLine("Access to " + path + " OK", Logging.LogMode.Information, Logging.SourceThread.Ui);
                return true;
            }
            catch (System.UnauthorizedAccessException ex)
            {
                // On failure, WriteAccess stays false from the reset above; WriteMessage gets a
                // prefix, while the out message holds only the exception text.
                WriteMessage = "Unauthorised Write Access Failed: " + ex.Message;
                message = ex.Message;
                return false;
            }
            catch (System.IO.IOException ex)
            {
                WriteMessage = "Write Access Failed: " + ex.Message;
                message = ex.Message;
                return false;
            }
            catch (Exception ex)
            {
                WriteMessage = "Write Access Failed: " + ex.Message;
                message = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Get the diskspace of the current directory or the one supplied as an argument. Returns a string containing the % used
        /// </summary>
        /// <param name="driveletter">The current directory or an alternate can be supplied</param>
        /// <param name="warning">The warning level for percentage full</param>
        /// <param name="stop">The level which stops the playback because disk is fulle</param>
        /// <returns></returns>
        public virtual string GetDiskUsage(string driveletter, int warning, int stop)
        {
            try
            {
                // Non-positive levels leave the current thresholds in place, starting from 90 and
                // 95, so passing 0 keeps earlier values.
                if (stop > 0) ThresholdLevel = stop;
                if (warning > 0) WarningLevel = warning;
                if (string.IsNullOrEmpty(driveletter))
                {
                    return "No drive or mount point specified.";
                }

                // Paths beginning with a slash are rejected, so mount points returned by
                // GetDevices cannot be measured here.
                if (driveletter.StartsWith("/"))
                {
                    return "Incorrect format for current operating system.";
                }

                var drive = new System.IO.DriveInfo(driveletter);
                // Used space is total minus the space available to the current user, so
                // quota-limited space counts as used.
                UsedSpace = drive.TotalSize - drive.AvailableFreeSpace;
                TotalSpace = drive.TotalSize;
                FreeSpace = drive.AvailableFreeSpace;
                // Example: 500 GB total with 40 GB available gives 460 GB used, or 92.0 percent;
                // Value becomes 92, which is above 90 but not 95, so Status is Warning.
                // Convert.ToInt32 rounds half to even, so 90.5 becomes 90. A zero TotalSize gives
                // NaN, which Convert.ToInt32 rejects, and control lands in the catch.
                double s = Convert.ToDouble(UsedSpace) / Convert.ToDouble(TotalSpace) * 100;
                Message = (Convert.ToString(Convert.ToInt32(s)) + "% Used");
                Value = Convert.ToInt32(s);
                if (Value > ThresholdLevel)
                {
                    Status = DiskUsageStatus.Stop;
                }
                else if (Value > WarningLevel)
                {
                    Status = DiskUsageStatus.Warning;
                }
                else
                {
                    Status = DiskUsageStatus.Normal;
                }
                return Message;
            }
            catch (Exception ex)
            {
                // On error only Message changes; Value, Status and the space fields keep the
                // previous call's results.
                Logging.LogWriter.WriteLine("Disk Space " + ex.Message, Logging.LogMode.Error, Logging.SourceThread.Downloader);
                Message = ex.Message;
                return Message;
            }
        }
    }
}
