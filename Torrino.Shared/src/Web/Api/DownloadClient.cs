/*
 * Downloads a file from the configured web API, then checks it and puts it in its destination
 * folder. The public DownloadFile overloads choose between staging in a temp folder and writing
 * straight to the destination. The private DownloadFile tries the alternate URL first and falls
 * back to the main URL, then records the transfer speed. It hands the file to CheckFinalFile,
 * which checks its size and, optionally, its MD5 sum before moving or encrypting it into place.
 * The folders for the current call live in instance fields that each call overwrites, and the
 * staged copy is deleted afterwards whatever the outcome.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

using Torrino.Shared.Device;
using Torrino.Shared.Models.Web;
using Torrino.Shared.Utilities;
using Torrino.Shared.Web.Clients;
using Torrino.Shared.Web.Interfaces;

using Torrino.Shared.Logging;


namespace Torrino.Shared.Web.Api
{
    public class DownloadClient : BaseClient
    {
        /// <summary>
        /// Chosen in the constructor from the connection mode; every transfer goes through this
        /// client.
        /// </summary>
        private readonly IWebClient _fileDownloader;
        /// <summary>
        /// Folder the raw download lands in during the current call: the temp path when staging,
        /// otherwise the destination itself.
        /// </summary>
        private string _destinationFolder = "";
        /// <summary>
        /// Folder the accepted file must end up in, set on each call to the caller's destination.
        /// </summary>
        private string _finalDestinationFolder = "";
        public int BufferSize { get; set; } = 500000;
        public string Text { get; private set; } = "";
        /// <summary>
        /// Readable bit rate of the last download larger than 1,000,000 bytes; it stays empty until
        /// such a download completes.
        /// </summary>
        public string Speed { get; private set; } = "";
        public delegate void DownloaderChanged(object sender, FileTransferEventArgs e);

        /// <summary>
        /// Any exception during setup is logged and swallowed, so the instance is still created
        /// with whatever was assigned before the error.
        /// </summary>
        public DownloadClient(WebApiClientConnectionSettings settings, string licenseKey, SourceThread thread) : base(settings, new HttpHeader("Downloads", "YOUR_DOWNLOADS_API_KEY"), thread)
        {
            try
            {
                this.LicenseKey = licenseKey;

                LogWriter.WriteLine("DownloadClient", LogMode.Verbose, this.SourceThread);

                // Curl mode selects the curl client; any other mode uses the HTTP client.
                if (settings.WebServiceMode == WebClientMode.Curl)
                {
                    _fileDownloader = new CurlClient(AppSettings, thread);
                }
                else
                {
                    _fileDownloader = new Clients.HttpClient(AppSettings, thread); 
                }

                // A zero or negative MaxDataSize keeps the 500000 default.
                if (settings.MaxDataSize > 0)
                {
                    BufferSize = settings.MaxDataSize;
                }

                // Max has not been assigned yet and is still zero, so Value becomes zero too.
                Value = Max;
               
            }
            catch(Exception ex)
            {
                LogWriter.WriteLine("DownloadClient " + ex.Message, LogMode.Error, this.SourceThread);
            }
        }

      

        /// <summary>
        /// Checks the downloaded file in destination and moves or encrypts it into
        /// finalDestination. It returns false for any empty argument, a missing or zero-byte file,
        /// an MD5 mismatch or any exception, and true once the file is in its final place.
        /// </summary>
        private bool CheckFinalFile(string filename, string md5Sum, string destination, long destinationBytes, string finalDestination, bool encryptDownload)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            } else if (string.IsNullOrEmpty(destination))
            {
                return false;
            } else if (string.IsNullOrEmpty(finalDestination))
            {
                return false;
            }

            // The downloaded copy is found by the bare file name, so any folder part of filename
            // is dropped; for example "music/a.mp3" with destination "tmp" gives "tmp/a.mp3".
            var tempFile = System.IO.Path.Combine(destination, System.IO.Path.GetFileName(filename));

            try
            {
                // When encrypting, the extension from Common.Security.File.Extension is appended
                // to the final name, so the temp and final paths differ whenever that extension is
                // not empty.
                var finalFile = encryptDownload == true ? System.IO.Path.Combine(finalDestination, System.IO.Path.GetFileName(filename) + Common.Security.File.Extension()) : System.IO.Path.Combine(finalDestination, System.IO.Path.GetFileName(filename));

                if (System.IO.File.Exists(tempFile) == false) {
                    LogWriter.WriteLine("File Failed to download " + System.IO.Path.GetFileName(filename), LogMode.Warning, this.SourceThread);
                    return false;
                }
                
                // An unknown expected length is only logged; the file size is never compared with
                // destinationBytes.
                if (destinationBytes <= 0)
                {
                    LogWriter.WriteLine("Destination Bytes is unknown, continue. " + System.IO.Path.GetFileName(filename), LogMode.Verbose, this.SourceThread);
                }

                var fi1 = new System.IO.FileInfo(tempFile);

                // A zero-byte file counts as failed even when the downloader reported success.
                if (fi1.Length == 0)
                {
                    LogWriter.WriteLine("File Failed Size Checks 0 " + System.IO.Path.GetFileName(filename), LogMode.Warning, this.SourceThread);
                    return false;
                }

                // MD5 is checked only when the setting is on and a sum was supplied, so an empty
                // md5Sum skips the check.
                if (AppSettings.CheckMd5Sum == true)
                {
                    if (string.IsNullOrEmpty(md5Sum) == false)
                    {
                        if (Md5Sum.VerifyMd5File(tempFile, md5Sum) == false)
                        {
                            LogWriter.WriteLine("File Failed Database md5sum Check " + System.IO.Path.GetFileName(filename) + " " + md5Sum, LogMode.Warning, this.SourceThread);
                            return false;
                        }
                    }
                }

                // With no staging folder and no encryption, the file already sits at its final
                // path, so nothing is moved.
                if (tempFile == finalFile)
                {
                    LogWriter.WriteLine("Temp folder not used for " + System.IO.Path.GetFileName(filename), LogMode.Verbose, this.SourceThread);
                    return true; //Temp folder not used;
                }

                // Any file already at the final path is removed first, so the move or the
                // encryption can write its own copy there.
                FileSystem.DeleteFile(finalFile);

                if (encryptDownload == true)
                {
                    // The plain copy stays in the staging folder; the finally block in
                    // DownloadFile deletes it from there.
                    Encryption.Aes.EncryptFile(tempFile, finalFile);
                    LogWriter.WriteLine("Encrypting " + System.IO.Path.GetFileName(filename), LogMode.Information, this.SourceThread);
                    return true;
                }
               
                FileSystem.Move(tempFile, finalFile);

                LogWriter.WriteLine("Downloaded OK " + System.IO.Path.GetFileName(filename), LogMode.Verbose, this.SourceThread);

                return true;

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("File Failed Md5 Checks " + ex, LogMode.Warning, this.SourceThread);
                return false;
            }
        }

        /// <summary>
        /// Core routine behind both public overloads. It returns DownloadOk only when the transfer
        /// and CheckFinalFile both succeed. When the transfer fails it returns the downloader's own
        /// result, and it returns DownloadFailed for a null filename or any exception.
        /// </summary>
        private DownloadResult DownloadFile(string filename, string destination, string md5Sum, long length, bool encrypt, bool useTemp)
        {
            try
            {
                if (filename == null)
                {
                    return DownloadResult.DownloadFailed;
                }
               

                
                // Staging sends the file to ExternalDownloadTempPath, so it reaches destination
                // only after CheckFinalFile accepts it.
                if (useTemp)
                {
                    _destinationFolder = AppSettings.ExternalDownloadTempPath;
                }
                else
                {
                    _destinationFolder = destination;
                }

                _finalDestinationFolder = destination;

                string downloadUrl = "";

                bool useAltUrl = false;

                // A configured alternate URL takes priority, and the main URL then serves only as
                // a fallback.
                if (string.IsNullOrEmpty(AppSettings.AltDownloadUrl) == true)
                {
                    downloadUrl = WebHelper.FormatEndPoint(AppSettings.UrlMain);
                } else
                {
                    downloadUrl = WebHelper.FormatEndPoint(AppSettings.AltDownloadUrl);
                    useAltUrl = true;
                }

                // The request URL is the formatted endpoint followed directly by filename.
                var downloadResult = _fileDownloader.DownloadFile(downloadUrl + filename, _destinationFolder, length);

                // Retries once against the main URL, and only when the alternate URL was used and
                // did not return DownloadOk.
                if (downloadResult != DownloadResult.DownloadOk && useAltUrl == true)
                {
                    LogWriter.WriteLine("Download failed, trying default ", LogMode.Verbose, this.SourceThread);
                    downloadResult = _fileDownloader.DownloadFile(WebHelper.FormatEndPoint(AppSettings.UrlMain) + filename, _destinationFolder, length);
                }

                // Runs whether or not the transfer succeeded, and uses length, the expected size
                // passed in, rather than a measured byte count.
                CalculateSpeedTimeRemaining(_fileDownloader.StartTicks, _fileDownloader.EndTicks, length);
                

                if (downloadResult == DownloadResult.DownloadOk)
                {
                    if (CheckFinalFile(filename, md5Sum, _destinationFolder, length, _finalDestinationFolder, encrypt) == true)
                    {
                        return DownloadResult.DownloadOk;
                    }
                    else
                    {
                        return DownloadResult.DownloadFailed;
                    }
                } else {
                    return downloadResult;
                }
               

            }
            catch
            {
                return DownloadResult.DownloadFailed;
            }
            finally
            {
                // Runs on every way out, including success and exceptions, and always looks in the
                // temp folder; for a direct download that is not the folder the file was written
                // to.
                if (filename != null)
                {
                    string tempFile = System.IO.Path.Combine(AppSettings.ExternalDownloadTempPath, System.IO.Path.GetFileName(filename));
                    FileSystem.DeleteFile(tempFile);
                }
            }
        }

        /// <summary>
        /// Staged download that supports MD5 checking and encryption.
        /// </summary>
        public DownloadResult DownloadFile(string filename, string destination, string md5Sum, long length, bool encrypt)
        {
            return DownloadFile(filename, destination, md5Sum, length, encrypt, true);
        }

        /// <summary>
        /// Direct download into destination with no MD5 sum and no encryption; a length of 0 also
        /// skips the speed calculation.
        /// </summary>
        public DownloadResult DownloadFile(string filename, string destination)
        {
            return DownloadFile(filename, destination, string.Empty, 0, false, false);
        }


        /// <summary>
        /// Converts bytes per second to a bit rate in 1024-based steps, rounded to a whole number.
        /// For example, 200,000 B/s is 1,600,000 b/s, which is above 1,048,576, so 1,600,000 /
        /// 1,048,576 ≈ 1.53 gives "2 Mb/s". It returns an empty string if the conversion throws,
        /// for instance on NaN.
        /// </summary>
        private string SpeedToString(double speed)
        {
            speed = speed * 8; //Bytes to bits!

            try
            {
                string suffix;
                double readable;
                if (speed > 1024 * 1024)
                {
                    readable = (speed / 1024 / 1024);
                    suffix = "Mb/s";
                }
                else if (speed > 1024)
                {
                    readable = (speed / 1024);
                    suffix = "kb/s";
                }
                else
                {
                    readable = (speed);
                    suffix = "b/s";
                }

                var speedStr = Convert.ToInt64(readable);

                return speedStr.ToString() + " " + suffix;
            }
            catch
            {
                return "";
            }


        }

        /// <summary>
        /// Returns the file's MD5 as uppercase hex pairs joined by hyphens, the format of
        /// BitConverter.ToString; opening a missing file throws rather than returning a value.
        /// </summary>
        public string CheckFileHash(string fileName)
        {

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] md5Hash;
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096))
            {

                md5Hash = md5.ComputeHash(fileStream);
            }
            return BitConverter.ToString(md5Hash);

        }



        /// <summary>
        /// Sets Speed and SpeedInBytes from the elapsed ticks, where a tick is 100 ns. For example,
        /// 5,000,000 bytes over 20,000,000 ticks (2 s) gives 2,500,000 B/s.
        /// </summary>
        private void CalculateSpeedTimeRemaining(long startTicks, long endTicks, long size)
        {

            try
            {

                // Sizes of 1,000,000 bytes or less leave the previous Speed and SpeedInBytes
                // unchanged.
                if (size <= 1000000)
                {
                    return;
                }

                var timeSpan = TimeSpan.FromTicks(endTicks - startTicks);

                double bytesPerSecond; //bytes per second

                if (timeSpan.TotalMilliseconds >= 1)
                {
                    bytesPerSecond = (Convert.ToDouble(size) / timeSpan.TotalSeconds);
                }
                else
                {
                    // Under one millisecond the division is skipped, and the size itself is used
                    // as the bytes-per-second figure.
                    bytesPerSecond = Convert.ToDouble(size);
                }

                Speed = SpeedToString(bytesPerSecond);
                SpeedInBytes = bytesPerSecond; 



            }
            catch(Exception ex) {
                LogWriter.WriteLine("CalculateSpeedTimeRemaining " + ex.Message, LogMode.Information, this.SourceThread);
            }
        }

        /// <summary>
        /// Raised through OnFileTransferChanged, always with a null sender.
        /// </summary>
        public event DownloaderChanged FileTransferChangedEvent;


        public void OnFileTransferChanged(FileTransferEventArgs e)
        {

           if (FileTransferChangedEvent != null)
           {
              FileTransferChangedEvent(null,e);
           }
        }

        /// <summary>
        /// Passes on a progress percentage as FileTransferEventArgs through the
        /// FileTransferChangedEvent.
        /// </summary>
        private void WebClientDownload_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            OnFileTransferChanged(new FileTransferEventArgs(e.ProgressPercentage));
        }


        public int Max { get; private set; }

        public int Value { get; }

        /// <summary>
        /// Value as a rounded percentage of Max; for example, Value 250 of Max 1000 gives 25. It
        /// returns 0 when either value is zero and 100 if the conversion throws.
        /// </summary>
        public int PercentComplete
        {
            get
            {
                try
                {
                   
                        if(Max == 0)
                        {
                            return 0;
                        } else if (Value == 0)
                    {
                        return 0;
                    }

                    return Convert.ToInt32((float)Value / (float)Max * 100);
                    
                }
                catch
                {
                    return 100;
                }
            }
        }

        /// <summary>
        /// The unformatted bytes-per-second value behind Speed, set in the same step.
        /// </summary>
        public double SpeedInBytes { get; private set; }
        public int TransferTime { get; private set; }
        public string LicenseKey { get; set; }
    }
}
