namespace com.lanritro.nirvana.client
{
	
	/// <summary>TransactionException define exceptions generated in transactions
	/// 
	/// </summary>
	public class nTransactionException : nBaseClientException
	{

        /// <summary>
        /// Constructor to create a new transaction exception with message details
        /// </summary>
        /// <param name="message">The message to be contained in this exception</param>
		public nTransactionException(System.String message) : base(message)
		{
		}

        /// <summary>
        /// Constructor to create a new transaction exception with message details and the servers transaction ttl
        /// </summary>
        /// <param name="msg">Message containing the reason for the error</param>
        /// <param name="ttl">the servers channel transaction ttl</param>
		public nTransactionException(System.String msg, long ttl):base(msg)
		{
			// The message-only constructor leaves this at 0.
			myServerTTL = ttl;
		}

        /// <summary>
        /// Returns the servers transaction timeout
        /// </summary>
        /// <returns>The servers current transaction timeout</returns>
		public long getServerTTL()
		{
			return myServerTTL;
		}

		/// <summary>The servers transaction timeout </summary>
		private readonly long myServerTTL;
	}
}
