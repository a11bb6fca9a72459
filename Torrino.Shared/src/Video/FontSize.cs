using System;

namespace Torrino.Shared.Video
{
    public static class FontSize
    {
        /// <summary>
        /// The point size whose em height is the given number of pixels at 96 dpi.
        /// </summary>
        public static float EstimateFontPoints(int pixelHeight)
        {
            return Math.Max(1f, pixelHeight * 72f / 96f);
        }
    }
}
