namespace com.lanritro.nirvana.nbase
{
	using System;
	using System.Collections.Generic;

	using fPrioritized = com.lanritro.foundation.fbase.fPrioritized;
	using fLogger = com.lanritro.foundation.fbase.fLogger;
	using fTask = com.lanritro.foundation.fbase.fTask;
	using com.lanritro.foundation.collections;
	using fPriorityQueueFactory = com.lanritro.foundation.collections.multiq.fPriorityQueueFactory;
	using fSubject = com.lanritro.foundation.security.fSubject;
	using nChannelAlreadySubscribedException = com.lanritro.nirvana.client.nChannelAlreadySubscribedException;
	using nChannelConnectionListener = com.lanritro.nirvana.client.nChannelConnectionListener;
	using nChannelImpl = com.lanritro.nirvana.client.nChannelImpl;
	using nChannelWatcher = com.lanritro.nirvana.client.nChannelWatcher;
	using nEventListener = com.lanritro.nirvana.client.nEventListener;
	using nIllegalStateException = com.lanritro.nirvana.client.nIllegalStateException;
	using nRegisteredEventListener = com.lanritro.nirvana.client.nRegisteredEventListener;
	using nRegisteredEventUpdateListener = com.lanritro.nirvana.client.nRegisteredEventUpdateListener;
	using nUnackedEventsManager = com.lanritro.nirvana.client.nUnackedEventsManager;
	using nConnectionUpdate = com.lanritro.nirvana.nbase.events.nConnectionUpdate;
	using nPurge = com.lanritro.nirvana.nbase.events.nPurge;

	/// <summary>
	/// This class is used as the guts of the data owned by a fChannelImpl
	/// </summary>
	public class nClientChannelList
	{
		/// <summary>
		/// Channel the listeners are reconnected through; subscriber callbacks use mySubChannelImpl
		/// instead, which startSubscribers resets to this value.
		/// </summary>
		private nChannelQueue myBaseImpl;

		/// <summary>
		/// Priority queue shared by the pool task and the producers; every read and write of it
		/// takes its own lock, which also guards addTask and the requeue decision.
		/// </summary>
		private fQueue<fPrioritized> myEventQueue;
		private nChannelAttributes ca;
		private nEventListener channelSub;
		/// <summary>
		/// True when the channel mode is 101 (CHAN_MODE_QUEUE); queue channels never record
		/// myLastEID after a callback.
		/// </summary>
		private bool isQueue;

		/// <summary>
		/// Producers drop nConsumeEvent and nPurge items while this is false, so events that arrive
		/// before startSubscribers or after deleteSub never reach the queue.
		/// </summary>
		public bool isSubscribed = false;
		/// <summary>
		/// List of connection listeners
		/// </summary>
		protected List<nChannelConnectionListener> myConListeners;

		/// <summary>
		/// Name of the subscriber <br />
		/// This is only set when addSub is called with the addSub(nEventListener nel, boolean autoAck, String name, nChannelQueue channel) method <br />
		/// This means the channel has been subscribed to with a named subscriber
		/// </summary>
		private String myName;

		/// <summary>
		/// Channel impl of the subscriber <br />
		/// This is effectively the same ass myBaseImpl until a subscriber is connected <br />
		/// When a subscriber is connected this is set to the channel object the subscriber is connected to
		/// </summary>
		private nChannelQueue mySubChannelImpl;

		/// <summary>
		/// Task that will handle the payload callbacks to subscribers, and the connection state callbacks to the listeners
		/// </summary>
		private nPushTask myTask;
		/// <summary>
		/// When false no pool task is ever scheduled; addToQueue only pulses waiters on
		/// myEventQueue, and clearAsyncQueue returns at once.
		/// </summary>
		public static bool sUseThreadPool = true;
		/// <summary>
		/// True when no pool task is scheduled or running; it is cleared when a task is queued and
		/// set again by reQueue once the queue is found empty, so at most one task drains this list
		/// at a time.
		/// </summary>
		private bool addTask = true;
		/// <summary>
		/// Only created for event-update-engine channels with exactly one publish key; otherwise it
		/// stays null and events are passed on unmerged.
		/// </summary>
		private nRegisteredEventManager myRegisteredEventMgr;
		/// <summary>
		/// nUnackedEventsManager or null
		/// Guaranteed to be null if the currently connected realm does not support individual ack (BY_ID_PROGRESS_CHECKPOINT)
		/// </summary>
		private nUnackedEventsManager unackedEventsManager;
		public nClientChannelList(nChannelQueue impl)
		{
			myBaseImpl = impl;
			// Items are popped in priority order, so a Notifier (priority 4) or a purge can
			// overtake consume events of lower priority.
			myEventQueue = fPriorityQueueFactory.createPriorityQueue();
			myConListeners = null;
			myTask = null;
		}

		public nChannelQueue getBaseStore()
		{
			return myBaseImpl;
		}

		public bool hasSubscribers()
		{
			return (channelSub != null); 
		}

		public bool hasListeners()
		{
			return (myConListeners == null) ? false : (myConListeners.Count != 0);   
		}

		public void setAttributes(nChannelAttributes cattr)
		{
			ca = cattr;
			// 101 is nConstants.CHAN_MODE_QUEUE.
			isQueue = (ca.getChannelMode() == 101);
			if (ca.isEventUpdateEngine() && ca.getPublishKeys() != null && ca.getPublishKeys().Length == 1)
			{
				this.myRegisteredEventMgr = new nRegisteredEventManager(ca.getPublishKeys()[0].getName());
			}
		}

		public nChannelAttributes getAttributes()
		{
			return ca;
		}

		public string getName()
		{
			return ca.getName();
		}

		public int getQueueSize()
		{
			return myEventQueue.size();
		}

		/// <summary>
		/// Clean out any pending async events. <br />
		/// Called prior to a reconnect
		/// </summary>
		public void reconnect()
		{
			// The queue lock is held for the whole reset, so no producer can add items between the
			// purge and the reconnect calls.
			lock (myEventQueue)
			{
				while (myEventQueue.size() != 0)
				{
					fPrioritized pr = myEventQueue.pop();
					// A thread blocked in clearAsyncQueue waits on this Notifier; dropping it
					// without a pulse would leave that thread waiting forever.
					if (pr is Notifier)
					{
						lock (pr)
						{
							System.Threading.Monitor.Pulse(pr);
						}
					}
				}

				// A reconnect failure is only logged, so the caller still finishes its own
				// reconnect.
				try
				{
					if (mySubChannelImpl != null && hasSubscribers())
					{
						mySubChannelImpl.reconnectSub();
					}

					if (hasListeners())
					{
						myBaseImpl.reconnectListeners();
					}
				}
				catch (Exception e)
				{
					fLogger.log.report(fLogger.sFailure, e);
				}                
			}
		}

		/// <summary>
		/// Check whether a listener is in the list
		/// </summary>
		/// <param name="listener"> listener to look for </param>
		public bool containsListener(nChannelConnectionListener listener)
		{
			if (myConListeners == null)
			{
				return false;
			}
			return myConListeners.Contains(listener);
		}

		/// <summary>
		/// Add a listener to the list
		/// </summary>
		/// <param name="listener"> listener to add </param>
		public void addConnectionListener(nChannelConnectionListener listener)
		{
			if (myConListeners == null)
			{
				myConListeners = new List<nChannelConnectionListener>();
			}
			myConListeners.Add(listener);
		}

		/// <summary>
		/// Remove a listener to the list
		/// </summary>
		/// <param name="listener"> listener to remove </param>
		public void delConnectionListener(nChannelConnectionListener listener)
		{
			if (myConListeners == null)
			{
				return;
			}
			myConListeners.Remove(listener);
		}

		public void delAllConnectionListener()
		{
			if (myConListeners == null)
			{
				return;
			}
			myConListeners.Clear();
		}

		/// <summary>
		/// Retrieve the name of the named subscriber entity <br />
		/// <b>Returns</b> null if the channel is not connected using a named subscriber
		/// </summary>
		public string getSubscribeName()
		{
			return myName;
		}

		/// <summary>
		/// Empty out the async queue
		/// </summary>
		public void clearAsyncQueue()
		{
			// Without the thread pool nothing would ever pop the Notifier, so the wait is skipped.
			if (sUseThreadPool)
			{
				Notifier pr = new Notifier();
				// The Notifier lock is taken before queuing, so the pool thread cannot pulse
				// before this thread is waiting; Wait releases the lock until the pulse.
				lock (pr)
				{
					addToQueue(pr);
					// Returns once every item queued ahead of the Notifier with equal or higher
					// priority has been handled, or when reconnect, deleteSub or startSubscribers
					// drops the queue.
					System.Threading.Monitor.Wait(pr);
				}
			}
		}

		/// <summary>
		/// Queue a new event to the async handler
		/// </summary>
		public void push(nConnectionUpdate evt)
		{
			// Updates are dropped until a listener list exists; callbackListeners relies on this
			// and reads myConListeners without a null check.
			if (myConListeners == null)
			{
				return;
			}
			addToQueue(evt);
		}

		protected void addToQueue(fPrioritized obj)
		{
			lock (myEventQueue)
			{
				myEventQueue.put(obj);
				// Schedules a pool task only when none is active; a running task picks up new
				// items through its loop or through reQueue.
				if (sUseThreadPool && addTask)
				{
					addTask = false;
					if (myTask == null)
					{
						myTask = new nPushTask(this);
					}
					System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(myTask.ThreadPoolCallback), myTask);
				}
				else if (myEventQueue.size() == 1)
				{
					System.Threading.Monitor.PulseAll(myEventQueue);
				}
			}
		}

		/// <summary>
		/// Emits a connection update to all registered nChannelConnectionListeners.
		/// </summary>
		/// <param name="evt"> The connection update </param>
		public void callbackListeners(nConnectionUpdate evt)
		{
			if (myConListeners.Count != 0)
			{
				// Principals are only built for state 0 (new connection); any other state is
				// handled as a disconnect, so the empty array is never passed on.
				String[] principals = new String[0];
				if (evt.getState() == 0)
				{
					fSubject s = evt.getSubject();
					principals = new String[s.getPrincipals().Count];
					for (int i = 0; i < principals.Length; i++)
					{
						principals[i] = s.getPrincipals()[i].ToString();
					}
				}

				for (int i = 0; i < myConListeners.Count; i++)
				{
					nChannelConnectionListener listener = myConListeners[i];
					if (evt.getState() == 0)
					{
						listener.newConnection(evt.getConnectionId(), principals, evt.getSelector(), evt.getProtocol(), evt.getName());
					}
					else
					{
						listener.delConnection(evt.getConnectionId());
					}
				}
			}
		}

		/// <summary>
		/// Marker item for clearAsyncQueue; handling it only pulses the thread waiting on it.
		/// </summary>
		public class Notifier : fPrioritized
		{
			public int getPriority()
			{
				return 4;
			}
		}

		public class WrappedConsumeEvent : fPrioritized
		{
			public readonly client.nConsumeEvent e;

			public WrappedConsumeEvent(client.nConsumeEvent evt)
			{
				e = evt;
			}

			public int getPriority()
			{
				return e.getAttributes().getPriority();
			}
		}

		/// <summary>
		/// Same shape as WrappedConsumeEvent but does not implement fPrioritized, so addToQueue
		/// cannot take it directly.
		/// </summary>
		public class nEventSignaturePair
		{
			public client.nConsumeEvent evt;
			public byte[] signature;

			public int getPriority()
			{
				return evt.getAttributes().getPriority();
			}
		}

		/// <summary>
		/// Queue a new event to the async handler
		/// </summary>
		public void push(nPurge evt)
		{
			if (!isSubscribed)
			{
				return;
			}
			addToQueue(evt);
		}

		/// <summary>
		/// Queue a new event to the async handler
		/// </summary>
		public void push(client.nConsumeEvent evt)
		{
			if (!isSubscribed)
			{
				return;
			}
			// The event carries the subscriber's channel and named-subscriber id so that a later
			// ack reaches the right subscription.
			evt.myChannel = mySubChannelImpl;
			evt.myId = mySubChannelImpl.myNamedSubId;
			// The item is queued before the size check, so the check sees the count that includes
			// this event.
			addToQueue(new WrappedConsumeEvent(evt));
			lock (this)
			{
				// Exact equality fires stopFlow once, as the queue reaches the high mark (default
				// 3000); a queue that grows past it without passing through that value does not
				// trigger again.
				if (myEventQueue.size() == nConstants.getSubHighWater())
				{
					mySubChannelImpl.stopFlow();
				}
			}
		}

		/// <summary>
		/// This method allows one to set the nUnackedEventsManager or indicate it is not available
		/// </summary>
		/// <param name="eventsManager"></param>
		public void setUnackedEventsManager(nUnackedEventsManager eventsManager)
		{
			this.unackedEventsManager = eventsManager;
		}

		public bool useIndividualAck()
		{
			return this.unackedEventsManager != null;
		}

		private void pushPurgeCallback(nPurge evt)
		{
			try
			{
				// Multiplexers receive purges only when they ask for them through requestPurge;
				// other listener types ignore purges.
				if (channelSub is nBaseMultiplexer && ((nBaseMultiplexer) channelSub).requestPurge())
				{
					((nBaseMultiplexer) channelSub).purge(evt.getStartEID(), evt.getEndEID(), evt.getSelector());
				}
				else if (channelSub is nChannelWatcher)
				{
					((nChannelWatcher) channelSub).purge(evt.getStartEID(), evt.getEndEID(), evt.getSelector());
				}
			}
			catch (Exception e)
			{
				fLogger.println(fLogger.sFatal, e);
				nIllegalStateException ise = new nIllegalStateException("Got exception from nChannelWatcher purge callback on " + myName + " " + e.GetType() + " Ex Message : " + e.Message);
				List<com.lanritro.nirvana.client.nAsyncExceptionListener> errs = ((nChannelImpl) mySubChannelImpl).mySession.myAsyncListeners;
				if (errs != null && errs.Count > 0)
				{
					foreach (com.lanritro.nirvana.client.nAsyncExceptionListener res in errs)
					{
						res.handleException(ise);
					}
				}
				// The exception is rethrown even after async listeners have handled it, so it goes
				// up to the pool task's loop.
				throw ise;
			}
		}

		private void pushCallback(client.nConsumeEvent evt, byte[] signature)
		{
			try
			{
				client.nConsumeEvent updatedEvent = null;
				// Merging is skipped for update listeners, which get the raw event as it arrived.
				if (this.myRegisteredEventMgr != null && !(channelSub is nRegisteredEventUpdateListener))
				{
					updatedEvent = this.myRegisteredEventMgr.update(evt);
				}
				if (myName != null)
				{
					evt.myChannel = mySubChannelImpl;
				}

				// Events that carry a signature are not delivered to the listener; only the
				// auto-ack below applies to them.
				if (signature == null)
				{
					try
					{
						if (channelSub is nRegisteredEventListener)
						{
							nRegisteredEventListener newI = (nRegisteredEventListener) channelSub;
							{
								// Registered listeners get the merged event through go and the raw
								// delta through update.
								if (updatedEvent != null)
								{
									newI.go(updatedEvent);
									newI.update(evt);
								}
								else
								{
									newI.go(evt);
								}
							}
						}
						else
						{
							if (channelSub is nRegisteredEventUpdateListener)
							{
								((nRegisteredEventUpdateListener) channelSub).go(evt);
							}
							else
							{
								// The merged event replaces the raw one only under the old merge
								// setting; by default plain listeners get the delta.
								if (updatedEvent != null && nConstants.isOldMergeBehaviour())
								{
									evt = updatedEvent;
								}
								// Tracked before delivery, so an ack made inside go already finds
								// the event registered.
								if (unackedEventsManager != null)
								{
									unackedEventsManager.receivedEvent(evt);
								}
								channelSub.go(evt);
							}
						}
					}
					catch (Exception e)
					{
						// Listener exceptions are only logged here, so one failing callback does
						// not stop the delivery of later events.
						fLogger.log.report(fLogger.sLog, e);
					}
				}
			}
			catch (Exception e)
			{
				nIllegalStateException ise = new nIllegalStateException("Got exception from event listener callback on " + myName + " " + e.GetType() + " Ex Message : " + e.Message, e);
				fLogger.log.report(fLogger.sFatal, e);
				List<com.lanritro.nirvana.client.nAsyncExceptionListener> errs = ((nChannelImpl) mySubChannelImpl).mySession.myAsyncListeners;
				if (errs != null && errs.Count > 0)
				{
					foreach (com.lanritro.nirvana.client.nAsyncExceptionListener res in errs)
					{
						res.handleException(ise);
					}
				}
				else
				{
					// The exception is thrown only when no async exception listener is registered
					// to take it.
					throw ise;
				}
			}
			// Do an explicit ack for automatic ack here if users has called autoAck
			try
			{
				// Auto-ack runs after the callback, even when the callback failed; any failure of
				// the ack itself is ignored.
				if (mySubChannelImpl.myAutoAck)
				{
					evt.ack();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Delete a subscriber from this class / channel
		/// </summary>
		/// <param name="nel"> subscriber to delete </param>
		public void deleteSub(nEventListener nel)
		{
			lock (this)
			{
				// Cleared first so that producers stop queuing before the queue is emptied.
				isSubscribed = false;
				lock (myEventQueue)
				{
					while (myEventQueue.size() != 0)
					{
						fPrioritized pr = myEventQueue.pop();
						if (pr is Notifier)
						{
							lock (pr)
							{
								System.Threading.Monitor.Pulse(pr);
							}
						}
					}
				}
				channelSub = null;
				myName = null;
				if (mySubChannelImpl != null)
				{
					mySubChannelImpl.myAutoAck = false;
				}
				mySubChannelImpl = null;
			}
		}

		/// <summary>
		/// Add a new subscriber to this channel <br />
		/// Used by the various addSub methods in fChannelImpl
		/// </summary>
		/// <param name="nel"> subscriber to add </param>
		public void addSub(nEventListener nel, bool autoAck, string name, nChannelQueue channel)
		{
			// Can throw nChannelAlreadySubscribedException, in which case the auto-ack flag and
			// name are left unchanged.
			addSub(nel, channel);
			mySubChannelImpl.myAutoAck = autoAck;
			myName = name;
		}

		/// <summary>
		/// Add a new subscriber to this channel <br />
		/// Used by Named Subscribers and addSub methods in fChannelImpl
		/// </summary>
		/// <param name="nel"> subscriber to add </param>
		public void addSub(nEventListener nel, nChannelQueue channel)
		{
			if (channelSub != null)
			{
				throw new nChannelAlreadySubscribedException();
			}
			channelSub = nel;
			mySubChannelImpl = channel;
			// Starts false on every subscribe; only the named-subscriber overload turns it on
			// afterwards.
			mySubChannelImpl.myAutoAck = false;
		}

		/// <summary>
		/// Mark this object as aubscribed
		/// </summary>
		public void startSubscribers()
		{
			lock (myEventQueue)
			{
				while (myEventQueue.size() != 0)
				{
					fPrioritized pr = myEventQueue.pop();
					if (pr is Notifier)
					{
						lock (pr)
						{
							System.Threading.Monitor.Pulse(pr);
						}
					}
				}
			}
			isSubscribed = true;
			// This replaces the channel given to addSub, so it must be called before a named
			// subscriber's addSub sets its own channel.
			mySubChannelImpl = myBaseImpl;
		}

		/// <summary>
		/// Retrieve the subscriber for this object
		/// </summary>
		/// <returns> the subscriber </returns>
		public nEventListener getSubscriber()
		{
			return channelSub;
		}

		/// <summary>
		/// Task that pushes events from the queues to the async handlers
		/// </summary>  
		public class nPushTask : fTask
		{
			private readonly nClientChannelList myChannel;
			private bool isClosed = false;

			public nPushTask(nClientChannelList channel)
			{
				myChannel = channel;
			}

			public bool reQueue()
			{
				// An empty queue marks the task as finished, so the next addToQueue schedules a
				// fresh task.
				myChannel.addTask = (myChannel.myEventQueue.size() == 0);
				// Another pass is queued only if items remain and a subscriber or listener can
				// still take them.
				return (!myChannel.addTask && (myChannel.isSubscribed || (myChannel.myConListeners != null && myChannel.myConListeners.Count != 0))) ? true : false;
			}

			public void ThreadPoolCallback(object threadContext)
			{
				object pr = null;
				bool running = true;
				while (running && !isClosed)
				{
					lock (myChannel.myEventQueue)
					{
						if (myChannel.myEventQueue.size() != 0)
						{
							pr = myChannel.myEventQueue.pop();
						}
						else
						{
							running = false;
						}
					}
					// Callbacks run outside the queue lock, so producers are not blocked while a
					// listener runs.
					if (pr != null)
					{
						try
						{
							handleEvent(pr);
						}
						catch (Exception e)
						{
							fLogger.log.report(fLogger.sLog, e);
						}
						pr = null;
					}
					else
					{
						running = false;
					}
				}
				// The requeue decision is taken under the queue lock so that it cannot race with
				// addToQueue setting or testing addTask.
				lock (myChannel.myEventQueue)
				{
					if ((!isClosed) && reQueue())
					{
						System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ThreadPoolCallback), this);
					}
				}
			}

			/// <summary>
			/// Handle any pushing of events to the async handlers
			/// </summary>
			public void handleEvent(object evt)
			{
				if (evt is nConnectionUpdate)
				{
					myChannel.callbackListeners((nConnectionUpdate) evt);
					return;
				}
				client.nConsumeEvent customEvt = null;
				byte[] signature = null;
				if (evt is WrappedConsumeEvent)
				{
					customEvt = ((WrappedConsumeEvent) evt).e;
				}
				else if (evt is nEventSignaturePair)
				{
					nEventSignaturePair eventSigPair = (nEventSignaturePair)evt;
					customEvt = eventSigPair.evt;
					signature = eventSigPair.signature;
				}
				else if (evt is nPurge)
				{
					// Exceptions from the purge callback go up to ThreadPoolCallback, which logs
					// them.
					myChannel.pushPurgeCallback((nPurge) evt);
				}
				else if (evt is Notifier)
				{
					lock (evt)
					{
						System.Threading.Monitor.Pulse(evt);
					}
				}
				if (customEvt != null)
				{
					try
					{
						myChannel.pushCallback(customEvt, signature);
					}
					catch (Exception e)
					{
						fLogger.log.report(fLogger.sLog, e);
					}

					long EID = customEvt.getEventID();
					if (!myChannel.isQueue && myChannel.mySubChannelImpl != null)
					{
						// Records the last delivered event id on the subscriber channel, for use
						// on reconnect.
						myChannel.mySubChannelImpl.myLastEID = EID;
					}
					lock (this)
					{
						// Locks this task rather than the list, so it does not serialize with the
						// stopFlow check in push. Flow resumes as the queue drains to exactly the
						// low mark, default 1000.
						if (myChannel.myEventQueue.size() == nConstants.getSubLowWater())
						{
							myChannel.mySubChannelImpl.startFlow();
						}
					}
				}
			}

			public void close()
			{
				isClosed = true;
			}
		}
	}

}
