/*
 * Interrupt entry holding a command code with comma-separated argument text and an asset id.
 */
using System.Collections.Generic;
using Torrino.Shared.Player;

namespace Torrino.Shared.Player
{
    public class InterruptItem

    {
        public int DirectionId { get; set; }

        public int InterruptType { get; set; }

        public PlayerCommands CommandId { get; set; }

        public string CommandArgs { get; set; }

        public string AssetId { get; set; }

        public string Interrupt { get; set; }

        /// <summary>
        /// Falls back to AssetId only when CommandArgs is empty. Otherwise the result is one
        /// string, or the comma-split pieces returned as a string array typed as object[].
        /// </summary>
        public object[] Args() 
        {
            var result = new List<object>();
            if (string.IsNullOrEmpty(CommandArgs))
            {
                result.Add(AssetId);
                return result.ToArray();
            }
                
            if (CommandArgs.IndexOf(",", System.StringComparison.Ordinal) == -1)
            {
                result.Add(CommandArgs);
                return result.ToArray();
            }
                
            var args = CommandArgs.Split(",".ToCharArray());
            return args;
        }

        /// <summary>
        /// Unlike Args, this passes CommandArgs straight to ChannelCommand's string constructor and
        /// has no AssetId fallback.
        /// </summary>
        public ChannelCommand Command()
        {
            return new ChannelCommand(CommandId, CommandArgs);
        }
    }
}
