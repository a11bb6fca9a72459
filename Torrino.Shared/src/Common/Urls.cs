/*
 * Builds the help and registration addresses from constant fragments, and also keeps three
 * standalone help addresses. RegisterUri and HelpUri are expression-bodied, so they are recomposed
 * on every read.
 */
namespace Torrino.Shared.Common
{
    public static class Urls
    {
        /// <summary>
        /// Android support URL
        /// </summary>
        public const string AndroidBaseUrl = "https://www.media-vendor.example/";
        /// <summary>
        /// Android Help URL
        /// </summary>
        public const string AndroidHelpBaseUrl = "https://www.media-vendor.example/help";
        public const string AndroidHelpPage = "/android/how-to/overview";
        public const string AndroidSupportPage = "/" + AndroidSupportAnchor;
        /// <summary>
        /// Ends at the '=' of the query, so callers must append the order number value.
        /// </summary>
        public const string AndroidLicencePageQuery = "?" + AndroidLicencePageOrderNoQuery;

        private const string AndroidLicencePageOrderNoQuery = "lk=";
        private const string AndroidSupportAnchor = "#support";

        /// <summary>
        /// Appends "/#support" to AndroidBaseUrl, which already ends in a slash, so the two slashes
        /// sit side by side.
        /// </summary>
        public static string RegisterUri => AndroidBaseUrl + AndroidSupportPage;
        
        public static string HelpUri => AndroidHelpBaseUrl + AndroidHelpPage;

        public static string UrlHelpIos = "https://www.media-vendor.example/help/ios/";
        public static string UrlHelpAndroid = "https://www.media-vendor.example/help/android/";
        public static string UrlHelpRemote = "https://www.remote-vendor.example/services/download-player-remote/";
    }
}
