namespace com.lanritro.foundation.fbase
{

    using System;

    /// <summary>
    /// The base version hands each object straight to the handler on the calling thread and keeps
    /// no backlog, so length and size are always zero and it never suspends.
    /// </summary>
    public class fProcessQueue
    {
        protected fQueueHandler hq;
        protected int myHighWaterMark;
        protected int myLowWaterMark;

        /// <summary>
        /// one of these per thread
        /// </summary>
        public fProcessQueue(fQueueHandler aHandler, int lowWaterMark, int highWaterMark)
        {
            this.hq = aHandler;
            myLowWaterMark = lowWaterMark;
            myHighWaterMark = highWaterMark;
        }

        /// <summary>
        /// Returns the handler on this queue
        /// </summary>
        /// <returns> The handler </returns>
        public fQueueHandler getHandler()
        {
            return hq;
        }

        /// <summary>
        /// Gets the length of the queue
        /// </summary>
        /// <returns> the length </returns>
        public virtual int length()
        {
            return 0;
        }

        /// <summary>
        /// Gets the current overall size of the queue
        /// </summary>
        /// <returns> The size </returns>
        public virtual long size()
        {
            return 0L;
        }

        /// <summary>
        /// Returns if the queue is suspended 
        /// </summary>
        /// <returns> true if its suspended </returns>
        public virtual bool isSuspended()
        {
            return false;
        }

        /// <summary>
        /// Adds an object to this queue
        /// </summary>
        /// <param name="anObject"> The object to add </param>
        public virtual void push(object anObject)
        {
            push(anObject, true);
        }

        public virtual void push(object anObject, bool notifyImmediatly)
        {
            try
            {
                // Any exception from the handler is swallowed here, so a failed object is dropped
                // without notice.
                hq.processObject(anObject, 0L, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the process queue
        /// </summary>
        public virtual void close()
        {
        }

        /// <summary>
        /// The water marks are only stored here; the threaded subclass acts on them, and -1 there
        /// turns a mark off.
        /// </summary>
        public int getHighWaterMark()
        {
            return myHighWaterMark;
        }

        public int getLowWaterMark()
        {
            return myLowWaterMark;
        }

        public void setHighWaterMark(int highMark)
        {
            myHighWaterMark = highMark;
        }

        public void setLowWaterMark(int lowMark)
        {
            myLowWaterMark = lowMark;
        }

    }

}
