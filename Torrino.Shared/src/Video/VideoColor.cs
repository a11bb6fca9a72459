/*
 * Holds an RGBA colour whose four components all default to 255.
 */
namespace Torrino.Shared.Video
{
    public class VideoColor
    {
        public int Alpha = 255;
        public int Blue = 255;
        public int Green = 255;
        public int Red = 255;
    }
}
