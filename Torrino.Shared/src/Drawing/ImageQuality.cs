/*
 * None is declared last, but at 0 it is the value a default-initialised field holds.
 */
namespace Torrino.Shared.Drawing
{
    public enum ImageQuality
    {
        Low = 32,
        Medium = 150,
        High = 300,
        StyleVeryHigh = 500,
        StyleUltra = 1000,
        None = 0
    }
}
