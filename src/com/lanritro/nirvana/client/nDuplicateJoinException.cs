using System;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Thrown when an attempt has been made to perform a join on the destination side whereby a join already exists
    /// </summary>
    public class nDuplicateJoinException : nBaseClientException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public nDuplicateJoinException() : base("Channel is already joined") 
        {
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">an additional message</param>
        public nDuplicateJoinException(String message)
            : base("Channel is already joined:" + message)
        {
        }
    }
}
