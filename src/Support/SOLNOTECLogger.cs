/*
 * Passes messages to displayMessage only between Start and Stop and drops the rest. One lock
 * guards both the flag and the call, so messages never reach displayMessage concurrently.
 */
using System;

namespace SOLNOTEC.Support
{
    // Passes each message, in order, to displayMessage while started.
    public class SOLNOTECLogger
    {
        public Action<string> displayMessage;

        private readonly object sLog = new object();
        private bool started;

        public void Start()
        {
            lock (sLog)
                started = true;
        }

        public void Stop()
        {
            lock (sLog)
                started = false;
        }

        public void Log(string message)
        {
            lock (sLog)
            {
                if (started)
                    displayMessage?.Invoke(message);
            }
        }
    }
}
