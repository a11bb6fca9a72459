/*
 * Holds the texts for one language as a data contract, with one string property per message,
 * button or header, grouped by name prefix. No member sets Order or IsRequired. The data contract
 * serializer therefore writes the members in alphabetical order of their names and leaves any
 * absent one null. Nothing here assigns defaults.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Discover
{
    [DataContract(Name="DiscoverLanguage")]
    public class DiscoverLanguage
    {

        /// <summary>
        /// Each member has an explicit Name equal to its property name, except AppGenericOk further
        /// down. A property can therefore be renamed without changing its serialized key, but
        /// changing a Name breaks data that is already stored.
        /// </summary>
        [DataMember(Name = "AppName")]
        public string AppName { get; set; }

        /// <summary>
        /// Location group: two button texts and two state texts, one for online and one for
        /// offline.
        /// </summary>
        [DataMember(Name = "LocationButtonTryAgain")]
        public string LocationButtonTryAgain { get; set; }

        [DataMember(Name = "LocationButtonImHere")]
        public string LocationButtonImHere { get; set; }

        [DataMember(Name = "LocationTextOnline")]
        public string LocationTextOnline { get; set; }

        [DataMember(Name = "LocationTextOffline")]
        public string LocationTextOffline { get; set; }

        /// <summary>
        /// NowPlaying group: two texts carrying a Text part in their names, then texts for previous
        /// and rejected entries and a search lead paired with a search label.
        /// </summary>
        [DataMember(Name = "NowPlayingTextNowPlaying")]
        public string NowPlayingTextNowPlaying { get; set; }

        [DataMember(Name = "NowPlayingTextUpNext")]
        public string NowPlayingTextUpNext { get; set; }

        [DataMember(Name = "NowPlayingPrevious")]
        public string NowPlayingPrevious { get; set; }

        [DataMember(Name = "NowPlayingRejected")]
        public string NowPlayingRejected { get; set; }

        [DataMember(Name = "NowPlayingSearchLead")]
        public string NowPlayingSearchLead { get; set; }

        [DataMember(Name = "NowPlayingSearch")]
        public string NowPlayingSearch { get; set; }

        /// <summary>
        /// GenreButtonAllMusic stands alone. The Request group after it holds four button texts,
        /// with Preview and PreviewStop as a pair, and two header texts.
        /// </summary>
        [DataMember(Name = "GenreButtonAllMusic")]
        public string GenreButtonAllMusic { get; set; }

        [DataMember(Name = "RequestButtonPreview")]
        public string RequestButtonPreview { get; set; }

        [DataMember(Name = "RequestButtonPreviewStop")]
        public string RequestButtonPreviewStop { get; set; }

        [DataMember(Name = "RequestButtonBuy")]
        public string RequestButtonBuy { get; set; }

        [DataMember(Name = "RequestButtonRequest")]
        public string RequestButtonRequest { get; set; }

        [DataMember(Name = "RequestHeaderTitle")]
        public string RequestHeaderTitle { get; set; }

        [DataMember(Name = "RequestHeaderRate")]
        public string RequestHeaderRate { get; set; }

        /// <summary>
        /// ServiceMessage group: six messages, ending with accepted, rejected and generic rejected
        /// request texts.
        /// </summary>
        [DataMember(Name = "ServiceMessageNoInternet")]
        public string ServiceMessageNoInternet { get; set; }

        [DataMember(Name = "ServiceMessageConnectionFailed")]
        public string ServiceMessageConnectionFailed { get; set; }

        [DataMember(Name = "ServiceMessageNoPropertiesFound")]
        public string ServiceMessageNoPropertiesFound { get; set; }

        [DataMember(Name = "ServiceMessageNoLink")]
        public string ServiceMessageNoLink { get; set; }

        [DataMember(Name = "ServiceMessageRequestAccepted")]
        public string ServiceMessageRequestAccepted { get; set; }

        [DataMember(Name = "ServiceMessageRequestRejected")]
        public string ServiceMessageRequestRejected { get; set; }

        [DataMember(Name = "ServiceMessageRequestRejectedGeneric")]
        public string ServiceMessageRequestRejectedGeneric { get; set; }
                    
        /// <summary>
        /// AcceptedMessageGeneric has no group of its own. Each RejectionMessage member that
        /// follows carries one rejection case in its name.
        /// </summary>
        [DataMember(Name = "AcceptedMessageGeneric")]
        public string AcceptedMessageGeneric { get; set; }

        [DataMember(Name = "RejectionMessageGenericRejected")]
        public string RejectionMessageGenericRejected { get; set; }

        [DataMember(Name = "RejectionMessageCurrentlyPlaying")]
        public string RejectionMessageCurrentlyPlaying { get; set; }

        [DataMember(Name = "RejectionMessageAlreadyRequested")]
        public string RejectionMessageAlreadyRequested { get; set; }

        [DataMember(Name = "RejectionMessageFailedCollision")]
        public string RejectionMessageFailedCollision { get; set; }

        [DataMember(Name = "RejectionMessageTrackMissingCollection")]
        public string RejectionMessageTrackMissingCollection { get; set; }

        [DataMember(Name = "RejectionMessageTrackMissingFile")]
        public string RejectionMessageTrackMissingFile { get; set; }

        [DataMember(Name = "RejectionMessageUserRejected")]
        public string RejectionMessageUserRejected { get; set; }

        [DataMember(Name = "RejectionMessageUserDisabled")]
        public string RejectionMessageUserDisabled { get; set; }

        [DataMember(Name = "RejectionMessagePlayingNow")]
        public string RejectionMessagePlayingNow { get; set; }

        [DataMember(Name = "RejectionMessagePlayingNext")]
        public string RejectionMessagePlayingNext { get; set; }


        [DataMember(Name = "RejectionMessageQueueFull")]
        public string RejectionMessageQueueFull { get; set; }

        /// <summary>
        /// ZoneInteractivity group: three messages for named states and one general text.
        /// </summary>
        [DataMember(Name = "ZoneInteractivityMessageSuspended")]
        public string ZoneInteractivityMessageSuspended { get; set; }

        [DataMember(Name = "ZoneInteractivityMessageOffline")]
        public string ZoneInteractivityMessageOffline { get; set; }

        [DataMember(Name = "ZoneInteractivityMessageZoneUnavailable")]
        public string ZoneInteractivityMessageZoneUnavailable { get; set; }

        [DataMember(Name = "ZoneInteractivityMessageGeneral")]
        public string ZoneInteractivityMessageGeneral { get; set; }

        /// <summary>
        /// SearchAndRequest group: a header, two tab labels, a header for a chosen track and a
        /// confirm button label. The RequestConfirmation members that follow hold a header, a
        /// message and a QR code lead line.
        /// </summary>
        [DataMember(Name = "SearchAndRequestHeader")]
        public string SearchAndRequestHeader { get; set; }

        [DataMember(Name = "SearchAndRequestArtistsTab")]
        public string SearchAndRequestArtistsTab { get; set; }

        [DataMember(Name = "SearchAndRequestTracksTab")]
        public string SearchAndRequestTracksTab { get; set; }

        [DataMember(Name = "SearchAndRequestTrackSelectedHeader")]
        public string SearchAndRequestTrackSelectedHeader { get; set; }

        [DataMember(Name = "SearchAndRequestConfirmTrackChoiceButton")]
        public string SearchAndRequestConfirmTrackChoiceButton { get; set; }

        [DataMember(Name = "RequestConfirmationHeader")]
        public string RequestConfirmationHeader { get; set; }

        [DataMember(Name = "RequestConfirmationTrackRequestedMessage")]
        public string RequestConfirmationTrackRequestedMessage { get; set; }

        [DataMember(Name = "RequestConfirmationQrCodeLead")]
        public string RequestConfirmationQrCodeLead { get; set; }

        /// <summary>
        /// AppGeneric group: short shared texts for loading, rating, connecting and requesting,
        /// plus OK and Cancel labels.
        /// </summary>
        [DataMember(Name = "AppGenericLoading")]
        public string AppGenericLoading { get; set; }

        [DataMember(Name = "AppGenericLoadingMusic")]
        public string AppGenericLoadingMusic { get; set; }

        [DataMember(Name = "AppGenericRating")]
        public string AppGenericRating { get; set; }

        [DataMember(Name = "AppGenericConnecting")]
        public string AppGenericConnecting { get; set; }

        [DataMember(Name = "AppGenericRequesting")]
        public string AppGenericRequesting { get; set; }

        /// <summary>
        /// Serialized as AppGenericOK while the property is AppGenericOk. Incoming data must use
        /// the upper-case key, because the data contract serializer matches member names
        /// case-sensitively.
        /// </summary>
        [DataMember(Name = "AppGenericOK")]
        public string AppGenericOk { get; set; }

        [DataMember(Name = "AppGenericCancel")]
        public string AppGenericCancel { get; set; }

        /// <summary>
        /// AppInitCheck group: five steps (Network, Disk, Login, Location and Result), each a pair
        /// of a plain text and an Error text.
        /// </summary>
        [DataMember(Name = "AppInitCheckNetwork")]
        public string AppInitCheckNetwork { get; set; }

        [DataMember(Name = "AppInitCheckNetworkError")]
        public string AppInitCheckNetworkError { get; set; }

        [DataMember(Name = "AppInitCheckDisk")]
        public string AppInitCheckDisk { get; set; }

        [DataMember(Name = "AppInitCheckDiskError")]
        public string AppInitCheckDiskError { get; set; }

        [DataMember(Name = "AppInitCheckLogin")]
        public string AppInitCheckLogin { get; set; }

        [DataMember(Name = "AppInitCheckLoginError")]
        public string AppInitCheckLoginError { get; set; }

        [DataMember(Name = "AppInitCheckLocation")]
        public string AppInitCheckLocation { get; set; }

        [DataMember(Name = "AppInitCheckLocationError")]
        public string AppInitCheckLocationError { get; set; }

        [DataMember(Name = "AppInitCheckResult")]
        public string AppInitCheckResult { get; set; }

        [DataMember(Name = "AppInitCheckResultError")]
        public string AppInitCheckResultError { get; set; }

        /// <summary>
        /// This member stands alone and belongs to none of the groups above.
        /// </summary>
        [DataMember(Name = "TopRightImageLandscapeClickMessage")]
        public string TopRightImageLandscapeClickMessage { get; set; }
    }
}
