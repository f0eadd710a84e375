using System;

namespace SOLNOTEC.BaseClass
{
    // Base of a platform: the delegates a driver wires and the state it reads back.
    public class SOLNOTECBaseActions : IDisposable
    {
        // Delegates
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onBegin;
        public Action onEnd;
        public Action onInvalidLogin;
        public Action<string> onError;
        public Action<SOLNOTECBaseDevice> onAdd;
        public Action<SOLNOTECBaseDevice> onUpdate;

        // State
        public bool isLinked;
        public bool isOnline;
        public bool isCentigrade;

        // Seconds between polls.
        public int pollingSeconds = 60;

        // A platform releases what it holds here; the base holds nothing.
        public virtual void Dispose()
        {
        }
    }
}
