namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Base class for all client only exceptions
	/// </summary>

	public class nBaseClientException : System.Exception
	{
		public nBaseClientException(string msg) : base(msg){}

		public nBaseClientException(string msg, System.Exception innerException) : base(msg, innerException)
		{
		}
	}

    /// <summary>
	/// Method has failed because the data group has been deleted or unpublished
	/// Will be thrown as a result of attempting to use an nDataGroup or nGroupSession after thedata group has been deleted
	/// </summary>
	/// <since>7.0</since>
	public class nDataGroupDeletedException : nBaseClientException
	{ 
		/// <summary>
		/// Every message starts with the fixed text and then adds the caller's detail.
		/// </summary>
		public nDataGroupDeletedException() : base("Data group has been deleted")
		{
		}

		public nDataGroupDeletedException(string message) : base("Data group has been deleted - " + message)
		{
		}
	}


	/// <summary>
	/// The operation has failed because the data group is set as read only.
	/// This can happen as a result if attempting to publish or make subscriptions on a read only data group
	/// </summary>
	/// <since>7.0</since>
	public class nDataGroupIsReadOnlyException : nBaseClientException
	{
		public nDataGroupIsReadOnlyException() : base("Data group is read only")
		{
		}

		public nDataGroupIsReadOnlyException(string message) : base("Data group is read only - " + message)
		{
		}
	}

	/// <summary>
	/// Thrown if the session is currently paused and the request can not be performed
	/// </summary>
	public class nSessionPausedException : nBaseClientException
	{
		public nSessionPausedException() : base("The session is currently paused. Unable to perform the request")
		{
		}
		/// <summary>
		/// The detail is joined to the fixed text without a separator.
		/// </summary>
		public nSessionPausedException(string message) : base("The session is currently paused. Unable to perform the request" + message)
		{
		}
	}


	/// <summary>
	/// Thrown if publishing on the server is paused
	/// </summary>
	internal class nPublishedPausedException : nSessionPausedException
	{
		/// <summary>
		/// The message becomes the session-paused text followed by this prefix, because the base
		/// constructor prepends its own text.
		/// </summary>
		public nPublishedPausedException() : base("Server publishing paused")
		{
		}
		public nPublishedPausedException(string msg) : base("Server publishing paused:" + msg)
		{
		}
	}

	internal class nMasterRedirectException : nBaseClientException
	{
		public nMasterRedirectException() : base("Connection not allowed to slave")
		{
		}
		public nMasterRedirectException(string msg) : base("Connection not allowed to slave:" + msg)
		{
		}
	}
}
