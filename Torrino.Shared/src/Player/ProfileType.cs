/*
 * Profile kinds with explicit values 0 to 8; Unknown, at 0, is the default.
 */
namespace Torrino.Shared.Player
{
    public enum ProfileType
    {
        Unknown = 0,
        Music = 1,
        Adverts = 2,
        Events = 3,
        Profile = 4,
        User = 5,
        PrimaryVisuals = 6,
        SecondaryVisuals = 7,
        Timed = 8
    }
}
