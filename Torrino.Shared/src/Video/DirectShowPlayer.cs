/*
 * Plays one channel's media file through a DirectShow filter graph. It also exposes volume,
 * balance, crossfade, seeking, end-of-track detection and optional multi-channel video clock sync.
 * Play records the channel settings and calls Init, which discards any earlier graph, builds a new
 * one with the chosen audio renderer, custom filters and compressor, renders the file, caches
 * control interfaces cast from the graph, and then either runs it or hands it to the clock-sync
 * routine. Callers poll IsPlayerFinished, which also caches the filter state that Pause toggles
 * on. Fade starts a background thread that steps the volume and shares _fadeCommand with the
 * caller; CleanUp, reached from Init and Dispose, aborts that thread and drops every interface
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using DirectShowLib;
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;

// ReSharper disable InconsistentNaming

namespace Torrino.Shared.Video
{
    /// <summary>
    /// Each instance holds at most one graph at a time. Init always runs CleanUp before building,
    /// so the cached interface fields below refer either to the latest graph or are null.
    /// </summary>
    public class DirectShowPlayer : IVideoMediaPlayer, IDisposable
    {
        /// <summary>
        /// Compressor preset names in index order. AddCompressorLimiter accepts a CompressorIndex
        /// from 0 to 8, which lines up with these nine entries, while -1 selects a saved
        /// per-channel file instead of a preset.
        /// </summary>
        public static List<string> CompressorPresets = new List<string>
        {
            "Default",
            "Soft Knee Compression",
            "Compression",
            "Soft Limiter",
            "Soft Knee Compression + Gate",
            "Compressor + Gate",
            "Soft Noise Gate",
            "Noise Gate",
            "Inverted Dynamic"
        };

        private Guid NTRACK_COMPRESSOR_GUID = new Guid("DFECAC91-C33C-11D2-AD88-000000000000");
        /// <summary>
        /// Matched exactly against each enumerated device's friendly name in AddCompressorLimiter;
        /// its upper-case form is also passed to ShowFilterPropertyPage.
        /// </summary>
        string FASSOFT_COMPRESSOR_NAME = "n-Track Compressor";
        /// <summary>
        /// The name the compressor filter gets inside the graph. SetCompressorIndex,
        /// SaveCompressor, LoadCompressor and ShowCompressorPropeties all look the filter up by
        /// this name, so it has to match what AddCompressorLimiter uses.
        /// </summary>
        string COMPRESSOR_NAME_IN_GRAPH = "Compressor";
        /// <summary>
        /// These use IBasicAudio units: balance runs from -10000 (left speaker only) through 0 to
        /// 10000 (right speaker only), and volume is in hundredths of a decibel with 0 meaning full
        /// level.
        /// </summary>
        const int BalanceLeft = -10000;
        const int BalanceRight = 10000;
        const int BalanceCenter = 0;
        const int VolumeMax = 0;
        /// <summary>
        /// -5000 is -50 dB. SetVolume uses it as the floor for 0 percent, rather than the
        /// interface's own -10000 limit.
        /// </summary>
        const int VolumeMin = -5000;
        /// <summary>
        /// Return codes of Init and Play; PlaySuccess has the value of the HRESULT S_OK.
        /// </summary>
        const int PlaySuccess = 0;
        const int PlayUnknownError = -20000;
        const double DefaultPlaybackRate = 1;
        private readonly Guid DirectShowFilterGraph = new Guid("e436ebb3-524f-11ce-9f53-0020af0ba770");

        /// <summary>
        /// The filter graph manager. Every interface field below except _soundCardFilter is
        /// obtained by casting this same COM object, so they all belong to whichever graph is
        /// current.
        /// </summary>
        private IGraphBuilder _graphBuilder;
        private IMediaControl _mediaCtrl;
        private IMediaEventEx _mediaEvt;
        private IMediaSeeking _mediaSeek;
        private IBasicAudio _basicAudio;
        /// <summary>
        /// Renderer filter for the configured sound card. SetSoundCard adds no new renderer while
        /// this is non-null, and ReleaseSoundCard clears it.
        /// </summary>
        private IBaseFilter _soundCardFilter; //Dirext Show Audio Renderer
        private IMediaFilter _mediaFilter;
        private IBasicVideo _basicVideo;
        private IVideoWindow _videoWindow;
        /// <summary>
        /// _lastMediaUrl holds the file last given to RenderFile and only appears in fade log
        /// lines. _lastAudioRenderer is the renderer name that CleanUp passes to ReleaseSoundCard.
        /// </summary>
        private string _lastMediaUrl = "";
        private string _lastAudioRenderer = "";
        /// <summary>
        /// Thread running FadeThreadFunction. Only one reference is kept, and Fade aborts the
        /// previous thread before starting a new one.
        /// </summary>
        private Thread _fadeThread;
        private int _channelIndex;
        private readonly string _mediaPath;
        /// <summary>
        /// Last raw position seen by IsPlayerFinished, in 100-nanosecond units. -1 means no poll
        /// has happened since Play, so a first reading of 0 still counts as progress.
        /// </summary>
        private double _lastPosition = -1;
        /// <summary>
        /// Written by Fade on the caller's thread, then read and changed to FadeComplete by the
        /// fade thread when the ramp ends.
        /// </summary>
        private CrossfadeType _fadeCommand = CrossfadeType.Mute;
        /// <summary>
        /// Filter state stored by the latest IsPlayerFinished poll. Pause decides between Run and
        /// Pause from it, so the toggle is only as current as that poll.
        /// </summary>
        private FilterState _graphFilterState;
        private double _graphPlaybackRate;
        /// <summary>
        /// Settings from the latest Play call. SetSyncClockSource reads MasterVideoSync from here,
        /// so Play must have run before it.
        /// </summary>
        private ChannelConfiguration _channelSettings;
        private readonly PlayerDeck _id;
        /// <summary>
        /// Cleared at the start of Play and Init. Within this class only the finally block of
        /// SetSyncClockSource sets it back to true, marking that the sync attempt has finished,
        /// whether or not it succeeded.
        /// </summary>
        public bool SyncReady { get; set; }
        
        /// <summary>
        /// Crossfade settings for the player 
        /// </summary>
        public CrossFade CrossfadeSettings { get; set; }
        /// <summary>
        /// Count of graphs created minus graphs released, used only in log lines. With Init's order
        /// of CleanUp before SetGraphBuilder it moves between 0 and 1.
        /// </summary>
        private int Count { get; set; }
        /// <summary>
        /// Total media length in whole seconds. IMediaSeeking reports 100-nanosecond units, so
        /// dividing by 10,000,000 turns 1,805,000,000 into 180, dropping the half second. Returns 0
        /// before a graph exists or when the call throws.
        /// </summary>
        public long Duration
        {
            get
            {
                try
                {
                    if (_mediaSeek == null) return 0;
                    try
                    {
                        long d;
                        _mediaSeek.GetDuration(out d);
                        return d / 10000000;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        return 0;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(_channelIndex, "Duration() " + ex, LogMode.Error, SourceThread.MediaPlayer);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Current position in whole seconds, truncated like Duration. The stop position from
        /// GetPositions is read but not used. Returns 0 before a graph exists or on error.
        /// </summary>
        public long Position
        {
            get
            {
                try
                {
                    if (_mediaSeek == null) return 0;
                    try
                    {
                        long p, sp;
                        _mediaSeek.GetPositions(out p, out sp);
                        return p/10000000;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        return 0;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(_channelIndex, "Position() " + ex, LogMode.Error, SourceThread.MediaPlayer);
                    return 0;
                }
            }
        }

        public bool Mute { get; set; }
        /// <summary>
        /// Only records the channel, media folder and deck, and creates default crossfade settings.
        /// No DirectShow object exists until Play calls Init.
        /// </summary>
        public DirectShowPlayer(int channelIndex, string mediaPath, PlayerDeck id)
        {
            try
            {
                CrossfadeSettings = new CrossFade();
                _channelIndex = channelIndex;
                _mediaPath = mediaPath;
                _id = id;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "DirectShowPlayer() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// With disposing true nothing happens here, and the public Dispose runs CleanUp itself
        /// afterwards. With false the graph is cleaned up directly.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Will only get called from IDisposible Dispose()
            }
            else CleanUp(_channelIndex);
        }
       
        /// <summary>
        /// Forces a collection, then runs CleanUp. Any exception is logged rather than rethrown, so
        /// Dispose does not fail its caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                GC.Collect();
                CleanUp(_channelIndex);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "Dispose() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Abort raises ThreadAbortException inside FadeThreadFunction, which swallows it but still
        /// runs its finally block. Aborting a fade that had already lowered the volume therefore
        /// also stops the graph and disconnects its pins.
        /// </summary>
        public void AbortFadeThread()
        {
            try
            {
                _fadeThread?.Abort();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "AbortFadeThread() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// SetVolume
        /// </summary>
        /// <param name="percentage">Max 100%</param>
        public int SetVolume(int percentage)
        {
            try
            {
                // Maps a percentage linearly to hundredths of a decibel, at -50 per missing
                // percent. For example 80 gives -50 × 20 = -1000 (-10 dB) and 1 gives -4950. 100
                // or more clamps to 0 and 0 or less to VolumeMin. Returns -1 before a graph
                // exists, otherwise the put_Volume HRESULT.
                if (_basicAudio == null) return -1 /* hr fail*/;

                int vol = 0;

                if (percentage >= 100) { vol = 0; }
                else if (percentage <= 0) { vol = VolumeMin; }
                else { vol = -50 * (100 - percentage); }
              
                var hr = _basicAudio.put_Volume(vol);
                LogWriter.WriteLine(_channelIndex, "SetVolume() " + vol + " result " + hr + " " + _id, LogMode.Verbose, SourceThread.MediaPlayer);

                // The volume is read back only to log what the renderer kept. vol is overwritten
                // here, but the method still returns the put_Volume result.
                _basicAudio.get_Volume(out vol);
                LogWriter.WriteLine(_channelIndex, "GetVolume() " + vol + " " + _id, LogMode.Verbose, SourceThread.MediaPlayer);

                return hr;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "SetVolume() " + ex, LogMode.Error, SourceThread.MediaPlayer);
                return -1;
            }
        }

        /// <summary>
        /// Fade the Player
        /// </summary>
        /// <param name="requestFade">Requested Fade Type</param>
        /// <param name="crossfadeDirection">Crossfade Direction</param>
        public void Fade(CrossfadeType requestFade, CrossfadeDirection crossfadeDirection)
        {

            try
            {
                // A one-way crossfade direction turns the ramp it excludes into an instant change.
                // FadeInOnly with FadeDown becomes FadeDownNow (immediate mute), and FadeOutOnly
                // with FadeUp becomes FadeUpNow (immediate full level). Any other pair passes the
                // request through unchanged.
                if (crossfadeDirection == CrossfadeDirection.FadeInOnly && requestFade == CrossfadeType.FadeDown)
                {
                    _fadeCommand = CrossfadeType.FadeDownNow;
                    LogWriter.WriteLine(_channelIndex, "Fade() Direction = FadeInOnly, Fade Down Now", LogMode.Verbose, SourceThread.MediaPlayer);
                }
                else if (crossfadeDirection == CrossfadeDirection.FadeOutOnly && requestFade == CrossfadeType.FadeUp)
                {
                    _fadeCommand = CrossfadeType.FadeUpNow;
                    LogWriter.WriteLine(_channelIndex, "Fade() Direction = FadeOutOnly, Fade Up Now", LogMode.Verbose, SourceThread.MediaPlayer);
                }
                else
                {
                    _fadeCommand = requestFade;
                }

                // The old thread is aborted, running its finally block, before the new one starts
                // reading _fadeCommand. This keeps two threads from stepping the volume at the
                // same time.
                AbortFadeThread();

                _fadeThread = new Thread(FadeThreadFunction) { Name = "Crossfade" + _channelIndex };
                _fadeThread.Start();
                // Gives up the rest of the time slice so the new fade thread can begin.
                Thread.Sleep(0);

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "Fade() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }
        /// <summary>
        /// Crossfade Thread
        /// </summary>
        private void FadeThreadFunction()
        {
            // Records whether this run lowered the volume. If so, the finally block stops the
            // graph and disconnects its pins, so a faded-out track is released even when the
            // thread is aborted partway.
            bool volumeWasReduced = false;

            try
            {
                // Leaves at once when no graph has been built, since every step goes through
                // IBasicAudio.
                if (_basicAudio == null)
                {
                    LogWriter.WriteLine(_channelIndex, "FadeThread() audio control is null aborting.", LogMode.Verbose, SourceThread.MediaPlayer);
                    return;
                }

                int currVol = 0;

                // Kept only for the completion log, because _fadeCommand is changed to
                // FadeComplete as the fade ends.
                CrossfadeType originalFade = _fadeCommand;
            
                // The two instant commands write the final volume in one call and mark the fade
                // complete, so the stepping loop below never runs for them.
                if (_fadeCommand == CrossfadeType.FadeUpNow)
                {
                    LogWriter.WriteLine(_channelIndex, "FadeThread() FadingUpNow to " + CrossfadeSettings.MaxVolume + " " + _id, LogMode.Verbose, SourceThread.MediaPlayer);
                    currVol = CrossfadeSettings.MaxVolume;

                    try
                    {
                        _basicAudio.put_Volume(currVol);
                    }
                    catch
                    {
                        // ignored
                    }

                    _fadeCommand = CrossfadeType.FadeComplete;
                }

                // FadeDownNow counts as a reduction, so the finally block clears the graph after
                // the mute.
                if (_fadeCommand == CrossfadeType.FadeDownNow)
                {
                    LogWriter.WriteLine(_channelIndex, "FadeThread() FadeDownNow to " + CrossfadeSettings.MuteVolume + " " + _id, LogMode.Verbose, SourceThread.MediaPlayer);
                    currVol = CrossfadeSettings.MuteVolume;

                    try
                    {
                        _basicAudio.put_Volume(currVol);
                    }
                    catch
                    {
                        // ignored
                    }

                    volumeWasReduced = true;
                    _fadeCommand = CrossfadeType.FadeComplete;
                }

                // Use current volume level for the initial calculation

                if (_fadeCommand == CrossfadeType.FadeUp)
                {
                    LogWriter.WriteLine(_channelIndex, "FadeThread() FadeUp Starting from " + CrossfadeSettings.MinVolume + " " + _id, LogMode.Verbose, SourceThread.MediaPlayer);
                    // A ramp up always starts from MinVolume, not from the renderer's current
                    // volume.
                    currVol = CrossfadeSettings.MinVolume;
                }
                else if (_fadeCommand == CrossfadeType.FadeDown)
                {
                    try
                    {
                        // A ramp down starts from the volume the renderer reports now. If that is
                        // already at or below MuteVolume, the fade counts as done with no steps.
                        volumeWasReduced = true;

                        _basicAudio.get_Volume(out currVol);

                        LogWriter.WriteLine(_channelIndex, "FadeThread() FadeDown " + currVol + " " + _id, LogMode.Verbose, SourceThread.MediaPlayer);

                        if (currVol <= CrossfadeSettings.MuteVolume)
                        {
                            currVol = CrossfadeSettings.MuteVolume;
                            _fadeCommand = CrossfadeType.FadeComplete;
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }

                // Crossfade it up or down

                while (_fadeCommand != CrossfadeType.FadeComplete)
                {
                    // Fade to media url request fade to max volume
                    if (_fadeCommand == CrossfadeType.FadeUp)
                    {
                        // Each step subtracts Speed, clamps at MaxVolume, and ends the ramp once
                        // the volume is at or above MaxVolume. For example, if Speed were -100, a
                        // ramp from -5000 up to 0 would take 50 steps.
                        currVol -= CrossfadeSettings.Speed;

                        if (currVol >= CrossfadeSettings.MaxVolume)
                        {
                            currVol = CrossfadeSettings.MaxVolume;
                        }

                        try
                        {
                            _basicAudio.put_Volume(currVol);
                        }
                        catch
                        {
                            // ignored
                        }

                        if (currVol >= CrossfadeSettings.MaxVolume)
                        {
                            _fadeCommand = CrossfadeType.FadeComplete;
                        }
                    }
                    else if (_fadeCommand == CrossfadeType.FadeDown)
                    {
                        // Each step adds Speed and clamps at -10000, the lowest IBasicAudio
                        // volume, which is held here in BalanceLeft. The ramp ends once the volume
                        // is at or below MinVolume, and at that point MuteVolume is written in
                        // place of the last step value.
                        currVol += CrossfadeSettings.Speed;

                        if (currVol <= BalanceLeft)
                        {
                            currVol = BalanceLeft;
                        }

                        try
                        {
                            _basicAudio.put_Volume(currVol);
                        }
                        catch
                        {
                            // ignored
                        }

                        if (currVol <= CrossfadeSettings.MinVolume)
                        {
                            try
                            {
                                _basicAudio.put_Volume(CrossfadeSettings.MuteVolume); //ensure crossfade completely mutes the player
                            }
                            catch
                            {
                                // ignored
                            }

                            _fadeCommand = CrossfadeType.FadeComplete;
                        }
                    }

                    LogWriter.WriteLine(_channelIndex, "FadeThread() " + _lastMediaUrl + " Volume = " + currVol + " " + _id, LogMode.Debug, SourceThread.MediaPlayer);

                    // Waits the per-step time from CalculateCrossFade. With a crossfade duration
                    // of 0 it sleeps 0 ms, and the steps run back to back.
                    Thread.Sleep(CalculateCrossFade(_channelIndex, CrossfadeSettings.Duration));
                }

                LogWriter.WriteLine(_channelIndex, "FadeThread(" + originalFade + ") Completed current volume = " + currVol + " Maximum Volume " + CrossfadeSettings.MaxVolume + " Minimum Volume " + CrossfadeSettings.MinVolume + " " + _id, LogMode.Verbose, SourceThread.MediaPlayer);
            }
            catch (ThreadAbortException)
            { }
            catch (Exception e)
            {
                LogWriter.WriteLine(_channelIndex, "FadeThread()  " + _id + " " + e, LogMode.Error, SourceThread.MediaPlayer);
            }
            finally
            {
                // Runs for FadeDown and FadeDownNow alike, whether the thread completed, threw or
                // was aborted.
                if (volumeWasReduced)
                {
                    ClearFrameBuffer();
                }
            }
        }

        /// <summary>
        /// Stops the graph and disconnects every pin, which drops any buffered frames. Afterwards
        /// the graph cannot play again until Init builds a new one. Failures are only logged.
        /// </summary>
        private void ClearFrameBuffer()
        {
            try
            {
                if (_graphBuilder == null)
                {
                    return;
                }

                (_graphBuilder as IMediaControl)?.Stop();
                FilterGraphTools.DisconnectAllPins(_graphBuilder);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(_channelIndex, "ClearFrameBuffer() " + e.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Builds and starts the graph in a fixed order. The renderer, custom filters and
        /// compressor are added before RenderFile, so its automatic connection can use filters
        /// already in the graph. The control interfaces are cast after rendering, and the video
        /// window is configured once the video path exists. Each helper logs and swallows its own
        /// exceptions, so PlaySuccess only means nothing escaped to this level.
        /// </summary>
        public int Init(PlayerOutputMode mode, MediaType mType, IntPtr displayFormHandle, Size displayFormSize, ChannelConfiguration channelSettings, PlayItem mediaItem, DsDevice[] dsSoundCardDevices)
        {
            
            SyncReady = false;

            try
            {
                LogWriter.WriteLine(channelSettings.Index, "Init() " + displayFormHandle.ToString(), LogMode.Verbose, SourceThread.MediaPlayer);

               //Ensure any previous instance of this player channel is removed
                CleanUp(channelSettings.Index);

                _channelIndex = channelSettings.Index;
                
                // Set to the new renderer name before SetSoundCard runs, so SetSoundCard sees no
                // change and removes nothing by name. CleanUp has already released the previous
                // renderer.
                _lastAudioRenderer = channelSettings.AudioRenderer;

                SetGraphBuilder(channelSettings.Index);

                SetSoundCard(channelSettings.Index, channelSettings.AudioRenderer, _lastAudioRenderer, dsSoundCardDevices);

                SetGraphBuilderInsertCustomFilters(channelSettings.Index, channelSettings.CustomFilters);

                AddCompressorLimiter(channelSettings.Index, channelSettings);

                // LongFileName builds the path from the media folder and the general encryption
                // flag, and RenderFile receives whatever it returns.
                SetGraphBuilderRenderTarget(channelSettings.Index, mediaItem.LongFileName(_mediaPath, DownloadPlayer.GeneralSettings.EncryptionEnabled));

                SetGraphBuilderMediaControls();

                // The video window is configured only for items with video in Ivideo output mode.
                // Otherwise _videoWindow stays null, and the resize call further down returns at
                // once.
                if (mediaItem.HasVideo)
                {
                    if (mode == PlayerOutputMode.Ivideo)
                    {
                        SetConfigureIVideoFilter(channelSettings.Index, displayFormSize.Width, displayFormSize.Height, displayFormHandle);
                    }
                }

                SetAudioBalance(channelSettings.Index, channelSettings.Balance);

                // The volume is set before the graph starts and set again after the resize below.
                SetAudioFade(channelSettings.Index, mType, channelSettings.MasterVolume, channelSettings.AdvertVolumeValue);

                SetPlaybackRate(channelSettings.Index);


                GarbageCollection(channelSettings.Index);

                // Logs the names of all filters in the finished graph.
                LogWriter.WriteLine(_channelIndex, DebugFilterGraph(), LogMode.Verbose, SourceThread.MediaPlayer);

                // The graph runs straight away unless clock sync applies. Sync needs a master
                // channel configured (MasterVideoSync not 0), a timed item with video, and more
                // than one channel. When a master is configured but sync does not apply to this
                // item, the graph is still given its default reference clock before running.
                if (channelSettings.MasterVideoSync == 0 || !mediaItem.HasVideo || !mediaItem.Timed || DownloadPlayer.Channels.Count <= 1)
                {
                    if (channelSettings.MasterVideoSync != 0)
                    {
                        SetDefaultSyncSource(channelSettings.Index);
                    }

                    SetGraphBuilderRun(channelSettings.Index);
                }
                else
                {
                    // On the sync path the graph ends up paused, not running. The master channel
                    // raises OnStartSyncVideoPlayback once its slaves report ready.
                    SetSyncClockSource(channelSettings.Index);
                }

                IVideoWindowResize(channelSettings.Index, 0, 0, displayFormSize.Width, displayFormSize.Height, displayFormHandle);

                // Applied a second time now that the graph is running or paused.
                SetAudioFade(channelSettings.Index, mType, channelSettings.MasterVolume, channelSettings.AdvertVolumeValue);
                 
                return PlaySuccess;

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, ex.ToString(), LogMode.Error, SourceThread.MediaPlayer);
                return PlayUnknownError;
            }
        }

        /// <summary>
        /// Sets up the Play Video Stream
        /// </summary>
        /// <param name="playbackMode">IVP or vide windows output</param>
        /// <param name="mediaFileType">MediaType Music Advert etc..</param>
        /// <param name="displayHandle">DisplayForm Video Handle</param>
        /// <param name="displaySize">Size of the Video Window </param>
        /// <param name="dsSoundCardDevices">Available Direct Show Sound Card Devices</param>
        /// <returns>Returns HRESULT PlaySuccess = 0 else Unknow Error is returned</returns>
        public int Play(PlayerOutputMode playbackMode, MediaType mediaFileType, IntPtr displayHandle, Size displaySize, ChannelConfiguration channelSettings, PlayItem mediaItem, DsDevice[] dsSoundCardDevices)
        {
            try
            {
                SyncReady = false;

                // Stored before Init because SetSyncClockSource reads MasterVideoSync from
                // _channelSettings.
                _channelSettings = channelSettings;

                CrossfadeSettings = channelSettings.CrossFade;

                // The item's own crossfade length replaces the channel's Duration.
                // FadeThreadFunction uses it for step timing, and IsPlayerFinished uses it to
                // report an item as finished early.
                CrossfadeSettings.Duration = mediaItem.CrossFade;

                // Resets stall detection so the first IsPlayerFinished poll after starting counts
                // as progress.
                _lastPosition = -1;

                return Init(playbackMode, mediaFileType, displayHandle, displaySize, channelSettings, mediaItem, dsSoundCardDevices);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "Play() " + ex, LogMode.Error, SourceThread.MediaPlayer);
                return PlayUnknownError;
            }
        }

        /// <summary>
        /// Stop playback and release the audio renderer
        /// </summary>
        /// <param name="channelIndex">The player or channel index</param>
        /// <returns>0</returns>
        public int Stop(int channelIndex)
        {
            var hr = 0;
            
            try
            {
                // Returns 0 in every case, including when no graph exists or Stop fails; failures
                // only appear in the log.
                if (_mediaCtrl == null)
                {
                    return 0;
                }

                hr = _mediaCtrl.Stop();
                DsError.ThrowExceptionForHR(hr);
                return 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return 0;
            }
        }

        /// <summary>
        /// Set the clock source the sync
        /// </summary>
        private void SetDefaultSyncSource(int channelIndex)
        {
            try
            {
                // Caches the graph's IMediaFilter interface and lets the graph choose its own
                // reference clock.
                _mediaFilter = (IMediaFilter)_graphBuilder;

                int hr = _graphBuilder.SetDefaultSyncSource();
                DsError.ThrowExceptionForHR(hr);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Set the clock source to sync in milliSeconds and runs the video player
        /// </summary>
        /// <param name="channelIndex">The player or channel index</param>
        private void SetSyncClockSource(int channelIndex)
        {
            try
            {
                // Marks sync as in progress on the shared video state; this method does not clear
                // the flag again.
                DownloadPlayer.Video.SyncInProgress = true;

                int hr;

                // 200 tries of 10 ms limit each wait loop below to about two seconds.
                const int maxTries = 200;

                int tries;

                _mediaFilter = (IMediaFilter)_graphBuilder;

                // The master takes the graph's default clock and publishes it in the shared
                // DownloadPlayer.Video.ReferenceClock field for its slaves to use.
                if (_channelIndex == _channelSettings.MasterVideoSync) //we are the master video player
                {
                    LogWriter.WriteLine(channelIndex, "Primary video setting default clock.", LogMode.Verbose, SourceThread.MediaPlayer);

                    hr = _graphBuilder.SetDefaultSyncSource();
                    DsError.ThrowExceptionForHR(hr);

                    hr = _mediaFilter.GetSyncSource(out DownloadPlayer.Video.ReferenceClock);
                    DsError.ThrowExceptionForHR(hr);
                }
                else //we are a slave waiting for the master to tell us what the sync clock is and setting it up from native windows thread
                {
                    if (DownloadPlayer.Video.ReferenceClock == null)
                    {
                        LogWriter.WriteLine(channelIndex, "Slave video waiting for default clock.", LogMode.Verbose, SourceThread.MediaPlayer);
                    }

                    tries = 0;

                    // Slaves poll the shared clock field every 10 ms. After 200 tries they give
                    // up, log it, and keep their own clock.
                    while (DownloadPlayer.Video.ReferenceClock == null)
                    {
                        Thread.Sleep(10);
                        if (tries >= maxTries) break;
                        tries++;
                    }

                    if (DownloadPlayer.Video.ReferenceClock != null)
                    {
                        LogWriter.WriteLine(channelIndex, "Slave video setting master clock.", LogMode.Verbose, SourceThread.MediaPlayer);

                        hr = _mediaFilter.SetSyncSource(DownloadPlayer.Video.ReferenceClock);
                        DsError.ThrowExceptionForHR(hr);
                    }
                    else
                    {
                        LogWriter.WriteLine(channelIndex, "Slave video couldn't set master clock.", LogMode.Verbose, SourceThread.MediaPlayer);
                    }
                }

                // Every channel, master or slave, is left paused here rather than running.
                _mediaCtrl.Pause();

                long cur, stop;
                // The seek below adds 10,000 units, which is 1 ms in 100-nanosecond time, to the
                // current position and keeps the stop position unchanged.
                _mediaSeek.GetPositions(out cur, out stop);

                //  Seek to current position
                _mediaSeek.SetPositions(new DsLong(cur + 10000), AMSeekingSeekingFlags.AbsolutePositioning, new DsLong(stop), AMSeekingSeekingFlags.AbsolutePositioning);

                // The master counts the channels that name it as master, starting from index 1 so
                // channel 0 is never counted. It then polls every 10 ms until that many report
                // IsSyncReady, the application shuts down, or 200 tries pass. With three slaves,
                // for example, it breaks as soon as running reaches 3.
                if (_channelIndex == _channelSettings.MasterVideoSync)
                {
                    //wait for master channel to setup all the slaves
                    tries = 0;

                    int tot = 0;

                    int running = 0;

                    //find out how many master channels there are
                    for (int i = 1; i < DownloadPlayer.Channels.Count; i++)
                    {
                        if (DownloadPlayer.Channels[i].Settings.MasterVideoSync != _channelIndex) continue;
                        tot++;
                    }

                    LogWriter.WriteLine(channelIndex, "Master channel " + _channelIndex + " found " + tot + " slaves", LogMode.Verbose, SourceThread.MediaPlayer);

                    while (!DownloadPlayer.ModeShutdownApp)
                    {
                        running = 0;

                        for (int i = 1; i < DownloadPlayer.Channels.Count; i++)
                        {
                            // Each matching channel is cast to DownloadPlayerWindows.NativePlayer
                            // to read IsSyncReady. If a cast fails, the exception is logged below
                            // and the play event is not raised.
                            if (DownloadPlayer.Channels[i].Settings.MasterVideoSync == _channelIndex && ((DownloadPlayerWindows.NativePlayer)DownloadPlayer.Channels[i]).IsSyncReady)
                            {
                                running++;
                            }

                        }

                        if (running >= tot)
                        {
                            LogWriter.WriteLine(channelIndex, "Primary video all channels ready.", LogMode.Verbose, SourceThread.MediaPlayer);
                            break;
                        }

                        if (tries >= maxTries)
                        {
                            LogWriter.WriteLine(channelIndex, "Primary video channels failed to be ready in time.", LogMode.Verbose, SourceThread.MediaPlayer);
                            break;
                        }

                        tries++;
                        Thread.Sleep(10);
                    }

                    LogWriter.WriteLine(channelIndex, "Primary video raising play event.", LogMode.Verbose, SourceThread.MediaPlayer);

                    // Raised after a timeout as well, so playback starts with whichever slaves
                    // were ready by then.
                    Torrino.Shared.Player.App.PlayerEventHandler.OnStartSyncVideoPlayback();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
            finally
            {
                // Set whether setup succeeded or threw, so true only means the sync attempt has
                // ended.
                SyncReady = true;
            }
        }

        /// <summary>
        /// Set the clock source to sync in milliSeconds
        /// </summary>
        /// <param name="channelIndex">The player or channel index</param>
        public void SetSyncClock(int channelIndex)
        {
            try
            {
                // Attaches this graph to the master clock that has already been published. When no
                // clock is published yet it only logs and returns.
                if(DownloadPlayer.Video.ReferenceClock == null) { 
                    LogWriter.WriteLine(channelIndex, "SetSyncClock unable to set master clock.", LogMode.Verbose, SourceThread.MediaPlayer);
                    return;
                }

                _mediaFilter = (IMediaFilter)_graphBuilder;

                LogWriter.WriteLine(channelIndex, "SetSyncClock video setting default clock.", LogMode.Verbose, SourceThread.MediaPlayer);

                int hr = _mediaFilter.SetSyncSource(DownloadPlayer.Video.ReferenceClock);
                DsError.ThrowExceptionForHR(hr);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "SetSyncClock " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Add Direct Show Compressor DMO as a filter
        /// </summary>
        /// <param name="channelSettings">The chanel confituration defining the target device</param>
        public void AddCompressorLimiter(int channelIndex, ChannelConfiguration channelSettings)
        {
            // Does nothing unless compression is enabled for the channel. Devices in the given
            // category are listed, and the first whose friendly name exactly equals the compressor
            // name is added under COMPRESSOR_NAME_IN_GRAPH. If none matches, the method returns
            // without an error.
            if (!channelSettings.Compressor) return;    

            try
            {
                var dxInputDevices = new Guid("083863F1-70DE-11D0-BD40-00A0C911CE86");
                DsDevice[] allDevices = DsDevice.GetDevicesOfCat(dxInputDevices);
                DsDevice compressorDevice = null;
                var found = false;

                foreach (var d in allDevices)
                {
                    Console.WriteLine(d.Name.ToString());
                    if (FASSOFT_COMPRESSOR_NAME != d.Name.ToString()) continue;
                    found = true;
                    compressorDevice = d;
                    break;
                }

                if (!found) return;

                IBaseFilter filter = null;

                // The filter is created from the device moniker through the graph's IFilterGraph2
                // interface, which is a cast of the same graph object.
                int hr = (_graphBuilder as IFilterGraph2).AddSourceFilterForMoniker(compressorDevice.Mon, null, COMPRESSOR_NAME_IN_GRAPH, out filter);
                DsError.ThrowExceptionForHR(hr);

                _graphBuilder.AddFilter(filter, COMPRESSOR_NAME_IN_GRAPH);

                // The returned graph description is not used here.
                DebugFilterGraph();

                // -1 loads the channel's saved settings from "Channel<index>.compressor" in the
                // settings folder, if that file exists. 0 to 8 applies a built-in preset in
                // CompressorPresets order. Any other value leaves the filter at its defaults.
                if (channelSettings.CompressorIndex == -1)
                {
                    var fpath = Path.Combine(DownloadPlayer.GeneralSettings.SettingsPath, "Channel" + channelIndex + ".compressor");
                    if (File.Exists(fpath))
                    {
                        LoadCompressor(fpath);
                    }
                }
                else if (channelSettings.CompressorIndex >= 0 && channelSettings.CompressorIndex <= 8)
                {
                    var filterpreset = (IStaticFilterPreset)filter;
                    filterpreset.UsePreset(channelSettings.CompressorIndex);
                    var filterPersist = (IPersistStream)filter;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Switches the compressor in the live graph to another preset. Unlike AddCompressorLimiter
        /// it catches nothing, so errors reach the caller.
        /// </summary>
        public void SetCompressorIndex(int Index)
        {
            var filter = FilterGraphTools.FindFilterByName(_graphBuilder, COMPRESSOR_NAME_IN_GRAPH);
            var filterpreset = (IStaticFilterPreset)filter;
            filterpreset.UsePreset(Index);
            var filterPersist = (IPersistStream)filter;
        }

        /// <summary>
        /// Both file methods pass the file name and the compressor's graph name to
        /// FilterGraphTools. AddCompressorLimiter reads the same per-channel file when the index is
        /// -1.
        /// </summary>
        public void SaveCompressor(string filename)
        {
            FilterGraphTools.SaveFilterFile(_graphBuilder, filename, COMPRESSOR_NAME_IN_GRAPH);
        }

        public void LoadCompressor(string filename)
        {
            FilterGraphTools.LoadFilterFile(_graphBuilder, filename, COMPRESSOR_NAME_IN_GRAPH);
        }

        /// <summary>
        /// Delegates to Stop, which catches its own errors, so hr in the log line here stays 0.
        /// </summary>
        public void StopWhenReady(int channelIndex)
        {
            var hr = 0;
  
            try
            {
                Stop(channelIndex);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "StopWhenReady() Error hr=" + hr + "\n" + ex.ToString(), LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Runs the graph when the cached state says Paused and pauses it otherwise. The state is
        /// refreshed only by IsPlayerFinished, so two calls with no poll between them both pause.
        /// Returns -1 without a graph and 0 otherwise, even on failure.
        /// </summary>
        public int Pause()
        {
            try
            {
                if (_mediaCtrl == null)
                {
                    return -1;
                }

                if (_graphFilterState == FilterState.Paused)
                {
                    _mediaCtrl.Run();
                }
                else
                {
                    _mediaCtrl.Pause();
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "Pause() " + ex, LogMode.Error, SourceThread.MediaPlayer);
                return 0;
            }
        }

        /// <summary>
        /// Starts or resumes the existing graph without rebuilding it. Returns -1 when no graph
        /// exists, and 0 otherwise, including when Run fails.
        /// </summary>
        public int Play(int channelIndex)
        {
            var hr = 0;

            try
            {
                if (_graphBuilder == null)
                {
                    LogWriter.WriteLine(channelIndex, "SetGraphBuilderRun() Null Reference, Not Ready.", LogMode.Warning, SourceThread.MediaPlayer);
                    return -1;
                }

                hr = (_graphBuilder as IMediaControl).Run();
                DsError.ThrowExceptionForHR(hr);
                LogWriter.WriteLine(channelIndex, "SetGraphBuilderRun() Playing", LogMode.Information, SourceThread.MediaPlayer);
                return 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return 0;
            }
        }

        /// <summary>
        /// Seeks to a percentage of the stop position. The stop is divided by 100 first and the
        /// percentage is truncated to a whole number. A stop of 1,800,000,000 (180 s) with 25.7
        /// gives 18,000,000 × 25 = 450,000,000, which is 45 s.
        /// </summary>
        public void Seek(int channelIndex, float posPercent)
        {
            var hr = 0;

            try
            {
                if (_mediaSeek == null)
                {
                    return;
                }

                long p, sp;
                _mediaSeek.GetPositions(out p, out sp);

                var target = ((sp/100)*(long)posPercent);

                hr = _mediaSeek.SetPositions(new DsLong(target), AMSeekingSeekingFlags.AbsolutePositioning, new DsLong(sp), AMSeekingSeekingFlags.AbsolutePositioning);
                DsError.ThrowExceptionForHR(hr);
                
                // Setting _lastPosition just below the target lets the next IsPlayerFinished poll
                // see progress, even after a backwards seek.
                _lastPosition = target - 1; //don't end because we seeked.

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "Seek() "+ ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Returns true at the first end condition met, in this order: no graph, graph stopped, no
        /// seeking interface, or rate off 1 by more than 1%. Then wall-clock past the end (GetTime
        /// mode only), position within the crossfade of the item's duration, position at or past
        /// the graph duration, or position not advancing. Exceptions return false, so an error is
        /// never reported as finished.
        /// </summary>
        public bool IsPlayerFinished(int channelIndex, QueryPlaybackMethod queryMethod, ref PlayItem media)
        {
            try
            {
                long p = 0;

                if (_mediaCtrl == null)
                {   
                    LogWriter.WriteLine(channelIndex, "PlayerFinished() mediaCtrl = null", LogMode.Verbose, SourceThread.MediaPlayer);
                    return true;
                }

                // Waits up to 500 ms for the state, and only trusts an S_OK result for the stopped
                // test. The state is also stored for Pause.
                if (_mediaCtrl.GetState(500, out _graphFilterState) == 0)
                {   
                    if (_graphFilterState == FilterState.Stopped) // if the graph has stopped
                    {
                        LogWriter.WriteLine(channelIndex, "PlayerFinished() FilterGraph Completed", LogMode.Verbose, SourceThread.MediaPlayer);
                        return true;
                    }
                }

                if (_mediaSeek == null)
                {
                    LogWriter.WriteLine(channelIndex, "PlayerFinished() mediaSeek = null", LogMode.Verbose, SourceThread.MediaPlayer);
                    return true;
                }

                // The rate read here is also kept in _graphPlaybackRate.
                _mediaSeek.GetRate(out _graphPlaybackRate);
                if (Math.Abs(_graphPlaybackRate - 1) > 0.01) // check the playback rate. If more than 1% deviation end
                {
                    LogWriter.WriteLine(channelIndex, "PlayerFinished() mediaPos rate = " + _graphPlaybackRate, LogMode.Verbose, SourceThread.MediaPlayer);
                    return true;
                }
              
                long d;
                _mediaSeek.GetDuration(out d); // get the total duration of the graph

                long cpsp;
                long position;
                _mediaSeek.GetPositions(out cpsp, out position);
                p = cpsp / 10000000; // get the current position of the graph in seconds

                int v;
                _basicAudio?.get_Volume(out v); // get the current volume of the graph

                // The position in seconds is written back through the ref parameter on every poll
                // that gets this far.
                media.PositionInSeconds = p;

                // Adverts are checked against their full length. Other items count as finished
                // CrossfadeSettings.Duration seconds before their end.
                var cf = media.IsAdvert ? (long)0 : CrossfadeSettings.Duration;

                if(queryMethod == QueryPlaybackMethod.GetTime)
                {
                    // GetTime mode compares wall-clock time, as whole seconds since DateTime's
                    // zero point, with the item's end time minus its crossfade. It skips every
                    // position check below.
                    var tn = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;

                    Console.WriteLine("Player Finished " + tn + " " + media.EndTimeInSeconds);

                    if ((tn) > (media.EndTimeInSeconds - media.CrossFade))
                    {
                        return true;
                    }
                    
                    return false;
                }
                
                // Position and duration are whole seconds here. With a 180-second item and a
                // 5-second crossfade, position 175 meets this test and 176 meets the next one.
                if (p == media.DurationInSeconds - cf) // if the position is equal in seconds to the duration in seconds - crossfade in seconds
                {
                    LogWriter.WriteLine(channelIndex, "PlayerFinished() Position equals duration less crossFade. Position In Secs: " + p + ", Duration In Secs: " + media.DurationInSeconds + ", Crossfade: " + cf, LogMode.Verbose, SourceThread.MediaPlayer);
                    return true;
                }

                if (p > media.DurationInSeconds - cf) // if the position is greater in seconds than the duration in seconds - crossfade in seconds
                {
                    LogWriter.WriteLine(channelIndex, "PlayerFinished() Position greater than duration less crossFade. Position In Secs: " + p + ", Duration In Secs: " + media.DurationInSeconds + ", Crossfade: " + cf, LogMode.Verbose, SourceThread.MediaPlayer);
                    return true;
                }
  
                // These two compare raw 100-nanosecond values with the graph's own duration. They
                // catch a file that ends before DurationInSeconds says it should.
                if (cpsp == d) // if the position is equal to the total duration
                {
                    LogWriter.WriteLine(channelIndex, "PlayerFinished() Position equals graph duration. Position: " + cpsp + ", Duration: " + d, LogMode.Verbose, SourceThread.MediaPlayer);
                    return true;
                }

                if (cpsp > d)
                {
                    LogWriter.WriteLine(channelIndex, "PlayerFinished() Position exceeds graph duration. Position: " + cpsp + ", Duration: " + d, LogMode.Verbose, SourceThread.MediaPlayer);
                    return true;
                }
                   
                // The raw position must strictly increase between polls, so a repeated value, as
                // from a stalled or paused graph, counts as finished. Play resets _lastPosition to
                // -1, and Seek sets it just below the target, so the next poll passes.
                if (cpsp > _lastPosition) // if position is greater than the last position store the last position
                {
                    _lastPosition = cpsp;
                }
                else // position is not incrementing, end the file
                {
                    LogWriter.WriteLine(channelIndex, "PlayerFinished() Last position has not been updated. Positon: " + cpsp + ", LastPosition: " + _lastPosition, LogMode.Verbose, SourceThread.MediaPlayer);
                    return true;
                }

                return false;

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return false;
            }
        }

        /// <summary>
        /// Remote a filter from the chain
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private bool RemoveFilterByName(int channelIndex, string filterName)
        {
            // An empty name counts as success. Otherwise filters are enumerated one at a time and
            // the first whose name matches is removed. A name that is not found still returns
            // true; only an exception returns false.
            if (string.IsNullOrEmpty(filterName))
            {
                return true;
            }

            IBaseFilter filterToRemove = null;
            var foundFilter = false;

            LogWriter.WriteLine(channelIndex, "RemoveFilterByName() Removing " + filterName, LogMode.Verbose, SourceThread.MediaPlayer);

            try
            {
                if (_graphBuilder == null)
                {
                    throw new ArgumentNullException("graphBuilder");
                }

                int hr = _graphBuilder.EnumFilters(out IEnumFilters enumFilters);
                if (hr == 0)
                { // S_OK
                    var filters = new IBaseFilter[1];
                    // Next is asked for one filter per call and returns 0 (S_OK) while filters
                    // remain.
                    while (enumFilters.Next(filters.Length, filters, IntPtr.Zero) == 0)
                    {

                        hr = filters[0].QueryFilterInfo(out FilterInfo filterInfo);

                        if (hr == 0)
                        { // S_OK
                            // QueryFilterInfo adds a reference to the owning graph, which is
                            // released straight away.
                            if (filterInfo.pGraph != null)
                            {
                                Marshal.ReleaseComObject(filterInfo.pGraph);
                            }

                            // Names of 127 characters or more are compared on their first 127
                            // characters, because FilterInfo holds the filter name in a fixed
                            // 128-character buffer that can cut it short.
                            if (filterName.Length >= 127)
                            {
                                if (filterInfo.achName.StartsWith(filterName.Substring(0, 127)))
                                {
                                    filterToRemove = filters[0];
                                    foundFilter = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (filterInfo.achName.Equals(filterName))
                                {
                                    filterToRemove = filters[0];
                                    foundFilter = true;
                                    break;
                                }
                            }
                        }

                        // A filter that did not match is released here. A matched one leaves the
                        // loop before this line and is released after the removal below.
                        if (filters[0] != null)
                        {
                            Marshal.ReleaseComObject(filters[0]);
                        }
                    }

                    if (filterToRemove != null && foundFilter)
                    {
                        hr = _graphBuilder.RemoveFilter(filterToRemove);
                        DsError.ThrowExceptionForHR(hr);
                    }

                    if (filters[0] != null)
                    {
                        Marshal.ReleaseComObject(filters[0]);
                        filters = null;
                    }

                    if (filterToRemove != null && foundFilter)
                    {
                        Marshal.ReleaseComObject(filterToRemove);
                        filterToRemove = null;
                    }

                    if (enumFilters != null)
                    {
                        Marshal.ReleaseComObject(enumFilters);
                        enumFilters = null;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "RemoveFilterByName() " + filterName + " " + ex, LogMode.Error, SourceThread.MediaPlayer);
                return false;
            }
        }

        /// <summary>
        /// Debug the current direct show chain
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public string DebugFilterGraph()
        {
            // Builds a one-line list of filter names joined by " <-- " in enumeration order and
            // strips the trailing separator. With an empty graph the Substring length is negative
            // and throws; the catch logs it and returns the empty string, as it also does when no
            // graph exists.
            var strOut = "";
           
            try
            {
                if (_graphBuilder == null)
                {
                    throw new ArgumentNullException("graphBuilder");
                }

                int hr = _graphBuilder.EnumFilters(out IEnumFilters enumFilters);

                if (hr == 0) // S_OK
                {
                    var filters = new IBaseFilter[1];
                    while (enumFilters.Next(filters.Length, filters, IntPtr.Zero) == 0)
                    {
                        hr = filters[0].QueryFilterInfo(out FilterInfo filterInfo);

                        if (hr == 0) // S_OK
                        {
                            if (filterInfo.pGraph != null)
                            {
                                Marshal.ReleaseComObject(filterInfo.pGraph);
                            }

                            strOut = strOut + filterInfo.achName + " <-- ";
                        }

                        Marshal.ReleaseComObject(filters[0]);
                    }
                    Marshal.ReleaseComObject(enumFilters);
                }

                return strOut.Substring(0, strOut.Length - " <-- ".Length);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(_channelIndex, "DebugFilterGraph() " + e, LogMode.Error, SourceThread.MediaPlayer);
                return strOut;
            }
        }

        /// <summary>
        /// Places the video at the owner window's top-left corner with the given width and height.
        /// Returns at once when no video window was configured, for example for audio-only items.
        /// </summary>
        public void IVideoWindowResize(int channelIndex, int x, int y, int width, int height, IntPtr handle)
        {
            try
            {
                if (_videoWindow == null)
                {
                    return;
                }

                var hr = _videoWindow.SetWindowPosition(0, 0, width, height);

                DsError.ThrowExceptionForHR(hr);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(_channelIndex, "ResizeVideoWindow() " + e, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Not used with DirectShow
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public void VideoView(object view)
        {
            throw new InvalidOperationException("You can't use VideoView in the DirectShow player");
        }

        /// <summary>
        /// Prepare the IVideo Filter Graph Docs @ http://msdn.microsoft.com/en-us/library/dd377218(VS.85).aspx
        /// </summary>
        private void SetConfigureIVideoFilter(int channelIndex, int width, int height, IntPtr handle)
        {
            try
            {
                LogWriter.WriteLine(channelIndex, "SetConfigureIVideoFilter() Configuring Ivideo Mode", LogMode.Verbose, SourceThread.MediaPlayer);
                
                // IBasicVideo and IVideoWindow are casts of the graph and are fetched only when
                // null. ReleaseIVideo clears them during CleanUp, so each new graph gets fresh
                // casts.
                if (_basicVideo == null)
                {
                    LogWriter.WriteLine(channelIndex, "SetConfigureIVideoFilter() Getting IBasicVideo", LogMode.Verbose, SourceThread.MediaPlayer);
                    _basicVideo = (IBasicVideo)_graphBuilder;
                }

                if (_videoWindow == null)
                {
                    LogWriter.WriteLine(channelIndex, "SetConfigureIVideoFilter() Getting IVideoWindow", LogMode.Verbose, SourceThread.MediaPlayer);
                    _videoWindow = (IVideoWindow)_graphBuilder;
                }

                // Owner
                VideoPutOwner(channelIndex, handle);

                //WindowsStyle
                VideoWindowsStyle(channelIndex);

                // Size and Position
                IVideoWindowResize(channelIndex, 0, 0, width, height, handle);

                // Full Screen Disabled
                VideoFullScreenDisabled(channelIndex);

                // Hide Cursor
                VideoHideCursor(channelIndex);

                // Make Visible
                VideoPutVisible(channelIndex);

                // Auto Show
                VideoAutoShow(channelIndex);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "SetConfigureIVideoFilter() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Setup the Ivideo handle for the native window
        /// </summary>
        /// <param name="handle">The window handle</param>
        private void VideoPutOwner(int channelIndex, IntPtr handle)
        {
            try
            {
                int hr;

                IntPtr owner;
                hr = _videoWindow.get_Owner(out owner);
                // put_Owner is called only when the current owner differs from the requested
                // handle.
                if(owner != handle)
                {
                    LogWriter.WriteLine(channelIndex, "IVideoPutOwner() Configuring Ivideo Mode " + handle, LogMode.Verbose, SourceThread.MediaPlayer);
                    hr = _videoWindow.put_Owner(handle);
                    LogWriter.WriteLine(channelIndex, "IVideoPutOwner() Configuring Ivideo Mode result " + hr, LogMode.Verbose, SourceThread.MediaPlayer);
                    DsError.ThrowExceptionForHR(hr);
                }

                owner = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "IVideoPutOwner() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Setup the Ivideo Styling for the native window
        /// </summary>
        private void VideoWindowsStyle(int channelIndex)
        {
            try
            {
                LogWriter.WriteLine(channelIndex, "IVideoWindowsStyle() Configuring Ivideo WindowStyle", LogMode.Verbose, SourceThread.MediaPlayer);
                // Child with ClipSiblings makes the video a child of the owner window that does
                // not paint over sibling windows.
                var hr = _videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings);
                DsError.ThrowExceptionForHR(hr);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "IVideoWindowsStyle() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Disable Direct Show rendering in full screen mode
        /// </summary>
        private void VideoFullScreenDisabled(int channelIndex)
        {
            try
            {
                LogWriter.WriteLine(channelIndex, "IVideoFullScreenDisabled() Configuring Ivideo FullScreen Mode", LogMode.Verbose, SourceThread.MediaPlayer);
                // Keeps the video inside the owner window instead of letting the renderer take the
                // whole screen.
                var hr = _videoWindow.put_FullScreenMode(OABool.False);
                DsError.ThrowExceptionForHR(hr);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "IVideoFullScreenDisabled() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Force Hide the mouse cursor
        /// </summary>
        private void VideoHideCursor(int channelIndex)
        {
            try
            {
                LogWriter.WriteLine(channelIndex, "IVideoHideCursor() Configuring Ivideo Hide Cursor", LogMode.Verbose, SourceThread.MediaPlayer);
                // Hides the mouse cursor while it is over the video window.
                var hr = _videoWindow.HideCursor(OABool.True);
                DsError.ThrowExceptionForHR(hr);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "IVideoHideCursor() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Set the window to be visable
        /// </summary>
        private void VideoPutVisible(int channelIndex)
        {
            try
            {
                LogWriter.WriteLine(channelIndex, "IVideoPutVisible() Configuring Ivideo Ensure Visible", LogMode.Verbose, SourceThread.MediaPlayer);
                var hr = _videoWindow.put_Visible(OABool.True);
                DsError.ThrowExceptionForHR(hr);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "IVideoPutVisible() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Auto show the window
        /// </summary>
        private void VideoAutoShow(int channelIndex)
        {
            try
            {
                LogWriter.WriteLine(channelIndex, "IVideoAutoShow() Configuring Ivideo Enable AutoShow", LogMode.Verbose, SourceThread.MediaPlayer);
                // AutoShow lets the window appear by itself when the graph starts running.
                var hr = _videoWindow.put_AutoShow(OABool.True);
                DsError.ThrowExceptionForHR(hr);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "IVideoAutoShow() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        ///  Create a new DirectShow graph
        /// </summary>
        private void SetGraphBuilder(int channelIndex)
        {
            try
            {
                // Creates a new filter graph manager COM object and overwrites the previous
                // reference. Init calls CleanUp first, so the earlier graph has already been
                // dropped.
                LogWriter.WriteLine(channelIndex, "SetGraphBuilder() Creating new instance of IGraphBuilder", LogMode.Verbose, SourceThread.MediaPlayer);
                // Creates the filter graph manager.
                _graphBuilder = (IGraphBuilder)new FilterGraph();
                Count++;
                LogWriter.WriteLine(channelIndex, "SetGraphBuilder() Creating new graph counter is " + Count, LogMode.Verbose, SourceThread.MediaPlayer);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "SetGraphBuilder() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Adds a filter to a chain for each pin that needs to be connected
        /// Similar to RenderFile and RenderStream.
        /// It is simpler to use in that the application does not need to know the media type of the pin
        /// required to be connected
        /// </summary>
        private void SetGraphBuilderRenderTarget(int channelIndex, string fileName)
        {
            try
            {
                    LogWriter.WriteLine(channelIndex, "SetGraphBuilderRenderTarget() Rendering File " + fileName, LogMode.Verbose, SourceThread.MediaPlayer);

                    // RenderFile builds the whole playback chain for the file and reuses filters
                    // already in the graph where it can. _lastMediaUrl is updated only when it
                    // succeeds.
                    int hr = _graphBuilder.RenderFile(fileName, null);
                    DsError.ThrowExceptionForHR(hr);
                    _lastMediaUrl = fileName;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "SetGraphBuilderRenderTarget() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Does not change the current playback position and plays from a current or paused state
        /// </summary>
        public void SetGraphBuilderRun(int channelIndex)
        {
            try
            {
                // Uses the graph directly, so calling this before any graph exists throws and the
                // error is logged.
                int hr = (_graphBuilder as IMediaControl).Run();
                DsError.ThrowExceptionForHR(hr);
                LogWriter.WriteLine(channelIndex, "SetGraphBuilderRun() Playing " + hr, LogMode.Verbose, SourceThread.MediaPlayer);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "SetGraphBuilderRun() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        private void SetGraphBuilderMediaControls()
        {
            try
            {
                // All three interfaces are casts of the current graph object, so they are valid
                // only as long as that graph is, and a null graph leaves them null.
                _mediaCtrl = (IMediaControl)_graphBuilder;
                _basicAudio = (IBasicAudio)_graphBuilder;
                _mediaSeek = (IMediaSeeking)_graphBuilder;

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "SetGraphBuilderMediaControls() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }
        private void SetAudioBalance(int channelIndex, StereoChannel balance)
        {
            try
            {
                var hr = 0;

                // Left and Right send all sound to one speaker; any other value centres it. The
                // balance is read back afterwards for the log.
                switch (balance)
                {
                    case StereoChannel.Left:
                        LogWriter.WriteLine(channelIndex, "SetAudioBalance() Setting Audio Balance " + balance + " " + BalanceLeft, LogMode.Verbose, SourceThread.MediaPlayer);
                        hr = _basicAudio.put_Balance(BalanceLeft);
                        DsError.ThrowExceptionForHR(hr);
                        break;

                    case StereoChannel.Right:
                        LogWriter.WriteLine(channelIndex, "SetAudioBalance() Setting Audio Balance " + balance + " " + BalanceRight, LogMode.Verbose, SourceThread.MediaPlayer);
                        _basicAudio.put_Balance(BalanceRight);
                        DsError.ThrowExceptionForHR(hr);
                        break;

                    default:
                        LogWriter.WriteLine(channelIndex, "SetAudioBalance() Setting Audio Balance " + balance + " " + BalanceCenter, LogMode.Verbose, SourceThread.MediaPlayer);
                        _basicAudio.put_Balance(BalanceCenter);
                        DsError.ThrowExceptionForHR(hr);
                        break;
                }

                int balAmt;
                hr = _basicAudio.get_Balance(out balAmt);
                LogWriter.WriteLine(channelIndex, "SetAudioBalance() Getting Balance " + balAmt, LogMode.Verbose, SourceThread.MediaPlayer);

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "SetAudioBalance() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Set the Audio Fade Level
        /// </summary>
        public void SetAudioFade(int channelIndex, MediaType mType, int masterVolume, int advertAdjustment)
        {
            try
            {
                // Sets the starting volume for the item type. Music uses the master percentage.
                // Adverts add the advert adjustment, so 90 + 20 = 110 is clamped by SetVolume to
                // full level. Visual items get MuteVolume written directly in raw hundredths of a
                // decibel. Other types leave the volume unchanged.
                switch (mType)
                {
                    case MediaType.Music: //Music
                        LogWriter.WriteLine(channelIndex, "SetAudioFade() Setting Audio Crossfade " + mType + " to max " + masterVolume + "% " + _id, LogMode.Verbose, SourceThread.MediaPlayer);
                        SetVolume(masterVolume);
                        break;
                    case MediaType.Advert: //Advert
                        LogWriter.WriteLine(channelIndex, "SetAudioFade() Setting Audio Crossfade " + mType + " to max " + masterVolume + " + " + advertAdjustment + "% " + _id, LogMode.Verbose, SourceThread.MediaPlayer);
                        SetVolume(masterVolume + advertAdjustment);
                        break;
                    case MediaType.Visual: //Visual
                        LogWriter.WriteLine(channelIndex, "SetAudioFade() Setting Audio Crossfade " + mType + " to min " + CrossfadeSettings.MuteVolume + "% " + _id, LogMode.Verbose, SourceThread.MediaPlayer);
                        _basicAudio?.put_Volume(CrossfadeSettings.MuteVolume);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "SetAudioFade()  " + _id + " " +  ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Set the playback rate
        /// </summary>
        /// <param name="channelIndex">The player channel index</param>
        private void SetPlaybackRate(int channelIndex)
        {
            try
            {
                // Forces normal speed and throws into the log if the read-back rate differs from 1
                // by more than 0.01. It then seeks to the start while keeping the current stop
                // position.
                LogWriter.WriteLine(channelIndex, "SetPlaybackRate() Setting Playback Rate " + DefaultPlaybackRate, LogMode.Verbose, SourceThread.MediaPlayer);

                var hr = _mediaSeek.SetRate(DefaultPlaybackRate);
                DsError.ThrowExceptionForHR(hr);

                double getValue;

                _mediaSeek.GetRate(out getValue);
                LogWriter.WriteLine(channelIndex, "SetPlaybackRate() Getting Playback Rate " + getValue, LogMode.Verbose, SourceThread.MediaPlayer);

                if (Math.Abs(getValue - DefaultPlaybackRate) > 0.01)
                {
                    throw new Exception("SetPlaybackRate() Failed to SetPlaybackRate " + getValue);
                }

                var start = new DsLong(0);

                long rt;
                hr = _mediaSeek.GetStopPosition(out rt);

                var end = new DsLong(rt);

                hr = _mediaSeek.SetPositions(start, AMSeekingSeekingFlags.AbsolutePositioning, end, AMSeekingSeekingFlags.AbsolutePositioning);
                DsError.ThrowExceptionForHR(hr);

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "SetPlaybackRate() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Parse the comma seperated list of custom filter Guids as a string i.e. "{083863F1-70DE-11D0-BD40-00A0C911CE86}"
        /// They will be inserted in the sequence given
        /// </summary>
        /// <param name="customFilters">The comma seperated list of guids of directshow filters to add</param>
        private void SetGraphBuilderInsertCustomFilters(int channelIndex, string customFilters)
        {
            try
            {
                // Each comma-separated entry must parse as a GUID, and filters are added in list
                // order. The first entry that fails to parse or add stops the remaining ones,
                // leaving only a log line.
                if (string.IsNullOrEmpty(customFilters))
                {
                    return;
                }

                foreach (var filterGuidString in customFilters.Split(Convert.ToChar(",")))
                {
                    var filter = FilterGraphTools.AddFilterFromClsid(_graphBuilder, new Guid(filterGuidString), filterGuidString);
                    LogWriter.WriteLine(channelIndex, "Custom Filter Inserted " + filterGuidString, LogMode.Verbose, SourceThread.MediaPlayer);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "SetGraphBuilderInsertCustomFilters " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Read filter list of deveices and
        /// add the new item to the directshow filter chain
        /// </summary>
        /// <param name="targetSoundCard">The target sound card to unit directShow from</param>
        /// <param name="dsSoundCardDevices">Available DirectShow dsSoundcard Device List</param>
        private void SetSoundCard(int channelIndex, string targetSoundCard, string lastSoundCard, DsDevice[] dsSoundCardDevices)
        {
            
            try
            {
                // A changed renderer name removes the old renderer from the graph by name before
                // the new one is added.
                if (targetSoundCard != lastSoundCard)
                {
                    ReleaseSoundCard(channelIndex, lastSoundCard, true);
                }

                // A missing name and a renderer not found in dsSoundCardDevices both throw inside
                // this try. They end as log lines, and Init carries on without a renderer.
                if (string.IsNullOrEmpty(targetSoundCard))
                {
                    throw new Exception("No sound card selected");
                }

                // An existing renderer filter is kept as it is. CleanUp's ReleaseSoundCard clears
                // it, so each new graph gets its own.
                if (_soundCardFilter != null)
                {
                    return;
                }

                // use the sound card selected in the media info object
                LogWriter.WriteLine(channelIndex, "Init() Adding AudioRenderer " + targetSoundCard, LogMode.Verbose, SourceThread.MediaPlayer);

                _soundCardFilter = FilterGraphTools.AddSoundCardByName(channelIndex, _graphBuilder, FilterCategory.AudioRendererCategory, targetSoundCard, dsSoundCardDevices);

                if (_soundCardFilter != null)
                {
                    Guid id;
                    int hr = _soundCardFilter.GetClassID(out id);
                    DsError.ThrowExceptionForHR(hr);
                    LogWriter.WriteLine(channelIndex, "Init() AudioRenderer Added ClassId " + id, LogMode.Verbose, SourceThread.MediaPlayer);
                    _lastAudioRenderer = targetSoundCard;
                }
                else
                {
                    LogWriter.WriteLine(channelIndex, "Init() AudioRenderer " + targetSoundCard + " not found", LogMode.Error, SourceThread.MediaPlayer);
                    throw new Exception("Sound card not found: " + targetSoundCard);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "SetSoundCard() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Show the compressor property page
        /// </summary>
        /// <param name="handle">Display window handle</param>
        public bool ShowCompressorPropeties(IntPtr handle)
        {
            // Returns false when the compressor is not in the graph; otherwise opens its property
            // pages owned by the given window.
            _graphBuilder.FindFilterByName(COMPRESSOR_NAME_IN_GRAPH, out var filter);

            if (filter != null)
            { 
                ShowFilterPropertyPage(filter, handle, FASSOFT_COMPRESSOR_NAME.ToUpper()); 
                return true;
            }

            return false;

        }

        /// <summary>
        /// Show filter page property of an IBaseFilter
        /// </summary>
        /// <param name="filter">The target filter to show the property page for</param>
        /// <param name="parent">Hande to parent window to target the property page to</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private void ShowFilterPropertyPage(IBaseFilter filter, IntPtr parent, string FilterFriendlyName)
        {
            int hr = 0;

            if (filter == null) throw new ArgumentNullException("filter");

            // Filters without ISpecifyPropertyPages are skipped silently.
            if (HasPropertyPages(filter))
            {
                FilterInfo filterInfo;

                hr = filter.QueryFilterInfo(out filterInfo);
                DsError.ThrowExceptionForHR(hr);

                if (filterInfo.pGraph != null) Marshal.ReleaseComObject(filterInfo.pGraph);

                DsCAUUID caGUID;

                hr = (filter as ISpecifyPropertyPages).GetPages(out caGUID);
                DsError.ThrowExceptionForHR(hr);

                try
                {
                    object[] objs = new object[1];
                    objs[0] = filter;

                    // OleCreatePropertyFrame shows a modal frame, so this call returns only after
                    // the user closes it. The page CLSID array from GetPages is freed in finally
                    // either way.
                    SafeNativeMethods.OleCreatePropertyFrame(
                        parent,
                        0,
                        0,
                        filterInfo.achName.ToString(),
                        objs.Length,
                        objs,
                        caGUID.cElems,
                        caGUID.pElems,
                        0,
                        0,
                        IntPtr.Zero
                    );
                }
                finally
                {
                    Marshal.FreeCoTaskMem(caGUID.pElems);
                }
            }
        }

        public static bool HasPropertyPages(IBaseFilter filter)
        {
            if (filter == null) throw new ArgumentNullException("filter");
            return filter is ISpecifyPropertyPages;
        }

        /// <summary>
        /// Detach from the sound car and free up resorces.
        /// Allows for swithcing of sound cards
        /// </summary>
        private void ReleaseSoundCard(int channelIndex, string lastSoundCard, bool removeFromGraph)
        {
            try
            {
                // we remove the filter so we can load a new sound card
                if (!string.IsNullOrEmpty(lastSoundCard))
                {
                    // CleanUp passes false and skips removal because the whole graph is about to
                    // be dropped. SetSoundCard passes true to swap renderers by name.
                    if (removeFromGraph)
                    {
                        RemoveFilterByName(channelIndex, lastSoundCard);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "ReleaseSoundCard() LastSoundCard Error " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }

            try
            {
                if (_soundCardFilter == null)
                {
                    return;
                }

                LogWriter.WriteLine(channelIndex, "ReleaseSoundCard() IBaseFilter", LogMode.Verbose, SourceThread.MediaPlayer);
                // The COM reference is released here, and the field is cleared in finally even if
                // the release throws.
                Marshal.ReleaseComObject(_soundCardFilter);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "ReleaseSoundCard() SoundCardFilter Error " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
            finally
            {
                _soundCardFilter = null;
            }
        }

        /// <summary>
        /// Release unmanged resorces for the video player
        /// </summary>
        private void ReleaseIVideo(int channelIndex)
        {
            // Only the managed references are cleared. Both interfaces are casts of the graph,
            // which ReleaseGraphBuilder drops afterwards.
            try
            {
                if (_basicVideo != null)
                {
                    LogWriter.WriteLine(channelIndex, "ReleaseIVideo() IBasicVideo", LogMode.Verbose, SourceThread.MediaPlayer);
                    _basicVideo = null;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "ReleaseIVideo() basicVideo Error " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }

            try
            {
                if (_videoWindow != null)
                {
                    LogWriter.WriteLine(channelIndex, "ReleaseIVideo() IVideoWindow", LogMode.Verbose, SourceThread.MediaPlayer);
                    _videoWindow = null;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "ReleaseIVideo() IVideoWindow Error " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Release unmanged resorces for the media player controls
        /// </summary>
        private void ReleaseMediaControls(int channelIndex)
        {
            // As with the video interfaces, these fields are only set to null; ReleaseComObject is
            // not called on them.
            try
            {
                if (_mediaCtrl != null)
                {
                    LogWriter.WriteLine(channelIndex, "ReleaseIVideo() IMediaControl", LogMode.Verbose, SourceThread.MediaPlayer);
                    _mediaCtrl = null;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "ReleaseIVideo() IMediaControl Error" + ex, LogMode.Error, SourceThread.MediaPlayer);
            }

            try
            {
                if (_mediaEvt != null)
                {
                    LogWriter.WriteLine(channelIndex, "ReleaseIVideo() IMediaEventEx", LogMode.Verbose, SourceThread.MediaPlayer);
                    _mediaEvt = null;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "ReleaseIVideo() IMediaEventEx Error" + ex, LogMode.Error, SourceThread.MediaPlayer);
            }

            try
            {
                if (_mediaSeek != null)
                {
                    LogWriter.WriteLine(channelIndex, "ReleaseIVideo() IMediaSeeking", LogMode.Verbose, SourceThread.MediaPlayer);
                    _mediaSeek = null;
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "ReleaseIVideo() IMediaSeeking Error" + ex, LogMode.Error, SourceThread.MediaPlayer);
            }

            try
            {
                if (_basicAudio != null)
                {
                    LogWriter.WriteLine(channelIndex, "ReleaseIVideo() IBasicAudio", LogMode.Verbose, SourceThread.MediaPlayer);
                    _basicAudio = null;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "ReleaseIVideo() IBasicAudio Error" + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Release unmanged resorces for the graph builder
        /// </summary>
        private void ReleaseGraphBuilder(int channelIndex)
        {
            try
            {
                // Drops the graph reference and lowers Count without calling ReleaseComObject;
                // CleanUp forces a garbage collection right after.
                if (_graphBuilder == null)
                {
                    return;
                }

                LogWriter.WriteLine(channelIndex, "ReleaseGraphBuilder() IGraphBuilder", LogMode.Verbose, SourceThread.MediaPlayer);
                _graphBuilder = null;
                Count--;
                LogWriter.WriteLine(channelIndex, "ReleaseGraphBuilder() Disposing graphBuilder counter is " + Count, LogMode.Verbose, SourceThread.MediaPlayer);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "ReleaseGraphBuilder() Error" + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Force a garbage collection
        /// </summary>
        private static void GarbageCollection(int channelIndex)
        {
            try
            {
                GC.Collect();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "GarbageCollection() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        private int CalculateCrossFade(int channelIndex, int crossFade)
        {
            try
            {
                // Turns a crossfade length in seconds into milliseconds per step. 5 seconds with
                // 50 steps gives 5000 / 50 = 100 ms, and integer division makes 5 seconds with 30
                // steps 166 ms. A length of 0 gives 0. A Steps of 0 throws DivideByZeroException,
                // which is logged and also gives 0.
                if (crossFade == 0)
                {
                    return 0;
                }

                return (crossFade * 1000) / CrossfadeSettings.Steps;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "CalculateCrossFade() " + ex, LogMode.Error, SourceThread.MediaPlayer);
                return 0;
            }
        }

        /// <summary>
        /// Clean up and release the graph
        /// </summary>
        /// <param name="channelIndex">The player or channel index</param>
        private void CleanUp(int channelIndex)
        {
            try
            {
                // The fade thread is aborted first so it no longer steps the volume while
                // interfaces are cleared. The graph is stopped before its interfaces are dropped,
                // and the sound card is released without removal since the graph goes with it.
                // Each step catches its own errors, so CleanUp also runs on a player that was
                // never built.
                LogWriter.WriteLine(channelIndex, "CleanUp() Disposing of GraphBuilder", LogMode.Verbose, SourceThread.MediaPlayer);

                AbortFadeThread();
                StopWhenReady(channelIndex);
                ReleaseMediaControls(channelIndex);
                ReleaseSoundCard(channelIndex, _lastAudioRenderer, false);
                ReleaseIVideo(channelIndex);
                ReleaseGraphBuilder(channelIndex);
                GarbageCollection(channelIndex);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "CleanUp() " + ex, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// COM interface on the compressor filter for counting, naming and selecting its built-in
        /// presets. Only UsePreset is called in this class, with the channel's CompressorIndex or
        /// the SetCompressorIndex argument.
        /// </summary>
        [ComImport,
        Guid("36A22460-0CC9-11D0-8574-00A0C9053912"), 
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        System.Security.SuppressUnmanagedCodeSecurity]
        interface IStaticFilterPreset
        {
            [PreserveSig]
            int GetPresetCount(out long piCount);

            [PreserveSig]
            int GetPresetName(long index, [MarshalAs(UnmanagedType.LPWStr)] out string pszName, short cchName);

            [PreserveSig]
            int UsePreset(long index);

        }

    }
}
