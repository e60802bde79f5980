using System;
using System.Timers;

namespace ZenroTix.Helpers.Extensions
{
    /// <summary>
    /// A timer that knows how long it has left to run.
    /// </summary>
    public class TimerPlus : Timer
    {
        private DateTime _startedAt;
        private DateTime? _stoppedAt;

        /// <summary>
        /// Milliseconds until the timer elapses; when stopped, what was left at the stop.
        /// </summary>
        public double TimeLeft => Math.Max(0, Interval - ((_stoppedAt ?? DateTime.Now) - _startedAt).TotalMilliseconds);

        public new void Start()
        {
            _startedAt = DateTime.Now;
            _stoppedAt = null;
            base.Start();
        }

        public new void Stop()
        {
            _stoppedAt = DateTime.Now;
            base.Stop();
        }
    }
}
