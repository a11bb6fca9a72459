/*
 * Event arguments carrying a layout file name for layout changes and a media file name for video
 * events; the parameterless VideoEventArgs leaves FileName null.
 */
using System;

namespace Torrino.Shared.Video
{
    public class LayoutChangedEventArgs : EventArgs
    {
        public LayoutChangedEventArgs(string layout)
        {
            LayoutFile = layout;
        }

        public string LayoutFile { get; set; }
    }


    public class VideoEventArgs : EventArgs
    {
        public VideoEventArgs()
        {
        }

        public VideoEventArgs(string mediaItem)
        {
            FileName = mediaItem;
        }

        public string FileName { get; set; }
    }
}
