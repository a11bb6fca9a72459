/*
 * Defines shared enums for artwork display, ratings, track request and playback states, languages,
 * filters, zone interactivity, rejection reasons, users, errors and application sources. Most
 * carry DataContract and EnumMember, so DataContractSerializer exchanges their members by name.
 * DataTransationMode and ProfileType carry neither attribute. A member without an explicit number
 * follows on from the previous one, and the first member is 0 when none is given.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "ArtworkDisplayType")]
    public enum ArtworkDisplayType
    {
        [EnumMember]
        NotApplicable,
        [EnumMember]
        StyleImages,
        [EnumMember]
        TrackArtwork
    }

    [DataContract(Name = "TrackRatingType")]
    public enum TrackRatingType
    {
        /// <summary>
        /// Numbered None 0, FiveStarRating 1 and LikeDislike 2.
        /// </summary>
        [EnumMember] None, [EnumMember] FiveStarRating, [EnumMember] LikeDislike
    }

    [DataContract(Name = "TrackRequestStatus")]
    public enum TrackRequestStatus
    {
        [EnumMember]
        NotApplicable, [EnumMember]
        Requested, [EnumMember]
        Rejected, [EnumMember]
        Profiled, [EnumMember]
        Manual, [EnumMember]
        RequestRetrieved, [EnumMember]
        RequestSuccessful
    }

    [DataContract(Name = "TrackPlaybackStatus")]
    public enum TrackPlaybackStatus
    {
        [EnumMember]
        NotApplicable, [EnumMember]
        Now, [EnumMember]
        Next, [EnumMember]
        Previous, [EnumMember]
        Rejected
    }

    [DataContract(Name = "CompatibleLanguage")]
    public enum CompatibleLanguage
    {
        /// <summary>
        /// Starting at 1 makes ChineseSimplified 2 through Spanish 7, and leaves 0, the default of
        /// an unset field, without a named member.
        /// </summary>
        [EnumMember]
        English = 1,

        [EnumMember]
        ChineseSimplified,

        [EnumMember]
        ChineseTraditional,

        [EnumMember]
        French,

        [EnumMember]
        German,

        [EnumMember]
        Japanese,

        [EnumMember]
        Spanish
    }

    [DataContract(Name = "FilterType")]
    public enum FilterType
    {
        /// <summary>
        /// Explicit numbers 1 to 4, so 0 has no member.
        /// </summary>
        [EnumMember] FilterTempo = 1,
        [EnumMember] FilterGenre = 2,
        [EnumMember] FilterEra = 3,
        [EnumMember] SortOrder = 4
    }

    /// <summary>
    /// Now, Next and Previous keep the numbers 1 to 3 from TrackPlaybackStatus. The value 4,
    /// however, is Rejected there and NowAndNext here, so values cannot be cast between the two
    /// enums freely.
    /// </summary>
    [DataContract(Name = "TrackPlaybackStatusView")]
    public enum TrackPlaybackStatusView
    {
        [EnumMember]
        All, [EnumMember]
        Now, [EnumMember]
        Next, [EnumMember]
        Previous, [EnumMember]
        NowAndNext, [EnumMember]
        NowAndPrevious, [EnumMember]
        PreviousAndNext
    }

    [DataContract(Name = "ZoneInteractivityLevel")]
    public enum ZoneInteractivityLevel
    {
        [EnumMember]
        NotApplicable, [EnumMember]
        ReadOnly, [EnumMember]
        FullInteractive, [EnumMember]
        SuspendedByUserOnPlayer, [EnumMember]
        Offline, [EnumMember]
        NonInteractivePlaylist, [EnumMember]
        Unattended
    }

    [DataContract(Name = "TrackRejectionMessage")]
    public enum TrackRejectionMessage
    {
        [EnumMember]
        NotApplicable, [EnumMember]
        CurrentlyPlaying, [EnumMember]
        AlreadyRequested, [EnumMember]
        FailedOnCollision, [EnumMember]
        MissingFromZoneCollection, [EnumMember]
        MissingFromPlayer, [EnumMember]
        UserRejected, [EnumMember]
        ServerRejected, [EnumMember]
        UserDisabled, 
        /// <summary>
        /// Also an EnumMember, numbered 9 after UserDisabled at 8.
        /// </summary>
        [EnumMember]
        QueueMaxReached
    }

    /// <summary>
    /// UserStatus and Gender start at 1, so a default 0 value names no member.
    /// </summary>
    [DataContract(Name = "UserStatus")]
    public enum UserStatus
    {
        [EnumMember]
        Active = 1, [EnumMember]
        Disabled = 2
    }

    [DataContract(Name = "Gender")]
    public enum Gender
    {
        [EnumMember]
        Male = 1, [EnumMember]
        Female = 2
    }

    /// <summary>
    /// Carries no serialization attributes; its members run from 0 to 6.
    /// </summary>
    public enum DataTransationMode
    {
        GetProperties,
        GetZones,
        GetSnapShot,
        GetSearch,
        GetBrand,
        TransactionComplete,
        GetSearchStyles
    }

    /// <summary>
    /// Distinct from Torrino.Shared.Player.ProfileType, which IDataSource imports by alias.
    /// NotApplicable is 0 and UserSkipped is 15.
    /// </summary>
    public enum ProfileType
    {
        NotApplicable,
        ProfiledMusic,
        AdvertSchedule,
        SpecialEvent,
        VisualSchedule,
        UserPlaylist,
        Stations,
        Blocks,
        Genres,
        Favourites,
        Dayparts,
        Timeslots,
        UserFavourites,
        UserDisabled,
        UserDisabledArtists,
        UserSkipped
    }

    [DataContract(Name = "ErrorCode")]
    public enum ErrorCode
    {
        /// <summary>
        /// Codes are grouped by hundreds: the 100s for SQL database timeouts and the 200s for the
        /// WCF service.
        /// </summary>
        [EnumMember]
        NotApplicable = 0,
        [EnumMember]
        SqlDatabaseConnectionTimeout = 100,
        [EnumMember]
        SqlDatabaseCommandTimeout = 101,
        [EnumMember]
        WcfServiceConnectionTimout = 200
    }

    [DataContract(Name = "ApplicationSource")]
    public enum ApplicationSource
    {
        /// <summary>
        /// Unknown is 0, so an unset source reads as Unknown; the others run from 1 to 5.
        /// </summary>
        [EnumMember]
        Unknown=0,
        [EnumMember]
        TorrinoOnline,
        [EnumMember]
        RalleriaOnlne,
        [EnumMember]
        AllaRelOnline,
        [EnumMember]
        JukeboxApp,
        [EnumMember]
        DownloadPlayer
    }
}
