using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    // Calls onTimedout on its own thread every period, one call at a time. Failed() doubles the
    // period up to backoffMaximum seconds, Succeeded() returns it to the cadence given to Start.
    public class SOLNOTECPolling : IDisposable
    {
        // Delegates
        public Action onTimedout;
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        public int backoffMaximum = 300;                                        // seconds
        public bool lowPriority = true;                                         // calls run at below-normal thread priority

        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private readonly object sPeriod = new object();
        private Thread thread;
        private int cadence;                                                    // seconds given to Start
        private int period;                                                     // seconds to the next call; 0 waits for PollNow
        private volatile bool stopped;

        // Calls onTimedout every seconds, the first call after one period.
        public void Start(int seconds)
        {
            onConsole?.Invoke("SOLNOTECPolling -> Start - " + seconds + " s");

            lock (sPeriod)
            {
                cadence = seconds;
                period = seconds;
                run();
            }
        }

        // Calls onTimedout at once, on the polling thread.
        public void PollNow()
        {
            onConsole?.Invoke("SOLNOTECPolling -> PollNow");

            lock (sPeriod)
                run();

            wake.Set();
        }

        public void Failed()
        {
            lock (sPeriod)
                period = Math.Max(cadence, Math.Min(period * 2, backoffMaximum));

            onConsole?.Invoke("SOLNOTECPolling -> Failed - next in " + period + " s");
        }

        public void Succeeded()
        {
            lock (sPeriod)
                period = cadence;
        }

        // Starts the polling thread once; callers hold sPeriod.
        private void run()
        {
            if (thread != null || stopped)
                return;

            thread = new Thread(loop) { IsBackground = true, Name = "SOLNOTECPolling" };
            thread.Start();
        }

        private void loop()
        {
            while (!stopped)
            {
                int wait;

                lock (sPeriod)
                    wait = period > 0 ? period * 1000 : Timeout.Infinite;

                wake.WaitOne(wait);

                if (stopped)
                    return;

                try
                {
                    Thread.CurrentThread.Priority = lowPriority ? ThreadPriority.BelowNormal : ThreadPriority.Normal;
                    onTimedout?.Invoke();
                }
                catch (Exception ex) { onException?.Invoke("SOLNOTECPolling -> onTimedout", ex); }
            }
        }

        // Stops it; a call in progress runs to its end.
        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECPolling -> Dispose");

            stopped = true;
            wake.Set();
        }
    }
}
