/*
 * Message kinds a player reports, with explicit values grouped by hundreds: negative codes for
 * errors, 100s for device state, 200s for player state, 300s for settings, logs and lists, 350s
 * for play logging and 400s for volume and rating. Every member carries EnumMember, so
 * data-contract serialization writes each one by name, and renaming a member changes the
 * serialized text.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Server
{
    [DataContract(Name = "PlayerMessages")]
    public enum PlayerMessages
    {
        [EnumMember]
        General = 0,
        [EnumMember]
        ChannelStatus = 1,
        [EnumMember]
        TrackArtwork = 2,
        [EnumMember]
        EventArtwork = 3,

        /// <summary>
        /// Error is -200 and NotImplemented is -100, so General, at 0, is the default.
        /// </summary>
        [EnumMember]
        Error = -200,
        [EnumMember]
        NotImplemented = -100,
        /// <summary>
        /// PlatformVersion starts the device-state group at 100, and the group runs without gaps to
        /// WebSocketFailure at 122.
        /// </summary>
        [EnumMember]
        PlatformVersion = 100,
        [EnumMember]
        StorageSpace = 101,
        [EnumMember]
        SystemTime = 102,
        [EnumMember]
        UpTime = 103,
        [EnumMember]
        NetworkConnectionType = 104,
        [EnumMember]
        DataTransmission = 105,
        [EnumMember]
        GsmSignal = 106,
        [EnumMember]
        GlobalPositioning = 107,
        [EnumMember]
        AudioConnection = 108,
        [EnumMember]
        TelephoneNumber = 109,
        [EnumMember]
        SimSerialNumber = 110,
        [EnumMember]
        PowerState = 111,
        [EnumMember]
        StorageState = 112,
        [EnumMember]
        IpAddress = 113,
        [EnumMember]
        RemoteCode = 114,
        [EnumMember]
        SignalHistory = 115,
        [EnumMember]
        LastScene = 116,
        [EnumMember]
        VideoConnection = 117,
        [EnumMember]
        DeviceStatus = 118,
        [EnumMember]
        SignalQuality = 119,
        [EnumMember]
        Platform = 120,
        [EnumMember]
        WebSocketConnected = 121,
        [EnumMember]
        WebSocketFailure = 122,
        
        /// <summary>
        /// StorageSpaceBytes is 220, yet it is declared before the 200 group, which only runs to
        /// 217.
        /// </summary>
        [EnumMember]
        StorageSpaceBytes = 220,
        
        [EnumMember]
        PlayerVersion = 200,
        [EnumMember]
        PlayerDaemon = 201,
        [EnumMember]
        DownloadDaemon = 202,
        [EnumMember]
        TotalTracks = 203,
        [EnumMember]
        TrackPlaying = 204,
        [EnumMember]
        PlaylistLoaded = 205,
        [EnumMember]
        LastUpdated = 206,
        [EnumMember]
        LastChannelGroupId = 207,
        [EnumMember]
        CommandExecuted = 208,
        [EnumMember]
        ErrorCodePlayer = 209,
        [EnumMember]
        ErrorCodeDownloader = 210,
        [EnumMember]
        LastDistributionId = 211,
        [EnumMember]
        ChannelId = 212,
        [EnumMember]
        ChannelNumber = 213,
        [EnumMember]
        CommandId = 214,
        [EnumMember]
        PatcherVersion = 215,
        [EnumMember]
        PrimarySignagePlaying = 216,
        [EnumMember]
        SecondarySignagePlaying = 217,
        
        /// <summary>
        /// PlayerSettings at 300, and AllLogs to DirectoryInfo at 309 to 315, share numbers and
        /// names with the matching Submit members of PlayerCommands. From 316 they differ:
        /// SmsMessageData here against SubmitFile there, and SystemInfo against SubmitLicenceLog.
        /// </summary>
        [EnumMember]
        PlayerSettings = 300,
        [EnumMember]
        AllLogs = 309,
        [EnumMember]
        PlayerLog = 310,
        [EnumMember]
        DownloaderLog = 311,
        [EnumMember]
        ServerLog = 312,
        [EnumMember]
        PlayLog = 313,

        [EnumMember]
        PlayList = 314,
        [EnumMember]
        DirectoryInfo = 315,
        [EnumMember]
        SmsMessageData = 316,
        [EnumMember]
        SystemInfo = 317,
        [EnumMember]
        FileInfo = 318,

        [EnumMember]
        Events = 319,

        [EnumMember]
        NetworkInfo = 320,
        
        [EnumMember]
        AdvertPlaylist = 321,

        /// <summary>
        /// Play-log kinds for tracks, adverts, both visuals and tickers run from 350 to 354.
        /// </summary>
        [EnumMember]
        LogTracks = 350,
        [EnumMember]
        LogAdvert = 351,
        [EnumMember]
        LogPrimaryVisuals = 352,
        [EnumMember]
        LogSecondaryVisuals = 353,
        [EnumMember]
        LogTicker = 354,

        [EnumMember]
        Volume = 400,
        [EnumMember]
        ChannelVolume = 401,

        [EnumMember]
        ChangeRating = 402,

        /// <summary>
        /// RemoteChannels, at 403, is the highest value in this enum.
        /// </summary>
        [EnumMember]
        RemoteChannels = 403
    }
}
