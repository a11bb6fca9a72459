/*
 * Event argument type that carries a single integer, Minor, set by the constructor and still
 * writable by any holder afterwards.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Downloader;
using Torrino.Shared.Logging;
using Torrino.Shared.Web.Interfaces;
using System;

namespace Torrino.Shared.Web.Api
{
    public class FileTransferEventArgs : EventArgs
    {
        public FileTransferEventArgs(int minor)
        {
            this.Minor = minor;
        }
        public int Minor { get; set; }
    
    }
}
