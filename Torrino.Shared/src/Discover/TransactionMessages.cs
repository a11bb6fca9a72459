/*
 * Queues pending server work as a first-in-first-out list of untyped objects, mainly
 * DownloadTransaction and TrackTransaction items. Producers call Add to append, optionally
 * rejecting duplicates by download source or track id. A consumer calls Next to take the head
 * item, and Clear drops everything except brand downloads. Add, Next and Clear share one lock, and
 * each catches exceptions and writes their message to the console.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Discover
{
    /// <summary>
    /// A download request from Source to Desination; Source is the key that Add(d, true) uses to
    /// detect duplicates.
    /// </summary>
    public class DownloadTransaction
    {
        public DownloadTransaction(string source, string destination, DataTransationMode transactionMode)
        {
            Source = source;
            Desination = destination;
            TransactionMode = transactionMode;
        }

        public string Source { get; set; }

        public string Desination { get; set; }

        public DataTransationMode TransactionMode { get; set; }
    }

    public class ServerTransaction
    {

        /// <summary>
        /// Guards the list for Add, Clear and Next.
        /// </summary>
        private readonly object _transactionLock = new object();
        private readonly List<object> _transactionObject = new List<object>();

        public int Count
        {
            get
            {
                lock (_transactionObject)
                {
                    return _transactionObject.Count;
                }
            }
        }

        /// <summary>
        /// Skips d only when the list already holds an item equal to it. These classes do not
        /// override Equals, so two separate objects with the same data are both queued.
        /// </summary>
        public void Add(object d)
        {
            lock (_transactionLock)
            {
                try
                {
                    if (!_transactionObject.Contains(d))
                    {
                        _transactionObject.Add(d);
                    }
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// return false if the message is already in the transaction queue.
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public bool Add(object d, bool checkExists)
        {
            lock (_transactionLock)
            {
                try
                {
                    // Duplicates are matched by Source for downloads and by TrackId for track
                    // items, not by reference. For example, with a download from "a" queued,
                    // adding another download from "a" returns false and queues nothing. Queued
                    // items of other types never block an add.
                    if (checkExists)
                    {
                        foreach (var t in _transactionObject)
                        {
                            switch (t)
                            {
                                case DownloadTransaction _:
                                    if (((DownloadTransaction)t).Source == (d as DownloadTransaction)?.Source)
                                        return false;
                                    break;
                                case TrackTransaction _:
                                    if (((TrackTransaction)t).TrackId == (d as TrackTransaction)?.TrackId)
                                        return false;
                                    break;
                            }
                        }
                    }
                    // With checkExists false, d is appended even if a matching item is already
                    // queued.
                    _transactionObject.Add(d);
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// Surviving GetBrand downloads keep their relative order, so Next returns them first.
        /// </summary>
        public void Clear()
        {
            lock (_transactionLock)
            {
                try
                {
                    if (_transactionObject.Count <= 0) return;
                    // Walks backwards so RemoveAt keeps lower indexes valid, down to the head item.
                    for (var i = _transactionObject.Count - 1; i >= 0; i--)
                    {
                        // Keeps only DownloadTransaction items in GetBrand mode; all others are removed.
                        if (!(_transactionObject[i] is DownloadTransaction dt && dt.TransactionMode == DataTransationMode.GetBrand))
                            _transactionObject.RemoveAt(i);
                    }
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Removes and returns the head item, which gives FIFO order together with Add's appends.
        /// Returns null when the queue is empty, so callers must test for null and cast the result
        /// by type.
        /// </summary>
        public object Next()
        {
            lock (_transactionLock)
            {
                try
                {
                    if (_transactionObject.Count >= 1)
                    {
                        object n = _transactionObject[0];
                        _transactionObject.RemoveAt(0);
                        return n;
                    }
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// A track action for a zone and a user; TrackId is the duplicate key used by Add(d, true).
    /// </summary>
    public class TrackTransaction
    {

        /// <summary>
        /// This rating constructor leaves SourceId at its enum zero value, and the source
        /// constructor below leaves Rating at 0.
        /// </summary>
        public TrackTransaction(int jukeboxzoneid, int jukeboxuserid, long trackid, int rating)
        {
            JukeboxZoneId = jukeboxzoneid;
            JukeboxUserId = jukeboxuserid;
            TrackId = trackid;
            Rating = rating;
        }

        public TrackTransaction(int jukeboxzoneid, int jukeboxuserid, long trackid, ApplicationSource source)
        {
            JukeboxZoneId = jukeboxzoneid;
            JukeboxUserId = jukeboxuserid;
            TrackId = trackid;
            SourceId = source;
        }

        public int JukeboxZoneId { get; set; }

        public int JukeboxUserId { get; set; }

        public long TrackId { get; set; }

        public int Rating { get; set; }

        public ApplicationSource SourceId { get; set; }

    }
}
