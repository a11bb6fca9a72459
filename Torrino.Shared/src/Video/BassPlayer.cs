/*
 * Plays one audio file per instance through the BASS library on a chosen sound device, filling the
 * media player interface for audio only. Init or Play stores the channel settings and play item,
 * and Play then selects the device, builds the file name, creates the stream, sets its volume,
 * reads its length and starts it. The stream handle Play stores is what Seek, Stop, SetVolume,
 * Fade, Pause, Play(int) and IsPlayerFinished act on, so Play with a media item must run first.
 * Most calls select the device again with BASS_SetDevice, since BASS keeps the current device per
 * thread. Members with no audio meaning only log an error or throw.
 */
using DirectShowLib;
using Torrino.Shared.Common;
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Un4seen.Bass;

namespace Torrino.Shared.Video
{
    public class BassPlayer : IVideoMediaPlayer, IDisposable
    {
        /// <summary>
        /// Channel index written into every log line; the channelIndex parameters of Seek, Stop,
        /// Play(int) and the others are not read, and this field is used instead.
        /// </summary>
        private readonly int _channelIndex;

        /// <summary>
        /// BASS device number, selected before stream calls so they act on this player's output.
        /// </summary>
        private readonly int _deviceId;
        private readonly string _mediaPath;
        private readonly BassHelper _bassHelper = new BassHelper();

        /// <summary>
        /// BASS stream handle created by Play. BASS_StreamCreateFile returns 0 on failure, and Fade
        /// and Stop treat 0 as no stream.
        /// </summary>
        private int _streamId;
        /// <summary>
        /// Only used to tell players apart in log text.
        /// </summary>
        private readonly int _playerIndex;

        #region IMediaPlayer Code

        public bool SyncReady { get; set; }
        /// <summary>
        /// Playback position in whole seconds. Only IsPlayerFinished updates it, and only in
        /// GetPosition mode.
        /// </summary>
        public long Position { get; private set; }
        /// <summary>
        /// Stream length in whole seconds, truncated from BASS's fractional value and set by Play.
        /// </summary>
        public long Duration { get; private set; }
        public bool Mute { get; set; }
        public CrossFade CrossfadeSettings { get; set; }
        private ChannelConfiguration Settings { get; set; }
        private PlayItem NowPlaying { get; set; }

        //constructor
        public BassPlayer(int channelIndex, string mediaPath, int deviceId, int playerIndex)
        {
            _channelIndex = channelIndex;
            _mediaPath = mediaPath;

            //selected sound device
            _deviceId = deviceId;
            _playerIndex = playerIndex;
        }

        /// <summary>
        /// Clock sync is not available for BASS streams, so the call only logs an error.
        /// </summary>
        public void SetSyncClock(int channelIndex)
        {
            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " SetSyncClock() " + "NotSupported", LogMode.Error, SourceThread.MediaPlayer);
        }
        /// <summary>
        /// Only stores the settings and play item and returns 0. The stream is not created until
        /// Play, so mode, handles and devices are ignored here.
        /// </summary>
        public int Init(PlayerOutputMode mode, MediaType mType, IntPtr displayFormHandle, Size displayFormSize, ChannelConfiguration channelSettings, PlayItem mediaItem, DsDevice[] dsSoundCardDevices)
        {
            Settings = channelSettings;
            NowPlaying = mediaItem;
            const int result = 0;
            return result;
        }


        /// <summary>
        /// Returns -1 only when the device cannot be selected. Failures in stream creation, volume
        /// setting or playback are logged and 0 is still returned. The play item's crossfade length
        /// is written into the crossfade settings, and Fade takes its timing from them.
        /// </summary>
        public int Play(PlayerOutputMode playbackMode, MediaType mediaFileType, IntPtr displayHandle, Size displaySize, ChannelConfiguration channelSettings, PlayItem mediaItem, DsDevice[] dsSoundCardDevices)
        {
            Settings = channelSettings;
            NowPlaying = mediaItem;
            CrossfadeSettings = Settings.CrossFade;
            CrossfadeSettings.Duration = mediaItem.CrossFade;

            // Must come before stream creation so the stream is attached to this player's device.
            if (!Bass.BASS_SetDevice(_deviceId))
            {
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_SetDevice " + Bass.BASS_ErrorGetCode(), LogMode.Error, SourceThread.MediaPlayer);
                return -1;
            }



            // The item resolves the path from the media folder, the RAM disk folder, the channel
            // index and the global encryption flag.
            var longFileName = NowPlaying.LongFileName(_mediaPath, Settings.RamDiskMediaPath, Settings.Index, DownloadPlayer.GeneralSettings.EncryptionEnabled);
            //BASS_StreamCreateFile function will create a sample stream from an MP3, MP2, MP1, OGG, WAV, AIFF or plugin supported file.
            
            var channelFlags = _bassHelper.GetBassFlagFromBalance(channelSettings.BassChannelId);
            // The helper chooses the flags from the channel's BassChannelId. They are logged so
            // the stream's output routing can be checked.
            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " ChannelFlags() " + channelFlags, LogMode.Verbose, SourceThread.MediaPlayer);
           
            //Create stream based on filename 
            _streamId = Bass.BASS_StreamCreateFile(longFileName, 0, 0, channelFlags);


            //Set channel attribute
            if (!Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, 1))
            {
                // The volume starts at full (1) and is then set to the master volume by SetVolume.
                // A failure here is only logged.
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_ChannelSetAttribute failed.", LogMode.Verbose, SourceThread.MediaPlayer);
            }

            //we get the length of a file
            var length = Bass.BASS_ChannelGetLength(_streamId);
            //takes length in bytes and converts into seconds
            Duration = (long)Bass.BASS_ChannelBytes2Seconds(_streamId, length);
            //set the volume for the player
            SetVolume(channelSettings.MasterVolume);

            //now we are ready to play the media
            if (!Bass.BASS_ChannelPlay(_streamId, false)) //the last parameter bRestart is false , meaning that we resume
                                                          //from the point where we had paused our playback
            {
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " Play() failed.", LogMode.Verbose, SourceThread.MediaPlayer);
            }

            // This line is logged whether or not the play call succeeded.
            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_ChannelPlay() " + longFileName, LogMode.Verbose, SourceThread.MediaPlayer);

            const int result = 0;
            return result;
        }

        public void Seek(int channelIndex, float positionPercent)
        {

            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_ChannelSetPosition() " + positionPercent, LogMode.Verbose, SourceThread.MediaPlayer);

            if (!Bass.BASS_SetDevice(_deviceId))
            {
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_SetDevice " + Bass.BASS_ErrorGetCode(), LogMode.Error, SourceThread.MediaPlayer);
                return;
            }

            var length = Bass.BASS_ChannelGetLength(_streamId);
            // The percent is truncated to a whole number, and the length is divided by 100 before
            // scaling. For example, a 1,000,050-byte stream at 37.8 gives 1,000,050 / 100 =
            // 10,000, then × 37 = 370,000 bytes.
            var position = length / 100 * (long)positionPercent;
            //We do this for normal audio playback to change audio position
            if (!Bass.BASS_ChannelSetPosition(_streamId, position))
            {
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " Seek() failed.", LogMode.Verbose, SourceThread.MediaPlayer);
            }
        }


        /// <summary>
        /// Stops the stream and, when a handle exists, frees it, so only a new Play with a media
        /// item can produce sound again. Returns -1 only when the device cannot be selected. BASS
        /// failures are logged and 0 is returned.
        /// </summary>
        public int Stop(int channelIndex)
        {
            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_ChannelStop()", LogMode.Verbose, SourceThread.MediaPlayer);

            if (!Bass.BASS_SetDevice(_deviceId))
            {
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_SetDevice " + Bass.BASS_ErrorGetCode(), LogMode.Error, SourceThread.MediaPlayer);
                return -1;
            }

            if (Bass.BASS_ChannelStop(_streamId))
            {

            }
            else
            {
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_ChannelStop() " + Bass.BASS_ErrorGetCode(), LogMode.Error, SourceThread.MediaPlayer);

            }

            // A zero handle means no stream was created, so there is nothing to free.
            if (_streamId != 0)
            {
                if (Bass.BASS_StreamFree(_streamId))
                {
                    //if success
                }
                else
                {
                    LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_ASIO_SetDevice " + Bass.BASS_ErrorGetCode(), LogMode.Error, SourceThread.MediaPlayer);
                }
            }
            const int result = 0;
            return result;
        }

        /// <summary>
        /// Returns 0 on success. It returns -1 when device selection fails, when the attribute call
        /// fails, or when anything throws.
        /// </summary>
        public int SetVolume(int percentage)
        {
            try
            {
                LogWriter.WriteLine(_channelIndex, "BASS_ChannelSetAttribute() Volume " + percentage, LogMode.Verbose, SourceThread.MediaPlayer);

                //change to the device we selected
                if (!Bass.BASS_SetDevice(_deviceId))
                {
                    LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_SetDevice " + Bass.BASS_ErrorGetCode(), LogMode.Error, SourceThread.MediaPlayer);
                    return -1;
                }

                // Maps percent onto BASS's 0–1 volume scale with no clamping, so 75 becomes 0.75
                // and 150 becomes 1.5.
                var realVolume = percentage / 100f;

                //Set channel attribute
                if (!Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, realVolume))
                {
                    LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " SetVolume() failed.", LogMode.Verbose, SourceThread.MediaPlayer);
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " SetVolume() " + ex, LogMode.Error, SourceThread.MediaPlayer);
                return -1;
            }
            
        }

        /// <summary>
        /// Reports the end early enough for a crossfade to overlap. In GetPosition mode it compares
        /// the stream position in whole seconds with Duration minus the channel's crossfade: with
        /// Duration 180 and crossfade 5, it returns true from 175 s. In any other mode it compares
        /// wall-clock time with the item's scheduled end. The media argument is never changed.
        /// </summary>
        public bool IsPlayerFinished(int channelIndex, QueryPlaybackMethod queryMethod, ref PlayItem media)
        {
            if (queryMethod == QueryPlaybackMethod.GetPosition)
            {
                if (!Bass.BASS_SetDevice(_deviceId))
                {
                    LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_SetDevice " + Bass.BASS_ErrorGetCode(), LogMode.Error, SourceThread.MediaPlayer);
                    return false;
                }

                var position = Bass.BASS_ChannelGetPosition(_streamId); // Position in bytes
                Position = (long)Bass.BASS_ChannelBytes2Seconds(_streamId, position);
                    
                if (Position >= Duration - Settings.CrossFade.Duration)
                {


                    LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " IsPlayerFinished() On Position.", LogMode.Verbose, SourceThread.MediaPlayer);
                    return true;
                }
                return false;
            }

            // -1 marks an item with no scheduled end, so it never finishes by time.
            if (NowPlaying.EndTimeInSeconds == -1)
            {
                return false;
            }

            // Whole seconds since DateTime's start, in local time, so EndTimeInSeconds must be on
            // the same scale. With an end of 1000 and a crossfade of 8, the item counts as
            // finished from 992.
            var timeInSeconds = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;

            if (timeInSeconds < NowPlaying.EndTimeInSeconds - NowPlaying.CrossFade)
            {
                return false;
            }

            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " IsPlayerFinished() On EndTimeInSeconds.", LogMode.Verbose, SourceThread.MediaPlayer);
      

            return true;
        }

        /// <summary>
        /// Runs synchronously: a ramp blocks the calling thread with Thread.Sleep for about the
        /// crossfade length. Exceptions are logged and not rethrown, including the one raised for
        /// an unknown type.
        /// </summary>
        public void Fade(CrossfadeType requestFade, CrossfadeDirection crossfadeDirection)
        {
            try
            {
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " Fade() Starting " + requestFade, LogMode.Verbose, SourceThread.MediaPlayer);
                if (_streamId == 0)
                {
                    return;
                }
                var currentVolume = 0f; //Stream
                var fadeTime = 0;
                if (CrossfadeSettings != null)
                {
                    fadeTime = CrossfadeSettings.Duration;
                }
                // Splits the fade into ten steps. A 5 s fade gives 500 ms per step, and at 0.1 per
                // step the full 0–1 range takes ten steps. A length of 0, or no settings, gives no
                // sleep, so the ramp is instant.
                var stepTime = (fadeTime * 1000) / 10;
                var stepAmount = 0.1f;
                // Ramps start from the stream's current volume, so fading down from 0.5 takes
                // about five steps.
                Bass.BASS_ChannelGetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, ref currentVolume);

                switch (requestFade)
                {
                    // FadeComplete leaves the volume unchanged.
                    case CrossfadeType.FadeComplete:
                        break;
                    case CrossfadeType.Mute:
                    case CrossfadeType.FadeDownNow:
                        Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, 0);
                        break;
                    case CrossfadeType.NoFade:
                    case CrossfadeType.FadeUpNow:
                        Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, 1);
                        break;
                    case CrossfadeType.FadeDown:
                        // On reaching zero the loop sets volume 0 and calls Stop, which frees the
                        // stream, so a player that has faded down cannot be resumed.
                        while (currentVolume >= 0)
                        {
                            currentVolume -= stepAmount;
                            if (currentVolume <= 0.0f)
                            {
                                currentVolume = 0.0f;
                            }
                            Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, currentVolume);
                            // Sleeps only while the volume is still above zero, so there is no
                            // wait after the last step.
                            if (Math.Abs(currentVolume - (float)0.0) > 0)
                            {
                                Thread.Sleep(stepTime);
                                continue;
                            }
                            //if the volume is 0
                            Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, 0);
                            Stop(_channelIndex);
                            return;
                        }
                        break;
                    case CrossfadeType.FadeUp:
                        // Changes only the volume and does not start playback. It ends at exactly
                        // 1 with no final sleep.
                        while (currentVolume <= 1.0)
                        {
                            currentVolume += stepAmount;
                            if (currentVolume >= 1.0)
                            {
                                currentVolume = 1.0f;
                            }

                            Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, currentVolume);

                            if (currentVolume >= 1.0)
                            {
                                Bass.BASS_ChannelSetAttribute(_streamId, BASSAttribute.BASS_ATTRIB_VOL, 1);
                                return;
                            }
                            Thread.Sleep(stepTime);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(requestFade), requestFade, null);
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " Fade() BASS_ChannelSetAttribute " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
            finally
            {
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " Fade() Complete " + requestFade, LogMode.Verbose, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Fading by master volume and advert adjustment is not handled here; the call only logs an
        /// error.
        /// </summary>
        public void SetAudioFade(int channelIndex, MediaType mType, int masterVolume, int advertAdjustment)
        {
            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " SetAudioFade() " + "NotSupported", LogMode.Error, SourceThread.MediaPlayer);
        }

        /// <summary>
        /// Skips the BASS call when the stream is already paused. Unlike most methods it does not
        /// select the device again. Always returns 0.
        /// </summary>
        public int Pause()
        {
            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_ChannelPause() ", LogMode.Verbose, SourceThread.MediaPlayer);

            var state = Bass.BASS_ChannelIsActive(_streamId);
            if (state != BASSActive.BASS_ACTIVE_PAUSED)
            {
                if (!Bass.BASS_ChannelPause(_streamId))
                {
                    LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_ChannelPause " + Bass.BASS_ErrorGetCode(), LogMode.Error, SourceThread.MediaPlayer);
                }
            }

            const int result = 0;
            return result;
        }

        /// <summary>
        /// Resumes from the paused point (restart false) unless the stream is already playing.
        /// Returns 0 even when BASS fails.
        /// </summary>
        public int Play(int channelIndex)
        {
            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_ChannelPlay() ", LogMode.Verbose, SourceThread.MediaPlayer);

            var state = Bass.BASS_ChannelIsActive(_streamId);
            if (state != BASSActive.BASS_ACTIVE_PLAYING)
            {
                if (!Bass.BASS_ChannelPlay(_streamId, false))
                {
                    LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_ChannelPlay " + Bass.BASS_ErrorGetCode(), LogMode.Error, SourceThread.MediaPlayer);
                }
            }

            const int result = 0;
            return result;
        }

        public void IVideoWindowResize(int channelIndex, int x, int y, int width, int height, IntPtr handle)
        {
            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " ResizeVideoWindow() " + "NotSupported", LogMode.Error, SourceThread.MediaPlayer);
        }

        /// <summary>
        /// Calls Stop, which frees a nonzero handle, then calls BASS_StreamFree on the same handle
        /// and logs the error code if BASS reports a failure.
        /// </summary>
        public void Dispose()
        {
            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_StreamFree() ", LogMode.Verbose, SourceThread.MediaPlayer);

            Stop(_channelIndex);

            if (Bass.BASS_StreamFree(_streamId))
            {
                //free resources allocated to stream
            }
            else
            {
                LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " BASS_StreamFree " + Bass.BASS_ErrorGetCode(), LogMode.Error, SourceThread.MediaPlayer);
            }

        }

        /// <summary>
        /// Throws because this player has no video output.
        /// </summary>
        public void VideoView(object view)
        {
            throw new InvalidOperationException("You can't use VideoView in the Bass player");
        }

        #endregion

        public bool ShowCompressorPropeties(IntPtr handle)
        {
            LogWriter.WriteLine(_channelIndex, "Player " + _playerIndex + " ShowCompressorPropeties() " + "NotSupported", LogMode.Error, SourceThread.MediaPlayer);
            return false;
        }

        /// <summary>
        /// Saving, loading and selecting compressors are not supported by this player and throw
        /// NotSupportedException.
        /// </summary>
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
