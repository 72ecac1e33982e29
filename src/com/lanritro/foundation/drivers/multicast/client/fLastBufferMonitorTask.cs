/*
 * Periodic task that acknowledges delivery progress to the receiver manager in ack mode and starts
 * the missing-packet task when the buffer manager reports gaps. Each run tries an acknowledgement
 * and picks the next period from the consumer's queue size. checkAck lets callers force an
 * acknowledgement once enough ids have been delivered since the last one.
 */
namespace com.lanritro.foundation.drivers.multicast.client
{

	using com.lanritro.foundation.drivers.multicast;
	using System;

	using fBuffer       = com.lanritro.foundation.drivers.multicast.fBuffer;
	using fTask						= com.lanritro.foundation.fbase.fTask;
	using fLogger       = com.lanritro.foundation.fbase.fLogger;
	using fScheduledTask = com.lanritro.foundation.fbase.fScheduledTask;
	using configuration = com.lanritro.foundation.drivers.configuration.fMulticastConfig;

	internal class fLastBufferMonitorTask : fScheduledTask
	{
		private readonly fMulticastReceiverManager myManager;
		private readonly fBufferManager myBuffers;
		private readonly fMissingPacketTask myMissingPacketTask;
		private readonly bool mySendAck;
		private long forceAckCount;
		private readonly configuration myConfig;
		private long unAckedCount = 0;
		/// <summary>
		/// Expected id carried by the last ack; a new ack is sent only when this value has changed.
		/// </summary>
		private long myAck = 0;
		private bool isQueued = true;
		private long myTimer;
		
		public fLastBufferMonitorTask(fMulticastReceiverManager mgr, fBufferManager bufMgr, fMissingPacketTask missingtask, configuration config):base()
		{
			myConfig = config;
			myBuffers = bufMgr;
			myManager = mgr;
			mySendAck = myConfig.getMode() == configuration.sAckMode;
			myMissingPacketTask = missingtask;
			// Forced acks fire after two thirds of the window, using integer division: a window of
			// 30 gives 30-10=20, and a window of 10 gives 10-3=7.
			forceAckCount = (myConfig.getAckWindowSize() - ( myConfig.getAckWindowSize() / 3));	
			myTimer = myConfig.getKeepAliveTime();
			setup(myTimer);
		}

		public void close()
		{
			isQueued = false;
		}
		
		public void checkAck()
		{
				long diff = myBuffers.getExpectedId() - myAck;
				if (diff > forceAckCount)
					sendAck(true);
		}
		
		
		public bool sendAck()
		{
			return sendAck(false);
		}
		
		
		/// <summary>
		/// Sends only in ack mode, before close and with new progress. Unless forced, it also
		/// requires the consumer queue to be below the configured limit. myAck is updated before
		/// the manager call.
		/// </summary>
		public bool sendAck(bool sendAck)
		{
			lock (this)
			{
				if(mySendAck && (sendAck || myBuffers.getQueueSize() < myConfig.getMaxOutstandingPackets()) && myAck != myBuffers.getExpectedId() && isQueued)
				{
					myAck = myBuffers.getExpectedId();
					myManager.sendAck(myAck);
					return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Returns myTimer as the next delay while running, and -1 once closed.
		/// </summary>
		public override long reSchedule()
		{
			if(isQueued)
				return myTimer;
			return -1;
		}
		
		public override void execute()
		{
			try 
			{
				if(isQueued)
				{
					if(!sendAck())
					{
						myTimer = myConfig.getKeepAliveTime();
						if (myBuffers.isMissingPacket())
						{
							myMissingPacketTask.queue();
						}
					}
					else
					{
						if(myBuffers.getQueueSize() < myConfig.getMaxOutstandingPackets())
						{
							myTimer = myConfig.getKeepAliveTime();
						}
						else
						{
							// The queue reached the limit after an ack, so the next run uses the
							// short delay of 10 instead of the keep-alive time.
							myTimer = 10;
						}
					}
					// Checks for gaps again after an ack; queue ignores the call while a run is
					// already queued or a request is outstanding.
					if (myBuffers.isMissingPacket())
					{
						myMissingPacketTask.queue();
					}
				}
			}
			catch(Exception e)
			{
				fLogger.println(e);
			}
		}
	}
}
