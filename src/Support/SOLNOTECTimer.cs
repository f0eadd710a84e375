using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    // Calls back after seconds: once, or every seconds with repeat; at once first with immediately.
    public class SOLNOTECTimer : IDisposable
    {
        private readonly Timer timer;

        public SOLNOTECTimer(Action callback, double seconds, bool repeat, bool immediately)
        {
            int period = (int)(seconds * 1000);

            timer = new Timer(state => callback(), null, immediately ? 0 : period, repeat ? period : Timeout.Infinite);
        }

        // Cancels the calls still to come.
        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
