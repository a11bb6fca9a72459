/*
 * Loads, saves and reports the download-related settings held in a single settings file under the
 * application's config folder. The constructor calls Read, which creates the folder and file if
 * needed and fills every inherited property from the file. Write stores every property back under
 * the same keys. Update copies a chosen subset from another configuration and then saves. Read and
 * Write share one lock, so on a single instance a load never runs interleaved with a save, while
 * ToString builds a text report from the current values without taking the lock.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Torrino.Shared.Common;
using Torrino.Shared.Device;
using Torrino.Shared.Encryption;
using Torrino.Shared.Logging;
using Torrino.Shared.Web;

namespace Torrino.Shared.Configuration
{
    /// <summary>
    /// Each inherited property is filled by Read and stored by Write under an upper-case key, and
    /// ToString reports them under ConfigurationAttribute labels.
    /// </summary>
    public class DownloadSettings : DownloadConfiguration
    {
        /// <summary>
        /// Pairs each ConfigurationAttribute with a property name on this class as text. These
        /// names have to match the real property names exactly, because nothing here checks them.
        /// </summary>
        public static readonly Hashtable AttributeMap = new Hashtable
                                                      {
                                                          {ConfigurationAttribute.Webgetconnectiontimeoutinmilliseconds, "TimeoutInMilliSeconds"},
                                                          {ConfigurationAttribute.Webservicemode, "WebServiceMode"},
                                                          {ConfigurationAttribute.Alloweddownloaddays, "AllowedDownloadDays"},
                                                          {ConfigurationAttribute.Alloweddownloadhours, "AllowedDownloadHours"},
                                                          {ConfigurationAttribute.Altdownloadurl, "AltDownloadUrl"},
                                                          {ConfigurationAttribute.Alturl, "AlternateUrl"},
                                                          {ConfigurationAttribute.Altport, "AltPort"},
                                                          {ConfigurationAttribute.Dynamicdownloads, "DynamicDownloads"},
                                                          {ConfigurationAttribute.Downloadquota, "DownloadQuotaInBytes"},
                                                          {ConfigurationAttribute.Proxypassword, "ProxyPassword"},
                                                          {ConfigurationAttribute.Proxyserver, "ProxyServer"},
                                                          {ConfigurationAttribute.Proxyuser, "ProxyUser"},
                                                          {ConfigurationAttribute.Downloadoperatingmode, "DownloadOperatingMode"},
                                                          {ConfigurationAttribute.Downloadtracksmax, "DownloadMaxTracks"},
                                                          {ConfigurationAttribute.Diskspacethreshold, "DiskSpaceThreshold"},
                                                          {ConfigurationAttribute.Diskspacewarning, "DiskSpaceWarning"},
                                                          {ConfigurationAttribute.Downloadartwork, "DownloadArtwork"},
                                                          {ConfigurationAttribute.Updatedevice, "DeviceUpdate"},
                                                          {ConfigurationAttribute.Updatefs, "DeviceFileSystem"},
                                                          {ConfigurationAttribute.Updatepath, "DeviceMountPoint" },
                                                          {ConfigurationAttribute.Updatemountedbyos, "DeviceMountedbyOs" },
                                                          {ConfigurationAttribute.Webgetapplication, "ExternalDownloaderApp"},
                                                          {ConfigurationAttribute.Webgetapplicationarguments, "ExternalDownloaderArgs"},
                                                          {ConfigurationAttribute.Webgetapplicationtemppath, "ExternalDownloadTempPath"},
                                                          {ConfigurationAttribute.CheckMd5Sum, "CheckMd5Sum"},
                                                          {ConfigurationAttribute.DownloadPriority, "DownloadPriority"},
                                                          {ConfigurationAttribute.DownloadDatabaseFromAltDownloadUrl, "DownloadDatabaseFromAltDownloadUrl"}
                                                      };

        /// <summary>
        /// Root folder that holds the config subfolder. When it is null or empty, Read and Write
        /// return straight away and the properties keep their base-class values.
        /// </summary>
        private readonly string _appPath;

        /// <summary>
        /// Taken by both Read and Write, so two calls on the same instance touch the file one at a
        /// time.
        /// </summary>
        private readonly object _readWriteLock = new object();

        /// <summary>
        /// Builds the full path of the settings file from the root, for example "app" becomes
        /// app/config/Download.conf with the platform's separator. Write builds the same path
        /// inline, so both have to change together.
        /// </summary>
        public static string FileName(string appRootPath)
        {
            return Path.Combine(appRootPath, "config", "Download.conf");
        }

        /// <summary>
        /// Loads at once, so a new instance already holds the file's values, or the defaults passed
        /// to Get for keys that are not in the file.
        /// </summary>
        public DownloadSettings(string appPath)
        {
            _appPath = appPath;
            Read();
        }

        /// <summary>
        /// Copies only proxy, download days, hours, priority, artwork and alternate download URL
        /// from the given configuration. Every other property keeps its current value. Write then
        /// saves all properties, so any change made earlier to the others is saved as well.
        /// </summary>
        public void Update(DownloadConfiguration configuration)
        {
            ProxyServer = configuration.ProxyServer;
            ProxyUser = configuration.ProxyUser;
            ProxyPassword = configuration.ProxyPassword;
            AllowedDownloadDays = configuration.AllowedDownloadDays;
            AllowedDownloadHours = configuration.AllowedDownloadHours;
            DownloadPriority = configuration.DownloadPriority;
            DownloadArtwork = configuration.DownloadArtwork;
            AltDownloadUrl = configuration.AltDownloadUrl;
            Write();
        }

        /// <summary>
        /// Any exception inside the try is logged and not thrown again. Properties already assigned
        /// before the failing line keep their new values, and the ones after it keep their old
        /// values. For example, a non-numeric DISKSPACEWARNING leaves the proxy and later settings
        /// untouched.
        /// </summary>
        public void Read()
        {
            lock (_readWriteLock)
            {
                try
                {
                    if (string.IsNullOrEmpty(_appPath))
                    {
                        return;
                    }
                    if (!Directory.Exists(Path.Combine(_appPath, "config")))
                    {
                        Directory.CreateDirectory(Path.Combine(_appPath, "config"));
                    }
                    var file = FileName(_appPath);

                    // Runs before the existence check, so if this call removes the file, the step
                    // below recreates it with only a section header.
                    FileSystem.DeleteIf0KFile(file);
                    if (!File.Exists(file))
                    {
                        // A new file holds nothing but the section header, so every Get below
                        // falls back to its default.
                        using (var w = new StreamWriter(file, false, Encoding.Unicode))
                        {
                            w.WriteLine("[" + Setting.SectionSetting + "]");
                        }
                    }
                    var c = new ConfigFile(file, Setting.SectionSetting);
                    try
                    {
                        // The match ignores case, so "curl" and "CURL" both give Curl. A missing
                        // key gives the default "HttpRequest". A name that matches no mode throws
                        // and is handled just below.
                        WebServiceMode = (WebClientMode) Enum.Parse(typeof (WebClientMode), Convert.ToString(c.Get("WEBMODE", "HttpRequest")), true);
                    }
                    catch
                    {
                        WebServiceMode = WebClientMode.HttpRequest;
                    }
                    // Curl is never kept after a load. It is always replaced with HttpRequest, so
                    // code that reads WebServiceMode after Read never sees Curl.
                    if (WebServiceMode == WebClientMode.Curl)
                    {
                        WebServiceMode = WebClientMode.HttpRequest;
                    }
                    // Convert.ToInt32 throws on text that is not a number. That exception reaches
                    // the outer catch and stops the rest of the load.
                    DiskSpaceThreshold = Convert.ToInt32(c.Get("DISKSPACETHRESHOLD", "95"));
                    DiskSpaceWarning = Convert.ToInt32(c.Get("DISKSPACEWARNING", "85"));
                    ProxyServer = Convert.ToString(c.Get("PROXYSERVER", ""));
                    ProxyUser = Convert.ToString(c.Get("USERNAME", ""));
                    // The file holds the password in its encrypted form. It is decrypted with the
                    // same token that Write uses to encrypt it, so the two calls must keep using
                    // matching token sources.
                    var key = Convert.ToString(c.Get("PASSWORD", ""));
                    ProxyPassword = Des.DecryptText(key, Common.Security.File.Token());
                    ProxyDomain = Convert.ToString(c.Get("DOMAIN", ""));
                    // Spaces are trimmed from both ends of the alternate URL and port. Other text
                    // values are kept exactly as stored.
                    AlternateUrl = Convert.ToString(c.Get("ALTURL", "")).Trim();
                    AltPort = Convert.ToString(c.Get("ALTPORT", "")).Trim();
                    DiskSpaceManagement = Convert.ToString(c.Get("DISKMOUNTPOINT", ""));
                    // The current property value is passed as the default, so when the key is
                    // missing, whatever the base class set is kept.
                    DeviceUpdate = Convert.ToString(c.Get("DEVICEFORUPDATES", DeviceUpdate));
                    DeviceFileSystem = Convert.ToString(c.Get("DEVICEFORUPDATEFS", DeviceFileSystem));
                    DeviceMountPoint = Convert.ToString(c.Get("DEVICEFORUPDATEMOUNTPOINT", DeviceMountPoint));
                    DeviceMountedbyOs = Convert.ToBoolean(c.Get("DEVICEMOUNTEDBYOS", "False"));
                    AllowedDownloadDays = Convert.ToString(c.Get("DAYSALLOWED", AllowedDownloadDays));
                    AllowedDownloadHours = Convert.ToString(c.Get("HOURSALLOWED", AllowedDownloadHours));
                    DownloadArtwork = Convert.ToBoolean(c.Get("DOWNLOADARTWORK", "False"));
                    ExternalDownloaderApp = Convert.ToString(c.Get("DOWNLOADAPP", ""));
                    ExternalDownloaderArgs = Convert.ToString(c.Get("DOWNLOADARGS", ""));
                    // When DOWNLOADTEMP is missing, the default is the downloads folder under the
                    // app root.
                    ExternalDownloadTempPath = Convert.ToString(c.Get("DOWNLOADTEMP", Path.Combine(_appPath, Folders.DirDownloads)));
                    // The default timeout is 30000 ms, which is 30 seconds.
                    TimeoutInMilliSeconds = Convert.ToInt32(c.Get("DOWNLOADCONTIMEOUTMS", 30000.ToString()));
                    DynamicDownloads = Convert.ToBoolean(c.Get("DYNAMICDOWNLOAD", "False"));
                    DownloadOperatingMode = Convert.ToInt32(c.Get("DOWNLOADMODE", "0"));
                    DownloadMaxTracks = Convert.ToInt32(c.Get("DOWNLOADMAXTRACKS", 10.ToString()));
                    AltDownloadUrl = Convert.ToString(c.Get("ALTDOWNLOADURL", string.Empty));
                    CheckMd5Sum = Convert.ToBoolean(c.Get("CHECKMD5SUM", "True"));
                    DownloadPriority = Convert.ToString(c.Get("DOWNLOADPRIORITY", string.Empty));
                    // This key must stay spelled exactly as in Write, letter for letter, or saved
                    // values would not load back.
                    DownloadDatabaseFromAltDownloadUrl = Convert.ToBoolean(c.Get("DOWNLOADDATABASEBFROMALTURL", "False"));

                    // An empty temp path ends the load early. Nothing comes after this but the
                    // trailing-separator step, so no other setting is skipped.
                    if (string.IsNullOrEmpty(ExternalDownloadTempPath))
                    {
                        return;
                    }
                    // Makes sure the path ends with the separator, so callers can append a file
                    // name directly. For example, with "/" as the separator, "/data/dl" becomes
                    // "/data/dl/", and "/data/dl/" stays as it is.
                    if (!ExternalDownloadTempPath.EndsWith(Folders.DirSeperator, StringComparison.Ordinal))
                    {
                        ExternalDownloadTempPath += Folders.DirSeperator;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(0, "Download Settings Read " + ex, LogMode.Error, SourceThread.Player);
                }
            }
        }

        /// <summary>
        /// Saves every property under the same keys Read uses. If an exception is thrown, it is
        /// logged and SaveRequired keeps its current value.
        /// </summary>
        public void Write()
        {
            lock (_readWriteLock)
            {
                try
                {
                    if (string.IsNullOrEmpty(_appPath))
                    {
                        return;
                    }

                    if (!Directory.Exists(Path.Combine(_appPath, "config")))
                    {
                        Directory.CreateDirectory(Path.Combine(_appPath, "config"));
                    }
                    var file = Path.Combine(_appPath, "config", "Download.conf");
                    // A new file is created here with the StreamWriter's default encoding, while
                    // Read creates it as Unicode. The content is still just the section header
                    // either way.
                    if (!File.Exists(file))
                    {
                        using (var w = new StreamWriter(file))
                        {
                            w.WriteLine("[" + Setting.SectionSetting + "]");
                        }
                    }
                    var c = new ConfigFile(file, Setting.SectionSetting);
                    c.Set("DISKSPACETHRESHOLD", DiskSpaceThreshold.ToString());
                    c.Set("DISKSPACEWARNING", DiskSpaceWarning.ToString());
                    c.Set("PROXYSERVER", ProxyServer);
                    c.Set("USERNAME", ProxyUser);
                    // The password is encrypted before it is stored, which matches the decryption
                    // in Read.
                    c.Set("PASSWORD", Des.EncryptText(ProxyPassword, Common.Security.File.Token()));
                    c.Set("DOMAIN", ProxyDomain);
                    c.Set("ALTURL", AlternateUrl);
                    c.Set("ALTPORT", AltPort);
                    c.Set("ALTDOWNLOADURL", AltDownloadUrl);
                    c.Set("DOWNLOADDATABASEBFROMALTURL", DownloadDatabaseFromAltDownloadUrl.ToString());
                    c.Set("WEBMODE", WebServiceMode.ToString());
                    c.Set("DISKMOUNTPOINT", DiskSpaceManagement);
                    c.Set("DEVICEFORUPDATES", DeviceUpdate);
                    c.Set("DEVICEFORUPDATEFS", DeviceFileSystem);
                    c.Set("DEVICEFORUPDATEMOUNTPOINT", DeviceMountPoint);
                    c.Set("DEVICEMOUNTEDBYOS", DeviceMountedbyOs.ToString());
                    c.Set("DAYSALLOWED", AllowedDownloadDays);
                    c.Set("HOURSALLOWED", AllowedDownloadHours);
                    c.Set("DOWNLOADARTWORK", DownloadArtwork.ToString());
                    c.Set("DOWNLOADAPP", ExternalDownloaderApp);
                    c.Set("DOWNLOADARGS", ExternalDownloaderArgs);
                    c.Set("DOWNLOADTEMP", ExternalDownloadTempPath);
                    c.Set("DOWNLOADCONTIMEOUTMS", TimeoutInMilliSeconds.ToString());
                    c.Set("DYNAMICDOWNLOAD", DynamicDownloads.ToString());
                    c.Set("DOWNLOADMODE", DownloadOperatingMode.ToString());
                    c.Set("DOWNLOADMAXTRACKS", DownloadMaxTracks.ToString());
                    c.Set("CHECKMD5SUM", CheckMd5Sum.ToString());
                    c.Set("DOWNLOADPRIORITY", DownloadPriority);
                    // Every Set call above only prepares a value. The file on disk changes only
                    // when this call runs.
                    c.Write(file);
                    // Cleared only after the file has been written, so a failed save leaves the
                    // flag as it was.
                    SaveRequired = false;
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(0, "Download Settings Write " + ex, LogMode.Error, SourceThread.Player);
                }
            }
        }

        /// <summary>
        /// Basic lists only the allowed download days and hours. Full lists every setting. Any
        /// other format value gives an empty string.
        /// </summary>
        public string ToString(DownloadSettingsFormat format)
        {
            var sb = new StringBuilder();
            try
            {
                switch (format)
                {
                    case DownloadSettingsFormat.Basic:
                    {
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Alloweddownloaddays, AllowedDownloadDays));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Alloweddownloadhours, AllowedDownloadHours));
                        break;
                    }
                    case DownloadSettingsFormat.Full:
                    {
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Diskspacethreshold, DiskSpaceThreshold.ToString()));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Diskspacewarning, DiskSpaceWarning.ToString()));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Proxyserver, ProxyServer));
                        // The report shows the password in its encrypted form, using the same
                        // encryption as the saved file, never the decrypted value.
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Proxypassword, Des.EncryptText(ProxyPassword, Common.Security.File.Token())));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Proxydomain, ProxyDomain));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Proxyuser, ProxyUser));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Alturl, AlternateUrl));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Altdownloadurl, AltDownloadUrl));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Altport, AltPort));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.DownloadDatabaseFromAltDownloadUrl, DownloadDatabaseFromAltDownloadUrl.ToString()));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Webservicemode, WebServiceMode.ToString()));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Diskspacemanagement, DiskSpaceManagement));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Updatedevice, DeviceUpdate));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Updatefs, DeviceFileSystem));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Updatepath, DeviceMountPoint));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Updatemountedbyos, DeviceMountedbyOs.ToString()));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Alloweddownloaddays, AllowedDownloadDays));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Alloweddownloadhours, AllowedDownloadHours));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Downloadartwork, DownloadArtwork.ToString()));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Webgetapplication, ExternalDownloaderApp));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Webgetapplicationarguments, ExternalDownloaderArgs));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Webgetapplicationtemppath, ExternalDownloadTempPath));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Webgetconnectiontimeoutinmilliseconds, TimeoutInMilliSeconds.ToString()));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Dynamicdownloads, DynamicDownloads.ToString()));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Downloadoperatingmode, DownloadOperatingMode.ToString()));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.Downloadtracksmax, DownloadMaxTracks.ToString()));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.CheckMd5Sum, CheckMd5Sum.ToString()));
                        sb.AppendLine(SettingFormatter.FormatSettings(ConfigurationAttribute.DownloadPriority, DownloadPriority.ToString()));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(0, "Download Settings ToString " + ex, LogMode.Error, SourceThread.Player);
            }

            return sb.ToString();
        }
    }
}
