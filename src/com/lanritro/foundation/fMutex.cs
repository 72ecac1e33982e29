/*
 * Provides a one-shot signal. Notify sets a flag and opens a manual-reset event; Wait blocks until
 * then, and under the same lock clears the flag and resets the event. Several Notify calls before
 * a Wait therefore release only one waiter.
 */
using System.Threading;

namespace com.lanritro.foundation
{
    public class fMutex
    {
        private ManualResetEvent mutex = new ManualResetEvent(false);
        private bool signaled;
        public void Wait()
        {
            while (true)
            {
                mutex.WaitOne();
                lock (mutex)
                {
                    if (signaled)
                    {
                        signaled = false;
                        mutex.Reset();
                        return;
                    }
                }
            }
        }

        public void Notify()
        {
            lock (mutex)
            {
                signaled = true;
                mutex.Set();
            }
        }
    }
}
