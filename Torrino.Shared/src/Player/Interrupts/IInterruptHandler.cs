/*
 * Declares only Start and Stop for an interrupt handler.
 */
namespace Torrino.Shared.Player.Interrupts
{
    public interface IInterruptHandler
    {
        void Start();
        void Stop();
    }
}
