/*
 * Three user kinds numbered 0 to 2 by position; LocalUser is the default.
 */
namespace Torrino.Shared.Player
{
    public enum PlayerUser
    {
        LocalUser,
        RemoteUser,
        RemoteApi
    }
}
