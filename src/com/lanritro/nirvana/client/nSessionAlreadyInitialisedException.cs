namespace com.lanritro.nirvana.client
{
    #region Using
    
    using System;
    
    #endregion

    /// <summary> Thrown when a session is already initialized</summary>
    public class nSessionAlreadyInitialisedException:nBaseClientException
    {	
        /// <summary> Create an instance of the nirvana exception</summary>
        public nSessionAlreadyInitialisedException():base("The session is not currently connected to the server. Unable to perform the request")
        {
        }
    
        /// <summary> Create an instance of the nirvana exception</summary>
        /// <parm name="message">Description of the exception</parm>
        public nSessionAlreadyInitialisedException(String message):base("The session is not currently connected to the server. Unable to perform the request:" + message)
        {
        }
    }
}
