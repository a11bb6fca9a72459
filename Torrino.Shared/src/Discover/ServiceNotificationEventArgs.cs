/*
 * Event data carrying a title in Message, a body in Body and, optionally, a track.
 */
using System;

namespace Torrino.Shared.Discover
{
    public class ServiceNotificationEventArgs : EventArgs
    {
        /// <summary>
        /// This constructor leaves Track null, so handlers must check Track before using it.
        /// </summary>
        public ServiceNotificationEventArgs(string messageTitle, string messageBody)
        {
            Message = messageTitle;
            Body = messageBody;
        }

        public ServiceNotificationEventArgs(DiscoverPlaylistTrack t, string messageTitle, string messageBody)
        {
            Message = messageTitle;
            Body = messageBody;
            this.Track = t;
        }

        public string Message { get; set; }
        public string Body { get; set; }
        public DiscoverPlaylistTrack Track { get; set; }
    }
}
