/*
 * Members are declared out of numeric order; None is -1, and Profile, at 0, is the default.
 */
namespace Torrino.Shared.Player
{
    public enum ProfileOverrideType
    {
        Profile = 0,
        UserSelectedProfile = 3,
        User = 1,
        UserProfile = 2,
        UserEvent = 4,
        PlayAdminProfile = 5,
        None = -1
    }
}
