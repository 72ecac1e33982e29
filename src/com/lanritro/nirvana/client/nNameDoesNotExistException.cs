using System;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Thrown during an attempt to resolve an object by name in the realm namespace and the name does not resolve to an object
    /// </summary>
    public class nNameDoesNotExistException : nBaseClientException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public nNameDoesNotExistException() : base("Name does not exist on this channel")
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">an additional message</param>
        public nNameDoesNotExistException(String message)
            : base("Name does not exist on this channel:" + message)
        {
        }
    }
}
