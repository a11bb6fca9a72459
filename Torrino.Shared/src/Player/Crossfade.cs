/*
 * Describes a crossfade on a volume scale from -10000 (mute) up to 0. The default fade runs
 * between -1000 and -100, changing by Speed per step, and Steps derives the step count from that
 * range.
 */
namespace Torrino.Shared.Player
{
    public class CrossFade
    {
        /// <summary>
        /// Scale bounds: 0 is the loudest value and -10000 the quietest, which is also the value
        /// used for mute.
        /// </summary>
        public const int VolumeAbsoluteMax = 0;
        public const int VolumeAbsoluteMin = -10000;
        public const int VolumeMute = -10000;
        public const int VolumeMax = -100;
        public const int VolumeMin = -1000;
        public const int DefaultSpeed = -50;
        public const int DefaultDuration = 4;
        public const int DefaultSteps = 80;
        public const string DefaultName = "Default";

        public override string ToString()
        {
            return $"MaxVolume: {MaxVolume},MinVolume: {MinVolume},Speed: {Speed},Duration: {Duration},Name: {Name},MuteVolume: {MuteVolume},Steps: {Steps},Direction: {Direction}";
        }

        public int MaxVolume { get; set; }

        public int MinVolume { get; set; }

        public int Speed { get; set; }

        public int Duration { get; set; }

        public string Name { get; set; }

        public int MuteVolume { get; set; }

        public CrossfadeDirection Direction { get; set; }

        /// <summary>
        /// Integer division of the volume range by Speed. The first test gives a positive count
        /// when Speed is negative and the second when it is positive, so the sign of Speed does not
        /// matter. With the defaults, (-1000 - -100) / -50 = 18.
        /// </summary>
        public int Steps
        {
            get
            {
                if (Speed != 0)
                {
                    if (System.Convert.ToInt32((MinVolume - MaxVolume) / Speed) > 0)
                    {
                        return System.Convert.ToInt32((MinVolume - MaxVolume) / Speed);
                    }
                    if (System.Convert.ToInt32((MaxVolume - MinVolume) / Speed) > 0)
                    {
                        return System.Convert.ToInt32((MaxVolume - MinVolume) / Speed);
                    }

                    // Reached when the quotient truncates to 0, that is, when the range is smaller
                    // than |Speed|.
                    return DefaultSteps;  
                }

                // Speed 0 would divide by zero, so the fixed count is used instead.
                return DefaultSteps;
            }
        }

        public CrossFade()
        {
            MaxVolume = VolumeMax;
            MinVolume = VolumeMin;
            Speed = DefaultSpeed;
            Duration = DefaultDuration;
            Name = DefaultName;
            MuteVolume = VolumeMute;
            Direction = CrossfadeDirection.Both;
        }

        /// <summary>
        /// Only Duration differs from the parameterless defaults.
        /// </summary>
        public CrossFade(int durationInSections)
        {
            MaxVolume = VolumeMax;
            MinVolume = VolumeMin;
            Speed = DefaultSpeed;
            Duration = durationInSections;
            Name = DefaultName;
            MuteVolume = VolumeMute;
            Direction = CrossfadeDirection.Both;
        }

        /// <summary>
        /// Note that the parameter order is the minimum first, then the maximum.
        /// </summary>
        public CrossFade(int minVolume, int maxVolume, int speed, int duration, string friendlyName)
        {
            MaxVolume = maxVolume;
            MinVolume = minVolume;
            Speed = speed;
            Duration = duration;
            Name = friendlyName;
            MuteVolume = VolumeMute;
            Direction = CrossfadeDirection.Both;
        }
    }
}
