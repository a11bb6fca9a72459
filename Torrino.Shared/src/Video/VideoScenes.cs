/*
 * Enumerations for video scenes and the visual objects placed in them.
 */
namespace Torrino.Shared.Video
{
    public enum SceneType
    {
        Dynamic = 0,
        Static,
        Mixed
    }

    public enum TickerState
    {
        Running = 0,
        Stopped
    }

    /// <summary>
    /// Members are numbered implicitly from None as zero, so inserting or reordering entries shifts
    /// every later value and any number already stored or sent.
    /// </summary>
    public enum VisualObjectType
    {
        None = 0,
        Video,
        Ticker,
        TickerTitle,
        Picture,
        Camera,
        Tv,
        Satellite,
        Text,
        CustomText,
        Datetime,
        Sms,
        Background,
        Web,
        Flash,
        Osd,
        ArtistTitle,
        ArtistTitleBackground,
        AlbumArtwork,
        Test,
        NowPlayingText,
        NowPlayingBackground,
        NextPlayingText,
        NextPlayingBackground

    }

    public enum VisualSceneTypes
    {
        Primary = 0,
        Secondary
    }
}
