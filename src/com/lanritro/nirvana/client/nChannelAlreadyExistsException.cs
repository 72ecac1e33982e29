using System;
using com.lanritro.nirvana.nbase;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// An exception indicating a channel already exists on the server
    /// </summary>	
    public class nChannelAlreadyExistsException : nBaseClientException
    {
        /// <summary>
        /// Creates a new nChannelAlreadyExistsException
        /// </summary>
        public nChannelAlreadyExistsException()
            : base("Channel already exists on the server")
        {
        }

        /// <summary>
        /// Create a new nChannelAlreadyExistsException with a message describing the error in detail
        /// </summary>
        /// <param name="message">The message of the exception</param>
        public nChannelAlreadyExistsException(String message)
            : base("Channel already exists on the server:" + message)
        {
        }
    }
}
