namespace com.lanritro.nirvana.client
{
    using System;
    using com.lanritro.nirvana.client;
    
    /// <summary>
    /// Thrown when a client has insufficient privileges for an operation 
    /// </summary>
    public class nSecurityException : nBaseClientException
    {
        /// <summary>
        /// Custom constructor to specify the error message
        /// </summary>
        public nSecurityException(String message) : base(message)
        {
        }
    }
}
