/*
 * Runs events through a callback on a thread-pool worker while throttling the producer. pushEvent
 * enqueues under a lock on myQueue and schedules one drain only when none is pending. The drain
 * runs the callback outside the lock and stops once reQueue finds the queue empty, which clears
 * queued so the next push schedules again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase.events;
namespace com.lanritro.nirvana.nbase
{


	/// <summary> The clients implementation of a data group event pump</summary>
	public class nDataGroupEventPump:fTask
	{
		/// <summary>
		/// Shared by every pump: pushEvent blocks once more than 20 events wait, and the drain
		/// wakes it when fewer than 10 remain.
		/// </summary>
		public static int sMaxQueueSize = 20;
		
		private Queue<nEvent> myQueue;
		private bool queued;
		private nDataGroupCallback myCallback;
		private bool blocked;
		private bool paused;
		
		/// <summary> Constructor</summary>
		/// <param name="callback">
		/// </param>
		public nDataGroupEventPump(nDataGroupCallback callback)
		{
			myQueue = new Queue<nEvent>();
			queued = false;
			myCallback = callback;
			blocked = false;
			paused = false;
		}
        public int size()
        {
            return myQueue.Count;
        }
        public void pushEvent(nEvent evt)
        {
            lock (myQueue)
            {
                myQueue.Enqueue(evt);
                if (!queued && !paused)
                {
                    queued = true;
                    ThreadPool.QueueUserWorkItem(ThreadPoolCallback, null);
                }
                while (myQueue.Count > sMaxQueueSize)
                {
                    blocked = true;
                    try
                    {
                        // Wait releases the lock so the drain can dequeue; the one-second timeout
                        // rechecks the count even without a pulse.
                        Monitor.Wait(myQueue, 1000);
                    }
                    catch (Exception)
                    {
                    }
                }
                blocked = false;
            }
        }

		//see MSDN Threadpool
		public void ThreadPoolCallback(Object threadContext)
		{
		    while (reQueue()){
			nEvent evt = null;
                lock (myQueue)
                {
                    evt = myQueue.Dequeue();
                }
				if (evt != null)
				{
				    myCallback.execute(evt);
				}
				if ((myQueue.Count < sMaxQueueSize/2) && blocked)
				{
					lock (myQueue)
					{
						Monitor.Pulse(myQueue);
					}
				}
			}
		}
		
        public bool reQueue()
		{
            lock (myQueue)
            {
                // Clearing queued under the same lock pushEvent takes means any event enqueued
                // after this check sees queued false and schedules a new drain.
                queued = myQueue.Count != 0;
                return queued;
            }
		}
		
        public void resume()
		{
		    lock (myQueue)
            {
                paused = false;
                if ((!queued) && myQueue.Count != 0)
                {
                    queued = true;
                    ThreadPool.QueueUserWorkItem(ThreadPoolCallback, null);
                }
			}
		}
        /// <summary>
        /// Only stops new drains from being scheduled; a drain already running continues until the
        /// queue is empty, and resume schedules one if events are waiting.
        /// </summary>
        public void pause()
		{
            lock (myQueue)
            {
                paused = true;
			}
		}
		public bool isPaused()
		{
			return paused;
		}
	}
}
