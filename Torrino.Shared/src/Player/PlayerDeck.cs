/*
 * Four decks numbered 0 to 3, with None after them at 4.
 */
namespace Torrino.Shared.Player
{
    public enum PlayerDeck
    {
        PlayerA = 0,
        PlayerB = 1,
        PlayerC = 2,
        PlayerD = 3,
        None = 4
    }
}
