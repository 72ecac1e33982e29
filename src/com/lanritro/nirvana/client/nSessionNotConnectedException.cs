using System;
namespace com.lanritro.nirvana.client
{
    
    /// <summary> Thrown when a session has been closed or lost
    /// </summary>
    public class nSessionNotConnectedException:nBaseClientException
    {	
        /// <summary> Create an instance of the nirvana exception</summary>
        public nSessionNotConnectedException():base("The session is not currently connected to the server. Unable to perform the request")
        {
        }
		
        /// <summary> Create an instance of the nirvana exception</summary>
        /// <parm name="message">Description of the exception</parm>
        public nSessionNotConnectedException(String message):base("The session is not currently connected to the server. Unable to perform the request:" + message)
        {
        }
    }
}
