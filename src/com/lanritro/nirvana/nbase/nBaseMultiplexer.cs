/*
 * Base for handing channel events out to subscribers. Subclasses add, delete and purge
 * subscribers. Each SubscriberInfo holds a queue of pending consume events, and its
 * ThreadPoolCallback drains that queue into the listener. reQueue reports whether the task still
 * has work, and purgeListeners decides requestPurge.
 */
using System;
using System.Collections;

using com.lanritro.nirvana.client;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.collections;
namespace com.lanritro.nirvana.nbase
{
	public abstract class nBaseMultiplexer
	{
		protected int purgeListeners;

		public class SubscriberInfo : fTask
		{
			public virtual void  ThreadPoolCallback(System.Object threadContext)
			{
				nConsumeEvent evt = null;
				while (this.myQueue.size() != 0)
				{
					/* lock */
					{
						// Each event is popped under the queue lock, and the listener is called
						// outside it. A closed subscriber skips delivery, and a listener exception
						// is logged while the loop moves on.
						lock (myQueue)
						{
							evt = (nConsumeEvent) this.myQueue.pop();
						}
					}
					try
					{
						if (evt != null && !this.isClosed)
						{
							this.myListener.go((client.nConsumeEvent) evt);
						}
					}
					catch (System.Exception e)
					{
						fLogger.println("Exception : " + e.Message + " " + e.GetType());
					}
				}
			}


			public Queue<object> myQueue = new Queue<object>(100);
			public string myFilter;
			public bool isClosed;
			public nEventListener myListener;
			public long myStartEid;
			public bool Queued;

			/// <summary>
			/// Returns false once the subscriber is closed. Otherwise it sets Queued to whether
			/// events remain, checked under the queue lock.
			/// </summary>
			public virtual bool reQueue()
			{
                /* lock */
                lock (myQueue)
                {
                    if (isClosed)
                    {
                        return false;
                    }
                    Queued = !(myQueue.size() == 0);
                    return Queued;
                }
			}
		}
		public nBaseMultiplexer()
		{
		}
		public abstract void  addSubscriber(nEventListener list, System.String filter, long startEid);

		public abstract bool deleteSubscriber(nEventListener list);

		public abstract void  rebuildArray();

		public abstract void  purge(long startEID, long endEID, System.String filter);

		public virtual bool requestPurge()
		{
			// True while at least one purge listener is counted.
			return purgeListeners > 0;
		}
	}
}
