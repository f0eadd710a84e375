using System;
using System.IO;

namespace SOLNOTEC.Support
{
    // Set while the file name exists in folder; looked at once a second from Start on.
    public class SOLNOTECFileFlag : IDisposable
    {
        // Delegates
        public Action<bool> onChanged;
        public Action<string, Exception> onException;

        private readonly string path;
        private readonly object sCheck = new object();
        private SOLNOTECTimer timer;
        private bool set;

        public SOLNOTECFileFlag(string folder, string name)
        {
            path = Path.Combine(folder, name);
        }

        public bool isSet
        {
            get { lock (sCheck) return set; }
        }

        public void Start()
        {
            timer = new SOLNOTECTimer(check, 1, true, true);
        }

        // Raises onChanged when the file came or went since the last look.
        private void check()
        {
            try
            {
                bool exists = File.Exists(path);

                lock (sCheck)
                {
                    if (exists == set)
                        return;

                    set = exists;
                }

                onChanged?.Invoke(exists);
            }
            catch (Exception ex) { onException?.Invoke("SOLNOTECFileFlag -> check - " + path, ex); }
        }

        public void Dispose()
        {
            timer?.Dispose();
        }
    }
}
