namespace com.lanritro.nirvana.client
{
    
    
    #region Using
    using System;
    
    #endregion
    /// <summary> Thrown when a driver does an inappropriate type cast</summary>
    public class nUnexpectedResponseException:nBaseClientException
    {	
        /// <summary> Create an instance of the nirvana exception</summary>
        public nUnexpectedResponseException():base("Received an unexpected response to the request")
        {
        }
        /// <summary> Create an instance of the nirvana exception</summary>
        /// <parm name="message">Description of the exception</parm>
        public nUnexpectedResponseException(String message):base("Received an unexpected response to the request:" + message)
        {
        }
    }
}
