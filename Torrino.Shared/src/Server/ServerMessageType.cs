/*
 * Four message filters numbered 0 to 3; All is the default.
 */
namespace Torrino.Shared.Server
{
    public enum ServerMessageType
    {
        All,
        Playing,
        Downloading,
        None
    }
}
