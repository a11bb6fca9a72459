/*
 * Holds the ITelemetry and ITriggers pair that IRuleEngine.Evaluate takes, together with Init and
 * Run.
 */
using Torrino.Shared.Configuration;

namespace Torrino.Shared.Player.Trigger
{
    public interface ITelemetryWorker
    {
        ITelemetry Telemetry { get; set; }
        ITriggers Triggers { get; set; }
        bool Init(ChannelConfiguration channelSettings);
        void Run();
    }
}
