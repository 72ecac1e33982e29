namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Top level class for failable transactional operations, nPublish, nChannelCreate, nAddPublishKeys, etc.<BR>
	/// Can return any of the basic protocol exceptions or an nBaseClientException in the result of non transactional operations
	/// </summary>
	public abstract class nResult
	{
		protected internal nChannelAttributes myAttributes;
		protected internal nChannel myChannel;
		protected internal nQueue myQueue;
        protected internal nBaseClientException myException;

		public virtual bool wasSuccessful()
		{
			return myException == null;
		}
		public virtual nBaseClientException getException()
		{
			return myException;
		}
		public virtual bool isQueue()
		{
			return (myQueue != null);
		}
		public virtual bool isChannel()
		{
			return (myChannel != null);
		}
		public virtual nChannel getChannel()
		{
			return myChannel;
		}
		public virtual nQueue getQueue()
		{
			return myQueue;
		}
		public virtual nChannelAttributes getAttributes()
		{
			return myAttributes;
		}

		/// <summary>
		/// Each constructor fills at most one of channel, queue and exception, so isQueue() and
		/// isChannel() are never both true.
		/// </summary>
		protected internal nResult(nChannelAttributes attr)
		{
			myAttributes = attr;
		}
		protected internal nResult(nChannelAttributes attr, nChannel channel)
		{
			myChannel = channel;
			myAttributes = attr;
		}
		protected internal nResult(nChannelAttributes attr, nQueue queue)
		{
			myQueue = queue;
			myAttributes = attr;
		}
		protected internal nResult(nChannelAttributes attr, nBaseClientException exception)
		{
			myAttributes = attr;
			myException = exception;
		}
	}
}
