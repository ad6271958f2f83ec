/*
 * Drives periodic polling with a System.Threading.Timer that calls onTimedout on a pool thread
 * every period, and PollNow adds one poll at once. The caller reports each poll's outcome: Failed
 * brings the next tick forward, and Succeeded resets the failure count.
 */
using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Raises onTimedout every period; a failed poll is retried after a short delay instead of a
    /// whole period.
    /// </summary>
    public class SOLNOTECPolling : IDisposable
    {
        private const int cRetryMs = 5000;

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public event Action onTimedout;

        private Timer timer;
        private int periodMs;
        private int failures;

        public void Start(int seconds)
        {
            // Seconds below 1 count as 1, so 0 gives 1000 ms and 30 gives 30000 ms. A restart
            // replaces the old timer.
            periodMs = Math.Max(1, seconds) * 1000;
            timer?.Dispose();
            timer = new Timer(_ => Tick(), null, periodMs, periodMs);
        }

        /// <summary>Poll at once, on a worker thread.</summary>
        public void PollNow()
        {
            ThreadPool.QueueUserWorkItem(_ => Tick());
        }

        public void Failed()
        {
            failures++;
            onConsole?.Invoke("SOLNOTECPolling.Failed " + failures);
            // With a 60 s period, the next poll comes in 5 s and then every 60 s; a 2 s period
            // stays 2 s.
            timer?.Change(Math.Min(cRetryMs, periodMs), periodMs);
        }

        public void Succeeded()
        {
            if (failures > 0)
                onConsole?.Invoke("SOLNOTECPolling.Succeeded after " + failures + " failures");
            failures = 0;
        }

        private void Tick()
        {
            try
            {
                onTimedout?.Invoke();
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECPolling", e);
            }
        }

        public void Dispose()
        {
            timer?.Dispose();
            timer = null;
            // Cleared so that a poll already queued by PollNow finds no handler.
            onTimedout = null;
        }
    }
}
