using Torrino.Shared.Models.Web;

namespace Torrino.Shared.Web
{
    /// <summary>
    /// Connection settings handed to every web client. The names are set by reflection from the
    /// configuration attributes, so they stay public settable properties.
    /// </summary>
    public class WebApiClientConnectionSettings
    {
        public string ApplicationPath { get; set; }
        public string ApiKey { get; set; }
        public HttpHeader AuthHeader { get; set; }
        public string UrlMain { get; set; }
        public string AlternateUrl { get; set; }
        public string AltDownloadUrl { get; set; }
        public string AltPort { get; set; }
        public bool DownloadDatabaseFromAltDownloadUrl { get; set; }
        public string ProxyServer { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public WebClientMode WebServiceMode { get; set; }
        public int TimeoutInMilliSeconds { get; set; }
        public bool IgnoreCertificates { get; set; }
        public int MaxDataSize { get; set; }
        public bool CheckMd5Sum { get; set; }
        public string ExternalDownloaderApp { get; set; }
        public string ExternalDownloaderArgs { get; set; }
        public string ExternalDownloadTempPath { get; set; }

        /// <summary>
        /// A copy that a client may change without touching the caller's settings.
        /// </summary>
        public WebApiClientConnectionSettings Clone()
        {
            var clone = (WebApiClientConnectionSettings)MemberwiseClone();
            if (AuthHeader != null) clone.AuthHeader = new HttpHeader(AuthHeader.Name, AuthHeader.Key);
            return clone;
        }
    }
}
