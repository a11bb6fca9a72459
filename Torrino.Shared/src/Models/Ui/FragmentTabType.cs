/*
 * Groups four user-interface enums. None has explicit values, so each member is numbered by its
 * position from 0.
 */
namespace Torrino.Shared.Models.Ui
{
    // ReSharper disable UnusedMember.Global
    // ReSharper disable InconsistentNaming
    public enum FragmentTabType
    {
        /// <summary>
        /// Unknown, at position 0, is what a default-initialised FragmentTabType holds.
        /// </summary>
        Unknown,
        Style,
        Tempo,
        Era,
        Preview,
        Playing,
        TimeTable,
        Playlists,
        Favourites,
        Requests,
        Purchase,
        History,
        Adverts,
        Visuals,
        Downloads,
        Network,
        RemotePlaylist,
        RemoteAdvertPlaylist
    }

    /// <summary>
    /// Fourteen dialog kinds; the Remote-prefixed ones sit at the end, starting with RemoteMenu at
    /// 9.
    /// </summary>
    public enum MenuDialogType
    {
        Music,
        TimeTable,
        Playlist,
        RateMusic,
        ShufflePlaylist,
        MainMenu,
        AdminMenu,
        ExitMenu,
        PlaylistSaveMenu,
        RemoteMenu,
        RemoteAdverts,
        RemotePlaylists,
        RemoteRateMusic,
        RemoteConnectDelete
    }

    public enum PlaylistMenu
    {
        PlayTrack,
        PlayTrackNext,
        ResumeTimeTable
    }

    /// <summary>
    /// Eleven interface types numbered 0 to 10; Standard is the default.
    /// </summary>
    public enum UserInterfaceType
    {
        Standard,
        Interactive,
        NoneInteractive,
        ChannelSelector,
        RemoteControl,
        SpaMode,
        ServiceMode,
        VideoMode,
        LegacyAudioAndroid,
        WebUIEmbedded,
        WebUIExternal
    }
}
