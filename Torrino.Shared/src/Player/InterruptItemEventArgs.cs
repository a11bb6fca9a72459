/*
 * Wraps one InterruptItem so it can be passed along with an event.
 */
namespace Torrino.Shared.Player;

public class InterruptItemEventArgs
{
    public InterruptItem Item { get; set; }

    public InterruptItemEventArgs(InterruptItem item)
    {
        Item = item;
    }
}
