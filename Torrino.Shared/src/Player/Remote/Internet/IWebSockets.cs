/*
 * Declares Init, which takes a configuration and a channel count, along with Start and Update,
 * plus settable IsConnected and ConnectionFailures properties.
 */
using Torrino.Shared.Configuration;

namespace Torrino.Shared.Player.Remote.Internet
{
    public interface IWebSockets
    {
        void Init(GeneralConfiguration generalConfiguration, int totalChannels);
        void Start();
        bool IsConnected { get; set; }
        int ConnectionFailures { get; set; }
        void Update(GeneralConfiguration generalConfiguration);
    }
}
