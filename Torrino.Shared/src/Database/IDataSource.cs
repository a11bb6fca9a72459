/*
 * Declares the data access a channel needs: schedule and playlist queries, loaders for the items a
 * player plays, and lookups of styles, eras and BPMs for search. Init binds an implementation to a
 * channel index and a data source string. Dispose is declared directly rather than through
 * IDisposable.
 */
using Torrino.Shared.Discover;
using Torrino.Shared.Downloader;
using Torrino.Shared.Player;
using Torrino.Shared.Player.Trigger;
using System;
using System.Collections.Generic;
using ProfileType = Torrino.Shared.Player.ProfileType;

namespace Torrino.Shared.Database
{
    public interface IDataSource
    {
        #region channel query
        int PlaylistId(string dateRequired);
        int ProfileCount(string id);
        List<string> ProfileRefs(string id);
        int PlaylistCount(string id);
        List<ProfileItem> LoadTimeTable(ProfileType id, DateTime date);
        List<TrackInfo> LoadDownloads();
        List<TrackInfo> LoadEventTracks();
        List<InterruptItem> LoadInterrupts();
        /// <summary>
        /// The three LoadPlaylist overloads differ by input: a playlist id; a profile with its
        /// type, a distinct flag and a play order; or an energy map with an index.
        /// </summary>
        List<PlayItem> LoadPlaylist(int playlistId);
        List<PlayItem> LoadSkins();
        #endregion

        #region player data source access
        List<PlayItem> LoadPlaylist(int profileId, ProfileType profileTypeId, bool distinct, int playOrderId);
        List<string> LoadReferencePlaylist(int profileId, ProfileType profileTypeId, bool distinct, int playOrderId);
        List<PlayItem> LoadAdverts(ITriggers rules);
        List<PlayItem> LoadTimedAdverts();
        List<PlayItem> LoadVisuals(ProfileType visualType, int profileId, ITriggers rules);
        List<PlayItem> LoadDistinctAdverts();
        List<PlayItem> LoadLibrary(ITriggers rules);
        List<PlayItem> LoadEra(string era);
        List<PlayItem> LoadGenre(string genre);
        List<PlayItem> LoadTitle(string title);
        List<PlayItem> LoadArtist(string artist);
        PlayItem LoadReference(string reference);
        EnergyMapper LoadEnergyMap(EnergyMapper energy);
        List<PlayItem> LoadPlaylist(EnergyMapper energy, int index);
        #endregion

        #region channel search data source access
        List<QueryRecord> GetStyles();
        List<QueryRecord> GetEras();
        List<QueryRecord> GetBpms();
        #endregion

        string DataSource { get; set; }
        void Init(int channelIndex, string dataSource);
        void Dispose();
    }
}
