/*
 * Enumerates DirectShow devices and turns audio renderers into AudioCard entries for the
 * device-level output mode, marking each with the playback channel already routed to it. Device
 * arrays are cached in fields: the two properties fill them on first read, while the card methods
 * re-enumerate sound cards on every call and overwrite the cache. Enumeration runs under one lock
 * shared by all instances. Allocation is found by comparing each entry's name and channel text
 * with the renderer name and balance in DownloadPlayer.Channels.
 */
using Torrino.Shared.Player;
using DirectShowLib;
using System;
using System.Collections.Generic;

namespace Torrino.Shared.Video
{
    // Wrapper to the DirectShowFilter enumerator in DirectShowLib to
    // allow dynamic collecting of filters and all sound cards
    public class DirectShowFilterBroker : IDisposable
    {
        /// <summary>
        /// Category passed to DsDevice.GetDevicesOfCat when DsFilters is first read.
        /// </summary>
        public static readonly Guid GuidDirectshowFilters = new Guid("083863F1-70DE-11D0-BD40-00A0C911CE86");


        private DsDevice[] _dsFilters;
        private DsDevice[] _dsSoundCards;
        /// <summary>
        /// Static, so every broker instance serialises its enumerations on the same object. The
        /// null checks in the properties run outside this lock.
        /// </summary>
        private static readonly object DsLock = new object();

        public void Dispose()
        {
            //NOTE the current filters are not released.

            _dsFilters = null;
            _dsSoundCards = null;
        }


        /// <summary>
        /// Enumerates on first read and keeps the array until Dispose clears it.
        /// </summary>
        public DsDevice[] DsFilters
        {
            get
            {
                if (_dsFilters == null)
                {
                    GetFilters();
                }
                return _dsFilters;
            }
        }

        /// <summary>
        /// Returns the cached array if one is set; otherwise enumerates once and caches the result.
        /// </summary>
        public DsDevice[] DsSoundCards
        {
            get
            {
                if (_dsSoundCards == null)
                {
                    return GetSoundCards();
                }
                return _dsSoundCards;
            }
        }

        private void GetFilters()
        {
            lock (DsLock)
            {
                _dsFilters = DsDevice.GetDevicesOfCat(GuidDirectshowFilters);
            }
        }

        private DsDevice[] GetSoundCards()
        {
            lock (DsLock)
            {
                _dsSoundCards = DsDevice.GetDevicesOfCat(FilterCategory.AudioRendererCategory);
            }
            return _dsSoundCards;
        }

        /// <summary>
        /// Returns one entry per audio card
        /// </summary>
        /// <returns></returns>
        public AudioCard[] GetAllAudioCards()
        {
            // Each renderer gives one entry whose Channel is the text "Centre" and whose ChannelId
            // is 0; DeviceId is its position in this enumeration. If several playback channels
            // match, the loop keeps the last one.
            var outList = new List<AudioCard>();
            var soundCards = GetSoundCards();
            for (var i = 0; i < soundCards.Length; i++)
            {
                var card = new AudioCard()
                {
                    Name = soundCards[i].Name,
                    Channel = StereoChannel.Centre.ToString(),
                    DeviceId = i,
                    ChannelId = 0,
                    Allocated = -1,
                    Mode = PlayerOutputMode.Audio
                };

                // The whole card is matched against playback channels using the centre balance.
                // Channels[0] is skipped, and a null Settings would throw.
                for (var n = 1; n < DownloadPlayer.Channels.Count; n++)
                {
                    if (DownloadPlayer.Channels[n].Settings.AudioRenderer == card.Name)
                    {
                        if (DownloadPlayer.Channels[n].Settings.Balance.ToString() == card.Channel)
                        {
                            card.Allocated = n;
                        }
                    }
                }
                outList.Add(card);
            }
            return outList.ToArray();
        }

        public string[] GetAudioCards()
        {
            var outList = new List<string>();
            var soundCards = GetSoundCards();
            for (var i = 0; i < soundCards.Length; i++)
            {
                outList.Add(soundCards[i].Name);
            }

            return outList.ToArray();
        }

        /// <summary>
        /// Returns a fixed order of Left, Right, Centre: the same strings that entries carry in
        /// Channel and that balances are compared against.
        /// </summary>
        public string[] GetAudioCardChannels()
        {
            var outList = new List<string>
            {
                StereoChannel.Left.ToString(),
                StereoChannel.Right.ToString(),
                StereoChannel.Centre.ToString()
            };
            return outList.ToArray();
        }

        /// <summary>
        /// Returns Stereo Audio Cards as two channels of mono
        /// </summary>
        /// <returns></returns>
        public AudioCard[] GetAllAudioOuts()
        {
            // Each renderer yields two entries, Left with ChannelId 0 and then Right with
            // ChannelId 1, sharing one DeviceId. Renderers A and B therefore give A-Left, A-Right,
            // B-Left, B-Right. An allocation is recorded only where a channel's Balance text is
            // exactly "Left" or "Right", so a Centre balance matches neither. When several
            // channels match, the last one wins.
            var outList = new List<AudioCard>();
            var soundCards = GetSoundCards();
            for (var i = 0; i < soundCards.Length; i++)
            {
                var card = new AudioCard()
                {
                    Name = soundCards[i].Name,
                    Channel = StereoChannel.Left.ToString(),
                    DeviceId = i,
                    ChannelId = 0,
                    Allocated = -1,
                    Mode = PlayerOutputMode.Audio
                };

                for (var n = 1; n < DownloadPlayer.Channels.Count; n++)
                {
                    if (DownloadPlayer.Channels[n].Settings.AudioRenderer == card.Name)
                    {
                        if (DownloadPlayer.Channels[n].Settings.Balance.ToString() == card.Channel)
                        {
                            card.Allocated = n;
                        }
                    }
                }
                outList.Add(card);

                var card2 = new AudioCard()
                {
                    Name = soundCards[i].Name,
                    Channel = StereoChannel.Right.ToString(),
                    DeviceId = i,
                    ChannelId = 1,
                    Allocated = -1,
                    Mode = PlayerOutputMode.Audio
                };

                for (var n = 1; n < DownloadPlayer.Channels.Count; n++)
                {
                    if (DownloadPlayer.Channels[n].Settings.AudioRenderer == card2.Name)
                    {
                        if (DownloadPlayer.Channels[n].Settings.Balance.ToString() == card2.Channel)
                        {
                            card2.Allocated = n;
                        }
                    }
                }
                outList.Add(card2);
            }

            return outList.ToArray();
        }



        /// <summary>
        /// Has no effect for either value of disposing, and Dispose() does not call it.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
            }

        }
    }
}
