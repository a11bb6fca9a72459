/*
 * Declares a source that registers with device and channel settings, runs downloads, requests play
 * items and reports proof of play asynchronously. It also has synchronous Initialised and CleanUp
 * calls that return a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torrino.Shared.Configuration;

namespace Torrino.Shared.Player.Programmatic
{
    public enum Programmatic
    {
        Otg
    }

    public interface IProgrammatic
    {
        bool Initialised();
        Task<bool> Register(GeneralSettings deviceSettings, PlayerSettings channelSettings);
        Task<bool> Downloads();
        Task<List<PlayItem>> Request();
        Task<bool> ProofOfPlay(PlayItem playItem);
        bool CleanUp();
    }
}
