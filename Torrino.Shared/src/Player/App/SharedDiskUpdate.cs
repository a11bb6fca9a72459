/*
 * Polls for offline update media and applies it to the player. A worker thread started by Start
 * calls ProcessStorageUpdate every five seconds: first for the configured device at its mount
 * point, then for every other path GetUpdatePaths finds holding an offline-update folder. For each
 * channel whose database CheckDatabaseIsValid installs, playback stops, the pre-update script
 * runs, the channel reinitialises and media files are copied. A marker file named after the
 * licence key is then written to the media, a certificate is created, the post-update script runs
 * and a restart is requested; the marker makes later polls skip that media.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Torrino.Shared.Configuration;
using Torrino.Shared.Device;
using Torrino.Shared.Encryption;
using Torrino.Shared.Logging;
using Torrino.Shared.Player.Downloader;
using Torrino.Shared.Utilities;

namespace Torrino.Shared.Player.App
{
    public class SharedDiskUpdate : SharedDownloader, IDiskUpdate
    {
        public const string FilePreUpdateScript = "pre-update.sh";
        public const string FilePostUpdateScript = "post-update.sh";
        public const string FileUpdateInstruction = "update.txt";
        /// <summary>
        /// Fixed locations probed on each poll; each one and its direct subfolders go through
        /// IsUpdate, and the whole list is returned unfiltered when path discovery throws.
        /// </summary>
        public static string[] CommonMountPoints = { "/mnt", "/mnt/sdcard", "/mnt/media_rw", "/mnt/usb_storage", "/mnt/usb", "/mnt/external_sd", "/mnt/internal_sd", "/storage", "/media", "/mnt/usb_storage/USB_DISK0/udisk0", "/mnt/usb_storage/USB_DISK0" };
        /// <summary>
        /// Worker created by Start and aborted by Stop; null while stopped.
        /// </summary>
        private Thread _storageUpdateThread;

        public SharedDiskUpdate(DownloadConfiguration settings) : base(settings)
        {
        }

        private void StorageUpdateProcess()
        {
            while (!DownloadPlayer.ModeShutdownApp)
            {
                try
                {
                    LogMessage("USB daemon running DeviceMountedbyOs:" + Settings.DeviceMountedbyOs, LogMode.Debug,
                        SourceThread.Downloader);

                    // When the OS does not mount media itself, a device path and a mount point
                    // must both be configured, or the poll sleeps five seconds and skips the
                    // auto-detected paths as well.
                    if (!Settings.DeviceMountedbyOs)
                    {
                        if (String.IsNullOrEmpty(Settings.DeviceUpdate))
                        {
                            Thread.Sleep(5000);
                            continue;
                        }

                        if (String.IsNullOrEmpty(Settings.DeviceMountPoint))
                        {
                            Thread.Sleep(5000);
                            continue;
                        }

                        // A configured device whose file has disappeared but is still reported as
                        // mounted is unmounted, clearing the stale mount.
                        if (!File.Exists(Settings.DeviceUpdate))
                            if (Exec.IsMounted(Settings.DeviceUpdate))
                                Exec.Umount(Settings.DeviceUpdate);
                    }

                    // The configured device and mount point are always tried first; in OS-mounted
                    // mode ProcessStorageUpdate skips the device checks and only inspects the
                    // mount point.
                    ProcessStorageUpdate(Settings.DeviceUpdate, Settings.DeviceMountPoint,
                        Settings.DeviceFileSystem,
                        DownloadPlayer.GeneralSettings.DataPath, DownloadPlayer.GeneralSettings.MediaPath);

                    var paths = GetUpdatePaths();

                    foreach (var t in paths)
                    {
                        // The configured mount point was just handled, so it is not processed a
                        // second time; other repeated paths return early once their marker file
                        // exists.
                        if (t == Settings.DeviceMountPoint) continue;

                        ProcessStorageUpdate(Settings.DeviceUpdate, t,
                            Settings.DeviceFileSystem,
                            DownloadPlayer.GeneralSettings.DataPath, DownloadPlayer.GeneralSettings.MediaPath);
                    }

                    Thread.Sleep(5000);
                }
                catch (ThreadAbortException)
                {
                    // Abort ends the loop; any other exception is logged and the loop polls again
                    // at once, since the five-second sleep sits inside the try.
                    return;
                }
                catch (Exception ex)
                {
                    LogMessage("StorageUpdateProcess " + ex.Message, LogMode.Error, SourceThread.Downloader);
                }
            }
        }

        /// <summary>
        /// Gathers candidate paths from the fixed mount points, their immediate subfolders, and the
        /// mount-point field of every line in the mounts file; the same path can be added more than
        /// once.
        /// </summary>
        private string[] GetUpdatePaths()
        {
            var updatePaths = new List<string>();
            try
            {
                foreach (var t in CommonMountPoints)
                {
                    LogMessage("USB checking path " + t, LogMode.Debug, SourceThread.Downloader);

                    if (IsUpdate(t)) updatePaths.Add(t);

                    // Listing subfolders may be refused for one mount point; this inner catch lets
                    // the scan carry on with the next.
                    try
                    {
                        if (!Directory.Exists(t)) continue;

                        var subfolders = Directory.GetDirectories(t);
                        foreach (var t1 in subfolders)
                        {
                            LogMessage("USB checking subfolder " + t1, LogMode.Debug, SourceThread.Downloader);

                            if (IsUpdate(t1)) updatePaths.Add(t1);
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        //ignore catch and carry on
                    }
                }

                if (File.Exists(DiskUsage.ProcMounts))
                    using (var reader = new StreamReader(DiskUsage.ProcMounts))
                    {
                        var mounts = reader.ReadToEnd().Split(new[] { '\n' });
                        foreach (var mount in mounts)
                        {
                            // The second whitespace-separated field is taken as the mount point,
                            // so '/dev/sda1 /media/usb vfat rw 0 0' yields /media/usb.
                            var deviceMount = mount.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            // Lines with fewer than two fields, such as the empty string after the
                            // final newline, are skipped.
                            if (deviceMount.GetUpperBound(0) < 1) continue;

                            LogMessage("USB checking subfolder " + deviceMount[1], LogMode.Debug, SourceThread.Downloader);

                            if (IsUpdate(deviceMount[1])) updatePaths.Add(deviceMount[1]);
                        }
                    }

                LogMessage("USB paths found " + updatePaths.Count, LogMode.Debug, SourceThread.Downloader);

                return updatePaths.ToArray();
            }
            catch (Exception ex)
            {
                LogMessage("GetUpdatePaths " + ex.Message, LogMode.Error, SourceThread.Downloader);
                // On failure the fixed list is returned unchecked; ProcessStorageUpdate tests each
                // path itself, so unsuitable entries are still ignored.
                return CommonMountPoints;
            }

        }

        /// <summary>
        /// A path qualifies only if it exists, has no marker file named after the licence key and
        /// contains the offline-update folder; any error counts as not an update.
        /// </summary>
        private bool IsUpdate(string path)
        {
            try
            {
                if (!Directory.Exists(path)) return false;

                if (File.Exists(Path.Combine(path, DownloadPlayer.GeneralSettings.LicenceKey))) return false;

                return Directory.Exists(Path.Combine(path, Common.Folders.DirUpdateOffline));
            }
            catch (Exception ex)
            {
                LogMessage("IsUpdate " + ex.Message, LogMode.Error, SourceThread.Downloader);
                return false;
            }
        }

        /// <summary>
        /// Applies one storage update end to end. In non-OS-mounted mode the device file must
        /// exist, and the device is mounted when the offline-update folder is not already visible;
        /// a failed mount waits five seconds and gives up for this poll.
        /// </summary>
        protected void ProcessStorageUpdate(string storageDevice, string mountPoint, string fileSystemType,
            string databasePath, string mediaPath)
        {
            try
            {
                LogMessage("USB checking " + storageDevice + " on " + mountPoint + " as " + fileSystemType,
                    LogMode.Debug, SourceThread.Downloader);

                if (!Settings.DeviceMountedbyOs)
                {
                    if (!File.Exists(storageDevice)) return;

                    if (!Directory.Exists(Path.Combine(mountPoint, Common.Folders.DirUpdateOffline)))
                    {
                        if (Settings.DeviceMountedbyOs)
                        {
                            Thread.Sleep(5000);
                            return;
                        }

                        if (!Exec.Mount(storageDevice, mountPoint, fileSystemType))
                        {
                            LogMessage(
                                "USB attached unable to mount " + storageDevice + " on " + mountPoint + " as " +
                                fileSystemType, LogMode.Warning, SourceThread.Downloader);
                            Thread.Sleep(5000);
                            return;
                        }
                    }
                }

                // The marker file is written on success and on a disk-space abort, so media
                // already processed is never applied again.
                if (File.Exists(Path.Combine(mountPoint, DownloadPlayer.GeneralSettings.LicenceKey))) return;

                if (!Directory.Exists(Path.Combine(mountPoint, Common.Folders.DirUpdateOffline)))
                {
                    // In OS-mounted mode most probed paths lack the folder, so it waits quietly
                    // instead of warning.
                    if (Settings.DeviceMountedbyOs)
                    {
                        Thread.Sleep(5000);
                        return;
                    }

                    LogMessage("USB attached but not valid update", LogMode.Warning, SourceThread.Downloader);
                    return;
                }

                // Channels are numbered from 1 and the loop stops below TotalChannels, so with
                // TotalChannels 3 only channels 1 and 2 are processed.
                var channelNo = 1;
                while (channelNo < DownloadPlayer.TotalChannels)
                {
                    // A channel is updated only after its database has been installed from the
                    // media; otherwise the next channel is tried.
                    if (!CheckDatabaseIsValid(DownloadPlayer.GeneralSettings.LicenceKey, channelNo, mountPoint,
                            Path.Combine(databasePath, channelNo.ToString()),
                            Path.Combine(mountPoint, Common.Folders.DirUpdateOffline)))
                    {
                        LogMessage("USB attached but not valid update for this license channel " + channelNo,
                            LogMode.Warning, SourceThread.Downloader);
                        channelNo++;
                        continue;
                    }

                    LogMessage("USB update running, pausing playback.", LogMode.Warning, SourceThread.Downloader);
                    // Playback is stopped and downloads held off before scripts and files touch
                    // this channel's data.
                    DownloadPlayer.Channels[channelNo].RequestCommand(PlayerCommands.UpdateStop);

                    DelayDownloads(10);

                    LogMessage("USB running pre-update scripts.", LogMode.Warning, SourceThread.Downloader);

                    // The pre-update script on the media runs as root once for every channel being
                    // updated.
                    Exec.RunInTmpAsRoot(Path.Combine(mountPoint, FilePreUpdateScript), int.MaxValue);

                    LogMessage("USB update re-initialise downloader.", LogMode.Warning, SourceThread.Downloader);

                    // Reinit makes the channel reload the newly copied database. The first
                    // one-second sleep comes before Initalising is polled, so a flag not yet
                    // raised is not taken as finished.
                    DownloadPlayer.Channels[channelNo].RequestCommand(PlayerCommands.Reinit, true);

                    Thread.Sleep(1000);
                    while (DownloadPlayer.Channels[channelNo].Initalising)
                    {
                        Thread.Sleep(1000);
                    }

                    DelayDownloads(10);

                    // Media files are copied flat into mediaPath by file name, with free space
                    // checked before each one.
                    var mediaFiles = GetAllMediaFiles(mountPoint, channelNo);
                    foreach (var t in mediaFiles)
                    {
                        if (String.IsNullOrEmpty(t)) continue;

                        UpdateUi("Checking " + t);

                        // When the disk usage monitor reports Stop, FAILED is written into the
                        // marker file and the whole update ends; this media is not retried and
                        // later channels are not processed.
                        if (DiskUsageMonitor.Status.Equals(Shared.Device.DiskUsageStatus.Stop))
                        {
                            FileSystem.Touch(Path.Combine(mountPoint, DownloadPlayer.GeneralSettings.LicenceKey),
                                "FAILED: Disk space threshold met, update aborted.");

                            return;
                        }

                        LogMessage("Copying " + t + " to " + mediaPath, LogMode.Information, SourceThread.Downloader);
                        FileSystem.Copy(t, Path.Combine(mediaPath, Path.GetFileName(t)));
                    }

                    LogMessage("USB starting player.", LogMode.Warning, SourceThread.Downloader);

                    DownloadPlayer.Channels[channelNo].RequestCommand(PlayerCommands.UpdateStart);
                    channelNo++;
                }

                // This tail runs even when no channel accepted the update. The marker gets OK, a
                // certificate is created and the post-update script runs once. In non-OS-mounted
                // mode the device is then unmounted, and a restart is requested.
                LogMessage("USB update completed.", LogMode.Warning, SourceThread.Downloader);

                FileSystem.Touch(Path.Combine(mountPoint, DownloadPlayer.GeneralSettings.LicenceKey),
                    "OK");

                Certificate.Create(DownloadPlayer.GeneralSettings.LicenceKey,
                    DownloadPlayer.GeneralSettings.MachineKey,
                    DownloadPlayer.GeneralSettings.ApplicationPath,
                    DownloadPlayer.GeneralSettings.DaysOfflineAllowed);

                LogMessage("USB running post-update scripts.", LogMode.Warning, SourceThread.Downloader);

                Exec.RunInTmpAsRoot(Path.Combine(mountPoint, FilePostUpdateScript),
                    int.MaxValue);

                if (!Settings.DeviceMountedbyOs)
                {
                    if (!Exec.Umount(storageDevice))
                        LogMessage("Error failed to un-mount " + mountPoint, LogMode.Error, SourceThread.Downloader);
                }

                RequestRestart(1);

            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                LogMessage("ApplyStorageUpdate " + ex.Message, LogMode.Error, SourceThread.Downloader);
            }
        }

        /// <summary>
        /// Returns the files directly inside the mount root and its media folder whose type
        /// PlayItem.ParseMediaType recognises; deeper subfolders are not searched. If the media
        /// folder is missing, listing it throws and the root files found so far are returned.
        /// </summary>
        private List<string> GetAllMediaFiles(string mountPoint, int channelNo)
        {
            var fileList = new List<string>();
            try
            {
                var paths = new[]
                {
                    mountPoint,
                    Path.Combine(mountPoint, Common.Folders.DirMedia)
                };

                foreach (var t in paths)
                {
                    var mediaFiles = Directory.GetFiles(t);
                    foreach (var t1 in mediaFiles)
                    {
                        var playItem = new PlayItem();

                        if (playItem.ParseMediaType(String.Empty, t1, String.Empty, String.Empty, String.Empty, 0) ==
                            PlayItemType.Unknown) continue;

                        fileList.Add(t1);
                    }
                }

                return fileList;

            }
            catch (Exception ex)
            {
                LogMessage("GetAllMediaFiles " + ex.Message, LogMode.Error, SourceThread.Downloader);
                return fileList;
            }

        }

        /// <summary>
        /// Installs the channel's data.db from the media and reports whether it did. A data.db at
        /// the media root wins outright and is copied for every channel asked, with no further
        /// check. Otherwise each group folder holding an instruction file is copied to a
        /// per-channel temp folder and its instructions decrypted. The first matching line there
        /// triggers an md5 check and a copy of that folder's database.
        /// </summary>
        private bool CheckDatabaseIsValid(string licenseKey, int channelNo, string mountPoint, string databasePath,
            string offlineUpdatePath)
        {

            try
            {
                if (File.Exists(Path.Combine(mountPoint,  "data.db")))
                {
                    LogMessage("Copying data.db to " + databasePath, LogMode.Information, SourceThread.Downloader);

                    if (!FileSystem.Copy(Path.Combine(mountPoint,  "data.db"), Path.Combine(databasePath, "data.db")))
                    {
                        LogMessage("Unable to copy data.db aborting.", LogMode.Error, SourceThread.Downloader);
                        return false;
                    }
                    return true;
                }

                foreach (var folder in Directory.GetDirectories(offlineUpdatePath))
                {

                    if (!File.Exists(Path.Combine(folder, FileUpdateInstruction))) continue;

                    // The temp folder is emptied for each group folder, so files from a previous
                    // group never mix with this one's.
                    var remountPath = Path.Combine(DownloadPlayer.GeneralSettings.UpdateTmp, channelNo.ToString());

                    FileSystem.CreateDirectory(remountPath);
                    FileSystem.DeleteFiles(remountPath, "*");

                    var sourceUpdateFile = Path.Combine(folder, FileUpdateInstruction);
                    var sourceDatabase = Path.Combine(folder, "data.db");
                    var sourceMd5Check = Path.Combine(folder, "data.db.md5");

                    var mountUpdateFile = Path.Combine(remountPath, FileUpdateInstruction);
                    var mountDatabase = Path.Combine(remountPath, "data.db");
                    var mountMd5Check = Path.Combine(remountPath, "data.db.md5");

                    var copyUpdateFile = FileSystem.Copy(sourceUpdateFile, mountUpdateFile, true);
                    var copyDatabase = FileSystem.Copy(sourceDatabase, mountDatabase, true);
                    var copyMd5Check = FileSystem.Copy(sourceMd5Check, mountMd5Check, true);

                    // The instruction file is decrypted with the shared file token, decoded as
                    // ASCII and stripped of NUL characters before being split into lines.
                    var fileEncryption =
                        new FileEncryption(Common.Security.File.Token());

                    var enc = new ASCIIEncoding();
                    var strApplyUpdate = enc.GetString(fileEncryption.DecryptFile(mountUpdateFile,
                        Common.Security.File.Token())).Replace("\0", "");

                    var files = strApplyUpdate.Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    // The folder name must be an integer group number, which each instruction line
                    // has to match.
                    var groupFolder = new FileInfo(folder).Name;

                    int groupNo;
                    if (!int.TryParse(groupFolder, out groupNo))
                    {
                        LogMessage("Channel group folder name invalid: " + groupFolder + " from: " + folder,
                            LogMode.Verbose, SourceThread.Downloader);
                        continue;
                    }

                    // Starts at the second line, so the first line is never treated as an
                    // instruction; a line needs at least three tab-separated columns: licence,
                    // channel and group.
                    for (var i = 1; i < files.GetUpperBound(0) + 1; i++)
                    {
                        var columns = files[i].Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        if (columns.Length < 3)
                        {
                            LogMessage(String.Format("Update instruction, invalid number of items on line: {0}", i),
                                LogMode.Verbose, SourceThread.Downloader);
                            continue;
                        }

                        if (String.IsNullOrEmpty(columns[0]))
                        {
                            LogMessage("Update instruction, license invalid: " + columns[0], LogMode.Verbose,
                                SourceThread.Downloader);
                            continue;
                        }

                        int updateChannelNo;
                        if (!int.TryParse(columns[1], out updateChannelNo))
                        {
                            LogMessage("Update instruction, channel  iinvalid: " + columns[1], LogMode.Verbose,
                                SourceThread.Downloader);
                            continue;
                        }

                        int updateGroupNo;
                        if (!int.TryParse(columns[2], out updateGroupNo))
                        {
                            LogMessage("Update instruction, channel group invalid: " + columns[2], LogMode.Verbose,
                                SourceThread.Downloader);
                            continue;
                        }

                        // In folder 2, the line 'KEY\t1\t2' applies only to channel 1; a line
                        // naming group 3 is logged and skipped.
                        if (channelNo != updateChannelNo || !(groupNo == updateGroupNo))
                        {
                            LogMessage(
                                String.Format("Update instruction, channel group folder: {0} does not apply to channel: {1}",
                                    groupFolder, channelNo), LogMode.Information, SourceThread.Downloader);
                            continue;
                        }

                        // The licence column must equal this player's licence key or the ***ALL***
                        // wildcard.
                        if (columns[0].Trim() != licenseKey && columns[0].Trim() != "***ALL***")
                            continue;

                        LogMessage("Update instruction, valid license key found: " + columns[0].Trim(),
                            LogMode.Information, SourceThread.Downloader);

                        
                        // The database copied to the temp folder must pass its md5 check before it
                        // replaces the channel's database; a failure ends the whole check for this
                        // channel.
                        if (!Md5Sum.VerifyMd5File(mountDatabase))
                        {
                            LogMessage("Database failed md5sum check data.db aborting.", LogMode.Error, SourceThread.Downloader);
                            return false;
                        }

                        LogMessage("Copying data.db to " + databasePath, LogMode.Information, SourceThread.Downloader);

                        if (!FileSystem.Copy(mountDatabase, Path.Combine(databasePath, "data.db")))
                        {
                            LogMessage("Database failed to copy data.db aborting.", LogMode.Error, SourceThread.Downloader);
                            return false;
                        }

                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                LogMessage("CheckValidUpdate " + ex.Message, LogMode.Error, SourceThread.Downloader);
                return false;
            }
        }

        public override void Start()
        {
            _storageUpdateThread = new Thread(StorageUpdateProcess)
            {
                Name = "CDUSBUpdate",
                Priority = ThreadPriority.BelowNormal
            };
            _storageUpdateThread.Start();
            Thread.Sleep(0);
        }

        /// <summary>
        /// Aborts the worker, which the poll loop catches and returns from; a second call does
        /// nothing because the field is cleared.
        /// </summary>
        public override void Stop()
        {
            if (_storageUpdateThread == null) return;
            _storageUpdateThread.Abort();

            _storageUpdateThread = null;
        }
    }
}
