/*
 * Numbers every command a player can be sent, using explicit values grouped loosely by hundreds:
 * 100s for playback control, 200s for playlist loading, 300s for submitting data, 400s for reloads
 * and deletes, 500s for restarts and 700s to 800s for remote queries. Declaration order does not
 * set the numbers, since several members placed inside a group carry values from the 700s or 800s.
 * Every member's value is distinct and the highest is 835 (SetEnergy). No member uses 702, 762 or
 * 795 to 797, so a new member needs a number checked against the whole list.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Player
{
    /// <summary>
    /// The contract name is fixed as PlayerCommands, so it does not depend on the CLR namespace.
    /// </summary>
    [DataContract(Name = "PlayerCommands")]
    public enum PlayerCommands
    {
        /// <summary>
        /// None is -1, so a default-initialised PlayerCommands holds 0, which is Status, not None.
        /// </summary>
        None = -1,
        Status = 0,
        Sleep = 1,
        NowPlaying = 2,

        /// <summary>
        /// LicenceStatus opens the 100 group at 100, and Play through Volume follow as 101 to 107.
        /// </summary>
        LicenceStatus = 100,
        Play = 101,
        Pause = 102,
        Next = 103,
        Previous = 104,
        Mute = 105,
        Unmute = 106,
        Volume = 107,
        /// <summary>
        /// VideoResize is 787 even though it is declared among the 100-range commands; VideoInput
        /// is 118, which leaves 108 to 117 unused.
        /// </summary>
        VideoResize = 787,
        VideoInput = 118,

        ResumeTimetable = 200,
        PlayPlaylistNow = 201,
        PlayPlaylistNext = 202,
        PlayMediaNow = 203,
        PlayMediaNext = 204,
        PlayProfileNow = 205,
        PlayProfileNext = 206,
        ReloadTicker = 207,
        ReSyncPlaylists = 208,
        /// <summary>
        /// LoadPlaylist takes 726, so by number it falls between Logs (725) and LoadUserPlaylist
        /// (727), not with the 200s.
        /// </summary>
        LoadPlaylist = 726,

        PlayUserPlaylistNow = 209,
        PlayUserPlaylistNext = 210,
        PlayUserPlaylist = 211,
        LoadUserPlaylist = 727,
        RemoteSaveUserPlaylist = 786,

        SubmitPlayerSettings = 300,
        SubmitSystemInformation = 301,
        SubmitDownloadStatus = 302,
        /// <summary>
        /// Submit members at 300 and at 309 to 315 share numbers and matching names with
        /// PlayerMessages; for example, SubmitAllLogs and AllLogs are both 309. From 316 the names
        /// diverge, with SubmitFile set against SmsMessageData.
        /// </summary>
        SubmitAllLogs = 309,
        SubmitPlayerLog = 310,
        SubmitDownloaderLog = 311,
        SubmitServerLog = 312,
        SubmitPlayLog = 313,
        SubmitPlayList = 314,
        SubmitDirectoryInfo = 315,
        SubmitFile = 316,
        SubmitLicenceLog = 317,
        SubmitEvents = 318,
        SubmitUserPlaylists = 319,
        SubmitTimeSlots = 320,
        SubmitArtwork = 321,
        SubmitEventArtwork = 322,
        SubmitCurrentPlaylist = 323,
        SubmitAdvertPlaylist = 324,
        SubmitNetworkInformation = 325,

        ReloadPlayerSettings = 400,
        /// <summary>
        /// The FromDisk reload commands and RestartPlayerSofware take 818 to 821, not 400-range
        /// values.
        /// </summary>
        ReloadGeneralSettingsFromDisk = 818,
        ReloadDownloadSettingsFromDisk = 819,
        ReloadChannelSettingsFromDisk = 820,
        RestartPlayerSofware = 821,

        DeleteFilename = 401,
        DeleteFolder = 402,

        RestartPlayer = 500,
        RestartOperatingSystem = 501,
        RestartPlayerThread = 502,
        StartPlayerThread = 503,
        StopPlayerThread = 504,
        RestartDownloaderThread = 505,
        StartDownloaderThread = 506,
        StopDownloaderThread = 507,
        RestartMessageThread = 508,
        StartMessageThread = 509,
        StopMessageThread = 510,

        DownloadUpdatesNow = 511,
        /// <summary>
        /// StreamUrlNow is 826, outside the 500s it is listed with.
        /// </summary>
        StreamUrlNow = 826,
        UpdateSoftware = 512,

        DownloadFile = 600,
        RunFile = 601,
        InstallFile = 602,
        BroadcastMessage = 603,
        OpenUrl = 604,

        PrimaryVisual = 700,
        SecondaryVisual = 701,

        Resume = 703,
        Stop = 704,
        Shuffle = 705,

        Playlist = 706,
        UserPlaylists = 707,
        Discover = 708,
        SubmitDiscoverPlaylist = 709,
        Adverts = 710,
        DistinctAdvert = 711,
        PrimaryVisuals = 712,
        SecondaryVisuals = 713,
        History = 714,
        Events = 715,
        TimeSlots = 716,
        Downloads = 717,
        SubmitDownloadPlaylist = 718,
        Artwork = 719,
        Playback = 720,
        Update = 721,
        CheckForUpdates = 722,
        Rating = 723,
        RatingChange = 724,
        Logs = 725,

        SaveUserPlaylist = 728,
        SaveAppendPlaylist = 729,
        DeleteUserPlaylist = 730,

        ChannelSettings = 731,
        SaveChannelSettings = 732,
        ReturnToTimeTable = 733,
        DiscoverRemoveItem = 734,
        DiscoverClear = 735,
        DiscoverPause = 736,
        /// <summary>
        /// DiscoverResume is 781, while its neighbours are 736 and 737.
        /// </summary>
        DiscoverResume = 781,
        DiscoverLogs = 737,
        SubmitDiscoverLogs = 738,
        SyncPlaylists = 739,
        SyncStatus = 740,

        Channels = 741,
        RemoteChannels = 742,

        AllLogs = 743,
        ServerLog = 744,
        DownloadStatus = 745,
        DownloaderLog = 746,
        /// <summary>
        /// RemoteLog is 808, out of sequence with the 743 to 746 log group.
        /// </summary>
        RemoteLog = 808,

        StartDownloader = 747,
        DownloaderSettings = 748,
        GeneralSettings = 749,
        SystemInformation = 750,
        DirectoryInfo = 751,
        FileInfo = 752,
        NetworkInformation = 753,

        PlayAdvertByName = 754,
        PlayByIndex = 755,
        PlayByPlayItem = 756,
        PlayNextByIndex = 757,
        PlayByFileName = 758,
        /// <summary>
        /// QueueByFileName is 806, apart from the 754 to 758 play group.
        /// </summary>
        QueueByFileName = 806,

        Seek = 759,

        ShuffleFeatureArtist = 760,
        ShuffleBpm = 761,
        SaveSettings = 763,
        RefreshUserLists = 764,
        LoadPreviewPlaylist = 765,
        SaveUserPreviewPlaylist = 775,
        SaveAndPlayUserPreviewPlaylist = 776,

        ResyncUserPlaylists = 766,
        InterruptCamera = 767,
        InterruptCameraPlayByFileName = 768,
        InterruptKeyboard = 769,
        InterruptTouch = 770,

        Reinit = 771,

        UpdateStart = 772,
        UpdateStop = 773,

        UserPlaylist = 774,
        PlayerLogs = 777,

        Library = 778,
        UserDisabled = 779,
        UserFavourites = 780,

        CreateUserPlaylist = 782,
        Styles = 783,
        Bpms = 784,
        Eras = 785,

        DiscoverRemoteItem = 788,
        DiscoverReorderItem = 825,

        TimeSlotsForDay = 789,

        SaveDownloaderSettings = 790,
        SaveGeneralSettings = 791,

        GetBass = 792,
        GetAsio = 793,
        GetDShow = 794,
        SetAudioCard = 813,

        GetScreens = 799,
        SetScreens = 800,

        AllPlaylists = 801,
        LoadChannelSettings = 802,

        Summary = 807,

        GetBassChannels = 803,
        GetAsioChannels = 804,
        GetDShowChannels = 805,

        SchedulePlaylist = 809,
        StreamOnHour = 810,
        ResumeTimeTableOnHour = 811,
        GetAllAudioAllocations = 812,
        /// <summary>
        /// SetAllAudioAllocations is 798, lower than its Get counterpart at 812.
        /// </summary>
        SetAllAudioAllocations = 798,

        GetAllBassAllocations = 814,
        GetAllWdmAllocations = 815,
        GetAllAsioAllocations = 816,
        GetDownloadUrls = 817,

        GetDownloadFiles = 822,

        InterruptLoadPlaylist = 823,
        InterruptPlayByFileName = 824,

        PlayUrl = 828,

        ClearHistory = 827,
        GetMediaState = 829,
        GetTelemetry = 830,
        GetPlayRules = 831,
        GetRuleByFileName = 832,
        GetEvalRuleByFileName = 833,
        GetEnergyMap = 834,
        SetEnergy = 835,
        /// <summary>
        /// Zones is 513, continuing the 500s after UpdateSoftware at 512, although it is declared
        /// last.
        /// </summary>
        Zones = 513
    }
}
