/*
 * Keeps a per-channel copy of playlist media in a subfolder of the RAM disk path, named by the
 * channel index. Creating and disposing an instance both empty that subfolder, creating it first
 * if it is missing. CacheFiles copies in each item's file, decrypting music and adverts when
 * asked, then deletes cached files that no longer match any item. With a null or empty
 * RamDiskPath, the public operations do nothing, and most errors are logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrino.Shared.Device;
using Torrino.Shared.Encryption;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player
{
    public class RamDiskFileSystem : IDisposable
    {
        /// <summary>
        /// When true, music and advert items are written to the cache through Aes.DecryptFile
        /// instead of being copied.
        /// </summary>
        private readonly bool _decryptFiles;
        
        public RamDiskFileSystem(int channelIndex, string mediaPath, string ramDiskPath, bool decryptFiles)
        {
            RamDiskPath = ramDiskPath;
            MediaPath = mediaPath;
            ChannelIndex = channelIndex;

            _decryptFiles = decryptFiles;

            // The new instance starts from an empty channel folder, so files left there by an
            // earlier instance are removed.
            InitCache();
        }

        public void Dispose()
        {
            ClearCache();
        }

        public string RamDiskPath { get; set; }

        public string MediaPath { get; set; }

        public int ChannelIndex { get; set; }

        public void InitCache()
        {
            if (string.IsNullOrEmpty(RamDiskPath)) return;

            LogWriter.WriteLine("RamDisk InitCache()", LogMode.Verbose, SourceThread.Player);
            ClearCache();
        }

        /// <summary>
        /// Deletes only files directly inside the channel folder; if listing or a delete throws,
        /// the error is logged and the remaining files are left in place.
        /// </summary>
        private void ClearCache()
        {
            if (string.IsNullOrEmpty(RamDiskPath)) return;


            var chPath = Path.Combine(RamDiskPath, ChannelIndex.ToString());

            // check ram disk path is exists
            if (!Directory.Exists(chPath))
            {
                Directory.CreateDirectory(chPath);
            }

            // 캐쉬폴더의 모든 파일 삭제
            try
            {
                var cacheFiles = Directory.GetFiles(chPath);
                foreach (var cacheFile in cacheFiles)
                {
                    LogWriter.WriteLine("RamDisk ClearCache() Deleting: " + cacheFile, LogMode.Verbose, SourceThread.Player);
                    FileSystem.DeleteFile(cacheFile);
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("ClearCache " + e.Message, LogMode.Error, SourceThread.Player);
            }

        }

        /// <summary>
        /// Runs in two passes, copying missing items in and then pruning the folder. Example: for
        /// items a.mp3 and b.mp3, with a folder holding b.mp3 and old.mp3, a.mp3 is cached, b.mp3
        /// is left as it is, and old.mp3 is deleted.
        /// </summary>
        public void CacheFiles(List<PlayItem> items)
        {
            try
            {
                if (string.IsNullOrEmpty(RamDiskPath)) return;

                foreach (var item in items)
                {
                    // Items with no file name are skipped, so nothing is cached for them.
                    if (item?.FileName == null) continue;

                    // Only the bare file name is kept, so two items with the same name in
                    // different folders share one cache entry.
                    var destinationFile = Path.Combine(RamDiskPath, ChannelIndex.ToString(), Path.GetFileName(item.FileName));

                    LogWriter.WriteLine("RamDisk Checking() File: " + destinationFile, LogMode.Verbose, SourceThread.Player);

                    // The source path comes from LongFileName, using MediaPath and the global
                    // encryption setting.
                    CacheFile(item.LongFileName(MediaPath, DownloadPlayer.GeneralSettings.EncryptionEnabled), destinationFile, item.BaseMediaType);
                }

                var chPath = Path.Combine(RamDiskPath, ChannelIndex.ToString());

                try
                {
                    var cacheFiles = Directory.GetFiles(chPath);
                    foreach (var cacheFile in cacheFiles)
                    {
                        // A cached file is kept when its bare name matches any item's bare name.
                        if (Exists(cacheFile, items))
                        {
                            continue;
                        }
                        
                        LogWriter.WriteLine("RamDisk ClearCache() Deleting: " + cacheFile, LogMode.Verbose, SourceThread.Player);
                        FileSystem.DeleteFile(cacheFile);
                    }
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("CacheFiles " + e.Message, LogMode.Error, SourceThread.Player);
                }

                PrintCache();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("CacheFiles " + ex.Message, LogMode.Error, SourceThread.Player);
            }

        }

        private bool Exists(string file, List<PlayItem> items)
        {
            foreach (var item in items)
            {
                // Compares the bare file name of the cache entry with the bare file name of the
                // item.
                if (Path.GetFileName(item.FileName) == Path.GetFileName(file)) return true;
            }

            return false;
        }

        private void CacheFile(string sourceFile, string destinationFile, int mediaTypeId)
        {
            // A missing source only logs a warning, so that item stays absent from the cache.
            if (!File.Exists(sourceFile))
            {
                LogWriter.WriteLine("CacheFiles: source file doesn't exist, aborting.", LogMode.Warning, SourceThread.Player);
                return;
            }

            // An existing cached file is never overwritten, even if the source has changed, so it
            // stays until it is pruned or cleared.
            if (File.Exists(destinationFile)) return;
            try
            {
                LogWriter.WriteLine("RamDisk CacheFile() File: " + destinationFile, LogMode.Verbose, SourceThread.Player);
                // decrypt the music and adverts, which the downloader stores encrypted, while sending to player
                if (_decryptFiles.Equals(true) && (mediaTypeId == (int)MediaType.Music || mediaTypeId == (int)MediaType.Advert))
                {
                    Aes.DecryptFile(sourceFile, destinationFile);
                    return;
                }

                // Other media types, or any type when decryption is off, are copied unchanged.
                FileSystem.Copy(sourceFile, destinationFile, true);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("CacheFile " + ex.Message, LogMode.Error, SourceThread.Player);
            }

        }

        /// <summary>
        /// Logs each file in the channel folder with its index at Debug level, so the cache
        /// contents can be checked after CacheFiles.
        /// </summary>
        private void PrintCache()
        {
            var chPath = Path.Combine(RamDiskPath, ChannelIndex.ToString());
            try
            {
                var cacheFiles = Directory.GetFiles(chPath);
                for (var i = 0; i < cacheFiles.Length; i++)
                {
                    var cacheFile = cacheFiles[i];
                    LogWriter.WriteLine("RamDisk PrintCache() File: [" + i + "]" + cacheFile, LogMode.Debug,
                        SourceThread.Player);
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("PrintCache " + e.Message, LogMode.Error, SourceThread.Player);
            }

        }

    }
}
