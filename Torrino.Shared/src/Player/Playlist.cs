/*
 * Keeps one channel's ordered list of PlayItem tracks with a play cursor, PlayIndex, and supplies
 * static helpers that reorder track lists by random shuffling, BPM drift, artist grouping and
 * interleaving. The Load methods fill Items from an IDataSource, a reference file or a
 * PlaylistGenerator and set PlayIndex to -1, so the next cursor-moving request starts at item 0;
 * several of them then call Statistics to recompute total time, average BPM and energy. Request
 * methods either move PlayIndex (next, previous, by index, by time) or only read it (the
 * NoIndexChange variants and NextTrack). PlayIndex, OverrideIndex and LicenceKeyDisabled carry
 * over between calls. Many failures are logged and answered with an empty PlayItem or null instead
 * of an exception.
 */
using Torrino.Shared.Common;
using Torrino.Shared.Database;
using Torrino.Shared.Logging;
using Torrino.Shared.Player.Trigger;
using Torrino.Shared.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace Torrino.Shared.Player
{
    /// <summary>
    /// Most list operations work on Items in place and leave PlayIndex alone unless they say
    /// otherwise; sorting and shuffling do not renumber PlayItem.Index, so IndexArray is needed
    /// after reordering Items directly.
    /// </summary>
    public class Playlist : PlaylistBase
    {
        /// <summary>
        /// With LicenceKeyDisabled set, RequestNextTrack rewinds once PlayIndex exceeds this value;
        /// e.g. from PlayIndex 20 one more track at 21 or later is chosen, and the following call
        /// sees 21 &gt; 20 and starts again from 0.
        /// </summary>
        private const int MaxTracksIfDisabled = 20;
        /// <summary>
        /// Initializes a Playlist object to run as the root directory
        /// </summary>
        /// <param name="rootDirectory">The root directory of the playlist must be fully qualified</param>
        public Playlist(string rootDirectory)
        {
            //The root directory must already exist.
            if (!Directory.Exists(rootDirectory))
            {
                // The constructor throws, so callers must create the directory before building a
                // Playlist, including the temporary ones made by the reference-file loaders.
                throw new Exception("Playlist cannot be initialized as the root directory does not exist");
            }
            //Ensure the last character of the root directory is a directory seperator.
            if (!rootDirectory.EndsWith(Folders.DirSeperator, StringComparison.Ordinal))
            {
                // Guarantees RootDirectory ends with the separator whatever form the caller
                // passed.
                rootDirectory += Folders.DirSeperator;
            }
            RootDirectory = rootDirectory;
            // -1 means no track taken yet; every cursor-moving request increments before reading,
            // so the first one reads index 0.
            PlayIndex = -1;
            Items = new List<PlayItem>();
            ExceptionsList = null;
            FavoritesList = null;
            AverageBPM = 0;
            Energy = 0;
            TotalTimeFromPlaylist = 0;
            ProfileId = 0;
            PlayOrderId = 0;
            ProfileTypeId = ProfileType.Profile;
            SelectionType = PlaylistQueryType.None;
            ShortName = "";
        }

        #region "List Functions"

        /// <summary>
        /// Sort the current playlist in the given sort order
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="sortBy"></param>
        public void Sort(int channelIndex, PlaylistSortType sortBy)
        {
            // Sort works on Items in place and does not call IndexArray, so each PlayItem.Index
            // keeps its old position number until IndexArray runs.
            IComparer myComparer = new PlayItemSorter(sortBy);
            try
            {
                if (Items.Count > 0)
                {
                    // The cast to the generic comparer sits inside the try, so a failed cast or
                    // comparison is logged for the channel and the list is left as the sort left
                    // it.
                    Items.Sort(0, Items.Count, (IComparer<PlayItem>)myComparer);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Sort() " + ex.Message, LogMode.Error, SourceThread.Player);
            }

        }

        /// <summary>
        /// Get the count of items within the Playlist.
        /// </summary>
        public int Count
        {
            get
            {
                // Count reports 0 when a failed load has left Items null; most other members index
                // Items directly and would throw in that state.
                if (Items == null)
                {
                    return 0;
                }
                return Items.Count;
            }
        }

        /// <summary>
        /// Appends without setting Index or play times; use the two-argument overload when start
        /// times must follow the current track.
        /// </summary>
        public void Add(PlayItem item)
        {
            Items.Add(item);
        }

        /// <summary>
        /// The existing items are restamped first, and the returned end time becomes the new item's
        /// start; e.g. nowPlaying ends at 3600 and existing durations are 200 and 180, so they
        /// start at 3600 and 3800 and the new item at 3980.
        /// </summary>
        public void Add(PlayItem item, PlayItem nowPlaying)
        {
            long newTime = ResetPlayTimeInSeconds(nowPlaying);
            item.PlayTimeInSeconds = newTime;
            Items.Add(item);
        }

        /// <summary>
        /// Resets the time of each item by the duraction of each one
        /// </summary>
        /// <param name="nowPlaying"></param>
        /// <returns></returns>
        public long ResetPlayTimeInSeconds(PlayItem nowPlaying)
        {
            // Walks Items in order, giving each a start time equal to the running total and then
            // adding its duration; the value returned is when the last item finishes. An empty
            // list returns nowPlaying's end time unchanged.
            long time = nowPlaying.EndTimeInSeconds;
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].PlayTimeInSeconds = time;
                time += Items[i].DurationInSeconds;
            }
            return time;
        }

        /// <summary>
        /// Matches on TrackId only, so a different PlayItem object with the same TrackId counts as
        /// present; a null Items answers false.
        /// </summary>
        public bool Exists(PlayItem item)
        {
            if (Items == null) return false;
            foreach (PlayItem i in Items)
            {
                if (i.TrackId == item.TrackId) return true;
            }
            return false;
        }

        /// <summary>
        /// List.Insert shifts later items up by one and throws for an index outside 0..Count, which
        /// is not caught here; IndexArray then renumbers every item.
        /// </summary>
        public void Insert(PlayItem item, int index)
        {
            Items.Insert(index, item);
            IndexArray();
        }

        public void Remove(PlayItem item)
        {
            // Removes the first item equal to the argument; if none is found the list is
            // unchanged, but it is still renumbered.
            Items.Remove(item);
            IndexArray();
        }

        public void Remove(int index)
        {
            // RemoveRange throws for an index outside the list, and nothing here catches it.
            Items.RemoveRange(index, 1);
            IndexArray();
        }

        public void Clear()
        {
            // Replaces the list with a new instance instead of emptying it, so a list handed out
            // earlier keeps its contents; the cursor goes back to -1.
            Items = new List<PlayItem>();
            PlayIndex = -1;
        }

        /// <summary>
        /// This function is designed to ensure the .Index property matches its place in the list.
        /// Sometimes it is required to adjsut the index of a PlayItem without moving it to its real place.
        /// By issuing this function the .Index property can be realigned.
        /// </summary>
        public void IndexArray()
        {
            // For each position i, Index is set to i, and removing the item and reinserting it at
            // i puts it back in the same slot, so the order stays as it is and only the Index
            // numbers change; e.g. after an Insert at 1 in [a0, b1] the list [a, new, b] ends up
            // numbered 0, 1, 2.
            try
            {
                for(int i = 0; i < Items.Count; i++)
                {
                    PlayItem item = Items[i];
                    item.Index = i;
                    Items.Remove(item);
                    Items.Insert(i, item);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.ToString(), LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Gets the next Track so it is ready to go
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <returns></returns>
        public PlayItem RequestNextTrack(int channelIndex)
        {
            // Moves the cursor on every call, even past the end, and does no Enabled or file
            // check; once PlayIndex passes the last item an empty PlayItem is returned and later
            // calls keep incrementing.
            PlayItem tempTrack = new PlayItem();
            try
            {
                PlayIndex++;
                return PlayIndex > Items.Count - 1 ? tempTrack : Items[PlayIndex];
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "RequestNextTrack() " + ex.Message, LogMode.Error, SourceThread.Player);
                return tempTrack;
            }
        }

        /// <summary>
        /// Returns the next track of the playlist
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <returns></returns>
        public PlayItem NextTrack(int channelIndex)
        {
            // Looks at the item after the cursor without moving it; with PlayIndex -1 this is
            // Items[0], and at or after the last item an empty PlayItem comes back.
            PlayItem tempTrack = new PlayItem();
            try
            {
                if (PlayIndex < Items.Count - 1)
                {
                    return Items[PlayIndex + 1];
                }
                return tempTrack;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "NextTrack() " + ex.Message, LogMode.Error, SourceThread.Player);
                return tempTrack;
            }
        }

        /// <summary>
        /// The flag is stored on the playlist, so it stays in force for later calls of the
        /// two-argument overload until set again.
        /// </summary>
        public PlayItem RequestNextTrack(int channelIndex, bool encryption, bool disabled)
        {
            LicenceKeyDisabled = disabled;
            return RequestNextTrack(channelIndex, encryption);
        }

        /// <summary>
        /// Gets the next track (checks that there is a media file available).
        /// </summary>
        /// <returns></returns>
        public PlayItem RequestNextTrack(int channelIndex, bool encryption)
        {
            // The selection loop increments before reading, so an override of n means the search
            // starts at n + 1; zero stands for no override and is consumed once used.
            PlayItem tempTrack = new PlayItem();
            if(OverrideIndex != 0)
            {
                PlayIndex = OverrideIndex;
                OverrideIndex = 0;
            }
            try
            {
                // A one-item list always restarts, so the same item is offered on each call; a
                // SILENCE item is returned at once without the Enabled or file checks.
                if (Items.Count == 1)
                {
                    PlayIndex = -1;
                    if (Items[0].Genre1 == "SILENCE")
                    {
                        return Items[0];
                    }
                }

                // Rewinding here caps play to the first positions of the list when the licence key
                // is disabled.
                if(LicenceKeyDisabled)
                {
                    if(PlayIndex > MaxTracksIfDisabled)
                    {
                        LogWriter.WriteLine(channelIndex, $"LicenseKey Disabled resetting play index.", LogMode.Information, SourceThread.Player);
                        PlayIndex = -1;
                    }
                }

                // Wraps the cursor when a previous call left it past the last item, e.g. after a
                // search that found nothing.
                if (PlayIndex > Items.Count - 1)
                {
                    PlayIndex = -1;
                }

                // The foreach only bounds the number of steps to Items.Count; PlayIndex picks the
                // candidate, and the search does not wrap. E.g. with 5 items and PlayIndex 2,
                // indexes 3 and 4 are tried, the remaining steps just push PlayIndex past the end,
                // and the next call rewinds at the check above.
                foreach (PlayItem item in Items)
                {
                    PlayIndex++;
                    if (PlayIndex > Items.Count - 1)
                    {
                        continue;
                    }

                    //Scan the tracks in the current playlist.
                    if (Items[PlayIndex] != null)
                    {
                        PlayItem tempItem = Items[PlayIndex];

                        //Check tracker to ensure track is enabled.
                        if (!tempItem.Enabled)
                        {
                            // Disabled tracks, such as those marked by the exceptions reference
                            // file, are stepped over and the cursor moves on.
                            continue;
                        }

                        //Check if the file exists
                        string fileLocation = tempItem.LongFileName(Path.Combine(RootDirectory, Folders.DirMedia), encryption);
                        if (File.Exists(fileLocation))
                        {
                            //If Track Selected is ok return it
                            try
                            {
                                if(LicenceKeyDisabled)
                                {
                                    // Selections are logged at Error level while the licence key
                                    // is disabled and at Debug level otherwise.
                                    LogWriter.WriteLine(channelIndex, $"LicenseKey Disabled selected item {PlayIndex.ToString()} of {Items.Count.ToString()} item {tempItem.ToPlayBackLog(ProfileTypeId)}", LogMode.Error, SourceThread.Player);
                                }
                                else
                                {
                                    LogWriter.WriteLine(channelIndex, $"RequestNextTrack() selected item {PlayIndex.ToString()} of {Items.Count.ToString()} item {tempItem.ToPlayBackLog(ProfileTypeId)}", LogMode.Debug, SourceThread.Player);
                                }
                            }
                            catch { /*Suppress any errors where writing to the log causes the app to fault*/ }
                            return tempItem;
                        }
                    }
                }
                // Reached when no enabled item with an existing file lies between the cursor and
                // the end; the cursor is then past the end.
                return tempTrack;
            }
            catch (IndexOutOfRangeException)
            {
                LogWriter.WriteLine(channelIndex, "RequestNextTrack() No Tracks Available", LogMode.Warning, SourceThread.Player);
                return tempTrack;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "RequestNextTrack() " + ex.Message, LogMode.Error, SourceThread.Player);
                return tempTrack;
            }
        }

        /// <summary>
        /// Steps back one place, wrapping from the start to the last item, and returns that item
        /// only if it is enabled; a disabled one gives an empty PlayItem but the cursor stays
        /// moved. On an empty list the index becomes -1 and the indexer throws, with no catch here.
        /// </summary>
        public PlayItem RequestPreviousTrack()
        {
            PlayItem tempTrack = new PlayItem();
            PlayIndex--;
            if (PlayIndex < 0)
            {
                PlayIndex = Items.Count - 1;
            }
            //Scan the tracks in the current playlist.
            if (Items[PlayIndex] != null)
            {
                PlayItem tempItem = Items[PlayIndex];

                // check tracker to ensure track is enabled
                if (tempItem.Enabled)
                {
                    //If Track Selected is ok return it
                    return tempItem;
                }
            }
            else
            {
                return tempTrack;
            }
            return tempTrack;
        }

        /// <summary>
        /// Same as RequestPreviousTrack but works on a local copy of the index; from PlayIndex 0 or
        /// -1 it reads the last item.
        /// </summary>
        public PlayItem RequestPreviousTrackNoIndexChange()
        {
            PlayItem tempTrack = new PlayItem();
            int newIndex = PlayIndex - 1;
            if (newIndex < 0)
            {
                newIndex = Items.Count - 1;
            }
            //Scan the tracks in the current playlist.
            if (Items[newIndex] != null)
            {
                PlayItem tempItem = Items[newIndex];

                // check tracker to ensure track is enabled
                if (tempItem.Enabled)
                {
                    //If Track Selected is ok return it
                    return tempItem;
                }
            }
            else
            {
                return tempTrack;
            }
            return tempTrack;
        }

        /// <summary>
        /// Any index outside 1..Count-1 ends up as 0: 0 or below first becomes Count, and Count or
        /// above becomes 0; e.g. with 5 items, -3 gives 0 and 7 gives 0. An empty list makes the
        /// final indexer throw.
        /// </summary>
        public PlayItem RequestTrackByIndex(int index)
        {
            PlayItem tempTrack = new PlayItem();
            PlayIndex = index;
            if (PlayIndex <= 0)
            {
                PlayIndex = Items.Count;
            }
            if (PlayIndex >= Items.Count)
            {
                PlayIndex = 0;
            }
            if (Items[PlayIndex] != null)
            {
                return Items[PlayIndex];
            }
            return tempTrack;
        }

        /// <summary>
        /// Bounds-checked lookup that never moves the cursor and returns an empty PlayItem for an
        /// empty list or an index outside 0..Count-1.
        /// </summary>
        public PlayItem RequestTrackByIndexNoIndexChange(int index)
        {
            PlayItem tempTrack = new PlayItem();
            if (Items.Count == 0)
            {
                return new PlayItem();
            }
            if (index >= Items.Count || index < 0)
            {
                return new PlayItem();
            }
            if (Items[index] != null)
            {
                return Items[index];
            }
            return tempTrack;
        }

        /// <summary>
        /// TrackId is run through Convert.ToInt32 before comparing; the first match in list order
        /// wins and no match gives an empty PlayItem.
        /// </summary>
        public PlayItem RequestTrackByIdNoIndexChange(int trackId)
        {
            PlayItem notFound = new PlayItem();
            foreach(PlayItem track in Items)
            {
                if (Convert.ToInt32(track.TrackId) == trackId)
                {
                    return track;
                }
            }
            return notFound;
        }


        /// <summary>
        /// Compares FileName with Equals and returns the first match, or an empty PlayItem when
        /// nothing matches.
        /// </summary>
        public PlayItem RequestTrackByFileNameNoIndexChange(string fileName)
        {
            if (Items.Count == 0)
            {
                return new PlayItem();
            }
            foreach (PlayItem item in Items)
            {
                if (item.FileName.Equals(fileName))
                {
                    return item;
                }
            }
            return new PlayItem();
        }

        /// <summary>
        /// Returns the first Timed item, in list order, whose start time is at or after the given
        /// second; unlike most lookups here, no match, an empty list or an error gives null.
        /// </summary>
        public PlayItem RequestTimedTrackNoIndexChange(int seconds)
        {
            try
            {
                if (Items.Count == 0) return null;
                for (int i = 0; i < Items.Count; i++)
                {
                    PlayItem tempItem = Items[i];
                    if (tempItem == null)
                    {
                        continue;
                    }
                    if (!tempItem.Timed)
                    {
                        continue;
                    }
                    if (tempItem.PlayTimeInSeconds >= seconds)
                    {
                        return tempItem;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the track based on a time
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public PlayItem RequestTrackByTime(int seconds)
        {
            // With the cursor at -1 the list is scanned by time; otherwise only the next item is
            // considered, regardless of its time. Each returned item is marked Played and the
            // cursor moves to it, so the same item is not returned twice by the scan.
            try
            {
                if (Items.Count == 0) return null;
                if (PlayIndex == -1)
                {
                    for (int i = 0; i < Items.Count; i++)
                    {
                        PlayItem tempItem = Items[i];
                        if (tempItem == null)
                        {
                            continue;
                        }
                        if (tempItem.Played) continue;
                        // Finds the first unplayed item starting at or after the requested second;
                        // the item before it is then checked to see whether it is still running at
                        // that second.
                        if (tempItem.PlayTimeInSeconds >= seconds)
                        {
                            int check = i - 1;
                            if (check >= 0)
                            {
                                PlayItem previousItem = Items[check];
                                // The previous item's end is its start plus duration; e.g. start
                                // 3600 and duration 240 give 3840, so a request for 3700 returns
                                // that earlier item even though the next one starts at 3900.
                                int previousEndInSeconds = (int)previousItem.PlayTimeInSeconds + previousItem.DurationInSeconds;
                                if (seconds <= previousEndInSeconds)
                                {
                                    PlayIndex = check;
                                    previousItem.Played = true;
                                    // Removing and reinserting at the same position leaves the
                                    // order unchanged after the Played flag is set.
                                    Items.Remove(previousItem);
                                    Items.Insert(check, previousItem);
                                    return previousItem;
                                }
                            }
                            PlayIndex = i;
                            tempItem.Played = true;
                            Items.Remove(tempItem);
                            Items.Insert(i, tempItem);
                            return tempItem;
                        }
                    }
                }
                else
                {
                    // At the end of the list the cursor stays put and null is returned.
                    if (PlayIndex + 1 >= Items.Count) return null;
                    PlayItem tempItem = Items[PlayIndex + 1];
                    if (tempItem == null)
                    {
                        return null;
                    }
                    // An already played next item gives null, and the cursor does not move past
                    // it.
                    if (!tempItem.Played)
                    {
                        PlayIndex++;
                        tempItem.Played = true;
                        Items.Remove(tempItem);
                        Items.Insert(PlayIndex, tempItem);
                        return tempItem;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the track based on a time - does not increment the playIndex
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public PlayItem RequestTrackByTimeNoIndexChange(int seconds)
        {
            // Read-only version of the time scan: returns the first unplayed item starting at or
            // after the given second, without the previous-item check and without setting Played
            // or PlayIndex.
            try
            {
                foreach (PlayItem item in Items)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    if (item.Played)
                    {
                        continue;
                    }
                    if (item.PlayTimeInSeconds >= seconds)
                    {
                        return item;
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Gets the last portion of the playlist that contains the advert data which played before the scene.
        /// </summary>
        public PlayItem RequestPreviousScene(int channelIndex)
        {
            // The current local time of day is formatted as HH:mm:ss and turned into seconds by
            // TimeUtils, so it can be compared with PlayTimeInSeconds.
            try
            {
                int secondsNow = TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss"));
                int selectedPlayIndex = 0;
                // Picks the first item starting at or after now; if every item started earlier,
                // selectedPlayIndex stays 0, the backward scan has nothing to visit, and an empty
                // PlayItem is returned.
                for (int i = 0; i < Items.Count; i++)
                {
                    PlayItem tempItem = Items[i];
                    if (tempItem.PlayTimeInSeconds < secondsNow)
                    {
                        continue;
                    }
                    selectedPlayIndex = i;
                    break;
                }

                // Walks back from the item just before that point and returns the nearest one with
                // neither audio nor video; e.g. with starts 100, 200, 300 and now 250, index 1 and
                // then 0 are checked.
                for (int i = (selectedPlayIndex - 1); i >= 0; i--)
                {
                    PlayItem tempItem = Items[i];
                    if (!tempItem.HasAudio && !tempItem.HasVideo)
                    {
                        return tempItem;
                    }
                }
                return new PlayItem();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "RequestPreviousScene() " + ex.Message, LogMode.Error, SourceThread.Player);
                return new PlayItem();
            }
        }

        /// <summary>
        /// Scans the Playlist and asscertains the BPM for the Playlist
        /// </summary>
        public void Statistics(int channelIndex, EnergyMapper energyMap)
        {
            // The totals are reset first, so an empty list leaves them at zero while TotalCount
            // keeps its old value because of the early return.
            try
            {
                TotalTimeFromPlaylist = 0;
                AverageBPM = 0;
                Energy = 0;
                if (Items.Count < 1)
                {
                    return;
                }
                // Sums durations and BPM over all items, then divides the BPM sum by the count;
                // e.g. durations 200 and 180 with BPMs 120 and 100 give 380 seconds and an average
                // of 110.
                foreach (PlayItem item in Items)
                {
                    TotalTimeFromPlaylist += Convert.ToInt32(item.DurationInSeconds);
                    AverageBPM = AverageBPM + item.Bpm;
                }
                AverageBPM = AverageBPM / Items.Count;
                TotalCount = Items.Count;
                // Without an energy map, Energy stays at the zero set above.
                if (energyMap != null)
                    Energy = Bpm.AverageBPMToEnergy(channelIndex, AverageBPM, energyMap);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Statistics() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Shuffle a list of playItems
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="playListToShuffle"></param>
        /// <param name="artistCollisionDepth"></param>
        /// <param name="trackCollisionDepth"></param>
        /// <returns></returns>
        public List<PlayItem> ShuffleArray(int channelIndex, List<PlayItem> playListToShuffle, int artistCollisionDepth, int trackCollisionDepth, bool evenChristmasEnabled, int insertRatioAudio)
        {
            // Phase one draws items at random from the input and accepts those that pass
            // CheckCollision against the items already accepted, parking the rest; phase two
            // retries each parked item once, in random order, and drops any that still collide.
            // The input list is emptied by the draws, and the result can be shorter than the
            // input.
            List<PlayItem> playListPhase2 = new List<PlayItem>();
            List<PlayItem> unshuffledList = new List<PlayItem>();
            Random rnd = new Random();
            int index = 0;
            // Zero or one item is returned unchanged; the warning says empty in both cases.
            if (playListToShuffle.Count == 0 | playListToShuffle.Count == 1)
            {
                LogWriter.WriteLine(channelIndex, "ShuffleArray() Playlist was empty.", LogMode.Warning, SourceThread.Player);
                return playListToShuffle;
            }
            //Check to see if the artist count depth is greater than the playlist count and if so
            //disable the duplication check, this could occur in channels with a small number of tracks, shorter playing hours
            int artist = playListToShuffle[0].ArtistId;
            int count = 0;
            foreach (PlayItem i in playListToShuffle)
            {
                if (i.ArtistId == artist)
                {
                    count++;
                }
                else
                {
                    break;
                }
            }
            if (count >= playListToShuffle.Count)
            {
                artistCollisionDepth = 0;
            }
            // A track window at least as long as the list would exclude every repeat, so the track
            // check is turned off.
            if (trackCollisionDepth >= playListToShuffle.Count)
            {
                trackCollisionDepth = 0;
            }
            try
            {
                while (playListToShuffle.Count != 0)
                {
                    int myIndex = rnd.Next(playListToShuffle.Count);
                    PlayItem myItem = playListToShuffle[myIndex];
                    // Index is set before the collision check, so it counts accepted positions; a
                    // parked item gets a new number when it is retried.
                    myItem.Index = index;
                    playListToShuffle.Remove(playListToShuffle[myIndex]);
                    if (CheckCollision(channelIndex, playListPhase2, myItem, artistCollisionDepth, trackCollisionDepth))
                    {
                        playListPhase2.Add(myItem);
                        index++;
                    }
                    else
                    {
                        unshuffledList.Add(myItem);
                    }
                }

                if (unshuffledList.Count >= 1)
                {
                    while (unshuffledList.Count != 0)
                    {
                        int myIndex = rnd.Next(unshuffledList.Count);
                        PlayItem myItem = unshuffledList[myIndex];
                        myItem.Index = index;
                        unshuffledList.Remove(unshuffledList[myIndex]);
                        // By phase two the accepted list is longer, so the windows look at later
                        // items and a parked item may now pass.
                        if (CheckCollision(channelIndex, playListPhase2, myItem, artistCollisionDepth, trackCollisionDepth))
                        {
                            playListPhase2.Add(myItem);
                            index++;
                        }
                        else
                        {
                            LogWriter.WriteLine(channelIndex, "Artist Collision Detected, Track Dropped " + myItem.Artist + " - " + myItem.Title, LogMode.Warning, SourceThread.Player);
                        }
                    }
                }

                // The optional passes run on the accepted items only: first Christmas spreading,
                // then audio interleaving by the given ratio, where 0 skips it.
                if (evenChristmasEnabled)
                {
                    playListPhase2 = EvenChristmasFunction(channelIndex, playListPhase2);
                }

                if (insertRatioAudio != 0)
                {
                    playListPhase2 = EvenAudioVideoFunction(channelIndex, playListPhase2, insertRatioAudio);
                }

                return playListPhase2;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "ShuffleArray() " + ex.Message, LogMode.Error, SourceThread.Player);
                // On an exception only the items accepted so far are returned; items still in the
                // input or parked list are not included.
                return playListPhase2;
            }
        }

        /// <summary>
        /// Returns true when itemToAdd may follow shuffledList: an empty list, both depths zero or
        /// a SILENCE item always pass, and an exception is logged and also answered with true.
        /// </summary>
        public static bool CheckCollision(int channelIndex, List<PlayItem> shuffledList, PlayItem itemToAdd, int artistDepth, int trackDepth)
        {
            try
            {
                if (shuffledList.Count <= 0)
                {
                    return true;
                }
                if (artistDepth == 0 && trackDepth == 0)
                {
                    return true;
                }
                bool artistPass = false;
                bool trackPass = false;
                if (itemToAdd.Genre1 == "SILENCE")
                {
                    return true;
                }
                // Check artist at the start of the array
                if (shuffledList.Count - artistDepth <= 0)
                {
                    foreach (PlayItem item in shuffledList)
                    {
                        if (item.Artist == itemToAdd.Artist)
                        {
                            return false;
                        }
                    }
                    artistPass = true;
                }

                // This condition is the complement of the one above, so exactly one artist branch
                // runs; with depth 0 the loop range is empty and the artist check passes.
                if (shuffledList.Count > artistDepth)
                {
                    for (int i = shuffledList.Count - artistDepth; i < shuffledList.Count; i++)
                    {
                        PlayItem item = shuffledList[i];
                        if (item.Artist == itemToAdd.Artist)
                        {
                            return false;
                        }
                    }
                    artistPass = true;
                }

                //Suppress the track playback check if the playback would be essentially impossible.
                if (shuffledList.Count - trackDepth <= 0)
                {
                    foreach (PlayItem track in shuffledList)
                    {
                        if (track.TrackId == itemToAdd.TrackId)
                        {
                            return false;
                        }
                    }
                    trackPass = true;
                }

                if (shuffledList.Count > trackDepth)
                {
                    for (int track = shuffledList.Count - trackDepth; track < shuffledList.Count; track++)
                    {
                        PlayItem item = shuffledList[track];
                        if (item.TrackId == itemToAdd.TrackId)
                        {
                            return false;
                        }
                    }

                    trackPass = true;
                }
                if (artistPass && trackPass) return true;
                return false;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "CheckCollision() " + ex.Message, LogMode.Error, SourceThread.Player);
                return true;
            }
        }

        /// <summary>
        /// Splits the list by whether Genre1 contains christmas in any letter case, then spreads
        /// the smaller group through the larger one at positions rounded from i times the size
        /// ratio plus i, with equal sizes going to the first branch. E.g. 6 other tracks and 2
        /// Christmas tracks give ratio 3 and positions 0 and 4: C, N, N, N, C, N, N, N.
        /// </summary>
        public static List<PlayItem> EvenChristmasFunction(int channelIndex, List<PlayItem> playListToShuffle)
        {
            try
            {
                List<PlayItem> christmas = new List<PlayItem>();
                List<PlayItem> nonChristmas = new List<PlayItem>();
                foreach (PlayItem item in playListToShuffle)
                {
                    if (item.Genre1.ToLower().Contains("christmas"))
                    {
                        christmas.Add(item);
                    }
                    else
                    {
                        nonChristmas.Add(item);
                    }
                }
                // If either group is empty the other is returned as it stands, so a list of one
                // kind keeps its order.
                if (nonChristmas.Count == 0)
                {
                    return christmas;
                }
                if (christmas.Count == 0)
                {
                    return nonChristmas;
                }
                if (nonChristmas.Count >= christmas.Count)
                {
                    double ratio = Convert.ToDouble(nonChristmas.Count) / Convert.ToDouble(christmas.Count);
                    for (int i = 0; i < christmas.Count; i++)
                    {
                        double dbl = ratio * i + i;
                        // The bound is checked against the growing list, since each insert raises
                        // its Count by one.
                        if (Convert.ToInt32(dbl) < nonChristmas.Count)
                        {
                            nonChristmas.Insert(Convert.ToInt32(dbl), christmas[i]);
                        }
                    }
                    return nonChristmas;
                }
                else if (christmas.Count > nonChristmas.Count)
                {
                    double ratio = Convert.ToDouble(christmas.Count) / Convert.ToDouble(nonChristmas.Count);
                    for (int i = 0; i < nonChristmas.Count; i++)
                    {
                        double dbl = ratio * i + i;
                        if (Convert.ToInt32(dbl) < christmas.Count)
                        {
                            christmas.Insert(Convert.ToInt32(dbl), nonChristmas[i]);
                        }
                    }
                    return christmas;
                }
                else
                {
                    return playListToShuffle;
                }
            }
            catch (Exception ex)
            {
                // A failure such as a null Genre1 is logged and the input list is returned
                // unchanged.
                LogWriter.WriteLine(channelIndex, "EvenChristmasFunction() " + ex.Message, LogMode.Error, SourceThread.Player);
                return playListToShuffle;
            }
        }

        /// <summary>
        /// Puts one audio-only item (HasVideo false) before each run of insertRatio video items, at
        /// positions i times insertRatio plus i. E.g. ratio 2 gives positions 0, 3, 6: A, V, V, A,
        /// V, V, A.
        /// </summary>
        public static List<PlayItem> EvenAudioVideoFunction(int channelIndex, List<PlayItem> playListToShuffle, int insertRatio)
        {
            try
            {
                List<PlayItem> audio = new List<PlayItem>();
                List<PlayItem> video = new List<PlayItem>();
                foreach (PlayItem item in playListToShuffle)
                {
                    if (!item.HasVideo)
                    {
                        audio.Add(item);
                    }
                    else
                    {
                        video.Add(item);
                    }
                }
                // A list of only audio or only video items comes back as that single group.
                if (video.Count== 0)
                {
                    return audio;
                }
                if (audio.Count == 0)
                {
                    return video;
                }
                for (int i = 0; i < audio.Count; i++)
                {
                    double dbl = insertRatio * i + i;

                    // A position is used only while it is below the video list's growing Count,
                    // which holds while i times insertRatio is below the number of video items;
                    // e.g. 4 video items with ratio 2 take audio items 0 and 1, and later audio
                    // items are not in the returned list.
                    if (Convert.ToInt32(dbl) < video.Count)
                    {
                        video.Insert(Convert.ToInt32(dbl), audio[i]);
                    }
                }
                return video;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "EvenChristmasFunction() " + ex.Message, LogMode.Error, SourceThread.Player);
                return playListToShuffle;
            }
        }

        /// <summary>
        /// Replaces this playlist's Items with the other playlist's items in the same order; the
        /// PlayItem objects themselves are shared, so flags such as Played set through one playlist
        /// show in the other. PlayIndex is not changed.
        /// </summary>
        public void CopyPlaylist(int channelIndex, Playlist playlistToCopy)
        {
            try
            {
                Items.Clear();
                for (int i = 0; i < playlistToCopy.Items.Count; i++)
                {
                    PlayItem item = playlistToCopy.Items[i];
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "CopyPlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Sorts the list in place by the given BPM direction, then loosens that order by moving
        /// each item forward a random 0..shuffleDepth-1 places, appending it when that runs past
        /// the end. Random.Next(0) and Random.Next(1) both return 0, so a depth of 0 or 1 leaves
        /// the sorted order unchanged.
        /// </summary>
        public static List<PlayItem> BuildBpm(int channelIndex, List<PlayItem> playListToShuffle, int shuffleDepth, PlaylistSortType bpmDirection, int artistCollisionDepth, int trackCollisionDepth)
        {
            try
            {
                //create a bpm comparer
                PlayItemSorter comp = new PlayItemSorter(bpmDirection);
                //sort the array by bpm
                playListToShuffle.Sort(0, playListToShuffle.Count, (IComparer<PlayItem>)comp);
                //seed a random number
                Random rnd = new Random();

                for (int i = 0; i < playListToShuffle.Count; i++)
                {
                    int rndBpm = rnd.Next(shuffleDepth);
                    PlayItem item = playListToShuffle[i];
                    // An item moved forward can be reached again at a later i and moved again.
                    playListToShuffle.Remove(item);
                    if ((i + rndBpm) < playListToShuffle.Count)
                    {
                        playListToShuffle.Insert(i + rndBpm, item);
                    }
                    else
                    {
                        playListToShuffle.Insert(playListToShuffle.Count, item);
                    }
                }
                List<PlayItem> checkedList = new List<PlayItem>();
                // Each item is checked against the tail of the whole reordered list, not against
                // the items kept so far, and items that pass are appended to checkedList in order.
                if (artistCollisionDepth != 0 || trackCollisionDepth != 0)
                {
                    foreach (PlayItem item in playListToShuffle)
                    {
                        if (CheckCollision(channelIndex, playListToShuffle, item, artistCollisionDepth, trackCollisionDepth))
                        {
                            checkedList.Insert(checkedList.Count, item);
                        }
                    }
                }


                // When both depths are zero, checkedList stays empty, 0 is not above 0, and the
                // reordered list itself is returned; it is also returned when too few items passed
                // the check.
                if (checkedList.Count > trackCollisionDepth) return checkedList;
                else return playListToShuffle;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "BuildBPM() " + ex.Message, LogMode.Error, SourceThread.Player);
                return playListToShuffle;
            }
        }

        /// <summary>
        /// Total of all item durations in seconds; an exception is logged and gives 0.
        /// </summary>
        public double LengthInSeconds(int channelIndex)
        {
            try
            {
                double length = 0;
                foreach (PlayItem item in Items)
                {
                    length += item.DurationInSeconds;
                }
                return length;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "LengthInSeconds() " + ex.Message, LogMode.Error, SourceThread.Player);
                return 0;
            }
        }

        /// <summary>
        /// Compares each artist with the first item's artist ignoring case; an empty list answers
        /// true, and a null Artist throws inside the try and answers false.
        /// </summary>
        public bool IsSingleArtist()
        {
            try
            {
                string artist = "";
                for (int i = 0; i < Items.Count; i++)
                {
                    PlayItem item = Items[i];
                    if (i == 0)
                    {
                        artist = item.Artist;
                    }
                    if (artist.ToLower() != item.Artist.ToLower())
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sorts the input in place by artist, splits it into runs of equal Artist strings,
        /// shuffles within each run and then shuffles the order of the runs, so each artist's
        /// tracks stay together. The output is rebuilt from the runs, so dropped duplicates do not
        /// appear in it.
        /// </summary>
        public static List<PlayItem> FeaturedArtist(int channelIndex, List<PlayItem> playListToShuffle, bool evenChristmas, int maxArtistDepth)
        {
            try
            {
                PlayItemSorter sorter = new PlayItemSorter(PlaylistSortType.Artist);
                playListToShuffle.Sort(0, playListToShuffle.Count, (IComparer<PlayItem>)sorter);
                List<PlayItem> outList = new List<PlayItem>();
                List<List<PlayItem>> seperateList = new List<List<PlayItem>>();
                List<List<PlayItem>> seperateListRnd = new List<List<PlayItem>>();
                List<PlayItem> tempList = new List<PlayItem>();
                PlayItem lastItem = new PlayItem();
                foreach (PlayItem item in playListToShuffle)
                {
                    if (item.Artist != lastItem.Artist)
                    {
                        if (tempList.Count >= 1)
                        {
                            seperateList.Add(tempList);
                        }
                        tempList = new List<PlayItem>();
                        lastItem = item;
                        tempList.Add(item);
                    }
                    else
                    {
                        // lastItem is only updated when a new artist starts, so a title is dropped
                        // only if it equals the first title of its artist's run; e.g. titles X, X,
                        // Y under one artist keep X and Y.
                        if (item.Title != lastItem.Title)
                        {
                            tempList.Add(item);
                        }
                    }
                }
                if (tempList.Count >= 1)
                {
                    seperateList.Add(tempList);
                }
                foreach (List<PlayItem> seperateItem in seperateList)
                {
                    seperateListRnd.Add(ListManipulation.Randomise<PlayItem>(seperateItem, maxArtistDepth));
                }
                // Randomise gets 0 here for the list of runs and maxArtistDepth for the tracks
                // within each run.
                seperateListRnd = ListManipulation.Randomise<List<PlayItem>>(seperateListRnd, 0);
                foreach (List<PlayItem> seperateItem in seperateListRnd)
                {
                    foreach (PlayItem item in seperateItem)
                    {
                        outList.Add(item);
                    }
                }
                // Christmas spreading runs on the flattened result, which can separate tracks of
                // the same artist again.
                if (evenChristmas)
                {
                    outList = EvenChristmasFunction(channelIndex, outList);
                }
                return outList;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "FeaturedArtist() " + ex.Message, LogMode.Error, SourceThread.Player);
                return playListToShuffle;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match of checkItem against each entry; a null list or the value
        /// "0" never counts as an exception.
        /// </summary>
        public bool CheckExceptions(string[] exceptList, string checkItem)
        {
            if (exceptList == null)
            {
                return false;
            }
            if (checkItem == "0")
            {
                return false;
            }
            foreach (string track in exceptList)
            {
                if (track == checkItem)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region "Playlist Builder Functions"

        /// <summary>
        /// Sets the enabled flag of a track
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public PlayItem EnableTrack(int channelIndex, int index)
        {
            // Sets Enabled true and Favorite false, then reinserts the item at the same place; an
            // index outside the list is logged and an empty PlayItem is returned.
            try
            {
                PlayItem item = Items[index];
                item.Enabled = true;
                item.Favorite = false;
                Items.Remove(item);
                Items.Insert(index, item);
                return item;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "EnableTrack() " + ex.Message, LogMode.Error, SourceThread.Player);
                return new PlayItem();
            }
        }

        /// <summary>
        /// Sets the enabled flag of a track to false
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public PlayItem DisableTrack(int channelIndex, int index)
        {
            // Sets Enabled false, so RequestNextTrack will step over this track, and clears
            // Favorite.
            try
            {
                PlayItem item = Items[index];
                item.Enabled = false;
                item.Favorite = false;
                Items.Remove(item);
                Items.Insert(index, item);
                return item;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "DisableTrack() " + ex.Message, LogMode.Error, SourceThread.Player);
                return new PlayItem();
            }
        }

        /// <summary>
        /// Sets the favorite flag to true
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public PlayItem FavoritesAdd(int channelIndex, int index)
        {
            // A favourite is always enabled, so both flags are set true.
            try
            {
                PlayItem item = Items[index];
                item.Enabled = true;
                item.Favorite = true;
                Items.Remove(item);
                Items.Insert(index, item);
                return item;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "FavoritesAdd() " + ex.Message, LogMode.Error, SourceThread.Player);
                return new PlayItem();
            }
        }

        /// <summary>
        /// Sets the favorite flag to false
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public PlayItem FavoritesRemove(int channelIndex, int index)
        {
            // Has the same effect as EnableTrack: the track stays enabled and only loses its
            // favourite mark.
            try
            {
                PlayItem item = Items[index];
                item.Enabled = true;
                item.Favorite = false;
                Items.Remove(item);
                Items.Insert(index, item);
                return item;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "FavoritesRemove() " + ex.Message, LogMode.Error, SourceThread.Player);
                return new PlayItem();
            }
        }

        /// <summary>
        /// Builds a separate list from a reference file and returns it without changing Items; only
        /// PlayIndex on this playlist is reset. A missing file gives an empty list.
        /// </summary>
        public List<PlayItem> LoadPlaylistFromReferenceFile(int channelIndex, string fileName, IDataSource database, MusicExceptionType musicType)
        {
            Playlist list = new Playlist(RootDirectory);
            PlayIndex = -1;
            if (File.Exists(fileName))
            {
                string[] commaSeperatedList;
                using (StreamReader rdr = new StreamReader(fileName))
                {
                    // Splitting on the CR and LF characters with empty entries removed accepts
                    // both CRLF and LF line endings and skips blank lines.
                    commaSeperatedList = rdr.ReadToEnd().Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                }
                foreach (string item in commaSeperatedList)
                {
                    try
                    {
                        // Each line is looked up with LoadReference; a null result is skipped, and
                        // a failing line is logged without stopping the rest.
                        PlayItem trackItem = database.LoadReference(item);
                        if (trackItem != null)
                        {
                            // Favorites loading marks each track Favorite; Exceptions loading
                            // disables each track so playback skips it.
                            if (musicType == MusicExceptionType.Favorites)
                            {
                                trackItem.Favorite = true;
                            }
                            if (musicType == MusicExceptionType.Exceptions)
                            {
                                trackItem.Enabled = false;
                            }
                            list.Add(trackItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine(channelIndex, "LoadPlaylistFromReferenceFile " + ex.Message, LogMode.Error, SourceThread.Player);
                    }
                }
            }
            return list.Items;
        }

        /// <summary>
        /// Same lookup as the file version but from an in-memory list, and no Favorite or Enabled
        /// flags are set.
        /// </summary>
        public List<PlayItem> LoadPlaylistFromReferenceList(int channelIndex, List<string> trackList, IDataSource database)
        {
            Playlist list = new Playlist(RootDirectory);
            PlayIndex = -1;
            foreach (string item in trackList)
            {
                try
                {
                    PlayItem trackItem = database.LoadReference(item);
                    if (trackItem != null)
                    {
                        list.Add(trackItem);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(channelIndex, "LoadPlaylistFromReferenceFile " + ex.Message, LogMode.Error, SourceThread.Player);
                }
            }
            return list.Items;
        }

        /// <summary>
        /// Returns the file's non-empty lines in order, or an empty list if the file is missing;
        /// lines of only spaces are kept.
        /// </summary>
        public List<string> LoadReferenceFile(string fileName)
        {
            List<string> stringlist = new List<string>();
            if (File.Exists(fileName))
            {
                using (StreamReader tr = new StreamReader(fileName))
                {
                    while (tr.EndOfStream != true)
                    {
                        string line = tr.ReadLine();
                        if (!String.IsNullOrEmpty(line))
                        {
                            stringlist.Add(line);
                        }

                    }
                }
            }
            return stringlist;
        }

        /// <summary>
        /// Loads a playlist by id straight from the database, with no shuffling, and recomputes the
        /// statistics; if the load throws, Items keeps its previous contents.
        /// </summary>
        public void LoadPlaylist(int channelIndex, IDataSource database, int playlistId, EnergyMapper energyMap)
        {
            try
            {
                ProfileId = playlistId;
                PlayIndex = -1;
                Items = database.LoadPlaylist(playlistId);
                Statistics(channelIndex, energyMap);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "LoadPlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        public void LoadPlaylist(int channelIndex, IDataSource database, int profileId, bool shuffle, ProfileType profileTypeId, bool distinct, int artistCollisionDepth, int trackCollisionDepth, bool evenChristmas, int playOrderId, int insertRatioAudio, EnergyMapper energyMap)
        {
            try
            {
                ProfileId = profileId;
                PlayOrderId = playOrderId;
                ProfileTypeId = profileTypeId;
                PlayIndex = -1;
                PlaylistIo refs = new PlaylistIo(channelIndex, RootDirectory);
                // The exception and favourite reference lists are read from the channel's files
                // and stored on the playlist.
                ExceptionsList = refs.ReadChannelExceptions(channelIndex, MusicExceptionType.Exceptions);
                FavoritesList = refs.ReadChannelExceptions(channelIndex, MusicExceptionType.Favorites);
                Items = database.LoadPlaylist(ProfileId, ProfileTypeId, distinct, PlayOrderId);
                // A null result is kept in Items before the throw, so after this failure Items is
                // null and Count reports 0.
                if (Items == null)
                {
                    throw new Exception("Failed to generate playlist");
                }
                // Shuffling is done with the given collision depths, Christmas spreading and audio
                // ratio, then the statistics reflect the final list.
                if (shuffle)
                {
                    Items = ShuffleArray(channelIndex, Items, artistCollisionDepth, trackCollisionDepth, evenChristmas, insertRatioAudio);
                }
                Statistics(channelIndex, energyMap);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "LoadPlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Sets TotalCount straight from the loaded adverts without running Statistics.
        /// </summary>
        public void LoadAdvertsDistinct(int channelIndex, IDataSource database)
        {
            try
            {
                PlayIndex = -1;
                Items = database.LoadDistinctAdverts();
                TotalCount = Items.Count;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "LoadAdvertsDistinct() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        public void LoadSkins(int channelIndex, IDataSource database)
        {
            try
            {
                PlayIndex = -1;
                Items = database.LoadSkins();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "LoadSkins() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        public void LoadPlaylist(int channelIndex, string @params, IDataSource database, EnergyMapper energyMap)
        {
            try
            {
                PlayIndex = -1;
                PlaylistIo refs = new PlaylistIo(channelIndex, RootDirectory);
                ExceptionsList = refs.ReadChannelExceptions(channelIndex, MusicExceptionType.Exceptions);
                FavoritesList = refs.ReadChannelExceptions(channelIndex, MusicExceptionType.Favorites);
                switch (SelectionType)
                {
                    case PlaylistQueryType.Skin:
                        Items = database.LoadSkins();
                        break;
                    case PlaylistQueryType.Artist:
                        Items = database.LoadArtist(@params);
                        break;
                    case PlaylistQueryType.Title:
                        Items = database.LoadTitle(@params);
                        break;
                    case PlaylistQueryType.Genre:
                        Items = database.LoadGenre(@params);
                        break;
                    case PlaylistQueryType.Era:
                        Items = database.LoadEra(@params);
                        break;
                    case PlaylistQueryType.EraBasic:
                        break;
                    case PlaylistQueryType.BpmBasic:
                        // The text in @params is parsed into low and high BPM bounds.
                        Bpm.ConvertStringToBpm(@params, out int bpmLow, out int bpmHigh);
                        break;
                    case PlaylistQueryType.Bpm:
                        break;
                    case PlaylistQueryType.All:
                        break;
                }
                Statistics(channelIndex, energyMap);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "LoadPlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }
        /// <summary>
        /// Gets a playlist of tracks based on the parameters set within.
        /// </summary>
        public void LoadPlaylist(int channelIndex, int generationMode, IDataSource database, int profileId, bool shuffle, ProfileType profileTypeId, bool distinct, int artistCollisionDepth, int trackCollisionDepth, bool evenChristmas, string playOrder, int bpmDirection, bool featuredArtist, int featuredArtistMax, ref PlayHistory playback, int insertRatioAudio, string mediaPath, int playlistDuration, bool encryption, EnergyMapper energyMap)
        {
            // The setup ends in a finally block that puts PlayIndex back to -1, so the cursor is
            // rewound whether generation succeeds or fails.
            try
            {
                PlayIndex = -1;
                ProfileId = profileId;
                ProfileTypeId = profileTypeId;
                PlaylistGenerator gen = new PlaylistGenerator(channelIndex, RootDirectory);
                // generationMode is cast to the generator's mode enum; RetainPreviousState tries
                // to continue from the saved play state, and any other value builds a fresh
                // playlist.
                switch ((PlaylistGenerator.PlaylistGeneratorMode)generationMode)
                {
                    case PlaylistGenerator.PlaylistGeneratorMode.RetainPreviousState:
                        Items = gen.GenerateState(channelIndex, database, ProfileId, shuffle, ProfileTypeId, distinct, artistCollisionDepth, trackCollisionDepth, evenChristmas, playOrder, bpmDirection, playback, featuredArtist, featuredArtistMax, insertRatioAudio, mediaPath, playlistDuration, encryption, energyMap);
                        // An empty state-based result falls back to normal generation with the
                        // same arguments, and the fallback is logged at Error level.
                        if (Items.Count <= 0)
                        {
                            LogWriter.WriteLine(channelIndex, "LoadPlaylist() GenerateState returned no music, running normal mode.", LogMode.Error, SourceThread.Player);
                            Items = gen.Generate(channelIndex, database, ProfileId, shuffle, ProfileTypeId, distinct, artistCollisionDepth, trackCollisionDepth, evenChristmas, playOrder, bpmDirection, playback, featuredArtist, featuredArtistMax, insertRatioAudio, mediaPath, playlistDuration, encryption, energyMap);
                        }
                        break;
                    default:
                        Items = gen.Generate(channelIndex, database, ProfileId, shuffle, ProfileTypeId, distinct, artistCollisionDepth, trackCollisionDepth, evenChristmas, playOrder, bpmDirection, playback, featuredArtist, featuredArtistMax, insertRatioAudio, mediaPath, playlistDuration, encryption, energyMap);
                        break;
                }
                // The generator's DailyPlaylist is copied after generation, then the statistics
                // are recomputed on the new Items.
                DailyPlaylist = gen.DailyPlaylist;
                Statistics(channelIndex, energyMap);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "LoadPlaylist() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
            finally
            {
                //Rewind the playlist just in case an error occurs.
                PlayIndex = -1;
            }
        }

        /// <summary>
        /// Fills both Items and DownloadItems, using the trigger rules for the library query.
        /// </summary>
        public void LoadLibrary(int channelIndex, IDataSource database, ITriggers rules)
        {
            try
            {
                PlayIndex = -1;
                Items = database.LoadLibrary(rules);
                DownloadItems = database.LoadDownloads();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Load() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Only DownloadItems is replaced; Items is left as it was even though the cursor is
        /// rewound.
        /// </summary>
        public void LoadEventTracks(int channelIndex, IDataSource database)
        {
            try
            {
                PlayIndex = -1;
                DownloadItems = database.LoadEventTracks();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Load() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }


        /// <summary>
        /// Items is reset to an empty list first, so a failure leaves it empty or holding only the
        /// adverts added so far; TimeUtils.ValidToday decides from the seven weekday flags whether
        /// each advert may play today.
        /// </summary>
        public void LoadAdverts(int channelIndex, IDataSource database, ITriggers rules)
        {
            try
            {
                PlayIndex = -1;
                Items = new List<PlayItem>();
                List<PlayItem> tempList = database.LoadAdverts(rules);
                foreach (PlayItem item in tempList)
                {
                    if (TimeUtils.ValidToday(item.ValidMonday, item.ValidTuesday, item.ValidWednesday, item.ValidThursday, item.ValidFriday, item.ValidSaturday, item.ValidSunday))
                    {
                        Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "LoadAdverts() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Same weekday filter as LoadAdverts, applied to the timed adverts query.
        /// </summary>
        public void LoadTimedAdverts(int channelIndex, IDataSource database)
        {
            try
            {
                PlayIndex = -1;
                Items = new List<PlayItem>();
                List<PlayItem> tempList = database.LoadTimedAdverts();
                foreach (PlayItem item in tempList)
                {
                    if (TimeUtils.ValidToday(item.ValidMonday, item.ValidTuesday, item.ValidWednesday, item.ValidThursday, item.ValidFriday, item.ValidSaturday, item.ValidSunday))
                    {
                        Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "LoadAdverts() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }


        /// <summary>
        /// A profileId of 0 leaves an empty list without querying the database.
        /// </summary>
        public void LoadVisuals(int channelIndex, IDataSource database, ProfileType visualType, bool shuffle, int profileId, ITriggers rules, EnergyMapper energyMap)
        {
            try
            {
                Items = new List<PlayItem>();
                PlayIndex = -1;
                if (profileId == 0)
                {
                    return;
                }
                Items = database.LoadVisuals(visualType, profileId, rules);
                if (shuffle)
                {
                    // Shuffling with both collision depths and the ratio at zero means every item
                    // is accepted and no Christmas or audio pass runs, so the result is a plain
                    // random order.
                    Items = ShuffleArray(channelIndex, Items, 0, 0, false, 0);
                }
                Statistics(channelIndex, energyMap);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "LoadVisuals() " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }
        #endregion
    }
}
