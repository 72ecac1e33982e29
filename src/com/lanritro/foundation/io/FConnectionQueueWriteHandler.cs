/*
 * Write handler that writes one event, or each event of an Object[] batch, under the eventOut
 * lock. It flushes only near the end of the queue, so consecutive queued events share one flush.
 * Like the direct handler, it first clears the blocked state and keeps inWrite set while writing.
 */
using System;
using com.lanritro.foundation.fbase;
namespace com.lanritro.foundation.io
{

	/// <summary>
	/// Connection write handler that flushes once the queue has been drained.
	/// </summary>
	public class fConnectionQueueWriteHandler : fConnectionWriteHandler
	{
		public fConnectionQueueWriteHandler(fConnection connection):base(connection)
		{			
		}
		
		/// <summary>
		/// Process the write event
		/// </summary>
		public override void  processObject(Object anObj, long queueSize, bool allowClose)
		{
		    if(myConnection.listener != null && myConnection.isBlocked)
		    {
				myConnection.listener.queueUnBlocked(myConnection.blockedFor,myConnection.queue.length(),myConnection.myEventTxCount,myConnection.myEventRxCount);
				myConnection.isBlocked = false;
		    }
			lock (myConnection.eventOut)
			{
				try
				{
					myConnection.inWrite = true;
						
					if (anObj != null)
					{
						if (anObj is Object[])
						{
							Object[] objArray = (Object[]) anObj;
							for (int i = 0; i < objArray.Length; i++)
							{
								myConnection.actualWrite((fBaseEvent) objArray[i]);
							}
						}
						else
						{
							myConnection.actualWrite((fBaseEvent) anObj);
						}
					}
					// For example, a call with queueSize 4 leaves its bytes buffered, and the
					// later call with queueSize 1 or 0 flushes them all together.
					if (queueSize <= 1)
					{
						myConnection.eventOut.flush();
					}
				}
				catch (Exception anEx)
				{
					fLogger.println(fLogger.sSuccess, "IO exception : " + anEx.Message);
	                fLogger.println(fLogger.sSuccess, anEx);
					if (allowClose)
						myConnection.close();
					else
					{
						myConnection.inWrite = false;
						// Without allowClose, the failure reaches the caller as an IOException
						// carrying the original message.
						throw new System.IO.IOException(anEx.Message);
					}

				}
			}
			myConnection.inWrite = false;
		}
	}
}
