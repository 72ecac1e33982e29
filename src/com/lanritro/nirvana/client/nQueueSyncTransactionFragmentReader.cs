using System;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
    [Obsolete("Message fragment is not supported in UM, hence this class is deprecated as of version 10.7 and will be removed in the subsequent release")]
	public class nQueueSyncTransactionFragmentReader : nQueueSyncFragmentReader, nQueueTransactionReader
	{
		internal nQueueSyncTransactionFragmentReader(nQueue aQueue, nQueueReaderContext aContext) : base(aQueue, aContext)
		{
			// A window of 0 becomes 10. The context passed in is changed, not copied.
			if (aContext.getWindow() == 0)
			{
				aContext.setWindow(10);
			}
		}

		/// <summary>
		/// Commits the last successfully read event
		/// </summary>
		public void commit()
		{
			testClosed();
			// An event id of -1 applies to the last event read.
			myQueue.myChannel.commit(myReaderUniqueId, -1);
			eventsConsumed = false;
		}


		/// <summary>
		/// Commits incomplete transaction with the event id provided
		/// </summary>
		/// param aLong event id to commit.
		/// <exception cref="InterruptedException"> </exception>
		/// <exception cref="nChannelClosedException">nIllegalStateException </exception>
		public void commit(long eventId)
		{
			testClosed();
			myQueue.myChannel.commit(myReaderUniqueId, eventId);
			// Unlike the other commit and rollback methods, this one leaves eventsConsumed set to
			// true.
			eventsConsumed = true;
		}

		/// <summary>
		/// Rolls back the last successfully read event
		/// </summary>
		public void rollback()
		{
			testClosed();
			myQueue.myChannel.rollback(myReaderUniqueId, -1);
			eventsConsumed = false;
		}


		/// <summary>
		/// Rollback incomplete transactition with the event id provided
		/// </summary>
		/// param aLong event id to rollback
		/// <exception cref="InterruptedException"> </exception>
		/// <exception cref="nChannelClosedException">nIllegalStateException </exception>
		public void rollback(long eventId)
		{
			testClosed();
			myQueue.myChannel.rollback(myReaderUniqueId, eventId);
			eventsConsumed = false;
		}
	}
}
