using System.Threading;
using com.lanritro.nirvana.nbase.events;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Base for queue readers. It peeks through the queue's channel and keeps track of the closed
	/// state and whether events were consumed.
	/// </summary>
	public abstract class nQueueReader
	{
		internal bool eventsConsumed;
		internal bool isClosedLocal;
		internal bool MYisClosed;
		internal nQueue myQueue;
		internal readonly long myReaderUniqueId;
		internal nQueueReaderContext myContext;
		private static long _counter = 0;


		public abstract void close();
		public abstract void closeLocally();

		/// <summary>
		/// Each reader gets a unique id from a counter shared across the process and incremented
		/// atomically. The first id is 1.
		/// </summary>
		internal nQueueReader(nQueue aQueue, nQueueReaderContext aContext) : this(aQueue, aContext, Interlocked.Increment(ref _counter)){}

		internal nQueueReader(nQueue aQueue, nQueueReaderContext aContext, long readerUniqueId)
		{
			myQueue = aQueue;
			this.myContext = aContext;
			this.myReaderUniqueId = readerUniqueId;
		}

		/// <summary>
		/// Performs the peeks.
		/// </summary>
		/// <param name="context">The context that contains the selector and window size.</param>
		/// <returns></returns>
		public nConsumeEvent[] peek(nQueuePeekContext context)
		{
			testClosed();
			if (context == null)
			{
				throw new nIllegalArgumentException("Invalid context : null");
			}

			nPeekQueue peek = myQueue.myChannel.peekQueue(context);
			nPublished[] published = peek.getWindow();
			// A null window means no events: hasMore is cleared and the index and window size are
			// left unchanged.
			if (published != null)
			{
				var ret = new nConsumeEvent[published.Length];
				for (int i = 0; i < published.Length; i++)
				{
					ret[i] = nConsumeEventConverter.nPublishedTonConsumeEvent(published[i]);
				}
				// The context is updated so that the next peek carries on from where this one
				// stopped.
				context.setIndex(peek.getIndex());
				context.setHasMore(peek.hasMore());
				context.setWindowSize(peek.getWindowSize());
                this.eventsConsumed = true;
				return ret;
			}
			context.setHasMore(false);
			return null;
		}

		/// <summary>
		/// Create a instance of the context associated with the reader/peek API'sprovided for convenience.
		/// This uses the default window size. The selector is set to null.
		/// </summary>
		/// <returns> The the context instance.</returns>
		public static nQueuePeekContext createContext()
		{
			return new nQueuePeekContext();
		}

		/// <summary>
		/// Create a instance of the context associated with the reader/peek APIs.
		///  Provided for convenience.
		///  </summary>
		///  <param name="windowSize"> The window size used when peeking events.
		///  </param>
		/// <returns> The the context instance.</returns>
		public static nQueuePeekContext createContext(int windowSize)
		{
			return new nQueuePeekContext(windowSize);
		}

		/// <summary>
		/// Create a instance of the context associated with the reader/peek APIs.
		/// Provided for convenience.
		///  
		/// </summary>
		/// <param name="windowSize"> The window size used when peeking events. </param>
		/// <param name="selector"> The selector or null (no selection). </param>
		/// <returns></returns>
		public static nQueuePeekContext createContext(int windowSize, string selector)
		{
			return new nQueuePeekContext(windowSize, selector);
		}

		internal void testClosed()
		{
			// A reader closed locally throws here, as does one closed fully.
			if (isClosedLocal)
			{
				throw new nIllegalStateException();
			}

			if (MYisClosed)
			{
				throw new nIllegalStateException();
			}
		}

		/// <summary>
		/// *** INTERNAL ONLY ***
		/// </summary>
		public bool hasConsumedEvents()
		{
			return eventsConsumed;
		}

		/// <summary>
		/// Determine if nQueueReader has been destroyed
		/// </summary>
		/// <returns> true if the reader is closed</returns>
		public bool isClosed()
		{
			return MYisClosed;
		}

		/// <summary>
		/// Did we close the reader locally only
		/// 
		/// </summary>
		/// <returns> true if only the local reader was closed</returns>
		public bool isClosedLocally()
		{
			return isClosedLocal;
		}

		/// <summary>
		/// Destroys this reader<p>
		/// This method will close the server side reader successfully or fail silently.
		/// If the channel has already been closed then the reader has also been destroyed and false will be returned.<p>
		/// Using this method instead of close is more reliable as the reader reference will always be cleared whether
		/// or not the server completes it's part of the operation successfully <p>
		/// You can check whether the reader is still open after this operation
		/// by testing a call to ping (which will throw a closed exception) or using isClosed()
		/// </summary>
		public void destroyReader()
		{
			close();
		}

		/// <summary>
		/// Destroys this reader locally only <p>
		/// This method will clear the local reader structure. The reader on the server will not be closed. 
		/// This method should be used if the channel has failed or closed and aims to ensure the reader is removed from the client side.<p>
		/// If you want to close the server side reader use the {@link #destroyReader() method}
		/// </summary>
		public void destroyReaderLocally()
		{
			closeLocally();
		}
	}
}
