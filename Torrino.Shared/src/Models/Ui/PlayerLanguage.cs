/*
 * Holds one string per named user-interface text key as a serializable data contract, so a full
 * set of text can be loaded or saved as one object. There are no methods or logic. Each property
 * is an auto-implemented string whose serialized key comes from its DataMember Name, and that Name
 * is the only link between stored data and the property. The regions group members in source only.
 * Any code reading a member must expect null, because a key absent from the data leaves its
 * property unset.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Models.Ui
{
    /// <summary>
    /// The contract name is fixed as PlayerLanguage, so renaming the C# class keeps existing data
    /// readable. No Namespace is given, so in XML the contract namespace is derived from the CLR
    /// namespace, and moving the class changes the namespace it expects. The class does not
    /// implement IExtensibleDataObject, so keys in incoming data with no matching member are
    /// discarded and lost on a read-then-write round trip.
    /// </summary>
    [DataContract(Name = "PlayerLanguage")]
    public class PlayerLanguage
    {
        /// <summary>
        /// No member sets IsRequired, so a missing key gives null rather than a deserialization
        /// error. Data contract deserialization runs no constructors or initializers, so a default
        /// value added to a property here would not apply to deserialized instances.
        /// </summary>
        [DataMember(Name = "AppName")]
        public string AppName { get; set; }

        #region Active item labels
        /// <summary>
        /// The key is GenericButtonOK with a capital K, while the property is GenericButtonOk. Keys
        /// match by exact case, so data must use the key's spelling; the property itself can be
        /// renamed without affecting stored data.
        /// </summary>
        [DataMember(Name = "GenericButtonOK")]
        public string GenericButtonOk { get; set; }

        [DataMember(Name = "GenericButtonApply")]
        public string GenericButtonApply { get; set; }

        [DataMember(Name = "GenericButtonCancel")]
        public string GenericButtonCancel { get; set; }

        [DataMember(Name = "GenericButtonYes")]
        public string GenericButtonYes { get; set; }

        [DataMember(Name = "GenericButtonNo")]
        public string GenericButtonNo { get; set; }

        [DataMember(Name = "GenericButtonTest")]
        public string GenericButtonTest { get; set; }

        /// <summary>
        /// Values are stored verbatim: nothing here trims, validates or interprets them. An empty
        /// string in the data stays empty and remains distinct from the null left by a missing key.
        /// </summary>
        [DataMember(Name = "GenericQuestionCorrect")]
        public string GenericQuestionCorrect { get; set; }

        [DataMember(Name = "GenericPleaseTryAgain")]
        public string GenericPleaseTryAgain { get; set; }

        [DataMember(Name = "GenericPlaylist")]
        public string GenericPlaylist { get; set; }

        [DataMember(Name = "GenericNewPlaylist")]
        public string GenericNewPlaylist { get; set; }

        [DataMember(Name = "GenericTimed")]
        public string GenericTimed { get; set; }

        [DataMember(Name = "GenericWarning")]
        public string GenericWarning { get; set; }

        [DataMember(Name = "GenericPlayerRunning")]
        public string GenericPlayerRunning { get; set; }

        [DataMember(Name = "GenericHeadingPlaylist")]
        public string GenericHeadingPlaylist { get; set; }

        [DataMember(Name = "GenericHeadingTracks")]
        public string GenericHeadingTracks { get; set; }

        [DataMember(Name = "NotificationMinimise")]
        public string NotificationMinimise { get; set; }

        [DataMember(Name = "PasswordCaption")]
        public string PasswordCaption { get; set; }

        /// <summary>
        /// Under DataContract only members marked DataMember are serialized, so Password is written
        /// and read with every other entry. Removing its attribute is what would take it out of the
        /// contract.
        /// </summary>
        [DataMember(Name = "Password")]
        public string Password { get; set; }

        [DataMember(Name = "PasswordMismatch")]
        public string PasswordMismatch { get; set; }

        [DataMember(Name = "InputBlankCaption")]
        public string InputBlankCaption { get; set; }

        [DataMember(Name = "PlaylistInputHeading")]
        public string PlaylistInputHeading { get; set; }

        [DataMember(Name = "PlaylistInputCaption")]
        public string PlaylistInputCaption { get; set; }

        [DataMember(Name = "PlaylistNeedsMusicCaption")]
        public string PlaylistNeedsMusicCaption { get; set; }

        /// <summary>
        /// The PlaylistPlay keys from PlaylistPlayShuffle to PlaylistPlayNext are independent
        /// strings; nothing ties them into a set or requires all of them to be present.
        /// </summary>
        [DataMember(Name = "PlaylistPlayShuffle")]
        public string PlaylistPlayShuffle { get; set; }

        [DataMember(Name = "PlaylistPlayInOrder")]
        public string PlaylistPlayInOrder { get; set; }

        [DataMember(Name = "PlaylistPlayOnce")]
        public string PlaylistPlayOnce { get; set; }

        [DataMember(Name = "PlaylistPlayForever")]
        public string PlaylistPlayForever { get; set; }

        [DataMember(Name = "PlaylistPlayNow")]
        public string PlaylistPlayNow { get; set; }

        [DataMember(Name = "PlaylistPlayNext")]
        public string PlaylistPlayNext { get; set; }

        /// <summary>
        /// The Registration members follow the same rule as the rest: each is looked up by its own
        /// key, so data that supplies only some of them leaves the others null.
        /// </summary>
        [DataMember(Name = "RegistrationHeading")]
        public string RegistrationHeading { get; set; }

        [DataMember(Name = "RegistrationEnterInstallCode")]
        public string RegistrationEnterInstallCode { get; set; }

        [DataMember(Name = "RegistrationInstallCodeInUse")]
        public string RegistrationInstallCodeInUse { get; set; }

        [DataMember(Name = "RegistrationInstallCodeDisabled")]
        public string RegistrationInstallCodeDisabled { get; set; }

        [DataMember(Name = "RegistrationInstallCodeInvalid")]
        public string RegistrationInstallCodeInvalid { get; set; }
        #endregion

        #region Settings
        /// <summary>
        /// The Settings prefix is part of each key, not a grouping the serializer understands.
        /// SettingsPlayerTitle is matched on its own like every other member.
        /// </summary>
        [DataMember(Name = "SettingsPlayerTitle")]
        public string SettingsPlayerTitle { get; set; }

        [DataMember(Name = "SettingsPlayerSoundCard")]
        public string SettingsPlayerSoundCard { get; set; }

        [DataMember(Name = "SettingsPlayerSoundBalance")]
        public string SettingsPlayerSoundBalance { get; set; }

        [DataMember(Name = "SettingsPlayerCrossfade")]
        public string SettingsPlayerCrossfade { get; set; }

        [DataMember(Name = "SettingsPlayerAutoCrossfade")]
        public string SettingsPlayerAutoCrossfade { get; set; }

        [DataMember(Name = "SettingsPlayerAdvertBoost")]
        public string SettingsPlayerAdvertBoost { get; set; }

        [DataMember(Name = "SettingsPlayerGraphicsCard")]
        public string SettingsPlayerGraphicsCard { get; set; }

        [DataMember(Name = "SettingsPlayerGraphicsOutput")]
        public string SettingsPlayerGraphicsOutput { get; set; }

        [DataMember(Name = "SettingsPlayerGraphicsMode")]
        public string SettingsPlayerGraphicsMode { get; set; }

        [DataMember(Name = "SettingsPlayerGraphicsModeChangedCaption")]
        public string SettingsPlayerGraphicsModeChangedCaption { get; set; }

        [DataMember(Name = "SettingsPlayerAutoBlend")]
        public string SettingsPlayerAutoBlend { get; set; }

        /// <summary>
        /// The key uses HWAcceleration in capitals while the property is
        /// SettingsPlayerHwAcceleration. Data must carry the key's exact casing for this property
        /// to be filled.
        /// </summary>
        [DataMember(Name = "SettingsPlayerHWAcceleration")]
        public string SettingsPlayerHwAcceleration { get; set; }

        [DataMember(Name = "SettingsPlaylistTitle")]
        public string SettingsPlaylistTitle { get; set; }

        [DataMember(Name = "SettingsPlaylistMode")]
        public string SettingsPlaylistMode { get; set; }

        [DataMember(Name = "SettingsPlaylistArtistCollision")]
        public string SettingsPlaylistArtistCollision { get; set; }

        [DataMember(Name = "SettingsPlaylistTrackCollision")]
        public string SettingsPlaylistTrackCollision { get; set; }

        [DataMember(Name = "SettingsPlaylistCollisionTipDefault")]
        public string SettingsPlaylistCollisionTipDefault { get; set; }

        [DataMember(Name = "SettingsPlaylistCollisionTipAuto")]
        public string SettingsPlaylistCollisionTipAuto { get; set; }

        [DataMember(Name = "SettingsSystemService")]
        public string SettingsSystemService { get; set; }

        [DataMember(Name = "SettingsSystemStartup")]
        public string SettingsSystemStartup { get; set; }

        [DataMember(Name = "SettingsSystemRemote")]
        public string SettingsSystemRemote { get; set; }

        [DataMember(Name = "SettingsSystemPassword")]
        public string SettingsSystemPassword { get; set; }

        [DataMember(Name = "SettingsSystemConfirmPassword")]
        public string SettingsSystemConfirmPassword { get; set; }
        
        /// <summary>
        /// Serialized order does not follow source order. With no Order on any DataMember, data
        /// contract serializers emit members sorted by Name, so SettingsDownloadsDaysAllowed is
        /// written before SettingsDownloadsHoursAllowed, and AppName comes first of all.
        /// </summary>
        [DataMember(Name = "SettingsDownloadsDaysAllowed")]
        public string SettingsDownloadsDaysAllowed { get; set; }

        [DataMember(Name = "SettingsDownloadsHoursAllowed")]
        public string SettingsDownloadsHoursAllowed { get; set; }

        [DataMember(Name = "SettingsDownloadsProxyServer")]
        public string SettingsDownloadsProxyServer { get; set; }

        [DataMember(Name = "SettingsDownloadsProxyUser")]
        public string SettingsDownloadsProxyUser { get; set; }

        [DataMember(Name = "SettingsDownloadsProxyPassword")]
        public string SettingsDownloadsProxyPassword { get; set; }
        #endregion

        #region Main Navigation
        /// <summary>
        /// Keys are case-sensitive, so a data key spelled MainMenuUserTimetable would not fill
        /// MainMenuUserTimeTable, which would stay null.
        /// </summary>
        [DataMember(Name = "MainMenuUserPlaylists")]
        public string MainMenuUserPlaylists { get; set; }

        [DataMember(Name = "MainMenuUserTimeTable")]
        public string MainMenuUserTimeTable { get; set; }

        [DataMember(Name = "MainMenuUserFavourite")]
        public string MainMenuUserFavourite { get; set; }

        [DataMember(Name = "MainMenuUserDisabled")]
        public string MainMenuUserDisabled { get; set; }

        [DataMember(Name = "MainMenuUserLogsPlayback")]
        public string MainMenuUserLogsPlayback { get; set; }

        [DataMember(Name = "MainMenuUserLogsSystem")]
        public string MainMenuUserLogsSystem { get; set; }

        [DataMember(Name = "MainMenuUserLogsDownloads")]
        public string MainMenuUserLogsDownloads { get; set; }

        /// <summary>
        /// The key is MainMenuUserLogsConection exactly as written, and stored data must use that
        /// spelling. Renaming only the property leaves existing data readable; changing the key
        /// would not.
        /// </summary>
        [DataMember(Name = "MainMenuUserLogsConection")]
        public string MainMenuUserLogsConection { get; set; }

        [DataMember(Name = "MainMenuUserLogsRemote")]
        public string MainMenuUserLogsRemote { get; set; }


        /// <summary>
        /// The MainMenuPlayer keys form a second navigation group; the blank line above separates
        /// them in source only.
        /// </summary>
        [DataMember(Name = "MainMenuPlayerPlaylist")]
        public string MainMenuPlayerPlaylist { get; set; }

        [DataMember(Name = "MainMenuPlayerAdverts")]
        public string MainMenuPlayerAdverts { get; set; }

        [DataMember(Name = "MainMenuPlayerTimeTable")]
        public string MainMenuPlayerTimeTable { get; set; }

        [DataMember(Name = "MainMenuPlayerEvents")]
        public string MainMenuPlayerEvents { get; set; }

        [DataMember(Name = "MainMenuPlayerDiscover")]
        public string MainMenuPlayerDiscover { get; set; }

        [DataMember(Name = "MainMenuPlayerDownloads")]
        public string MainMenuPlayerDownloads { get; set; }

        [DataMember(Name = "MainMenuPlayerUser")]
        public string MainMenuPlayerUser { get; set; }

        [DataMember(Name = "MainMenuPlayerSettings")]
        public string MainMenuPlayerSettings { get; set; }

        [DataMember(Name = "MainMenuPlayerLogs")]
        public string MainMenuPlayerLogs { get; set; }

        /// <summary>
        /// MainMenuPlayerZone and MainMenuPlayerZones differ by one letter but are distinct keys,
        /// and each needs its own entry in the data.
        /// </summary>
        [DataMember(Name = "MainMenuPlayerZone")]
        public string MainMenuPlayerZone { get; set; }

        [DataMember(Name = "MainMenuPlayerZones")]
        public string MainMenuPlayerZones { get; set; }

        [DataMember(Name = "MainMenuPlayerSettingSystem")]
        public string MainMenuPlayerSettingSystem { get; set; }

        [DataMember(Name = "MainMenuPlayerSettingDownloads")]
        public string MainMenuPlayerSettingDownloads { get; set; }

        [DataMember(Name = "MainMenuPlayerSettingRemote")]
        public string MainMenuPlayerSettingRemote { get; set; }

        [DataMember(Name = "MainMenuPlayerAbout")]
        public string MainMenuPlayerAbout { get; set; }
        #endregion

        #region Context Menu
        /// <summary>
        /// The ContextMenu keys begin here; like the other region markers, the one above has no
        /// effect on serialization.
        /// </summary>
        [DataMember(Name = "ContextMenuDownloads")]
        public string ContextMenuDownloads { get; set; }

        [DataMember(Name = "ContextMenuCheckinTest")]
        public string ContextMenuCheckinTest { get; set; }

        [DataMember(Name = "ContextMenuDownloadUpdates")]
        public string ContextMenuDownloadUpdates { get; set; }

        [DataMember(Name = "ContextMenuDownloadConfiguration")]
        public string ContextMenuDownloadConfiguration { get; set; }

        [DataMember(Name = "ContextMenuTools")]
        public string ContextMenuTools { get; set; }

        [DataMember(Name = "ContextMenuPlayerSettings")]
        public string ContextMenuPlayerSettings { get; set; }

        [DataMember(Name = "ContextMenuPlaylistSetting")]
        public string ContextMenuPlaylistSetting { get; set; }

        [DataMember(Name = "ContextMenuGeneralSettings")]
        public string ContextMenuGeneralSettings { get; set; }

        [DataMember(Name = "ContextMenuDownloadSettings")]
        public string ContextMenuDownloadSettings { get; set; }

        [DataMember(Name = "ContextMenuHelp")]
        public string ContextMenuHelp { get; set; }

        [DataMember(Name = "ContextMenuAbout")]
        public string ContextMenuAbout { get; set; }

        [DataMember(Name = "ContextMenuExit")]
        public string ContextMenuExit { get; set; }

        /// <summary>
        /// ContextMenuShuffle and the three keys after it are four separate strings, not one value
        /// with options.
        /// </summary>
        [DataMember(Name = "ContextMenuShuffle")]
        public string ContextMenuShuffle { get; set; }

        [DataMember(Name = "ContextMenuShuffleArtist")]
        public string ContextMenuShuffleArtist { get; set; }

        [DataMember(Name = "ContextMenuShuffleTempoLowHigh")]
        public string ContextMenuShuffleTempoLowHigh { get; set; }

        [DataMember(Name = "ContextMenuShuffleTempoHighLow")]
        public string ContextMenuShuffleTempoHighLow { get; set; }

        [DataMember(Name = "ContextMenuPlayTrack")]
        public string ContextMenuPlayTrack { get; set; }

        [DataMember(Name = "ContextMenuPlayTrackNext")]
        public string ContextMenuPlayTrackNext { get; set; }

        [DataMember(Name = "ContextMenuResumeTimeTable")]
        public string ContextMenuResumeTimeTable { get; set; }

        [DataMember(Name = "ContextMenuPreviewTrack")]
        public string ContextMenuPreviewTrack { get; set; }

        [DataMember(Name = "ContextMenuRateFavourite")]
        public string ContextMenuRateFavourite { get; set; }

        [DataMember(Name = "ContextMenuRateDisable")]
        public string ContextMenuRateDisable { get; set; }

        [DataMember(Name = "ContextMenuRateNormal")]
        public string ContextMenuRateNormal { get; set; }

        [DataMember(Name = "ContextMenuPlayPlaylist")]
        public string ContextMenuPlayPlaylist { get; set; }

        [DataMember(Name = "ContextMenuRemovePlaylist")]
        public string ContextMenuRemovePlaylist { get; set; }

        [DataMember(Name = "ContextMenuPlayPlaylistNext")]
        public string ContextMenuPlayPlaylistNext { get; set; }

        [DataMember(Name = "ContextMenuLibraryLoadAll")]
        public string ContextMenuLibraryLoadAll { get; set; }

        [DataMember(Name = "ContextMenuLibraryLoadStyles")]
        public string ContextMenuLibraryLoadStyles { get; set; }

        [DataMember(Name = "ContextMenuLibraryLoadEra")]
        public string ContextMenuLibraryLoadEra { get; set; }

        [DataMember(Name = "ContextMenuLibraryLoadTempo")]
        public string ContextMenuLibraryLoadTempo { get; set; }

        /// <summary>
        /// ContextMenuSortArtist through ContextMenuSortTempo are five separate keys; nothing here
        /// lists or orders them.
        /// </summary>
        [DataMember(Name = "ContextMenuSortArtist")]
        public string ContextMenuSortArtist { get; set; }

        [DataMember(Name = "ContextMenuSortTitle")]
        public string ContextMenuSortTitle { get; set; }

        [DataMember(Name = "ContextMenuSortStyle")]
        public string ContextMenuSortStyle { get; set; }

        [DataMember(Name = "ContextMenuSortEra")]
        public string ContextMenuSortEra { get; set; }

        [DataMember(Name = "ContextMenuSortTempo")]
        public string ContextMenuSortTempo { get; set; }

        [DataMember(Name = "ContextMenuSaveMusicToPlaylist")]
        public string ContextMenuSaveMusicToPlaylist { get; set; }

        [DataMember(Name = "ContextMenuLanguage")]
        public string ContextMenuLanguage { get; set; }

        /// <summary>
        /// ContextMenuLanguageEnglish and ContextMenuLanguageChinese are the only language-name
        /// keys in the contract. Another language name needs a new member and key, because keys
        /// without a member are discarded.
        /// </summary>
        [DataMember(Name = "ContextMenuLanguageEnglish")]
        public string ContextMenuLanguageEnglish { get; set; }

        [DataMember(Name = "ContextMenuLanguageChinese")]
        public string ContextMenuLanguageChinese { get; set; }

        [DataMember(Name = "ContextMenuDiscoverRemoveItem")]
        public string ContextMenuDiscoverRemoveItem { get; set; }

        /// <summary>
        /// Both the key and the property are spelled ContextMenuDiscoverRemmoveAll, and stored data
        /// must match the key exactly. Renaming only the property is harmless, but changing the key
        /// would leave this property null for existing data.
        /// </summary>
        [DataMember(Name = "ContextMenuDiscoverRemmoveAll")]
        public string ContextMenuDiscoverRemmoveAll { get; set; }

        [DataMember(Name = "ContextMenuDiscoverServicePause")]
        public string ContextMenuDiscoverServicePause { get; set; }

        [DataMember(Name = "ContextMenuDiscoverServiceResume")]
        public string ContextMenuDiscoverServiceResume { get; set; }

        /// <summary>
        /// DiscoverClearRequests sits inside the Context Menu region without the ContextMenu
        /// prefix. The region does not alter it, so its key is exactly DiscoverClearRequests.
        /// </summary>
        [DataMember(Name = "DiscoverClearRequests")]
        public string DiscoverClearRequests { get; set; }
        #endregion
    }
}
