/*
 * Measures how often it is called per second and derives a per-frame sleep that steers that rate
 * toward a target frames-per-second. The target is 25 unless the constructor is given another.
 */
using System;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Video
{
    public class CalculateFrameRate
    {
        private int _currentFrameRate;
        private int _intervalCounter;
        private int _lastTick;
        private int _sleepInMilliseconds;
        private readonly int _maxInterval = 25;
        private readonly int _targetFps = 25;


        public CalculateFrameRate()
        {
        }
        public CalculateFrameRate(int fps)
        {
            _targetFps = fps;
        }

        public int FrameRate { get; set; }

        /// <summary>
        /// Counts calls until at least 1000 ms have passed since the last rollover, then publishes
        /// the count as FrameRate and restarts. The value therefore lags by up to a second and
        /// reads 0 on the very first call.
        /// </summary>
        public int Calculate()
        {
            try
            {
                if ((Environment.TickCount - _lastTick) >= 1000)
                {
                    FrameRate = _currentFrameRate;
                    _currentFrameRate = 0;
                    _lastTick = Environment.TickCount;
                }

                _currentFrameRate++;

                return FrameRate;

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return 25;
            }

        }

        /// <summary>
        /// Adjusts only on every 26th call, because the counter must exceed 25 first, then moves
        /// the delay by 1 ms: down when below target, up when above, clamped to 0 through 100. The
        /// delay starts at 0, and errors fall back to 40 ms.
        /// </summary>
        public int Sleep()
        {

            try
            {
                FrameRate = Calculate();

                _intervalCounter++;
                if (_intervalCounter <= _maxInterval) return _sleepInMilliseconds;

                _intervalCounter = 0;

                if (FrameRate < _targetFps)
                {

                    _sleepInMilliseconds--;

                    if (_sleepInMilliseconds < 0)
                    {
                        _sleepInMilliseconds = 0;
                    }
                }
                else if (FrameRate > _targetFps)
                {
                    _sleepInMilliseconds++;
                    if (_sleepInMilliseconds > 100)
                    {
                        _sleepInMilliseconds = 100;
                    }
                }


                return _sleepInMilliseconds;

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return 40;
            }
        }
    }
}
