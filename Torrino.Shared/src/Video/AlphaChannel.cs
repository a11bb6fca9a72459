/*
 * Tracks a two-sided crossfade: a fading-out alpha that falls from 255 to 0 and a fading-in alpha
 * that rises from 0 to 255. Begin sets the step size, and Update advances both values once per
 * frame.
 */
using System;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Video
{
    public class AlphaChannel
    {
        private const float MaxAlpha = 255.0f;
        private const float MinAlpha = 0.0f;

        private float _alpha;

        private float _invalpha;

        public AlphaChannel()
        {
        }

        public AlphaChannel(int frameRate, int crossfade)
        {
            Begin(frameRate, crossfade);
        }

        /// <summary>
        /// Fade-in progress from 0 to 100; a fade-in value of 127.5 gives 50.
        /// </summary>
        public int Percentage => (int)(_invalpha / MaxAlpha * 100);

        public int FadeIn => (int)_invalpha;

        public int FadeOut => (int)_alpha;

        public int AlphaMax => (int)MaxAlpha;

        public int AlphaMin => (int)MinAlpha;

        public float FadeIncrement { get; set; }

        public void Begin(int frameRate, int crossfade)
        {
            try
            {
                // A zero crossfade makes the step the full range, so the first Update completes
                // the fade.
                if (crossfade == 0)
                {
                    FadeIncrement = MaxAlpha;
                    _alpha = MaxAlpha;
                    _invalpha = MinAlpha;
                    _invalpha = MaxAlpha;
                   
                }
                else
                {
                    // The step spreads the fade over crossfade seconds at frameRate frames, so 2 s
                    // at 25 fps gives 255 / 50 = 5.1, finishing after 50 updates.
                    FadeIncrement = MaxAlpha / (crossfade * frameRate);
                    _alpha = MaxAlpha;
                    _invalpha = MinAlpha;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        public void Update()
        {
            try
            {
                _alpha -= FadeIncrement;
                _invalpha += FadeIncrement;

                // Both values are clamped, so calls after the fade ends leave them at 0 and 255.
                if (_alpha <= MinAlpha)
                {
                    _alpha = MinAlpha;
                }

                if (_invalpha >= MaxAlpha)
                {
                    _invalpha = MaxAlpha;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }
    }
}
