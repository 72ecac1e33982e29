using System;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Thrown when a publisher realises they have exceeded the maximum number of events allowed in a transaction
    /// </summary>
    public class nExceededLimitException : nBaseClientException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public nExceededLimitException() : base("The number of events in the transaction has exceeded the set limit") 
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">an additional message</param>
        public nExceededLimitException(String message)
            : base("The number of events in the transaction has exceeded the set limit:" + message)
        {
        }
    }
}
