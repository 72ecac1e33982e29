using com.lanritro.nirvana.nbase;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Result of looking up a channel or queue. Every member defers to nResult.
	/// </summary>
	public class nFindResult : nResult
	{
		protected internal nFindResult(nChannelAttributes attr, nChannel channel) : base(attr,channel){}

		protected internal nFindResult(nChannelAttributes attr, nQueue queue) : base(attr,queue){}

		/// <summary>
		/// Failed lookup. It carries the exception instead of a channel or queue.
		/// </summary>
		protected internal nFindResult(nChannelAttributes attr, nBaseClientException exception) :
				base(attr, exception)
		{
		}

		public override bool wasSuccessful()
		{
			return base.wasSuccessful();
		}

		public override nBaseClientException getException()
		{
			return base.getException();
		}

		/// <summary>
		/// Test if this result for a queue </summary>
		/// <returns> true if the result is for a queue </returns>
		public override bool isQueue()
		{
			return base.isQueue();
		}

		/// <summary>
		/// Test if this result for a channel </summary>
		/// <returns> true if the result is for a channel </returns>
		public override bool isChannel()
		{
			return base.isChannel();
		}

		/// <summary>
		/// Get the channel found</summary>
		/// <returns> the channel that was found</returns>
		public override nChannel getChannel()
		{
			return base.getChannel();
		}

		/// <summary>
		/// Get the queue found</summary>
		/// <returns> the queue that was found</returns>
		public override nQueue getQueue()
		{
			return base.getQueue();
		}

		/// <summary>
		/// Get the attributes used to create the channel or queue  
		/// 
		/// </summary>
		/// <returns> the attributes that were passed into nQueue or nChannel when create was called. </returns>
		public override nChannelAttributes getAttributes()
		{
			return base.getAttributes();
		}
	}
}
