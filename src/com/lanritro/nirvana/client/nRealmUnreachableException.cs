namespace com.lanritro.nirvana.client
{
    
    
    #region Using
    using System;
    
    #endregion
    /// <summary> Thrown when it is not possible to connect to a realm</summary>
    public class nRealmUnreachableException:nBaseClientException
    {	
        /// <summary> Create an instance of the nirvana exception</summary>
        public nRealmUnreachableException():base("Realm is currently not reachable")
        {
        }
        /// <summary> Create an instance of the nirvana exception</summary>
        /// <parm name="message">Description of the exception</parm>
        public nRealmUnreachableException(String message):base("Realm is currently not reachable:" + message)
        {
        }
    }
}
