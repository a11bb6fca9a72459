using System.Runtime.Serialization;

namespace Torrino.Shared.Server
{
    /// <summary>
    /// The numbers are the wire values and are grouped by hundreds. Values below 0 are failures.
    /// Keep the existing numbers unchanged.
    /// </summary>
    [DataContract(Name = "PlayerMessages")]
    public enum PlayerMessages
    {
        General = 0,
        ChannelStatus = 1,
        TrackArtwork = 2,
        EventArtwork = 3,

        /// <summary>
        /// The negative values are kept apart from the 0 to 3 general messages.
        /// </summary>
        Error = -200,
        NotImplemented = -100,
        PlatformVersion = 100,
        StorageSpace = 101,
        SystemTime = 102,
        UpTime = 103,
        NetworkConnectionType = 104,
        DataTransmission = 105,
        GsmSignal = 106,
        GlobalPositioning = 107,
        AudioConnection = 108,
        TelephoneNumber = 109,
        SimSerialNumber = 110,
        PowerState = 111,
        StorageState = 112,
        IpAddress = 113,
        RemoteCode = 114,
        SignalHistory = 115,
        LastScene = 116,
        VideoConnection = 117,
        DeviceStatus = 118,
        SignalQuality = 119,
        Platform = 120,
        WebSocketConnected = 121,
        WebSocketFailure = 122,
        
        /// <summary>
        /// 220 is placed with the 100 device group, but its number falls in the 200 range. It is
        /// not a duplicate, because 216 and 217 are the highest in that group.
        /// </summary>
        StorageSpaceBytes = 220,
        
        PlayerVersion = 200,
        PlayerDaemon = 201,
        DownloadDaemon = 202,
        TotalTracks = 203,
        TrackPlaying = 204,
        PlaylistLoaded = 205,
        LastUpdated = 206,
        LastChannelGroupId = 207,
        CommandExecuted = 208,
        ErrorCodePlayer = 209,
        ErrorCodeDownloader = 210,
        LastDistributionId = 211,
        ChannelId = 212,
        ChannelNumber = 213,
        CommandId = 214,
        PatcherVersion = 215,
        PrimarySignagePlaying = 216,
        SecondarySignagePlaying = 217,
        
        PlayerSettings = 300,
        /// <summary>
        /// 309 to 315 match the PlayerCommands values, while 316 and up differ from them.
        /// </summary>
        AllLogs = 309,
        PlayerLog = 310,
        DownloaderLog = 311,
        ServerLog = 312,
        PlayLog = 313,

        PlayList = 314,
        DirectoryInfo = 315,
        /// <summary>
        /// 316 here is SmsMessageData, whereas in PlayerCommands 316 is SubmitFile.
        /// </summary>
        SmsMessageData = 316,
        SystemInfo = 317,
        FileInfo = 318,

        /// <summary>
        /// Events is 319 here, while PlayerCommands uses 319 for SubmitUserPlaylists.
        /// </summary>
        Events = 319,

        NetworkInfo = 320,
        
        AdvertPlaylist = 321,

        /// <summary>
        /// The 350 range holds play logs for each playlist kind.
        /// </summary>
        LogTracks = 350,
        LogAdvert = 351,
        LogPrimaryVisuals = 352,
        LogSecondaryVisuals = 353,
        LogTicker = 354,

        Volume = 400,
        ChannelVolume = 401,

        ChangeRating = 402,

        RemoteChannels = 403
    }
}
