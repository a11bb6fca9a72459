/*
 * Wraps System.IO and System.Net.NetworkInformation calls in helpers that mostly log or swallow
 * failures and report them through booleans, empty strings, null or the words "mounted" and
 * "unmounted" instead of exceptions. FileSystem chains its helpers: Move copies through Copy,
 * which builds the target folder with the recursive CreateDirectory, MergeFolders moves files
 * through Move, and Touch clears an old file with DeleteFile, with errors going to LogWriter.
 * NetworkDevice lists the machine's adapters to format MAC addresses and filter IPv4 addresses,
 * and hands mobile and Wi-Fi figures to MobileStats and WifiStats. Those two parse text files, one
 * of them the log left by an external command, into MobileData objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrino.Shared.Logging;
using Torrino.Shared.Common;

namespace Torrino.Shared.Device
{
    #region File System

    /// <summary>
    /// Stateless static helpers that work only on paths passed by the caller; the only shared
    /// dependencies are LogWriter and, in the recursive CreateDirectory, Folders.DirSeperator.
    /// </summary>
    public static class FileSystem
    {
        #region File

        /// <summary>
        /// Removes the file only when it exists and its length is exactly zero bytes, logging a
        /// warning first. A missing file or a non-empty file is left alone, and exceptions are
        /// logged rather than thrown.
        /// </summary>
        public static void DeleteIf0KFile(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    return;
                }

                FileInfo info = new FileInfo(fileName);

                if (info.Length != 0)
                {
                    return;
                }

                LogWriter.WriteLine("DeleteIf0KFile " + fileName, LogMode.Warning, SourceThread.System);
                File.Delete(fileName);

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("DeleteIf0KFile " + ex, LogMode.Error, SourceThread.System);
            }
        }

        /// <summary>
        /// Builds one tab-separated line per entry, directories first and then files, each group in
        /// the order the framework returns it. Only immediate children are listed, not nested
        /// contents.
        /// </summary>
        public static string[] DirectoryInformation(string directory)
        {
            try
            {
                List<string> info = new List<string>();
                
                // Add directories.
                foreach (string d in Directory.GetDirectories(directory))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(d);
                    // Directories report a size of 0. FileAttributes formatted with "X" gives
                    // eight hex digits, so a plain subdirectory named sub yields
                    // "sub\t0\t00000010".
                    info.Add(directoryInfo.Name + "\t0\t" + directoryInfo.Attributes.ToString("X"));
                }
                // Add files.
                foreach (string f in Directory.GetFiles(directory))
                {
                    FileInfo fileInfo = new FileInfo(f);
                    // Files carry their byte length, so a 12-byte archived file a.txt yields
                    // "a.txt\t12\t00000020".
                    info.Add(fileInfo.Name + "\t" + fileInfo.Length + "\t" + fileInfo.Attributes.ToString("X"));
                }

                return info.ToArray();
            }
            catch (Exception exDirectoryInformation)
            {
                LogWriter.WriteLine("DirectoryInformation " + exDirectoryInformation, LogMode.Error, SourceThread.System);
                // A failure returns one empty string rather than an empty array, so an unreadable
                // directory gives length 1 while an empty one gives length 0.
                return new[] { "" };
            }
           
        }

        /// <summary>
        ///     Creates the fileName if it doesn't exist. If the fileName is
        ///     passed in then this is written to the file. Existing contents 
        ///     are removed.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileContents"></param>
        public static void Touch(string fileName, string fileContents)
        {
            // Any existing file is deleted first, so the result is a fresh file holding only
            // fileContents. Every exception, including permission errors, is swallowed without
            // logging, and the method returns nothing either way.
            try
            {
                if (File.Exists(fileName))
                {
                    DeleteFile(fileName);
                }

                // Opening the StreamWriter creates the file even when fileContents is null or
                // empty, which leaves a zero-length file.
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    if (!String.IsNullOrEmpty(fileContents))
                    {
                        sw.Write(fileContents);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Unable to touch file.
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Copies all files in an array to the specified folder
        /// </summary>
        /// <param name="sourceFiles"></param>
        /// <param name="destinationPath"></param>
        public static bool CopyMedia(string[] sourceFiles, string destinationPath)
        {
            // Each file keeps its own name under destinationPath. The bool from Copy is not
            // checked, so a file that fails to copy still leaves the result true; false comes only
            // from an exception outside Copy, such as a null sourceFiles array.
            try
            {
                foreach (string file in sourceFiles)
                {
                    // Null entries in the array are skipped rather than counted as failures.
                    if (file == null) continue;
                    Copy(file, Path.Combine(destinationPath, Path.GetFileName(file)));
                }

                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Overwrites an existing destination by default.
        /// </summary>
        public static bool Copy(string sourceFile, string destinationFile)
        {
            return Copy(sourceFile, destinationFile, true);
        }

        /// <summary>
        /// Returns true only when File.Copy finished. Permission errors return false without
        /// logging; other exceptions are logged and return false.
        /// </summary>
        public static bool Copy(string sourceFile, string destinationFile, bool overwrite)
        {
            long length = 0;

            try
            {
                // Reading the source length throws FileNotFoundException for a missing source, so
                // that case fails here before any destination folder is created.
                length = new FileInfo(sourceFile).Length;

                string directoryName = Path.GetDirectoryName(destinationFile);

                // Creates each missing folder on the destination's path first, since File.Copy
                // throws when the target directory does not exist.
                CreateDirectory(directoryName, true);

                // With overwrite false an existing destination makes File.Copy throw IOException,
                // which lands in the general catch, is logged and returns false.
                File.Copy(sourceFile, destinationFile, overwrite);

                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Unable to copy the file.
                return false;

            }
            catch (Exception exCopy)
            {
                LogWriter.WriteLine("Copy " + exCopy, LogMode.Error, SourceThread.System);
                return false;
            }
        }

        #endregion // File

        #region Directory

        /// <summary>
        /// Creates the folder if it is missing. Permission failures are ignored without logging and
        /// other failures are logged with the path; nothing is returned, so a caller that needs the
        /// folder must check for it itself.
        /// </summary>
        public static void CreateDirectory(string sourcePath)
        {
            try
            {
                // if the source path doesn't exist, create it!
                if (!Directory.Exists(sourcePath))
                {
                    Directory.CreateDirectory(sourcePath);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Unable to create directory? probably permissions issue
                
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("CreateDirectory " + sourcePath + " Failed "+ ex.Message, LogMode.Error, SourceThread.System);
            }
        }

        /// <summary>
        /// With recursive set, walks the path one segment at a time and calls the single-folder
        /// overload for each prefix that does not exist yet.
        /// </summary>
        public static void CreateDirectory(string sourcePath, bool recursive)
        {
            if (!recursive)
            {
                CreateDirectory(sourcePath);
            }
            else
            {
                try
                {
                    // Splits on each character of Folders.DirSeperator. With a separator of "/",
                    // "/data/a" gives the parts "", "data" and "a", so CurDir becomes "/", then
                    // "/data/", then "/data/a/".
                    string[] Parts = sourcePath.Split(Folders.DirSeperator.ToCharArray());
                    string CurDir = "";

                    foreach (string Part in Parts)
                    {
                        CurDir += Part + Folders.DirSeperator;

                        // Skip "X:" directories
                        if (Part.Contains(":")) continue; 
                        
                        if (!Directory.Exists(CurDir)) 
                            CreateDirectory(CurDir);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine("CreateDirectory " + ex.Message, LogMode.Error, SourceThread.System);
                }
            }
        }

        /// <summary>
        /// Removes the folder and everything under it when it exists; a missing folder does nothing
        /// and failures are logged with the path.
        /// </summary>
        public static void DeleteDirectory(string sourcePath)
        {
            try
            {
                if (Directory.Exists(sourcePath))
                {
                    Directory.Delete(sourcePath, true);
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("DeleteDirectory " + sourcePath + " " + e, LogMode.Error, SourceThread.System);
            }
        }
        
        /// <summary>
        /// Deletes the files directly inside sourcePath one at a time. With filesOnly set,
        /// subfolders and their contents stay in place; otherwise the whole tree is removed
        /// afterwards.
        /// </summary>
        public static void DeleteDirectory(string sourcePath, bool filesOnly)
        {
            try
            {
                if (Directory.Exists(sourcePath))
                {
                    string[] list = Directory.GetFiles(sourcePath);
                    foreach (string file in list)
                    {
                        try
                        {
                            // A file that cannot be deleted is skipped without logging, so the
                            // remaining files are still tried.
                            File.Delete(file);
                        }
                        catch
                        {
                        }
                    }

                    // The recursive delete also removes any file that failed above; if it throws,
                    // the outer catch logs the error.
                    if (!filesOnly)
                    {
                        Directory.Delete(sourcePath, true);
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("DeleteDirectory " + sourcePath + " " + e, LogMode.Error, SourceThread.System);
            }
        }


        /// <summary>
        /// Removes every subfolder of sourcePath with its contents but keeps the files directly
        /// inside sourcePath. The loop shares one try, so the first subfolder that fails stops the
        /// rest, and a missing sourcePath is logged as an error.
        /// </summary>
        public static void DeleteDirectories(string sourcePath)
        {
            try
            {
                string[] list = Directory.GetDirectories(sourcePath);
                foreach (string directory in list)
                {
                    Directory.Delete(directory, true);
                }
            }
            catch(Exception e)
            {
                LogWriter.WriteLine("DeleteDirectory "  + sourcePath + " " + e, LogMode.Error, SourceThread.System);
            }
        }

        /// <summary>
        ///     Merges folders. source into destination.
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <param name="destinationFolder"></param>
        /// <param name="deleteSource"></param>
        public static void MergeFolders(string sourceFolder, string destinationFolder, bool deleteSource)
        {
            try
            {
                // Takes the text after the last '/', so "/data/media" merged into "/backup"
                // targets "/backup/media". A path with no '/' gives index 0 and is used whole.
                string sourceName = sourceFolder.Substring(sourceFolder.LastIndexOf('/') + 1).Trim();
                string destinationPath = Path.Combine(destinationFolder, sourceName);

                // if destination folder doesn't exist then create it.
                if (!Directory.Exists(destinationPath))
                {
                    // Directory.CreateDirectory also makes missing parent folders, so the
                    // single-folder overload is enough here.
                    CreateDirectory(destinationPath);
                }

                // Only files directly inside sourceFolder are merged; its subfolders are not
                // copied.
                string[] files = Directory.GetFiles(sourceFolder);

                // copy the files
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destinationPath, name);

                    // New names go through Move, which copies and then deletes the source. Names
                    // already present at the destination are overwritten in place, and the source
                    // file is removed afterwards.
                    if (!File.Exists(dest))
                    {
                        // if doesn't exist on destination then move it.
                        try
                        {

                            Move(file, dest);
                        }
                        catch (Exception exMove)
                        {
                            LogWriter.WriteLine("Move " + file + " " + exMove, LogMode.Error, SourceThread.System);
                        }
                    }
                    else
                    {
                        try
                        {
                            // exists on destination, just over-write the file
                            File.Copy(file, dest, true);
                        }
                        catch (Exception exCopy)
                        {
                            LogWriter.WriteLine("Copy " + file + " " + exCopy, LogMode.Error, SourceThread.System);
                            // When the overwriting copy fails, the source file is kept and its
                            // deletion is skipped.
                            continue;
                        }

                        // delete the source.
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception exDel)
                        {
                            LogWriter.WriteLine("Delete " + file + " " + exDel, LogMode.Error, SourceThread.System);
                        }
                    }



                }

                // The source folder is removed recursively, so subfolders that were not merged
                // above go with it, as do files whose move or copy failed.
                if (deleteSource)
                {
                    // delete source folder.
                    try
                    {
                        Directory.Delete(sourceFolder, true);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine("Delete " + sourceFolder + " " + ex, LogMode.Error, SourceThread.System);
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("MergeFolders " + e, LogMode.Error, SourceThread.System);
            }
        
        }


        public static void DeleteFiles(string directory, string search)
        {
            // The directory listing sits outside any try, so a missing directory or an invalid
            // pattern throws to the caller; only failures deleting single files are logged. search
            // is a wildcard pattern such as "*.tmp".
            string[] files = Directory.GetFiles(directory, search);

            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception exDelete)
                {
                    LogWriter.WriteLine("DeleteFile " + exDelete, LogMode.Error, SourceThread.System);
                }

            }
        }

        #endregion // Directory

        #region Other file system functions

        /// <summary>
        /// Returns true when the file is gone afterwards, including when it never existed, and
        /// false only when deletion threw, with the exception logged.
        /// </summary>
        public static bool DeleteFile(string filename)
        {
            try
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("DeleteFile " + ex, LogMode.Error, SourceThread.System);
                return false;
            }
        }


        /// <summary>
        /// Reads the whole file as text. Any failure is logged and returns an empty string, which
        /// cannot be told apart from reading an empty file.
        /// </summary>
        public static string Cat(string filename)
        {
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    return sr.ReadToEnd();
                }

            }
            catch (Exception exCat)
            {
                LogWriter.WriteLine("Cat " + exCat, LogMode.Error, SourceThread.System);

                return string.Empty;

            }
        }

        /// <summary>
        ///     Deletes all of the directories in the specified directory
        ///     that are older than the specified number of days, where the days
        ///     passed in are a negative number.
        /// </summary>
        /// <param name="groupDirectory"></param>
        /// <param name="daysOldNegative"></param>
        public static void CleanUpDirectories(string groupDirectory, int daysOldNegative)
        {
            // Unlike CleanUpFiles there is no existence check, so a missing groupDirectory is
            // logged as an error through the outer catch.
            try
            {
                var list = new List<string>();

                foreach (var item in Directory.GetDirectories(groupDirectory))
                {
                    var di = new DirectoryInfo(item);

                    // The cutoff is now plus daysOldNegative days, and a folder is kept only when
                    // it was created strictly after the cutoff. With -7, a folder created eight
                    // days ago is deleted and one created six days ago is kept; a positive value
                    // puts the cutoff in the future and selects every folder.
                    if (!(DateTime.Compare(di.CreationTime, DateTime.Now.AddDays(daysOldNegative)) > 0))
                    {
                        list.Add(item);
                    }
                };

                // Candidates are collected first and deleted in a second pass, each in its own
                // try, so one folder that cannot be deleted does not stop the others.
                foreach (var path in list)
                {

                    try
                    {
                        Directory.Delete(path, true);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine("DeleteDirectory " + ex, LogMode.Error, SourceThread.System);
                    }
                }

            }
            catch (Exception exCleanUpDirectories)
            {
                LogWriter.WriteLine("CleanUpDirectories " + exCleanUpDirectories, LogMode.Error, SourceThread.System);

            }
        }

        /// <summary>
        ///     Cleans up files that are older than the specified number
        ///     of days. The daysOldNegative should always be entered as a
        ///     negative number.
        /// </summary>
        /// <param name="groupDirectory"></param>
        /// <param name="daysOldNegative"></param>
        public static void CleanUpFiles(string groupDirectory, int daysOldNegative)
        {
            try
            {
                // A missing folder returns without logging.
                if (!Directory.Exists(groupDirectory))
                {
                    return;
                }

                var list = new List<string>();

                foreach (var item in Directory.GetFiles(groupDirectory))
                {
                    var fi = new FileInfo(item);

                    // Same cutoff rule as CleanUpDirectories but on file creation times: with -30,
                    // a file created 31 days ago is removed and one created 29 days ago stays.
                    // Only files directly in groupDirectory are checked.
                    if (!(DateTime.Compare(fi.CreationTime, DateTime.Now.AddDays(daysOldNegative)) > 0))
                    {
                        list.Add(item);
                    }
                };

                foreach (var path in list)
                {
                    try
                    {
                        // Each deletion is logged at verbose level before it is tried; failures
                        // are logged and the loop goes on.
                        LogWriter.WriteLine("Delete File " + path, LogMode.Verbose, SourceThread.System);
                        File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine("DeleteFile " + ex, LogMode.Error, SourceThread.System);
                    }
                }

            }
            catch (Exception exCleanUpFiles)
            {
                LogWriter.WriteLine("CleanUpFiles " + exCleanUpFiles, LogMode.Error, SourceThread.System);
            }
        }

        #endregion // Other file system functions

        #region External Storage

        public static string ExternalStorageState(string mountPointFile)
        {
            try
            {
                // Reports "mounted" when a file exists at mountPointFile and "unmounted" otherwise
                // or on error; callers compare words, not a boolean.
                if (!File.Exists(mountPointFile))
                {
                    return "unmounted";
                }

                return "mounted";

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ExternalStorageState " + ex, LogMode.Error, SourceThread.System);
                return "unmounted";
            }
        }

        public static string ExternalStoragePath(string mountPointFile)
        {
            try
            {
                // Returns the same two words as ExternalStorageState but tests for a folder at the
                // given path instead of a file; the result is the state word, not a path.
                if (Directory.Exists(mountPointFile))
                {
                    return "mounted";
                }

                return "unmounted";

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ExternalStoragePath " + ex, LogMode.Error, SourceThread.System);
                return "unmounted";
            }
        }

        #endregion // External Storage

        #region Move Files

        public static void Move(string sourceFile, string destinationFile)
        {
            // must manually delete the destination file as .net file.move cannot overwrite
            try
            {
                // Each step has its own try. A destination that cannot be deleted is logged and
                // the copy is still tried, since Copy overwrites by default.
                if (File.Exists(destinationFile))
                {
                    File.Delete(destinationFile);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("DeleteDestination " + ex, LogMode.Error, SourceThread.System);
            }

            // now copy the source file to the destination.
            try
            {

                // Copy reports failure by returning false rather than throwing, so the source is
                // kept whenever the copy did not finish and is deleted only after a successful
                // copy.
                if (!FileSystem.Copy(sourceFile, destinationFile))
                {
                    return;
                }
            }
            catch(Exception ex)
            {
                LogWriter.WriteLine("Copy " + ex, LogMode.Error, SourceThread.System);
                return;
            }

            // delete the source
            try
            {
                // A failed source delete leaves the file in both places and is only logged.
                File.Delete(sourceFile);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("DeleteSource " + ex, LogMode.Error, SourceThread.System);
            }

        }

        public static void MoveDlpFolders(string currentDirectory, string newDirectory)
        {
            try
            {
                
                // The twelve folder names are fixed; any name absent under currentDirectory is
                // skipped.
                string[] folders = new[] { "artwork", "cache", "config", "data", "downloads", "httproot", "licence", "logs", "media", "playlists", "plgstate", "scenes" };

                foreach (string folder in folders)
                {
                    string sourceFolder = Path.Combine(currentDirectory, folder);

                    try
                    {
                        if (Directory.Exists(sourceFolder))
                        {
                            // Directory.Move throws when the destination folder already exists;
                            // that folder's error is logged and the loop moves on to the next
                            // name.
                            Directory.Move(sourceFolder, Path.Combine(newDirectory, folder));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine("MoveDirectory " + ex, LogMode.Error, SourceThread.System);
                    }
                }

            
            
                }
            catch (Exception ex)
            {
                LogWriter.WriteLine("MoveDlpFolders " + ex, LogMode.Error, SourceThread.System);
            }
        }

        #endregion

    }

    #endregion // File System

    #region Network device


    /// <summary>
    /// Static helpers that read the machine's adapters on each call; nothing is cached between
    /// calls.
    /// </summary>
    public static class NetworkDevice
    {

        #region Fields and Properties

        public const string InterfaceEthernet = "eth0";
        public const string InterfaceWifi = "wlan0";
        /// <summary>
        /// LoopBack is matched as an exact string, so other 127.x.x.x addresses are not treated as
        /// loopback. FallbackAddress is a prefix matched with StartsWith and covers every
        /// 169.254.x.x address.
        /// </summary>
        public const string LoopBack = "127.0.0.1";
        public const string FallbackAddress = "169.254";

        /// <summary>
        /// Gets the name of the host.
        /// </summary>
        public static string HostName { get { return System.Net.Dns.GetHostName(); } }

        #endregion

        #region Providers


        /// <summary>
        /// A public static field rather than a const, so its value can be reassigned at run time.
        /// </summary>
        public static string FileMobileConf = "Mobile.conf";

        /// <summary>
        /// Gets the mobile stats.
        /// </summary>
        /// <returns>MobileData</returns>
        public static MobileData GetMobileStats(string fileName)
        {
            // Returns null when the file is missing, and otherwise a MobileData that may be only
            // partly filled if a line failed to parse.
            MobileStats mobile = new MobileStats();
            return mobile.Parse(fileName);
        }

        public static MobileData GetWifiStats()
        {
            // Each call runs the external Wi-Fi check command and waits up to five seconds for it
            // to exit before reading its log.
            WifiStats wifi = new WifiStats();
            return wifi.Parse();
        }

        public static string GetWifiNetworkMacAddressMessage()
        {
            try
            {
                // GetInterface catches its own exceptions, so the text after the colon is the
                // wlan0 MAC, another adapter's MAC when wlan0 has none, or empty.
                return "Wifi MAC Address: " + GetInterface(InterfaceWifi);
            }
            catch
            {
                return "Wifi MAC Address: Unable to determine mac address for interface: wlan0";
            }
        }

        /// <summary>
        /// Formats each adapter's address as uppercase hex pairs joined by '-', so bytes 00 1A 2B
        /// 3C 4D 5E become "00-1A-2B-3C-4D-5E". The comparison ignores case, but a colon-separated
        /// argument never matches, and a null argument throws inside the try and returns false.
        /// </summary>
        public static bool MacAddressExists(string macAddress)
        {
            try
            {
                System.Net.NetworkInformation.NetworkInterface[] adapters = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                if (adapters.Length < 1)
                {
                    return false;
                }

                foreach (System.Net.NetworkInformation.NetworkInterface adapter in adapters)
                {
                    System.Net.NetworkInformation.PhysicalAddress address = adapter.GetPhysicalAddress();
                    string mac = "";

                    // An adapter with no physical address yields an empty string, so an empty
                    // macAddress matches such an adapter.
                    byte[] bytes = address.GetAddressBytes();
                    for (int loop = 0; loop < bytes.Length; loop++)
                    {
                        mac += bytes[loop].ToString("X2");
                        if (loop != bytes.Length - 1) { mac += "-"; }
                    }

                    if (mac.ToLower().Equals(macAddress.ToLower()))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the MAC of the first adapter whose lowercased name equals adapterName. If none
        /// of those has one, it returns the MAC of the first adapter in enumeration order that has
        /// any address, and an empty string when neither exists or on error.
        /// </summary>
        public static string GetInterface(string adapterName)
        {
            try
            {
                System.Net.NetworkInformation.NetworkInterface[] adapters = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                if (adapters.Length < 1)
                {
                    return string.Empty;
                }

                foreach (System.Net.NetworkInformation.NetworkInterface adapter in adapters)
                {
                    System.Net.NetworkInformation.PhysicalAddress address = adapter.GetPhysicalAddress();
                    string mac = "";

                    // The adapter name is lowercased but adapterName is not, so only an
                    // all-lowercase argument such as "eth0" can match.
                    if (adapter.Name.ToLower() != adapterName)
                    {
                        continue;
                    }

                    byte[] bytes = address.GetAddressBytes();
                    for (int loop = 0; loop < bytes.Length; loop++)
                    {
                        mac += bytes[loop].ToString("X2");
                        if (loop != bytes.Length - 1) { mac += "-"; }
                    }

                    // A named adapter with an empty address does not end the search; later
                    // adapters and the fallback pass are still tried.
                    if (mac != "")
                    {
                        return mac;
                    }
                }

                // Can't find the prescribed interface - so backup and use any interface that can find a mac address
                foreach (System.Net.NetworkInformation.NetworkInterface adapter in adapters)
                {
                    // This fallback takes the first adapter with any address, so the result may
                    // belong to an adapter other than adapterName.
                    System.Net.NetworkInformation.PhysicalAddress address = adapter.GetPhysicalAddress();
                    string mac = "";

                    byte[] bytes = address.GetAddressBytes();
                    for (int loop = 0; loop < bytes.Length; loop++)
                    {
                        mac += bytes[loop].ToString("X2");
                        if (loop != bytes.Length - 1) { mac += "-"; }
                    }

                    if (mac != "")
                    {
                        return mac;
                    }
                }

                // Didn't find a mac address
                return string.Empty;

            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        ///     Checks to see if the network is part of a subnet (Class-C) assumption
        ///     eg network = 192.168.10.1, network2 = 192.168.10.51,  result = true
        ///     the function only compares the first three parts of the address.
        /// </summary>
        /// <param name="network1"></param>
        /// <param name="network2"></param>
        /// <returns></returns>
        public static bool CheckSameNetwork(string network1, string network2)
        {
            try
            {
                string[] net1 = network1.Split('.');
                string[] net2 = network2.Split('.');

                string net1a = net1[0] + "." + net1[1] + "." + net1[2];
                string net2a = net2[0] + "." + net2[1] + "." + net2[2];

                if (net1a == net2a)
                    return true;

                return false;
            }
            catch
            {
                return false;
            }

        }


        /// <summary>
        /// Collects IPv4 unicast addresses from each adapter in enumeration order. Unlike
        /// GetIpAddress, 169.254.x.x addresses are kept here.
        /// </summary>
        public static System.Collections.Generic.List<System.Net.NetworkInformation.UnicastIPAddressInformation> GetIpUnicastAddress(bool include127001)
        {

            System.Collections.Generic.List<System.Net.NetworkInformation.UnicastIPAddressInformation> list = new System.Collections.Generic.List<System.Net.NetworkInformation.UnicastIPAddressInformation>();

            try
            {

                foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicastAddress in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (unicastAddress.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            // Not interested in IPv6 addresses
                            continue;
                        }

                        if (include127001)
                        {
                            list.Add(unicastAddress);
                        }
                        else
                        {
                            if (unicastAddress.Address.ToString() == LoopBack)
                            {
                                // Not interested in the loopback address
                                continue;
                            }
                            
                            list.Add(unicastAddress);
                        }

                    }
                }


                return list;
            }
            catch
            {
                // An exception anywhere discards the partial list and returns null, so callers
                // must check for null as well as for an empty list.
                return null;
            }

        
        }

        public static string GetIpAddressStringForCheckin(bool include127001, bool include169254)
        {
            try
            {

                string ipList = "";
                List<string> list = GetIpAddress(include127001, include169254);

                if (list == null) return "";

                foreach (string ip in list)
                {
                    ipList += ip + ",";
                }

                // Removes the single trailing comma left by the loop.
                if (ipList.EndsWith(","))
                    ipList = ipList.Substring(0, ipList.Length - 1);

                return ipList;
            }
            catch
            {
                return "";
            }
        }


        /// <summary>
        /// Returns IPv4 addresses as strings in adapter order, dropping loopback and link-local
        /// entries unless their flags are set; any exception returns null.
        /// </summary>
        public static System.Collections.Generic.List<string> GetIpAddress(bool include127001, bool include169254)
        {
            System.Collections.Generic.List<string> ipAddressString = new System.Collections.Generic.List<string>();
            try
            {
                foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicastAddress in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (unicastAddress.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            continue;
                        }

                        if (!include127001 && unicastAddress.Address.ToString() == LoopBack)
                        {
                            continue;
                        }

                        if (!include169254 && unicastAddress.Address.ToString().StartsWith(FallbackAddress, StringComparison.Ordinal))
                        {
                            continue;
                        }

                        ipAddressString.Add(unicastAddress.Address.ToString());
                    }
                }

                return ipAddressString;
            }
            catch
            {
                return null;
            }

        }





        #endregion // Providers


    }

    /// <summary>
    /// Reads a text file of modem responses line by line into a MobileData, keyed by the SIM,
    /// network and signal markers.
    /// </summary>
    public class MobileStats
    {
        /// <summary>
        /// The SIM id
        /// </summary>
        private const string SimId = "ICCID:";
        /// <summary>
        /// The net id
        /// </summary>
        private const string NetId = "CNTI:";
        /// <summary>
        /// The signal id
        /// </summary>
        private const string SignalId = "CSQ:";

        /// <summary>
        /// Parses the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>MobileData</returns>
        public MobileData Parse(string fileName)
        {
            MobileData mobile = new MobileData();

            try
            {
                if (!System.IO.File.Exists(fileName))
                {
                    // A missing file returns null. A read or parse error below still returns the
                    // MobileData object with whatever was filled before the failure.
                    return null;
                }

                string[] Lines;

                using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName))
                {
                    // Splitting on each character of Environment.NewLine with empty entries
                    // removed drops blank lines; the values taken below are trimmed.
                    Lines = sr.ReadToEnd().Split(System.Environment.NewLine.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                }

                foreach (string line in Lines)
                {
                    // Each line is tested against the markers in the order SIM, network, signal,
                    // and fills only the first one it contains; a later line with the same marker
                    // overwrites the earlier value.
                    if (line.IndexOf(SimId, System.StringComparison.CurrentCulture) >= 0)
                    {
                        // The value is everything after the first colon in the line, trimmed, so
                        // "+ICCID: 12345" stores "12345".
                        mobile.Sim = line.Substring(line.IndexOf(":", System.StringComparison.CurrentCulture) + 1).Trim();
                    }
                    else if (line.IndexOf(NetId, System.StringComparison.CurrentCulture) >= 0)
                    {
                        mobile.Network = line.Substring(line.IndexOf(":", System.StringComparison.CurrentCulture) + 1).Trim();
                    }
                    else if (line.IndexOf(SignalId, System.StringComparison.CurrentCulture) >= 0)
                    {
                        // The text after the colon is split on commas, so "+CSQ: 20,99" stores
                        // Signal "20" and Quality "99". A signal line with no comma makes stats[1]
                        // throw, which ends the parse with Signal set and Quality unset.
                        string[] stats = line.Substring(line.IndexOf(":", System.StringComparison.CurrentCulture) + 1).Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

                        mobile.Signal = stats[0].Trim();
                        mobile.Quality = stats[1].Trim();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors here go to the console rather than to LogWriter.
                System.Console.WriteLine(ex.Message);
            }

            return mobile;
        }
    }

    /// <summary>
    /// Fills a MobileData with Wi-Fi figures, either from the kernel wireless table or from the log
    /// written by an external check command. Both paths read the third non-empty line and take its
    /// third and fourth whitespace-separated fields.
    /// </summary>
    public class WifiStats
    {
        #region Fields

        /// <summary>
        /// The Wifi check
        /// </summary>
        public const string WifiCheck = "/usr/bin/check_wifi";

        /// <summary>
        /// The network type token
        /// </summary>
        private const string NetworkTypeToken = "Wi-Fi";

        #endregion

        /// <summary>
        /// Parses the wireless.
        /// </summary>
        /// <returns>MobileData</returns>
        public MobileData ParseWireless()
        {
            // Reads /proc/net/wireless directly. A missing file returns null; on other errors the
            // partly filled object is returned.
            MobileData mobile = new MobileData();

            try
            {
                // Check if file exists
                if (!System.IO.File.Exists("/proc/net/wireless"))
                {
                    // No file - Therefore no wireless component
                    return null;
                }

                string wifiContent;
                string[] Lines;
                // Open File and read its contents
                using (System.IO.StreamReader sr = new System.IO.StreamReader("/proc/net/wireless"))
                {
                    wifiContent = sr.ReadToEnd();
                }

                Lines = wifiContent.Split(System.Environment.NewLine.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

                mobile.Details = wifiContent;

                mobile.Network = NetworkTypeToken;

                // The first two lines of that table are headers, so the third line is the first
                // interface. With fewer than three lines only Details and Network are set.
                if (Lines.GetUpperBound(0) >= 2)
                {
                    string[] tokens = Lines[2].Split(" ".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

                    if (tokens.GetUpperBound(0) >= 3)
                    {
                        // In a row such as "wlan0: 0000 70. -40. -256", the third field is quality
                        // and the fourth is signal level. Each '.' becomes a space and is trimmed
                        // away, giving Quality "70" and Signal "-40".
                        mobile.Signal = tokens[3].Replace('.', ' ').Trim();
                        mobile.Quality = tokens[2].Replace('.', ' ').Trim();
                    }
                }

                Torrino.Shared.Logging.LogWriter.WriteLine("WiFiParse " + mobile, Torrino.Shared.Logging.LogMode.Verbose, Torrino.Shared.Logging.SourceThread.Server);


            }
            catch (System.Exception ex)
            {
                Torrino.Shared.Logging.LogWriter.WriteLine("WiFiParse " + ex.Message, Torrino.Shared.Logging.LogMode.Error, Torrino.Shared.Logging.SourceThread.Server);
            }

            return mobile;
        }

        /// <summary>
        /// Runs the external check command, then reads /tmp/wlan0.log and parses it the same way as
        /// ParseWireless. Returns null when either the command or the log file is missing.
        /// </summary>
        public MobileData Parse()
        {
            MobileData mobile = new MobileData();

            try
            {
                // Check if file exists
                if (!System.IO.File.Exists(WifiCheck))
                {
                    // No file - Therefore no wireless component
                    return null;
                }

                string wifiContent;
                string[] Lines;

                // first run the check_wifi command

                using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo.FileName = WifiCheck;
                    p.Start();
                    // The result of WaitForExit is not checked. If the command runs past 5000 ms,
                    // the log is read in whatever state it is in, and disposing the Process does
                    // not stop the command.
                    p.WaitForExit(5000);
                }


                // Open the log file and read its contents.

                if (!System.IO.File.Exists("/tmp/wlan0.log"))
                {
                    // No file - Therefore no wireless component
                    return null;
                }

                // A log left by an earlier run is read even if this run of the command did not
                // update it.
                using (System.IO.StreamReader sr = new System.IO.StreamReader("/tmp/wlan0.log"))
                {
                    wifiContent = sr.ReadToEnd();
                }

                Lines = wifiContent.Split(System.Environment.NewLine.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

                mobile.Details = wifiContent;

                mobile.Network = NetworkTypeToken;

                // Same third-line, third-and-fourth-field rule as ParseWireless. Every '.' in
                // those fields becomes a space before trimming, so "-40.5" would become "-40 5".
                if (Lines.GetUpperBound(0) >= 2)
                {
                    string[] tokens = Lines[2].Split(" ".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

                    if (tokens.GetUpperBound(0) >= 3)
                    {
                        mobile.Signal = tokens[3].Replace('.', ' ').Trim();
                        mobile.Quality = tokens[2].Replace('.', ' ').Trim();
                    }
                }

                Torrino.Shared.Logging.LogWriter.WriteLine("WiFiParse " + mobile, Torrino.Shared.Logging.LogMode.Verbose, Torrino.Shared.Logging.SourceThread.Server);


            }
            catch (System.Exception ex)
            {
                Torrino.Shared.Logging.LogWriter.WriteLine("WiFiParse " + ex.Message, Torrino.Shared.Logging.LogMode.Error, Torrino.Shared.Logging.SourceThread.Server);
            }

            return mobile;
        }

        /// <summary>
        /// Parses the signal.
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <returns>string</returns>
        public string ParseSignal(string signal)
        {
            // Maps a dBm reading to a string from 1 to 100. Input that cannot be parsed gives
            // "-1", values at or above -50 give "100", and values at or below -100 give "1".
            try
            {
                // dBm value provided.
                double sMax = -50.0;
                double sMin = -100.0;

                double isignal;
                // TryParse uses the current culture, so the decimal separator it accepts depends
                // on the machine's settings.
                bool result = double.TryParse(signal, out isignal);

                if (!result) return "-1";

                if (isignal >= sMax)
                    return "100"; // Strong signal

                if (isignal <= sMin)
                    return "1"; // Weak signal

                // Linear scale: -100 dBm = 0%, -50 dBm = 100%

                var value = 2.0 * (isignal + 100.0);

                // Between the bounds the value is 2 × (dBm + 100), which Convert.ToInt32 rounds to
                // the nearest integer with ties going to even. So -75 gives 50, -62.25 gives 75.5
                // and returns "76", and -62.75 gives 74.5 and returns "74".
                return System.Convert.ToInt32(value).ToString();
            }
            catch (System.Exception ex)
            {
                Torrino.Shared.Logging.LogWriter.WriteLine("ParseSignal " + ex.Message, Torrino.Shared.Logging.LogMode.Error, Torrino.Shared.Logging.SourceThread.Server);

                // Can't parse - so just pass through unconverted signal
                return signal;
            }
        }
    }


    #endregion // Network Device
}
