/*
 * Receives events from one multicast stream and passes them into a client session. The constructor
 * registers this object with the multicast manager as the stream's read listener and signals
 * readiness. Each dataReady call queues at most one thread-pool drain, guarded by the queued flag.
 * The drain reads events until none are available and hands each to the session. A read failure or
 * close tears the stream down and nulls the client, which stops any further queuing.
 */
using System;
using System.Collections.Generic;
using com.lanritro.foundation.drivers;
using com.lanritro.foundation.drivers.multicast;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
	public class nMulticastReceiver : fTask, fAsyncReadListener
	{
		private fMulticastClient myMulticastClient;
		private fEventInputStream myMulticastReceiver;
		private short myMulticastStreamId;
		
		/// <summary>
		/// True while a drain is queued or running; dataReady and reQueue read and change it only
		/// under lock(this), so at most one drain is active at a time.
		/// </summary>
		private bool queued;
		
		private nSession mySession;
		private nDataGroupStreamTransitionManager myTransitionManager;

		public nMulticastReceiver(nMulticastDetails evt, nSession sess, nDataGroupStreamTransitionManager manager) {
			queued = false;
			mySession = sess;
			myMulticastStreamId = evt.getStreamId();
			myMulticastClient = fMulticastManager.getInstance().createReceiver(evt.getStreamId(), evt.getConfig(), mySession.connection, this);
			myMulticastClient.sendReady();
			myTransitionManager = manager;

		}
		public void dataReady()
		{
			lock (this)
			{
			    // A null client means the receiver has been torn down, so no further drains are
			    // queued.
			    if (!queued && myMulticastClient != null)
			    {
			        queued = true;
				    System.Threading.ThreadPool.QueueUserWorkItem(ThreadPoolCallback);	
			    }
				

			}
		}

		public void ThreadPoolCallback(object threadContext)
		{
			try
			{
				if (myMulticastReceiver == null)
				{
					// The event stream is created on the first drain and reused by every later
					// drain.
					myMulticastReceiver = new fEventInputStream(myMulticastClient.getInputStream(), mySession.sMyFactory);
					myMulticastReceiver.setCanCompressBinary(true);
				}
				while (myMulticastReceiver.available() != 0)
				{
					nEvent myEvent = (nEvent)myMulticastReceiver.readEvent();
					if (myEvent is nPublished)
					{
						((nPublished)myEvent).setMulticastDelivered(true);
					}
					mySession.processEvent(myEvent);
				}
			}
			catch (Exception e)
			{				
					// Any failure while reading or processing ends this receiver. The stream is
					// closed, the manager forgets the stream id, and nulling the client stops
					// dataReady from queuing more work.
					if (myMulticastClient != null)
					{
						if (myMulticastReceiver != null)
                            myMulticastReceiver.close();

						fMulticastManager.getInstance().removeReceiver(myMulticastStreamId);
						myMulticastClient = null;
					}
			}
			// queued is cleared only after the drain ends, so a dataReady that fires during the
			// drain does not start a second concurrent callback.
			// Data that arrived after the drain loop ended keeps queued set and runs another drain.
			bool drainAgain = reQueue();


			// When the transition manager reports in sync and no TCP event has arrived for more
			// than 10000 ms, it is removed from the session's transition collection under that
			// collection's lock, then dropped here.
			if (myTransitionManager != null && myTransitionManager.inSync() && (myTransitionManager.lastTCPEventIn() + 10000) < fTimer.currentTimeMillis())
			{
				lock (mySession.myDataGroupTransistion)
				{
					mySession.myDataGroupTransistion.Remove(myTransitionManager);
					myTransitionManager = null;
				}
			}
			if (drainAgain)
			{
				// This runs after the transition check while queued is still true, so no other
				// callback can start in between.
				System.Threading.ThreadPool.QueueUserWorkItem(ThreadPoolCallback);
			}
		}
		
		public bool reQueue() {
			lock (this)
			{
				queued = false;
				try {
					if (myMulticastClient != null) {
						// An IOException while checking for more data is treated as no more data,
						// which ends the drain chain.
						queued = (myMulticastReceiver.available() != 0);
					}
				} catch (System.IO.IOException e) {
					queued = false;
				}
				return queued;
			}
		}
		public void close() {
    		lock (mySession.myMulticastRecievers) {
    			mySession.myMulticastRecievers.Remove(this);
    		}
    		if (myMulticastClient != null) {

                if (myMulticastReceiver != null)
                    myMulticastReceiver.close();
                
                fMulticastManager.getInstance().removeReceiver(myMulticastStreamId);
			    myMulticastClient = null;
			}
		}
        public short getStreamId()
        {
            return myMulticastStreamId;
        }
    }
}
