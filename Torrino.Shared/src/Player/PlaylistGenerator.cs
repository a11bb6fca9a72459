/*
 * Builds the list of tracks a player channel will play. It uses today's scheduled playlist when
 * all of its files exist, and otherwise composes a list from a profile's sub-playlists. Generate
 * rebuilds every list from the database on each call. GenerateState loads per-order lists saved
 * under the channel's state folder, draws from them through GenerateTimeSlot, and writes the
 * drained lists back with SaveState so the next call continues where this one stopped. Both paths
 * rotate through comma-separated play orders and pick random tracks that pass play-history and
 * collision checks until a duration target is reached, then apply optional BPM and featured-artist
 * ordering. QueryPlaylist filters an existing list, and ClearState deletes the saved state so the
 * next GenerateState starts from fresh database loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrino.Shared.Player
{
    /// <summary>
    /// An instance keeps the root folder, the DailyPlaylist flag and two collision depths between
    /// calls. GenerateState and LoadState rewrite the depths on every call, and GenerateTimeSlot
    /// and LoadExtraOrdering read them.
    /// </summary>
    public class PlaylistGenerator
    {
        /// <summary>
        /// When profileOrder equals either of these values, Generate uses the single-list path. Any
        /// other value is treated as a comma-separated list of play order ids.
        /// </summary>
        private const string NullProfileOrder = "0";
        private const string EmptyProfileOrder = "";
        /// <summary>
        /// This is the number of random draws taken from one sub-playlist in one turn before the
        /// turn gives up. Every draw removes its candidate, so a list loses at most this many
        /// tracks per turn.
        /// </summary>
        private const int MaxDeadlockCount = 30;

        public enum SelectionType
        {
            Random,
            RoundRobin
        }

        public enum PlaylistGeneratorMode
        {
            Default,
            RetainPreviousState
        }

        /// <summary>
        /// Both collision depths stay at zero until GenerateState sets them. The state folder and
        /// the per-channel subfolder are created here, so the path exists before any state file is
        /// written into it.
        /// </summary>
        public PlaylistGenerator(int channelIndex, string rootDirectory)
        {
            RootDirectory = rootDirectory;
            DailyPlaylist = false;

            CreateStateDirectory(channelIndex, rootDirectory);
        }

        /// <summary>
        /// Works like the other constructor but seeds the collision depths. GenerateState
        /// overwrites both seeds, so they only matter when GenerateTimeSlot is called directly.
        /// </summary>
        public PlaylistGenerator(int channelIndex, string rootDirectory, int artistCollision, int trackCollision)
        {
            RootDirectory = rootDirectory;
            DailyPlaylist = false;

            _artistCollisionDepth = artistCollision;
            _trackCollisionDepth = trackCollision;

            CreateStateDirectory(channelIndex, rootDirectory);
        }
        /// <summary>
        /// These depths are read by GenerateTimeSlot and LoadExtraOrdering, and LoadState derives
        /// them from profile totals. The collision parameters passed to Generate are used instead
        /// of these fields.
        /// </summary>
        private int _artistCollisionDepth = 0;
        private int _trackCollisionDepth = 0;
        public string RootDirectory { get; set; }
        /// <summary>
        /// Set to true when a generation returns the scheduled playlist. It is set back to false
        /// when scheduled files are missing or when Generate falls through to profile generation.
        /// </summary>
        public bool DailyPlaylist { get; set; }

        /// <summary>
        /// Creates the shared state folder first and then the per-channel subfolder inside it,
        /// named by the channel index as text.
        /// </summary>
        private void CreateStateDirectory(int channelIndex, string rootDirectory)
        {
            // Create Playlist State Folder
            if (!Directory.Exists(Path.Combine(rootDirectory, Common.Folders.DirState)))
                Directory.CreateDirectory(Path.Combine(rootDirectory, Common.Folders.DirState));
            // Also create per channel subfolder
            if (!Directory.Exists(Path.Combine(rootDirectory, Common.Folders.DirState, channelIndex.ToString())))
                Directory.CreateDirectory(Path.Combine(rootDirectory, Common.Folders.DirState, channelIndex.ToString()));
        }

        /// <summary>
        /// Rebuilds a playlist without saved state, in a fixed order of precedence. First comes
        /// today's scheduled playlist. Next, single-list generation runs when profileOrder is one
        /// of the no-order constants; otherwise play orders are rotated. BPM and featured-artist
        /// ordering follow, and an empty outcome triggers a final plain load. The collision
        /// parameters are local to this call and may be narrowed inside the play-order branch.
        /// </summary>
        public List<PlayItem> Generate(int channelIndex, Database.IDataSource database, int profileId, bool shuffle, ProfileType profileTypeId, bool distinct, int artistCollisionDepth, int trackCollisionDepth, bool evenChristmas, string profileOrder, int bpmDirection, PlayHistory playBack, bool featuredArtist, int featuredArtistMax, int insertRatioAudio, string mediaPath, int playlistDuration, bool encryption, EnergyMapper energyMap)
        {
            var result = new List<PlayItem>();
            string settings = "";
            string message = "";
            // Building the settings text reads playBack.Items. If that throws, the log line is
            // written with empty settings and generation carries on.
            try
            {
                settings = "PlaylistGeneration() Settings(ChannelIndex " + channelIndex.ToString() + ",ProfileId " + profileId.ToString() + ",Shuffle " + shuffle.ToString() + ",ProfileType_Id " +
                    profileTypeId.ToString() + ",Distinct " + distinct.ToString() + ",ArtistCollisionDepth " + artistCollisionDepth.ToString() + ",TrackCollisionDepth " +
                    trackCollisionDepth.ToString() + ",EvenChristmas " + evenChristmas.ToString() + ", PlayHistory " + playBack.Items.Count.ToString() + ")";
            }
            catch { }

            Logging.LogWriter.WriteLine(channelIndex, settings, Logging.LogMode.Information, Logging.SourceThread.Player);

            // Load Daily Playlist as master
            try
            {
                // The lookup key is today's date in day, month, year order. In a .NET custom
                // format the '/' is replaced by the current culture's date separator, so the key
                // text depends on culture.
                var playlistId = database.PlaylistId(DateTime.Now.ToString("dd/MM/yyyy"));
                if (playlistId > 0)
                {
                    var playlist = new Playlist(RootDirectory);
                    playlist.LoadPlaylist(channelIndex, database, playlistId, energyMap);
                    result = playlist.Items;

                    var rescan = false;
                    // A single missing media file rejects the whole scheduled playlist instead of
                    // skipping that track, so a partial schedule is never played.
                    foreach (PlayItem item in result)
                    {
                        if (!File.Exists(item.LongFileName(mediaPath, encryption)))
                        {
                            Logging.LogWriter.WriteLine(channelIndex, "Daily Playlist has missing tracks, default to profile.", Logging.LogMode.Warning, Logging.SourceThread.Player);
                            rescan = true;
                            DailyPlaylist = false;
                            break;
                        }
                    }
                    if (!rescan)
                    {
                        // A scheduled playlist whose files all exist but which has no items also
                        // falls through to profile generation.
                        if (result.Count >= 1)
                        {
                            Logging.LogWriter.WriteLine(channelIndex, "Daily Playlist has overriden profile.", Logging.LogMode.Information, Logging.SourceThread.Player);
                            DailyPlaylist = true;
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriter.WriteLine(channelIndex, "Daily Playlist Failed. " + ex.Message, Logging.LogMode.Error, Logging.SourceThread.Player);
            }


            // Every path from here on is profile based, so the flag is cleared even when the
            // schedule check never reached a decision.
            DailyPlaylist = false;
            // result may still hold the rejected scheduled items at this point. Clearing it makes
            // profile generation start from an empty list.
            result.Clear();

            // If play order not specified use normal generation
            if (profileOrder == NullProfileOrder || profileOrder == EmptyProfileOrder)
            {
                try
                {
                    Logging.LogWriter.WriteLine(channelIndex, "No PlayOrder, defaulting to normal generation.", Logging.LogMode.Information,
                        Logging.SourceThread.Player);
                    Playlist playList = new Playlist(RootDirectory);
                    // Play order 0 loads the profile as one list, and LoadPlaylist receives the
                    // caller's collision depths.
                    playList.LoadPlaylist(channelIndex, database, profileId, shuffle, profileTypeId, distinct,
                        artistCollisionDepth, trackCollisionDepth, evenChristmas, 0, insertRatioAudio, energyMap);

                    try
                    {
                        for (int n = 0; n < playList.Items.Count; n++)
                        {
                            PlayItem item1 = playList.Items[n];
                            bool valid = true;
                            // result is still empty inside this loop, so every track is checked
                            // against the history whenever the history holds at least one item.
                            if (result.Count < playBack.Items.Count) valid = playBack.Add(item1, trackCollisionDepth, artistCollisionDepth, true, false, featuredArtist, 0, 0, out message);
                            if (!valid)
                            {
                                Logging.LogWriter.WriteLine(channelIndex, "Removing Track on Current Collision Detection, " + item1.Artist + " - " + item1.Title + " " + message,
                                    Logging.LogMode.Warning,
                                    Logging.SourceThread.Player);
                                // Removing at n and then stepping n back makes the next pass
                                // examine the item that shifted into slot n. Without the n-- step,
                                // that item would be skipped.
                                playList.Items.RemoveAt(n);
                                n--;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.LogWriter.WriteLine(channelIndex, "Problem removing collision tracks " + ex, Logging.LogMode.Error, Logging.SourceThread.Player);
                    }

                    result = playList.Items;
                    // Last resort, no more options
                    if (result.Count <= artistCollisionDepth || result.Count <= trackCollisionDepth)
                    {
                        Logging.LogWriter.WriteLine(channelIndex, "Result playlist is less than artist or track collision, aborting." + result.Count.ToString(),
                            Logging.LogMode.Warning, Logging.SourceThread.Player);
                        playList.LoadPlaylist(channelIndex, database, profileId, shuffle, profileTypeId, distinct,
                            0, 0, evenChristmas, 0, insertRatioAudio, energyMap);
                        result = playList.Items;
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogWriter.WriteLine(channelIndex, "Problem Generating Normal Playlist " + ex, Logging.LogMode.Error, Logging.SourceThread.Player);
                }
            }
            else
            {
                // Ok we are dealing with an actual playorder request generation, this could be multiple playlists
                // We need a load balancing mechanism to figure this out, we need to weight each group of play items with a proportion
                // This is just to dynamically introduce each set over the period of the buffer, so if we have an intro, lets say a 
                // playlist of 10 items, we should see one from playlist 1 every 1 or so of the other playlist items.
                // The result could group the items in order by the lookup
                try
                {

                    //Get Playlist
                    ArrayList orderList = new ArrayList();
                    // Split keeps duplicate ids, and the rotation below walks this array, so an
                    // order listed twice gets two turns per cycle. For '1,2,2', order 2 is drawn
                    // twice for every draw from order 1, while orderList still loads each list
                    // only once.
                    string[] playOrders = profileOrder.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    foreach (string playOrder in playOrders)
                    {
                        if (!orderList.Contains(playOrder)) orderList.Add(playOrder);
                    }

                    ArrayList compositeLists = new ArrayList();
                    foreach (string playOrder in orderList)
                    {
                        Playlist playlist = new Playlist(RootDirectory);

                        // Each sub-playlist is loaded as music with no collision spacing and
                        // evenChristmas set to false. Spacing is enforced later by CheckCollision
                        // during the rotation.
                        playlist.LoadPlaylist(channelIndex, database, profileId, shuffle, ProfileType.Music, distinct,
                            0, 0, false, Convert.ToInt32(playOrder), insertRatioAudio, energyMap);

                        if (playlist.Count == 0) Logging.LogWriter.WriteLine(channelIndex, "Playlist has no tracks.", Logging.LogMode.Warning, Logging.SourceThread.Player);
                        // For order ids above 1, a list too small for the requested spacing
                        // narrows the depths for the rest of the call. With 5 tracks and a track
                        // depth of 8, the track depth becomes 4. An empty list sets it to -1,
                        // which makes the deadlock test true after the first turn.
                        if (Convert.ToInt16(playOrder) > 1)
                        {
                            if (playlist.Count <= trackCollisionDepth)
                            {
                                Logging.LogWriter.WriteLine(channelIndex, "Track collision exceeds playlist", Logging.LogMode.Warning, Logging.SourceThread.Player);
                                trackCollisionDepth = playlist.Count - 1;
                            }
                            // The artist depth is not shrunk to fit the list but dropped to 0.
                            // Like the track depth, this narrowed value also reaches BuildBpm
                            // further down.
                            if (playlist.Count <= artistCollisionDepth)
                            {
                                Logging.LogWriter.WriteLine(channelIndex, "Artist collision exceeds playlist", Logging.LogMode.Warning, Logging.SourceThread.Player);
                                artistCollisionDepth = 0;
                            }
                        }

                        Logging.LogWriter.WriteLine(channelIndex, "Sub Playlist " + playOrder + " has " + playlist.Count.ToString() + " items loaded", Logging.LogMode.Information, Logging.SourceThread.Player);

                        compositeLists.Add(playlist);
                    }

                    //Calculate number of items that should be selected from each list
                    int totalItems = 86400;
                    // 86400 is the number of seconds in a day. A non-zero playlistDuration
                    // replaces it and is compared against summed DurationInSeconds, so it is also
                    // counted in seconds.
                    if (playlistDuration != 0) totalItems = playlistDuration;

                    int currentTotal = 0;
                    // Starts at -1 so that the first increment selects playOrders[0].
                    int currentIndex = -1;
                    // Counts turns in which all MaxDeadlockCount draws were rejected. It is never
                    // reset, so failures accumulate across the whole call.
                    int deadlockCounter = 0;
                    System.Random rnd = new System.Random();

                    bool lastPlaylist = false;
                    int counter = 0;
                    // The loop ends only in three cases: a lone SILENCE item, reaching the
                    // duration target, or too many failed turns. A failed turn adds nothing to
                    // currentTotal.
                    while (!lastPlaylist)
                    {
                        currentIndex++;
                        if (currentIndex > playOrders.Length - 1) currentIndex = 0;

                        string order = playOrders[currentIndex];

                        // A turn draws only from the list whose PlayOrderId, converted to text,
                        // equals the current order string.
                        foreach (Playlist item in compositeLists)
                        {
                            if (item.PlayOrderId.ToString() == order)
                            {
                                int deadlock = 0;

                                while (deadlock < MaxDeadlockCount)
                                {
                                    // A list drained by earlier turns is refilled from the
                                    // database, this time with the current collision depths. If
                                    // the refill is still empty, Next(0) returns 0 and indexing
                                    // the empty list throws. The outer catch then keeps the items
                                    // picked so far.
                                    if (item.Items.Count == 0)
                                    {
                                        // Attempt reload
                                        item.LoadPlaylist(channelIndex, database, item.ProfileId, shuffle, ProfileType.Music, distinct,
                                            artistCollisionDepth, trackCollisionDepth, false, item.PlayOrderId, insertRatioAudio, energyMap);
                                    }

                                    int test = 0;
                                    PlayItem play = null;
                                    test = rnd.Next(item.Items.Count);
                                    play = item.Items[test];

                                    bool valid = true;

                                    // History is checked only while result holds fewer items than
                                    // the history. With 20 history items, only the first 20 picks
                                    // of the call are checked.
                                    if (result.Count < playBack.Items.Count) valid = playBack.Add(play, trackCollisionDepth, artistCollisionDepth, true, false, featuredArtist, 0, 0, out string reason1);
                                    
                                    if (valid)
                                    {
                                        // A draw that passes both checks is numbered, added to
                                        // result, counted toward the duration and removed from its
                                        // list. The break then ends this turn with exactly one
                                        // pick.
                                        if (Playlist.CheckCollision(channelIndex, result, play, artistCollisionDepth, trackCollisionDepth))
                                        {
                                            play.Index = counter;
                                            counter++;
                                            result.Add(play);
                                            currentTotal += play.DurationInSeconds;
                                            item.Items.RemoveAt(test);
                                            break;
                                        }
                                        else
                                        {
                                            Logging.LogWriter.WriteLine(channelIndex, "Removing Track on Playlist Collision Detection, " + play.Artist + " - " + play.Title, Logging.LogMode.Warning,
                                                Logging.SourceThread.Player);
                                        }
                                    }
                                    else
                                    {
                                        Logging.LogWriter.WriteLine(channelIndex, "Removing Track on Current Collision Detection, " + play.Artist + " - " + play.Title, Logging.LogMode.Warning,
                                            Logging.SourceThread.Player);
                                    }
                                    // Rejected draws are removed as well, so the same track cannot
                                    // be drawn again until its list is reloaded.
                                    item.Items.RemoveAt(test);
                                    deadlock++;
                                } // while (deadlock < Commons.MaxDeadlockCount)

                                // Reaching the cap means 30 draws in a row were rejected for this
                                // order.
                                if (deadlock >= MaxDeadlockCount) deadlockCounter++;
                            }
                        } // foreach (Playlist item in compositeLists)

                        // if generated play output is 
                        if (result.Count == 1)
                        {
                            // A result made of exactly one SILENCE item counts as a complete
                            // playlist for a sleep period.
                            if (result[0].Genre1 == "SILENCE")
                            {
                                Logging.LogWriter.WriteLine(channelIndex, "Playlist completed, sleep period", Logging.LogMode.Verbose, Logging.SourceThread.Player);
                                lastPlaylist = true;
                            }
                        }

                        // Have we completed or gone over the real time duration playlist length, yep we are complete.
                        if (currentTotal >= totalItems)
                        {
                            Logging.LogWriter.WriteLine(channelIndex, "Playlist completed on duration check", Logging.LogMode.Verbose, Logging.SourceThread.Player);
                            lastPlaylist = true;
                        }

                        // Have we deadlocked out on every playlist, no point continueing
                        if (deadlockCounter > trackCollisionDepth)
                        {
                            // The comparison uses the possibly narrowed track depth, so with a
                            // depth of 0 the first failed turn ends the rotation.
                            Logging.LogWriter.WriteLine(channelIndex, "Playlist failed on deadlock check", Logging.LogMode.Verbose, Logging.SourceThread.Player);
                            lastPlaylist = true;
                            // The fallback discards every pick so far and appends each listed
                            // order's full list, loaded without spacing. An order repeated in
                            // profileOrder is loaded and appended again.
                            result = new List<PlayItem>();
                            // reset and just pump the playorders out
                            foreach (string playorder in playOrders)
                            {
                                Playlist playlist = new Playlist(RootDirectory);
                                playlist.LoadPlaylist(channelIndex, database, profileId, shuffle, profileTypeId, distinct,
                                    0, 0, evenChristmas, Convert.ToInt32(playorder), insertRatioAudio, energyMap);
                                for (int m = 0; m < playlist.Count; m++)
                                {
                                    result.Add(playlist.Items[m]);
                                }

                                // The shuffle runs over everything accumulated so far after each
                                // order is appended, so earlier orders are shuffled again on every
                                // pass.
                                result = playlist.ShuffleArray(channelIndex, result, 0, 0, evenChristmas, insertRatioAudio);
                            }
                        }
                    } // while (!lastPlaylist)
                }
                catch (Exception ex)
                {
                    Logging.LogWriter.WriteLine(channelIndex, "Failed to Generate Playlist " + ex, Logging.LogMode.Error, Logging.SourceThread.Player);
                }
            }

            // Load Regular Playlist
            try
            {
                // Only the two BPM sort values act here, and any other bpmDirection leaves the
                // list as generated. BuildBpm's return value is ignored, so any effect comes
                // through the list passed in. It receives this call's depths, including any
                // narrowing above.
                switch (bpmDirection)
                {
                    case ((int)PlaylistSortType.BpmDown):
                        Playlist.BuildBpm(channelIndex, result, 5, PlaylistSortType.BpmDown, artistCollisionDepth, trackCollisionDepth);
                        break;
                    case ((int)PlaylistSortType.BpmUp):
                        Playlist.BuildBpm(channelIndex, result, 5, PlaylistSortType.BpmUp, artistCollisionDepth, trackCollisionDepth);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriter.WriteLine(channelIndex, "Failed to Generate BPM direction " + ex, Logging.LogMode.Error, Logging.SourceThread.Player);
            }

            // result is replaced with whatever list FeaturedArtist returns.
            if (featuredArtist)
                result = Playlist.FeaturedArtist(channelIndex, result, evenChristmas, featuredArtistMax);

            // This is the last resort when every branch produced nothing: a plain profile load
            // with no spacing, shuffled with evenChristmas forced to true.
            if (result.Count < 1)
            {
                Logging.LogWriter.WriteLine(channelIndex, "Failed to Generate a list using default settings", Logging.LogMode.Information,
                    Logging.SourceThread.Player);
                Playlist playList = new Playlist(RootDirectory);
                playList.LoadPlaylist(channelIndex, database, profileId, shuffle, profileTypeId, distinct,
                    0, 0, evenChristmas, 0, insertRatioAudio, energyMap);
                if (playList.Items != null) playList.Items = playList.ShuffleArray(channelIndex, playList.Items, 0, 0, true, insertRatioAudio);
                result = playList.Items;
            }

            return result;
        }


        /// <summary>
        /// Filters a copy of playlist in three passes: styles, then BPM groups, then eras. An item
        /// survives only if it matches a selected record in all three, so an empty or wholly
        /// unselected filter list removes every item. On any exception the caller's unfiltered list
        /// is returned.
        /// </summary>
        public List<PlayItem> QueryPlaylist(int channelIndex, List<PlayItem> playlist, List<Database.QueryRecord> styles, List<Database.QueryRecord> bpms, List<Database.QueryRecord> era)
        {
            try
            {
                // A new list is built so that removals never change the caller's list. The
                // PlayItem objects themselves are shared between the two lists.
                var responsePlaylist = new List<PlayItem>(playlist);

                List<Int32> removeItems = new List<Int32>();
                
                // Styles
                for (int n = 0; n < responsePlaylist.Count; n++)
                {
                    if (!ValidStyle(responsePlaylist[n], styles)) removeItems.Add(n);
                }

                // Removing from the highest index down keeps the lower indices valid. Removing 3
                // and then 1 from [a,b,c,d,e] leaves [a,c,e].
                foreach (var item in removeItems.AsEnumerable().Reverse())
                {
                    responsePlaylist.RemoveRange(item, 1);
                }
                
                // Each pass scans the list already shortened by the previous pass, so its indices
                // are collected fresh.
                removeItems = new List<Int32>();
                
                // Bpm
                for (int n = 0; n < responsePlaylist.Count; n++)
                {
                    if (!ValidBpm(responsePlaylist[n], bpms)) removeItems.Add(n);
                }

                foreach (var item in removeItems.AsEnumerable().Reverse())
                {
                    responsePlaylist.RemoveRange(item, 1);
                }

                removeItems = new List<Int32>();
                
                // Era
                for (int n = 0; n < responsePlaylist.Count; n++)
                {
                    if (!ValidEra(responsePlaylist[n], era)) removeItems.Add(n);
                }

                foreach (var item in removeItems.AsEnumerable().Reverse())
                {
                    responsePlaylist.RemoveRange(item, 1);
                }

                return responsePlaylist;
            }
            catch (Exception ex)
            {
                Logging.LogWriter.WriteLine(channelIndex, "QueryPlaylist " + ex.Message, Logging.LogMode.Error, Logging.SourceThread.Player);
                return playlist;
            }
        }

        /// <summary>
        /// An item with a BPM of 0 never matches. ConvertBpm maps the value to a group name, which
        /// must equal the Name of a selected record.
        /// </summary>
        public Boolean ValidBpm(PlayItem item, List<Database.QueryRecord> bpms)
        {
            if (item.Bpm == 0) return false;

            string bpmGroup = Bpm.ConvertBpm(item.Bpm);

            foreach (var f in bpms)
            {
                if (f.Selected)
                {
                    if (bpmGroup == f.Name) return true;
                }
            }

            return false;
        }
        
        public Boolean ValidEra(PlayItem item, List<Database.QueryRecord> eras)
        {
            if (item.Era == 0) return false;

            // The era is grouped by decade from its first three digits, so 1987 becomes '1980'. An
            // era with fewer than three digits makes Substring throw, and QueryPlaylist then
            // returns the unfiltered list.
            string eraGroup = item.Era.ToString().Substring(0, 3) + "0"; 

            foreach (var f in eras)
            {
                if (f.Selected)
                {
                    if (f.Name == eraGroup) return true;
                }
            }

            return false;
        }
        
        public Boolean ValidStyle(PlayItem item, List<Database.QueryRecord> styles)
        {
            // Items with these genres are rejected whatever the selection. This comparison ignores
            // case, while the style match below is case-sensitive.
            string[] overrides = { "ADVERT", "SILENCE", "VISUAL", "STABS", "SPORT" };

            // These types don't even ever show and should never be included in any query generate
            if (item.IsAdvert || item.IsVisual) return false;
            foreach (var style in overrides)
            {
                if (item.Genre1.ToUpper() == style.ToUpper()) return false;
            }

            // A style matches only when a selected record's Name equals Genre1 exactly.
            foreach (var f in styles)
            {
                if (f.Selected)
                {
                    if (f.Name == item.Genre1) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A call to this will be triggered by any skip, change and reload commands. It's to keep the system tidy.
        /// </summary>
        public void ClearState(int channelIndex)
        {
            try
            {
                Logging.LogWriter.WriteLine(channelIndex, "Clearing playlist generator state", Logging.LogMode.Information, Logging.SourceThread.Player);

                // Only files directly inside the channel's state folder are deleted, and a failed
                // delete is logged while the rest continue. If the folder is missing, GetFiles
                // throws and the outer catch logs it.
                string path = Path.Combine(RootDirectory, Common.Folders.DirState, channelIndex.ToString());

                foreach (string file in Directory.GetFiles(path))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogWriter.WriteLine(channelIndex, "Failed to delete " + file + " " + ex.Message, Logging.LogMode.Error, Logging.SourceThread.Player);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriter.WriteLine(channelIndex, "ClearState " + ex.Message, Logging.LogMode.Error, Logging.SourceThread.Player);
            }
        }

        /// <summary>
        /// This is a special generation method that retains the whole playlist state by literally serialising each playlist as it gets modified
        /// (which will now include the usual element of incremental drains over many generations.)  The state files will reset upon a non 
        /// state generate which should only be on a refresh of the playlist (which is highly discouraged.)
        /// </summary>
        public List<PlayItem> GenerateState(int channelIndex, Database.IDataSource localDatabase, int profileId, bool shuffle, ProfileType profileTypeId, bool distinct, int artistCollisionDepth,
            int trackCollisionDepth, bool evenChristmas, string profileOrder, int bpmDirection, PlayHistory playHistory, bool featuredArtist, int featuredArtistMax, int insertAudioRatio, string mediaPath, int playlistDuration, bool encryption, EnergyMapper energyMap)
        {
            // The steps run in a fixed order: scheduled playlist, state load, rotation, state
            // save, then extra ordering. A scheduled playlist returns early, so state is neither
            // loaded nor saved and no extra ordering is applied to it.
            List<PlayItem> result = new List<PlayItem>();
            try
            {
                Logging.LogWriter.WriteLine(channelIndex, "GenerateState started.", Logging.LogMode.Information, Logging.SourceThread.Player);

                // Set the default collision timers
                _artistCollisionDepth = artistCollisionDepth;
                // LoadState recomputes both depths from profile totals before GenerateTimeSlot
                // runs, so these assignments are replaced unless LoadState throws.
                _trackCollisionDepth = trackCollisionDepth;

                List<PlayItem> calendarPlaylist = LoadTimedPlaylist(channelIndex, localDatabase, mediaPath, encryption, energyMap);
                if (calendarPlaylist != null) return calendarPlaylist;

                // With no play order, the profile id itself becomes the single order id, so
                // profile 12 uses order '12'.
                if (String.IsNullOrEmpty(profileOrder)) profileOrder = profileId.ToString();
                // The distinct ids decide which lists are loaded and saved. The raw array keeps
                // repeated ids and decides how often each list gets a turn.
                List<string> distinctOrder = LoadDistinctOrder(profileOrder);
                string[] playOrderItems = profileOrder.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                List<Playlist> playLists = LoadState(channelIndex, localDatabase, distinctOrder, profileId, shuffle, distinct, insertAudioRatio, energyMap);

                // If GenerateTimeSlot fails it returns null, so an empty list is used in its
                // place.
                result = GenerateTimeSlot(channelIndex, localDatabase, playLists, playOrderItems, profileId, shuffle, profileTypeId, distinct, evenChristmas, playHistory, featuredArtist, insertAudioRatio, playlistDuration) ?? new List<PlayItem>();

                // Store state changes always, there's nothing that should cause the change not to be recorded.  This section
                // is only reached after artist and track collision detection, it's only a bad combination of tracks that could cause a failure.
                SaveState(channelIndex, profileId, playLists);

                // Set final order
                result = LoadExtraOrdering(channelIndex, result, bpmDirection, featuredArtist, featuredArtistMax, evenChristmas);

                return result;
            }
            catch (Exception ex)
            {
                Logging.LogWriter.WriteLine(channelIndex, "GenerateState " + ex.Message, Logging.LogMode.Error, Logging.SourceThread.Player);
                return result;
            }
            finally
            {
                Logging.LogWriter.WriteLine(channelIndex, "GenerateState completed.  Playlist contains " + result.Count.ToString(), Logging.LogMode.Information, Logging.SourceThread.Player);
            }
        }

        /// <summary>
        /// Writes each list's remaining items, after this call's picks and rejections were removed,
        /// to the file named by FormatPlaylistName. It uses the same channel, profile and order
        /// that LoadState checks with Exists.
        /// </summary>
        private void SaveState(int channelIndex, int profileId, List<Playlist> playLists)
        {
            PlaylistIo io = new PlaylistIo(channelIndex, RootDirectory);
            foreach (Playlist playList in playLists)
            {
                io.SaveStatePlaylist(io.FormatPlaylistName(channelIndex, RootDirectory, Common.Folders.DirState, profileId, playList.PlayOrderId.ToString()), playList.Items);
            }
        }

        /// <summary>
        /// Builds one list per distinct order: from the saved state file when one exists, otherwise
        /// fresh from the database with no spacing. Each list gets its order, profile and profile
        /// totals, and the generator's collision depths are then derived from those totals.
        /// </summary>
        private List<Playlist> LoadState(int channelIndex, Database.IDataSource localDatabase, List<string> distinctOrder, int profileId, bool shuffle, bool distinct, int insertAudioRatio, EnergyMapper energyMap)
        {
            List<Playlist> playLists = new List<Playlist>();

            PlaylistIo io = new PlaylistIo(channelIndex, RootDirectory);
            foreach (string order in distinctOrder)
            {
                Playlist playList = new Playlist(RootDirectory);

                if (io.Exists(channelIndex, RootDirectory, Common.Folders.DirState, profileId, order))
                {
                    string state = io.FormatPlaylistName(channelIndex, RootDirectory, Common.Folders.DirState, profileId, order);
                    Logging.LogWriter.WriteLine(channelIndex, "Loading saved state from " + state, Logging.LogMode.Information, Logging.SourceThread.Player);

                    // Validate these are all still in the validation list, this means the profile has changed and needs to be updated
                    // This could cause playlists to be incomplete right now which is an expected compromise to time based playlists
                    // working off saved state rather than pure randomisation
                    List<string> statePlaylist = playList.LoadReferenceFile(state);
                    List<string> databasePlaylist = localDatabase.LoadReferencePlaylist(profileId, ProfileType.Music, distinct, Convert.ToInt32(order));

                    // Tracks are only ever removed here. Tracks that are in the database but
                    // missing from the saved file are not added, so new tracks appear only after
                    // this list drains and is reloaded.
                    List<string> playlistItems = ComparePlaylists(statePlaylist, databasePlaylist);

                    playList.Items = io.LoadPlaylistFromReferenceList(channelIndex, playlistItems, state, localDatabase);
                    Logging.LogWriter.WriteLine(channelIndex, "Completed loading saved state " + statePlaylist.Count.ToString() + " adjusted " + playlistItems.Count.ToString(), Logging.LogMode.Information, Logging.SourceThread.Player);
                }
                else
                {
                    playList.LoadPlaylist(channelIndex, localDatabase, profileId, shuffle, ProfileType.Music, distinct, 0, 0, false, Convert.ToInt32(order), insertAudioRatio, energyMap);
                }

                // PlayOrderId comes from the order string, so the text comparison in
                // GenerateTimeSlot matches only ids written without leading zeros or a sign. Ids
                // above 32767 make ToInt16 throw, and GenerateState then returns an empty list.
                playList.PlayOrderId = Convert.ToInt16(order);
                playList.ProfileId = profileId;
                // Both totals are queried per profile, not per order, so every list carries the same
                // profile-wide figures.
                playList.TotalCount = localDatabase.ProfileCount(profileId.ToString());
                playList.TotalArtists = localDatabase.PlaylistCount(profileId.ToString());

                Logging.LogWriter.WriteLine(channelIndex, "Playlist Generation, playlist loaded from saved state profileid " +
                    profileId.ToString() + " with orderid " + order + " has " + playList.Count.ToString() + " tracks.",
                    Logging.LogMode.Information, Logging.SourceThread.Player);

                playLists.Add(playList);
            }


            // Work out some dynamic collision based on what we have available,  this will never be exposed to the control panel, the
            // variables are there only as defaults that are rarely hit.
            int totalTracks = 0;
            int totalArtist = 0;
            foreach (Playlist playlist in playLists)
            {
                // The largest totals across the lists are used. Every list carries the same
                // profile-wide figures, so this equals the profile total.
                totalTracks = Math.Max(totalTracks, playlist.TotalCount);
                totalArtist = Math.Max(totalArtist, playlist.TotalArtists);
            }

            // 25 percent of the total of profile tracks
            _trackCollisionDepth = totalTracks / 4;
            // One sixth of the total of profile artists - logically there must be more tracks than artists
            _artistCollisionDepth = totalArtist / 6;

            // The depths use integer division. A profile of 200 tracks and 90 artists gives a
            // track depth of 50 and an artist depth of 15. Fewer than 4 tracks gives a track depth
            // of 0, which lets the first failed turn end the rotation.
            Logging.LogWriter.WriteLine(channelIndex, "Playlist Generation, setting track collision to " + _trackCollisionDepth.ToString(), Logging.LogMode.Verbose, Logging.SourceThread.Player);
            Logging.LogWriter.WriteLine(channelIndex, "Playlist Generation, setting artist collision to " + _artistCollisionDepth.ToString(), Logging.LogMode.Verbose, Logging.SourceThread.Player);

            return playLists;
        }

        /// <summary>
        /// This comparison simply identifies any terminated tracks, we can identify these fairly simply by checking the original playlist
        /// against the database playlist and removing any items that have dropped off.  This should mean every playlist is complete and 
        /// maintains it's incremental state and tries to wind terminated items off when we encounter them.
        /// </summary>
        private List<string> ComparePlaylists(List<string> sourceList, List<string> databaseList)
        {
            int index = 0;
            List<int> itemsToDelete = new List<int>();

            // Work out the index items to remove
            foreach (string item in sourceList)
            {
                // Contains is a linear search, so this check costs the source length times the
                // database length. Duplicate ids in the source are kept when the id is in the
                // database.
                if (!databaseList.Contains(item)) itemsToDelete.Add(index);
                index++;
            }

            // If there are items to delete, reverse the order, because we are sequencially adding them we
            // can't get the correct index.  This isn't probably massively efficient but we won't be hanging for 
            // massive playlists, their will be a small handful typically.
            if (itemsToDelete.Count >= 1)
            {
                // For example, source [a,b,c,d] compared with database [a,c] marks indices 1 and
                // 3, and removing 3 then 1 leaves [a,c]. The source list is changed in place and
                // also returned.
                for (int i = itemsToDelete.Count - 1; i >= 0; i--)
                {
                    sourceList.RemoveAt(itemsToDelete[i]);
                }
            }

            return sourceList;
        }


        /// <summary>
        /// Returns the order ids with duplicates removed, keeping the order in which each first
        /// appears. Empty entries are dropped.
        /// </summary>
        private List<string> LoadDistinctOrder(string profileOrder)
        {
            List<string> distinctOrder = new List<string>();

            string[] playOrderItems = profileOrder.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in playOrderItems)
            {
                // For example, '3,1,3' gives ['3','1'].
                if (!distinctOrder.Contains(item)) distinctOrder.Add(item);
            }

            return distinctOrder;
        }


        /// <summary>
        /// Applies the same BPM and featured-artist steps as the end of Generate. It uses the
        /// generator's collision fields set by LoadState, not values passed in by a caller.
        /// </summary>
        private List<PlayItem> LoadExtraOrdering(int channelIndex, List<PlayItem> resultList, int bpmDirection, bool featuredArtist, int featuredArtistMax, bool evenChristmas)
        {
            // Load Regular Playlist
            try
            {
                switch (bpmDirection)
                {
                    case ((int)PlaylistSortType.BpmDown):
                        Playlist.BuildBpm(channelIndex, resultList, 5, PlaylistSortType.BpmDown, _artistCollisionDepth, _trackCollisionDepth);
                        break;
                    case ((int)PlaylistSortType.BpmUp):
                        Playlist.BuildBpm(channelIndex, resultList, 5, PlaylistSortType.BpmUp, _artistCollisionDepth, _trackCollisionDepth);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriter.WriteLine(channelIndex, "PlaylistGeneration() Failed to Generate BPM direction " + ex, Logging.LogMode.Error, Logging.SourceThread.Player);
            }

            if (featuredArtist)
                resultList = Playlist.FeaturedArtist(channelIndex, resultList, evenChristmas, featuredArtistMax);

            return resultList;
        }

        /// <summary>
        /// Load a playlist based on calendar - any missing audio means profile will be used for playing.
        /// </summary>
        private List<PlayItem> LoadTimedPlaylist(int channelIndex, Database.IDataSource localDatabase, string mediaPath, bool encryption, EnergyMapper energyMap)
        {
            // Returns null whenever the profile should be used instead: no playlist for today, a
            // missing media file, an empty playlist or an exception. DailyPlaylist becomes true
            // only on success and false only on a missing file, so with no schedule it keeps its
            // previous value.
            try
            {
                // Load Daily Playlist as master
                var playlistId = localDatabase.PlaylistId(DateTime.Now.ToString("dd/MM/yyyy"));
                if (playlistId > 0)
                {
                    var playlist = new Playlist(RootDirectory);
                    playlist.LoadPlaylist(channelIndex, localDatabase, playlistId, energyMap);
                    var resultList = playlist.Items;

                    var rescan = false;
                    foreach (var item in resultList)
                    {
                        if (!File.Exists(item.LongFileName(mediaPath, encryption)))
                        {
                            Logging.LogWriter.WriteLine(channelIndex, "Generate() Daily Playlist has missing tracks, default to profile.", Logging.LogMode.Warning, Logging.SourceThread.Player);
                            rescan = true;
                            DailyPlaylist = false;
                            break;
                        }
                    }
                    if (!rescan)
                    {
                        if (resultList.Count >= 1)
                        {
                            Logging.LogWriter.WriteLine(channelIndex, "Generate() Daily Playlist has overriden profile.", Logging.LogMode.Information, Logging.SourceThread.Player);
                            DailyPlaylist = true;
                            return resultList;
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                Logging.LogWriter.WriteLine(channelIndex, "Generate() Daily Playlist Failed. " + ex.Message, Logging.LogMode.Error, Logging.SourceThread.Player);
                return null;
            }
        }

        /// <summary>
        /// GenerateTimeslot is the work horse that will iterate through all playlists, and pick enough tracks to sustain a 24 hour playlist.  Each 
        /// playlist is independent and we end the solution by compositing all the tracks into one result list.  We do the work for the index, rather
        /// than the channel itself, if you have to play an advert for example to get every channel up to speed, the index will still progress and you
        /// won't get the same track playing as last time.  Playing an advert maybe outside of the players control but could affect tracks players in
        /// the upper echelons of the server
        /// </summary>
        public List<PlayItem> GenerateTimeSlot(int channelIndex, Database.IDataSource localDatabase, List<Playlist> playLists, string[] playOrderItems, int profileId, bool shuffle,
            ProfileType profileTypeId, bool distinct, bool evenChristmas, PlayHistory playHistory, bool featuredArtist, int insertAudioRatio, int playlistDuration)
        {
            // Runs the same rotation as Generate's play-order branch, but draws from the caller's
            // lists using the generator's collision fields. Every pick and rejection removes items
            // from lists that GenerateState then saves. On an exception it returns null and
            // discards any picks.
            try
            {
                List<PlayItem> resultList = new List<PlayItem>();

                // Calculate number of items that should be selected from each list
                int totalItems = 86400;
                if (playlistDuration != 0) totalItems = playlistDuration;

                int currentTotal = 0;
                int currentIndex = -1;
                int deadlockCounter = 0;
                Random rnd = new Random();

                bool lastPlaylist = false;
                int counter = 0;
                while (!lastPlaylist)
                {
                    currentIndex++;
                    if (currentIndex > playOrderItems.Length - 1) currentIndex = 0;

                    string order = playOrderItems[currentIndex];
                    foreach (Playlist item in playLists)
                    {
                        if (item.PlayOrderId.ToString() == order)
                        {
                            int deadlock = 0;
                            while (deadlock < MaxDeadlockCount)
                            {
                                // A drained list is reloaded unshuffled, with no energy map and
                                // the current spacing. The refilled list is what SaveState later
                                // writes for this order.
                                if (item.Items.Count == 0)
                                {
                                    // Attempt reload
                                    item.LoadPlaylist(channelIndex, localDatabase, item.ProfileId, false, ProfileType.Music, distinct,
                                        _artistCollisionDepth, _trackCollisionDepth, false, item.PlayOrderId, insertAudioRatio, null);
                                    Logging.LogWriter.WriteLine(channelIndex, "Reloaded list " + item.ProfileId.ToString() + " items " + item.Count.ToString(),
                                        Logging.LogMode.Information, Logging.SourceThread.Player);
                                }

                                // If the reload left the list empty, Next(0) returns 0 and
                                // indexing the empty list throws, so the whole call returns null.
                                int test = rnd.Next(item.Items.Count);
                                PlayItem play = item.Items[test];

                                bool valid = true;
                                // The history is consulted only for the first picks of the call,
                                // as many picks as the history holds items.
                                if (resultList.Count < playHistory.Items.Count) valid = playHistory.Add(play, _trackCollisionDepth, _artistCollisionDepth, true, false, featuredArtist, 0, 0, out string reason);
                                    
                                if (valid)
                                {
                                    if (Playlist.CheckCollision(channelIndex, resultList, play, _artistCollisionDepth, _trackCollisionDepth))
                                    {
                                        play.Index = counter;
                                        counter++;
                                        resultList.Add(play);
                                        currentTotal += play.DurationInSeconds;
                                        Logging.LogWriter.WriteLine(channelIndex, "Profiled From: " + item.ProfileId.ToString() + " Current Duration " + currentTotal.ToString(),
                                            Logging.LogMode.Verbose, Logging.SourceThread.Player);
                                        item.Items.RemoveAt(test);
                                        break;
                                    }


                                    Logging.LogWriter.WriteLine(channelIndex, "PlaylistGeneration() Removing Track on Playlist Collision Detection, " + play.Artist + " - " + play.Title,
                                        Logging.LogMode.Verbose,
                                       Logging.SourceThread.Player);
                                }
                                else
                                {
                                     Logging.LogWriter.WriteLine(channelIndex, "PlaylistGeneration() Removing Track on Current Collision Detection, " + play.Artist + " - " + play.Title,
                                        Logging.LogMode.Verbose, Logging.SourceThread.Player);
                                }

                                item.Items.RemoveAt(test);
                                deadlock++;

                            } // while (deadlock < Commons.MaxDeadlockCount)

                            // A turn counts as failed only after all 30 of its draws were
                            // rejected.
                            if (deadlock >= MaxDeadlockCount) deadlockCounter++;
                        }
                    } // foreach (Playlist item in compositeLists)

                    // if generated play output is 
                    if (resultList.Count == 1)
                    {
                        if (resultList[0].Genre1 == "SILENCE")
                        {
                            Logging.LogWriter.WriteLine(channelIndex, "PlaylistGeneration() Playlist completed, sleep period", Logging.LogMode.Information, Logging.SourceThread.Player);
                            lastPlaylist = true;
                        }
                    }

                    // Have we completed or gone over the real time duration playlist length, yep we are complete.
                    if (currentTotal >= totalItems)
                    {
                        Logging.LogWriter.WriteLine(channelIndex, "PlaylistGeneration() Playlist completed on duration check", Logging.LogMode.Information, Logging.SourceThread.Player);
                        lastPlaylist = true;
                    }

                    // Have we deadlocked out on every playlist, no point continueing
                    if (deadlockCounter > _trackCollisionDepth)
                    {
                        // Using the derived depth, a profile of 40 tracks gives a depth of 10, so
                        // the eleventh failed turn ends the rotation.
                        Logging.LogWriter.WriteLine(channelIndex, "PlaylistGeneration() Playlist failed on deadlock check", Logging.LogMode.Information, Logging.SourceThread.Player);
                        lastPlaylist = true;
                        // The fallback builds fresh lists separate from playLists. The saved state
                        // therefore reflects only the draws made before the fallback started.
                        resultList = new List<PlayItem>();
                        // reset and just pump the playorders out
                        foreach (string playorder in playOrderItems)
                        {
                            Playlist playlist = new Playlist(RootDirectory);
                            playlist.LoadPlaylist(channelIndex, localDatabase, profileId, shuffle, profileTypeId, distinct,
                                0, 0, evenChristmas, Convert.ToInt32(playorder), insertAudioRatio, null);
                            for (int m = 0; m < playlist.Count; m++)
                            {
                                resultList.Add(playlist.Items[m]);
                            }

                            // The accumulated list is shuffled again after each order is appended,
                            // so earlier orders are mixed on every pass.
                            resultList = playlist.ShuffleArray(channelIndex, resultList, 0, 0, evenChristmas, insertAudioRatio);
                        }
                    }
                } // while (!lastPlaylist)

                Logging.LogWriter.WriteLine(channelIndex, "PlaylistGeneration() complete " + resultList.Count.ToString(), Logging.LogMode.Information, Logging.SourceThread.Player);

                return resultList;
            }
            catch (Exception ex)
            {
                Logging.LogWriter.WriteLine(channelIndex, "PlaylistGeneration() Failed to Generate Playlist " + ex, Logging.LogMode.Error, Logging.SourceThread.Player);
                return null;
            }
        }
    }
}
