/*
 * Maps beats-per-minute values to the named bands Low, Medium and High, maps those names back to
 * numeric ranges, and picks an energy level index from an energy map. ConvertBpm and
 * ConvertStringToBpm share the two threshold constants, so changing LowBpm or MedBpm moves both
 * directions together.
 */
using System;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player
{
    public static class Bpm
    {
        public const int LowBpm = 90;
        public const int MedBpm = 115;

        public const string LowBpmName = "Low";
        public const string MedBpmName = "Medium";
        public const string HighBpmName = "High";

        /// <summary>
        /// Below 90 gives Low, 90 to 115 inclusive gives Medium, and above 115 gives High; e.g. 115
        /// returns Medium and 116 returns High.
        /// </summary>
        public static string ConvertBpm(int bpm)
        {
            if (bpm < LowBpm)
            {
                return LowBpmName;
            }

            return bpm > MedBpm ? HighBpmName : MedBpmName;
        }
   
        /// <summary>
        /// Names other than the three constants, including null, leave both outputs at 0. Adjacent
        /// ranges share their boundary value, e.g. Low ends at 90 and Medium starts at 90.
        /// </summary>
        public static void ConvertStringToBpm(string name, out int low, out int high)
        {
            low = 0;
            high = 0;
            switch (name)
            {
                case LowBpmName:
                    {
                        low = 0;
                        high = LowBpm;
                        break;
                    }
                case MedBpmName:
                    {
                        low = LowBpm;
                        high = MedBpm;
                        break;
                    }
                case HighBpmName:
                    {
                        low = MedBpm;
                        high = 999;
                        break;
                    }
            }
        }
        /// <summary>
        /// Returns the index of the first map entry whose inclusive Min..Max range contains bpm.
        /// When nothing matches or an exception is caught it returns 0, which looks the same as a
        /// match on the first entry.
        /// </summary>
        public static int AverageBPMToEnergy(int channelIndex, int bpm, EnergyMapper energy)
        {
            try
            {
                var result = 0;
                for (var i = 0; i < energy.Map.Count; i++)
                {
                    if (bpm < energy.Map[i].Min || bpm > energy.Map[i].Max)
                    {
                        continue;
                    }
                    result = i;
                    break;
                }
                return result;
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine(channelIndex, "AverageBPMToEnergy() " + exp, LogMode.Error, SourceThread.Player);
                return 0;
            }
        }
    }
}
