namespace com.lanritro.nirvana.client
{
    
    
    #region Using
    using System;
    
    #endregion
    /// <summary> Thrown by driverEvent() when a reply indicating success or failure
    /// did not arrive within the time that processingTimeout specified
    /// in the constructor
    /// </summary>
    public class nRequestTimedOutException:nBaseClientException
    {	
        /// <summary> Creates new driverTimedOut exception</summary>
        /// <parm name="message"> A description of the error </parm>
        public nRequestTimedOutException(String message):base("The server failed to respond within the time out value")
        {
        }
    }
}
