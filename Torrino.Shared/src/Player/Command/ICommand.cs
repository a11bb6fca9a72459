/*
 * Declares Run, which takes a channel and a ChannelCommand and returns a bool.
 */
using Torrino.Shared.Player.App;

namespace Torrino.Shared.Player.Command
{
    public interface ICommand
    {
        bool Run(SharedPlayerChannel channel, ChannelCommand channelCommand);
    }
}
