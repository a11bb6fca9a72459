/*
 * Holds fixed status texts for distribution downloads. Each is a public constant string that ends
 * in a space, so texts placed one after another stay separated.
 */
namespace Torrino.Shared.Downloader
{
    /// <summary>
    /// Because these are const fields, their text is copied into each calling assembly when that
    /// assembly compiles, so a changed value shows up there only after it is rebuilt.
    /// </summary>
    public static class DistributionProjectStatusErrorMessage
    {
        public const string ErrorDiskFull = "Disk has reached 95% ";
        public const string ErrorNoMd5UpdateFile = "Error downloading data.zip.md5 file update from server, Aborting. ";
        public const string ErrorNoUpdateFile = "Error downloading data.zip file update from server, Aborting. ";
        public const string ErrorUpdateDownloadException = "Error processing data.zip, Aborting. ";
        public const string ErrorRecurringDownloadException = "Recurring Download Failure, Aborting. ";
        public const string ErrorDownloadStoppedByServer = "Stopped by Server. ";
        public const string ErrorUpdateInvalidNoContentTxt = "Update did not contain content.txt, Aborting. ";
        public const string ErrorUpdateExceedsQuota = "Total update size exceeded the download quota, Aborting. ";
        public const string ErrorUpdateExceedsStorage = "Total media collection size exceeded the storage capacity of the device, Aborting. ";
        public const string ErrorExtractingZip = "Error Extracting Zip File. ";

        public const string WarningDownloadsStoppedBySettings = "Download Day or Time Expired, aborting downloads. ";
    }
}
