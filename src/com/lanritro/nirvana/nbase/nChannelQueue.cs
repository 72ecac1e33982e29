/*
 * Client-side state for one channel or queue subscription, with sending left to subclasses through
 * writeEvent and the ack, rollback and commit hooks. stopFlow and startFlow toggle hasFlowOff
 * under the instance lock, so only a change of state sends an nFlowControl. reconnectSub rebuilds
 * an nUserSubscribe from the stored position, selector and named-subscription ids. Its callback
 * shares reconTask, which retries after an nSecurity reply up to maxAttempts times and resets its
 * count on any other reply.
 */
using System;
using System.Threading;
using com.lanritro.foundation.fbase;

using com.lanritro.nirvana.nbase.events;

using Timer = System.Threading.Timer;
using nConstants = com.lanritro.nirvana.nbase.nConstants;
using nChannelAttributes = com.lanritro.nirvana.nbase.nChannelAttributes;
using nIllegalArgumentException = com.lanritro.nirvana.client.nIllegalArgumentException;
using nRequestCallback = com.lanritro.nirvana.nbase.nRequestCallback;
namespace com.lanritro.nirvana.nbase
{
	public abstract class nChannelQueue
	{
		/// <returns> the isPaused
		/// </returns>
		[System.ComponentModel.DefaultValue(false)]
		public bool isPaused
		{
            get;
		    protected set;
		}

		private nEvent flowOff;
		private nEvent flowOn;
		private bool hasFlowOff;
		internal bool myAutoAck;
		internal long myLastAck = - 1;
		public long myLastEID = - 1;
		internal bool myMaintainPriority;
		internal string myNamedSub;
		internal long myNamedSubId = - 1;
		internal string mySelector;
		internal long mySessionId;
		internal nChannelAttributes nca;
		internal Reconnect reconTask;
		internal bool requestPurge;

		public nChannelQueue()
		{
			reconTask = new Reconnect(this);
		}
		
		
		/// <summary> Tells the Queue to send a flow control to SUSPEND the dispatch of events</summary>
		public void  stopFlow()
		{
			try
			{
				lock (this)
				{
					// Only the first stop since the last start sends anything. The flow-off event
					// is built once for the channel's unique id and reused.
					if (!hasFlowOff)
					{
						hasFlowOff = true;
						if (flowOff == null)
						{
							flowOff = new nFlowControl(nca.getUniqueId(), false);
						}
						writeEvent(flowOff, nConstants.getEVENTWAIT());
					}
				}
			}
			catch (Exception e)
			{
				fLogger.log.report(fLogger.sFailure, "nChannelQueue error :" + e);
			}
		}
		/// <summary> Tells the Queue to send a flow control to RESUME the dispatch of events</summary>
		public void  startFlow()
		{
			try
			{
				lock (this)
				{
					// Sends flow-on only if a flow-off is outstanding, so a start with no prior
					// stop writes nothing.
					if (hasFlowOff)
					{
						hasFlowOff = false;
						if (flowOn == null)
						{
							flowOn = new nFlowControl(nca.getUniqueId(), true);
						}
						writeEvent(flowOn, nConstants.getEVENTWAIT());
					}
				}
			}
			catch (Exception e)
			{
				fLogger.log.report(fLogger.sFailure, "nChannelQueue error :" + e);
			}
		}

		public void  reconnectSub()
		{
		    lock(this)
			{
				nUserSubscribe sub = null;
                // Queues resume from myLastEID as it stands and keep the priority setting;
                // channels take the branch below and are marked as a reconnect.
                if (nca.getChannelMode() == client.nChannelAttributes.QUEUE_MODE)
			    {
			        sub = new nUserSubscribe(nca, myLastEID, mySelector, myNamedSubId, mySessionId, false);
                    sub.setMaintainPriority(myMaintainPriority);
			    }
                else
			    {
			        var eid = myLastEID;
			        // A named subscription resumes from its last ack. Otherwise it resumes at the
			        // id after the last one seen, e.g. myLastEID 41 gives 42, while -1 stays -1.
			        if (myNamedSubId != - 1)
			        {
			            eid = myLastAck;
			        }
			        else if (myLastEID >= 0)
			            eid++;
			        sub = new nUserSubscribe(nca, eid, mySelector, myNamedSubId, mySessionId, requestPurge);
                    sub.setReconnect(true);
			    }
                // Carries the pause state over and sends asynchronously, so the reply is handled
                // by RequestCallback.
                sub.setPaused(isPaused);
				sub.setSynchronous(false);
				sub.setCallback(new RequestCallback(reconTask));
				writeEvent(sub, nConstants.getEVENTWAIT());
			}
		}
		
		public void  reconnectListeners()
		{
			nEvent sub = new nConnectionSubscribe(nca, true);
			writeEvent(sub, nConstants.getEVENTWAIT());
		}

		internal class Reconnect 
		{
			public Reconnect(nChannelQueue q)
			{
				cQueue = q;
			}
			internal int attempts;
			internal nChannelQueue cQueue;
			internal int maxAttempts = 5;

			public int getAttempts()
			{
				return attempts;
			}
			
			public int getMaxAttempts()
			{
				return maxAttempts;
			}
			
			public long reSchedule()
			{
				return - 1;
			}
			
			public void  reset()
			{
				attempts = 0;
			}
			
			public void  execute()
			{
				try
				{
					// Counted before reconnectSub runs, so an attempt that throws still uses one
					// of maxAttempts; the exception is swallowed.
					attempts++;
					cQueue.reconnectSub();
				}
				catch (Exception)
				{
				}
			}
		}
		internal class RequestCallback : nRequestCallback
		{
			private readonly Reconnect reconTask;
		    private Timer timer;

            public RequestCallback(Reconnect recon)
			{
				reconTask = recon;
			}
			
			public void  response(nEvent request, nEvent response)
			{
				// An nSecurity reply schedules another attempt while fewer than maxAttempts (5)
				// have run; any other reply clears the count.
				if (response is nSecurity)
				{
					if ((reconTask.getAttempts() < reconTask.getMaxAttempts()))
                    {
                        // Created stopped, then started with no delay. CheckStatus disposes it
                        // after one execute, so each security reply yields a single retry.
                        timer = new Timer(CheckStatus, null, Timeout.Infinite, 20000);
                        timer.Change(0, 20000);
                    }
				}
				else
				{
					reconTask.reset();
				}
			}

		    private void CheckStatus(object state)
		    {
		        reconTask.execute();
		        timer.Dispose();
		    }
		}

		internal abstract void sendNamedAck(long eid, long id);

		internal abstract void sendNamedAck(long eid, long[] eids, long uniqueId, bool sync, bool individual);

		internal abstract void sendNamedRollback(long eid, long namedId);

		internal abstract void sendNamedRollback(long eid, long namedId, bool shared);

		internal abstract void sendNamedRollback(long eid, long[] eids, long uniqueId, bool sync, bool individual);

		internal abstract nEvent writeEvent(nEvent evt, long timeout);

		internal abstract void commit(long eid);

		internal abstract void rollback(long eid);
	}
}
