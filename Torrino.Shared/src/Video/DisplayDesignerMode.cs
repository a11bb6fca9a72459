/*
 * DisplayChangeResult is internal to this assembly and uses negative values for failures, 0 for
 * success and 1 for restart; DisplayDesignerMode is public.
 */
namespace Torrino.Shared.Video
{
    internal enum DisplayChangeResult
    {
        BadDualView = -6,
        BadParam = -5,
        BadFlags = -4,
        NotUpdated = -3,
        BadMode = -2,
        Failed = -1,
        Successful = 0,
        Restart = 1
    }

    public enum DisplayDesignerMode
    {
        Player = 0,
        Manager = 1
    }
}
