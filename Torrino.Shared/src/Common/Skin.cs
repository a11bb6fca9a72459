/*
 * Lists the file names of skin images and ticker or banner configuration files, plus one layout
 * size. The file names are compile-time constants, so they are inlined into any code that uses
 * them.
 */
namespace Torrino.Shared.Common
{
    public static class Skin
    {
        public const string FileSkinVideoBanner = "videobanner.png";

        public const string FileSkinTickerBackground = "tickerbackground.png";

        public const string FileTickerConf = "ticker.xml";

        public const string FileBannerConf = "banner.xml";

        public const string FileSkinTopLogo = "top.png";

        public const string FileSkinPlaylistLand = "banner-playlist-land.png";

        public const string FileSkinPlaylistBanner = "banner-playlist-player-brand-land.png";
        
        public const string FileSkinLockOverlay = "lock-overlay.png";

        /// <summary>
        /// The lock image comes in two forms picked by screen orientation, this one and
        /// FileSkinLockLand below.
        /// </summary>
        public const string FileSkinLock = "lock.png"; // portrait screens

        public const string FileSkinLockLand = "lock-land.png"; // landscape screens

        /// <summary>
        /// Landscape and portrait fallback images are separate, so callers choose by orientation.
        /// </summary>
        public const string FileSignageFallbackLandscape = "default-landscape.png";

        public const string FileSignageFallbackPortrait = "default-portrait.png";

        /// <summary>
        /// Maps to the CSS size variable $artwork-corner-radius
        /// </summary>
        public static int ArtworkCornerRadius = 15;
    }
}
