// Stand-in for the Bass.Net mixer add-on (Un4seen.Bass.AddOn.Mix): a mixer is a decoding stream
// whose sources move on as its data is pulled. Fx and Enc hold nothing the player calls; their
// namespaces exist because the player imports them.
namespace Un4seen.Bass.AddOn.Mix
{
    public static class BassMix
    {
        public static int BASS_Mixer_StreamCreate(int freq, int chans, BASSFlag flags)
        {
            return Bass.Add(new Bass.Stream
            {
                Device = Bass.CurrentDevice,
                Freq = freq,
                Chans = chans,
                Flags = flags | BASSFlag.BASS_STREAM_DECODE,
                Sources = new System.Collections.Generic.List<int>()
            });
        }

        public static bool BASS_Mixer_StreamAddChannel(int handle, int channel, BASSFlag flags)
        {
            lock (Bass.Lock)
            {
                var mixer = Bass.Find(handle);
                var source = Bass.Find(channel);
                if (mixer?.Sources == null || source == null || !source.Decoding) return Bass.Fail(BASSError.BASS_ERROR_HANDLE);
                if (source.Mixer != 0) return Bass.Fail(BASSError.BASS_ERROR_ALREADY);
                mixer.Sources.Add(channel);
                source.Mixer = handle;
                return Bass.Ok();
            }
        }

        public static bool BASS_Mixer_ChannelRemove(int handle)
        {
            lock (Bass.Lock)
            {
                var source = Bass.Find(handle);
                if (source == null || source.Mixer == 0) return Bass.Fail(BASSError.BASS_ERROR_HANDLE);
                Bass.Find(source.Mixer)?.Sources.Remove(handle);
                source.Mixer = 0;
                return Bass.Ok();
            }
        }
    }
}

namespace Un4seen.Bass.AddOn.Fx
{
    public static class BassFx
    {
    }
}

namespace Un4seen.Bass.AddOn.Enc
{
    public static class BassEnc
    {
    }
}
