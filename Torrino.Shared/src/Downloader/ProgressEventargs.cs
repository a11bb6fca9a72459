/*
 * Event data holding one message string, stored as given, null included.
 */
using System;

namespace Torrino.Shared.Downloader
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(string msg)
        {
            Message = msg;
        }

        public string Message { get; set; }
    }
}
