/*
 * Downloads a channel's music database from the server when it has changed, verifies it against an
 * MD5 checksum and copies it into the channel folder, then refreshes the zone image and playback
 * rules. CheckforUpdate drives the sequence: it checks the allowed download window (unless
 * forced), then runs Initalize, UpdateRequired, GetDatabase and CommitDatabase in that order,
 * stopping at the first that returns false. Initalize sets the path properties the later steps
 * read, and UpdateRequired sets Zone, which GetDatabase and DownloadChannelImage depend on. A
 * static lock makes database downloads from all instances run one at a time.
 */
using Torrino.Shared.Common;
using Torrino.Shared.Configuration;
using Torrino.Shared.Device;
using Torrino.Shared.Logging;
using Torrino.Shared.Database;
using Torrino.Shared.Downloader;
using Torrino.Shared.Utilities;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Api;
using System;
using System.Globalization;
using System.IO;

namespace Torrino.Shared.Player
{
    public class DownloadDatabase
    {
        public const string FilePlayerDatabase = "data.db";
        public const string FileZoneImage = "zone.png";
        public const string FilePlaybackRules = "rules.json";
        public const string ExtDatabase = ".db";

        /// <summary>
        /// Static, so it is shared by every instance and only one channel downloads a database at a
        /// time.
        /// </summary>
        private static readonly object _downloadLock = new object();
        /// <summary>
        /// Set by UpdateRequired from the server; null until that call succeeds.
        /// </summary>
        public ZoneCore Zone { get; set; }

        /// <summary>
        /// Set by Initalize: DatabasePath is storageRoot/DirDatabase, ChannelPath adds the channel
        /// index, CheckSumPath is a staging folder under it, and DatabaseFile and FinalDatabaseFile
        /// are data.db in the staging and channel folders.
        /// </summary>
        private string DatabasePath { set; get; }
        private string ChannelPath { set; get; }
        private string CheckSumPath { set; get; }
        private string FinalDatabaseFile { set; get; }
        private string DatabaseFile { set; get; }

        /// <summary>
        /// Builds rootPath/DirDatabase/&lt;index&gt;/&lt;DirDatabase&gt;.db; e.g. channel 2 gives a
        /// file inside the folder DirDatabase/2 named after DirDatabase with the .db extension.
        /// </summary>
        public static string DatabasePathFile(string rootPath, int channelIndex)
        {
            return Path.Combine(rootPath, Folders.DirDatabase, channelIndex.ToString(), Folders.DirDatabase + ExtDatabase);
        }

        /// <summary>
        /// Returns true only when a new database was downloaded, verified and committed; the image
        /// and rules downloads that follow do not change the result. An exception while checking
        /// the download window is only logged, and the update then goes ahead as if the window were
        /// open.
        /// </summary>
        public bool CheckforUpdate(bool forceDownload, string storageRoot, ChannelConfiguration channelConfig, DownloadConfiguration downloadConfig, GeneralConfiguration systemConfig)
        {
            try
            {
                if (!forceDownload)
                {
                    if (!DownloadHelper.DownloadTimeReady(downloadConfig.AllowedDownloadDays, downloadConfig.AllowedDownloadHours))
                    {
                        return false;
                    }
                }
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine(channelConfig.Index, exp.Message, LogMode.Error, SourceThread.Player);
            }
            try
            {
                if (!Initalize(channelConfig.Index, storageRoot))
                {
                    return false;
                }

                if (!UpdateRequired(forceDownload, channelConfig, downloadConfig, systemConfig))
                {
                    return false;
                }

                if (!GetDatabase(Zone, CheckSumPath, DatabaseFile, channelConfig, downloadConfig, systemConfig))
                {
                    return false;
                }

                // The image and rules are only refreshed after a successful commit.
                if (!CommitDatabase(channelConfig))
                {
                    return false;
                }

                //IMAGE . Download a copy of the zone image and store it in channel folder.....
                DownloadChannelImage(channelConfig, downloadConfig, systemConfig);

                // PLAYBACK RULES 
                DownloadPlaybackRules(storageRoot, channelConfig, downloadConfig, systemConfig);

                LogWriter.WriteLine(channelConfig.Index, "Downloaded Database Complete.", LogMode.Information, SourceThread.Player);
                return true;
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine(channelConfig.Index, "Downloading Database Failed: " + exp.Message, LogMode.Error, SourceThread.Player);
                return false;
            }
        }

        public static string RulesFile(string storageRoot, int channelIndex)
        {
            return Path.Combine(storageRoot, Folders.DirDatabase, channelIndex.ToString(), FilePlaybackRules);
        }

        /// <summary>
        /// The existing rules file is deleted first, so when GetTelemetryInSeconds is 0 or the
        /// server returns null the channel is left with no rules file. Errors are logged and not
        /// rethrown.
        /// </summary>
        private void DownloadPlaybackRules(string storageRoot, ChannelConfiguration channelConfig, DownloadConfiguration downloadConfig, GeneralConfiguration systemConfig)
        {
            try
            {
                var fileProfiles = RulesFile(storageRoot, channelConfig.Index);
                if (File.Exists(fileProfiles))
                {
                    FileSystem.DeleteFile(fileProfiles);
                }
                if (channelConfig.GetTelemetryInSeconds == 0)
                {
                    return;
                }
                var playerClient = new PlayerClient(downloadConfig.Clone(), SourceThread.Player);
                var triggers = playerClient.GetZoneTriggers(systemConfig.LicenceKey, channelConfig.ZoneId);
                if (triggers == null)
                {
                    LogWriter.WriteLine(channelConfig.Index, "DownloadPlaybackRules returned null.", LogMode.Warning, SourceThread.Player);
                    return;
                }
                File.WriteAllText(fileProfiles, JsonSerializer.Serialize(triggers));
             }
            catch (Exception exp)
            {
                LogWriter.WriteLine(channelConfig.Index, "DownloadPlaybackRules Failed." + exp.Message, LogMode.Error, SourceThread.Player);

            }
        }
        /// <summary>
        /// Creates the folder chain and removes any data.db and data.db.md5 left in the staging
        /// folder, so the existence and checksum checks in GetDatabase only see freshly downloaded
        /// files.
        /// </summary>
        private bool Initalize(int channelIndex, string storageRoot)
        {
            try
            {
                DatabasePath = Path.Combine(storageRoot, Folders.DirDatabase);
                ChannelPath = Path.Combine(DatabasePath, channelIndex.ToString());
                CheckSumPath = Path.Combine(ChannelPath, Folders.DirDatabaseCheck);
                FinalDatabaseFile = Path.Combine(ChannelPath, FilePlayerDatabase);
                DatabaseFile = Path.Combine(CheckSumPath, FilePlayerDatabase);

                FileSystem.CreateDirectory(DatabasePath);
                FileSystem.CreateDirectory(ChannelPath);
                FileSystem.CreateDirectory(CheckSumPath);

                var checkdataFile = Path.Combine(CheckSumPath, FilePlayerDatabase);
                if (File.Exists(checkdataFile))
                {
                    FileSystem.DeleteFile(checkdataFile);
                }

                var checkdataFilemd5 = Path.Combine(CheckSumPath, "data.db.md5");
                if (File.Exists(checkdataFilemd5))
                {
                    FileSystem.DeleteFile(checkdataFilemd5);
                }
                return true;
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine(channelIndex, "Check for updates failed to initialise: " + exp.Message, LogMode.Error, SourceThread.Player);
                return false;
            }
        }

        /// <summary>
        /// After the zone is fetched, forceUpdate skips the remaining checks. Otherwise a
        /// non-positive server group id aborts, and a changed channel group or LastUpdated value
        /// triggers a download.
        /// </summary>
        private bool UpdateRequired(bool forceUpdate, ChannelConfiguration channelConfig, DownloadConfiguration downloadConfig, GeneralConfiguration systemConfig)
        {
            var playerClient = new PlayerClient(downloadConfig.Clone(), SourceThread.Player);
            try
            {
                Zone = playerClient.GetPlayerZone(systemConfig.LicenceKey,channelConfig.Index);
                if (Zone == null)
                {
                    LogWriter.WriteLine(channelConfig.Index, "GetPlayerZone Failed.  Aborting.", LogMode.Warning, SourceThread.Player);
                    return false;
                }

                if (forceUpdate)
                {
                    return true;
                }

                if (Zone.ChannelGroupId <= 0)
                {
                    LogWriter.WriteLine(channelConfig.Index, "Invalid GroupId", LogMode.Error, SourceThread.Player);
                    return false;
                }

                if (channelConfig.ChannelGroupId != Zone.ChannelGroupId)
                {
                    LogWriter.WriteLine(channelConfig.Index, "Update required, GroupId changed.", LogMode.Information, SourceThread.Player);
                    return true;
                }

                // Both times are compared as yyyyMMddHHmmss strings, so differences below one
                // second are ignored. The server time is converted to UTC, while the stored string
                // is parsed with en-GB day/month order and not converted.
                var serverDate = Zone.LastUpdated.ToUniversalTime();
                var serverDateTime = serverDate.ToString("yyyyMMddHHmmss");
                var clientDate = Convert.ToDateTime(channelConfig.LastUpdated, new CultureInfo("en-GB"));
                if (serverDateTime != clientDate.ToString("yyyyMMddHHmmss"))
                {
                    LogWriter.WriteLine(channelConfig.Index, "Update required, LastUpdated changed.", LogMode.Information, SourceThread.Player);
                    return true;
                }
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine(channelConfig.Index, "UpdateRequired Failed.  Aborting." + exp.Message, LogMode.Error, SourceThread.Player);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Static and given the zone and paths as arguments; holds _downloadLock for the whole
        /// download and verification. Unless DownloadDatabaseFromAltDownloadUrl is set,
        /// AltDownloadUrl is blanked on the clone before the client is built.
        /// </summary>
        private static bool GetDatabase(ZoneCore zone, string checkSumPath, string databaseFile, ChannelConfiguration channelConfig, DownloadConfiguration downloadConfig, GeneralConfiguration systemConfig)
        {
            LogWriter.WriteLine(channelConfig.Index, "Waiting to get database.", LogMode.Information, SourceThread.Player);
            lock (_downloadLock)
            {
                LogWriter.WriteLine(channelConfig.Index, "Entered database download.", LogMode.Information, SourceThread.Player);
                var apiconfig = downloadConfig.Clone();
                if (!apiconfig.DownloadDatabaseFromAltDownloadUrl)
                    apiconfig.AltDownloadUrl = "";
                var downloadClient = new DownloadClient(apiconfig, systemConfig.LicenceKey, SourceThread.Player);
                try
                {
                    // Both files land in the staging folder; the server path is
                    // DirServerGroups/<groupId>/data.db and the checksum sits beside it.
                    if (downloadClient.DownloadFile(Folders.DirServerGroups + "/" + zone.ChannelGroupId.ToString() + "/data.db", checkSumPath) != DownloadResult.DownloadOk)
                    {
                        LogWriter.WriteLine(channelConfig.Index, "Downloaded Database failed", LogMode.Error, SourceThread.Player);
                        return false;
                    }
                    if (downloadClient.DownloadFile(Folders.DirServerGroups + "/" + zone.ChannelGroupId.ToString() + "/data.db.md5", checkSumPath) != DownloadResult.DownloadOk)
                    {
                        LogWriter.WriteLine(channelConfig.Index, "Downloaded Database Checksum Failed", LogMode.Error, SourceThread.Player);
                        return false;
                    }

                    if (!File.Exists(databaseFile + ".md5"))
                    {
                        LogWriter.WriteLine(channelConfig.Index, "Database downloaded but no md5 file found, aborting.", LogMode.Error, SourceThread.Player);
                        return false;
                    }
                    // Checks the database against the .md5 file whose presence was confirmed just
                    // above.
                    if (!Md5Sum.VerifyMd5File(databaseFile))
                    {
                        LogWriter.WriteLine(channelConfig.Index, "Invalidated Database, Commit Aborted.", LogMode.Warning, SourceThread.Player);
                        return false;
                    }
                    LogWriter.WriteLine(channelConfig.Index, "Database downloaded complete and verified with md5 check.", LogMode.Information, SourceThread.Player);
                    return true;
                }
                catch (Exception exp)
                {
                    LogWriter.WriteLine(channelConfig.Index, "Downloading Database Failed: " + exp.Message, LogMode.Error, SourceThread.Player);
                    return false;
                }
            }
        }

        /// <summary>
        /// Replaces the live data.db with a copy of the verified staging file; the staging copy
        /// remains until the next Initalize deletes it.
        /// </summary>
        private bool CommitDatabase(ChannelConfiguration channelConfig)
        {
            try
            {
                File.Delete(FinalDatabaseFile);
                FileSystem.Copy(DatabaseFile, FinalDatabaseFile, true);
                LogWriter.WriteLine(channelConfig.Index, "CommitDatabase OK.", LogMode.Information, SourceThread.Player);
                return true;
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine(channelConfig.Index, "CommitDatabase Failed: " + exp.Message, LogMode.Error, SourceThread.Player);
                return false;
            }
        }

        /// <summary>
        /// The local name is the part of ZoneImageLocation after the last backslash, e.g.
        /// img\zones\a.png arrives as a.png and is then renamed to zone.png. The server path uses
        /// forward slashes, and local paths are rooted at ApplicationPath, not storageRoot. An
        /// empty location skips the image, and any error is logged and ignored.
        /// </summary>
        private void DownloadChannelImage(ChannelConfiguration channelConfig, DownloadConfiguration downloadConfig, GeneralConfiguration systemConfig)
        {
            var downloadClient = new DownloadClient(downloadConfig.Clone(), systemConfig.LicenceKey, SourceThread.Player);
            try
            {
                if (string.IsNullOrEmpty(Zone.ZoneImageLocation))
                {
                    return;
                }

                var preDownloadFile = Path.Combine(systemConfig.ApplicationPath, Folders.DirDatabase, channelConfig.Index.ToString(), Zone.ZoneImageLocation.Substring(Zone.ZoneImageLocation.LastIndexOf('\\') + 1));
                var preDownloadFolder = Path.Combine(systemConfig.ApplicationPath, Folders.DirDatabase, channelConfig.Index.ToString());
                var finalSaveFile = Path.Combine(systemConfig.ApplicationPath, Folders.DirDatabase, channelConfig.Index.ToString(), FileZoneImage);
                var serverPath = Folders.DirServerContent + "/" + Zone.ZoneImageLocation.Replace('\\', '/');
                if (File.Exists(preDownloadFile))
                {
                    File.Delete(preDownloadFile);
                }
                // The old zone.png is only removed once the new image has downloaded.
                if (downloadClient.DownloadFile(serverPath, preDownloadFolder) == DownloadResult.DownloadOk)
                {
                    if (File.Exists(finalSaveFile))
                    {
                        File.Delete(finalSaveFile);
                    }                    
                    
                    FileSystem.Move(preDownloadFile, finalSaveFile);
                }
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine(channelConfig.Index, "Downloading Image Failed, Continue: " + exp.Message, LogMode.Error, SourceThread.Player);
            }
        }


        /// <summary>
        /// Returns true when the database file is absent, or was empty and has just been deleted;
        /// returns false when a non-empty file exists or an error occurs.
        /// </summary>
        public static bool Check0KDatabase(string rootPath, int channelIndex)
        {
            try
            {
                var dataFile = DatabasePathFile(rootPath, channelIndex);
                if (File.Exists(dataFile))
                {
                    var info = new FileInfo(dataFile);
                    if (info.Length == 0)
                    {
                        info.Delete();
                        return true;
                    }
                    return false;
                }
                return true;
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine(channelIndex, exp.ToString(), LogMode.Error, SourceThread.Player);
                return false;
            }
        }
    }



}
