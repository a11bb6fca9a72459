/*
 * Two aspect kinds numbered by position: Standard at 0 and WideScreen at 1.
 */
namespace Torrino.Shared.Video
{
    public enum AspectType
    {
        Standard, // 4 : 3
        WideScreen // 16 : 9
    }
}
