/*
 * Declares Register, which takes a hardware string and returns a bool.
 */
namespace Torrino.Shared.Player.UI
{
    public interface IRegisterPlayer
    {
        bool Register(string hardware);
    }
}
