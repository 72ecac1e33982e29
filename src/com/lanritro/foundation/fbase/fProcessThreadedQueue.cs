namespace com.lanritro.foundation.fbase
{

    using System;
    using System.Threading;
    using com.lanritro.foundation.collections;


    /// <summary>
    /// Buffers objects in a queue and feeds them to the handler from one background thread, unless
    /// the handler is a connection write handler with direct writes enabled, in which case push
    /// calls the handler at once.
    /// </summary>
    public class fProcessThreadedQueue : fProcessQueue
    {
        private bool isOpen = true;
        private class fPump
        {
            private readonly fProcessThreadedQueue queue;

            public fPump(fProcessThreadedQueue q)
            {
                queue = q;
            }

            public void run()
            {
                queue.run();
            }
        }

        public static bool writeDirect = true;

        private readonly fQueueHandler myHandler;

        private object myMutex;
        private readonly fPump myPump;

        private readonly fQueue<object> myQueue;
        private bool hasNotified = false;
        private bool suspended = false;

        private bool myWriteDirect;

        /// <summary>
        /// one of these per thread
        /// </summary>
        public fProcessThreadedQueue(fQueueHandler aHandler, fQueue<object> aQueue, int lowWaterMark, int highWaterMark) : this(aHandler, aQueue, lowWaterMark, highWaterMark, "fProcessThreadedQueue")
        {
        }

        /// <summary>
        /// one of these per thread
        /// </summary>
        public fProcessThreadedQueue(fQueueHandler aHandler, fQueue<object> aQueue, int lowWaterMark, int highWaterMark, string name) : base(aHandler, lowWaterMark, highWaterMark)
        {
            this.myQueue = aQueue;
            this.myPump = new fPump(this);

            this.myMutex = new object();
            myHandler = aHandler;

            hasNotified = false;

            if (aHandler is com.lanritro.foundation.io.fConnectionWriteHandler)
            {
                this.myWriteDirect = ((com.lanritro.foundation.io.fConnectionWriteHandler) aHandler).directWriteEnabled();
            }
            else
            {
                myWriteDirect = false;
            }


            // No pump thread is started in direct-write mode, so the queue stays empty and run()
            // is never called there.
            if (!myWriteDirect)
            {
                ThreadStart tr = myPump.run;
                // It is a background thread, so it does not keep the process alive on shutdown.
                Thread thread = new Thread(tr);
                thread.IsBackground = true;
                thread.Start();
                thread.Name = "fProcessThreadedQueue : " + name;
            }
        }

        /// <summary>
        /// Returns the handler on this queue
        /// </summary>
        /// <returns> The handler </returns>
        public new fQueueHandler getHandler()
        {
            return myHandler;
        }

        /// <summary>
        /// Gets the length of the queue
        /// </summary>
        /// <returns> the length </returns>
        public override int length()
        {
            return myQueue.size();
        }

        /// <summary>
        /// Gets the current overall size of the queue
        /// </summary>
        /// <returns> The size </returns>
        public override long size()
        {
            return myQueue.size();
        }

        /// <summary>
        /// Returns if the queue is suspended 
        /// </summary>
        /// <returns> true if its suspended </returns>
        public override bool isSuspended()
        {
            return suspended;
        }

        /// <summary>
        /// Adds an object to this queue
        /// </summary>
        /// <param name="anObject"> The object to add </param>
        public override void push(object anObject)
        {
            push(anObject, true);
        }

        public override void push(object anObject, bool immediateNotify)
        {
            // Suspends once the backlog reaches the high water mark; the suspended flag makes sure
            // reachedHWM is raised only once until the low mark clears it.
            if (myQueue.size() >= myHighWaterMark && myHighWaterMark != -1 && !suspended)
            {
                suspended = true;
                myHandler.reachedHWM();
            }

            if (myWriteDirect)
            {
                sendEvent(anObject);
            }
            else
            {
                {
                    lock (myMutex)
                    {
                        myQueue.put(anObject);
                        // hasNotified stops a pulse being sent for every push while the pump is
                        // already awake; the pump resets it before it waits again.
                        if (!hasNotified && immediateNotify)
                        {
                            hasNotified = true;
                            Monitor.Pulse(myMutex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the process queue
        /// </summary>
        public override void close()
        {
            // The pump sees isOpen go false within about 100 ms even without a pulse, because its
            // wait has a timeout.
            isOpen = false;
            lock (myMutex)
            {
                Monitor.PulseAll(myMutex);

            }
        }

        protected void sendEvent(object obj)
        {
            try
            {
                myHandler.processObject(obj, 1L, true);
            }
            catch (Exception e)
            {
                fLogger.log.report(fEvent.ERROR, e);
            }
        }

        public void run()
        {
            object tmp;
            int queueLength;
            while (isOpen)
            {
                //Wait until we have something to do
                {

                    //Do we have anything to do yet
                    {
                        lock (myMutex)
                        {
                            // The timed wait means a push without notify is still picked up within
                            // about 100 ms.
                            while (length() == 0 && isOpen)
                            {
                                hasNotified = false;
                                try
                                {
                                    Monitor.Wait(myMutex, 100);
                                }
                                catch (Exception e)
                                {
                                    fLogger.println(fEvent.WARNING, e);
                                }

                            }
                        }

                    }
                }
                //Ok... We have work to do
                while (length() != 0 && isOpen)
                {
                    try
                    {
                        {
                            //Top of stack gets popped when pushed to another thread
                            {
                                lock (myMutex)
                                {

                                    // Peeks without removing, so the item stays counted in the
                                    // length while the handler runs outside the lock.
                                    tmp = myQueue.top();
                                    queueLength = length();
                                }

                            }

                            // Handler exceptions are logged and the item is popped anyway, so a
                            // failing item is not retried.
                            myHandler.processObject(tmp, queueLength, true);
                        }

                    }
                    catch (Exception e)
                    {
                        fLogger.println(fEvent.WARNING, e);
                    }
                    //Remove it from the queue
                    {
                        lock (myMutex)
                        {
                            pop();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Assumes only the pump thread removes items, so the head of the queue is still the item
        /// that was just processed.
        /// </summary>
        private void pop()
        {
            //Is this a new L/HWM change?
            if (suspended && myQueue.size() - 1 <= myLowWaterMark && myLowWaterMark != -1 && suspended)
            {
                //Remove suspension
                suspended = false;
                // Resuming happens only once the backlog falls to the low mark or below, so
                // between the two marks the queue stays suspended.
                myHandler.reachedLWM();
            }
            // No events should be removed by listeners therefore the queue can
            // only contain the event we have peaked.
            myQueue.pop();
        }
    }

}
