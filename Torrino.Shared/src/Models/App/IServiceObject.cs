/*
 * Contract for an object that can be started, stopped and restarted, with a settable LastMessage.
 */
namespace Torrino.Shared.Models.App
{
    public interface IServiceObject
    {
        void Start();
        void Stop();
        void Restart();
        string LastMessage { get; set; }
    }
}
