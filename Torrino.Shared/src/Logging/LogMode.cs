/*
 * Six log levels with explicit values, Critical at 0 up to Debug at 5.
 */
namespace Torrino.Shared.Logging
{
    public enum LogMode
    {
        Critical = 0,
        Error = 1,
        Warning = 2,
        Information = 3,
        Verbose = 4,
        Debug = 5
    }
}
