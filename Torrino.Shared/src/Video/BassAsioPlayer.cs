/*
 * Plays one audio file per call through an ASIO output channel using BASS: Play opens the file as
 * a float decode stream, adds it to a mixer and starts the ASIO device, and later calls adjust
 * volume, pause, seek and report when playback should hand over. Two players with different player
 * indexes share one entry in Asio.SoundCards[device].Decoders[channel], which holds the mixer
 * handle and two stream slots: Stream1 for player index 1 and Stream2 for any other. Each method
 * first selects DeviceId, since BASS ASIO calls act on the device selected for the calling thread.
 * Init or Play must set the settings and item before Fade, SetAudioFade or IsPlayerFinished are
 * used, and only Play opens a stream. Integer results use 0 for success and -1 for failure.
 */
using System;
using System.Drawing;
using System.Threading;
using Torrino.Shared.Common;
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using Torrino.Shared.Video;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Enc;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.BassAsio;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// Implements the video player interface for audio only: the window, video view and compressor
    /// members do nothing, return false or throw.
    /// </summary>
    public class BassAsioPlayer : IVideoMediaPlayer, IDisposable
    {


        /// <summary>
        /// Handle of the current decode stream; 0 means none is open, which Play checks before
        /// freeing an old stream and Fade checks before doing any work.
        /// </summary>
        private int _streamId;
        /// <summary>
        /// Mixer handle taken from or stored into the shared decoder entry, so the streams of both
        /// player indexes on a channel go into the same mixer.
        /// </summary>
        private int _mixerId;
        /// <summary>
        /// Set by Play after setup and toggled by Pause; Stop leaves it as it is.
        /// </summary>
        private bool _isPlaying;
        /// <summary>
        /// Kept only to pass to Stop when disposing.
        /// </summary>
        private readonly int _channelIndex;
        private PlayItem NowPlaying { get; set; }
        private string MediaPath { get; }
        private int DeviceId { get; }
        private int ChannelId { get; }
        /// <summary>
        /// 1 selects the Stream1 slot of the shared decoder entry; every other value selects
        /// Stream2.
        /// </summary>
        private readonly int _playerIndex;
        public bool SyncReady { get; set; }
        /// <summary>
        /// Whole seconds played, refreshed only by IsPlayerFinished in GetPosition mode.
        /// </summary>
        public long Position { get; private set; }

        /// <summary>
        /// Stream length in whole seconds, truncated, set by Play.
        /// </summary>
        public long Duration { get; private set; }

        public bool Mute { get; set; }
        public CrossFade CrossfadeSettings { get; set; }
        private ChannelConfiguration Settings {get;set;}

        /// <summary>
        /// Only stores the values; no BASS or ASIO resource is opened until Play.
        /// </summary>
        public BassAsioPlayer(int channelIndex, string mediaPath, int device, int channel, int playerIndex)
        {
            _channelIndex = channelIndex;
            MediaPath = mediaPath;
            DeviceId = device;
            ChannelId = channel;
            _playerIndex = playerIndex;
        }


        /// <summary>
        /// Clock syncing is not supported; the call only writes a verbose log line.
        /// </summary>
        public void SetSyncClock(int channelIndex)
        {
            LogWriter.WriteLine(ChannelId, $"SetSyncClock() NotSupported", LogMode.Verbose, SourceThread.MediaPlayer);
        }

        /// <summary>
        /// Stores the settings and item for later calls, opens nothing and always returns 0.
        /// </summary>
        public int Init(PlayerOutputMode mode, MediaType mType, IntPtr displayFormHandle, Size displayFormSize, ChannelConfiguration channelSettings,
            PlayItem mediaItem, DirectShowLib.DsDevice[] dsSoundCardDevices)
        {
            Settings = channelSettings;
            CrossfadeSettings = channelSettings.CrossFade;
            NowPlaying = mediaItem;
            return 0;
        }

        public int Play(PlayerOutputMode playbackMode, MediaType mediaFileType, IntPtr displayHandle, Size displaySize,
            ChannelConfiguration channelSettings, PlayItem mediaItem, DirectShowLib.DsDevice[] dsSoundCardDevices)
        {
            try
            {
                Settings = channelSettings;
                CrossfadeSettings = Settings.CrossFade;
                // The item's crossfade length is written into the channel's crossfade object, so
                // Fade's step delay and IsPlayerFinished's early finish both use it.
                CrossfadeSettings.Duration = mediaItem.CrossFade;
                NowPlaying = mediaItem;
                // Device selection is per thread, so it is made on every call; failure returns -1
                // before any stream is touched.
                if (!BassAsio.BASS_ASIO_SetDevice(DeviceId))
                {
                    LogWriter.WriteLine(ChannelId, $"Play() BASS_ASIO_SetDevice Failed. {Bass.BASS_ErrorGetCode()}", LogMode.Error, SourceThread.MediaPlayer);
                    return -1;
                }
                // A stream left from a previous Play is freed and its shared slot cleared first,
                // so the decoder entry does not keep a freed handle.
                if (_streamId != 0)
                {
                    if (_playerIndex == 1)
                    {
                        Asio.SoundCards[DeviceId].Decoders[ChannelId].Stream1 = 0;
                    }
                    else
                    {
                        Asio.SoundCards[DeviceId].Decoders[ChannelId].Stream2 = 0;
                    }
                    LogWriter.WriteLine(ChannelId, $"FreeStream {_streamId}", LogMode.Verbose, SourceThread.MediaPlayer);
                    Bass.BASS_StreamFree(_streamId);
                    _streamId = 0;
                }
                // The path is resolved from the item using the media path, RAM disk path, channel
                // index and the global encryption flag.
                var fileName = NowPlaying.LongFileName(MediaPath, Settings.RamDiskMediaPath, Settings.Index, DownloadPlayer.GeneralSettings.EncryptionEnabled);
                // DECODE means BASS does not play this stream itself; its float samples are pulled
                // through the mixer instead. A zero handle means the file could not be opened.
                _streamId = Bass.BASS_StreamCreateFile(fileName, 0, 0,
                   BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT);
                LogWriter.WriteLine(ChannelId, $"CreateStream {_streamId}", LogMode.Verbose, SourceThread.MediaPlayer);

                if (_streamId == 0)
                {

                    LogWriter.WriteLine(ChannelId, "Unable to create file stream", LogMode.Error, SourceThread.MediaPlayer);
                    return -1;
                }
                // Volume is applied to the stream before it joins the mixer; SetVolume maps
                // percent to 0..1, so 80 becomes 0.8.
                SetVolume(channelSettings.MasterVolume);
                var length = Bass.BASS_ChannelGetLength(_streamId);
                LogWriter.WriteLine(ChannelId, $"Stream Length {length}", LogMode.Verbose, SourceThread.MediaPlayer);
                // Converted from bytes and truncated, so 205.9 seconds gives 205.
                Duration = (long)Bass.BASS_ChannelBytes2Seconds(_streamId, length);
                LogWriter.WriteLine(ChannelId, $"Stream Duration {Duration}", LogMode.Verbose, SourceThread.MediaPlayer);
                // The mixer is created once per decoder entry, at 44100 Hz mono float, and reused
                // for every later stream on that channel.
                if (Asio.SoundCards[DeviceId].Decoders[ChannelId].Mixer == 0)
                {
                    _mixerId = BassMix.BASS_Mixer_StreamCreate(44100, 1, BASSFlag.BASS_STREAM_DECODE |
                                                                         BASSFlag.BASS_SAMPLE_FLOAT);
                }
                else
                {
                    _mixerId = Asio.SoundCards[DeviceId].Decoders[ChannelId].Mixer;
                }
                // A failed add is only logged at verbose level; Play still continues and returns
                // 0.
                if (BassMix.BASS_Mixer_StreamAddChannel(_mixerId, _streamId, BASSFlag.BASS_STREAM_DECODE |
                                                                             BASSFlag.BASS_SAMPLE_FLOAT) == false)
                {
                    LogWriter.WriteLine(ChannelId, "BASS_Mixer_StreamAddChannel() Failed.", LogMode.Verbose,
                        SourceThread.MediaPlayer);
                }
                // Storing the mixer back makes it the one the other player index finds on its next
                // Play.
                Asio.SoundCards[DeviceId].Decoders[ChannelId].Mixer = _mixerId;
                if (_playerIndex == 1)
                {
                    // A non-zero slot here means the earlier stream for this player index was not
                    // cleared by Play or Fade; it is overwritten after the warning.
                    if (Asio.SoundCards[DeviceId].Decoders[ChannelId].Stream1 != 0)
                    {
                        LogWriter.WriteLine(ChannelId, $"StreamId Not unset ", LogMode.Warning, SourceThread.MediaPlayer);
                    }
                    Asio.SoundCards[DeviceId].Decoders[ChannelId].Stream1 = _streamId;
                }
                else
                {
                    if (Asio.SoundCards[DeviceId].Decoders[ChannelId].Stream2 != 0)
                    {
                        LogWriter.WriteLine(ChannelId, $"StreamId Not unset ", LogMode.Warning, SourceThread.MediaPlayer);
                    }
                    Asio.SoundCards[DeviceId].Decoders[ChannelId].Stream2 = _streamId;
                }
                // The device is started once and shared by every channel on it; later calls to
                // Play find it already running.
                if (!BassAsio.BASS_ASIO_IsStarted())
                {
                    LogWriter.WriteLine(ChannelId, "BASS_ASIO_Start().", LogMode.Verbose, SourceThread.MediaPlayer);
                    BassAsio.BASS_ASIO_Start(0);
                }


                // Stream format, device rate and channel format are read only for logging.
                var info = Bass.BASS_ChannelGetInfo(_streamId);
                LogWriter.WriteLine(ChannelId, "Stream Format " + info, LogMode.Verbose, SourceThread.MediaPlayer);

                double rate = BassAsio.BASS_ASIO_GetRate();
                LogWriter.WriteLine(ChannelId, $"Device Rate {rate}", LogMode.Verbose, SourceThread.MediaPlayer);

                BASSASIOFormat format = BassAsio.BASS_ASIO_ChannelGetFormat(false, ChannelId);
                LogWriter.WriteLine(ChannelId, $"BASS_ASIO_ChannelGetFormat {format}", LogMode.Verbose, SourceThread.MediaPlayer);

                try
                {
                    // Latency comes in samples; multiplying by 1000 and dividing by the rate gives
                    // milliseconds, e.g. 512 samples at 48000 Hz is about 10.7 ms. Any error while
                    // logging it is ignored.
                    double inputLatency = BassAsio.BASS_ASIO_GetLatency(true) * 1000 / rate;
                    double outputLatency = BassAsio.BASS_ASIO_GetLatency(false) * 1000 / rate;
                    LogWriter.WriteLine(ChannelId, $"Device Input Latency {inputLatency}", LogMode.Verbose, SourceThread.MediaPlayer);
                    LogWriter.WriteLine(ChannelId, $"Device Output Latency {outputLatency}", LogMode.Verbose, SourceThread.MediaPlayer);
                }
                catch
                {
                }
                int streamChannelRate = (int)BassAsio.BASS_ASIO_ChannelGetRate(false, ChannelId);
                LogWriter.WriteLine(ChannelId, $"BASS_ASIO_ChannelGetRate {streamChannelRate}", LogMode.Verbose, SourceThread.MediaPlayer);
                // The output channel rate is set to the mixer's rate when they differ; a failure is
                // logged and playback still reports success.
                int mixerRate = Bass.BASS_ChannelGetInfo(_mixerId).freq;
                if (streamChannelRate != mixerRate)
                {
                    LogWriter.WriteLine(ChannelId, $"BASS_ASIO_ChannelSetRate {mixerRate}", LogMode.Verbose, SourceThread.MediaPlayer);
                    if (!BassAsio.BASS_ASIO_ChannelSetRate(false, ChannelId, mixerRate))
                    {
                        LogWriter.WriteLine(ChannelId, $"BASS_ASIO_ChannelSetRate Failed.", LogMode.Error, SourceThread.MediaPlayer);
                    }
                }
                // Marks the channel as playing so the next Pause call pauses rather than resumes.
                _isPlaying = true;
                return 0;
            }
            catch(Exception e)
            {
                LogWriter.WriteLine(ChannelId, $"Play() {e}", LogMode.Error, SourceThread.MediaPlayer); return -1;
            }

        }

        /// <summary>
        /// Delegates to Pause, so this overload toggles between paused and running rather than
        /// always starting.
        /// </summary>
        public int Play(int channelIndex)
        {
            return Pause();
        }

        public void Seek(int channelIndex, float positionPercent)
        {
            if (!BassAsio.BASS_ASIO_SetDevice(DeviceId))
            {
                LogWriter.WriteLine(ChannelId, "Seek() BASS_ASIO_SetDevice Failed.", LogMode.Verbose, SourceThread.MediaPlayer);
                return;
            }
            var length = Bass.BASS_ChannelGetLength(_streamId);
            // Whole percent steps in bytes: length / 100 rounds down and the fraction of
            // positionPercent is dropped. Example: 1,000,000 bytes at 42.7 gives 10,000 * 42 =
            // 420,000 bytes, which is then turned into whole seconds before seeking.
            var pos = length / 100 * (long)positionPercent;
            var seconds = (long)Bass.BASS_ChannelBytes2Seconds(_streamId, pos);
            if (!Bass.BASS_ChannelSetPosition(_streamId, (double)seconds))
            {
                LogWriter.WriteLine(ChannelId, $"Seek Failed.", LogMode.Verbose, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Pauses the ASIO output channel without freeing anything; the stream and mixer stay
        /// attached.
        /// </summary>
        public int Stop(int channelIndex)
        {
            if (!BassAsio.BASS_ASIO_SetDevice(DeviceId))
            {
                LogWriter.WriteLine(ChannelId, "Stop() BASS_ASIO_SetDevice Failed.", LogMode.Verbose, SourceThread.MediaPlayer);
                return -1;
            }
            if (!BassAsio.BASS_ASIO_ChannelPause(false, ChannelId))
            {
                LogWriter.WriteLine(ChannelId, $"Stop Failed.", LogMode.Verbose, SourceThread.MediaPlayer);
            }
            return 0;
        }

        /// <summary>
        /// Reports whether hand-over time has come, by stream position in GetPosition mode or
        /// otherwise by wall clock against the item's end time; both finish early by the crossfade
        /// length.
        /// </summary>
        public bool IsPlayerFinished(int channelIndex, QueryPlaybackMethod queryMethod, ref PlayItem media)
        {
            if (queryMethod == QueryPlaybackMethod.GetPosition)
            {
                if (!BassAsio.BASS_ASIO_SetDevice(DeviceId))
                {
                    LogWriter.WriteLine(ChannelId, "IsPlayerFinished() BASS_ASIO_SetDevice Failed.", LogMode.Verbose, SourceThread.MediaPlayer);
                    return false;
                }
                var pos = Bass.BASS_ChannelGetPosition(_streamId);
                Position = (long)Bass.BASS_ChannelBytes2Seconds(_streamId, pos);
                // Example: Duration 200 and crossfade 5 report finished from second 195 on.
                if (Position < Duration - Settings.CrossFade.Duration)
                    return false;
                return true;
            }
            // An end time of -1 means the item has no fixed end, so by this method it never
            // finishes.
            if (NowPlaying.EndTimeInSeconds == -1)
                return false;
            // Current local time in whole seconds from DateTime's zero point; the item's end time
            // must use the same scale for the comparison to hold.
            var time = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
            if (time < NowPlaying.EndTimeInSeconds - NowPlaying.CrossFade)
                return false;
            return true;
        }

        /// <summary>
        /// Sets the stream's own volume attribute, not the mixer's: 100 maps to 1.0 and 0 to
        /// silence.
        /// </summary>
        public int SetVolume(int percentage)
        {
            try
            {
                if (!BassAsio.BASS_ASIO_SetDevice(DeviceId))
                {
                    LogWriter.WriteLine(ChannelId, "SetVolume() BASS_ASIO_SetDevice Failed.", LogMode.Verbose, SourceThread.MediaPlayer);
                    return -1;
                }
                var value = percentage / 100f;
                Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, value);
                return 0;
            }
            catch(Exception e)
            {
                LogWriter.WriteLine(ChannelId, $"SetVolume() {e}", LogMode.Error, SourceThread.MediaPlayer); return -1;
            }

        }

        /// <summary>
        /// Changes the stream's volume at once or in ten 0.1 steps, blocking the caller during a
        /// gradual fade. Mute, FadeDownNow and FadeDown also detach the stream from the mixer and
        /// clear this player's shared slot in the finally block.
        /// </summary>
        public void Fade(CrossfadeType requestFade, CrossfadeDirection crossfadeDirection)
        {
            var done = false;
            try
            {
                if (!BassAsio.BASS_ASIO_SetDevice(DeviceId))
                {
                    LogWriter.WriteLine(ChannelId, "Fade() BASS_ASIO_SetDevice Failed.", LogMode.Verbose, SourceThread.MediaPlayer);
                    return;
                }
                if (CrossfadeSettings == null)
                {
                    return;
                }
                // Delay in ms between ten steps spread over the crossfade: a 3 second crossfade
                // sleeps 300 ms per step, about 3 seconds in all.
                var sleep = CrossfadeSettings.Duration * 1000 / 10;
                if (_streamId == 0)
                    return;
                switch (requestFade)
                {
                    // FadeComplete changes nothing.
                    case CrossfadeType.FadeComplete:
                        break;
                    case CrossfadeType.Mute:
                    case CrossfadeType.FadeDownNow:
                        // Setting done makes the finally block detach the stream even though the
                        // volume drops at once.
                        done = true;
                        Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, 0F);
                        break;
                    case CrossfadeType.NoFade:
                    case CrossfadeType.FadeUpNow:
                        Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, 1f);
                        break;
                    case CrossfadeType.FadeDown:
                        done = true;
                        var newVolumeX = 1f;

                        // The loop also stops early once ModeShutdownApp is set, leaving the
                        // volume where it is; done is already set, so the stream is still
                        // detached.
                        while (DownloadPlayer.ModeShutdownApp == false)
                        {
                            newVolumeX -= 0.1f;
                            if (newVolumeX <= 0)
                            {
                                newVolumeX = 0;
                            }
                            Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, newVolumeX);
                            if (newVolumeX <= 0f)
                            {
                                // Writing an exact 0 covers float steps that land just below zero;
                                // the return still runs the finally block.
                                Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, 0f);
                                return;
                            }
                            Thread.Sleep(sleep);

                        }
                        break;
                    case CrossfadeType.FadeUp:
                        // Fade up starts from silence whatever the current volume and ends at full
                        // 1.0, not at the master volume percentage.
                        var newVolume = 0f;

                        while (DownloadPlayer.ModeShutdownApp == false)
                        {
                            newVolume += 0.1f;
                            if (newVolume >= 1f)
                            {
                                newVolume = 1f;
                            }

                            Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, newVolume);
                            if (newVolume >= 1)
                            {
                                Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, 1f);
                                return;
                            }
                            Thread.Sleep(sleep);
                        }
                        break;
                    default:
                        // An unknown value throws here, and the catch below only logs it.
                        throw new ArgumentOutOfRangeException(nameof(requestFade), requestFade, null);
                }
            }
            catch(Exception e)
            {
                LogWriter.WriteLine(ChannelId, $"Fade() {e}", LogMode.Error, SourceThread.MediaPlayer);
            }
            finally
            {
                // Also runs after the returns inside the fade loops and after a logged error, so
                // once done is set the stream leaves the mixer and the shared slot goes to 0.
                if (done)
                {
                    if (_streamId != 0)
                    {
                        BassMix.BASS_Mixer_ChannelRemove(_streamId);
                    }
                    if (_playerIndex == 1)
                    {
                        Asio.SoundCards[DeviceId].Decoders[ChannelId].Stream1 = 0;
                    }
                    else
                    {
                        Asio.SoundCards[DeviceId].Decoders[ChannelId].Stream2 = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Picks a fade by media type: music fades up over the crossfade, or jumps up when its
        /// duration is 0; adverts jump to full volume; visuals are silenced and detached from the
        /// mixer. Fade returns without change while CrossfadeSettings is null, so every case here
        /// needs Init or Play to have run, and the gradual music fade blocks the caller for about
        /// the crossfade length.
        /// </summary>
        public void SetAudioFade(int channelIndex, MediaType mType, int masterVolume, int advertAdjustment)
        {
            // When CrossfadeSettings is null the volume is raised at once, and music stays up.
            if (CrossfadeSettings == null)
            {
                Fade(CrossfadeType.FadeUpNow, CrossfadeDirection.Both);
            }
            switch (mType)
            {
                case MediaType.Music:
                    if (CrossfadeSettings == null || CrossfadeSettings.Duration == 0)
                    {
                        Fade(CrossfadeType.FadeUpNow, CrossfadeDirection.Both);
                    }
                    else
                    {
                        Fade(CrossfadeType.FadeUp, CrossfadeSettings.Direction);
                    }
                    break;
                case MediaType.Advert:
                    Fade(CrossfadeType.FadeUpNow, CrossfadeDirection.Both);
                    break;
                case MediaType.Visual:
                    Fade(CrossfadeType.FadeDownNow, CrossfadeDirection.Both);
                    break;
            }
        }

        /// <summary>
        /// Toggles the ASIO output channel: pauses it when playing, otherwise clears the pause with
        /// a reset. The flag changes only when the ASIO call succeeds, and the result is 0 either
        /// way.
        /// </summary>
        public int Pause()
        {
            if (!BassAsio.BASS_ASIO_SetDevice(DeviceId))
            {
                LogWriter.WriteLine(ChannelId, "Pause() BASS_ASIO_SetDevice Failed.", LogMode.Verbose,
                    SourceThread.MediaPlayer);
                return -1;
            }

            if (_isPlaying)
            {
                if (BassAsio.BASS_ASIO_ChannelPause(false, ChannelId))
                {
                    _isPlaying = false;
                }
            }
            else
            {
                if (BassAsio.BASS_ASIO_ChannelReset(false, ChannelId, BASSASIOReset.BASS_ASIO_RESET_PAUSE))
                {
                    _isPlaying = true;
                }
            }
            return 0;
        }

        public void IVideoWindowResize(int channelIndex, int x, int y, int width, int height, IntPtr handle)
        {
            
        }

        /// <summary>
        /// Stops the channel, frees this stream, then stops and frees the ASIO device. The device
        /// is shared, so this ends output for every channel on it.
        /// </summary>
        public void Dispose()
        {
            Stop(_channelIndex);
            Bass.BASS_StreamFree(_streamId);
            BassAsio.BASS_ASIO_Stop();
            BassAsio.BASS_ASIO_Free();
        }

        public void VideoView(object view)
        {
            throw new InvalidOperationException("You can't use VideoView in the Asio player");
        }

        public bool ShowCompressorPropeties(IntPtr handle)
        {
            return false;
        }

        public void SaveCompressor(string filename)
        {
            throw new NotSupportedException();
        }

        public void LoadCompressor(string filename)
        {
            throw new NotSupportedException();
        }

        public void SetCompressorIndex(int Index)
        {
            throw new NotSupportedException();
        }
    }
}
