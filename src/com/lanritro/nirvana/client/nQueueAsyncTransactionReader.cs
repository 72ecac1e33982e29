namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Implements a queue series transaction asynchronous reader, this reader
	/// allows you to run transactions over events published to the reader.
	/// </summary>
    public class nQueueAsyncTransactionReader : nQueueAsyncReader, nQueueTransactionReader
    {
        internal nQueueAsyncTransactionReader(nQueue aQueue, nQueueReaderContext aContext)
            : base(aQueue, aContext)
        {
        }

        public void commit()
        {
            // Every commit and rollback first checks that the reader is still open.
            testClosed();
            // A commit with -1 commits everything this reader has consumed so far; passing an
            // event id limits the commit to that id.
            myQueue.myChannel.commit(myReaderUniqueId, -1);
            // After a commit or rollback the consumed flag is cleared, so the reader starts again
            // with no consumed events.
            eventsConsumed = false;
        }

        public void commit(long eventId)
        {
            testClosed();
            myQueue.myChannel.commit(myReaderUniqueId, eventId);
            eventsConsumed = false;
        }

        public void rollback()
        {
            testClosed();
            // A rollback with -1 rolls back all outstanding events for this reader.
            myQueue.myChannel.rollback(myReaderUniqueId, -1);
            eventsConsumed = false;
        }

        public void rollback(long eventId)
        {
            testClosed();
            myQueue.myChannel.rollback(myReaderUniqueId, eventId);
            eventsConsumed = false;
        }


    }
}
