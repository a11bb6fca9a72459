/*
 * OnDown is fixed at 0, and the other eight members follow as 1 to 8.
 */
namespace Torrino.Shared.Player
{
    public enum TouchEvents
    {
        OnDown = 0,
        OnFlingLeft,
        OnFlingRight,
        OnLongPress,
        OnScroll,
        OnShowPress,
        OnSingleTapUp,
        HideKeyboard,
        Nop
    }
}
