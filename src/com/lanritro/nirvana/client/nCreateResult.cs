namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Transactional operations such as nCreateChannel and nCreateQueue will return an nCreateResult<BR>
	/// nCreateResult can indicate whether the operation failed or succeeded and return the applicable object
	/// </summary>
	public class nCreateResult   : nResult
	{
		/// <summary>
		/// Every override defers to nResult without change; this class differs from nResult only in
		/// its constructors.
		/// </summary>
		public override bool wasSuccessful()
		{
			return base.wasSuccessful();
		}

		public override nBaseClientException getException()
		{
			return base.getException();
		}

		public override bool isQueue()
		{
			return base.isQueue();
		}

		public override bool isChannel()
		{
			return base.isChannel();
		}

		public override nChannel getChannel()
		{
			return base.getChannel();
		}

		public override nQueue getQueue()
		{
			return base.getQueue();
		}

		public override nChannelAttributes getAttributes()
		{
			return base.getAttributes();
		}

		/// <summary>
		/// No constructor here takes attributes alone, so every create result holds a channel, a
		/// queue or an exception.
		/// </summary>
		protected internal nCreateResult(nChannelAttributes attr, nChannel channel) : base(attr, channel)
		{
		}
		protected internal nCreateResult(nChannelAttributes attr, nQueue queue) : base(attr, queue)
		{
		}
		protected internal nCreateResult(nChannelAttributes attr, nBaseClientException exception) : base(attr, exception)
		{
		}
	}
}
