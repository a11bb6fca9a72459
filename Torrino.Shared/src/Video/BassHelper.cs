/*
 * Brings up BASS and BASS ASIO output devices and turns them into flat lists of AudioCard entries,
 * one per device channel, each marked with the playback channel that already uses it. Start
 * registers the library, initialises every BASS device and every ASIO driver, then caches the
 * enumerated outputs in two static arrays. Stop stops ASIO and frees the devices in turn. Most
 * queries select a device with BASS_SetDevice or BASS_ASIO_SetDevice before reading its info, so
 * they change the library's current device as a side effect. Allocation comes from matching each
 * entry against the settings in DownloadPlayer.Channels.
 */
using Un4seen.Bass;
using Torrino.Shared.Player;
using Torrino.Shared.Logging;
using System;
using System.Collections.Generic;
using Un4seen.BassAsio;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// Holds only static state; the two GetBassFlagFromBalance overloads are the only members that
    /// need an instance.
    /// </summary>
    public class BassHelper
    {

        /// <summary>
        /// Sample rate in Hz passed to every BASS_Init call here, including the device 0 call made
        /// before ASIO setup.
        /// </summary>
        public const int FrequencyDefault = 44100;
        /// <summary>
        /// Assigned only by Start, so it is null before Start runs. It also stays null if an
        /// earlier step throws, because that exception is caught and only logged.
        /// </summary>
        public static AudioCard[] BassAudioOutputs;
        /// <summary>
        /// Assigned after the BASS array, so a failure while enumerating BASS outputs leaves both
        /// arrays null.
        /// </summary>
        public static AudioCard[] AsioAudioOutputs;

        /// <summary>
        /// Initializes Bass and Asio Audio subsystems at start up.
        /// DebugAudioCards lists the available audio outputs of both subsystems.
        /// </summary>
        public static void Start()
        {
            // The order matters. Registration comes first, and BASS devices are initialised before
            // ASIO drivers. Both enumerations run only after initialisation, because channel
            // counts are read from initialised devices. Any exception ends the sequence and is
            // only logged, so Start never throws.
            try
            {
               
                Un4seen.Bass.BassNet.Registration("licensee@example.com", "YOUR-BASS-REGISTRATION-KEY");
                InitAudioDevices();
                InitAsioDevices();
                
                BassAudioOutputs = GetAllBassAudioOuts();
                DebugAudioCards(BassAudioOutputs);
             
                AsioAudioOutputs = GetAllAsioAudioOuts();
                DebugAudioCards(AsioAudioOutputs);
            }
            catch(Exception ex)
            {
                LogWriter.WriteLine("Starting Service " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
            
        }
        /// <summary>
        /// Release Bass and Asio sound cards on shut down
        /// </summary>
        public static void Stop()
        {
            // ASIO output is stopped before any device is freed. A failure anywhere is logged, and
            // the remaining release steps are then skipped.
            try
            {
                if (BassAsio.BASS_ASIO_IsStarted())
                {
                    BassAsio.BASS_ASIO_Stop();
                }
                    
                ReleaseBassDevices();
                ReleaseAsioDevices();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Stopping Service " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Initialises each ASIO driver by its index in BASS_ASIO_GetDeviceInfos and appends
        /// exactly one BassAsioProc per driver to Asio.SoundCards, passing null info when init,
        /// selection or the info lookup fails. That one-per-driver rule keeps list positions equal
        /// to driver numbers, which the channel setup relies on when it reads
        /// Asio.SoundCards[deviceNumber]. On success, every output channel is enabled with that
        /// entry's AsioProc and set to float samples.
        /// </summary>
        private static void InitAsioDevices()
        {
            // Initialises BASS device 0 at the default rate before the ASIO loop; its return value
            // is not checked.
            Un4seen.Bass.Bass.BASS_Init(0, FrequencyDefault, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);

            BASS_ASIO_DEVICEINFO[] devices = BassAsio.BASS_ASIO_GetDeviceInfos();
            int deviceNumber = 0;
            foreach (BASS_ASIO_DEVICEINFO device in devices)
            {
                if (BassAsio.BASS_ASIO_Init(deviceNumber, BASSASIOInit.BASS_ASIO_THREAD))
                {
                    LogWriter.WriteLine("InitAsioDevices() ASIO Success " + device.name, LogMode.Information, SourceThread.MediaPlayer);
                    // When selection fails, an entry with null info is still added so later
                    // positions stay aligned. deviceNumber has to be advanced here because
                    // continue skips the increment at the end of the loop body.
                    if (!BassAsio.BASS_ASIO_SetDevice(deviceNumber))
                    {
                        LogWriter.WriteLine("InitAsioDevices() ASIO SetDevice " + device.name + " " + BassAsio.BASS_ASIO_ErrorGetCode().ToString(), LogMode.Error, SourceThread.MediaPlayer);
                        var bassAsioProc1 = new BassAsioProc(null);
                        Asio.SoundCards.Add(bassAsioProc1);
                        deviceNumber++;
                        continue;
                    }

                    var bassAsioProc = new BassAsioProc(BassAsio.BASS_ASIO_GetInfo());
                    Asio.SoundCards.Add(bassAsioProc);
                    // A null Info means no channel setup is done for this driver. The counter is
                    // advanced before continue for the same reason as above.
                    if (bassAsioProc.Info == null)
                    {
                        LogWriter.WriteLine("InitAsioDevices() ASIO BASS_ASIO_GetInfo " + device.name + " " + BassAsio.BASS_ASIO_ErrorGetCode().ToString(), LogMode.Error, SourceThread.MediaPlayer);
                        deviceNumber++;
                        continue;
                    }
                    // Outputs are numbered from 0 to outputs-1. For a driver reporting 8 outputs,
                    // channels 0 through 7 each get the same callback and the float format.
                    for (int outChan = 0; outChan < bassAsioProc.Info.outputs; outChan++)
                    {
                        BassAsio.BASS_ASIO_ChannelEnable(false, outChan, Asio.SoundCards[deviceNumber].AsioProc, IntPtr.Zero);
                        BassAsio.BASS_ASIO_ChannelSetFormat(false, outChan, BASSASIOFormat.BASS_ASIO_FORMAT_FLOAT);
                    }
                }
                else
                {
                    LogWriter.WriteLine("InitAsioDevices() ASIO Failed " + device.name + " " + BassAsio.BASS_ASIO_ErrorGetCode().ToString(), LogMode.Error, SourceThread.MediaPlayer);

                    var bassAsioProc = new BassAsioProc(null);
                    Asio.SoundCards.Add(bassAsioProc);

                }
                // Checked after every driver, including ones whose init failed, and applies to
                // whichever ASIO device is current at that point. The start call's result is not
                // checked; the log line only records the attempt.
                if (!BassAsio.BASS_ASIO_IsStarted())
                {
                    BassAsio.BASS_ASIO_Start(0);
                    LogWriter.WriteLine("InitAsioDevices() Starting ASIO BASS_ASIO_Start(0)", LogMode.Information, SourceThread.MediaPlayer);
                }
                deviceNumber++;
            }
        }

        /// <summary>
        /// Initialises each BASS device index from 0 to count-1 at the default rate with
        /// BASS_DEVICE_CPSPEAKERS. A failure is logged with its error code at Information level,
        /// and the loop moves on to the next device.
        /// </summary>
        private static void InitAudioDevices()
        {
            var bassDevices = Un4seen.Bass.Bass.BASS_GetDeviceInfos();
            for (var i = 0; i < bassDevices.Length; i++)
            {
                var initResult = Un4seen.Bass.Bass.BASS_Init(i, FrequencyDefault, BASSInit.BASS_DEVICE_CPSPEAKERS, IntPtr.Zero);
                if (!initResult)
                {
                    LogWriter.WriteLine(0, "Bass Init Failed " + Un4seen.Bass.Bass.BASS_ErrorGetCode().ToString(), LogMode.Information, SourceThread.MediaPlayer);
                }
            }
        }

        /// <summary>
        /// Returns device names in BASS device order, so a name's array position is its BASS device
        /// number; GetAllBassAudioOuts uses that position as DeviceId.
        /// </summary>
        public static string[] GetAudioDevices()
        {
            LogWriter.WriteLine("BASS_GetDeviceInfos.", LogMode.Debug, SourceThread.MediaPlayer);
            var stringArray = new List<string>();
            var deviceInfos = Un4seen.Bass.Bass.BASS_GetDeviceInfos();
            foreach (var bassDeviceInfo in deviceInfos)
            {
                LogWriter.WriteLine("BASS_GetDeviceInfos: " + bassDeviceInfo.ToString(), LogMode.Debug, SourceThread.MediaPlayer);
                stringArray.Add(bassDeviceInfo.name);
            }
            return stringArray.ToArray();
        }

        /// <summary>
        /// Selects the device, then lists one name per speaker reported by BASS_GetInfo, numbered
        /// from 1: 2 speakers give "tx 1" and "tx 2". A negative index returns null, while a failed
        /// info query returns an empty array. The current BASS device stays switched to index
        /// afterwards.
        /// </summary>
        public static string[] GetAudioChannels(int index)
        {
            var retList = new List<string>();
            if (index < 0)
                return null;
            Un4seen.Bass.Bass.BASS_SetDevice(index);
            var info = new BASS_INFO();
            var result = Un4seen.Bass.Bass.BASS_GetInfo(info);
            if (!result)
            {
                return retList.ToArray();
            }

            for (var i = 1; i < info.speakers + 1; i++)
            {
                retList.Add("tx " + i.ToString());
            }
            return retList.ToArray();
        }

        /// <summary>
        /// Produces the same listing as the index overload, with the device found by exact name
        /// through GetDeviceByName.
        /// </summary>
        public static string[] GetAudioChannels(string name)
        {
            var audioChannels = new List<string>();

            var bassIndex = GetDeviceByName(name);
            Un4seen.Bass.Bass.BASS_SetDevice(bassIndex);
            var info = new BASS_INFO();
            var result = Un4seen.Bass.Bass.BASS_GetInfo(info);
            if (!result)
            {
                return audioChannels.ToArray();
            }

            for (var i = 1; i < info.speakers + 1; i++)
            {
                audioChannels.Add("tx " + i.ToString());
            }
            return audioChannels.ToArray();
        }

        /// <summary>
        /// Returns the position of the first device whose name matches exactly and
        /// case-sensitively, so with duplicate names the lowest index wins. Returns -1 when no name
        /// matches.
        /// </summary>
        public static int GetDeviceByName(string name)
        {
            var bassDevices = Un4seen.Bass.Bass.BASS_GetDeviceInfos();
            for (var i = 0; i < bassDevices.Length; i++)
            {
                var device = bassDevices[i];
                if (device.name.Equals(name))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Runs the same search over ASIO drivers. The result is a driver number for
        /// BASS_ASIO_SetDevice, or -1.
        /// </summary>
        public static int GetAsioDeviceByName(string name)
        {
            var bassDevices = BassAsio.BASS_ASIO_GetDeviceInfos();
            for (var i = 0; i < bassDevices.Length; i++)
            {
                var device = bassDevices[i];
                if (device.name.Equals(name))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the audio cards available to the Dj Streamer Service. 
        /// Running in the Local System context
        /// </summary>
        /// <returns>Array of audio card names. suitable to display in a drop down list</returns>
        public static string[] GetAsioDevices()
        {
            // Builds the list of driver names in driver order, making each driver current in turn
            // and logging one debug line per output channel. A driver's name is added even when
            // its info can't be read.
            var retList = new List<string>();
            var deviceInfos = BassAsio.BASS_ASIO_GetDeviceInfos();
            var cnt = 0;
            foreach (var asioDeviceInfo in deviceInfos)
            {
                retList.Add(asioDeviceInfo.name);
                BassAsio.BASS_ASIO_SetDevice(cnt);
                var info = BassAsio.BASS_ASIO_GetInfo();
                if (info != null)
                {
                    for (var n = 0; n < info.outputs; n++)
                    {
                        var chinfo = BassAsio.BASS_ASIO_ChannelGetInfo(false, n);
                        LogWriter.WriteLine("BASS_ASIO_GetInfo: " + asioDeviceInfo.ToString() + " " + n.ToString()+ " "+ asioDeviceInfo.driver, LogMode.Debug, SourceThread.MediaPlayer);        
                    }
                }
                cnt++;
            }
            return retList.ToArray();
        }

        /// <summary>
        /// Frees every ASIO driver index by making it current and calling BASS_ASIO_Free, whether
        /// or not that driver was initialised.
        /// </summary>
        public static void ReleaseAsioDevices()
        {
            var deviceInfos = BassAsio.BASS_ASIO_GetDeviceInfos();
            for (var i = 0; i < deviceInfos.Length; i++)
            {
                BassAsio.BASS_ASIO_SetDevice(i);
                BassAsio.BASS_ASIO_Free();
            }
        }

        /// <summary>
        /// Uses the same pattern for BASS: each device index is selected and freed in turn.
        /// </summary>
        public static void ReleaseBassDevices()
        {
            var deviceInfos = Un4seen.Bass.Bass.BASS_GetDeviceInfos();
            for (var i = 0; i < deviceInfos.Length; i++)
            {
                Un4seen.Bass.Bass.BASS_SetDevice(i);
                Un4seen.Bass.Bass.BASS_Free();
            }
        }

        /// <summary>
        /// Get the channel output info of attached sound card. This is used to route output to separate cards.
        /// Note if card is stereo then it cannot access the left and right channels separately
        /// If you use BASS_ASIO_ChannelEnable(false/true, 0, AsioProc, IntPtr.Zero); then channel 0 and 0 are active.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="stereo"></param>
        /// <returns>array of audio channels names</returns>
        private static string[] GetAsioChannels(int deviceId, bool stereo)
        {
            // With stereo the scan steps by 2, so 6 outputs yield names for channels 0, 2 and 4;
            // otherwise every channel is listed. A failed device selection or info query gives an
            // empty array. Channels whose info is null are left out, so list positions match ASIO
            // channel numbers only when stereo is false and nothing is skipped.
            var group = 1;
            if (stereo)
            {
                group = 2;
            }
            var ch = new List<string>();
            if (BassAsio.BASS_ASIO_SetDevice(deviceId))
            {
                var info = BassAsio.BASS_ASIO_GetInfo();
                if (info != null)
                {
                    for (var n = 0; n < info.outputs; n += group)
                    {
                        var chinfo = BassAsio.BASS_ASIO_ChannelGetInfo(false, n);
                        if (chinfo != null) ch.Add(chinfo.name);
                    }
                }
            }
            return ch.ToArray();
        }

        /// <summary>
        /// Maps a balance setting to a BASS speaker flag; unlisted values fall back to the front
        /// pair, the same flag Centre gets.
        /// </summary>
        public BASSFlag GetBassFlagFromBalance(StereoChannel stereoChannel)
        {
            switch (stereoChannel)
            {
                case StereoChannel.Centre:
                    return BASSFlag.BASS_SPEAKER_FRONT;
                case StereoChannel.Left:
                    return BASSFlag.BASS_SPEAKER_FRONTLEFT;
                case StereoChannel.Right:
                    return BASSFlag.BASS_SPEAKER_FRONTRIGHT;
                case StereoChannel.SubStereo:
                    return BASSFlag.BASS_SPEAKER_CENLFE;
                case StereoChannel.SubLeft:
                    return BASSFlag.BASS_SPEAKER_CENTER;
                case StereoChannel.SubRight:
                    return BASSFlag.BASS_SPEAKER_LFE;
                case StereoChannel.RearStereo:
                    return BASSFlag.BASS_SPEAKER_REAR;
                case StereoChannel.RearLeft:
                    return BASSFlag.BASS_SPEAKER_REARLEFT;
                case StereoChannel.RearRight:
                    return BASSFlag.BASS_SPEAKER_REARRIGHT;
                case StereoChannel.Rear2Stereo:
                    return BASSFlag.BASS_SPEAKER_REAR2;
                case StereoChannel.Rear2Left:
                    return BASSFlag.BASS_SPEAKER_REAR2LEFT;
                case StereoChannel.Rear2Right:
                    return BASSFlag.BASS_SPEAKER_REAR2RIGHT;
                default:
                    return BASSFlag.BASS_SPEAKER_FRONT;
            }
        }

        /// <summary>
        /// Maps a zero-based output index to a single speaker: 0 and 1 front, 2 and 3 rear, 4
        /// centre, 5 LFE, 6 and 7 the second rear pair. Any other value returns 0, which sets no
        /// speaker flag.
        /// </summary>
        public BASSFlag GetBassFlagFromBalance(int channel)
        {
            switch (channel)
            {
                case 0:
                    return BASSFlag.BASS_SPEAKER_FRONTLEFT;
                case 1:
                    return BASSFlag.BASS_SPEAKER_FRONTRIGHT;
                case 2:
                    return BASSFlag.BASS_SPEAKER_REARLEFT;
                case 3:
                    return BASSFlag.BASS_SPEAKER_REARRIGHT;
                case 4:
                    return BASSFlag.BASS_SPEAKER_CENTER;
                case 5:
                    return BASSFlag.BASS_SPEAKER_LFE;
                case 6:
                    return BASSFlag.BASS_SPEAKER_REAR2LEFT;
                case 7:
                    return BASSFlag.BASS_SPEAKER_REAR2RIGHT;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Queries all available audio cards whether they are Bass standard or Bass Asio (ie Pro audio) and if available channel information
        /// Returns array of AudioCard objects that map the available inputs. Note the AudioCard name must match the
        /// available names in GetAudioDevices() as the name field identifies the card
        /// </summary>
        /// <returns></returns>
        public static AudioCard[] GetAllBassAudioOuts()
        {
            // Builds one entry per device and speaker. A device reporting 2 speakers gives entries
            // with ChannelId 0 and 1, named "tx 1" and "tx 2". DeviceId is the device's position
            // in GetAudioDevices, which matches its BASS number. GetAudioChannels never returns
            // null here because i is never negative.
            var outList = new List<AudioCard>();
            //Enumerate Audio Cards
            var cards = GetAudioDevices();

            //enumerate all channel an Audio Device supports
            for (var i = 0; i < cards.Length; i++)
            {
                var channels = GetAudioChannels(i);

                for (var c = 0; c < channels.Length; c++)
                {
                    var card = new AudioCard()
                    {
                        Name = cards[i],
                        Channel = channels[c],
                        DeviceId = i,
                        ChannelId = c,
                        Allocated = -1,
                        Mode = PlayerOutputMode.Bass
                    };
                    card.Allocated = GetAllocated(card);
                    outList.Add(card);
                }
            }
            return outList.ToArray();
        }

        /// <summary>
        /// Logs one debug line per card. A failure is logged rather than thrown, so Start carries
        /// on to its next step.
        /// </summary>
        private static void DebugAudioCards(AudioCard[] cards)
        {
            try
            {

                foreach (var card in cards)
                {
                    LogWriter.WriteLine(card.Print(), LogMode.Debug, SourceThread.MediaPlayer);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Reading audio cards " + ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Returns the index of the first playback channel, counting from 1, whose renderer name,
        /// BassDeviceId and BassChannelId all equal the card's. Channels[0] is never considered,
        /// and channels without settings are skipped. Returns -1 if Channels is null or nothing
        /// matches. ASIO entries are compared on the same device and channel id fields.
        /// </summary>
        private static int GetAllocated(AudioCard card)
        {

            if (DownloadPlayer.Channels == null) return -1;

            for (var i = 1; i < DownloadPlayer.Channels.Count; i++)
            {
                if (DownloadPlayer.Channels[i].Settings == null)
                {
                    continue;
                }
                if (DownloadPlayer.Channels[i].Settings.AudioRenderer != card.Name) continue;

                if (DownloadPlayer.Channels[i].Settings.BassDeviceId == card.DeviceId &&
                    DownloadPlayer.Channels[i].Settings.BassChannelId == card.ChannelId)
                {
                    return i;
                }
            }
            return -1;
        }

        public static AudioCard[] GetAllAsioAudioOuts()
        {
            // Builds one entry per ASIO driver and output channel, listed as mono (stereo false),
            // so a driver with 4 readable outputs gives ChannelId 0 to 3. DeviceId is the driver's
            // position in GetAsioDevices.
            var outList = new List<AudioCard>();
            var devices = GetAsioDevices();

            for (var d = 0; d < devices.Length; d++)
            {
                var chans = GetAsioChannels(d, false);
                for (var n = 0; n < chans.Length; n++)
                {
                    var card = new AudioCard()
                    {
                        Name = devices[d],
                        Channel = chans[n],
                        DeviceId = d,
                        ChannelId = n,
                        Allocated = -1,
                        Mode = PlayerOutputMode.BassAsio
                    };
                    card.Allocated = GetAllocated(card);
                    outList.Add(card);
                }
            }
            return outList.ToArray();
        }

        /// <summary>
        /// Copies the mono channel listing from GetAsioChannels for the given driver number.
        /// </summary>
        public static string[] GetAsioAudioChannels(int index)
        {
            var outList = new List<string>();
            var chans = GetAsioChannels(index, false);
            for (var c = 0; c < chans.Length; c++)
            {
                outList.Add(chans[c]);
            }

            return outList.ToArray();
        }

        /// <summary>
        /// Resolves the driver by exact name through GetAsioDeviceByName, then returns its mono
        /// channel names.
        /// </summary>
        public static string[] GetAsioAudioChannels(string name)
        {
            var outList = new List<string>();
            var index = GetAsioDeviceByName(name);
            var chans = GetAsioChannels(index, false);
            for (var c = 0; c < chans.Length; c++)
            {
                outList.Add(chans[c]);
            }
            return outList.ToArray();
        }
    }
}
