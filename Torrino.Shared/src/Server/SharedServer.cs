/*
 * Runs a device's background link to a central server on its own thread. After a random start-up
 * delay it downloads configuration, then loops about once a second until the app shuts down,
 * handling scheduled reboots, daily log cleanup, playback-log uploads, status check-ins, licence
 * checks and playlist sync in both directions. Start creates the worker thread. The loop and its
 * helpers share base-class flags such as SyncStatus, ForceStatus, SyncServerPlaylistNow,
 * CheckInCounter, CurrentMessageMode and LogSubmitDelay, plus the InhibitStatus window kept here.
 * The licence check runs at most once per calendar day on a separate thread and falls back to a
 * certificate check when the server can't answer, while every log line also raises
 * ServerStateChangedEvent with the current Online flag and licence status.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using Torrino.Shared.Utilities;
using Torrino.Shared.Web;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Torrino.Shared.Common;
using Torrino.Shared.Device;
using Torrino.Shared.Encryption;
using Torrino.Shared.Drawing;
using Torrino.Shared.Web.Api;
using PlayerEventHandler = Torrino.Shared.Player.App.PlayerEventHandler;

namespace Torrino.Shared.Server
{

    /// <summary>
    /// Settings, PlayerThread, WebService and the flags and dates used below are not declared in
    /// this class and are shared through the base; the DownloadPlayer members hold the player state
    /// that each pass re-reads.
    /// </summary>
    public class SharedServer : BaseServer
    {

        /// <summary>
        /// Retention periods in days, written as negative numbers and handed to
        /// FileSystem.CleanUpFiles by CheckDailyTasks; playback, licence and return logs share 30,
        /// player logging uses 7.
        /// </summary>
        private const int PlaybackLogRetensionDays = -30;
        private const int LicenseLogRetensionDays = -30;
        private const int ReturnLogRetensionDays = -30;
        private const int PlayerLogRetensionDays = -7;
        /// <summary>
        /// Earliest time, in whole seconds since DateTime.MinValue, at which an unforced check-in
        /// may post again; zero lets the first one through. For example, with CurrentTicks 1000 and
        /// InhibbitCheckin 30 the next unforced post waits until 1030.
        /// </summary>
        private long InhibitStatus = 0;
        /// <summary>
        /// Result of the latest check-in attempt: true after any non-null reply, false after a
        /// failed attempt. It starts true and is carried in every ServerStateChanged event.
        /// </summary>
        public bool Online { get; set; } = true;

        /// <summary>
        /// Keeps the configuration in Settings as well as passing it to the base; the worker
        /// replaces Settings with DownloadPlayer.GeneralSettings on each pass.
        /// </summary>
        public SharedServer(GeneralConfiguration config) : base(config)
        {
            Settings = config;
        }

        /// <summary>
        /// Does nothing in this class; the virtual pair lets a derived server attach and detach its
        /// own handlers.
        /// </summary>
        public virtual void LinkEvents()
        {
        }

        public virtual void UnlinkEvents()
        {
        }

        /// <summary>
        /// Starts the base with a copy of the connection settings, then replaces any earlier worker
        /// thread with a fresh one running ServerProcess. Failures are logged, not rethrown, so a
        /// caller can't tell from Start whether the worker is running.
        /// </summary>
        public override void Start(WebApiClientConnectionSettings settings)
        {
            try
            {
                // Sanity check
                base.Start(settings.Clone());
                // Aborting a previous worker first means a second Start doesn't leave two loops
                // posting status; the old loop catches ThreadAbortException and returns.
                PlayerThread?.Abort();
                PlayerThread = new Thread(ServerProcess) { Name = "Server", Priority = ThreadPriority.Normal };
                PlayerThread.Start();
                // Sleep(0) gives up the rest of the current time slice so the new thread can get
                // going.
                Thread.Sleep(0);
            }
            catch (Exception ex)
            {
                LogMessage("ServerDaemon " + ex.Message, LogMode.Error, SourceThread.Server);
            }
        }

        /// <summary>
        /// Only stops the base; the worker thread here ends when DownloadPlayer.ModeShutdownApp is
        /// set or the thread is aborted.
        /// </summary>
        public override void Stop()
        {
            try
            {
                // Stop the server
                base.Stop();
            }
            catch (Exception ex)
            {
                LogMessage("ServerDaemon " + ex.Message, LogMode.Error, SourceThread.Server);
            }
        }

        /// <summary>
        /// One-off certificate creation: when a file named after the licence key sits in the
        /// application folder, a certificate is built from the licence and machine keys with the
        /// allowed offline days. The request file is then deleted so later starts skip this step.
        /// </summary>
        private void CreateCertificateAfterBuild()
        {
            try
            {
                // Refreshes Settings first so the path and keys come from the current general
                // settings.
                Settings = DownloadPlayer.GeneralSettings;
                string certificateRequest = Path.Combine(Settings.ApplicationPath, Settings.LicenceKey);
                if (File.Exists(certificateRequest))
                {
                    Certificate.Create(Settings.LicenceKey, Settings.MachineKey, Settings.ApplicationPath, Settings.DaysOfflineAllowed);
                    FileSystem.DeleteFile(certificateRequest);
                }
            }
            catch (Exception ex)
            {
                LogMessage("CreateCertificateAfterBuild " + ex.Message, LogMode.Error, SourceThread.Server);
            }
        }

       
        /// <summary>
        /// Body of the worker thread. Initialisation and the main loop each have their own try, so
        /// a failed configuration download still lets the loop run.
        /// </summary>
        private void ServerProcess()
        {
            
            // A delay is given under the assumption that this device will
            // also run another admin track sharing service, having a
            // random delay at initialisation may reduce the network load.

            // Initialisation process
            try
            {
                CreateCertificateAfterBuild();

                // Allow a random delay of over a minute to allow the application start up before checking in with core server.
                int delay = new Random().Next(10, 60) + 60;
                // Random.Next(10, 60) gives 10 to 59, so delay is 70 to 119, and this loop sleeps
                // delay minus 1 seconds; for example, delay 75 waits 74 seconds.
                for (int i = 1; i < delay; i++)
                {
                    Thread.Sleep(1000);
                }
                
                // Trigger the first checkin and download playlist backup from the server on the first pass.
                SyncStatus = true;
                // ForceStatus lets the first check-in bypass the InhibitStatus window, and
                // SyncServerPlaylistNow makes the first loop pass pull playlists from the server
                // for each channel.
                ForceStatus = true;
                SyncServerPlaylistNow = true;

                LogMessage("Downloading Configuration", LogMode.Information, SourceThread.Server);
                // Downloads with a copy of the downloader settings; only on success are the
                // settings saved, reloaded into the player and reported back.
                if ( ServerSettings.Download(DownloadPlayer.DownloaderSettings.Clone()))
                {
                    // Save the downloaded settings
                    DownloadPlayer.SaveSettings(0);
                    Thread.Sleep(1000);
                    
                    // Raise the settings changed event
                    PlayerEventHandler.OnReloadNativeSettings();

                    // Asks the player event handler to answer a SubmitPlayerSettings command for
                    // group 0; whatever messages it returns are posted as a status, so the server
                    // receives the configuration the device now holds.
                    List<PlayerMessage> messages = PlayerEventHandler.Parse(new List<PlayerCommand>
            {
                new PlayerCommand(0, PlayerCommands.SubmitPlayerSettings)
            });
                    if ( messages.Count > 0 )
                    {
                        LogMessage("Sending Configuration",LogMode.Information, SourceThread.Server);
                        WebService.SubmitPlayerStatus(Settings.LicenceKey, Settings.MachineKey, messages);
                    }


                }
            }
            catch (Exception ex1)
            {
                // An error during initialisation is logged and the main loop still starts.
                LogMessage("ServerProcess " + ex1.Message, LogMode.Error, SourceThread.Server);
            }

         // Each pass runs the steps in a fixed order and takes about a second plus whatever the
         // steps block for; CheckInCounter and the reboot window are both paced by this.
         try
            {
            
            // Main thread process

            while ( DownloadPlayer.ModeShutdownApp == false )
                {
                    // Per-pass try: an ordinary exception is logged and the loop goes on to the
                    // next pass; only ThreadAbortException ends the thread.
                    try
                    {
                        // Load any updated settings
                        Settings = DownloadPlayer.GeneralSettings;

                        // Pause to reduce cpu load and to maintain the update cycle tick
                        Thread.Sleep(1000);

                        // Handle shutdown or restart of the OS
                        CheckReboot();

                        // Check the licence key
                        if (CheckLicenceIsValid() == false ) 
                        {
                            // Without both keys nothing else runs this pass, including check-ins
                            // and log uploads; the one-second sleep above still paces the retries.
                            continue;
                        }

                        // Check for and perform any daily tasks
                        CheckDailyTasks();

                        // Send the services play logs to the server
                        CheckPlaybackLogs();

                        // Send the status message
                        CheckInCounter++;
                        // CheckInCounter rises by one per pass, roughly one per second, so with
                        // CheckStatusInSeconds 60 a check-in happens about once a minute, and
                        // SyncStatus brings it forward. CheckInStatus resets the counter and the
                        // flags.
                        if (SyncStatus || CheckInCounter >= Settings.CheckStatusInSeconds)
                        {
                            // The daily licence check and the player-to-server playlist push ride
                            // on the check-in, so they run only as often as check-ins do.
                            CheckInStatus();

                            // Send any playback logs and track lists to the server
                            CheckLicenseKeyAsync();

                            SyncPlayerPlaylists();
                        }

                        // Sync player to cloud
                        if (SyncServerPlaylistNow == true)
                        {
                            // Cleared before the sync, so a request raised while it runs triggers
                            // another sync on a later pass.
                            SyncServerPlaylistNow = false;

                            // Channel 0 is skipped. This loop is bounded by Channels.Count,
                            // whereas the other channel loops use DownloadPlayer.TotalChannels,
                            // and each synced channel blocks the thread for at least ten seconds
                            // inside SyncServerPlaylists.
                            for (int channelIndex = 1; channelIndex < DownloadPlayer.Channels.Count; channelIndex++)
                            {
                                SyncServerPlaylists(channelIndex);

                            }


                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // An abort, such as the one issued by a later Start, ends the thread
                        // without logging.
                        return;
                    }
                    catch (Exception ex2)
                    {
                        LogMessage("ServerProcess " + ex2.Message, LogMode.Error, SourceThread.Server);
                    }

                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex3)
            {
                LogMessage("ServerProcess " + ex3.Message, LogMode.Error, SourceThread.Server);
            }
 
        }

        /// <summary>
        /// Records the text as LastMessage, writes it to the log and raises
        /// ServerStateChangedEvent, so subscribers see every log line, verbose ones included. Any
        /// exception, including one thrown by a subscriber, goes to the console instead of back to
        /// the caller.
        /// </summary>
        private void LogMessage(string message, LogMode mode, SourceThread thread)
        {
            try
            {
                LastMessage = message;
                LogWriter.WriteLine(0, message, mode, thread);
                OnServerStateChanged(new ServerEventArgs(message, Online, Settings.LicenceStatus));
            }
            catch (Exception  ex1)
            {
                Console.WriteLine(ex1);
            }
            
        }

        /// <summary>
        /// Raises a state event with an empty message, letting a listener pick up the current
        /// Online and licence status without a new log line.
        /// </summary>
        public void Refresh()
        {
            OnServerStateChanged(new ServerEventArgs("", Online, Settings.LicenceStatus));
        }

       
        // Server State Changed Event

        public delegate void ServerStateChanged(object sender, ServerEventArgs e);

        /// <summary>
        /// Raised by LogMessage and Refresh on whichever thread called them, which may be the
        /// worker or the licence thread.
        /// </summary>
        public event ServerStateChanged ServerStateChangedEvent;

        /// <summary>
        /// Passes null as sender, so handlers must take everything they need from the
        /// ServerEventArgs.
        /// </summary>
        public void OnServerStateChanged(ServerEventArgs e)
        {
            ServerStateChangedEvent?.Invoke(null, e);
        }

        



        /// <summary>
        /// Only checks that both the licence and machine keys are present; the licence status
        /// itself isn't consulted, so a Disabled licence still passes.
        /// </summary>
        private bool CheckLicenceIsValid()
        {
            if (string.IsNullOrEmpty(Settings.LicenceKey)) { return false; }
            if (string.IsNullOrEmpty(Settings.MachineKey)) { return false; }
            return true;

        }

      
        /// <summary>
        /// Returns the list it was given whatever messageType is, so CurrentMessageMode doesn't
        /// change what CheckInStatus sends.
        /// </summary>
        private List<PlayerMessage> ParseMessageType(List<PlayerMessage> messageList,ServerMessageType messageType)
        {
            try
            {
                return messageList;


            }
            catch (Exception ex)
            {
                LogMessage("ParseMessageType " + ex.Message, LogMode.Error, SourceThread.Server);

            }

            return messageList;
        }

        // Server to Device Playlists

        public void SyncServerPlaylists(int channelIndex)
        {
            // Pulls the server's user playlists for one channel's zone, hands them to that channel
            // as a ResyncUserPlaylists command, then fetches artwork. It does nothing when
            // playlist sync is off, the index is not positive, or the server returns null or an
            // empty list.
            try
            {
                if (Settings.SyncPlaylists == false) { return; }

                if (channelIndex <= 0 )
                {
                    LogMessage("SyncServerPlaylists Invaid ChannelIndex", LogMode.Warning, SourceThread.Server);
                    return;
                }

                LogMessage($"Syncing Playlists from Server for channel {channelIndex}", LogMode.Information, SourceThread.Server);

                // An index past the end of Channels throws here and is logged by the catch below.
                List<ZonePlaylist> playlists = WebService.GetZonePlaylistTracks(Settings.LicenceKey, DownloadPlayer.Channels[channelIndex].Settings.ZoneId);

                if (playlists == null) { return; }
                if (playlists.Count == 0) { return; }

                LogMessage($"SyncServerPlaylists {playlists.Count} found on server to sync.", LogMode.Information, SourceThread.Server);
                // The playlist list travels as the single argument of the channel command.
                DownloadPlayer.Channels[channelIndex].RequestCommand(PlayerCommands.ResyncUserPlaylists, new object[] { playlists });

                // Blocks the calling thread for ten seconds before the artwork download starts.
                Thread.Sleep(10000);

                DownloadServerPlaylistArtwork(channelIndex, playlists);
            }
            catch (Exception ex)
            {
                LogMessage("SyncServerPlaylists " + ex.Message, LogMode.Error, SourceThread.Server);
            }
        }

        /// <summary>
        /// Fetches one cover image per playlist into PlaylistPath/channel/playlist name/image.jpg;
        /// for example, channel 2 and a playlist named Lunch give .../2/Lunch/image.jpg. A playlist
        /// that already has image.jpg is skipped, so each image is downloaded once.
        /// </summary>
        private void DownloadServerPlaylistArtwork(int channelIndex, List<ZonePlaylist> playlists)
        {
            try
            {
                DownloadClient driveClient = new DownloadClient(DownloadPlayer.DownloaderSettings.Clone(), DownloadPlayer.GeneralSettings.LicenceKey, SourceThread.Server);
                
                foreach (ZonePlaylist playlist in playlists)
                {
                    string artworkPath = Path.Combine(DownloadPlayer.GeneralSettings.PlaylistPath, channelIndex.ToString(), playlist.PlaylistName) + Folders.DirSeperator;
                    string artworkFile = artworkPath + "image.jpg";
                    // The downloaded file is expected in that folder under the last segment of the
                    // artwork URL, and is renamed to image.jpg below.
                    string artworkDownload = artworkPath + Path.GetFileName(MusicArtwork.UserArtworkUrl(playlist.PlaylistId.ToString()));


                    if (File.Exists(artworkFile))
                    {
                        continue; ;
                    }

                    // The try wraps the whole loop, so an exception on one playlist stops the rest
                    // for this sync.
                    driveClient.DownloadFile(MusicArtwork.UserArtworkUrl(playlist.PlaylistId.ToString()), artworkPath);
                    if (File.Exists(artworkDownload))
                    {
                        // Renamed only when the expected download is present; otherwise image.jpg
                        // is still absent and the next sync tries again.
                        FileSystem.Move(artworkDownload, artworkFile);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage("DownloadServerPlaylistArtwork " + ex.Message, LogMode.Error, SourceThread.Server);

            }
        }

        /// <summary>
        /// Pushes each channel's playlists marked for sync up to the server for that channel's
        /// zone. Channels that are null or have nothing to sync are passed over, and channel 0 is
        /// never visited.
        /// </summary>
        private void SyncPlayerPlaylists()
        {
            try
            {
                if (Settings.SyncPlaylists == false)
                {
                    return;
                }


                for (int channelIndex = 1; channelIndex < DownloadPlayer.TotalChannels; channelIndex++)
                {
                    if (DownloadPlayer.Channels[channelIndex] == null) { continue; }

                    var playlists = DownloadPlayer.Channels[channelIndex].GetPlaylistsForSync;
                    if (playlists == null) { continue; }
                    if (playlists.Count < 1) { continue; }

                    LogMessage($"SyncServerPlaylists {playlists.Count} playlists found on player to sync.", LogMode.Information, SourceThread.Server);
                    WebService.SyncZonePlaylistTracks(playlists, Settings.LicenceKey, DownloadPlayer.Channels[channelIndex].Settings.ZoneId);
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged at Information level under the SyncServerPlaylists
                // label.
                LogMessage("SyncServerPlaylists " + ex.Message, LogMode.Information, SourceThread.Server);
            }

        }

        /// <summary>
        /// Posts one status check-in with up to three attempts, stopping at the first that gets a
        /// reply. The status is built once, from the player's core messages followed by
        /// CreateSharedStatusMessage, and reused for each attempt.
        /// </summary>
        private void CheckInStatus()
        {
            try
            {
                // Inhibit excessive posts of the status to the server in case of a rapid change in status.
                // Unless the change is from the shutdown button etc, the status process will check for 
                // any queued playerstatus items.

                if (!ForceStatus)
                {
                    // Whole seconds since DateTime.MinValue in local time; compared with
                    // InhibitStatus to hold back a post that falls inside the window set by the
                    // last one.
                    long CurrentTicks = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                    if (CurrentTicks < InhibitStatus)
                    {
                        return;
                    }

                    // Only unforced posts move the window; a forced post neither waits for it nor
                    // extends it.
                    InhibitStatus = CurrentTicks + Settings.InhibbitCheckin;
                }

                // Create the core status message
                var messages = PlayerEventHandler.OnCreateStatusMessage();

                // Add the shared status messages
                messages.AddRange(CreateSharedStatusMessage());


                // Attempts 1, 2 and 3 run back to back with no pause between them.
                for (int attempt = 1; attempt < 4; attempt++)
                {
                    // Reset on each attempt, so only commands parsed from this attempt's reply are
                    // posted back.
                    List<PlayerMessage> commands = new List<PlayerMessage>();

                    // While the downloader reports a status of 1 or above, a Playing or All mode
                    // becomes Downloading. The finally block below only turns All back into
                    // Playing, so Downloading stays until something else changes it.
                    if (DownloadPlayer.Downloader?.StatusId >= 1) { if (CurrentMessageMode == ServerMessageType.Playing || CurrentMessageMode == ServerMessageType.All) { CurrentMessageMode = ServerMessageType.Downloading; } }

                    // Set the message mode
                    var messagelist = ParseMessageType(messages, CurrentMessageMode);

                    // Send the playerstatus to the server
                    var Response = WebService.SubmitPlayerStatus(Settings.LicenceKey, Settings.MachineKey, messagelist);
                    // A null reply counts as a failed attempt and sets Online false; a non-null
                    // reply, even an empty one, counts as success and ends the retries.
                    if (Response != null)
                    {
                        LogMessage("Connecting to server, attempt " + attempt + " OK", LogMode.Information, SourceThread.Server); 
                        Online = true;
                        
                        // If we have responses then raise event to handle server message
                            if (Response.Count >= 1)
                            {
                                LogMessage("Parsing Response", LogMode.Verbose, SourceThread.Service);
                                // Server messages are parsed into player commands, and the results
                                // are posted back to the server in a second post below.
                                commands = PlayerEventHandler.Parse(Response);
                            }
                        
                    }
                    else
                    {

                        LogMessage("Connecting to server, attempt " + attempt + " failed.", LogMode.Warning, SourceThread.Server);
                        Online = false;
                    }

                    // Check if there are more commands and then send them back to the server
                    if (commands.Count >= 1)
                    {
                        LogMessage("Sending Response", LogMode.Verbose, SourceThread.Service);
                        // The outcome of this second post is not checked.
                        WebService.SubmitPlayerStatus(Settings.LicenceKey, Settings.MachineKey, commands);
                    }

                    if (Online)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged at Information level.
                LogMessage("CheckInStatus " + ex.Message, LogMode.Information, SourceThread.Server);
            }
            finally
            {
                // Clear the sync mode request
                SyncStatus = false;

                // The finally runs on success, on failure and on the inhibit early return alike. A
                // forced or sync request is therefore consumed even if every attempt failed, and
                // unless SyncStatus is set again the next check-in waits for CheckInCounter to
                // reach CheckStatusInSeconds.
                ForceStatus = false;

                // Reset the checkin periodical so that we periodically force an update
                CheckInCounter = 0;

                // All is a one-shot mode set by CheckDailyTasks for the first check-in of a day;
                // after that check-in it falls back to Playing.
                if (CurrentMessageMode == ServerMessageType.All)
                {
                    CurrentMessageMode = ServerMessageType.Playing;
                }
            }
        }

        

        /// <summary>
        /// Runs once per calendar day, detected by comparing today's date text with DateToday. On a
        /// new day it schedules the unattended log upload, asks for a full status on the next
        /// check-in and deletes old logs.
        /// </summary>
        private void CheckDailyTasks()
        {
            try
            {
                DateNow = DateTime.Now;

                // Comparing the formatted strings matches on day, month and year only, so the
                // block runs on the first pass after the date changes.
                if (DateNow.ToString("dd MMMM yyyy") != DateToday.ToString("dd MMMM yyyy"))
                {
                    DateToday = DateTime.Now;

                    // LogSubmitDelay becomes a random second of the day in the range 0 up to but
                    // not including LogSubmitMaxDelay; CheckPlaybackLogs waits for that second
                    // before uploading.
                    LogSubmitDelay = new Random().Next(LogSubmitMaxDelay);

                    CurrentMessageMode = ServerMessageType.All;

                    // Playback logs are cleaned per channel folder, numbered 1 to TotalChannels
                    // minus 1, under Settings.PlaybackLogs.
                    for (int channelIndex = 1; channelIndex < DownloadPlayer.TotalChannels; channelIndex++)
                    {
                        LogMessage("Cleaning logs for channel "+ channelIndex.ToString(), LogMode.Information, SourceThread.Server);
                        FileSystem.CleanUpFiles(Path.Combine(Settings.PlaybackLogs, channelIndex.ToString()), PlaybackLogRetensionDays);
                    }

                    // Directory.GetDirectories throws if the licence or returns folder is missing.
                    // The catch logs it and the remaining cleanup is skipped, and because
                    // DateToday was already set, cleanup is not tried again until the next day.
                    foreach (string directory in Directory.GetDirectories(Path.Combine(Settings.ApplicationPath, Folders.DirLicense)))
                    {
                        FileSystem.CleanUpFiles(directory, LicenseLogRetensionDays);
                    }

                    foreach (string directory in Directory.GetDirectories(Path.Combine(Settings.ApplicationPath, Folders.DirReturns)))
                    {
                        FileSystem.CleanUpFiles(directory, ReturnLogRetensionDays);
                    }

                    // Player logging is cleaned only when an extra logging path is configured, and
                    // uses the shorter seven-day retention.
                    if (!string.IsNullOrEmpty(LogWriter.ExtraLoggingPath))
                    {
                        LogMessage("Cleaning player logging.",  LogMode.Information, SourceThread.Server);
                        FileSystem.CleanUpFiles(LogWriter.ExtraLoggingPath, PlayerLogRetensionDays);
                    }

                }
            }
            catch (Exception ex)
            {
                LogMessage("ServerThreadProcess Next Day " + ex.Message, LogMode.Information, SourceThread.Server);
            }
        }

        /// <summary>
        /// Raises the OS restart or shutdown request when the clock enters a ten-second window
        /// starting at Settings.RebootTime; a value of 00:00:00 turns this off.
        /// </summary>
        private void CheckReboot()
        {
                if (Settings.RebootTime != "00:00:00")
                {
                    try
                    {
                        int currentSeconds = TimeUtils.FormatToSeconds(DateTime.Now.ToString("HH:mm:ss"));
                        int rebootSeconds = TimeUtils.FormatToSeconds(Settings.RebootTime);
                        // For 03:00:00, rebootSeconds is 10800 and the window is 10800 to 10809,
                        // so a pass must fall inside those ten seconds for the request to be
                        // raised. A window that would cross midnight can only match up to 86399.
                        if (currentSeconds >= rebootSeconds && currentSeconds < rebootSeconds + 10)
                        {
                            // Sleeping ten seconds carries the clock past the window, so the
                            // request isn't raised twice for the same reboot time.
                            Thread.Sleep(10000);
                            LogMessage("Server Raising Reboot Request.", LogMode.Warning, SourceThread.Server);
                            PlayerEventHandler.OnOperatingSystemRestart(Settings.RebootOptionShutdown);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessage("ServerProcess Reboot " + ex.Message, LogMode.Error, SourceThread.Server);
                    }
                }
        
        }

        /// <summary>
        /// Uploads licensing playback logs in two ways: on demand when LogSubmitRequest is set,
        /// including today's file, and once a day after the random time chosen by CheckDailyTasks,
        /// without today's file. Each runs in its own try, so a failure in one doesn't block the
        /// other.
        /// </summary>
        private void CheckPlaybackLogs()
        {
            try
            {
                if (LogSubmitRequest == true)
                {
                    // Cleared before the upload, so a failed upload isn't retried on every pass.
                    LogSubmitRequest = false;
                    SubmittLicencingLogs(DownloadPlayer.DownloaderSettings, Settings.ApplicationPath, true);
                }
            }
            catch (Exception ex)
            {
                LogMessage("ServerThreadProcess Submit Logs " + ex.Message, LogMode.Error, SourceThread.Server);
            }

            try
            {
                // LogSubmitDelay counts seconds after midnight, and zero means nothing is pending;
                // for 5400 the upload starts on the first pass after 01:30. If CheckDailyTasks
                // happened to draw 0, no scheduled upload happens that day.
                if (LogSubmitDelay != 0)
                {
                    if (DateTime.Now.TimeOfDay.TotalSeconds > LogSubmitDelay)
                    {
                        // Zeroed before uploading, so the scheduled upload runs once per day even
                        // if it fails.
                        LogSubmitDelay = 0;
                        SubmittLicencingLogs(DownloadPlayer.DownloaderSettings, Settings.ApplicationPath, false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage("ServerThreadProcess Submit Logs " + ex.Message, LogMode.Error, SourceThread.Server);
            }
        }

      
        /// <summary>
        /// Starts the licence check on its own thread at most once per calendar day.
        /// LicenseCheckDate is set before the thread starts, so a failed check is not repeated
        /// until the next day, and because this is only called from the check-in branch, the daily
        /// check waits for a check-in.
        /// </summary>
        private void CheckLicenseKeyAsync()
        {
            try
            {
                if (DateTime.Now.ToString("dd MMMM yyyy") == LicenseCheckDate.ToString("dd MMMM yyyy")) { return; }

                LicenseCheckDate = DateTime.Now;

                LogMessage("Server Checking Licence Key.", LogMode.Information, SourceThread.Server);
                Thread licensethread = new Thread(CheckLicenceKey) { Name = "licenseThread" };
                licensethread.Priority = ThreadPriority.Normal;
                licensethread.Start();
                Thread.Sleep(0);

            }
            catch (Exception ex)
            {
                LogMessage("CheckLicenseKeyAsync " + ex.Message, LogMode.Error, SourceThread.Server);
            }
        }

       
        /// <summary>
        /// Runs on the licence thread: waits a random 70 to 119 seconds, stopping early on
        /// shutdown, then asks the server for the licence status and updates Settings.LicenceStatus
        /// to match. When the server can't be reached or reports an error, Certificate.Validate
        /// decides between Live and Disabled.
        /// </summary>
        private void CheckLicenceKey()
        {
            try
            {
                if (string.IsNullOrEmpty(Settings.LicenceKey)) { return; } 
                if (string.IsNullOrEmpty(Settings.MachineKey)) { return; }
                
                // Same 70 to 119 second range as the start-up delay; ModeShutdownApp is checked
                // every second, so the thread ends soon after the app starts shutting down.
                int delay = new Random().Next(10, 60) + 60;

                for (int i = 1; i < delay; i++)
                {
                    Thread.Sleep(1000);
                    if (DownloadPlayer.ModeShutdownApp == true) { return; }
                }

                LogMessage("Checking License Key.", LogMode.Verbose, SourceThread.Server);
                var status = WebService.GetLicenceStatus(Settings.LicenceKey, Settings.MachineKey);
                
                LogMessage("License Check "  + status, LogMode.Information, SourceThread.Server);
                // The switch has no default, so any status not listed leaves the stored licence
                // status as it is.
                switch (status)
                {

                    // Created is treated the same as Live. This branch sets Settings only and
                    // doesn't write the general settings.
                    case LicenceStatus.Created:
                    case LicenceStatus.Live:
                        if (Settings.LicenceStatus != LicenceStatus.Live)
                        {
                            Settings.LicenceStatus = LicenceStatus.Live;
                        }

                        LogMessage("License Check OK.", LogMode.Verbose, SourceThread.Server);

                        // DateNow is set by CheckDailyTasks on each worker pass, so a fresh
                        // certificate is made at most once per day, on the first Live or Created
                        // answer of that day. The failure branch below validates against that
                        // certificate.
                        if (DateNow.ToString("dd MMMM yyyy") != LicenseCertificateDate.ToString("dd MMMM yyyy"))
                        {
                            LicenseCertificateDate = DateNow;
                            LogMessage("Creating Certificate.", LogMode.Verbose, SourceThread.Server);
                            Certificate.Create(Settings.LicenceKey, Settings.MachineKey, Settings.ApplicationPath, Settings.DaysOfflineAllowed);
                        }
                        break;

                    // Disabled is written into DownloadPlayer.GeneralSettings and saved, and
                    // Settings picks it up when the worker next reloads it. The write happens only
                    // when the status differs, so repeated Disabled answers don't rewrite the
                    // file.
                    case LicenceStatus.Disabled:
                        if (Settings.LicenceStatus != LicenceStatus.Disabled)
                        {
                            DownloadPlayer.GeneralSettings.LicenceStatus = LicenceStatus.Disabled;
                            DownloadPlayer.GeneralSettings.Write();
                            LogMessage("License Check Disabled.", LogMode.Warning, SourceThread.Server);
                        }
                        break;

                    // InUse changes only the in-memory Settings.
                    case LicenceStatus.InUse:
                        if (Settings.LicenceStatus != LicenceStatus.InUse)
                        {
                            Settings.LicenceStatus = LicenceStatus.InUse;
                            LogMessage("License Check InUse.", LogMode.Warning, SourceThread.Server);
                        }
                        break;

                    // Server failures fall back to Certificate.Validate with the keys and
                    // application path. A Valid result keeps or restores Live, and any other
                    // result disables the licence; in both cases the change is saved to the
                    // general settings.
                    case LicenceStatus.NoServer:
                    case LicenceStatus.Exception:
                    case LicenceStatus.Error:
                        LogMessage("License Check Failed with server.", LogMode.Error, SourceThread.Server);

                        switch (Certificate.Validate(Settings.LicenceKey, Settings.MachineKey, Settings.ApplicationPath))
                        {
                            case Certificate.CertificateCodes.Valid:
                                if (Settings.LicenceStatus != LicenceStatus.Live)
                                {
                                    LogMessage("The certificate is valid.", LogMode.Information, SourceThread.Server);
                                    Settings.LicenceStatus = LicenceStatus.Live;
                                    DownloadPlayer.GeneralSettings.LicenceStatus = LicenceStatus.Live;
                                    DownloadPlayer.GeneralSettings.Write();
                                }
                                break;

                            default:
                                if (Settings.LicenceStatus != LicenceStatus.Disabled)
                                {
                                    LogMessage("The certificate is invalid or expired, setting status to disabled.", LogMode.Error, SourceThread.Server);
                                    Settings.LicenceStatus = LicenceStatus.Disabled;
                                    DownloadPlayer.GeneralSettings.LicenceStatus = LicenceStatus.Disabled;
                                    DownloadPlayer.GeneralSettings.Write();
                                }

                                break;
                        }

                        
                        break;
                }
            }

            catch (Exception ex)
            {
                LogMessage("ServerProcess Licence Check " + ex.Message, LogMode.Error, SourceThread.Server);
            }
        }
      
        // The process to send the playlist logs to the server

        public void SubmittLicencingLogs(WebApiClientConnectionSettings connectionSettings, string rootPath, bool submitAll)
        {
            // Uploads daily playback log files for each channel with reports enabled; files live
            // in rootPath/DirLicense/zone id and are named by their day as yyyyMMdd with the
            // PlayLog.ExtLogsv1 extension. Today's file is sent only when submitAll is true, and
            // once a past day's file is accepted it is renamed without the extension, so the file
            // pattern no longer picks it up.
            try
            {
               
                // One client, built from a copy of the connection settings, is reused for every
                // file.
                PlayerClient playerClient = new PlayerClient(connectionSettings.Clone(), SourceThread.Server);

                for (int channelIndex = 1; channelIndex < DownloadPlayer.TotalChannels; channelIndex++)
                {
                    LogMessage("Processing channel " + channelIndex, LogMode.Verbose, SourceThread.Server);

                    if (DownloadPlayer.Channels[channelIndex].Settings.SendPlaybackReports == false)
                    {
                        LogMessage("Processing channel " + channelIndex + " SendPlaybackReports=false", LogMode.Verbose, SourceThread.Server);
                         continue;

                    }

                    string playlogPath = Path.Combine(rootPath, Folders.DirLicense, DownloadPlayer.Channels[channelIndex].Settings.ZoneId.ToString());

                    if (Directory.Exists(playlogPath) == false)
                    {
                        LogMessage("Processing channel " + channelIndex + " missing directory " + playlogPath, LogMode.Verbose, SourceThread.Server);
                        continue;
                    }

                    // GetFiles matches on the extension, so files already renamed without it are
                    // left out.
                    string[] files = Directory.GetFiles(playlogPath, "*" + PlayLog.ExtLogsv1);
                    LogMessage($"SubmittLicencingLogs Processing {files?.Length} files", LogMode.Verbose, SourceThread.Server);
                    foreach (string file in files)
                    {
                        PlayLog playLog = new PlayLog();

                        string filename = Path.GetFileNameWithoutExtension(file);

                        // Skip the log if its the todays one and we didn't specifically request all of them
                        if (filename == DateTime.Now.ToString("yyyyMMdd") && !submitAll)
                        {
                            // Without submitAll, today's file is left for a later run.
                            continue;
                        }

                        // A name that isn't in yyyyMMdd form throws here, outside the per-file
                        // try, so the outermost catch ends the run for all remaining files and
                        // channels.
                        DateTime dateTime = DateTime.ParseExact(filename, "yyyyMMdd", CultureInfo.InvariantCulture);
                        LogMessage("Processing " + filename, LogMode.Verbose, SourceThread.Server);
                        try
                        {
                            // A log that fails to load is skipped and stays in place for the next
                            // run.
                            if (playLog.FromFile(playlogPath, file, DownloadPlayer.Channels[channelIndex].Settings.ZoneId, dateTime, DownloadPlayer.Channels[channelIndex].Settings.PlaylistSourceTypes) == false)
                            {
                                LogMessage("Failed to load log for " + filename, LogMode.Verbose, SourceThread.Server);
                                continue;
                            }


                            try
                            {
                                LogMessage("Submitting PlayLog for " + filename + " " + DownloadPlayer.Channels[channelIndex].Settings.ZoneId + " items " + playLog.PlayLogItems.Count, LogMode.Information, SourceThread.Server);
                                // A rejected submission leaves the file in place, so it is sent
                                // again on the next run.
                                if (!playerClient.SubmitPlayLog(playLog, Settings.LicenceKey))
                                {
                                    continue;

                                }
                                // Today's file can be submitted under submitAll but is never
                                // renamed, so it is sent again on later runs.
                                if (filename != DateTime.Now.ToString("yyyyMMdd"))
                                {


                                    try
                                    {
                                        // The destination is the same folder and the name without
                                        // its extension, so a yyyyMMdd file with the ExtLogsv1
                                        // extension becomes plain yyyyMMdd. Any earlier file of
                                        // that name is deleted first so the move can succeed.
                                        string fileDest = Path.Combine(Path.GetDirectoryName(file) ?? throw new NullReferenceException(), Path.GetFileNameWithoutExtension(file));

                                        FileSystem.DeleteFile(fileDest);
                                        LogMessage("Removing File " + DownloadPlayer.Channels[channelIndex].Settings.ZoneId + " " + dateTime.ToShortDateString(), LogMode.Information, SourceThread.Server);

                                        FileSystem.Move(file, fileDest);
                                    }
                                    catch (Exception ex2)
                                    {
                                        LogMessage("SubmittLicencingLogs File.Move " + ex2.Message, LogMode.Information, SourceThread.Server);
                                    }
                                }



                            }
                            catch (Exception ex1)
                            {
                                LogMessage("SubmittLicencingLogs SubmitPlayLog " + ex1.Message, LogMode.Information, SourceThread.Server);
                            }

                        }
                        catch (Exception ex)
                        {
                            LogMessage("SubmittLicencingLogs PopulateFromFile " + ex.Message, LogMode.Information, SourceThread.Server);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogMessage("SubmittLicencingLogs Failure " + ex.Message, LogMode.Information, SourceThread.Server);
            }
        }


        /// <summary>
        /// Builds the device-wide and per-channel status lines added to each check-in; device
        /// values use group 0 and channel values use the channel index as their group. Each value
        /// sits in its own try, so a failure adds an Error line for that item and the rest still go
        /// out.
        /// </summary>
        private List<PlayerMessage> CreateSharedStatusMessage()
        {
            MessageBuilder messageBuilder = new MessageBuilder();
            int channelGroupId = 0;
            try
            {
                LogMessage("Creating Shared Status Message ", LogMode.Verbose, SourceThread.Server);

                messageBuilder.Add(channelGroupId, PlayerMessages.PlayerVersion, DownloadPlayer.Version);

                try
                {
                    // Platform is sent as its numeric enum value.
                    messageBuilder.Add(channelGroupId, PlayerMessages.Platform, Convert.ToString((int)DownloadPlayer.Platform));
                }
                catch (Exception ex1)
                {
                    messageBuilder.Add(channelGroupId, PlayerMessages.Error, "Unable to get platform version. " + ex1.Message);
                    LogWriter.WriteLine("CreateNativeStatusMessageEvent " + ex1.Message, LogMode.Error, SourceThread.Server);
                }

                try
                {
                    // Websocket state is reported only when a websocket server exists.
                    if (DownloadPlayer.WebSocketServer != null)
                    {
                        messageBuilder.Add(channelGroupId, PlayerMessages.WebSocketConnected, Convert.ToString(DownloadPlayer.WebSocketServer.IsConnected));
                        messageBuilder.Add(channelGroupId, PlayerMessages.WebSocketFailure, Convert.ToString(DownloadPlayer.WebSocketServer.ConnectionFailures));
                    }
                }
                catch (Exception ex1)
                {
                    messageBuilder.Add(channelGroupId, PlayerMessages.Error, "Unable to get websocket server connected flag. " + ex1.Message);
                    LogWriter.WriteLine("CreateNativeStatusMessageEvent " + ex1.Message, LogMode.Error, SourceThread.Server);
                }

                try
                {
                    if (!string.IsNullOrEmpty(DownloadPlayer.PatcherVersion))
                    {
                        messageBuilder.Add(channelGroupId, PlayerMessages.PatcherVersion, DownloadPlayer.PatcherVersion);
                    }
                }
                catch (Exception ex)
                {
                    messageBuilder.Add(channelGroupId, PlayerMessages.Error, "Unable to get patcher version. " + ex.Message);
                    LogMessage("Unable to get patcher version. " + ex.Message, LogMode.Error, SourceThread.Server);
                   
                }

                try
                {
                    // Local time in yyyyMMddHHmmss form, the same format LastUpdated uses below.
                    messageBuilder.Add(channelGroupId, PlayerMessages.SystemTime, DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                catch (Exception ex)
                {
                    messageBuilder.Add(channelGroupId, PlayerMessages.Error, "Unable to get system time. " + ex.Message);
                    LogMessage("Unable to get system time. " + ex.Message, LogMode.Error, SourceThread.Server);

                }

                try
                {
                    messageBuilder.Add(channelGroupId, PlayerMessages.DownloadDaemon, DownloadPlayer.Downloader.StatusId.ToString());
                }
                catch (Exception ex)
                {
                    messageBuilder.Add(channelGroupId, PlayerMessages.Error, "Unable to get downloader status. " + ex.Message);
                    LogMessage("Unable to get downloader status. " + ex.Message, LogMode.Error, SourceThread.Server);

                }

                try
                {
                    messageBuilder.Add(channelGroupId, PlayerMessages.TotalTracks, DownloadPlayer.Downloader.TotalDownloaded.ToString());
                }
                catch (Exception ex)
                {
                    messageBuilder.Add(channelGroupId, PlayerMessages.Error, "Unable to get total tracks. " + ex.Message);
                    LogMessage("Unable to get total tracks.  " + ex.Message, LogMode.Error, SourceThread.Server);

                }

                try
                {
                    LogMessage("Checking disk space.", LogMode.Verbose, SourceThread.Server);
                    messageBuilder.Add(channelGroupId, PlayerMessages.StorageSpace, DownloadPlayer.Downloader.DiskManager.Value.ToString());
                }
                catch (Exception ex)
                {
                    messageBuilder.Add(channelGroupId, PlayerMessages.Error, "Unable to get disk usage. " + ex.Message);
                    LogMessage("Unable to get disk usage. " + ex.Message, LogMode.Error, SourceThread.Server);

                }

                try
                {
                    LogMessage("Checking disk space in bytes.", LogMode.Verbose, SourceThread.Server);
                    // Sent as "total,free", and only when a non-zero total is known.
                    if (DownloadPlayer.Downloader.DiskManager.TotalSpace != 0)
                    {
                        messageBuilder.Add(channelGroupId, PlayerMessages.StorageSpaceBytes, DownloadPlayer.Downloader.DiskManager.TotalSpace + "," + DownloadPlayer.Downloader.DiskManager.FreeSpace);
                    }
                }
                catch (Exception ex)
                {
                    messageBuilder.Add(channelGroupId, PlayerMessages.Error, "Unable to get disk usage. " + ex.Message);
                    LogMessage("Unable to get disk usage. " + ex.Message, LogMode.Error, SourceThread.Server);
                }

                try
                {
                    // Environment.TickCount is milliseconds since system start, and dividing by
                    // 1000 gives whole seconds; for example, 3,600,000 becomes 3600.
                    messageBuilder.Add(channelGroupId, PlayerMessages.UpTime, Convert.ToString(Environment.TickCount / 1000));
                }
                catch (Exception ex)
                {
                    // On failure, the error text goes in the UpTime slot rather than as an Error
                    // line.
                    messageBuilder.Add(channelGroupId, PlayerMessages.UpTime, ex.Message);
                }

                try
                {
                    // With the built-in web server on, the address list comes from RemoteServer
                    // with the authorisation code alongside; otherwise only a check-in IP string
                    // is sent.
                    if (Settings.HttpdAutoStart == true)
                    {
                        messageBuilder.Add(channelGroupId, PlayerMessages.IpAddress, DownloadPlayer.RemoteServer.FormatNetworks());
                        messageBuilder.Add(channelGroupId, PlayerMessages.RemoteCode, Settings.HttpdAuthorisationNumber);

                    }
                    else
                    {
                        LogMessage("Checking IP Address ", LogMode.Verbose, SourceThread.Server);
                        messageBuilder.Add(channelGroupId, PlayerMessages.IpAddress, NetworkDevice.GetIpAddressStringForCheckin(false, false));
                    }
                }
                catch (Exception ex)
                {
                    messageBuilder.Add(channelGroupId, PlayerMessages.Error, "Unable to get ip address. " + ex.Message);
                    LogMessage("Unable to get ip address. " + ex.Message, LogMode.Error, SourceThread.Server);
                }

                // Without channels, only the device-wide lines are returned.
                if (DownloadPlayer.Channels == null)
                {
                    {
                        return messageBuilder.Messages;
                    }
                }
                
                // Channel 0 is skipped, and null channels or channels without settings send
                // nothing.
                for (int channelIndex = 1; channelIndex < DownloadPlayer.Channels.Count; channelIndex++)
                {
                    if (DownloadPlayer.Channels[channelIndex] == null)
                    {
                        continue;
                    }

                    if (DownloadPlayer.Channels[channelIndex].Settings == null)
                    {
                        continue;
                    }

                   

                    LogMessage("Checking channel settings " + channelIndex, LogMode.Verbose, SourceThread.Server);
                    messageBuilder.Add(channelIndex, PlayerMessages.ChannelNumber, channelIndex.ToString());
                    messageBuilder.Add(channelIndex, PlayerMessages.ChannelId, DownloadPlayer.Channels[channelIndex].Settings.ZoneId.ToString());
                    messageBuilder.Add(channelIndex, PlayerMessages.LastChannelGroupId, DownloadPlayer.Channels[channelIndex].Settings.ChannelGroupId.ToString());
                    messageBuilder.Add(channelIndex, PlayerMessages.LastDistributionId, DownloadPlayer.Channels[channelIndex].Settings.LastDistributionProjectId.ToString());
                    messageBuilder.Add(channelIndex, PlayerMessages.PlayerDaemon, Convert.ToString((int)DownloadPlayer.Channels[channelIndex].StatusId));

                    try
                    {
                        string playlistName = XmlUtils.StringRemoveXml(DownloadPlayer.Channels[channelIndex].PlaylistName);
                        messageBuilder.Add(channelIndex, PlayerMessages.PlaylistLoaded, playlistName);
                    }
                    catch (Exception ex)
                    {
                        messageBuilder.Add(channelIndex, PlayerMessages.Error, "Unable to get playlist name. " + ex.Message);
                        LogMessage("Unable to get playlist name.  " + ex.Message, LogMode.Error, SourceThread.Server);

                    }

                    try
                    {
                        LogMessage("Checking LastUpdated " + channelIndex, LogMode.Verbose, SourceThread.Server);
                        // LastUpdated is parsed with en-GB rules, so the day comes before the
                        // month, and is then reformatted as yyyyMMddHHmmss.
                        messageBuilder.Add(channelIndex, PlayerMessages.LastUpdated, Convert.ToDateTime(DownloadPlayer.Channels[channelIndex].Settings.LastUpdated, new CultureInfo("en-GB")).ToString("yyyyMMddHHmmss"));
                    }
                    catch (Exception ex)
                    {
                        messageBuilder.Add(channelIndex, PlayerMessages.Error, "Unable to get last updated date. " + ex.Message);
                        LogMessage("Unable to get last updated date. " + ex.Message, LogMode.Error, SourceThread.Server);
                    }

                    try
                    {
                        // Now playing is read only after the channel has finished initialising,
                        // and a null file name sends no line.
                        if (!DownloadPlayer.Channels[channelIndex].Initalising)
                        {
                            LogMessage("Checking NowPlaying " + channelIndex, LogMode.Verbose, SourceThread.Server);
                            if(DownloadPlayer.Channels[channelIndex].NowPlaying.FileName != null)
                            {
                                messageBuilder.Add(channelIndex, PlayerMessages.TrackPlaying, DownloadPlayer.Channels[channelIndex].NowPlaying.FileName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        messageBuilder.Add(channelIndex, PlayerMessages.Error, "Unable to get now playing. " + ex.Message);
                        LogMessage("Unable to get now playing. " + ex.Message, LogMode.Error, SourceThread.Server);
                    }

                    try
                    {
                        // Signage lines need a video-capable channel, and the secondary line is
                        // added only when the secondary playlist is enabled.
                        if (!DownloadPlayer.Channels[channelIndex].Initalising && DownloadPlayer.Channels[channelIndex].Settings.HasVideo)
                        {
                            LogMessage("Checking NowPlaying Signage " + channelIndex, LogMode.Verbose, SourceThread.Server);
                            
                            if(DownloadPlayer.Channels[channelIndex].PrimaryVisualNowPlaying.FileName != null)
                            {
                                messageBuilder.Add(channelIndex, PlayerMessages.PrimarySignagePlaying, DownloadPlayer.Channels[channelIndex].PrimaryVisualNowPlaying.FileName);
                            }

                            if (DownloadPlayer.Channels[channelIndex].Settings.SecondaryPlaylistEnabled)
                            {
                                    messageBuilder.Add(channelIndex, PlayerMessages.SecondarySignagePlaying, DownloadPlayer.Channels[channelIndex].SecondaryVisualNowPlaying.FileName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        messageBuilder.Add(channelIndex, PlayerMessages.Error, "Unable to get now playing. " + ex.Message);
                        LogMessage("Unable to get now playing. " + ex.Message, LogMode.Error, SourceThread.Server);
                    }
                }

                LogMessage("CreateSharedStatusMessage Complete", LogMode.Verbose, SourceThread.Server);
            }
            catch (Exception ex)
            {
                LogMessage("CreateSharedStatusMessage Status " + ex.Message, LogMode.Error, SourceThread.Server);
            }
            // Whatever was built before an exception is still returned.
            return messageBuilder.Messages;
        }
    }

    
}
