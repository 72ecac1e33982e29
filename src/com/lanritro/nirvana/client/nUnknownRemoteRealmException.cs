namespace com.lanritro.nirvana.client
{
    
    
    #region Using
    using System;
    
    #endregion
    /// <summary> Thrown when a join is configured to a realm that is unknown
    /// </summary>
    public class nUnknownRemoteRealmException:nBaseClientException
    {	
        /// <summary> Create an instance of the nirvana exception </summary>
        public nUnknownRemoteRealmException():base("The specified remote realm is unknown/unreachable from this realm")
        {
        }
        /// <summary> Create an instance of the nirvana exception</summary>
        /// <parm name="message">Description of the exception</parm>
        public nUnknownRemoteRealmException(String message):base("The specified remote realm is unknown/unreachable from this realm:" + message)
        {
        }
    }
}
