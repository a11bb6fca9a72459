/*
 * Remote client for device-level server operations. Each method sends a PlayerCommands value
 * through the inherited Command, using channel index 0 except in SyncPlaylist, which targets the
 * given channel. Status returns the raw system information text, and Logs and Settings deserialize
 * their replies into a LogData list and a GeneralConfiguration. The Sync methods only send and
 * return nothing.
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
    public class ServerApi : BaseClient, IServer
    {
        public ServerApi(WebApiClientConnectionSettings connectionSettings, SourceThread thread) : base(connectionSettings, null, thread)
        {
            if (string.IsNullOrEmpty(BaseUrl)) //probably a localhost or device ip request
            {
            }
            if (string.IsNullOrEmpty(Module)) //probably a localhost or device ip request
            {
                Module = "v1/remote/";
            }
        }

        public string Status()
        {
            return Command(0, PlayerCommands.SubmitSystemInformation); 
        }

        public void SyncStatus()
        {
            Command(0, PlayerCommands.SyncStatus);
        }

        public void SyncPlaylist(int index)
        {
            Command(index, PlayerCommands.ReSyncPlaylists);
        }

        /// <summary>
        /// Play logs are synced by sending the SubmitLicenceLog command.
        /// </summary>
        public void SyncPlayLogs()
        {
            Command(0, PlayerCommands.SubmitLicenceLog);
        }

        /// <summary>
        /// Two commands are sent in sequence, reload first and submit second. If the first Command
        /// call throws, the submit is never sent.
        /// </summary>
        public void SyncSettings()
        {
            Command(0, PlayerCommands.ReloadPlayerSettings);
            Command(0, PlayerCommands.SubmitPlayerSettings);
        }

        public List<LogData> Logs()
        {
            return JsonSerializer.Deserialize<List<LogData>>(Command(0, PlayerCommands.SubmitServerLog));
        }

        public GeneralConfiguration Settings()
        {
            return JsonSerializer.Deserialize<GeneralConfiguration>(Command(0, PlayerCommands.GeneralSettings));
        }

    }
}
