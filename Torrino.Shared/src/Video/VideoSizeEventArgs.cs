/*
 * Event arguments holding one video size, set at construction and never changed.
 */
using System;
using System.Drawing;

namespace Torrino.Shared.Video
{
    public class VideoSizeEventArgs : EventArgs
    {
        public VideoSizeEventArgs(Size videoSize)
        {
            VideoSize = videoSize;
        }

        public Size VideoSize { get; }
    }
}
