/*
 * Holds a player command request, turns it into a PlayerCommand and takes its reply from the
 * returned messages.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torrino.Shared.Player
{
    public class PlayerRequest
    {
        public List<string> Arguments { get; set; } = new List<string>();

        public PlayerCommands Command { get; set; }

        public int ChannelIndex { get; set; }

        public string Response { get; set; } = "";

        /// <summary>
        /// Maps Command to Code, Arguments to Value, ChannelIndex to ChNo and Response to Data.
        /// </summary>
        public PlayerCommand ToPlayerCommand()
        {
            return new PlayerCommand { Code = Command, Value = Arguments, ChNo = ChannelIndex, Data = Response };
        }

        /// <summary>
        /// Only the first message's Value is kept; a null or empty list leaves the previous
        /// Response untouched.
        /// </summary>
        public void Result(List<PlayerMessage> messages)
        {
            if (messages == null) return;
            if (messages.Count <= 0) return;

            Response = messages[0].Value;
        }

    }
}
