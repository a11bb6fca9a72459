/*
 * Runs one playback channel on Windows by wiring the shared channel's events to a PlaybackEngine.
 * The constructor first adjusts the channel settings, then builds the engine, then subscribes
 * handlers for sync start, seek, progress polling, track play, interrupts and play or pause, and
 * finally starts the serial daemon. Most handlers act on
 * PlayControl.GetCurrentPlayer(VisualModeOn). The progress handler clears Video.SyncInProgress
 * when an item ends, and the sync handler sets it. Master volume always goes through
 * GetCurrentPlayer(false). The _syncPrepared flag blocks ordinary track plays until sync playback
 * starts.
 */
using System;
using Torrino.Shared.Player;
using Torrino.Shared.Configuration;
using System.Windows.Forms;
using Torrino.Shared.Logging;
using Torrino.Shared.Database;
using Torrino.Shared.Player.App;
using static Torrino.Shared.Player.DownloadPlayer;
using Torrino.Shared.Video;

namespace DownloadPlayerWindows
{
    public class NativePlayer : SharedPlayerChannel
    {
        /// <summary>
        /// Created lazily, and only when interrupts are enabled, either by StartComDaemon or by the
        /// first interrupt that SendComDaemon forwards.
        /// </summary>
        private Torrino.Shared.Player.Rs232Daemon _comDaemon;
        private bool _syncPrepared = false;

        public bool IsSyncReady
        {
            get { return PlayControl.GetCurrentPlayer(VisualModeOn).SyncReady; }
        }

        public PlaybackEngine PlayControl { get; }
        /// <summary>
        /// Caches the last volume pushed to the player; CheckMasterVolume compares against it so
        /// SetVolume runs only when the setting changes.
        /// </summary>
        private int _lastVolume = -1;

        public NativePlayer(PlayerSettings settings, IDataSource dataSource)
            : base(settings, dataSource)
        {
            try
            {
                // Runs before the engine is built, so the settings object handed to PlaybackEngine
                // already carries the chosen output mode and filters. If anything here throws,
                // PlayControl stays null and later calls on it throw.
                ConfigureDrivers(settings, DownloadPlayer.GeneralSettings.AutoConfigureSound);
                _lastVolume = Settings.MasterVolume;
                PlayControl = new PlaybackEngine(settings);
            }
            catch (Exception ex)
            {
                LogMessage("Init PlaybackEngine " + ex.Message, LogMode.Error, SourceThread.Player);
            }

            PlayerEventHandler.StartSyncVideoPlayback += (sender, position) =>
            {
                // Sync start is only honoured while the channel is already playing; otherwise the
                // request is logged and dropped.
                if (CurrentState != PlayerState.Playing)
                {
                    LogMessage("Sync Play Rejected, Channel is not in play state.", LogMode.Warning, SourceThread.Player);
                    return;
                }

                try
                {
                    // The flag is set before Play so the progress handler treats non-primary
                    // channels as still playing while they catch up.
                    Video.SyncInProgress = true;
                    PlayControl.GetCurrentPlayer(VisualModeOn).Play(Settings.Index);
                }
                catch (Exception ex)
                {
                    LogMessage("StartSyncVideoPlayback" + ex.Message, LogMode.Warning, SourceThread.Player);
                }
                finally
                {
                    // Runs even if Play throws, so the channel always ends up Playing with the
                    // sync-prepared block lifted.
                    CurrentState = PlayerState.Playing;
                    _syncPrepared = false;
                }
            };

            UserSeekChangedEvent += (sender, position) =>
            {
                PlayControl.GetCurrentPlayer(VisualModeOn).Seek(Settings.Index, position);
            };


            // Polled to ask whether the current item is still playing: true keeps it going and
            // false ends it. Volume is checked on every poll.
            IsPlayerPlayingEvent += (sender, e) =>
            {
                CheckMasterVolume();

                if (e.Item.EndTimeInSeconds == -1) // Network item
                    return false;

                if (PlayingNowParent == null) // Nothing playing avoids Null Reference on PlayingNowParent
                    return false;

                // Channel index 1 is the primary. Other channels report playing for the whole
                // sync, without any position update.
                if (Settings.Index != 1 && Video.SyncInProgress) // Non primary channels, always return true when syncing with primary
                {
                    return true;
                }

                try
                {
                    // Method 0 asks the engine for its position in seconds, converts it to
                    // milliseconds, and lets IsPlayerFinished decide completion.
                    if (Settings.QueryPlaybackMethod == 0)
                    {
                        long currentDirectShowMs = PlayControl.GetCurrentPlayer(VisualModeOn).Position * 1000;
                        PlayingNowParent.Update((int)currentDirectShowMs);
                        bool playComplete = PlayControl.GetCurrentPlayer(VisualModeOn).IsPlayerFinished(Settings.Index, (QueryPlaybackMethod)Settings.QueryPlaybackMethod, ref PlayingNowParent);

                        if (playComplete)
                        {
                            Video.SyncInProgress = false;
                            // On completion the channel returns to visual mode, so later calls
                            // pick the visual player again.
                            VisualModeOn = true;
                        }

                        return !playComplete;
                    }

                    if (Settings.QueryPlaybackMethod == 1)
                    {
                        // Seconds since DateTime's epoch in local time, so the item's start and
                        // end times are compared on that same scale.
                        long nowSeconds = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                        // Method 1 ends the item early by its crossfade length. For example, end
                        // 1060 with crossfade 3 gives 1057, so a poll at second 1057 or later
                        // falls through and returns false.
                        long calculatedEndTime = e.Item.EndTimeInSeconds - e.Item.CrossFade;
                        // The seconds difference is cast to int before being multiplied by 1000 to
                        // give milliseconds.
                        PlayingNowParent.Update((int)(nowSeconds - e.Item.StartTimeInSeconds) * 1000); // Update playback time

                        if (nowSeconds < calculatedEndTime)
                        {
                            return true;
                        }

                        Video.SyncInProgress = false;
                        VisualModeOn = true;

                        TimeSpan spanEndTime = TimeSpan.FromSeconds(e.Item.EndTimeInSeconds);
                        LogMessage("IsPlayerPlayingEvent Completed. now=" + DateTime.Now.ToString("HH:mm:ss") + " end=" + spanEndTime.ToString("hh\\:mm\\:ss") + " fade=" + e.Item.CrossFade, LogMode.Information, SourceThread.Player);

                    }
                    else if (Settings.QueryPlaybackMethod == 2)
                    {
                        // Method 2 uses the same wall-clock check but ignores crossfade, and on
                        // completion leaves SyncInProgress and VisualModeOn unchanged.
                        long nowSeconds = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                        // This compares against the end time plus 5, not the end time itself.
                        long calculatedEndTime = e.Item.EndTimeInSeconds + 5; // 5 seconds of slack for buffering and download time

                        PlayingNowParent.Update((int)(nowSeconds - e.Item.StartTimeInSeconds) * 1000); // Update playback time

                        if (nowSeconds < calculatedEndTime)
                        {
                            return true;
                        }
                    }
                }
                finally
                {
                    // Position is reported on every poll that reaches the try block, including the
                    // early returns inside it. It is not reported for network items, a null
                    // parent, or secondary channels that are syncing.
                    OnPositionChanged(PlayingNowParent); // Updated position
                }

                // Also reached when QueryPlaybackMethod is outside 0 to 2, so such items end at
                // once.
                return false;
            };

            PlayTrackEvent += (sender, e) =>
            {
                try
                {
                    // While a sync is prepared, normal track starts are refused, so only
                    // StartSyncVideoPlayback can begin playback.
                    if (_syncPrepared)
                    {
                        LogMessage("Rejected Play Event in Sync Mode", LogMode.Error, SourceThread.Player);
                        return;
                    }

                    // Combines the channel-wide fade volumes, speed and name with the per-item
                    // crossfade length.
                    var crosFade = new CrossFade(Settings.CrossFade.MinVolume, Settings.CrossFade.MaxVolume, Settings.CrossFade.Speed, e.Item.CrossFade, Settings.CrossFade.Name);

                    PlayControl.Play(Settings.VideoOutputMode, e.PlaylistSource,e.Item, Settings, crosFade);

                    // Set only after Play returns without throwing; on failure the state is left
                    // as it was.
                    CurrentState = PlayerState.Playing; // Return Playing State
                }
                catch (Exception ex)
                {
                    LogMessage("Play Event " + ex.Message, LogMode.Error, SourceThread.Player);
                }

            };

            // Each interrupt change forwards the item's interrupt string to the serial daemon.
            InterruptChangedEvent += (sender, e) =>
            {
                try
                {
                    SendComDaemon(e.Item);
                }
                catch (Exception ex)
                {
                    LogMessage("InterruptChangedEvent " + ex.Message, LogMode.Error, SourceThread.Player);
                };
            };

            ChangePlayStateEvent += (sender, e) =>
            {
                try
                {
                    // Check state
                    if (e.PlayStatus == PlayerState.Paused || e.PlayStatus == PlayerState.Stopped)
                    {
                        PlayControl.GetCurrentPlayer(VisualModeOn).Pause();
                    }
                    else
                    {
                        PlayControl.GetCurrentPlayer(VisualModeOn).Play(Settings.Index);
                    }
                }
                catch (Exception ex)
                {
                    LogMessage("State Event " + ex.Message, LogMode.Error, SourceThread.Player);
                }

            };

            // Toggles between paused and playing from CurrentState, setting the state before
            // telling the player.
            PlayerEventHandler.PlayStateEvent += (sender, e) =>
            {
                try
                {
                    if (CurrentState == PlayerState.Paused)
                    {
                        CurrentState = PlayerState.Playing;
                        PlayControl.GetCurrentPlayer(VisualModeOn).Play(Settings.Index);
                    }
                    else
                    {
                        CurrentState = PlayerState.Paused;
                        PlayControl.GetCurrentPlayer(VisualModeOn).Pause();
                    }
                }
                catch (Exception ex)
                {
                    LogMessage("State Event " + ex.Message, LogMode.Error, SourceThread.Player);
                }
            };

            StartComDaemon();
        }

        /// <summary>
        /// Application.Exit asks every message loop in the process to close, so disposing one
        /// channel shuts the application down. The base dispose still runs if that call throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                Application.Exit();
            }
            catch (Exception ex)
            {
                LogMessage("Dispose " + ex.Message, LogMode.Error, SourceThread.Player);
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public void Stop()
        {
            base.Stop();
            // Releases the engine after the base stop. PlayControl is a get-only property, so it
            // cannot be rebuilt afterwards.
            PlayControl.Dispose();
        }


        private void CheckMasterVolume()
        {
            // The primary player must exist; when it is null, volume changes wait for a later
            // poll.
            if (PlayControl.GetCurrentPlayer(false) == null) // ensure primary channel
                return;

            // For example, if the last value was 80 and the setting is now 65, the cache becomes
            // 65 and SetVolume(65) runs once. Later polls then return here.
            if (_lastVolume == Settings.MasterVolume)
                return;

            _lastVolume = Settings.MasterVolume;

            PlayControl.GetCurrentPlayer(false).SetVolume(Settings.MasterVolume); // always go via primary
        }

        private void StartComDaemon()
        {
            try
            {
                if (!Settings.InterruptEnabled)
                    return;

                // With no serial device configured, the daemon is not started at construction.
                if (String.IsNullOrEmpty(Settings.DeviceRs232))
                    return;

                // Keeps a single daemon instance per channel.
                if (_comDaemon != null)
                {
                    return;
                }

                _comDaemon = new Torrino.Shared.Player.Rs232Daemon();
                _comDaemon.Start(DownloadPlayer.GeneralSettings.ApplicationPath,Settings);
            }
            catch (Exception ex)
            {
                LogMessage("StartComDaemon: " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        private void SendComDaemon(InterruptItem item)
        {
            try
            {
                if (!Settings.InterruptEnabled)
                    return;

                // Unlike StartComDaemon, this path does not check DeviceRs232 before creating the
                // daemon.
                if (_comDaemon == null)
                {
                    _comDaemon = new Torrino.Shared.Player.Rs232Daemon();
                    _comDaemon.Start(DownloadPlayer.GeneralSettings.ApplicationPath,Settings);
                }

                // Hands the string to the daemon through a property rather than a method call.
                _comDaemon.RequestSendString = item.Interrupt;
            }
            catch (Exception ex)
            {
                LogMessage("SendComDaemon: " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        private void ConfigureDrivers(ChannelConfiguration settings, bool autoConfigure)
        {
            try
            {
                if (!autoConfigure)
                {
                    LogMessage("Auto configure disabled.", LogMode.Information, SourceThread.Player);
                    return;
                }

                LogMessage("Configuring sound card for channel " + settings.Index, LogMode.Information, SourceThread.Player);

                // Audio-only channels get the Audio output mode and return before any custom
                // filters are set.
                if (settings.HasAudio && !settings.HasVideo)
                {
                    settings.VideoOutputMode = PlayerOutputMode.Audio;
                    return;
                }

                settings.VideoOutputMode = PlayerOutputMode.Ivideo;

                // Both filter identifiers are stored as one comma-separated string.
                settings.CustomFilters = "{EE30215D-164F-4A92-A4EB-9D4C13390F9F},{E8E73B6B-4CB3-44A4-BE99-4F7BCB96E491}";
            }
            catch (Exception ex)
            {
                LogMessage("ConfigureDrivers() " + ex.Message, LogMode.Critical, SourceThread.Player);
            }

        }
    }
}
