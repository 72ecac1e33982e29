using System;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Thrown when a session tries to publish or do an action when the underlying connection is not available
    /// </summary>
    public class nIllegalChannelMode : nBaseClientException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public nIllegalChannelMode() : base("The session is not currently connected to the server. Unable to perform the request")
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">the message</param>
        public nIllegalChannelMode(String message) : base(message)
        {
        }
    }
}
