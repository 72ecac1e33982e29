/*
 * Runs retransmission requests on the .NET thread pool. queue starts a work item only when none is
 * queued, the task is open and the previous request has completed. The callback reads the gap from
 * the buffer manager under its lock and sends the offset and bitmap to the receiver manager. It
 * requeues itself while gaps remain and no request awaits completion, and completed, called when a
 * recovery finishes, allows the next request.
 */
namespace com.lanritro.foundation.drivers.multicast.client
{

	using System;
	using ThreadPool				    = System.Threading.ThreadPool;
	using WaitCallback					= System.Threading.WaitCallback;
	using com.lanritro.foundation.fbase;
	using System.Collections;


	internal class fMissingPacketTask:fTask
	{
		private readonly fMulticastReceiverManager myManager;
		private readonly fBufferManager myBuffers;
		/// <summary>
		/// True from queue until the chain of work items ends.
		/// </summary>
		private bool taskQueued = false;
		private bool isClosed = false;
		/// <summary>
		/// False while a request sent by the callback awaits a call to completed.
		/// </summary>
		private bool isCompleted = true;
		/// <summary>
		/// Offset and map of the previous request, compared against before sending again.
		/// </summary>
		private long myMissingOffset;
		private BitArray myMap;
		
		public fMissingPacketTask(fMulticastReceiverManager mgr, fBufferManager bufMgr):base()
		{
			myManager = mgr;
			myBuffers = bufMgr;
			this.taskQueued = false;
			this.isClosed = false;
			this.isCompleted = true;
			myMissingOffset = -1;
			myMap = null;
		}
		
		public bool isQueued()
		{
			return this.taskQueued;
		}		
		
		public void close()
		{
			isClosed = true;
		}
		
		public void completed()
		{
			lock (this)
			{
				if (fMulticastConstants.sDebug)
					fMulticastConstants.log("Recovery completed...Queued:"+taskQueued);
				this.isCompleted = true;
			}
		}
		
		public bool queue()
		{
			lock (this)
			{
				if (!this.taskQueued && !isClosed && isCompleted)
				{
					this.taskQueued = true;
					if (fMulticastConstants.sDebug)
						fMulticastConstants.log("Queueing missing event task");
					ThreadPool.QueueUserWorkItem(new WaitCallback(this.ThreadPoolCallback));
					return this.taskQueued;
				}
				else
				{
					if (fMulticastConstants.sDebug)
						fMulticastConstants.log("Already running isQueued:" + taskQueued + " Completed:" + this.isCompleted);
				}
				return false;
			}
		}
		
		/// <summary>
		/// Ends the current run and keeps the chain going only when no request is outstanding and
		/// gaps remain.
		/// </summary>
		public bool reQueue()
		{
			lock (this)
			{
				this.taskQueued = false;
				if (this.isCompleted)
				{
					if (this.myBuffers.isMissingPacket())
					{
						this.taskQueued = true;
					}
					else
					{
						if (fMulticastConstants.sDebug)
							fMulticastConstants.log("No missing packets detected.. not queuing");
					}
				}
				else
				{
					if (fMulticastConstants.sDebug)
						fMulticastConstants.log("Requeue but not yet completed");
				}
				return this.taskQueued;
			}
		}
		
		public void ThreadPoolCallback(object threadContext)
		{
			this.isCompleted = true;
			if (!isClosed && myBuffers.isMissingPacket())
			{
				try
				{
					// Locking the buffer manager object keeps the offset, expected id and bitmap
					// consistent with each other, because its own methods lock the same object.
					lock (myBuffers)
					{
						long missingOffset = myBuffers.getMissingOffset();

						// A negative offset means nothing is missing, so the chain ends here
						// without calling reQueue.
						if(missingOffset < 0)
						{
							lock (this)
							{
								this.taskQueued = false;
							}
							return;
						}
						if (missingOffset >= 0 || myBuffers.getExpectedId() <= myBuffers.getLatestBufferId())
						{
							BitArray map = myBuffers.getMissing();
							if (map != null)
							{
								// myMissingOffset starts at -1 and isMissingPacket returns false
								// while the expected id is -1, so on the first request the
								// comparison short-circuits before myMap, still null, is used.
								if (myMissingOffset != myBuffers.getExpectedId() || !myMap.Equals(map))
								{
									if (fMulticastConstants.sDebug)
										fMulticastConstants.log("Requesting missing packets from "+myBuffers.getExpectedId());
									// Marks a request as outstanding so that queue and reQueue
									// hold off until completed is called.
									this.isCompleted = false;
									myManager.missingPacket(missingOffset, map);
									myMissingOffset = myBuffers.getExpectedId();
									myMap = map;
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					fLogger.println(e);
				}
			}
			else
			{
				if (fMulticastConstants.sDebug)
					fMulticastConstants.log("No Missing events detected all should be uptodate expected ; "+myBuffers.getExpectedId() + " ");
			}
			if (reQueue())
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.ThreadPoolCallback));
		}
	}
}
