/*
 * Evaluate returns a result code and sets result through an out string. Exception, at 0, is the
 * value a default result holds.
 */
namespace Torrino.Shared.Player.Trigger
{
    public enum RuleEngineResult
    {
        Exception,
        NoRule,
        FileNameNullOrEmpty,
        FileNotFound,
        Activation,
        Rejection,
        TelemetryNull,
        RulesNull
    }

    public interface IRuleEngine
    {
        RuleEngineResult Evaluate(string fileName, ITriggers rules, ITelemetry telemetry, out string result);
    }
}
