/*
 * Keeps a local queue of jukebox requests and a list of user rejects for one channel, builds
 * playlist snapshots of what has played, is playing and will play, and exchanges them with the
 * Discover service on a background thread. CreateSnapshot assembles the snapshot from player state
 * in a fixed order: rejects, previous, now playing, queued requests, then upcoming playlist
 * tracks. SubmitSnapshot compares it with the last snapshot it accepted: if it differs, it sends
 * the whole snapshot; if not, it only polls for track requests. Each server answer is stored as
 * the last MusicZoneRequest and raised through MusicZoneRequestEvent. That stored answer sets how
 * many previous and next tracks the next snapshot may hold, so snapshots carry no tracks until one
 * submit has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrino.Shared.Common;
using Torrino.Shared.Discover;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Api;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player
{
    /// <summary>
    /// The Requests queue is guarded by _jukeboxPlaylistLock. The snapshot and last-request fields
    /// are written by the worker thread and read by callers without a lock.
    /// </summary>
    public class ZoneJukebox
    {
        /// <summary>
        /// Returned by PushSnapshotInSeconds until a MusicZoneRequest has been received.
        /// </summary>
        const int DefaultSnapshotTimeout = 60;

        /// <summary>
        /// After the constructor this always ends with Folders.DirSeperator. ClearRequests reuses
        /// it to create an empty Playlist.
        /// </summary>
        string _rootDirectory;
        /// <summary>
        /// Holds the latest worker thread. SubmitSnapshot aborts any earlier one before it starts a
        /// new one.
        /// </summary>
        Thread _requestThread;

        /// <summary>
        /// Taken by ClearRequests, RemoveRequest, ReorderRequest and NextPlay. C# locks are
        /// re-entrant, so the nested lock in RemoveRequest, called from ClearRequests, does not
        /// block.
        /// </summary>
        readonly object _jukeboxPlaylistLock = new object();

        private readonly DiscoverClient _serverConnection;

        /// <summary>
        /// The snapshot last accepted by SubmitSnapshot. It is both the baseline for
        /// IsSnapshotSameAsPrevious and the payload the submit thread sends. A failed worker sets
        /// it to null, so the next comparison fails and a full submit follows.
        /// </summary>
        MusicZonePlaylistSnapshot _zoneSnapshot;
        /// <summary>
        /// The last server answer; null until a submit returns a result. Its
        /// MaxNumberOfPreviousTracks, MaxNumberOfNextTracks and ZoneSnapshotPollInterval shape
        /// later snapshots.
        /// </summary>
        MusicZoneRequest _lastMusicRequest;
        /// <summary>
        /// Volatile because the worker thread writes it and the calling thread reads it. While it
        /// is true, SubmitSnapshot drops new snapshots instead of interrupting the running call.
        /// </summary>
        volatile bool _submitInProgress = false;
        /// <summary>
        /// Decides the interactivity level put into each snapshot by CreateSnapshot.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public int SnapshotTimer { get; set; } = 0;
        public Playlist Requests { get; private set; }
        /// <summary>
        /// Filled by RemoveRequest and sent as rejected tracks in the next snapshot that is built.
        /// AddRejects then empties it.
        /// </summary>
        public List<TrackRequest> Rejects { get; private set; } = new List<TrackRequest>();
        /// <summary>
        /// Counts the upcoming slots already filled by requests, so AddNext can stop at
        /// MaxNumberOfNextTracks.
        /// </summary>
        int _totalNext;
        /// <summary>
        /// Running offset in seconds from the start of the current track to the predicted start of
        /// the next entry. AddRequests and AddNext both advance it.
        /// </summary>
        int _durationAdditionInSeconds;
        int _channelId;

        /// <summary>
        /// Raised on the worker thread, so handlers run on that thread, not on the caller's.
        /// </summary>
        public event MusicZoneRequestEventHandler MusicZoneRequestEvent;

        /// <summary>
        /// Passes a null sender. The request is wrapped in JukeboxEventArgs.
        /// </summary>
        public void OnMusicZoneRequest(MusicZoneRequest request)
        {
            MusicZoneRequestEvent?.Invoke(null, new JukeboxEventArgs(request));
        }

        /// <summary>
        /// Throws if rootDirectory does not exist. Otherwise it stores the directory with a
        /// trailing separator and creates an empty request Playlist and a Discover client.
        /// </summary>
        public ZoneJukebox(
            string rootDirectory,
            int channelId,
            WebApiClientConnectionSettings settings)
        {
            if (!(System.IO.Directory.Exists(rootDirectory)))
            {
                throw new Exception("ZoneJukebox cannot be initialised as the root directory does not exist");
            }

            // Example: "root" becomes "root" plus Folders.DirSeperator, and a value that already
            // ends with it is left alone.
            if (!(rootDirectory.EndsWith(Folders.DirSeperator, StringComparison.Ordinal)))
            {
                rootDirectory += Folders.DirSeperator;
            }


            _rootDirectory = rootDirectory;
            _channelId = channelId;
            Requests = new Playlist(rootDirectory);
            
            // The client gets settings.Clone(), not the caller's settings instance.
            _serverConnection = new DiscoverClient(settings.Clone(), SourceThread.Discover);
        }

        /// <summary>
        /// Assigns a new list instead of clearing the old one, so a reference taken earlier still
        /// holds the old rejects.
        /// </summary>
        public void ClearRejects()
        {
            Rejects = new List<TrackRequest>();
        }

        /// <summary>
        /// Removes every request through RemoveRequest, so each becomes a user reject. Then it
        /// replaces Requests with a fresh Playlist in the finally block, even if the loop failed
        /// partway.
        /// </summary>
        public void ClearRequests()
        {
            lock (_jukeboxPlaylistLock)
            {
                try
                {
                    // Walks backwards so that earlier indexes stay valid as items are removed.
                    // With an empty queue the loop starts at -1 and does not run.
                    for (int i = Requests.Items.Count - 1; i != -1; i--)
                    {
                        // Passing null skips recomputing play times on each removal; the queue is
                        // replaced afterwards anyway.
                        RemoveRequest(i, null);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine("ClearRequests Error " + ex, LogMode.Error, SourceThread.Player);
                }
                finally
                {
                    Requests = new Playlist(_rootDirectory);
                }
            }
        }

        /// <summary>
        /// Records the item at index as a UserRejected TrackRequest, then removes it. If TrackId or
        /// Reference is not numeric, the conversion throws and the reject is only logged, but the
        /// item is still removed in finally.
        /// </summary>
        public void RemoveRequest(int index, PlayItem nowPlaying)
        {
            lock (_jukeboxPlaylistLock)
            {
                try
                {
                    PlayItem request = Requests.Items[index];
                    Rejects.Add(new TrackRequest(
                        Convert.ToInt32(request.TrackId),
                        Convert.ToInt32(request.Reference),
                        request.Artist,
                        request.Title,
                        request.Genre1,
                        request.DurationInSeconds,
                        request.Bpm.ToString(),
                        request.Era,
                        0,
                        String.Empty,
                        String.Empty,
                        0,
                        ApplicationSource.Unknown,
                        request.ChannelTrackRequestId,
                        TrackRejectionMessage.UserRejected,
                        0));
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine("RemoveRequest Error " + ex, LogMode.Error, SourceThread.Player);
                }
                finally
                {
                    // In finally, so the removal happens even when building the reject failed.
                    Requests.Remove(index);
                    // Play times are recomputed only when the caller supplies the current item.
                    if (nowPlaying != null)
                        Requests.ResetPlayTimeInSeconds(nowPlaying);
                }
            }
        }

        /// <summary>
        /// Moves a request by removing it, then inserting it. targetIndex therefore applies to the
        /// list after the removal. An index past the last item makes the call do nothing. Any other
        /// failure, such as a negative index, is logged and swallowed.
        /// </summary>
        public void ReorderRequest(int sourceIndex, int targetIndex, PlayItem nowPlaying)
        {
            lock (_jukeboxPlaylistLock)
            {
                try
                {
                    int maximumIndex = Requests.Count - 1;
                    if (sourceIndex > maximumIndex || targetIndex > maximumIndex)
                    {
                        return;
                    }
                    PlayItem trackToMove = Requests.Items[sourceIndex];
                    Requests.Remove(sourceIndex);
                    Requests.Insert(trackToMove, targetIndex);
                    Requests.ResetPlayTimeInSeconds(nowPlaying);

                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine("ReorderRequest Error " + ex, LogMode.Error, SourceThread.Player);
                }
            }

        }

        /// <summary>
        /// Takes the head of the request queue under the lock, or returns null when it is empty.
        /// </summary>
        public PlayItem NextPlay()
        {
            lock (_jukeboxPlaylistLock)
            {
                if (Requests.Count < 1)
                {
                    return null;
                }
                PlayItem item = Requests.Items[0];
                Requests.Remove(0);
                return item;
            }
        }

        public MusicZoneRequest LastRequest => _lastMusicRequest;

        /// <summary>
        /// Uses the server's ZoneSnapshotPollInterval once any request has been received, and
        /// DefaultSnapshotTimeout before that.
        /// </summary>
        public int PushSnapshotInSeconds
        {
            get
            {
                if (_lastMusicRequest == null)
                {
                    // Arbitary default
                    return DefaultSnapshotTimeout;
                }
                else
                {
                    return _lastMusicRequest.ZoneSnapshotPollInterval;
                }
            }
        }

        /// <summary>
        /// Sends or polls on a background thread and returns at once. Results arrive later through
        /// MusicZoneRequestEvent.
        /// </summary>
        public void SubmitSnapshot(
            MusicZonePlaylistSnapshot snapShot)
        {
            try
            {
                // A running worker is not interrupted. The new snapshot is dropped, and
                // _zoneSnapshot keeps the previous one.
                if (_submitInProgress)
                {
                    return;
                }

                // A snapshot with a zone id of 0 is ignored without any server call.
                if (snapShot.SnapshotMusicZone.ZoneId == 0)
                {
                    return;
                }

                // Any earlier worker thread is aborted and released before a new one takes its
                // place.
                if (_requestThread != null)
                {
                    _requestThread.Abort();
                    _requestThread = null;
                }

                // Must run before _zoneSnapshot is overwritten, because it compares against that
                // field.
                bool isSnapshotSameAsPrevious = IsSnapshotSameAsPrevious(snapShot);

                // Stored before the thread starts, because the worker reads this field rather than
                // taking the snapshot as an argument.
                _zoneSnapshot = snapShot;
                // Unchanged snapshot: only fetch track requests. Changed snapshot: send the whole
                // snapshot.
                if (isSnapshotSameAsPrevious)
                {
                    LogWriter.WriteLine("Discover Music, getting music requests.", LogMode.Verbose, SourceThread.Player);
                    _requestThread = new Thread(GetMusicZoneRequestThread);
                }
                else
                {
                    LogWriter.WriteLine("Discover Music, submitting snapshot.", LogMode.Verbose, SourceThread.Player);
                    _requestThread = new Thread(SubmitSnapshotThread);
                }
                _requestThread.Name = "Jukebox" + snapShot.SnapshotMusicZone.ZoneNo;
                _requestThread.Start();
                // Yields the rest of the time slice so the new thread can get scheduled.
                Thread.Sleep(0);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("PlayerJukebox Error Requesting Snapshot " + ex, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Returns null if anything throws. The snapshot's tracks may be empty, or null when
        /// CreatePlaylistSnapshot failed.
        /// </summary>
        public MusicZonePlaylistSnapshot CreateSnapshot(
            int channelIndex,
            int channelId,
            bool jukeboxSubmitPreviousOnChangeTrack,
            ZoneInteractivityLevel channelInteractivity,
            PlayItem playerCurrentMedia,
            Playlist playerMusicPlaylist,
            PlayHistory playerMusicHistory,
            ProfileOverrideType overrideProfile,
            string playlistLoaded,
            bool onTrackChanged
        )
        {
            try
            {
                MusicZonePlaylistSnapshot musicZonePlaylistSnapshot = new MusicZonePlaylistSnapshot();
                ZoneInteractivityLevel zoneInteractivityLevel = channelInteractivity;
                // The level sent depends only on Enabled: Unattended when it is on,
                // SuspendedByUserOnPlayer when it is off.
                zoneInteractivityLevel = Enabled ? ZoneInteractivityLevel.Unattended : ZoneInteractivityLevel.SuspendedByUserOnPlayer;
                Discover.ProfileType profileType = Discover.ProfileType.ProfiledMusic;
                // Override values not listed here keep the ProfiledMusic default.
                switch (overrideProfile)
                {
                    case ProfileOverrideType.Profile:
                        profileType = Discover.ProfileType.ProfiledMusic;
                        break;

                    case ProfileOverrideType.UserProfile:
                    case ProfileOverrideType.UserSelectedProfile:
                    case ProfileOverrideType.UserEvent:
                        profileType = Discover.ProfileType.SpecialEvent;
                        break;

                    case ProfileOverrideType.User:
                        profileType = Discover.ProfileType.UserPlaylist;
                        break;
                }

                // Only channelId, channelIndex and the interactivity level are filled in; the
                // other fields are zero or empty.
                musicZonePlaylistSnapshot.SnapshotMusicZone = new MusicZone(
                            0,
                            0,
                            channelId,
                            channelIndex,
                            String.Empty,
                            String.Empty,
                            zoneInteractivityLevel, 
                            0,
                            String.Empty,
                            0);

                // The playlist is identified by the player playlist's ProfileId and the loaded
                // name. It uses the same fixed date constant as the reject tracks. Both day and
                // month are 01, so either day/month order parses it the same way.
                musicZonePlaylistSnapshot.SnapshotPlaylist = new DiscoverPlaylist(
                            playerMusicPlaylist.ProfileId,
                            playlistLoaded, 
                            profileType, 
                            String.Empty, 
                            DateTime.Parse("01/01/1990 00:00:00"), 
                            false, 
                            false, 
                            ArtworkDisplayType.NotApplicable);

                musicZonePlaylistSnapshot.SnapshotTracks = CreatePlaylistSnapshot(
                    channelIndex,
                    jukeboxSubmitPreviousOnChangeTrack,
                    playerCurrentMedia,
                    playerMusicPlaylist,
                    playerMusicHistory,
                    zoneInteractivityLevel, 
                    onTrackChanged
                );
                return musicZonePlaylistSnapshot;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Error Creating Snapshot " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        /// <summary>
        /// Builds the track list in order: rejects, previous, now, requests, next. It returns an
        /// empty list before any server answer, because the limits come from LastRequest. It
        /// returns null if an unguarded step throws, such as reading DurationInSeconds from a null
        /// current item.
        /// </summary>
        List<DiscoverPlaylistTrack> CreatePlaylistSnapshot(
            int channelIndex,
            bool jukeboxSubmitPreviousOnChangeTrack,
            PlayItem playerCurrentMedia,
            Playlist playerMusicPlaylist,
            PlayHistory playerMusicHistory,
            ZoneInteractivityLevel interactionLevel, 
            bool onTrackChanged
            )
        {
            List<DiscoverPlaylistTrack> tracks = new List<DiscoverPlaylistTrack>();
            try
            {
                if (LastRequest == null)
                {
                    LogWriter.WriteLine(channelIndex, "Aborting CreatePlaylistSnapshot() PlayerJukebox.LastRequest == null", LogMode.Verbose, SourceThread.Player);
                    return new List<DiscoverPlaylistTrack>();
                }

                // AddRejects empties Rejects when it finishes, so a reject goes into only one
                // built snapshot, whether or not that snapshot is later sent.
                tracks.AddRange(AddRejects(channelIndex));

                tracks.AddRange(AddPrevious(channelIndex, jukeboxSubmitPreviousOnChangeTrack, playerCurrentMedia, playerMusicHistory, onTrackChanged));
                tracks.AddRange(AddNowPlaying(channelIndex, playerCurrentMedia));

                // Resetting here lets AddRequests and AddNext share one count and one time offset
                // for each snapshot.
                _totalNext = 0;
                // The first upcoming entry starts when the current track ends. Example: current
                // played at 10:00:00 for 200 s, so the first request is placed at 10:03:20; a 180
                // s request pushes the next entry to 10:06:20.
                _durationAdditionInSeconds = playerCurrentMedia.DurationInSeconds;

                tracks.AddRange(AddRequests(channelIndex, playerCurrentMedia, interactionLevel));
                tracks.AddRange(AddNext(channelIndex, playerCurrentMedia, playerMusicPlaylist));

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Error Creating Snapshot Playlist " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
            return tracks;
        }

        /// <summary>
        /// Turns each pending reject into a track marked Previous and Rejected, keeping its ids,
        /// duration, era, rating, genre and tempo. The finally block empties Rejects even on error.
        /// </summary>
        List<DiscoverPlaylistTrack> AddRejects(int channelIndex)
        {
            List<DiscoverPlaylistTrack> tracks = new List<DiscoverPlaylistTrack>();
            try
            {
                foreach (var reject in Rejects)
                {
                    LogWriter.WriteLine(channelIndex, "Adding Reject " + reject.Artist + " " + reject.Title, LogMode.Debug, SourceThread.Player);
                    tracks.Add(new DiscoverPlaylistTrack(
                        (Int64)reject.TrackId,
                        reject.Reference,
                        String.Empty,
                        String.Empty,
                        String.Empty,
                        reject.Duration,
                        String.Empty,
                        reject.Era,
                        reject.Rating,
                        String.Empty,
                        String.Empty,
                        reject.OrderIndex,
                        DateTime.Parse("01/01/1990 00:00:00"),
                        TrackPlaybackStatus.Previous,
                        TrackRequestStatus.Rejected,
                        reject.ChannelTrackRequestId,
                        reject.TrackRejectionMessageId,
                        0,
                        0,
                        reject.GenreId,
                        reject.TempoId,
                        null
                        ));

                }
                return tracks;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Error Creating Rejects " + ex, LogMode.Error, SourceThread.Player);
                return tracks;
            }
            finally
            {
                ClearRejects();
            }
        }

        /// <summary>
        /// Adds up to MaxNumberOfPreviousTracks from history, newest first.
        /// </summary>
        List<DiscoverPlaylistTrack> AddPrevious(
            int channelIndex,
            bool jukeboxSubmitPreviousOnChangeTrack, 
            PlayItem playerCurrentMedia, 
            PlayHistory playerMusicHistory,
            bool onTrackChanged)
        {
            List<DiscoverPlaylistTrack> tracks = new List<DiscoverPlaylistTrack>();
            try
            {
                // With jukeboxSubmitPreviousOnChangeTrack false, history is always included. With
                // it true, history is included only when onTrackChanged is set.
                bool includePreviousTracks = onTrackChanged || !jukeboxSubmitPreviousOnChangeTrack;
                if (!includePreviousTracks)
                {
                    return tracks;
                }
                // Skips the last history entry and walks back from the one before it. Example: 5
                // items with a limit of 3 gives indexes 3, 2, 1; 3 items with a limit of 5 gives
                // 1, 0, then stops when Count <= i + 1.
                for (int i = 0; i < LastRequest.MaxNumberOfPreviousTracks; i++)
                {
                    if (playerMusicHistory.Items.Count <= i + 1)
                    {
                        break;
                    }
                    PlayItem previousMediaItem = playerMusicHistory.Items[playerMusicHistory.Items.Count - 2 - i];
                    if (previousMediaItem == null)
                    {
                        continue;
                    }
                    // Skipped entries still use up a slot, because i advances. While the current
                    // item's genre is SILENCE, no previous tracks are added at all.
                    if (playerCurrentMedia.Genre1 == "SILENCE" || !int.TryParse(previousMediaItem.Reference, out _) || previousMediaItem.IsAdvert)
                    {
                        continue;
                    }
                    LogWriter.WriteLine(channelIndex, "Adding PreviousMediaItem " + previousMediaItem.Artist + " " + previousMediaItem.Title, LogMode.Verbose, SourceThread.Player);
                    tracks.Add(new DiscoverPlaylistTrack(
                        Convert.ToInt64(previousMediaItem.TrackId),
                        Convert.ToInt32(previousMediaItem.Reference),
                        String.Empty, String.Empty, String.Empty, Convert.ToInt32(previousMediaItem.DurationInSeconds), String.Empty, previousMediaItem.Era, 0, "", "", 0,
                        DateTime.SpecifyKind(previousMediaItem.DateTimePlayed, DateTimeKind.Utc),
                        TrackPlaybackStatus.Previous, previousMediaItem.TrackRequestStatusId,
                            previousMediaItem.ChannelTrackRequestId,
                        TrackRejectionMessage.NotApplicable,
                        0,
                        0,
                        0,
                        0,
                        null
                    ));
                }
                return tracks;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Error Creating Previous " + ex, LogMode.Error, SourceThread.Player);
                return tracks;
            }
        }

        /// <summary>
        /// Reports the current item as Now. An empty TrackId yields nothing. The finally block also
        /// empties Rejects.
        /// </summary>
        List<DiscoverPlaylistTrack> AddNowPlaying(int channelIndex, PlayItem playerCurrentMedia)
        {
            List<DiscoverPlaylistTrack> tracks = new List<DiscoverPlaylistTrack>();
            try
            {
                if (string.IsNullOrEmpty(playerCurrentMedia.TrackId))
                {
                    return tracks;
                }

                // A silence item's Reference is overwritten with "0" on the shared PlayItem, not
                // on a copy. For any other item the existing Reference has to parse as an int
                // before it is sent.
                if (playerCurrentMedia.Genre1 == "SILENCE")
                {
                    playerCurrentMedia.Reference = "0";
                }
                if (int.TryParse(playerCurrentMedia.Reference, out _))
                {
                    LogWriter.WriteLine(channelIndex, "Adding PlayerCurrentMedia " + playerCurrentMedia.Artist + " " + playerCurrentMedia.Title, LogMode.Debug, SourceThread.Player);
                    tracks.Add(new DiscoverPlaylistTrack(
                        Convert.ToInt64(playerCurrentMedia.TrackId),
                        Convert.ToInt32(playerCurrentMedia.Reference),
                        String.Empty, String.Empty, String.Empty, Convert.ToInt32(playerCurrentMedia.DurationInSeconds), String.Empty, playerCurrentMedia.Era, 0, "", "", 0,
                        DateTime.SpecifyKind(playerCurrentMedia.DateTimePlayed, DateTimeKind.Utc),
                        TrackPlaybackStatus.Now,
                        playerCurrentMedia.TrackRequestStatusId,
                        playerCurrentMedia.ChannelTrackRequestId,
                        TrackRejectionMessage.NotApplicable,
                        0,
                        0,
                        0,
                        0,
                        null
                    ));
                }
                return tracks;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Error Creating NowPlaying " + ex, LogMode.Error, SourceThread.Player);
                return tracks;
            }
            finally
            {
                ClearRejects();
            }
        }

        /// <summary>
        /// Adds the queued requests as Next tracks with predicted play times, advancing
        /// _durationAdditionInSeconds and _totalNext for each request visited.
        /// </summary>
        List<DiscoverPlaylistTrack> AddRequests(
            int channelIndex,
            PlayItem playerCurrentMedia,
            ZoneInteractivityLevel interactionLevel)
        {
            List<DiscoverPlaylistTrack> tracks = new List<DiscoverPlaylistTrack>();
            try
            {
                // When suspended, no requests are added and the counters stay unchanged, so
                // AddNext can fill every next slot from the playlist.
                if (interactionLevel == ZoneInteractivityLevel.SuspendedByUserOnPlayer)
                {
                    return tracks;
                }

                foreach (PlayItem request in Requests.Items)
                {
                    // While the current item is SILENCE, every request is skipped, and the
                    // duration and count updates below are skipped too.
                    if (playerCurrentMedia.Genre1 == "SILENCE")
                    {
                        continue;
                    }

                    // A request with a non-numeric Reference is not sent, but it still advances
                    // the time offset and the count below.
                    if (int.TryParse(request.Reference, out _))
                    {
                        LogWriter.WriteLine(channelIndex, "Adding PlaylistPlayItem " + request.Artist + " " + request.Title, LogMode.Verbose, SourceThread.Player);
                        tracks.Add(new DiscoverPlaylistTrack(
                            Convert.ToInt64(request.TrackId),
                            Convert.ToInt32(request.Reference), 
                            String.Empty, String.Empty, String.Empty, Convert.ToInt32(request.DurationInSeconds), String.Empty, request.Era, 0, String.Empty,
                            String.Empty, 0, 
                            DateTime.SpecifyKind(
                                playerCurrentMedia.DateTimePlayed.AddSeconds(_durationAdditionInSeconds),
                                DateTimeKind.Utc), 
                            TrackPlaybackStatus.Next, request.TrackRequestStatusId, request.ChannelTrackRequestId,
                            TrackRejectionMessage.NotApplicable,
                            0,
                            0,
                            0,
                            0,
                            null
                            ));
                    }
                    _durationAdditionInSeconds += request.DurationInSeconds;

                    _totalNext++;
                }
                return tracks;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Error Creating Requests " + ex, LogMode.Error, SourceThread.Player);
                return tracks;
            }
        }

        /// <summary>
        /// Fills the remaining next slots from the player playlist, starting just after PlayIndex.
        /// </summary>
        List<DiscoverPlaylistTrack> AddNext(
            int channelIndex, 
            PlayItem playerCurrentMedia, 
            Playlist playerMusicPlaylist)
        {
            List<DiscoverPlaylistTrack> tracks = new List<DiscoverPlaylistTrack>();
            try
            {
                const int howMuchOffNow = 1;

                // The window covers MaxNumberOfNextTracks positions after PlayIndex. Positions
                // past the end of the playlist, and disabled items, use up window positions
                // without being counted.
                for (var i = playerMusicPlaylist.PlayIndex + howMuchOffNow;
                    i < playerMusicPlaylist.PlayIndex + LastRequest.MaxNumberOfNextTracks + howMuchOffNow;
                    i++)
                {

                    // Queued requests already counted reduce what is taken here. Example: a limit
                    // of 5 with 2 requests lets at most 3 playlist tracks in.
                    if (_totalNext >= LastRequest.MaxNumberOfNextTracks)
                    {
                        break;
                    }

                    if (i >= playerMusicPlaylist.Items.Count)
                    {
                        continue;
                    }

                    PlayItem request = playerMusicPlaylist.Items[i];
                    if (!request.Enabled)
                    {
                        continue;
                    }
                    if (int.TryParse(request.Reference, out _))
                    {
                        LogWriter.WriteLine(channelIndex, "Adding RequestPlayItem " + request.Artist + " " + request.Title, LogMode.Debug, SourceThread.Player);
                        tracks.Add(new DiscoverPlaylistTrack(
                            Convert.ToInt64(request.TrackId),
                            Convert.ToInt32(request.Reference),
                            String.Empty, String.Empty, String.Empty, Convert.ToInt32(request.DurationInSeconds), String.Empty, request.Era, 0, 
                            String.Empty, String.Empty, 0, 
                            DateTime.SpecifyKind(
                                playerCurrentMedia.DateTimePlayed.AddSeconds(_durationAdditionInSeconds),
                                DateTimeKind.Utc), 
                            TrackPlaybackStatus.Next, TrackRequestStatus.Profiled, request.ChannelTrackRequestId,
                            TrackRejectionMessage.NotApplicable,
                            0,
                            0,
                            0,
                            0,
                            null
                            ));
                    }
                    _durationAdditionInSeconds += request.DurationInSeconds;
                    _totalNext++;
                }
                return tracks;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Error Creating Next " + ex, LogMode.Error, SourceThread.Player);
                return tracks;
            }
        }

        /// <summary>
        /// Returns true only when both snapshots and the last request are complete, and the zone,
        /// playlist and every track match field by field. Any missing part, an empty or unequal
        /// track count, or any exception gives false, which leads to a full submit.
        /// </summary>
        bool IsSnapshotSameAsPrevious(
            MusicZonePlaylistSnapshot snapShot)
        {
            try
            {
                if (snapShot == null || _zoneSnapshot == null || _lastMusicRequest == null)
                {
                    return false;
                }

                if ((snapShot.SnapshotMusicZone == null || snapShot.SnapshotPlaylist == null || snapShot.SnapshotTracks == null)
                    ||
                    (_zoneSnapshot.SnapshotMusicZone == null || _zoneSnapshot.SnapshotPlaylist == null || _zoneSnapshot.SnapshotTracks == null)
                    ||
                    (_lastMusicRequest.RequestMusicZone == null)
                    )
                {
                    return false;
                }
                // An empty snapshot never counts as unchanged, so it is always submitted.
                if (snapShot.SnapshotTracks.Count == 0 || _zoneSnapshot.SnapshotTracks.Count == 0 || snapShot.SnapshotTracks.Count != _zoneSnapshot.SnapshotTracks.Count)
                {
                    return false;
                }
                if (snapShot.SnapshotMusicZone.ZoneId != _zoneSnapshot.SnapshotMusicZone.ZoneId)
                {
                    return false;
                }
                if (snapShot.SnapshotMusicZone.ZoneInteractivityLevelId != _zoneSnapshot.SnapshotMusicZone.ZoneInteractivityLevelId)
                {
                    return false;
                }
                if (snapShot.SnapshotPlaylist.PlaylistId != _zoneSnapshot.SnapshotPlaylist.PlaylistId)
                {
                    return false;
                }
                if (snapShot.SnapshotPlaylist.PlaylistName != _zoneSnapshot.SnapshotPlaylist.PlaylistName)
                {
                    return false;
                }
                if (snapShot.SnapshotPlaylist.ProfileTypeId != _zoneSnapshot.SnapshotPlaylist.ProfileTypeId)
                {
                    return false;
                }

                // Every track is compared by index; any difference counts as a change and
                // triggers a submit instead of a poll.
                for (int i = 0; i < snapShot.SnapshotTracks.Count; i++)
                {
                    DiscoverPlaylistTrack track1 = snapShot.SnapshotTracks[i];
                    DiscoverPlaylistTrack track2 = _zoneSnapshot.SnapshotTracks[i];
                    if (track1 == null || track2 == null)
                    {
                        return false;
                    }
                    if (track1.TrackId != track2.TrackId)
                    {
                        return false;
                    }
                    if (track1.Reference != track2.Reference)
                    {
                        return false;
                    }
                    if (track1.Playtime != track2.Playtime)
                    {
                        return false;
                    }
                    if (track1.TrackPlaybackStatusId != track2.TrackPlaybackStatusId)
                    {
                        return false;
                    }
                    if (track1.TrackRequestStatusId != track2.TrackRequestStatusId)
                    {
                        return false;
                    }
                    if (track1.ChannelTrackRequestId != track2.ChannelTrackRequestId)
                    {
                        return false;
                    }
                    if (track1.TrackRejectionMessageId != track2.TrackRejectionMessageId)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The zone id is passed in the slot the other log calls use for the channel index.
                if (snapShot?.SnapshotMusicZone != null)
                    LogWriter.WriteLine(snapShot.SnapshotMusicZone.ZoneId, "Error Comparing Snapshot " + ex, LogMode.Error, SourceThread.Player);
                return false;
            }
        }

        // Threaded Processes
        private void SubmitSnapshotThread()
        {
            try
            {
                _submitInProgress = true;
                MusicZoneRequest request = this._serverConnection.SubmitMusiczonePlaylistSnapshot(_zoneSnapshot.SnapshotMusicZone.ZoneId, _zoneSnapshot);
                if (request == null)
                    return;
                _lastMusicRequest = request;
                OnMusicZoneRequest(request);
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                // Clearing the baseline makes the next SubmitSnapshot see a change and send the
                // whole snapshot again.
                _zoneSnapshot = null;
                LogWriter.WriteLine("PlayerJukebox Error Submitting Snapshot " + ex, LogMode.Error, SourceThread.Player);
            }
            finally
            {
                // Reset in finally, including after an abort, so later snapshots are not blocked.
                _submitInProgress = false;
            }
        }

        /// <summary>
        /// Fetches track requests for _channelId and wraps them in a new MusicZoneRequest. That
        /// request carries forward the zone, poll interval and track limits from the previous one.
        /// It is reached only after a comparison that required _lastMusicRequest to be set.
        /// </summary>
        private void GetMusicZoneRequestThread()
        {
            try
            {
                _submitInProgress = true;

                List<TrackRequest> tracks = this._serverConnection.GetMusiczoneTrackRequests(_channelId);

                MusicZoneRequest request = new MusicZoneRequest(
                    _lastMusicRequest.RequestMusicZone,
                    tracks,
                    _lastMusicRequest.ZoneSnapshotPollInterval,
                    ErrorCode.NotApplicable,
                    _lastMusicRequest.MaxNumberOfNextTracks,
                    _lastMusicRequest.MaxNumberOfPreviousTracks
                    );

                _lastMusicRequest = request;
                OnMusicZoneRequest(request);
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                // Forces the next snapshot to be submitted in full instead of polled.
                _zoneSnapshot = null;
                LogWriter.WriteLine("PlayerJukebox Error Getting Music Zone Request " + ex, LogMode.Error, SourceThread.Player);
            }
            finally
            {
                _submitInProgress = false;
            }
        }

        /// <summary>
        /// Signature for MusicZoneRequestEvent handlers; the args carry the received
        /// MusicZoneRequest.
        /// </summary>
        public delegate void MusicZoneRequestEventHandler(object sender, JukeboxEventArgs e);
    }
}
