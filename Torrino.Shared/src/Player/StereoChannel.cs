namespace Torrino.Shared.Player
{
    /// <summary>
    ///     Custom defined speaker arrangement by channels
    /// </summary>
    public enum StereoChannel
    {
        /// <summary>
        /// Centre is the implicit 0 default.
        /// </summary>
        Centre,
        Left,
        Right,
        RearStereo,
        RearLeft,
        RearRight,
        SubStereo,
        SubLeft,
        SubRight,
        Rear2Stereo,
        Rear2Left,
        Rear2Right
    }
}
