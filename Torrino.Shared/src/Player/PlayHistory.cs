/*
 * Keeps a list of recently played items and decides whether a candidate breaks the artist or track
 * repeat limits. Add with dryrun true only checks and reports; with dryrun false or forceadd it
 * records the item and then trims the list through CleanHistory. Each Add appends one item and
 * each CleanHistory removes at most one oldest item, so the length stays within the largest of the
 * collision and retention limits once it has reached them.
 */
using Torrino.Shared.Discover;
using Torrino.Shared.Player;
using System;
using System.Collections.Generic;

namespace Torrino.Shared.Player
{
    public class PlayHistory
    {
        public List<PlayItem> Items { get; private set; } = new List<PlayItem>();

        /// <summary>
        /// Returns the last item only when two or more are held; with a single item it returns
        /// null.
        /// </summary>
        public PlayItem Previous
        {
            get
            {
                return Items.Count >= 2 ? Items[Items.Count - 1] : null;
            }
        }
        public void Clear()
        {
            Items = new List<PlayItem>();
        }
        /// <summary>
        /// Silence, adverts and a zero playlist count pass and are never recorded. Items with
        /// FromProfileId above 1 skip the checks when not a dry run. Each loop scans the newest
        /// limit - 1 entries: with 5 items and artistCollision 3, i runs 4 then 3. A match fails
        /// the call only in a dry run; otherwise failureReason is set but the item is still added.
        /// An exception returns true with its message as the reason.
        /// </summary>
        public bool Add(PlayItem itemToPlay, int trackCollision, int artistCollision, bool dryrun, bool forceadd, bool featuredArtist, int playlistCount, int previousRetension, out string failureReason)
        {
            try
            {
                failureReason = "";
                if (itemToPlay.Genre1 == "SILENCE")
                {
                    return true;
                }
                if (itemToPlay.IsAdvert)
                {
                    return true;
                }
                if (playlistCount <= 0)
                {
                    return true;
                }
                var okToPlay = (itemToPlay.FromProfileId > 1 && !dryrun) || (trackCollision == 0 && artistCollision == 0);
                if (!okToPlay)
                {
                    if (!featuredArtist)
                    {
                        if (playlistCount > artistCollision)
                        {
                            for (var i = Items.Count - 1; i > Items.Count - artistCollision; i--)
                            {
                                if (i < 0)
                                {
                                    break;
                                }
                                if (Items[i].Artist.ToUpper() == itemToPlay.Artist.ToUpper())
                                {
                                    failureReason = "Track Failed to Play due to Artist Collision";
                                    if (dryrun)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    if (playlistCount > trackCollision)
                    {
                        for (var i = Items.Count - 1; i > Items.Count - trackCollision; i--)
                        {
                            if (i < 0)
                            {
                                break;
                            }
                            if (Items[i].FileName.ToUpper() == itemToPlay.FileName.ToUpper())
                            {
                                failureReason = "Track Failed to Play due to Track Collision";
                                if (dryrun)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                // Uses non-short-circuit OR: the item is recorded when not a dry run or when
                // forced, with the play time stamped and a retrieved request marked successful.
                if (dryrun == false | forceadd)
                {
                    itemToPlay.DateTimePlayed = DateTime.Now;
                    if (itemToPlay.TrackRequestStatusId == TrackRequestStatus.RequestRetrieved)
                    {
                        itemToPlay.TrackRequestStatusId = TrackRequestStatus.RequestSuccessful;
                    }
                    Items.Add(itemToPlay);
                    CleanHistory(artistCollision, trackCollision, previousRetension);
                }
                return true;
            }
            catch (Exception exp)
            {
                failureReason = exp.Message;
                return true;
            }
        }

        /// <summary>
        /// The limit is the largest of the three arguments, e.g. 3, 5 and 10 keep up to 10 items;
        /// only the oldest item is dropped per call.
        /// </summary>
        private void CleanHistory(int artistCollision, int trackCollision, int previousRetension)
        {
            try
            {
                var maxHistory = artistCollision >= trackCollision ? artistCollision : trackCollision;
                if (previousRetension >= maxHistory)
                {
                    maxHistory = previousRetension;
                }
                if (Items.Count <= maxHistory)
                {
                    return;
                }
                if (Items.Count >= 1)
                {
                    Items.RemoveAt(0);
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
            }
        }
    }
}
