using System.Threading;

namespace com.lanritro.foundation
{
    public class fMutex
    {
        private ManualResetEvent mutex = new ManualResetEvent(false);
        public void Wait()
        {
            mutex.WaitOne();
            mutex.Reset();
        }

        public void Notify()
        {
            mutex.Set();
        }
    }
}
