/*
 * Holds the folder names that the player and its server parts join into paths. Each value is a
 * single relative name with no separator, so callers combine them with DirSeperator. The fields
 * are static and not readonly, so they can be reassigned at runtime. Nothing in this class builds
 * a full path itself.
 */
namespace Torrino.Shared.Common
{
    public static class Folders
    {
        /// <summary>
        /// A single backslash, which gives Windows-style paths when the folder names below are
        /// joined with it.
        /// </summary>
        public static string DirSeperator = @"\";

        public static string DirNetwork = "network";

        public static string DirPlaylists = "playlists";

        public static string DirMedia = "media";

        public static string DirState = "state";

        public static string DirImages = "images";

        public static string DirDatabase = "data";

        public static string DirRamDisk = "ram";

        public static string DirDatabaseCheck = "check";

        public static string DirLogs = "logs";

        public static string DirLicense = "licence";

        public static string DirReturns = "returns";

        public static string DirSkins = "skins";

        public static string DirWeb = "web";

        public static string DirHttpRoot = "app";

        public static string DirMediaCache = "cache";

        public static string DirScenes = "scenes";

        public static string DirArtwork = "artwork";

        public static string DirDownloads = "downloads";

        /// <summary>
        /// DirDlpRoot and DirDlpRootFolder differ only in letter case, which matters wherever paths
        /// are compared case-sensitively.
        /// </summary>
        public static string DirDlpRoot = "dlp";
        public static string DirUpdateOffline = "offlineupdates";    // Offline update store

        public static string DirServerContent = "content";
        public static string DirServerGroups = "groups";
        public static string DirConfiguration = "config";
        public static string DirUpdates = "updates";
        public static string DirDlpRootFolder = "DLP";
    }
}
