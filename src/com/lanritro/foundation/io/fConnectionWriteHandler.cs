using System;
using com.lanritro.foundation.fbase;
namespace com.lanritro.foundation.io
{
	/// <summary>
	/// Base of the handlers that take queued events off a connection's write queue and put them
	/// on the wire.
	/// </summary>
	public abstract class fConnectionWriteHandler : fQueueHandler
	{
		protected fConnection myConnection;

		protected fConnectionWriteHandler(fConnection connection)
		{
			myConnection = connection;
		}

		public abstract void processObject(Object anObj, long queueSize, bool allowClose);

		/// <summary>
		/// True when events go straight to the handler on the pushing thread, with no pump.
		/// </summary>
		public virtual bool directWriteEnabled()
		{
			return false;
		}

		public virtual void reachedHWM()
		{
		}

		public virtual void reachedLWM()
		{
		}

		public virtual void close()
		{
		}

		/// <summary>
		/// Writes one queued object, an event or an array of events, to the connection's
		/// output stream without flushing it; the caller holds the lock on eventOut. Reports
		/// the end of a blocked period to the listener first.
		/// </summary>
		protected void writeQueued(Object anObj)
		{
			if (myConnection.listener != null && myConnection.isBlocked)
			{
				myConnection.listener.queueUnBlocked(myConnection.blockedFor, myConnection.queue.length(), myConnection.myEventTxCount, myConnection.myEventRxCount);
				myConnection.isBlocked = false;
			}
			if (anObj is Object[])
			{
				foreach (Object obj in (Object[]) anObj)
				{
					myConnection.actualWrite((fBaseEvent) obj);
				}
			}
			else if (anObj != null)
			{
				myConnection.actualWrite((fBaseEvent) anObj);
			}
		}

		/// <summary>
		/// Runs a write, closing the connection when it fails and closing is allowed, else
		/// passing the failure on.
		/// </summary>
		protected void guardedWrite(Action write, bool allowClose)
		{
			try
			{
				myConnection.inWrite = true;
				write();
			}
			catch (Exception anEx)
			{
				fLogger.println(fLogger.sSuccess, "IO exception : " + anEx.Message);
				fLogger.println(fLogger.sSuccess, anEx);
				if (!allowClose)
				{
					myConnection.inWrite = false;
					throw new System.IO.IOException(anEx.Message, anEx);
				}
				myConnection.close();
			}
			myConnection.inWrite = false;
		}
	}
}
