/*
 * Holds one display mode. ToString renders it as, for example, '1920 by 1080, 0, 32 Bit, 60
 * Hertz', with the orientation as its integer value and Index left out.
 */
using System.Globalization;

namespace Torrino.Shared.Video
{
    public struct DisplaySettings
    {
        public int Index { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Orientation Orientation { get; set; }
        public int BitCount { get; set; }
        public int Frequency { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} by {1}, {2}, {3} Bit, {4} Hertz", Width, Height, (int)Orientation, BitCount, Frequency);
        }
    }
}
