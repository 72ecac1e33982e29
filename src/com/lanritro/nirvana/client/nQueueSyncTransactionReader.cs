namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Reader whose events stay unacknowledged until commit or rollback.
	/// </summary>
	public class nQueueSyncTransactionReader : nQueueSyncReader, nQueueTransactionReader
	{
		
		// Package only constructor as we only want a queue to be able to create a reader
		internal nQueueSyncTransactionReader(nQueue aQueue, nQueueReaderContext aContext):base(aQueue, aContext)
		{
			// A window of zero is replaced with 10 before the base reader uses the context.
			if (aContext.getWindow() == 0)
			{
				aContext.setWindow(10);
			}
			// Turns off auto acknowledge so pops leave events pending on the server.
			isAutoAck = false;
		}

		public void  commit()
		{
			testClosed();
			// An event id of -1 applies the commit to every event read so far.
			myQueue.myChannel.commit(myReaderUniqueId, -1);
			// Reset auto ack checker
			eventsConsumed = false;
		}
		
		public void  commit(long eventId)
		{
			testClosed();
			myQueue.myChannel.commit(myReaderUniqueId, eventId);
			// Committing up to one event leaves later ones outstanding, so the consumed flag stays
			// set.
			eventsConsumed = true;
		}
		
		public void  rollback()
		{
			testClosed();
			// -1 rolls back every outstanding event.
			myQueue.myChannel.rollback(myReaderUniqueId, -1);
			// Reset auto ack checker
			eventsConsumed = false;
		}
		
		public void  rollback(long eventId)
		{
			testClosed();
			myQueue.myChannel.rollback(myReaderUniqueId, eventId);
			// Reset auto ack checker
			eventsConsumed = false;
		}
	}
}
