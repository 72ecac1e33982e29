using System;
using com.lanritro.nirvana.nbase;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// An exception indicating this client is already subscribed to the channel
    /// </summary>
    public class nChannelAlreadySubscribedException : nBaseClientException
    {
        /// <summary>
        /// Creates a new nChannelAlreadySubscribedException
        /// </summary>
        public nChannelAlreadySubscribedException()
            : base("User is already subscribed to this channel")
        {
        }

        /// <summary>
        /// Creates a new nChannelAlreadySubscribedException with a message describing the error in detail
        /// </summary>
        /// <param name="message">The message of the exception</param>
        public nChannelAlreadySubscribedException(String message)
            : base("User is already subscribed to this channel:" + message)
        {
        }
    }
}
