using com.lanritro.nirvana.nbase;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Result of deleting a channel or a queue. It never exposes a channel object.
	/// </summary>
	public class nDeleteResult : nResult
	{
		private bool _isChannel = true;

		protected internal nDeleteResult(nChannelAttributes attr, bool _channel) : base(attr)
		{
			// _channel is true for a channel and false for a queue. The exception constructor
			// leaves the default, so failures report as a channel.
			_isChannel = _channel;
		}

		protected internal nDeleteResult(nChannelAttributes attr, nBaseClientException exception) : base(attr,exception){}

		public override bool wasSuccessful()
		{
			return base.wasSuccessful();
		}

		public override nBaseClientException getException()
		{
			return base.getException();
		}

		/// <summary>
		/// Test if this result for a queue
		/// </summary>
		/// <returns> true if the result is for a queue</returns>
		public override bool isQueue()
		{
			return !_isChannel;
		}

		/// <summary>
		/// Test if this result for a channel
		/// </summary>
		/// <returns> true if the result is for a channel</returns>
		public override bool isChannel()
		{
			return _isChannel;
		}

		/// <summary>
		/// Get the channel of this result
		/// </summary>
		/// <returns> always null for a delete result. </returns>
		public override nChannel getChannel()
		{
			return null;
		}

		/// <summary>
		/// Get the queue of this result
		/// </summary>
		/// <returns> the queue of this result.</returns>
		public override nQueue getQueue()
		{
			return base.getQueue();
		}

		/// <summary>
		/// Get the attributes of the channel or queue 
		/// </summary>
		/// <returns> the attributes of the channel or queue</returns>
		public override nChannelAttributes getAttributes()
		{
			return base.getAttributes();
		}
	}
}
