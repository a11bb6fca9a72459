/*
 * Holds download settings on top of inherited web client connection settings, and its constructor
 * fills defaults for both its own members and the inherited ones. ConvertDownloadHours reads the
 * older 168-character week mask. When that mask yields at least one hour, it replaces
 * AllowedDownloadHours with a comma-separated list of two-digit hours; otherwise the property
 * keeps its value. Properties the constructor skips, such as SaveRequired or NetworkConnectivity,
 * start at their type defaults.
 */
using System;
using Torrino.Shared.Drawing;
using Torrino.Shared.Web;

namespace Torrino.Shared.Configuration
{
    public class DownloadConfiguration:WebApiClientConnectionSettings
    {
        /// <summary>
        /// The proxy, URL, web service mode, timeout, certificate, external downloader and MD5
        /// members assigned here are not declared in this class, so they come from
        /// WebApiClientConnectionSettings.
        /// </summary>
        public DownloadConfiguration()
        {
            DiskSpaceThreshold = 95;
            DiskSpaceWarning = 90;
            ProxyServer = "";
            ProxyUser = "";
            ProxyPassword = "";
            ProxyDomain = "";
            AlternateUrl = "";
            AltDownloadUrl = "";
            WebServiceMode = WebClientMode.HttpRequest;
            TimeoutInMilliSeconds = 30000;
            IgnoreCertificates = false;
            ArtworkQuality = ImageQuality.High;
            AllowedDownloadDays = ChannelConfiguration.DefaultPrefsDownloadDays;
            AllowedDownloadHours = ChannelConfiguration.DefaultPrefsDownloadHours;
            DiskSpaceManagement = "";
            DownloadArtwork = false;
            DeviceUpdate = "/dev/sdb1";
            DeviceFileSystem = "vfat";
            DeviceMountPoint = "/mnt/usb";
            DownloadQuotaInBytes = 0;
            ExternalDownloaderApp = "";
            ExternalDownloaderArgs = "";
            ExternalDownloadTempPath = "";
            DynamicDownloads = false;
            DownloadOperatingMode = 0;
            DownloadMaxTracks = 10;
            CheckMd5Sum = true;
            DownloadPriority = "";
        }
        // version 8.0 bit-wise encoding of active hours in total 7 days
        public void ConvertDownloadHours(string oldFormat)
        {   
            
            // Any exception in the conversion is swallowed, so the method never throws, and
            // AllowedDownloadHours is only assigned at the very end.
            try
            {
                if (string.IsNullOrEmpty(oldFormat)) return;
                // Only the layout of seven 24-character days is accepted; any other length leaves
                // the current hours untouched.
                if (oldFormat.Length != 168 ) return;

                var monday = oldFormat.Substring(0, 24);
                var tuesday = oldFormat.Substring(24, 24);
                var wednesday = oldFormat.Substring(48, 24);
                var thursday = oldFormat.Substring(72, 24);
                var friday = oldFormat.Substring(96, 24);
                var saturday = oldFormat.Substring(120, 24);
                var sunday = oldFormat.Substring(144, 24);

                System.Collections.Generic.List<string> daySet = new System.Collections.Generic.List<string>() { monday, tuesday, wednesday, thursday, friday, saturday, sunday };
                // Holds one character per hour of the day, all starting off. Every day is merged
                // into this single mask, so differences between days are lost.
                System.Text.StringBuilder active = new System.Text.StringBuilder("000000000000000000000000");                
                // if any day has the hour set we turn it on
                foreach (var day in daySet)
                {
                    for (var h = 0; h < 24; h ++)
                    {
                        // Only the character '1' counts as active; any other character leaves that
                        // hour as it was.
                        if (day.Substring(h, 1) == "1")
                        {
                            active[h] = '1';                            
                        }
                    }
                }
                // so now we have 000000000000000000000000 with bits turned on where they match in the source strings 
                System.Text.StringBuilder newFormat = new System.Text.StringBuilder();
                for (int i = 0; i < active.Length; i ++)
                {
                    // Example: if hours 8 and 9 are set on any day, this loop builds "08,09,"
                    // before the trailing comma is removed.
                    if(active[i] == '1')
                        newFormat.Append(i.ToString("00") + ",");
                }
                // lets just make sure we dont end on a , 
                var hour = newFormat.ToString();
                // Every appended hour ends in a comma, so a non-empty result always has one to
                // trim.
                if(hour.EndsWith(","))
                    hour = hour.Substring(0, hour.Length - 1);
                
                // A mask with no active hours gives an empty string, and the previous
                // AllowedDownloadHours is kept rather than cleared.
                if(string.IsNullOrEmpty(hour)) return;
                AllowedDownloadHours = hour;
            }
            catch
            {
            }
        }
        public bool SaveRequired { get; set; }
        public string NetworkConnectivity { get; set; }
        public string NetworkTelephonyType { get; set; }
        /// <summary>
        /// Set to 0 by the constructor; the internal setter lets only code in this assembly change
        /// it.
        /// </summary>
        public long DownloadQuotaInBytes { get; internal set; }
        public string AllowedDownloadDays { get; set; }
        public string AllowedDownloadHours { get; set; }
        public ImageQuality ArtworkQuality { get; set; }
        public int DiskSpaceThreshold { get; set; }
        public int DiskSpaceWarning { get; set; }
        public string DiskSpaceManagement { get; set; }

        //proxy config
        public string ProxyDomain { get; set; }
        public bool DownloadArtwork { get; set; }
        public string DeviceUpdate { get; set; }
        public string DeviceMountPoint { get; set; }
        public bool DeviceMountedbyOs { get; set; }
        public string DeviceFileSystem { get; set; }
        public bool DynamicDownloads { get; set; }

        public int DownloadOperatingMode { get; set; }
        public int DownloadMaxTracks { get; set; }
        public string DownloadPriority { get; set; }
    }
}
