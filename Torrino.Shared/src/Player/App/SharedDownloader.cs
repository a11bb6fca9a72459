/*
 * Keeps the local media folder in step with the channels' playlists on a background worker thread.
 * Start chooses between two worker loops by Settings.DownloadOperatingMode. In store mode,
 * DownloadProcessStore builds the full wanted list per pass, downloads channel by channel, reports
 * distribution status to the server, then idles until a restart is flagged. In cache mode,
 * DownloadProcessStream repeatedly fetches a short window of upcoming tracks. Both loops share
 * MasterDownloads, PriorityDownloads, the counters and the RestartDownloader flag with Restart and
 * RequestRestart, which other threads call. Both report through LogMessage and UpdateUi to
 * DownloaderChangedEvent, which stays silent until CurrentTransfer has been created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torrino.Shared.Common;
using Torrino.Shared.Configuration;
using Torrino.Shared.Device;
using Torrino.Shared.Downloader;
using Torrino.Shared.Drawing;
using Torrino.Shared.Encryption;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.App;
using Torrino.Shared.Web.Api;

namespace Torrino.Shared.Player.App
{
    /// <summary>
    /// One instance runs at most one worker thread at a time, held in DownloadInternetThread; Start
    /// replaces it and Stop or Dispose aborts it.
    /// </summary>
    public class SharedDownloader : IServiceObject, IDisposable
    {
        public delegate void DownloaderChanged(object sender, DownloaderEventArgs e);

        public event DownloaderChanged DownloaderChangedEvent;

        /// <summary>
        /// Every event in this class is raised with a null sender, so handlers must take everything
        /// they need from the event arguments.
        /// </summary>
        public void OnDownloaderChanged(DownloaderEventArgs e)
        {
            DownloaderChangedEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Re-sends a snapshot of the current state to subscribers; CurrentState reads
        /// CurrentTransfer.Speed, so this needs a worker to have created CurrentTransfer first.
        /// </summary>
        public void Refresh()
        {
            DownloaderChangedEvent?.Invoke(null, CurrentState);
        }

        public delegate void DownloaderSettingsChanged(object sender, DownloaderConfigurationEventArgs e);

        public event DownloaderSettingsChanged DownloaderSettingsChangedEvent;

        /// <summary>
        /// Raised only when called from outside; nothing in this class invokes it.
        /// </summary>
        public void OnDownloaderSettingsChanged(DownloaderConfigurationEventArgs e)
        {
            DownloaderSettingsChangedEvent?.Invoke(null, e);
        }

        public delegate void DownloaderLogChanged(object sender, DownloaderEventArgs e);

        public event DownloaderLogChanged DownloaderLogChangedEvent;

        /// <summary>
        /// Raised only by external callers; the downloader's own log lines go through
        /// DownloaderChangedEvent via UpdateUi instead.
        /// </summary>
        public void OnDownloaderLogChanged(DownloaderEventArgs e)
        {
            DownloaderLogChangedEvent?.Invoke(null, e);
        }

        public delegate void MusicImageDownloaded(object sender, EventArgs e);

        public event MusicImageDownloaded MusicImageDownloadedEvent;

        /// <summary>
        /// Fired by DownloadArtwork each time a style or album image is fetched.
        /// </summary>
        public void OnMusicImageDownloaded(EventArgs e)
        {
            MusicImageDownloadedEvent?.Invoke(null, e);
        }

        public delegate void EventImageDownloaded(object sender, EventArgs e);

        public event EventImageDownloaded EventImageDownloadedEvent;

        /// <summary>
        /// Fired by DownloadEventArtwork after an event image is saved into the channel's playlist
        /// folder.
        /// </summary>
        public void OnEventImageDownloaded(EventArgs e)
        {
            EventImageDownloadedEvent?.Invoke(null, e);
        }

        public delegate void BrandImageDownloaded(object sender, EventArgs e);

        public event BrandImageDownloaded BrandImageDownloadedEvent;

        /// <summary>
        /// Fired by DownloadSkinArtwork after a branding file is fetched into the media folder.
        /// </summary>
        public void OnBrandImageDownloaded(EventArgs e)
        {
            BrandImageDownloadedEvent?.Invoke(null, e);
        }

        // ReSharper disable once InconsistentNaming
        public const int SilenceStyleId = 112;


        // ReSharper disable InconsistentNaming
        public string LastMessage { get; set; }
        /// <summary>
        /// Replaced at the start of every worker pass by DownloadPlayer.DownloaderSettings, so
        /// values read later in a pass come from that object.
        /// </summary>
        protected DownloadConfiguration Settings;
        // ReSharper restore InconsistentNaming
        public DownloadClient FileProgress => CurrentTransfer;
        /// <summary>
        /// Passed to DownloadHelper.ConvertTrackInfoToPreview as the limit on event downloads when
        /// Settings.DynamicDownloads is on.
        /// </summary>
        public int DynamicDownloadTrackCache { get; set; } = 10;
        /// <summary>
        /// In CheckDeleteFiles with dynamic downloads on, deletion is skipped while
        /// DiskUsageMonitor.Value is below this; for example, usage 80 keeps every file, usage 96
        /// lets the cleanup run.
        /// </summary>
        public int DiskLimitPercent = 95;

        /// <summary>
        /// Measured in InitDownloader; CheckDiskSpace and VerifyUpdateSize later read its
        /// TotalSpace, FreeSpace and Status without measuring again.
        /// </summary>
        protected DiskUsage DiskUsageMonitor = new DiskUsage();

        /// <summary>
        /// Summed from TrackInfo.Length in AppendDownloadsRemaining, reduced after each successful
        /// download in DownloadTrackList and clamped at zero.
        /// </summary>
        private long _downloadBytesRemaining;
        /// <summary>
        /// Set to MasterDownloads.Count minus TotalDownloaded after each calculation, then
        /// decremented per successful download and clamped at zero.
        /// </summary>
        private int _downloadFilesRemaining;

        protected Thread DownloadInternetThread;


        /// <summary>
        /// Recomputed only in DownloadTrackList, from bytes remaining divided by the transfer speed
        /// in bytes per second.
        /// </summary>
        private int _estimatedTimeRemainingInSeconds;
        protected PlayerClient WebService;

        /// <summary>
        /// Percentage of the current track list processed, from 0 to 100; it starts at 100 and is
        /// set back to 100 when a store pass completes.
        /// </summary>
        public int Progress { get; protected set; } = 100;

        /// <summary>
        /// Only keeps the settings; no thread or web client exists until Start runs.
        /// </summary>
        public SharedDownloader(DownloadConfiguration settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// The full set of files wanted on disk. It is rebuilt by CheckDownloadsRemaining, appended
        /// to by the stream loop and used by CheckDeleteFiles as the list of files to keep.
        /// </summary>
        public List<TrackInfo> MasterDownloads = new List<TrackInfo>();
        /// <summary>
        /// Files missing from disk with no legacy copy to move. Store mode without dynamic
        /// downloads fetches these before walking MasterDownloads.
        /// </summary>
        protected List<TrackInfo> PriorityDownloads = new List<TrackInfo>();


        /// <summary>
        /// Standard dispose pattern: managed cleanup runs through Dispose(true), and the finalizer
        /// call is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Set by Restart and RequestRestart on caller threads and polled by the worker: in the
        /// store loop's idle wait, and in DownloadTrackList and CheckDiskSpace when restarts are
        /// allowed.
        /// </summary>
        protected bool RestartDownloader = true;

        public DownloadDaemonStatus DaemonStatus { get; protected set; }

        /// <summary>
        /// The sixth argument here is TotalDownloaded, whereas UpdateUi passes
        /// MasterDownloads.Count in that position.
        /// </summary>
        public DownloaderEventArgs CurrentState => new DownloaderEventArgs(LastMessage, Progress, DaemonStatus, _downloadFilesRemaining, _estimatedTimeRemainingInSeconds, TotalDownloaded, _downloadBytesRemaining, CurrentTransfer.Speed, DiskManager.Value);

        public DiskUsage DiskManager => DiskUsageMonitor;
        public int TotalDownloaded { get; protected set; }
        public DownloadClient CurrentTransfer { get; protected set; }
        /// <summary>
        /// While downloading, returns Progress with 0 mapped to 1, so 0 becomes 1 and 45 stays 45.
        /// In any other state it returns the enum's numeric value.
        /// </summary>
        public int StatusId
        {
            get
            {
                // ReSharper disable once RedundantJumpStatement
                switch (DaemonStatus)
                {
                    case DownloadDaemonStatus.Downloading:
                        if (Progress == 0)
                        {
                            return 1;
                        }
                        return Progress;
                }
                return (int)DaemonStatus;
            }
        }

        /// <summary>
        /// Only the disposing path does any work; there is no unmanaged state to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            // Stop aborts the worker before the clients are dropped, so the thread is not left
            // using a cleared CurrentTransfer.
            Stop();
            CurrentTransfer = null;
            WebService = null;
        }
        /// <summary>
        /// Starts or restarts the worker. It sets status Waiting, defaults the disk path, aborts
        /// any previous thread, waits a second, then starts the thread for the configured mode.
        /// Failures are only logged.
        /// </summary>
        public virtual void Start()
        {
            try
            {
                DaemonStatus = DownloadDaemonStatus.Waiting;

                // With no disk path configured, disk usage is measured on the volume holding the
                // application.
                if (string.IsNullOrEmpty(Settings.DiskSpaceManagement))
                {
                    Settings.DiskSpaceManagement = DownloadPlayer.GeneralSettings.ApplicationPath;
                    LogMessage("Disk space management set to application path: " + DownloadPlayer.GeneralSettings.ApplicationPath, LogMode.Information, SourceThread.Downloader);
                }
                if (DownloadInternetThread != null)
                {
                    // The old worker catches ThreadAbortException and returns; the one-second
                    // sleep gives it time to unwind before the replacement starts.
                    DownloadInternetThread.Abort();
                    Thread.Sleep(1000);
                }
                // The value 1 selects the stream (cache) loop; every other value selects the store
                // loop.
                if (Settings.DownloadOperatingMode == 1)
                {
                    LogMessage("Starting in cache mode.", LogMode.Information, SourceThread.Downloader);
                    // Below-normal priority keeps downloading from competing with playback threads
                    // in the scheduler.
                    DownloadInternetThread = new Thread(DownloadProcessStream) { Name = "DownloadStream", Priority = ThreadPriority.BelowNormal };
                }
                else
                {
                    LogMessage("Starting in store mode.", LogMode.Information, SourceThread.Downloader);
                    DownloadInternetThread = new Thread(DownloadProcessStore) { Name = "DownloadStore", Priority = ThreadPriority.BelowNormal };
                }
                DownloadInternetThread.Start();

                // Yields the rest of this time slice so the new thread can begin running.
                Thread.Sleep(0);
            }
            catch (Exception ex)
            {
                LogMessage("Start " + ex.Message, LogMode.Error, SourceThread.Downloader);
            }
        }
        /// <summary>
        /// After this, UpdateUi sends nothing because CurrentTransfer is null, and
        /// UpdateDistributionStatus fails (logged) because WebService is null, until a worker
        /// recreates them.
        /// </summary>
        public virtual void Stop()
        {
            try
            {
                LogMessage("Stop",
                    LogMode.Information, SourceThread.Downloader);
                if (DownloadInternetThread != null)
                {
                    DownloadInternetThread.Abort();
                    DownloadInternetThread = null;
                }
                WebService = null;
                CurrentTransfer = null;
            }
            catch (Exception ex)
            {
                LogMessage("Stop " + ex.Message, LogMode.Error, SourceThread.Downloader);
            }
        }

        /// <summary>
        /// Called once at the start of either worker. It builds the web clients, counts existing
        /// downloads, clears old download leftovers and takes the first disk measurement. Restart
        /// exceptions are swallowed here without logging.
        /// </summary>
        protected void InitDownloader()
        {
            try
            {
                // Each client gets its own Settings.Clone() result rather than the shared Settings
                // reference.
                WebService = new PlayerClient(Settings.Clone(), SourceThread.Downloader);
                CurrentTransfer = new DownloadClient(Settings.Clone(), DownloadPlayer.GeneralSettings.LicenceKey, SourceThread.Downloader);
                // GetDownloadCount counts only files one level below the media root.
                TotalDownloaded = GetDownloadCount(DownloadPlayer.GeneralSettings.MediaPath);
                FileSystem.CleanUpDirectories(DownloadPlayer.GeneralSettings.DownloadPath, -3);
                FileSystem.CleanUpFiles(DownloadPlayer.GeneralSettings.DownloadPath, -3);
                // Takes the disk measurement that CheckDiskSpace, VerifyUpdateSize and the event
                // snapshots rely on for the rest of the worker's life.
                DiskUsageMonitor.GetDiskUsage(Settings.DiskSpaceManagement, Settings.DiskSpaceWarning, Settings.DiskSpaceThreshold);
                LogWriter.WriteLine("Disk total " + DiskUsageMonitor.TotalSpace + " used " + DiskUsageMonitor.UsedSpace + " (" + DiskUsageMonitor.Value + "%)", LogMode.Information, SourceThread.Downloader);
            }
            catch (RestartDownloaderException)
            {

            }
            catch (RestartNextRoundException)
            {

            }
            catch (Exception ex)
            {
                LogMessage("Downloader failed to initialise web services " + ex, LogMode.Error, SourceThread.Downloader);
            }
        }

        /// <summary>
        /// Store-mode worker. Each pass refreshes settings and clients, waits for channels, builds
        /// the wanted lists, deletes unlisted files, waits for the allowed time window, downloads
        /// channel by channel, reports completion, then idles until RestartDownloader is set or
        /// shutdown begins.
        /// </summary>
        private void DownloadProcessStore()
        {
            try
            {
                InitDownloader();
                // Failures in the startup block are only logged; the loop below still runs and
                // recreates the clients itself.
                DelayDownloads(10);
            }
            catch (Exception ex)
            {
                LogMessage("InitDownloader " + ex.Message, LogMode.Warning, SourceThread.Downloader);
            }

            while (!DownloadPlayer.ModeShutdownApp)
            {
                try
                {
                    // Each pass picks up the current downloader settings and rebuilds both clients
                    // from them.
                    Settings = DownloadPlayer.DownloaderSettings;
                    WebService = new PlayerClient(Settings.Clone(), SourceThread.Downloader);
                    CurrentTransfer = new DownloadClient(Settings.Clone(), DownloadPlayer.GeneralSettings.LicenceKey, SourceThread.Downloader);

                    // Returns false as soon as any channel is still missing or initialising; the
                    // pass then waits ten seconds and starts over.
                    if (!CheckChannelsInitialised())
                    {
                        DelayDownloads(10);
                        continue;
                    }
                    // Cleared before the lists are built, so only restart requests arriving after
                    // this point interrupt the pass.
                    RestartDownloader = false;
                    // All four categories are included here: adverts, music, visuals and skins.
                    if (!CheckDownloadsRemaining(true, true, true, true))
                    {
                        LogMessage("Downloader unable to calculate files remaining.", LogMode.Information, SourceThread.Downloader);
                        DelayDownloads(30);
                        continue;
                    }

                    // Runs before any download, so files no longer listed are removed and
                    // encryption state is converted first.
                    CheckDeleteFiles();
                    // GetUpperBound(0) is Length minus 1, so the test below is true when the media
                    // root holds no files (-1) or one file (0); with two files the value is 1 and
                    // the disk check is skipped.
                    var numberOfFiles = Directory.GetFiles(DownloadPlayer.GeneralSettings.MediaPath).GetUpperBound(0);
                    if (numberOfFiles <= 0)
                    {
                        if (!CheckDiskSpace(false))
                        {
                            LogMessage("Downloader disk space problem.", LogMode.Warning, SourceThread.Downloader);
                            DelayDownloads(60);
                            continue;
                        }
                    }

                    // Blocks with status Pause, rechecking every 60 seconds. Settings is not
                    // refreshed inside this wait, so the days and hours tested are the ones read
                    // at the top of the pass.
                    while (!DownloadHelper.DownloadTimeReady(Settings.AllowedDownloadDays, Settings.AllowedDownloadHours))
                    {
                        DaemonStatus = DownloadDaemonStatus.Pause;
                        LogMessage("Downloader time not ready, next check in 60 seconds. Days Allowed [ " + Settings.AllowedDownloadDays + " ] Hours Allowed [ " + Settings.AllowedDownloadHours + " ]", LogMode.Information, SourceThread.Downloader);
                        DelayDownloads(60);
                    }
                    DaemonStatus = DownloadDaemonStatus.Downloading;
                    // Download priority

                    int[] downloadOrder = DownloadOrder(Settings.DownloadPriority);

                    foreach (var i in downloadOrder)
                    {
                        // Indices past the end of the channel list are skipped rather than failing
                        // the pass.
                        if (i >= DownloadPlayer.Channels.Count)
                        {
                            continue;
                        }
                        if (DownloadPlayer.Channels[i] == null)
                        {
                            continue;
                        }
                        var zc = DownloadPlayer.Channels[i].Settings;
                        LogMessage("Download Playlists for zone: " + i + " " + zc.ZoneName, LogMode.Information, SourceThread.Downloader);
                        // Reports Caching to the server; UpdateDistributionStatus sends nothing
                        // for project id 0 or for a project already recorded as completed.
                        UpdateDistributionStatus(i, zc.LastDistributionProjectId, DistributionProjectStatus.Caching, "Processing Update " + zc.LastUpdated.ToShortDateString());
                        if (DownloadPlayer.Channels[i].Events != null)
                        {
                            DownloadEventArtwork(i, DownloadPlayer.Channels[i].Events.Items, Settings.DownloadArtwork);
                        }
                        DownloadSkinArtwork(DownloadPlayer.Channels[i].Branding);

                        // Per channel the order is distinct adverts, adverts, then visuals when
                        // the zone has video, and the playlist last.
                        if (DownloadPlayer.Channels[i].DistinctAdverts.Items != null)
                        {
                            // Advert and visual lists pass allowRestarts false, so a restart
                            // request cannot cut them short; only the playlist call below can be
                            // interrupted.
                            DownloadTrackList(i, zc.LastDistributionProjectId, DownloadHelper.ConvertPlayItemToTrackInfo(DownloadPlayer.Channels[i].DistinctAdverts.Items), false);
                        }
                        if (DownloadPlayer.Channels[i].Adverts != null)
                        {
                            DownloadTrackList(i, zc.LastDistributionProjectId, DownloadHelper.ConvertPlayItemToTrackInfo(DownloadPlayer.Channels[i].Adverts), false);
                        }
                        if (zc.HasVideo)
                        {
                            if (DownloadPlayer.Channels[i].PrimaryVisuals != null)
                            {
                                DownloadTrackList(i, zc.LastDistributionProjectId, DownloadHelper.ConvertPlayItemToTrackInfo(DownloadPlayer.Channels[i].PrimaryVisuals), false);
                            }
                            if (DownloadPlayer.Channels[i].SecondaryVisuals != null)
                            {
                                DownloadTrackList(i, zc.LastDistributionProjectId, DownloadHelper.ConvertPlayItemToTrackInfo(DownloadPlayer.Channels[i].SecondaryVisuals), false);
                            }
                        }
                        if (DownloadPlayer.Channels[i].PlayListItems != null)
                        {
                            // A quota or capacity failure in DownloadTrackList throws
                            // DownloadExceededQuotaException. The general catch at the bottom logs
                            // it and a new pass begins.
                            DownloadTrackList(i, zc.LastDistributionProjectId, DownloadHelper.ConvertPlayItemToTrackInfo(DownloadPlayer.Channels[i].PlayListItems), true);
                        }
                    }



                    // Process Primary downloads
                    for (int t = 1; t < DownloadPlayer.Channels.Count; t++)
                    {
                        // MasterDownloads and PriorityDownloads span all channels, yet they are
                        // passed once per channel here. With three channels, each list is walked
                        // three times, with only the channel index and project id changing.
                        var zc = DownloadPlayer.Channels[t].Settings;

                        // Missing files from PriorityDownloads go first. The full master list
                        // follows and mostly re-checks files already present, because
                        // DownloadAsset fetches only when the stored file is absent.
                        if (!Settings.DynamicDownloads)
                        {
                            DownloadTrackList(t, zc.LastDistributionProjectId, PriorityDownloads, true);
                            LogMessage("Checking All Files " + MasterDownloads.Count + " to check.", LogMode.Information, SourceThread.Downloader);
                            DownloadTrackList(t, zc.LastDistributionProjectId, MasterDownloads, true);
                        }
                        else
                        {
                            // With dynamic downloads, only the channel's event downloads are
                            // fetched, limited to DynamicDownloadTrackCache items.
                            if (DownloadPlayer.Channels[t].EventDownloads != null)
                            {
                                DownloadTrackList(t, zc.LastDistributionProjectId, DownloadHelper.ConvertTrackInfoToPreview(DownloadPlayer.Channels[t].EventDownloads, DynamicDownloadTrackCache), true);
                            }
                        }
                    }
                    // Reports Completed for every channel. UpdateDistributionStatus turns it into
                    // Warning when any file in the channel's Downloads list is still missing.
                    for (int t = 1; t < DownloadPlayer.Channels.Count; t++)
                    {
                        var zc = DownloadPlayer.Channels[t].Settings;
                        Progress = 100;
                        RestartDownloader = false;
                        string message = "Update Complete ZoneIndex: " + t + " " + zc.LastUpdated.ToShortDateString();
                        UpdateDistributionStatus(t, zc.LastDistributionProjectId, DistributionProjectStatus.Completed, message);
                        LogMessage(message, LogMode.Information, SourceThread.Downloader);
                    }
                    TotalDownloaded = GetDownloadCount(DownloadPlayer.GeneralSettings.MediaPath);
                    LogMessage("Total downloads " + TotalDownloaded, LogMode.Information, SourceThread.Downloader);
                    // Runs only when the count of files in media sub-folders equals the master
                    // list size. Loose audio and video in the media root are then treated as
                    // superseded and removed.
                    if (TotalDownloaded == MasterDownloads.Count)
                    {
                        LogMessage("Downloads complete, cleaning media root folder.", LogMode.Information, SourceThread.Downloader);
                        CheckCleanMediaRoot();
                    }
                    LogMessage("Cleaning downloads folder.", LogMode.Information, SourceThread.Downloader);
                    FileSystem.CleanUpDirectories(DownloadPlayer.GeneralSettings.DownloadPath, -3);
                    // Announces completion directly with zero files, time and bytes remaining,
                    // whatever the counters hold.
                    OnDownloaderChanged(new DownloaderEventArgs("Downloads Complete.", 100, DownloadDaemonStatus.Complete, 0, 0, TotalDownloaded, 0, "", DiskManager.Value));
                    LogMessage("Downloads Complete.", LogMode.Information, SourceThread.Downloader);
                    // Keeps the last announced status so the idle loop raises an event only when
                    // the status changes between Complete and Pause.
                    var first = DaemonStatus;
                    // Idle wait between passes. Once a second it throws on a pending restart;
                    // otherwise it flips between Complete and Pause with the time window. A new
                    // pass starts only after a restart request.
                    while (!DownloadPlayer.ModeShutdownApp)
                    {
                        if (RestartDownloader)
                        {
                            throw new RestartDownloaderException();
                        }

                        DaemonStatus = DownloadHelper.DownloadTimeReady(Settings.AllowedDownloadDays, Settings.AllowedDownloadHours) ? DownloadDaemonStatus.Complete : DownloadDaemonStatus.Pause;
                        if (DaemonStatus != first)
                        {
                            first = DaemonStatus;
                            OnDownloaderChanged(new DownloaderEventArgs("Downloads Complete.", 100, DaemonStatus, 0, 0, TotalDownloaded, 0, "", DiskManager.Value));
                        }
                        Thread.Sleep(1000);
                    }
                }
                catch (RestartDownloaderException)
                {
                    // The restart exception lands here, is logged, and the outer loop starts a
                    // fresh pass at once.
                    RestartDownloader = false;
                    LogMessage("Restart Downloader.", LogMode.Information, SourceThread.Downloader);
                }
                catch (ThreadAbortException)
                {
                    // Returning ends the thread; a ThreadAbortException would continue past the
                    // catch anyway unless the abort were reset.
                    return;
                }
                catch (Exception ex)
                {
                    // After any other error, the next pass starts immediately, slowed only by the
                    // one-second sleep in CheckChannelsInitialised.
                    LogMessage("DownloadProcess " + ex, LogMode.Error, SourceThread.Downloader);
                }
            }
        }

        /// <summary>
        /// Turns the priority string into channel indices. For example, "3, 1,2" gives [3,1,2]
        /// after trimming. Duplicates are kept, so a repeated index is processed twice.
        /// </summary>
        private int[] DownloadOrder(string downloadPriority)
        {
            List<int> sortedOrder = new List<int>();
            try
            {
                if (string.IsNullOrEmpty(downloadPriority))
                {
                    return DefaultDownloadOrder();
                }

                string[] outString = downloadPriority.Split(',');
                foreach (string s in outString)
                {
                    sortedOrder.Add(Convert.ToInt32(s.Trim()));
                }
                return (sortedOrder.ToArray());
            }
            catch (Exception ex)
            {
                LogMessage("DownloadOrder " + ex, LogMode.Error, SourceThread.Downloader);

                // One bad entry, such as "2,x", discards the whole list and falls back to the
                // default order.
                return DefaultDownloadOrder();
            }
        }

        /// <summary>
        /// Yields 1 to Count-1; with four channels this is [1,2,3]. Index 0 is never included,
        /// matching every other channel loop in this class.
        /// </summary>
        private int[] DefaultDownloadOrder()
        {
            List<int> result = new List<int>();
            for (int i = 1; i < DownloadPlayer.Channels.Count; i++)
            {
                result.Add(i);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Cache-mode worker. Every pass it rebuilds the advert, visual and skin list, then appends
        /// the next-playing track and a window of DownloadMaxTracks playlist items per channel. It
        /// fetches only the missing files, then cleans up and sleeps ten seconds.
        /// </summary>
        private void DownloadProcessStream()
        {
            try
            {
                LogMessage("Starting Download Stream", LogMode.Information, SourceThread.Downloader);
                InitDownloader();
                DelayDownloads(10);
                // A non-positive track count falls back to 10 tracks per channel window.
                if (Settings.DownloadMaxTracks <= 0)
                {
                    Settings.DownloadMaxTracks = 10;
                }
                Settings.MaxDataSize = 100000000;
            }
            catch (Exception ex)
            {
                LogMessage("DownloadProcessStream " + ex, LogMode.Error, SourceThread.Downloader);
            }

            // Forces the first window to start at playlist index 0. It is cleared by the first
            // channel that uses it, so later channels in that pass fall back to their PlayIndex
            // unless nothing is downloaded yet.
            bool firstUpdate = true;
            while (!DownloadPlayer.ModeShutdownApp)
            {
                try
                {
                    Thread.Sleep(1000);
                    DaemonStatus = DownloadDaemonStatus.Waiting;
                    Settings = DownloadPlayer.DownloaderSettings;
                    WebService = new PlayerClient(Settings.Clone(), SourceThread.Downloader);
                    CurrentTransfer = new DownloadClient(Settings.Clone(), DownloadPlayer.GeneralSettings.LicenceKey, SourceThread.Downloader);

                    if (!CheckChannelsInitialised())
                    {
                        DelayDownloads(10);
                        continue;
                    }
                    // Music is excluded, so MasterDownloads is reset to adverts, skins and visuals
                    // before the playlist windows are added below. The return value is not
                    // checked.
                    CheckDownloadsRemaining(true, false, true, true);
                    // Overwrites the count that CheckDownloadsRemaining produced with a fresh
                    // count of files on disk.
                    TotalDownloaded = GetDownloadCount(DownloadPlayer.GeneralSettings.MediaPath);
                    // ReSharper disable once ForCanBeConvertedToForeach
                    for (int i = 1; i < DownloadPlayer.Channels.Count; i++)
                    {
                        if (DownloadPlayer.Channels[i] == null)
                        {
                            continue;
                        }
                        var nextPlaying = DownloadPlayer.Channels[i].NextPlaying;
                        if (nextPlaying != null)
                        {
                            // Added without a duplicate check, so MasterDownloads can hold the
                            // same track more than once; the download loop below skips files
                            // already present.
                            MasterDownloads.Add(nextPlaying.ToTrackInfo());
                        }
                        int index = DownloadPlayer.Channels[i].PlayIndex;
                        // Starts the window at 0 when nothing is downloaded yet, on the first
                        // update, or when the channel has no valid play position.
                        if (TotalDownloaded == 0 || firstUpdate || index < 0)
                        {
                            firstUpdate = false;
                            index = 0;
                        }
                        // Takes up to DownloadMaxTracks items from index onward. For example, with
                        // 20 items, index 15 and a max of 10, items 15 to 19 are added here.
                        for (int k = index; k < index + Settings.DownloadMaxTracks; k++)
                        {
                            if (k < DownloadPlayer.Channels[i].PlayListItems.Count)
                            {
                                var item = DownloadPlayer.Channels[i].PlayListItems[k];
                                MasterDownloads.Add(item.ToTrackInfo());
                            }
                        }
                        // Wraps the window round to the start of the playlist. In the same example
                        // the remainder is 15+10-20 = 5, adding items 0 to 4. With 3 items, index
                        // 0 and a max of 10, the remainder is 7 and items 0 to 2 are added a
                        // second time.
                        if (index + Settings.DownloadMaxTracks > DownloadPlayer.Channels[i].PlayListItems.Count)
                        {
                            int remainder = index + Settings.DownloadMaxTracks - DownloadPlayer.Channels[i].PlayListItems.Count;
                            for (int m = 0; m < remainder; m++)
                            {
                                if (m < DownloadPlayer.Channels[i].PlayListItems.Count)
                                {
                                    var item = DownloadPlayer.Channels[i].PlayListItems[m];
                                    MasterDownloads.Add(item.ToTrackInfo());
                                }
                            }
                        }
                    }
                    // The plain-name test lets encrypted assets through to DownloadAsset, which
                    // finds the encrypted copy via StoredFile and does not fetch it again.
                    foreach (TrackInfo asset in MasterDownloads)
                    {
                        var fileName = Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, asset.FileName);
                        if (!File.Exists(fileName))
                        {
                            DaemonStatus = DownloadDaemonStatus.Downloading;
                            // Artwork is not requested in cache mode, so only media files are
                            // fetched.
                            if (DownloadAsset(asset, false))
                            {
                                TotalDownloaded++;
                            }
                        }
                    }
                    DaemonStatus = DownloadDaemonStatus.Waiting;
                    // The delete check keeps only what is in this pass's MasterDownloads, which
                    // holds just the current windows plus non-music assets.
                    CheckDeleteFiles();
                    CheckCleanMediaRoot();
                    FileSystem.CleanUpDirectories(DownloadPlayer.GeneralSettings.DownloadPath, -3);
                    // Ten seconds between passes, on top of the one-second sleep at the top of the
                    // loop.
                    Thread.Sleep(10000);
                }
                catch (RestartDownloaderException)
                {
                    RestartDownloader = false;
                    LogMessage("Restart Downloader.", LogMode.Information, SourceThread.Downloader);
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    LogMessage("DownloadProcessStream " + ex, LogMode.Error, SourceThread.Downloader);
                }
            }
        }

        /// <summary>
        /// The file a media asset is kept in: with encryption on, its encrypted copy when there is
        /// one (the downloader stores music and adverts so, and the delete check encrypts the rest).
        /// </summary>
        private static string StoredFile(string path)
        {
            // The encrypted name is the full plain path with the encryption extension appended
            // after the existing extension.
            var encrypted = path + Security.File.Extension();
            // With encryption off, or with no encrypted copy, the plain path is returned even when
            // that file does not exist either.
            return DownloadPlayer.GeneralSettings.EncryptionEnabled && File.Exists(encrypted) ? encrypted : path;
        }

        /// <summary>
        /// Counts assets stored in neither form; for example, 10 assets with 2 absent both plain
        /// and encrypted gives 2.
        /// </summary>
        private int CheckChannelDownloadsComplete(List<TrackInfo> assets)
        {
            int result = 0;
            foreach (TrackInfo asset in assets)
            {
                var path = Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, asset.FileName);
                if (!File.Exists(StoredFile(path)))
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Reports a channel's distribution progress to the server. Non-completed statuses are sent
        /// as given. Completed is checked against the channel's download list and sent as Completed
        /// or Warning. Only a true Completion is saved into the channel settings, which stops
        /// further reports for that project.
        /// </summary>
        protected void UpdateDistributionStatus(int channelIndex, long lastDistributionProjectId, DistributionProjectStatus statusId, string statusMessage)
        {
            try
            {
                // Project id 0 means there is nothing to report against.
                if (lastDistributionProjectId == 0)
                {
                    return;
                }
                // Once a project is recorded as completed for this channel, no status for it is
                // sent again, including Caching.
                if (DownloadPlayer.Channels[channelIndex].Settings.CompletedDistributionProjectId == lastDistributionProjectId)
                {
                    return;
                }
                DistributionProject project = new DistributionProject
                {
                    DistributionProjectStatus = statusId,
                    DistributionProjectId = lastDistributionProjectId,
                    Message = statusMessage
                };
                if (statusId != DistributionProjectStatus.Completed)
                {
                    WebService.SubmitDistributionProjectStatus(DownloadPlayer.GeneralSettings.LicenceKey, DownloadPlayer.GeneralSettings.MachineKey, project, lastDistributionProjectId);
                    return;
                }
                // Missing files are counted against the channel's Downloads list, not against
                // MasterDownloads.
                var completeDownloadList = DownloadPlayer.Channels[channelIndex].Downloads;
                int missingFiles = CheckChannelDownloadsComplete(completeDownloadList);
                if (missingFiles <= 0)
                {
                    project.DistributionProjectStatus = DistributionProjectStatus.Completed;
                    // Appended straight onto the caller's message with no separator between them.
                    project.Message += "Distribution completed. " + completeDownloadList.Count + " total files for channel " + channelIndex;
                }
                else
                {
                    project.DistributionProjectStatus = DistributionProjectStatus.Warning;
                    project.Message += "Distribution completed but with missing files: total downloads " + completeDownloadList.Count + " missing files: " + missingFiles;
                }
                WebService.SubmitDistributionProjectStatus(DownloadPlayer.GeneralSettings.LicenceKey, DownloadPlayer.GeneralSettings.MachineKey, project, lastDistributionProjectId);
                if (project.DistributionProjectStatus == DistributionProjectStatus.Completed)
                {
                    // Only on a clean completion is the id stored and a settings save requested,
                    // so a Warning lets the next pass report again.
                    if (DownloadPlayer.Channels[channelIndex].Settings.CompletedDistributionProjectId != project.DistributionProjectId)
                    {
                        DownloadPlayer.Channels[channelIndex].Settings.CompletedDistributionProjectId = project.DistributionProjectId;
                        DownloadPlayer.Channels[channelIndex].RequestCommand(PlayerCommands.SaveSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches the failure when WebService has been cleared by Stop.
                LogMessage("UpdateDistributionStatus " + ex.Message, LogMode.Error, SourceThread.Downloader);
            }
        }

        /// <summary>
        /// Checks the whole list against the server quota and the disk size. Empty media path
        /// fails, and a zero quota skips every check. Exceptions are logged and the method returns
        /// true.
        /// </summary>
        private bool VerifyUpdateSize(int channelIndex, long lastDistributionProjectId, List<TrackInfo> trackList, string mediaPath, long sizeLimit)
        {
            if (string.IsNullOrEmpty(mediaPath))
            {
                return false;
            }
            if (sizeLimit == 0L)
            {
                return true;
            }
            long missingSize = 0L;
            long totalSize = 0L;
            try
            {
                foreach (TrackInfo assetName in trackList)
                {
                    var destinationPath = Path.Combine(mediaPath, assetName.FileName);
                    // Only the plain file name is tested, so an asset stored only in encrypted
                    // form counts as missing and adds its length to missingSize.
                    if (!File.Exists(destinationPath))
                    {
                        missingSize += assetName.Length;
                    }
                    totalSize += assetName.Length;
                }
                // For example, a quota of 1,000,000 with 1,200,000 bytes missing fails and reports
                // Failed to the server for this project.
                if (missingSize > sizeLimit)
                {
                    LogMessage("Download Exceeded Limit " + " " + missingSize + " > " + sizeLimit + " Aborting.", LogMode.Critical, SourceThread.Downloader);
                    UpdateDistributionStatus(channelIndex, lastDistributionProjectId, DistributionProjectStatus.Failed, "Total update size exceeded the download quota, Aborting.  Estimated update " + missingSize + " Bytes, Quota from server is " + sizeLimit);
                    return false;
                }
                // Compares the size of every listed file, present or not, with the disk's total
                // capacity rather than its free space.
                if (totalSize > DiskUsageMonitor.TotalSpace)
                {
                    LogMessage("Total media collection size exceeded the storage capacity of the device, Aborting.  Estimated update " + totalSize + " Bytes, Storage is " + DiskUsageMonitor.TotalSpace, LogMode.Critical, SourceThread.Downloader);
                    UpdateDistributionStatus(channelIndex, lastDistributionProjectId, DistributionProjectStatus.Failed, "Total media collection size exceeded the storage capacity of the device, Aborting.  Estimated update " + totalSize + " Bytes, Storage is " + DiskUsageMonitor.TotalSpace);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogMessage("VerifyUpdateSize " + ex.Message, LogMode.Error, SourceThread.Downloader);
            }
            return true;
        }

        /// <summary>
        /// Fetches branding files, mirroring each server folder under the media path. Any
        /// exception, including the InvalidOperationException for a path with no directory part,
        /// ends the loop, so the remaining items are skipped.
        /// </summary>
        protected void DownloadSkinArtwork(IEnumerable<PlayItem> downloads)
        {
            try
            {
                foreach (var download in downloads)
                {
                    // Forward slashes are needed for the server URL. For example, ServerPath
                    // "skins\x" and FileName "logo.png" become "skins/x/logo.png".
                    var downloadPath = Path.Combine(download.ServerPath, download.FileName).Replace('\\', '/');
                    //V3
                    var destinationPath = Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, Path.GetDirectoryName(downloadPath) ?? throw new InvalidOperationException()).Replace('\\', '/');
                    // A server path containing ".." that climbs out of the media folder is skipped
                    // instead of being written outside it.
                    if (!IsWithinFolder(DownloadPlayer.GeneralSettings.MediaPath, destinationPath))
                    {
                        LogMessage("DownloadSkinArtwork skipped, path outside media folder: " + downloadPath, LogMode.Warning, SourceThread.Downloader);
                        continue;
                    }
                    if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath) ?? throw new InvalidOperationException("Download Skin Directory Cannot be created"));
                    }
                    if (File.Exists(destinationPath))
                    {
                        continue;
                    }
                    // The destination passed is a folder, as in DownloadAsset; the transfer client
                    // places the file inside it.
                    if (DownloadWebUri(downloadPath, null, destinationPath, 0, false))
                    {
                        OnBrandImageDownloaded(EventArgs.Empty);
                    }

                }
            }
            catch (Exception ex)
            {
                LogMessage("DownloadEventArtwork " + ex.Message, LogMode.Error, SourceThread.Downloader);
            }
        }

        /// <summary>
        /// Fetches one image per event profile into PlaylistPath/&lt;channel index&gt;. It returns
        /// at once when artwork is off or there are no profiles. Errors are logged as Verbose, so
        /// LastMessage is left unchanged.
        /// </summary>
        protected void DownloadEventArtwork(int channelIndex, List<ProfileItem> downloads, bool downloadArtwork)
        {
            if (!downloadArtwork)
            {
                return;
            }
            if (downloads == null)
            {
                return;
            }
            try
            {
                foreach (ProfileItem profile in downloads)
                {
                    // The profile id is the lookup key; an empty result means no image exists for
                    // that profile, and it is skipped.
                    string fileUri = MusicArtwork.FindEventImageUri(string.Empty, profile.ProfileId.ToString(), Settings.ArtworkQuality);
                    if (string.IsNullOrEmpty(fileUri))
                    {
                        continue;
                    }
                    // The local file name comes from the last segment of the image URI.
                    string filePath = Path.Combine(DownloadPlayer.GeneralSettings.PlaylistPath, channelIndex.ToString(), Path.GetFileName(fileUri));
                    if (File.Exists(filePath))
                    {
                        continue;
                    }
                    if (DownloadWebUri(fileUri, null, Path.Combine(DownloadPlayer.GeneralSettings.PlaylistPath, channelIndex.ToString()), 0, false))
                    {
                        OnEventImageDownloaded(EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage("DownloadEventArtwork " + ex.Message, LogMode.Verbose, SourceThread.Downloader);
            }
        }

        /// <summary>
        /// Puts one asset in place from the first source that has it: cache folder, legacy plain
        /// file at the media root, legacy encrypted file, then the server. Artwork is fetched
        /// afterwards. Returns true only when a file was copied or downloaded during this call; an
        /// asset already on disk returns false.
        /// </summary>
        protected bool DownloadAsset(TrackInfo assetName, bool artwork)
        {
            if (assetName == null)
            {
                return false;
            }
            bool result = false;
            try
            {
                // Outside the allowed days and hours nothing is fetched, so list loops just walk
                // through their items without downloading.
                if (!DownloadHelper.DownloadTimeReady(Settings.AllowedDownloadDays, Settings.AllowedDownloadHours))
                {
                    return false;
                }
                // A file name containing ".." that leaves the media folder is refused.
                if (!IsWithinFolder(DownloadPlayer.GeneralSettings.MediaPath, Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, assetName.FileName)))
                {
                    LogMessage("DownloadAsset skipped, path outside media folder: " + assetName.FileName, LogMode.Warning, SourceThread.Downloader);
                    return false;
                }
                //V3
                var destinationPath = Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, Path.GetDirectoryName(assetName.FileName) ?? throw new InvalidOperationException());
                // The asset's folder under the media root; for example, FileName "music/ab/x.mp3"
                // gives MediaPath/music/ab.
                if (!Directory.Exists(destinationPath))
                {
                    Directory.CreateDirectory(destinationPath);
                }
                // The legacy layout kept files at the media root under their short name.
                var legacySourcePath = Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, assetName.ShortName);

                //V3
                var destinationFile = Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, assetName.FileName);

                // Cache copies mirror the media layout under CachePath and must resolve inside
                // that folder.
                var cacheSourceFile = Path.Combine(DownloadPlayer.GeneralSettings.CachePath, assetName.FileName);
                //Legacy

                // ReSharper disable CommentTypo
                var legacyEncyptedFile = Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, assetName.ShortName + Security.File.Extension());
                // ReSharper restore CommentTypo

                if (File.Exists(cacheSourceFile) && IsWithinFolder(DownloadPlayer.GeneralSettings.CachePath, cacheSourceFile))
                {
                    LogMessage("Cached " + assetName, LogMode.Information, SourceThread.Downloader);
                    // Each later source reassigns result, so a successful cache copy followed by a
                    // failed legacy copy leaves false.
                    result = FileSystem.Copy(cacheSourceFile, destinationFile);
                }
                // move legacy files
                if (File.Exists(legacySourcePath) && IsWithinFolder(DownloadPlayer.GeneralSettings.MediaPath, legacySourcePath))
                {
                    LogMessage("Legacy " + assetName, LogMode.Information, SourceThread.Downloader);
                    result = FileSystem.Copy(legacySourcePath, destinationFile);
                    if (result)
                    {
                        LogMessage("Deleting legacy file: " + legacySourcePath, LogMode.Information, SourceThread.Downloader);
                        // The legacy file is deleted only after the copy succeeded, so a failed
                        // copy leaves the source in place for the next pass.
                        FileSystem.DeleteFile(legacySourcePath);
                    }
                }
                // ReSharper disable once CommentTypo
                // Move legacy encrypted
                if (File.Exists(legacyEncyptedFile) && IsWithinFolder(DownloadPlayer.GeneralSettings.MediaPath, legacyEncyptedFile))
                {
                    LogMessage("Legacy " + assetName, LogMode.Information, SourceThread.Downloader);
                    result = FileSystem.Copy(legacyEncyptedFile, destinationFile);
                    if (result)
                    {
                        LogMessage("Deleting legacy file: " + legacyEncyptedFile, LogMode.Information, SourceThread.Downloader);
                        FileSystem.DeleteFile(legacyEncyptedFile);
                    }
                }
                // StoredFile checks the encrypted copy when encryption is on, so an asset already
                // stored encrypted is not fetched again.
                if (!File.Exists(StoredFile(destinationFile)))
                {
                    LogMessage("Downloading " + assetName, LogMode.Information, SourceThread.Downloader);

                    bool encryptDownload = false;
                    if (DownloadPlayer.GeneralSettings.EncryptionEnabled)
                    {

                        // Only base media types 1 and 2 are encrypted on download; other types
                        // arrive plain. The non-short-circuit '|' evaluates both comparisons, with
                        // the same outcome as '||'.
                        if (assetName.BaseMediaType == 1 | assetName.BaseMediaType == 2)
                        {
                            encryptDownload = true;
                        }
                    }
                    result = false;
                    // Passes the folder, the expected MD5 and the expected byte length so the
                    // transfer client can check the file it receives.
                    result = DownloadWebUri(assetName.FileName, assetName.Md5Sum, destinationPath, assetName.Length, encryptDownload);
                }
                // Runs even when nothing was fetched now, so missing artwork for assets already on
                // disk is filled in.
                DownloadArtwork(assetName, artwork);
            }
            catch (Exception ex)
            {
                // Logged as a warning; result keeps whatever value it had when the exception
                // occurred.
                LogMessage("DownloadAsset " + Path.GetFileName(assetName.FileName) + " " + ex.Message, LogMode.Warning, SourceThread.Downloader);
            }

            return result;
        }

        /// <summary>
        /// Fetches the style image and then the album image for a track into the Artwork folder. It
        /// skips style 0, disabled artwork and tracks without artwork. Each image is fetched only
        /// when no local file with the URI's file name exists.
        /// </summary>
        private void DownloadArtwork(TrackInfo assetName, bool artwork)
        {
            try
            {
                if (assetName.StyleId == 0) return;
                if (!artwork)
                {
                    return;
                }
                if (!assetName.HasArtwork)
                {
                    return;
                }
                var uri = MusicArtwork.FindStyleImageUri(string.Empty, assetName.StyleId.ToString(), false, Settings.ArtworkQuality);
                if (!string.IsNullOrEmpty(uri))
                {
                    if (!File.Exists(Path.Combine(DownloadPlayer.GeneralSettings.Artwork, Path.GetFileName(uri))))
                    {
                        if (DownloadWebUri(uri, null, DownloadPlayer.GeneralSettings.Artwork, 0, false))
                        {
                            OnMusicImageDownloaded(EventArgs.Empty);
                        }
                    }
                }
                // Tracks with the silence style get the style image only, never an album image.
                if (assetName.StyleId == SilenceStyleId)
                {
                    return;
                }
                // The album image is looked up by the track's file name without its extension.
                uri = MusicArtwork.FindAlbumImageUri(string.Empty, Path.GetFileNameWithoutExtension(assetName.FileName), Settings.ArtworkQuality);
                if (!string.IsNullOrEmpty(uri))
                {
                    if (!File.Exists(Path.Combine(DownloadPlayer.GeneralSettings.Artwork, Path.GetFileName(uri))))
                    {
                        if (DownloadWebUri(uri, null, DownloadPlayer.GeneralSettings.Artwork, 0, false))
                        {
                            OnMusicImageDownloaded(EventArgs.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage("DownloadArtwork " + Path.GetFileName(assetName.FileName) + "\n" + ex.Message, LogMode.Verbose, SourceThread.Downloader);
            }
        }

        /// <summary>
        /// Resolves both paths to full form and trims trailing separators. The path must equal the
        /// base or start with the base plus a separator, compared case-insensitively. For example,
        /// base "/media" rejects "/media2/x", and "/media/../etc" resolves to "/etc" and is
        /// rejected. An empty base means the current directory.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fetches one server file by its path relative to the server content folder. Returns true
        /// only on DownloadOk, and any exception becomes false. Failures are logged as Verbose, so
        /// LastMessage keeps its earlier value.
        /// </summary>
        private bool DownloadWebUri(string assetName, string assetMd5Sum, string destinationPath, long destinationBytes, bool encryptDownload)
        {
            try
            {
                // Strips one leading slash so the joined server path does not contain "//".
                if (assetName.StartsWith("/", StringComparison.Ordinal))
                {
                    assetName = assetName.Substring(1);
                }
                // Downloads will be in the post Version-3 asset image storage format.
                DownloadResult result = CurrentTransfer.DownloadFile(Folders.DirServerContent + "/" + assetName, destinationPath, assetMd5Sum, destinationBytes, encryptDownload);
                if (result == DownloadResult.DownloadOk)
                {
                    // Restarts are not allowed here, so this call cannot throw for a restart. Its
                    // result is ignored, and the only effect is the disk messages it posts to the
                    // UI.
                    CheckDiskSpace(false);
                    return true;
                }
                LogMessage("Download Failed: " + Folders.DirServerContent + "/" + assetName + "->" + destinationPath + " " + result, LogMode.Verbose, SourceThread.Downloader);
                return false;
            }
            catch (Exception ex)
            {
                LogMessage("DownloadWebUri " + assetName + " " + ex.Message, LogMode.Error, SourceThread.Downloader);
                return false;
            }
        }

        /// <summary>
        /// Sleeps in one-second steps but never checks the shutdown or restart flags, so
        /// DelayDownloads(60) always blocks for about a minute.
        /// </summary>
        protected void DelayDownloads(int seconds)
        {
            for (int t = 0; t < seconds; t++)
            {
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Waits, one second per try, until global settings, a licence key and at least one channel
        /// exist. Then it checks channels 1 to TotalChannels-1. Any channel that is null, has no
        /// Downloads list, is initialising or has not finished its first run gives false at once,
        /// and the caller decides when to retry.
        /// </summary>
        protected bool CheckChannelsInitialised()
        {
            try
            {
                // When ModeShutdownApp becomes true this loop ends and the method returns true, so
                // callers carry on into the rest of the pass.
                while (!DownloadPlayer.ModeShutdownApp)
                {
                    Thread.Sleep(1000);
                    if (DownloadPlayer.GeneralSettings == null)
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(DownloadPlayer.GeneralSettings.LicenceKey))
                    {
                        continue;
                    }
                    if (DownloadPlayer.Channels == null)
                    {
                        continue;
                    }
                    if (DownloadPlayer.TotalChannels == 0)
                    {
                        continue;
                    }
                    // This loop is bounded by TotalChannels, whereas the download loops use
                    // Channels.Count.
                    for (int i = 1; i < DownloadPlayer.TotalChannels; i++)
                    {
                        if (DownloadPlayer.Channels[i] == null)
                        {
                            return false;
                        }
                        if (DownloadPlayer.Channels[i].Downloads == null)
                        {
                            return false;
                        }
                        if (DownloadPlayer.Channels[i].Initalising)
                        {
                            return false;
                        }
                        if (!DownloadPlayer.Channels[i].PlayerInitRunFirstTime)
                        {
                            return false;
                        }
                    }
                    break;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessage("CheckChannelsInitialised " + ex.Message, LogMode.Error, SourceThread.Downloader);
                return false;
            }
        }

        /// <summary>
        /// Counts files one level below the media path; files in the root and in deeper folders are
        /// not counted. For example, sub-folders holding 3 and 0 files give 3. Any error, such as a
        /// missing folder, gives 0.
        /// </summary>
        protected int GetDownloadCount(string mediaPath)
        {
            int totalFiles = 0;
            try
            {
                foreach (string filePath in Directory.GetDirectories(mediaPath))
                {
                    // GetUpperBound(0) + 1 equals the array length, including 0 for an empty
                    // folder.
                    totalFiles += Directory.GetFiles(filePath).GetUpperBound(0) + 1;
                }
                return totalFiles;
            }
            catch (Exception ex)
            {
                LogMessage("GetDownloadCount " + ex.Message, LogMode.Error, SourceThread.Downloader);
                return 0;
            }
        }

        /// <summary>
        /// Rebuilds MasterDownloads and PriorityDownloads from scratch for channels 1 to
        /// TotalChannels-1, adding the chosen categories through AppendDownloadsRemaining. Then it
        /// sets the files-remaining count. It returns false on any exception, leaving the lists
        /// partly built.
        /// </summary>
        protected bool CheckDownloadsRemaining(bool adverts, bool music, bool visuals, bool skins)
        {
            try
            {

                // New list objects are assigned rather than cleared, so a caller still holding the
                // old MasterDownloads reference keeps the previous contents.
                PriorityDownloads = new List<TrackInfo>();
                MasterDownloads = new List<TrackInfo>();
                TotalDownloaded = 0;
                _downloadBytesRemaining = 0;
                int t = 1;
                while (t < DownloadPlayer.TotalChannels)
                {
                    if (DownloadPlayer.Channels[t] == null)
                    {
                        t++;
                        continue;
                    }
                    LogMessage("Calculating downloads for channel " + t, LogMode.Information, SourceThread.Downloader);
                    if (adverts)
                    {
                        if (DownloadPlayer.Channels[t].DistinctAdverts.Items != null)
                        {
                            AppendDownloadsRemaining(DownloadHelper.ConvertPlayItemToTrackInfo(DownloadPlayer.Channels[t].DistinctAdverts.Items));
                        }
                    }
                    if (skins)
                    {
                        if (DownloadPlayer.Channels[t].Branding != null)
                        {
                            AppendDownloadsRemaining(DownloadHelper.ConvertPlayItemToTrackInfo(DownloadPlayer.Channels[t].Branding));
                        }
                    }
                    // The music flag covers both the playlist here and the channel's Downloads
                    // list below.
                    if (music)
                    {
                        if (DownloadPlayer.Channels[t].PlayListItems != null)
                        {
                            AppendDownloadsRemaining(DownloadHelper.ConvertPlayItemToTrackInfo(DownloadPlayer.Channels[t].PlayListItems));
                        }
                    }
                    if (visuals)
                    {
                        if (DownloadPlayer.Channels[t].PrimaryVisuals != null)
                        {
                            AppendDownloadsRemaining(DownloadHelper.ConvertPlayItemToTrackInfo(DownloadPlayer.Channels[t].PrimaryVisuals));
                        }
                        if (DownloadPlayer.Channels[t].SecondaryVisuals != null)
                        {
                            AppendDownloadsRemaining(DownloadHelper.ConvertPlayItemToTrackInfo(DownloadPlayer.Channels[t].SecondaryVisuals));
                        }
                    }
                    if (music)
                    {
                        if (DownloadPlayer.Channels[t].Downloads != null)
                        {
                            AppendDownloadsRemaining(DownloadPlayer.Channels[t].Downloads);
                        }
                    }

                    t++;

                }
                // For example, 120 listed files with 100 already present and of the right size
                // gives 20 remaining.
                _downloadFilesRemaining = MasterDownloads.Count - TotalDownloaded;
                LogMessage("Downloads Remaining " + _downloadFilesRemaining + " files " + _downloadBytesRemaining + " Bytes", LogMode.Information, SourceThread.Downloader);
            }
            catch (RestartDownloaderException)
            {
                RestartDownloader = false;
                LogMessage("Restart Exception.", LogMode.Information, SourceThread.Downloader);
                return false;
            }
            catch (Exception ex)
            {
                LogMessage("CalculateDownloadsRemaining " + ex.Message, LogMode.Error, SourceThread.Downloader);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds each new asset to MasterDownloads and sorts it by what is on disk. A correct file
        /// counts as downloaded. A wrong-sized file is deleted and its bytes count as remaining. A
        /// missing file is moved from a legacy root copy, or else added to PriorityDownloads with
        /// its bytes counted.
        /// </summary>
        private void AppendDownloadsRemaining(List<TrackInfo> downloads)
        {
            try
            {
                if (downloads == null)
                {
                    return;
                }
                if (downloads.Count == 0)
                {
                    return;
                }
                foreach (TrackInfo download in downloads)
                {
                    // Duplicates are detected with List.Contains, which uses TrackInfo's equality,
                    // so an asset listed by several channels is handled once.
                    if (!MasterDownloads.Contains(download))
                    {
                        var targetPath = StoredFile(Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, download.FileName));
                        // StoredFile may point at the encrypted copy, so this containment check is
                        // on the actual stored path.
                        if (!IsWithinFolder(DownloadPlayer.GeneralSettings.MediaPath, targetPath))
                        {
                            LogMessage("Skipping " + download.FileName + ", path outside media folder.", LogMode.Warning, SourceThread.Downloader);
                            continue;
                        }
                        if (File.Exists(targetPath))
                        {
                            FileInfo file = new FileInfo(targetPath);
                            download.CreationTime = file.CreationTime;
                            MasterDownloads.Add(download);
                            // The non-short-circuit '|' evaluates both tests; the branch is taken
                            // when sizes differ or the file is empty. For example, expecting 5000
                            // bytes and finding 4096 enters it.
                            if (!(file.Length == download.Length) | file.Length == 0)
                            {
                                // With encryption on, a size mismatch is left alone and counted
                                // neither as downloaded nor as bytes remaining.
                                if (DownloadPlayer.GeneralSettings.EncryptionEnabled)
                                {
                                    continue;
                                }
                                LogMessage(
                                    "Deleting " + file.Name + " sizes don't match.",
                                    LogMode.Warning,
                                    SourceThread.Downloader);
                                try
                                {
                                    File.Delete(targetPath);
                                }
                                catch (Exception ex)
                                {
                                    LogMessage(
                                        "DeleteMediaFiles " + targetPath + " " + ex.Message,
                                        LogMode.Error,
                                        SourceThread.Downloader);
                                }
                                // The asset is not added to PriorityDownloads, so in store mode
                                // without dynamic downloads it is fetched during the
                                // MasterDownloads walk.
                                _downloadBytesRemaining += download.Length;
                            }
                            else
                            {
                                TotalDownloaded++;
                            }
                        }
                        else
                        {
                            MasterDownloads.Add(download);
                            // The legacy copy sits at the media root under the bare file name; for
                            // example, FileName "a/b/c.mp3" looks for MediaPath/c.mp3.
                            var legacyFilePath = Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, Path.GetFileName(download.FileName));
                            var fileDestination = Path.Combine(DownloadPlayer.GeneralSettings.MediaPath, download.FileName);
                            FileSystem.CreateDirectory(Path.GetDirectoryName(fileDestination), true);
                            // Move older files
                            if (File.Exists(legacyFilePath))
                            {
                                LogMessage("Legacy " + Path.GetFileName(targetPath), LogMode.Information, SourceThread.Downloader);
                                try
                                {
                                    // A moved legacy file is neither counted as remaining nor
                                    // queued, and TotalDownloaded is not raised for it.
                                    FileSystem.Move(legacyFilePath, fileDestination);
                                }
                                catch (Exception ex)
                                {
                                    LogMessage(Path.GetFileName(targetPath) + ex.Message, LogMode.Error, SourceThread.Downloader);
                                }
                            }
                            else
                            {
                                _downloadBytesRemaining += download.Length;
                                if (!PriorityDownloads.Contains(download))
                                {
                                    PriorityDownloads.Add(download);
                                }
                            }

                        }
                    }
                    // Yields the time slice between items, since this walk can cover every asset
                    // of every channel.
                    Thread.Sleep(0);
                }
            }
            catch (Exception ex)
            {
                LogMessage("DeleteMediaFiles " + ex.Message, LogMode.Error, SourceThread.Downloader);
            }
        }

        /// <summary>
        /// Deletes files directly in the media root that ParseMediaType classifies as Audio or
        /// Video, together with any local artwork matched by the file's base name. An error on one
        /// file is logged and the scan continues.
        /// </summary>
        protected void CheckCleanMediaRoot()
        {
            try
            {
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (string file in Directory.GetFiles(DownloadPlayer.GeneralSettings.MediaPath))
                {
                    try
                    {
                        PlayItem pi = new PlayItem();
                        PlayItemType type = pi.ParseMediaType(DownloadPlayer.GeneralSettings.MediaPath, file, DownloadPlayer.GeneralSettings.LicenceKey, "1", "", 0);
                        if (type == PlayItemType.Audio | type == PlayItemType.Video)
                        {
                            LogMessage("CheckCleanMediaRoot Delete " + file, LogMode.Information, SourceThread.Downloader);
                            FileSystem.DeleteFile(file);
                            string artworkPath = MusicArtwork.FindLocalImageUri(DownloadPlayer.GeneralSettings.Artwork, Path.GetFileNameWithoutExtension(file), string.Empty, false);
                            if (!string.IsNullOrEmpty(artworkPath))
                            {
                                FileSystem.DeleteFile(artworkPath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessage("CheckCleanMediaRoot " + file + " " + ex.Message, LogMode.Error, SourceThread.Downloader);
                    }
                }

            }
            catch (Exception ex)
            {
                LogMessage("CheckCleanMediaRoot " + ex.Message, LogMode.Error, SourceThread.Downloader);
            }
        }

        /// <summary>
        /// Makes the media sub-folders match MasterDownloads. The first walk converts each file to
        /// the current encryption setting. The second walk deletes every file whose relative path
        /// is not listed, plus its artwork. It runs only with a non-empty list, files on disk, the
        /// server online and, with dynamic downloads, disk usage at or above DiskLimitPercent.
        /// </summary>
        protected void CheckDeleteFiles()
        {
            try
            {
                if (MasterDownloads == null)
                {
                    LogMessage("DeleteMediaFiles List=null", LogMode.Warning, SourceThread.Downloader);
                    return;
                }
                if (MasterDownloads.Count <= 0)
                {
                    LogMessage(
                        "DeleteMediaFiles Count = 0",
                        LogMode.Warning, SourceThread.Downloader);
                    return;
                }
                // With no files in the sub-folders there is nothing to match, so the expensive
                // walks are skipped.
                if (GetDownloadCount(DownloadPlayer.GeneralSettings.MediaPath) == 0)
                {
                    LogMessage("Skipping deletions, no files in media path.", LogMode.Warning, SourceThread.Downloader);
                    return;
                }
                if (Settings.DynamicDownloads)
                {
                    if (DiskUsageMonitor.Value < DiskLimitPercent)
                    {
                        LogMessage("Dynamic Downloads Enabled.", LogMode.Information, SourceThread.Downloader);
                        return;
                    }
                }
                // Offline, the list may be out of date, so nothing is deleted.
                if (!DownloadPlayer.Server.Online)
                {
                    LogMessage("Player is offline, aborting delete.",
                        LogMode.Information, SourceThread.Downloader);
                    return;
                }

                int i = 0;
                int totalFilesChecked = 0;
                LogMessage("Total " + MasterDownloads.Count + " files", LogMode.Information, SourceThread.Downloader);
                foreach (string dir in Directory.GetDirectories(DownloadPlayer.GeneralSettings.MediaPath))
                {
                    foreach (string fi in Directory.GetFiles(dir))
                    {
                        i++;
                        // Logs progress every 1000 files; totalFilesChecked counts only completed
                        // thousands.
                        if (i >= 1000)
                        {
                            totalFilesChecked += i;
                            i = 0;
                            LogMessage("Checking " + totalFilesChecked,
                                LogMode.Information, SourceThread.Downloader);
                        }
                        // Encrypted files are decrypted when encryption is off. The next test then
                        // sees the same name with the extension and does not fire, so each file
                        // converts at most one way.
                        if (fi.EndsWith(Security.File.Extension(), StringComparison.Ordinal) && !DownloadPlayer.GeneralSettings.EncryptionEnabled)
                        {
                            LogMessage("Decrypting " + Path.GetFileName(fi), LogMode.Information, SourceThread.Downloader);
                            Aes.DecryptFile(fi, fi.Substring(0, fi.Length - Security.File.Extension().Length));
                            // The source is removed after conversion, so only one form of each
                            // file remains.
                            FileSystem.DeleteFile(fi);
                        }
                        if (!fi.EndsWith(Security.File.Extension(), StringComparison.Ordinal) & DownloadPlayer.GeneralSettings.EncryptionEnabled)
                        {
                            LogMessage("Encrypting " + Path.GetFileName(fi), LogMode.Information, SourceThread.Downloader);
                            Aes.EncryptFile(fi, fi + Security.File.Extension());
                            FileSystem.DeleteFile(fi);
                        }
                        Thread.Sleep(0);
                    }
                }
                LogMessage("Checking " + MasterDownloads.Count + " files",
                    LogMode.Information, SourceThread.Downloader);
                // Each name is wrapped in angle brackets so the search cannot match inside a
                // longer name. For example, "<a.mp3>" is not found inside "<aa.mp3>". A FileName
                // of "Music/X.mp3" becomes "<music/x.mp3>".
                string fileLookup = "";
                foreach (TrackInfo asset in MasterDownloads)
                {
                    if (!DownloadPlayer.GeneralSettings.EncryptionEnabled)
                    {
                        fileLookup += "<" + asset.FileName.ToLower() + ">";
                    }
                    else
                    {
                        // With encryption on, only the encrypted name is listed, so a plain file
                        // left over from the first walk would be deleted here.
                        fileLookup += "<" + asset.FileName.ToLower() + Security.File.Extension() + ">";
                    }
                    Thread.Sleep(0);
                }
                i = 0;
                totalFilesChecked = 0;
                foreach (string dir in Directory.GetDirectories(DownloadPlayer.GeneralSettings.MediaPath))
                {
                    foreach (string fi in Directory.GetFiles(dir))
                    {
                        i++;
                        if (i >= 1000)
                        {
                            totalFilesChecked += i;
                            i = 0;
                            LogMessage("Checking " + totalFilesChecked, LogMode.Information, SourceThread.Downloader);
                        }
                        // Gives the path relative to the media root with forward slashes. For
                        // example, MediaPath "/m" and file "/m/music/x.mp3" give "music/x.mp3",
                        // matching the form of TrackInfo.FileName.
                        string fileName = fi.Substring(DownloadPlayer.GeneralSettings.MediaPath.Length).Replace('\\', '/').TrimStart('/');
                        if (fileLookup.IndexOf("<" + fileName.ToLower() + ">", StringComparison.Ordinal) == -1)
                        {
                            try
                            {
                                LogMessage(
                                    "Deleting " + fileName,
                                    LogMode.Information, SourceThread.Downloader);
                                File.Delete(fi);

                                // GetFileNameWithoutExtension strips only the last extension, so
                                // for an encrypted file the key still carries the media extension.
                                var artworkPath = MusicArtwork.FindLocalImageUri(DownloadPlayer.GeneralSettings.Artwork, Path.GetFileNameWithoutExtension(fi), string.Empty, false);
                                if (!string.IsNullOrEmpty(artworkPath))
                                {
                                    File.Delete(artworkPath);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogMessage(
                                    "DeleteMediaFiles " + fileName + " " + ex.Message,
                                    LogMode.Error, SourceThread.Downloader);
                            }
                        }
                        Thread.Sleep(0);
                    }
                }
                // The count is refreshed after deletions so events report the files actually left.
                TotalDownloaded = GetDownloadCount(DownloadPlayer.GeneralSettings.MediaPath);
            }
            catch (Exception ex)
            {
                LogMessage("DeleteMediaFiles " + ex.Message, LogMode.Error, SourceThread.Downloader);
            }
        }

        /// <summary>
        /// Returns false when the remaining downloads cannot fit or the disk monitor says Stop. It
        /// uses the last disk measurement without taking a new one. When allowRestarts is set and a
        /// restart is pending, it throws RestartDownloaderException instead of returning.
        /// </summary>
        protected bool CheckDiskSpace(bool allowRestarts)
        {
            if (string.IsNullOrEmpty(Settings.DiskSpaceManagement))
            {
                // With no disk path or an unknown total size (0 or less), the check always passes.
                return true;
            }
            if (DiskUsageMonitor.TotalSpace <= 0)
            {
                return true;
            }
            UpdateUi("Checking Disk Space.");
            // The byte comparisons apply only without dynamic downloads; for example, 8 GB
            // remaining against 6 GB free fails.
            if (!Settings.DynamicDownloads)
            {
                if (_downloadBytesRemaining > DiskUsageMonitor.TotalSpace)
                {
                    UpdateUi("Downloads Remaining " + _downloadFilesRemaining + " exceeds total storage " + DiskUsageMonitor.TotalSpace + " Bytes");
                    return false;
                }
                if (_downloadBytesRemaining > DiskUsageMonitor.FreeSpace)
                {
                    UpdateUi("Downloads Remaining " + _downloadFilesRemaining + " exceeds free storage " + DiskUsageMonitor.FreeSpace + " Bytes");
                    return false;
                }
            }
            if (DiskUsageMonitor.Status == DiskUsageStatus.Stop)
            {
                return false;
            }
            if (allowRestarts)
            {
                if (RestartDownloader)
                {
                    throw new RestartDownloaderException();
                }
            }
            return true;
        }

        /// <summary>
        /// Downloads one list with progress, counters and an ETA. Before starting, it checks quota
        /// and capacity against the whole MasterDownloads list, not just this one. It throws
        /// RestartNextRoundException when disk status turns Stop, and RestartDownloaderException on
        /// a pending restart when allowRestarts is true.
        /// </summary>
        protected void DownloadTrackList(int channelIndex, long lastDistributionProjectId, List<TrackInfo> downloadPlaylist, bool allowRestarts)
        {
            if (downloadPlaylist == null)
            {
                LogMessage("DownloadPlaylist is null.", LogMode.Debug, SourceThread.Downloader);
                return;
            }
            if (downloadPlaylist.Count == 0)
            {
                return;
            }
            int filesDownloaded = 0;
            // A failed check has already reported Failed to the server; the exception ends the
            // caller's pass.
            if (!VerifyUpdateSize(channelIndex, lastDistributionProjectId, MasterDownloads, DownloadPlayer.GeneralSettings.MediaPath, Settings.DownloadQuotaInBytes))
            {
                throw new DownloadExceededQuotaException();
            }
            foreach (TrackInfo asset in downloadPlaylist)
            {
                // Counted before the download attempt, so skipped and failed items still advance
                // Progress.
                filesDownloaded++;
                if (DownloadAsset(asset, Settings.DownloadArtwork))
                {
                    try
                    {
                        TotalDownloaded++;

                        // Capped because the master list can be walked several times per pass,
                        // which would otherwise push the count past the list size.
                        if (TotalDownloaded >= MasterDownloads.Count)
                        {
                            TotalDownloaded = MasterDownloads.Count;
                        }
                        GC.Collect();
                        _downloadFilesRemaining--;
                        if (_downloadFilesRemaining <= 0)
                        {
                            _downloadFilesRemaining = 0;
                        }
                        if (Math.Abs(CurrentTransfer.SpeedInBytes) > 0)
                        {
                            // Uses the bytes remaining before this asset's length is subtracted.
                            // For example, 50,000,000 bytes at 500,000 bytes per second gives 100
                            // seconds.
                            _estimatedTimeRemainingInSeconds = Convert.ToInt32(_downloadBytesRemaining / CurrentTransfer.SpeedInBytes);
                        }
                        _downloadBytesRemaining -= asset.Length;
                        if (_downloadBytesRemaining <= 0)
                        {
                            _downloadBytesRemaining = 0;
                        }
                        LogMessage("Download successful " + asset.ShortName, LogMode.Information, SourceThread.Downloader);
                    }
                    catch (Exception ex)
                    {
                        LogMessage("Download " + ex.Message, LogMode.Error, SourceThread.Downloader);
                    }
                    UpdateUi("Downloaded " + asset.ShortName);
                    // The disk status is read from the last measurement; when it says Stop, the
                    // rest of the list is abandoned.
                    if (DiskUsageMonitor.Status == DiskUsageStatus.Stop)
                    {
                        UpdateUi("Disk space problem, downloads stopped.");
                        throw new RestartNextRoundException();
                    }
                }
                // For example, the third of 8 items gives 37.5, which Convert.ToInt32 rounds to
                // the even value 38.
                Progress = Convert.ToInt32((100d / downloadPlaylist.Count) * filesDownloaded);
                if (allowRestarts)
                {
                    if (RestartDownloader)
                    {
                        throw new RestartDownloaderException();
                    }
                }
            }
        }

        /// <summary>
        /// Ignored while downloading. Otherwise it sets the flag, which the store loop's idle wait
        /// turns into a new pass within about a second.
        /// </summary>
        public void Restart()
        {
            try
            {
                if (DaemonStatus == DownloadDaemonStatus.Downloading)
                {
                    LogMessage("Restart rejected, downloader has started.", LogMode.Verbose, SourceThread.Downloader);
                    return;
                }
                LogMessage("Restart", LogMode.Information, SourceThread.Downloader);
                RestartDownloader = true;
            }
            catch (Exception ex)
            {
                LogMessage("Restart " + ex.Message, LogMode.Error, SourceThread.Downloader);
            }
        }
        /// <summary>
        /// Unlike Restart, this accepts a request mid-download once something has been downloaded.
        /// DownloadTrackList then stops at the next playlist item. channelIndex is only validated;
        /// an index out of range throws and is logged.
        /// </summary>
        public void RequestRestart(int channelIndex)
        {
            try
            {
                if (DaemonStatus == DownloadDaemonStatus.Downloading)
                {
                    if (TotalDownloaded == 0)
                    {
                        LogMessage("Restart rejected, total downloads 0", LogMode.Verbose, SourceThread.Downloader);
                        return;
                    }
                }
                if (DownloadPlayer.Channels[channelIndex] == null)
                {
                    LogMessage("Restart rejected, player null", LogMode.Debug, SourceThread.Downloader);
                    return;
                }
                if (DownloadPlayer.Channels[channelIndex].Settings == null)
                {
                    LogMessage("Restart rejected, player settings null", LogMode.Debug, SourceThread.Downloader);
                    return;
                }
                LogMessage("Restart", LogMode.Information, SourceThread.Downloader);
                RestartDownloader = true;
            }
            catch (Exception ex)
            {
                LogMessage("RequestRestart " + ex.Message, LogMode.Error, SourceThread.Downloader);
            }
        }
        /// <summary>
        /// Every message also reaches the UI via UpdateUi. Verbose messages are logged but do not
        /// replace LastMessage.
        /// </summary>
        protected void LogMessage(String message, LogMode mode, SourceThread thread)
        {
            try
            {
                if (mode != LogMode.Verbose)
                {
                    LastMessage = message;
                }
                LogWriter.WriteLine(0, message, mode, thread);
                UpdateUi(message);
            }
            catch (Exception ex)
            {
                // Logging errors go to the console so they never reach the worker loop.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Sends nothing until a worker has created CurrentTransfer, and nothing after Stop clears
        /// it. Exceptions from event handlers are swallowed.
        /// </summary>
        protected void UpdateUi(String message)
        {
            try
            {
                if (CurrentTransfer == null)
                {
                    return;
                }
                // The sixth argument is MasterDownloads.Count here, while CurrentState passes
                // TotalDownloaded in that position.
                OnDownloaderChanged(new DownloaderEventArgs(message, Progress, DaemonStatus, _downloadFilesRemaining, _estimatedTimeRemainingInSeconds, MasterDownloads.Count, _downloadBytesRemaining, CurrentTransfer.Speed, DiskManager.Value));
            }
            catch
            {
                //No UI is available to be dynamically updated from CLI
            }
        }
    }
}
