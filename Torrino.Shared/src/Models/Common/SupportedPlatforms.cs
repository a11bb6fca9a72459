namespace Torrino.Shared.Models.Common
{
    /// <summary>
    /// Unknown is -1 so that 0 stays free for Test. Windows and the members after it count up from
    /// 1.
    /// </summary>
    public enum SupportedPlatforms
    {
        Unknown = -1,
        Test = 0,
        Windows,
        Android,
        Ios,
        Linux,
        Osx,
        WebOs,
        Tizen,
        Axis,
        /// <summary>
        /// New platforms have to be appended after Browser, because inserting earlier renumbers the
        /// existing values.
        /// </summary>
        Browser // added at the end for backwards compatibility
    }
}
