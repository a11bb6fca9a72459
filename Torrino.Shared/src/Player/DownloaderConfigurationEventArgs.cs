/*
 * Event payload that hands a DownloadConfiguration to handlers. It is set once in the constructor
 * and is read-only afterwards.
 */
using System;
using Torrino.Shared.Configuration;

namespace Torrino.Shared.Player
{
    public class DownloaderConfigurationEventArgs : EventArgs
    {
        public DownloaderConfigurationEventArgs(DownloadConfiguration config)
        {
            Settings = config;
        }

        public DownloadConfiguration Settings { get; }
    }
}
