using System;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Thrown when an object is bound to a node in the realm namespace and already exists
    /// </summary>
    public class nNameAlreadyBoundException : nBaseClientException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public nNameAlreadyBoundException() : base("Name has already been bound on this channel") 
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">an additional message</param>
        public nNameAlreadyBoundException(String message)
            : base("Name has already been bound on this channel:" + message)
        {
        }

    }
}
