/*
 * Four resume rules numbered 0 to 3; TimeSlot is the default.
 */
namespace Torrino.Shared.Player
{
    public enum ProfileResumeType
    {
        TimeSlot,
        Day,
        Time,
        Never
    }
}
