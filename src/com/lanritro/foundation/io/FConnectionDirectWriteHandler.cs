/*
 * Write handler that puts one event, or each event of an Object[] batch, onto the connection and
 * flushes at once. It first clears the blocked flag and tells the listener. It then holds the
 * eventOut lock for the whole write and keeps inWrite true meanwhile, which lets
 * fConnectionKeepAlive treat a write as stuck.
 */
using System;
using com.lanritro.foundation.fbase;
namespace com.lanritro.foundation.io
{

	/// <summary>
	/// Connection write handler that writes and flushes each event directly.
	/// </summary>
	public class fConnectionDirectWriteHandler:fConnectionWriteHandler
	{
		public fConnectionDirectWriteHandler(fConnection connection):base(connection)
		{			
		}
		
		/// <summary>
		/// Process the write event
		/// </summary>
		public override void  processObject(Object anObj, long queueSize, bool allowClose)
		{
			try
			{			
			    if(myConnection.listener != null && myConnection.isBlocked)
			    {
					myConnection.listener.queueUnBlocked(myConnection.blockedFor,myConnection.queue.length(),myConnection.myEventTxCount,myConnection.myEventRxCount);
					myConnection.isBlocked = false;
			    }
				lock (myConnection.eventOut)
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
						// The flush runs even when anObj is null, so a null call still pushes out
						// whatever is already buffered.
						myConnection.eventOut.flush();
				}
			}
			catch (Exception anEx)
			{
				fLogger.println(fLogger.sSuccess, "IO exception : " + anEx.Message);
                fLogger.println(fLogger.sSuccess, anEx);
				// With allowClose the connection is closed and execution falls through to clear
				// inWrite. Otherwise inWrite is cleared here and the failure is rethrown to the
				// caller.
				if (allowClose)
					myConnection.close();
				else
				{
					myConnection.inWrite = false;
					throw new Exception(anEx.Message);
				}
				
			}
			myConnection.inWrite = false;
		}

		public override bool directWriteEnabled()
		{
			return true;
		}
	
	}
}
