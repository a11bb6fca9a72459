/*
 * Plain holder for one channel's audio card, balance, output mode, screen, cross-fade, volume and
 * collision depth settings, with no logic; everything starts at null or zero.
 */
namespace Torrino.Shared.Configuration
{
    public class ChannelSettings
    {
        #region Properties

        public string AudioCard { get; set; }
        public string Balance { get; set; }
        public int AudioCardIndex { get; set; }
        public int AudioChannelIndex { get; set; }
        public string OutputMode { get; set; }
        public int ScreenIndex { get; set; }
        public int CrossFade { get; set; }
        public int Volume { get; set; }
        public int ArtistCollisionDepth { get; set; }
        public int TrackCollisionDepth { get; set; }

        #endregion Properties
    }
}
