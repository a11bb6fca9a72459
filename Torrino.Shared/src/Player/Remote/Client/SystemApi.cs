/*
 * Remote client for the player's operating system and file access, sending every command with
 * channel index 0 through the inherited Command. Status and Logs use the same commands as
 * ServerApi's Status and Logs. Channels deserializes the reply into a PlayerConnection, while File
 * and Directory return the reply text unparsed. Reboot sends RestartOperatingSystem and ignores
 * the reply.
 */
using Torrino.Shared.Logging;
using Torrino.Shared.Player.Remote.Interfaces;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Api;
using System.Collections.Generic;
using ISystem = Torrino.Shared.Player.Remote.Interfaces.ISystem;

namespace Torrino.Shared.Player.Remote.Client
{
    public class SystemApi : BaseClient, ISystem
    {
        public SystemApi(WebApiClientConnectionSettings connectionSettings,SourceThread thread ) : base(connectionSettings,null,thread)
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

        public PlayerConnection Channels()
        {
            return JsonSerializer.Deserialize<PlayerConnection>(Command(0, PlayerCommands.Channels));
        }

        public void Reboot()
        {
            Command(0, PlayerCommands.RestartOperatingSystem);
        }

        /// <summary>
        /// The file path is wrapped in a one-element object array as the command argument, and
        /// Directory does the same with path.
        /// </summary>
        public string File(string file)
        {
            return Command(0, PlayerCommands.SubmitFile, new object[] { file });
        }

        public string Directory(string path)
        {
            return Command(0, PlayerCommands.SubmitDirectoryInfo, new object[] { path });
        }
        
        public List<LogData> Logs()
        {
            return JsonSerializer.Deserialize<List<LogData>>(Command(0, PlayerCommands.SubmitServerLog));
        }
    }
}
