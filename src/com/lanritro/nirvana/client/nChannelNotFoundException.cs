using System;
using com.lanritro.nirvana.nbase;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// An exception indicating a channel could not be found on the server
    /// </summary>
    public class nChannelNotFoundException : nBaseClientException
    {
        /// <summary>
        /// Create a new nChannelNotFoundException
        /// </summary>
        public nChannelNotFoundException()
            : base("Channel could not be found on the server")
        {
        }

        /// <summary>
        /// Create a new nChannelNotFoundException with a message describing the error
        /// </summary>
        /// <param name="message">The message of the exception</param>
        public nChannelNotFoundException(String message)
            : base("Channel could not be found on the server:" + message)
        {
        }
    }
}
