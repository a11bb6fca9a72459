/*
 * Remote client for the player's downloader. It treats the downloader as device-wide, so each call
 * sends channel index 0 to the inherited Command. Status returns the raw reply string, while
 * Settings and Logs deserialize the reply into a DownloadConfiguration and a LogData list. Start
 * asks for updates now; Stop and Restart send nothing.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using Torrino.Shared.Player.Remote.Interfaces;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Api;
using System.Collections.Generic;
using ISystem = Torrino.Shared.Player.Remote.Interfaces.ISystem;

namespace Torrino.Shared.Player.Remote.Client
{
    public class DownloadApi : BaseClient, IDownloads
    {
        public DownloadApi(WebApiClientConnectionSettings connectionSettings, SourceThread thread) : base(connectionSettings,null,thread)
        {
            if (string.IsNullOrEmpty(BaseUrl)) //probably a localhost or device ip request
            {
            }
            if (string.IsNullOrEmpty(Module)) //probably a localhost or device ip request
            {
                Module = "v1/remote/";
            }
        }

        /// <summary>
        /// The status reply is returned as unparsed text, so the caller must interpret it.
        /// </summary>
        public string Status()
        {
            return Command(0, PlayerCommands.SubmitDownloadStatus);
        }

        /// <summary>
        /// Start maps to DownloadUpdatesNow rather than to a separate start command.
        /// </summary>
        public void Start()
        {
            Command(0, PlayerCommands.DownloadUpdatesNow);
        }

        public void Stop()
        {
        }

        public void Restart()
        {
        }

        public DownloadConfiguration Settings()
        {
            //get current settings (not from file)
            return JsonSerializer.Deserialize<DownloadConfiguration>(Command(0, PlayerCommands.DownloaderSettings));
        }

        public List<LogData> Logs()
        {
            return JsonSerializer.Deserialize<List<LogData>>(Command(0, PlayerCommands.SubmitDownloaderLog));
        }

    }
}
