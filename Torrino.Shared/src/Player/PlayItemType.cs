/*
 * Unknown is -2 and Error -1, and there is no zero member. Values 1 to 5 share names with
 * MediaType, but 6 is Audio here and TrackPlayingInfo there.
 */
namespace Torrino.Shared.Player
{
    public enum PlayItemType
    {
        Unknown = -2,
        Error = -1,
        Music = 1,
        Advert = 2,
        Visual = 3,
        Scene = 4,
        Image = 5,
        Audio = 6,
        Video = 7,
        Web = 8,
        Rss = 9,
        Osd = 10,
        TrackInfo = 11,
        NowPlaying = 12,
        NextPlaying = 13,
        Streaming = 14,
        Clear = 15,
        Default = 16,
        Camera = 17,
        Banner = 18,
        Command = 19
    }
}
