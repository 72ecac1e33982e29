using System;
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Queue channel represents a queue series.
	/// </summary>
    public sealed class nQueue : nAbstractChannel
	{
        internal nQueue(nChannelImpl channel)
            : base(channel)
        {
        }

		/// <summary>
		/// Gets a detailed view of the current queue series
		/// </summary>
		/// <returns>a nQueueDetails object detailing the state of the queue.</returns>
        public nQueueDetails getDetails()
		{
            return myChannel.getQueueDetails();
		}

		/// <summary>
		/// Gets the name of the queue series.
		/// </summary>
        /// <returns>channel name String</returns>
        public String getName()
        {
            return myChannel.ChannelName;
        }
		
		/// <summary>
		/// Create a nQueueReader to read from the queue series, the reader has to
		/// specify a nQueueReaderContext to allow it to be constructed, and this
		/// can include the selector for filtering events.
		/// </summary>
		/// <param name="context">The nQueueReaderContext to set-up the reader</param>
		/// <returns>An instance of nQueueReader</returns>
		/// <exception cref="nIllegalArgumentException">thrown if the supplied context is null or has a null listener object</exception>
		public nQueueSyncReader createReader(nQueueReaderContext context)
		{
            if (context == null)
            {
                throw new nIllegalArgumentException("Must supply a valid nQueueReaderContext");
            }
            // Synchronous readers force the window to 0, which overwrites any window the caller
            // set on the context.
            context.setWindow(0);
            return new nQueueSyncReader(this, context);
		}
		
		/// <summary>
		/// Create a nQueueFragmentReader to read from the queue series, the reader has to
		/// specify a nQueueReaderContext to allow it to be constructed.
		/// A Fragment reader will return instances of nConsumeEvents with
		/// FragmentReceiver objects that hold the meta data of the event, you can either
		/// receive the event in one go and reassemble or get the fragments as they are sent
		/// and reassemble these in a non-blocking manner.
		/// </summary>
		/// <param name="context">The nQueueReaderContext to set-up the reader</param>
		/// <returns>An instance of nQueueFragmentReader</returns>
		/// <exception cref="nIllegalArgumentException">thrown if the supplied context is null or has a null listener object</exception>
        [Obsolete("Message Fragment Reader APIs are deprecated hence this API is deprecated as of version 10.7 and will be removed in the subsequent release")]
        public nQueueSyncFragmentReader createFragmentReader(nQueueReaderContext context)
		{
            if (context == null)
            {
                throw new nIllegalArgumentException("Must supply a valid nQueueReaderContext");
            }
            // The fragment reader is also synchronous, so its window is forced to 0 as well.
            context.setWindow(0);
            return new nQueueSyncFragmentReader(this, context);
		}
		
		/// <summary>
		/// Create a nQueueTransactionReader to read from the queue series, the reader has to
		/// specify a nQueueReaderContext to allow it to be constructed, and this
		/// can include the selector for filtering events.
		/// </summary>
		/// <param name="context">The nQueueReaderContext to set-up the reader</param>
		/// <returns>An instance of nQueueTransactionReader</returns>
		/// <exception cref="nIllegalArgumentException">thrown if the supplied context is null or has a null listener object</exception>
		public nQueueSyncTransactionReader createTransactionalReader(nQueueReaderContext context)
		{
            if (context == null)
            {
                throw new nIllegalArgumentException("Must supply a valid nQueueReaderContext");
            }
            // The transactional sync reader keeps the caller's window unchanged.
            return new nQueueSyncTransactionReader(this, context);
		}
		
		/// <summary>
		/// Create a nQueueFragmentTransactionReader to read from the queue series, the reader has to
		/// specify a nQueueReaderContext to allow it to be constructed. Transactional Fragment Readers open a
		/// transaction similar to the nQueueTransactionReader, consumption of the events is governed by the
		/// transaction context for a particular nQueueReader.
		/// </summary>
		/// <param name="context">The nQueueReaderContext to set-up the reader</param>
		/// <returns>An instance of nQueueTransactionFragmentReader</returns>
		/// <exception cref="nIllegalArgumentException">thrown if the supplied context is null or has a null listener object</exception>
        [Obsolete("Message Fragment Reader APIs are deprecated hence this API is deprecated as of version 10.7 and will be removed in the subsequent release")]
        public nQueueSyncTransactionFragmentReader createTransactionalFragmentReader(nQueueReaderContext context)
		{
            if (context == null)
            {
                throw new nIllegalArgumentException("Must supply a valid nQueueReaderContext");
            }
            return new nQueueSyncTransactionFragmentReader(this, context);
		}

        /// <summary>
        /// Create an nQueueAsyncReader to read from the queue series, the reader has to
        /// specify a nQueueReaderContext to allow it to be constructed, and this
        /// can include the selector for filtering events.
        /// </summary>
        /// <param name="context">The nQueueReaderContext to set-up the reader</param>
        /// <returns>An instance of nQueueAsyncReader</returns>
        /// <exception cref="nIllegalArgumentException">thrown if the supplied context is null or has a null listener object</exception>
        public nQueueAsyncReader createAsyncReader(nQueueReaderContext context)
        {
            if (context == null)
            {
                throw new nIllegalArgumentException("Must supply a valid nQueueReaderContext");
            }
            context.setWindow(0);
            // Setting the window to 0 changes the caller's context object, which matters if the
            // same context is reused for another reader.
            return new nQueueAsyncReader(this, context);
        }

        /// <summary>
        /// Create a nQueueTransactionAsyncReader to read from the queue series, the reader has to
        /// specify a nQueueReaderContext to allow it to be constructed, and this
        /// can include the selector for filtering events.
        /// </summary>
        /// <param name="context">The nQueueReaderContext to set-up the reader</param>
        /// <returns>An instance of nQueueTransactionReader</returns>
        /// <exception cref="nIllegalArgumentException">thrown if the supplied context is null or has a null listener object</exception>
        public nQueueAsyncTransactionReader createAsyncTransactionalReader(nQueueReaderContext context)
        {
            if (context == null)
            {
                throw new nIllegalArgumentException("Must supply a valid nQueueReaderContext");
            }
            // A transactional async reader needs a window of at least 1, so a window of 0 is
            // raised to 1; any other caller value is kept.
            if (context.getWindow() == 0)
            {
                context.setWindow(1);
            }
            return new nQueueAsyncTransactionReader(this, context);
        }


		/// <summary>
		/// Closes a consumer
		/// </summary>
		/// <param name="reader">The consumer to close</param>
        [Obsolete("This method is deprecated since 10.7, use destroyReader() from nQueueReader")]
        public static void destroyReader(nQueueReader reader)
		{
            reader.close();
		}
		
		/// <summary>
		/// Will destroy a reader without notifying the server, this method is only
		/// here for the Spring requirements.
		/// </summary>
		/// <param name="reader">The nQueueReader to destroy</param>
        [Obsolete("This method is deprecated since 10.7, use destroyReaderLocally() from nQueueReader")]
        public static void destroyReaderLocally(nQueueReader reader)
		{
            reader.closeLocally();
		}

        /// <summary>
        /// Get the Attributes of a Queue
        /// </summary>
        /// <returns>A nChannelAttributes object</returns>
		public nChannelAttributes getQueueAttributes()
		{
            return myChannel.getChannelAttributes();
		}
		
		/// <summary>
		/// Purge all events from the queue, this operation removes the events independent
		/// of any readers.
		/// Note: This method will only do a purge for events that match the header selector of this queue
		/// </summary>
		public void purge()
		{
			// The purge covers events from id 0 to the current last event id; any event pushed
			// after getLastEID is read is not removed.
			myChannel.purgeEvents(0, myChannel.getLastEID(), null, true, false);
		}
		
		/// <summary>
		/// Purge all events matching the given selector from the queue, this operation
		/// removes the events independent of any readers.
		/// </summary>
		/// <param name="selector">The filter to apply to events, only those matching the
		/// selector will be removed from the queue</param>
		public void purge(String selector)
		{
			myChannel.purgeEvents(0, myChannel.getLastEID(), selector, true, false);
		}
		
		/// <summary>
		/// Push an event to the queue series.
		/// </summary>
		/// <param name="e">The event to publish</param>
		/// <returns>always -1</returns>
		/// <exception cref="nIllegalArgumentException">thrown if the event is null</exception>
        public long push(nConsumeEvent e)
		{
			if (e == null)
            {
				throw new nIllegalArgumentException("nConsumeEvent must be non null");
            }
            myChannel.publish(e);
            // The return value is always -1 and is not an event id.
            return -1;
		}
		
		/// <summary>
		/// Gets the size of the queue series
		/// </summary>
		/// <returns>The number of events in the series</returns>
        public int size()
        {
            // Any failure to read the count is swallowed and reported as 0, so 0 can mean either
            // an empty queue or an error.
            try
            {
                return myChannel.getEventCount();
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Add a connection listener so that events can be processed as and when events are received over a connection.
        /// <para>
        /// <b>Note:</b> this should especially be used by direct write listeners, as any blocking in this listener will
        /// cause the inbound processing on the underlying connection to block. If this happens then the synchronous
        /// publish_with_reply could not handle direct write replies.
        ///</para>
        /// </summary>
        /// <param name="listener">a nChannelConnectionListener listener</param>
        public void addConnectionListener(nChannelConnectionListener listener)
        {
            // Add checks the listener for null, but remove does not.
            if (listener == null)
                throw new nIllegalArgumentException("Must supply a valid nChannelConnectionListener");
            myChannel.addConnectionListener(listener);
        }

        /// <summary>
        /// Remove the connection listener
        /// </summary>
        /// <param name="listener">The listener to remove</param>
        public void removeConnectionListener(nChannelConnectionListener listener)
        {
            myChannel.removeConnectionListener(listener);
        }
	}
}
