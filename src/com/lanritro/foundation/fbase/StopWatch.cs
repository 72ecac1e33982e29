/*
 * Wraps System.Diagnostics.Stopwatch with a millisecond reading; StartNewClock returns one already
 * running.
 */
using System.Diagnostics;
namespace com.lanritro.foundation.fbase
{
    /// <summary>
    /// A millisecond stopwatch.
    /// </summary>
    public class StopWatch
    {
        private readonly Stopwatch myWatch = new Stopwatch();

        public static StopWatch StartNewClock()
        {
            StopWatch clock = new StopWatch();
            clock.Begin();
            return clock;
        }

        public void Begin()
        {
            myWatch.Start();
        }

        public void End()
        {
            myWatch.Stop();
        }

        public void ResetClock()
        {
            myWatch.Reset();
        }

        /// <summary>
        /// Sums every Begin/End span since the last ResetClock, and reads live while running.
        /// </summary>
        public long ElapsedMillis
        {
            get { return myWatch.ElapsedMilliseconds; }
        }
    }
}
