/*
 * Keeps one channel's playlists on disk and in memory, and tracks which of them must be pushed to
 * a music server. The favourites, disabled and skipped lists are plain reference files under the
 * root's config folder. User playlists are folders under the channel's playlist directory, each
 * holding a playlist file and optionally id and rules files. The save and remove methods set
 * SyncServer together with a per-list change flag. GetPlaylistsForSync later turns the flagged
 * lists into ZonePlaylist objects and clears every flag. SynchronisePlaylists writes the server's
 * copies back to disk without raising those flags, then reloads the in-memory lists.
 */
using Torrino.Shared.Common;
using Torrino.Shared.Database;
using Torrino.Shared.Discover;
using Torrino.Shared.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrino.Shared.Player
{
    public class PlaylistIo
    {
        /// <summary>
        /// File and folder names used inside each playlist folder. PlaylistFile holds one reference
        /// per line, PlaylistId holds the numeric id on its first line, and PlaylistRules holds the
        /// rule lines built from the Rule* prefixes.
        /// </summary>
        public const string PlaylistFile = "playlist";
        public const string PlaylistJsonFile = "playlist.json";
        public const string PlaylistId = "id";
        public const string FilelistFile = "files";
        public const string PlaylistRules = "rules";
        public const string PlaylistIcon = "icon.png";
        public const string PlaylistPreview = "preview.png";
        /// <summary>
        /// Prefixes for the rule lines written by the rules overload of SavePlaylist. For example,
        /// a selected style named Jazz is stored as the line STYLE=Jazz.
        /// </summary>
        public const string RuleStyle = "STYLE=";
        public const string RuleBpm = "BPM=";
        public const string RuleEra = "ERA=";
        /// <summary>
        /// Loaded from the Favorites reference file by LoadExceptionList; until then it is the
        /// empty list created in the constructor.
        /// </summary>
        public List<PlayItem> PlayerFavorites { get; private set; }
        /// <summary>
        /// Set by AppendChannelExceptions and RemoveChannelExceptions for the Favorites type.
        /// GetPlaylistsForSync reads and clears it.
        /// </summary>
        private bool PlayerFavoritesChanged { get; set; }
        public List<PlayItem> PlayerDisabled { get; private set; }
        private bool PlayerDisabledChanged { get; set; }
        /// <summary>
        /// Only assigned by LoadExceptionList, so it is null until that method has run
        /// successfully.
        /// </summary>
        public List<PlayItem> PlayerSkipped { get; private set; }
        private bool PlayerSkippedChanged { get; set; }
        public Playlist PlayerDisabledArtist { get; }
        /// <summary>
        /// Rebuilt from the playlist folders by LoadUserPlaylists. Entries removed through
        /// RemoveUserPlaylist stay in the list with Deleted set, so the next sync can report the
        /// deletion.
        /// </summary>
        public List<ProfileItem> UserPlaylists { get; private set; }
        /// <summary>
        /// When true, GetPlaylistsForSync emits every entry of UserPlaylists, not just the changed
        /// ones.
        /// </summary>
        private bool UserPlaylistsChanged { get; set; }
        public Profile PlayerEvents { get; private set; }
        /// <summary>
        /// After construction this ends with Folders.DirSeperator. CheckDirectories and the
        /// path-building code rely on that, because they append folder names by plain string
        /// concatenation.
        /// </summary>
        public string RootDirectory { get; set; }
        public string PlaylistDirectory { get; set; }
        public int ChannelIndex { get; set; }
        /// <summary>
        /// Gate for GetPlaylistsForSync: nothing is emitted unless this is true, and that method
        /// resets it to false.
        /// </summary>
        public bool SyncServer { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="rootDirectory"></param>
        public PlaylistIo(int channelIndex, string rootDirectory)
        {
            // A channel index of zero or below is rejected, so every path built from ChannelIndex
            // names a positive channel folder.
            if (channelIndex <= 0)
            {
                throw new Exception(
                    "Playlist IO cannot be initialised with invalid channel index");
            }

            // The root must already exist. Only the subfolders below it are created on demand by
            // CheckDirectories.
            if (!Directory.Exists(rootDirectory))
            {
                throw new Exception(
                    "Playlist IO cannot be initialised as the root directory does not exist");
            }

            ChannelIndex = channelIndex;
            RootDirectory = rootDirectory;

            // The trailing separator is added so that later concatenations such as RootDirectory +
            // "config" form valid paths.
            if (!RootDirectory.EndsWith(Folders.DirSeperator, StringComparison.Ordinal))
            {
                RootDirectory += Folders.DirSeperator;
            }

            // The channel's playlist folder is Root/DirPlaylists/<channel>/. For example, channel
            // 3 gives a path ending in the DirPlaylists folder followed by 3 and a separator.
            PlaylistDirectory = Path.Combine(RootDirectory, Folders.DirPlaylists,
                ChannelIndex.ToString());

            if (!PlaylistDirectory.EndsWith(Folders.DirSeperator, StringComparison.Ordinal))
            {
                PlaylistDirectory += Folders.DirSeperator;
            }

            PlayerFavorites = new List<PlayItem>();
            PlayerDisabled = new List<PlayItem>();
            // This is the only place PlayerDisabledArtist is assigned, because the property has no
            // setter.
            PlayerDisabledArtist = new Playlist(RootDirectory);
            PlayerEvents = new Profile(channelIndex, RootDirectory);
            UserPlaylists = new List<ProfileItem>();
        }

        /// <summary>
        /// load the exception lists as playlists
        /// </summary>
        /// <param name="database"></param>
        public void LoadPlaylists(IDataSource database)
        {
            // The event playlists must load first. LoadUserPlaylists compares folder names against
            // PlayerEvents.Items and removes any user playlist that shares a name with an event
            // playlist.
            LoadEventPlaylists(ChannelIndex, RootDirectory, database);
            LoadExceptionList(ChannelIndex, database);
            LoadUserPlaylists(PlayerEvents.Items);
        }

        /// <summary>
        /// Builds the batch to upload and then clears all four change flags, even when SyncServer
        /// was false and nothing was returned. A change flagged without SyncServer set is therefore
        /// dropped.
        /// </summary>
        public List<ZonePlaylist> GetPlaylistsForSync(int channelIndex)
        {
            var playListList = new List<ZonePlaylist>();

            try
            {
                if (SyncServer)
                {
                    // SyncServer is reset before any list is built, so a failure part-way through
                    // does not trigger a retry on the next call.
                    SyncServer = false;
                    foreach (var p in UserPlaylists)
                    {
                        // handle each user playlist
                        if (UserPlaylistsChanged)
                        {
                            // A deleted playlist is sent with an empty track list and Deleted set.
                            // A live playlist carries its current tracks. Both are sent with
                            // ProfileId 0.
                            playListList.Add(p.Deleted ?
                                new ZonePlaylist()
                                {
                                    ProfileId = 0,
                                    ProfileTypeId = Discover.ProfileType.UserPlaylist,
                                    PlaylistName = p.PlaylistName,
                                    LastSyncDate = DateTime.UtcNow,
                                    Tracks = new List<string>(),
                                    Deleted = true
                                }
                                :
                                new ZonePlaylist()
                                {
                                    ProfileId = 0,
                                    ProfileTypeId = Discover.ProfileType.UserPlaylist,
                                    PlaylistName = p.PlaylistName,
                                    LastSyncDate = DateTime.UtcNow,
                                    Tracks = p.Tracks,
                                    Deleted = false
                                });
                        }
                    }

                    // Handle Favorites
                    var favouritesPlaylist = new ZonePlaylist
                    {
                        ProfileTypeId = Discover.ProfileType.UserFavourites,
                        PlaylistName = Discover.ProfileType.UserFavourites.ToString()
                    };

                    // The favourites are sent as one whole list of references rather than as
                    // individual changes. Each item's failure is logged and skipped, so one bad
                    // item does not stop the rest.
                    foreach (var i in PlayerFavorites)
                    {
                        try
                        {
                            // If the playlist has been changed add it to the list of dEvents awaiting synchronisation
                            if (PlayerFavoritesChanged)
                            {
                                favouritesPlaylist.Tracks.Add(i.Reference);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Player);
                        }
                    }

                    if (PlayerFavoritesChanged)
                    {
                        playListList.Add(favouritesPlaylist);
                    }

                    // Handle Exceptions
                    var disabledPlaylist = new ZonePlaylist
                    {
                        ProfileTypeId = Discover.ProfileType.UserDisabled,
                        PlaylistName = Discover.ProfileType.UserDisabled.ToString()
                    };

                    // Same pattern as the favourites: the disabled list is sent in full only when
                    // its change flag is set.
                    foreach (var i in PlayerDisabled)
                    {
                        try
                        {
                            // If the playlist has been changed add it to the list of dEvents awaiting synchronisation
                            if (PlayerDisabledChanged)
                            {
                                disabledPlaylist.Tracks.Add(i.Reference);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Player);
                        }
                    }

                    if (PlayerDisabledChanged)
                    {
                        playListList.Add(disabledPlaylist);
                    }

                    // Handle Skipped
                    var skippedPlaylist = new ZonePlaylist
                    {
                        ProfileTypeId = Discover.ProfileType.UserSkipped,
                        PlaylistName = Discover.ProfileType.UserSkipped.ToString()
                    };

                    // PlayerSkipped must have been loaded by LoadExceptionList before this loop
                    // runs, since the constructor leaves it unset.
                    foreach (var i in PlayerSkipped)
                    {
                        try
                        {
                            // If the playlist has been changed add it to the list of dEvents awaiting synchronisation
                            if (PlayerSkippedChanged)
                            {
                                skippedPlaylist.Tracks.Add(i.Reference);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Player);
                        }
                    }

                    if (PlayerSkippedChanged)
                    {
                        playListList.Add(skippedPlaylist);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.Player);
            }
            finally
            {
                // The flags are cleared in finally, so they end up false whether the lists were
                // built, skipped or interrupted by an exception.
                PlayerFavoritesChanged = false;
                PlayerSkippedChanged = false;
                PlayerDisabledChanged = false;
                UserPlaylistsChanged = false;
            }

            return playListList;
        }

        public void LoadEventPlaylists(int channelIndex, string rootDirectory, IDataSource database)
        {
            try
            {
                // A fresh Profile replaces the one made in the constructor before loading, so
                // events from an earlier load do not carry over. It is loaded with
                // ProfileType.Events as of the current local time.
                PlayerEvents = new Profile(channelIndex, rootDirectory);
                PlayerEvents.Load(channelIndex, database, ProfileType.Events, DateTime.Now);
            }
            catch (Exception ex)
            {
                // A failed load is only logged; PlayerEvents then holds the new, possibly unloaded
                // Profile.
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Check if the file is in the Disabled list
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="item">String</param>
        /// <returns></returns>
        public bool IsDisabled(int channelIndex, PlayItem item)
        {
            try
            {
                // Null or empty lists mean nothing is disabled. Any exception during the scan is
                // logged and also answered with false.
                if (PlayerDisabled == null)
                {
                    return false;
                }

                if (PlayerDisabled.Count <= 0)
                {
                    return false;
                }

                foreach (var i in PlayerDisabled)
                {
                    // The match is by FileName only, using case-sensitive string equality, and
                    // stops at the first hit.
                    if (i.FileName.Equals(item.FileName))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.Player);
                return false;
            }
        }

        /// <summary>
        /// Load the exception text files "ChannelnFavorites.conf", "ChannelnExceptions.conf" etc
        /// into seperate playlist objects
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="database"></param>
        public void LoadExceptionList(int channelIndex, IDataSource database)
        {
            try
            {
                // A single Playlist instance is used as a loader for all three files. Only the
                // returned item lists are kept.
                var exceptList = new Playlist(RootDirectory);
                // Each list's path comes from GetChannelExceptionPlaylist. If one load throws, the
                // lists after it keep their previous values.
                PlayerFavorites = exceptList.LoadPlaylistFromReferenceFile(
                    channelIndex, GetChannelExceptionPlaylist(channelIndex, MusicExceptionType.Favorites), database,
                    MusicExceptionType.Favorites);
                PlayerDisabled = exceptList.LoadPlaylistFromReferenceFile(channelIndex,
                    GetChannelExceptionPlaylist(channelIndex, MusicExceptionType.Exceptions), database,
                    MusicExceptionType.Exceptions);
                PlayerSkipped = exceptList.LoadPlaylistFromReferenceFile(channelIndex,
                    GetChannelExceptionPlaylist(channelIndex, MusicExceptionType.Skipped), database,
                    MusicExceptionType.Skipped);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Save a list of references to the specified text file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="playList">List playList</param>
        /// <param name="reSync"></param>
        /// <returns></returns>
        public bool SaveExceptionPlaylist(string fileName, List<string> playList, bool reSync)
        {
            try
            {
                // CheckDirectories ensures the config folder exists before the file is written.
                CheckDirectories();

                // If the delete fails it is only logged. StreamWriter(path) still overwrites the
                // existing file, so the write continues.
                if (File.Exists(fileName))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine(ChannelIndex, "SaveExceptionPlaylist() " + ex.Message, LogMode.Error,
                            SourceThread.Player);
                    }
                }

                using (var pFile = new StreamWriter(fileName))
                {
                    try
                    {
                        // Each string is written as one line. An empty playList leaves an empty
                        // file.
                        foreach (var f in playList)
                        {
                            pFile.WriteLine(f);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine(ChannelIndex, "SaveExceptionPlaylist() " + ex.Message, LogMode.Error,
                            SourceThread.Player);
                        // Returning from inside the using still disposes the writer, and the outer
                        // finally still runs.
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "SaveExceptionPlaylist() " + ex.Message, LogMode.Error,
                    SourceThread.Player);
                return false;
            }
            finally
            {
                // Flags a user-playlist sync only. The favourites, disabled and skipped change
                // flags are not touched here. SynchronisePlaylists passes false so that writing
                // the server's copies does not queue them to be sent back.
                if (reSync)
                {
                    // We will need to synchronise this playlist to the music server
                    SyncServer = true;
                    UserPlaylistsChanged = true;
                }
            }
        }

        /// <summary>
        /// Get the user playlist instance from the user playlist name
        /// </summary>
        /// <param name="playlistName"></param>
        /// <returns></returns>
        public ProfileItem SelectUserPlaylistByName(string playlistName)
        {
            try
            {
                // The name comparison is exact and case-sensitive and returns the first match.
                // Entries marked Deleted are still returned. A null PlaylistName on any entry
                // raises an exception, which is logged and answered with null.
                foreach (var playList in UserPlaylists)
                {
                    if (playList.PlaylistName.Equals(playlistName))
                    {
                        return playList;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "SelectUserPlaylistByName: " + ex.Message, LogMode.Error,
                    SourceThread.Player);
                return null;
            }
        }


        /// <summary>
        /// Moves a playlist stored as a bare file directly in the channel folder into its own
        /// folder. A bare file named Rock becomes Rock/playlist, and the sync flags are raised so
        /// it will be uploaded.
        /// </summary>
        public void ImportLegacyPlaylist()
        {
            try
            {
                // Directory.GetFiles returns full paths, so the StartsWith check is made against
                // the whole path.
                foreach (var pfile in Directory.GetFiles(PlaylistDirectory))
                {
                    // NOTE.... Ignore Hidden files
                    if (pfile.StartsWith("."))
                    {
                        continue;
                    }

                    // Only extensionless files are treated as playlists. Files with any extension
                    // are left in place.
                    if (Path.GetExtension(pfile) != "")
                    {
                        // Use only the main files. All extended files will be 
                        // taken care of during the iteration
                        continue;
                    }

                    var sPlaylistName = Path.GetFileNameWithoutExtension(pfile);

                    var assetDirectory = Path.Combine(PlaylistDirectory, sPlaylistName);

                    // If a folder with that name already exists, the bare file is left untouched
                    // rather than overwriting the folder's playlist.
                    if (!Directory.Exists(assetDirectory))
                    {
                        try
                        {
                            // The content is read into memory before the original is deleted, so
                            // it can be rewritten inside the new folder.
                            var content = File.ReadAllText(pfile);

                            File.Delete(pfile);

                            Directory.CreateDirectory(assetDirectory);

                            File.WriteAllText(Path.Combine(assetDirectory, PlaylistFile), content);

                            UserPlaylistsChanged = true;
                            SyncServer = true;
                        }
                        catch (Exception ex)
                        {
                            LogWriter.WriteLine(ChannelIndex, "ImportLegacyPlaylist: " + pfile + " " + ex.Message, LogMode.Error,
                            SourceThread.Player);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "ImportLegacyPlaylist: " + ex.Message, LogMode.Error,
                            SourceThread.Player);
            }
        }
        /// <summary>
        /// Load User Playlists into a ProfileItem object
        /// </summary>
        public void LoadUserPlaylists(List<ProfileItem> eventPlaylist)
        {
            // CheckDirectories makes sure the channel folder exists before GetDirectories is
            // called. Legacy files are imported first so they are listed as folders in the scan
            // below.
            CheckDirectories();

            ImportLegacyPlaylist();

            // The list is replaced rather than cleared. Deleted markers from earlier
            // RemoveUserPlaylist calls are lost once this runs.
            UserPlaylists = new List<ProfileItem>();
            // c counts the playlists accepted so far. It is the index passed to each ProfileItem
            // and the basis for the fallback id.
            var c = 0;

            foreach (var pllist in Directory.GetDirectories(PlaylistDirectory))
            {
                try
                {
                    var pIdFile = Path.Combine(pllist, PlaylistId);

                    int playlistId = 0;

                    try
                    {
                        if (File.Exists(pIdFile))
                        {
                            using (StreamReader sr = new StreamReader(pIdFile))
                            {
                                // Convert.ToInt32 of a null first line returns 0. Non-numeric text
                                // throws, which is logged below, and playlistId stays 0.
                                playlistId = Convert.ToInt32(sr.ReadLine()?.Trim());
                            }
                        }
                        else
                        {
                            // A folder without an id file gets 500000 plus its position. For
                            // example, the third accepted folder (c = 2) gets id 500002.
                            playlistId = c + 500000;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Player);
                    }

                    var p = new ProfileItem(pllist + Folders.DirSeperator, PlaylistFile, c)
                    {
                        PlaylistName = Path.GetFileName(pllist),
                        PlaylistTypeId = ProfileType.User,
                        ProfileId = playlistId
                    };

                    var isNew = true;
                    foreach (var eventProfileItem in eventPlaylist)
                    {
                        // The comparison ignores case. A matching folder is deleted from disk
                        // through RemoveUserPlaylist, which also raises the sync flags, and it is
                        // not added to UserPlaylists.
                        if (eventProfileItem.PlaylistName.ToLower().Equals
                            (Path.GetFileNameWithoutExtension(pllist).ToLower()))
                        {
                            isNew = false;
                            RemoveUserPlaylist(eventProfileItem.PlaylistName);
                        }
                    }

                    // Only accepted playlists advance c, so the indexes stay consecutive even when
                    // folders are skipped.
                    if (isNew)
                    {
                        UserPlaylists.Add(p);
                        c++;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Player);
                }
            }
        }

        /// <summary>
        /// The file name joins the channel number and the enum name. For example, channel 3 with
        /// Favorites gives RootDirectory/config/Channel3Favorites.conf.
        /// </summary>
        public string GetChannelExceptionPlaylist(int channelIndex, MusicExceptionType musicType)
        {
            return Path.Combine(RootDirectory, "config",
                "Channel" + channelIndex + musicType + ".conf");
        }

        /// <summary>
        /// Captures only the file's name, without its extension, and its last write time in UTC.
        /// For a folder playlist the name therefore comes from the fixed file name PlaylistFile,
        /// not from the folder.
        /// </summary>
        public ZonePlaylist ConvertPlaylistsToZonePlaylists(string fileName)
        {
            var pl = new ZonePlaylist();
            var fi = new FileInfo(fileName);
            pl.LastSyncDate = fi.LastWriteTimeUtc;
            pl.PlaylistName = Path.GetFileNameWithoutExtension(fileName);
            return pl;
        }

        /// <summary>
        /// Converts the playlists and exception lists into ZonePlaylist objects
        /// </summary>
        public List<ZonePlaylist> ConvertPlaylistsToZonePlaylistsList()
        {
            var zpls = new List<ZonePlaylist>();

            // Lists the exception entries first, then favourites, then one entry for each playlist
            // folder that has a playlist file. The skipped list is not included.
            zpls.Add(ConvertPlaylistsToZonePlaylists(GetChannelExceptionPlaylist(ChannelIndex, MusicExceptionType.Exceptions)));
            zpls.Add(ConvertPlaylistsToZonePlaylists(GetChannelExceptionPlaylist(ChannelIndex, MusicExceptionType.Favorites)));

            foreach (var pllist in Directory.GetDirectories(PlaylistDirectory))
            {
                var playlistFile = Path.Combine(pllist, PlaylistFile);

                if (File.Exists(playlistFile))
                {
                    zpls.Add(ConvertPlaylistsToZonePlaylists(playlistFile));
                }
            }
            return zpls;
        }

        /// <summary>
        /// Synchronise the copies of the playlists on the local drive and the data store
        /// </summary>
        public void SynchronisePlaylists(int channelIndex, IDataSource localDatabase, List<ZonePlaylist> serverPlaylists)
        {
            try
            {
                foreach (var pl in serverPlaylists)
                {
                    switch (pl.ProfileTypeId)
                    {
                        case Discover.ProfileType.UserFavourites:
                            // reSync is false on these writes so that applying server data does
                            // not raise SyncServer and echo the same lists back.
                            SaveExceptionPlaylist(GetChannelExceptionPlaylist(ChannelIndex, MusicExceptionType.Favorites), pl.Tracks, false);
                            break;
                        case Discover.ProfileType.UserDisabled:
                            SaveExceptionPlaylist(GetChannelExceptionPlaylist(ChannelIndex, MusicExceptionType.Exceptions), pl.Tracks, false);
                            break;
                        case Discover.ProfileType.UserPlaylist:
                            // The server's playlist name becomes the folder name. SavePlaylist
                            // rejects names that resolve outside the channel folder, and removes
                            // the playlist when its track list is empty.
                            SavePlaylist(pl.PlaylistName, pl, false);
                            break;
                        default:
                            // Any other profile type, including UserSkipped, is logged as a
                            // warning and not written.
                            LogWriter.WriteLine(ChannelIndex, "SynchronisePlaylists Unknown Type: " + pl.ProfileTypeId.ToString(), LogMode.Warning, SourceThread.Player);
                            break;
                    }
                }

                // reload the lists
                LoadExceptionList(ChannelIndex, localDatabase);
                // The lists are reloaded after all writes so the in-memory state matches the files
                // just written.
                LoadUserPlaylists(PlayerEvents.Items);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Idempotent: each folder or file is created only when missing, and errors are logged
        /// rather than thrown. It relies on RootDirectory ending with a separator, because the
        /// paths are joined by concatenation.
        /// </summary>
        private void CheckDirectories()
        {
            /// Check directories that we may save playlist files into.

            try
            {
                if (!Directory.Exists(RootDirectory + Folders.DirPlaylists))
                {
                    Directory.CreateDirectory(RootDirectory + Folders.DirPlaylists);
                }

                if (!Directory.Exists(RootDirectory + Folders.DirPlaylists +
                                      Folders.DirSeperator + ChannelIndex))
                {
                    Directory.CreateDirectory(RootDirectory + Folders.DirPlaylists +
                                              Folders.DirSeperator + ChannelIndex);
                }

                if (!Directory.Exists(RootDirectory + "config"))
                {
                    Directory.CreateDirectory(RootDirectory + "config");
                }

                // Create the Channel Favorites list if they don't exist
                var filePath = GetChannelExceptionPlaylist(ChannelIndex, MusicExceptionType.Favorites);
                // An empty favourites file is created so that later reads and appends find an
                // existing file. The Exceptions file is handled the same way below; the Skipped
                // file is never created here.
                if (!File.Exists(filePath))
                {
                    using (var fileW = new StreamWriter(filePath))
                    {
                        fileW.Write("");
                    }
                }

                // Create the Channel exceptions if they don't exist
                filePath = GetChannelExceptionPlaylist(ChannelIndex, MusicExceptionType.Exceptions);
                if (!File.Exists(filePath))
                {
                    using (var fileW = new StreamWriter(filePath))
                    {
                        fileW.Write("");
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "CheckDirectories() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }


        /// <summary>
        /// Load a playlist text file into the playlist object
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="fileName">string</param>
        /// <param name="database">IDataSource</param>
        /// <returns>PlayList playlist</returns>
        public List<PlayItem> LoadPlaylist(int channelIndex, string fileName, IDataSource database)
        {
            // Returns the loaded items. ShortName is set on a Playlist object that is then
            // discarded. If the file is missing, the Items are whatever a new Playlist starts
            // with.
            var playList = new Playlist(RootDirectory);

            try
            {
                CheckDirectories();

                if (File.Exists(fileName))
                {
                    // Load the playlist from the file
                    playList.Items =
                        playList.LoadPlaylistFromReferenceFile(channelIndex, fileName, database, MusicExceptionType.Normal);
                }
                playList.ShortName = Path.GetFileNameWithoutExtension(fileName);
                return playList.Items;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "SavePlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
                // The error is logged and rethrown, so callers must handle failures themselves.
                throw;
            }
        }

        /// <summary>
        /// Load a playlist text file into the playlist object
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="referenceList">string</param>
        /// <param name="playlistName">string</param>
        /// <param name="database">IDataSource</param>
        /// <returns>PlayList playlist</returns>
        public List<PlayItem> LoadPlaylistFromReferenceList(int channelIndex, List<string> referenceList, string playlistName, IDataSource database)
        {
            // Builds the items from references already in memory rather than from a file.
            // playlistName only supplies the discarded ShortName.
            var playList = new Playlist(RootDirectory);

            try
            {
                CheckDirectories();
                // Load the playlist from the file
                playList.Items = playList.LoadPlaylistFromReferenceList(channelIndex, referenceList, database);
                playList.ShortName = Path.GetFileNameWithoutExtension(playlistName);
                return playList.Items;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "SavePlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
                throw;
            }
        }

        /// <summary>
        /// Save a list of PlayItems to the specified text file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="playList"></param>
        /// <param name="humanReadable"></param>
        /// <param name="reSync"></param>
        /// <returns></returns>
        public bool SavePlaylist(string fileName, Playlist playList, bool humanReadable, bool reSync)
        {
            try
            {
                // Make sure the directory exists
                if (!Directory.Exists(RootDirectory + Folders.DirSeperator + Folders.DirPlaylists))
                {
                    Directory.CreateDirectory(RootDirectory + Folders.DirSeperator + Folders.DirPlaylists);
                }

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                // Create a file to write to.
                var sw = new StreamWriter(fileName);

                try
                {
                    foreach (var item in playList.Items)
                    {
                        if (!humanReadable)
                        {
                            sw.WriteLine(item.Reference);
                        }
                        else
                        {
                            sw.WriteLine("\"" + item.Artist + "\",\"" + item.Title + "\",\"" + item.Era + "\"");
                        }
                    }
                }
                finally
                {
                    // The writer is closed in finally so the file handle is released even if a
                    // line fails. The exception then reaches the outer catch and is rethrown.
                    sw.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "SavePlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
                throw;
            }
            finally
            {
                // Sync is flagged only on request, and also after a failed write.
                if (reSync)
                {
                    // We will need to synchronise this playlist to the music server
                    SyncServer = true;
                    UserPlaylistsChanged = true;
                }
            }
        }

        /// <summary>
        /// Writes the playlist into its own folder under the channel directory, together with a
        /// rules file. IsUserPlaylist later treats a playlist as user-made because this rules file
        /// exists.
        /// </summary>
        public bool SavePlaylist(string fileName, List<PlayItem> playList, List<QueryRecord> styles,
            List<QueryRecord> eras, List<QueryRecord> bpms)
        {
            try
            {
                CheckDirectories();
                var playlistDir = Path.Combine(PlaylistDirectory, fileName);
                var playlistFile = Path.Combine(playlistDir, PlaylistFile);
                var playlistRules = Path.Combine(playlistDir, PlaylistRules);

                // Make sure the directory exists
                if (!Directory.Exists(playlistDir))
                {
                    Directory.CreateDirectory(playlistDir);
                }


                if (File.Exists(playlistFile))
                {
                    File.Delete(playlistFile);
                }

                // Create a file to write to.

                using (var sw = new StreamWriter(playlistFile))
                {
                    foreach (var item in playList)
                    {
                        sw.WriteLine(item.Reference);
                    }
                }


//                store rules
                
                if (File.Exists(playlistRules))
                {
                    File.Delete(playlistRules);
                }

                // Only selected records are written, in the order styles, then eras, then bpms.
                // With nothing selected the rules file is empty but still exists.
                using (var sr = new StreamWriter(playlistRules))
                {
                    foreach (var style in styles)
                    {
                        if (style.Selected)
                        {
                            sr.WriteLine(RuleStyle + style.Name);
                        }
                    }

                    foreach (var era in eras)
                    {
                        if (era.Selected)
                        {
                            sr.WriteLine(RuleEra + era.Name);
                        }
                    }

                    foreach (var bpm in bpms)
                    {
                        if (bpm.Selected)
                        {
                            sr.WriteLine(RuleBpm + bpm.Name);
                        }
                    }
                }

                // UserPlaylists is reloaded so the saved playlist appears in memory straight away.
                LoadUserPlaylists(PlayerEvents.Items);
                  
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "SavePlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
                throw;
            }
            finally
            {
                // We will need to synchronise this playlist to the music server
                SyncServer = true;
                UserPlaylistsChanged = true;
            }
        }

        public bool SavePlaylist(string fileName, List<PlayItem> playList)
        {
            try
            {
                CheckDirectories();
                // The file is placed directly in the channel folder by concatenation, not in its
                // own folder. If the name has no extension, ImportLegacyPlaylist moves it into a
                // folder on the next LoadUserPlaylists.
                fileName = PlaylistDirectory + fileName;

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                // Create a file to write to.

                using (var sw = new StreamWriter(fileName))
                {
                    foreach (var item in playList)
                    {
                        sw.WriteLine(item.Reference);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "SavePlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
                throw;
            }
            finally
            {
                // We will need to synchronise this playlist to the music server
                SyncServer = true;
                UserPlaylistsChanged = true;
            }
        }

        /// <summary>
        /// Stores raw reference strings in the playlist's folder. No rules file is written, so
        /// IsUserPlaylist reports false for it.
        /// </summary>
        public bool SavePlaylist(string fileName, string[] playList)
        {
            try
            {
                CheckDirectories();

                var playlistDir = Path.Combine(PlaylistDirectory, fileName);
                var playlistFile = Path.Combine(playlistDir, PlaylistFile);
                // Make sure the directory exists
                if (!Directory.Exists(playlistDir))
                {
                    Directory.CreateDirectory(playlistDir);
                }

                if (File.Exists(playlistFile))
                {
                    File.Delete(playlistFile);
                }

                // Duplicate references are dropped before writing. For example, the input a, b, a
                // writes two lines.
                playList = playList.Distinct().ToArray();
                // Create a file to write to.
                using (var sw = new StreamWriter(playlistFile))
                {
                    foreach (var item in playList)
                    {
                        sw.WriteLine(item);
                    }
                }

                LoadUserPlaylists(PlayerEvents.Items);

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "SavePlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
                throw;
            }
            finally
            {
                // We will need to synchronise this playlist to the music server
                SyncServer = true;
                UserPlaylistsChanged = true;
            }
        }

        /// <summary>
        /// Saves a playlist received from the server. The name is validated first; an empty track
        /// list deletes the playlist. The id is written before the tracks, and any other folder
        /// holding the same id is removed, so a playlist renamed on the server leaves only one
        /// local copy.
        /// </summary>
        public bool SavePlaylist(string fileName, ZonePlaylist playList, bool reSync)
        {
            try
            {
                CheckDirectories();
                var playlistDir = Path.Combine(PlaylistDirectory, fileName);
                var playlistFile = Path.Combine(playlistDir, PlaylistFile);
                var playlistIdFile = Path.Combine(playlistDir, PlaylistId);

                // This check blocks names such as .. or an empty name, which would resolve to the
                // channel folder itself or above it.
                if (!IsInsidePlaylistDirectory(playlistDir))
                {
                    LogWriter.WriteLine(ChannelIndex, "SavePlaylist() invalid playlist name: " + fileName, LogMode.Error, SourceThread.Player);
                    return false;
                }

                // An empty track list means deletion. RemoveUserPlaylist raises the sync flags on
                // its own even though reSync may be false.
                if (playList.Tracks.Count == 0)
                {
                    RemoveUserPlaylist(Path.GetFileName(fileName));
                    return true;
                }

                // Make sure the directory exists
                if (!Directory.Exists(playlistDir))
                {
                    Directory.CreateDirectory(playlistDir);
                }

                try
                {
                    // Create the file
                    using (var sw = new StreamWriter(playlistIdFile))
                    {
                        sw.WriteLine(playList.PlaylistId.ToString());
                    }

                    var directory = new List<string>();

                    // read any playlist files with the same playlistID
                    foreach (var pllist in Directory.GetDirectories(PlaylistDirectory))
                    {
                        var pId = Path.Combine(pllist, PlaylistId);

                        if (File.Exists(pId))
                        {
                            using (StreamReader sr = new StreamReader(pId))
                            {
                                var id = sr.ReadToEnd().Trim();
                                if (id.Equals(playList.PlaylistId.ToString()))
                                {
                                    directory.Add(pllist);
                                }
                            }
                        }
                    }

                    // Example: saving id 42 as Chill while Relax/id also holds 42 deletes the
                    // Relax folder, leaving only Chill.
                    if (directory.Count >= 1)
                    {
                        foreach (var directoryName in directory)
                        {
                            if (Path.GetFullPath(playlistDir) != Path.GetFullPath(directoryName))
                            {
                                LogWriter.WriteLine(ChannelIndex, "Removing User Playlist " + Path.GetFileNameWithoutExtension(directoryName), LogMode.Warning, SourceThread.Player);
                                RemoveUserPlaylist(Path.GetFileNameWithoutExtension(directoryName));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure writing the id or scanning folders is logged and the track file is
                    // still written.
                    LogWriter.WriteLine(ChannelIndex, "SavePlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
                }

                // Create a file to write to.
                using (var sw = new StreamWriter(playlistFile))
                {
                    try
                    {
                        foreach (var item in playList.Tracks)
                        {
                            sw.WriteLine(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine(ChannelIndex, "SavePlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "SavePlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
                return false;
            }
            finally
            {
                if (reSync)
                {
                    // We will need to synchronise this playlist to the music server
                    SyncServer = true;
                    UserPlaylistsChanged = true;
                }
            }
        }

        /// <summary>
        /// Save a list of PlayItems to the specified text file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="playList"></param>
        /// <returns></returns>
        public bool SaveStatePlaylist(string fileName, List<PlayItem> playList)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                // Create a file to write to.

                using (var sw = new StreamWriter(fileName))
                {
                    foreach (var item in playList)
                    {
                        sw.WriteLine(item.Reference);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "SaveStatePlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
                throw;
            }
        }


        /// <summary>
        /// Save a playlist from the local database to the local dive
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="playlistId"></param>
        /// <param name="channelDatabase"></param>
        /// <param name="channelIndex"></param>
        /// <param name="profileTypeId"></param>
        public void SavePlaylist(string fileName, int playlistId, IDataSource channelDatabase, int channelIndex, ProfileType profileTypeId)
        {
            try
            {
                CheckDirectories();

                // Remove the file if it exists
                if (File.Exists(RootDirectory + Folders.DirSeperator + Folders.DirPlaylists +
                                Folders.DirSeperator + channelIndex + Folders.DirSeperator +
                                fileName))
                {
                    File.Delete(RootDirectory + Folders.DirSeperator + Folders.DirPlaylists +
                                Folders.DirSeperator + channelIndex + Folders.DirSeperator +
                                fileName);
                }

                // Create a file to write to.
                using (var sw = new StreamWriter
                    (RootDirectory + Folders.DirSeperator + Folders.DirPlaylists +
                     Folders.DirSeperator + channelIndex + Folders.DirSeperator +
                     fileName))
                {
                    // The item list is fetched only after the writer has opened, so a failing
                    // database call leaves an empty file behind.
                    var l = channelDatabase.LoadPlaylist(playlistId, profileTypeId, false, 0);
                    foreach (var item in l)
                    {
                        sw.WriteLine(item.Reference);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "SavePlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
            finally
            {
                // We will need to synchronise this playlist to the music server
                SyncServer = true;
                UserPlaylistsChanged = true;
            }
        }

        /// <summary>
        /// Save the text of the channel title in question  to the exceptions file
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="filename"></param>
        /// <param name="musicType"></param>
        /// <returns></returns>
        public bool AppendChannelExceptions(int channelIndex, string filename, MusicExceptionType musicType)
        {
            /// Appends a line to a text file detailing the title to flag as an exception to normal
            /// playing (on callers to exceptions)

            try
            {
                CheckDirectories();
                var file = GetChannelExceptionPlaylist(channelIndex, musicType);
                // Remove any occurrences of this file
                RemoveChannelExceptions(channelIndex, filename, musicType);
                // Passing true to StreamWriter opens the file in append mode, keeping the lines
                // that RemoveChannelExceptions left.
                using (var pFile = new StreamWriter(file, true))
                {
                    pFile.WriteLine(Path.GetFileNameWithoutExtension(filename));
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "AppendChannelExceptions() " + ex.Message, LogMode.Error,
                    SourceThread.Player);
                throw;
            }
            finally
            {
                // We will need to synchronise this playlist to the music server
                SyncServer = true;
                // Only the three list types map to a change flag. Any other type raises SyncServer
                // alone.
                switch (musicType)
                {
                    case MusicExceptionType.Exceptions:
                        PlayerDisabledChanged = true;
                        break;
                    case MusicExceptionType.Favorites:
                        PlayerFavoritesChanged = true;
                        break;
                    case MusicExceptionType.Skipped:
                        PlayerSkippedChanged = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true whether or not a line was removed. The file is rewritten only when a match
        /// was found.
        /// </summary>
        public bool RemoveChannelExceptions(int channelIndex, string filename, MusicExceptionType musicType)
        {
            /// Remove the occurrences of the specified file from the exceptions file

            try
            {
                CheckDirectories();
                var removed = false;
                var fileContents = "";
                var file = GetChannelExceptionPlaylist(channelIndex, musicType);
                if (File.Exists(file))
                {
                    string[] lines;
                    using (var fp = new StreamReader(file))
                    {
                        // Splitting on both CR and LF and discarding empty entries handles either
                        // line ending. Any rewrite also drops blank lines.
                        lines = fp.ReadToEnd().Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    }

                    foreach (var a in lines)
                    {
                        // The comparison is exact and case-sensitive against the name without
                        // folder or extension, the same form AppendChannelExceptions writes.
                        if (a == Path.GetFileNameWithoutExtension(filename))
                        {
                            removed = true;
                        }
                        else
                        {
                            // Kept lines are rejoined with CRLF, so a rewritten file always uses
                            // that ending.
                            fileContents += a + "\r\n";
                        }
                    }
                    if (removed)
                    {
                        using (var fp = new StreamWriter(file))
                        {
                            fp.Write(fileContents);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "RemoveChannelExceptions() " + ex.Message, LogMode.Error,
                    SourceThread.Player);
                throw;
            }
            finally
            {
                // We will need to synchronise this playlist to the music server
                SyncServer = true;
                switch (musicType)
                {
                    case MusicExceptionType.Exceptions:
                        PlayerDisabledChanged = true;
                        break;
                    case MusicExceptionType.Favorites:
                        PlayerFavoritesChanged = true;
                        break;
                    case MusicExceptionType.Skipped:
                        PlayerSkippedChanged = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the non-empty lines, or null when the file is missing. That can happen for types
        /// other than Favorites and Exceptions, since CheckDirectories does not create their files.
        /// Exceptions from reading propagate to the caller.
        /// </summary>
        public string[] ReadChannelExceptions(int channelIndex, MusicExceptionType musicType)
        {
            CheckDirectories();
            var file = GetChannelExceptionPlaylist(channelIndex, musicType);
            if (File.Exists(file))
            {
                string[] lines;
                using (var fp = new StreamReader(file))
                {
                    lines = fp.ReadToEnd().Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                }
                return lines;
            }

            return null;
        }


        /// <summary>
        /// Remove the user playlist and mark it as deleted in the user playlists
        /// </summary>
        /// <param name="fileName"></param>
        public void RemoveUserPlaylist(string fileName)
        {
            try
            {
                try
                {
                    string playlistFile = Path.Combine(PlaylistDirectory, fileName);

                    // The name must resolve strictly inside the channel folder. This stops an
                    // empty name or .. from deleting the channel folder or anything above it.
                    if (!IsInsidePlaylistDirectory(playlistFile))
                    {
                        LogWriter.WriteLine(ChannelIndex, "RemoveUserPlaylist() invalid playlist name: " + fileName, LogMode.Error, SourceThread.Player);
                        return;
                    }

                    if (Directory.Exists(playlistFile))
                    {
                        // The folder is deleted together with its playlist, id and rules files.
                        Directory.Delete(playlistFile, true);
                    }

                    foreach (var pUserPlaylist in UserPlaylists)
                    {
                        // Only the first matching entry is marked Deleted, so the next
                        // GetPlaylistsForSync sends a deletion for it.
                        if (pUserPlaylist.PlaylistName == fileName)
                        {
                            pUserPlaylist.Deleted = true;
                            break;
                        }
                    }

                    // A bare legacy file with the same name is removed as well.
                    if (File.Exists(playlistFile))
                    {
                        File.Delete(playlistFile);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(ChannelIndex, "RemoveUserPlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
                }
            }
            finally
            {
                // We will need to synchronise this playlist to the music server
                SyncServer = true;
                UserPlaylistsChanged = true;
            }
        }

        /// <summary>
        /// Returns true only for a path strictly below PlaylistDirectory. Example: with base
        /// /data/pl/3/, the name Rock gives /data/pl/3/Rock, which is inside. The name .. gives
        /// /data/pl, and an empty name gives /data/pl/3; both are too short and fail. The prefix
        /// comparison ignores case.
        /// </summary>
        private bool IsInsidePlaylistDirectory(string path)
        {
            var baseDir = Path.GetFullPath(PlaylistDirectory);
            // The trailing separator stops a sibling folder sharing the prefix from passing. For
            // example, /data/pl/30 does not start with /data/pl/3/.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseDir += Path.DirectorySeparatorChar;
            }

            // Trailing separators are trimmed so Rock/ and Rock compare the same.
            var fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return fullPath.Length > baseDir.Length &&
                   fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True only for playlists saved with rules by the rules overload of SavePlaylist.
        /// Playlists written from server data or raw references have no rules file.
        /// </summary>
        public bool IsUserPlaylist(string fileName)
        {
            if (File.Exists(Path.Combine(PlaylistDirectory, fileName, PlaylistRules)))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Formats a playlistname using the standard elements
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="rootPath"></param>
        /// <param name="subFolder"></param>
        /// <param name="profileId"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public string FormatPlaylistName(int channelIndex, string rootPath, string subFolder, int profileId, string orderId)
        {
            // Produces rootPath/subFolder/<channel>/<orderId>-<profileId>. For example, channel 2,
            // orderId 07 and profileId 15 end in 2/07-15.
            return Path.Combine(rootPath, subFolder, channelIndex.ToString(), orderId + "-"+ profileId);
        }

        public string FormatDebugPlaylistName(int channelIndex, string rootPath, string subFolder, string timeslotName)
        {
            // Uses the same folder layout as FormatPlaylistName, with the timeslot name as the
            // file name.
            return Path.Combine(rootPath, subFolder, channelIndex.ToString(), timeslotName);
        }

        public bool Exists(int channelIndex, string rootPath, string subFolder, int profileId, string orderId)
        {
            // Checks for a file only; a folder at that path reports false.
            return File.Exists(FormatPlaylistName(channelIndex, rootPath, subFolder, profileId, orderId));
        }
    }
}
