/*
 * Measures the time between successive Step calls with a millisecond stopwatch and keeps a sliding
 * average over the last AverageWindow intervals. Reset clears the history and restarts the
 * stopwatch, so the first Step measures the time since construction or Reset.
 */
using System.Collections.Generic;
using System.Linq;
using Cvb;

namespace CSMultiCam
{
    public class SlidingAverageTimer
    {
        private Utilities.TIMEWATCH _timerHandle;
        private List<double> _values = new List<double>();
        private int _lastIndex = 0;

        public double LastTime { get; private set; }
        public int AverageWindow { get; private set; }
        public double AverageMs { get; private set; }
        public double AverageStepsPerSecond { get; private set; }

        public SlidingAverageTimer(ushort averageWindow)
        {
            if (averageWindow < 1)
            {
                throw new System.ArgumentException("averageWindow");
            }
            AverageWindow = averageWindow;
            Utilities.TWCreate(out _timerHandle);
            Utilities.TWSetUnit(_timerHandle, Utilities.TTWUNIT.TW_MILLISECONDS);
            Reset();
        }

        ~SlidingAverageTimer()
        {
            Utilities.TWDestroy(_timerHandle);
        }

        public void Step()
        {                        
            double timestamp;
            Utilities.TWReadStopWatch(_timerHandle, 0, out timestamp);

            double stepTime = timestamp - LastTime;
            LastTime = timestamp;

            if (_values.Count < AverageWindow)
            {
                _values.Add(stepTime);
            }
            // The list grows until full while _lastIndex advances from -1, so each new value lands
            // in the slot just added; once full, the index wraps and overwrites the oldest value.
            // With window 3 and steps of 10, 20, 30 and 40 ms, the values end as 40, 20, 30.
            _lastIndex++;
            if (_lastIndex >= AverageWindow)
            {
                _lastIndex = 0;
            }
            _values[_lastIndex] = stepTime;

            var sum = _values.Sum();
            AverageMs = sum/_values.Count;
            // Converts the average interval to a rate; for example, 30 ms gives about 33.3 steps
            // per second.
            AverageStepsPerSecond = 1.0/AverageMs*1000;
        }

        public void Reset()
        {
            _values.Clear();
            _lastIndex = -1;
            AverageMs = 0;
            AverageStepsPerSecond = 0;
            LastTime = 0;
            Utilities.TWStartStopWatch(_timerHandle, 0);
        }
    }
}
