/*
 * Describes one video output by index and size, whether it carries audio and video, and an
 * Allocated value.
 */
using System;

namespace Torrino.Shared.Video
{
    public class VideoOutput
    {
        public int Index { get; set; }
        public int Width { get; set; }
        public  int Height { get; set; }
        public bool HasAudio { get; set; }
        public bool HasVideo { get; set; }
        public int Allocated { get; set; }
    }
}
