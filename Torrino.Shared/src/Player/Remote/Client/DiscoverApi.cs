/*
 * Remote client for a channel's discover feature. Start, Stop, Clear and Reject send discover
 * commands for a channel index through the inherited Command call, and Logs deserializes the
 * discover log reply into LogData entries. The constructor fills Module with "v1/remote/" when it
 * is unset.
 */
using Torrino.Shared.Logging;
using Torrino.Shared.Player.Remote.Interfaces;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Api;
using System.Collections.Generic;

namespace Torrino.Shared.Player.Remote.Client
{
    public class DiscoverApi : BaseClient, IDiscover
    {
        public DiscoverApi(WebApiClientConnectionSettings connectionSettings,SourceThread thread ) : base(connectionSettings,null,thread)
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
        /// Start sends DiscoverResume and Stop sends DiscoverPause, so on the player these names
        /// map to resume and pause.
        /// </summary>
        public void Start(int index)
        {
            Command(index, PlayerCommands.DiscoverResume);
        }

        public void Stop(int index)
        {
            Command(index, PlayerCommands.DiscoverPause);
        }

        public void Clear(int index)
        {
            Command(index, PlayerCommands.DiscoverClear);
        }

        /// <summary>
        /// trackIndex is passed as the single command argument alongside the channel index.
        /// </summary>
        public void Reject(int index, int trackIndex)
        {
            Command(index, PlayerCommands.DiscoverRemoveItem, trackIndex);
        }

        public List<LogData> Logs(int index)
        {
            return JsonSerializer.Deserialize<List<LogData>>(Command(index, PlayerCommands.SubmitDiscoverLogs) );
        }

    }
}
