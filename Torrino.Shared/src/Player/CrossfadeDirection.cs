namespace Torrino.Shared.Player
{
    /// <summary>
    /// Both is the default 0, so an unset direction fades both in and out.
    /// </summary>
    public enum CrossfadeDirection
    {
        Both,
        FadeOutOnly,
        FadeInOnly
    }

    public enum CrossfadeType
    {
        FadeUp,
        FadeDown,
        FadeComplete,
        NoFade,
        Mute,
        /// <summary>
        /// The Now variants skip straight to the final fader step instead of running the full ramp.
        /// </summary>
        FadeUpNow, //Skip to next track last fader transition
        FadeDownNow //Skip to next track last fader transition
    }
}
