using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Calls its handler after the given seconds: once, or again every period when repeating.
    /// </summary>
    public class SOLNOTECTimer : IDisposable
    {
        public delegate void onElapsed();

        private readonly Timer timer;

        /// <param name="handler">called when the time is up</param>
        /// <param name="seconds">delay, and period when repeating</param>
        /// <param name="repeat">keep firing every period</param>
        /// <param name="now">fire at once instead of after the first delay</param>
        public SOLNOTECTimer(onElapsed handler, double seconds, bool repeat, bool now)
        {
            long ms = (long)(Math.Max(0, seconds) * 1000);
            timer = new Timer(_ => handler(), null, now ? 0 : ms, repeat ? Math.Max(1, ms) : Timeout.Infinite);
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
