namespace com.lanritro.nirvana.client
{
    
    
    #region Using
    using System;
    
    #endregion
    /// <summary> Thrown when a realm is already bound on the server</summary>
    public class nRealmAlreadyBoundException:nBaseClientException
    {	
        /// <summary> Create an instance of the nirvana exception with no message</summary>
        public nRealmAlreadyBoundException():base("Realm is already bound on the server")
        {
        }
        /// <summary> Create an instance of the nirvana exception</summary>
        /// <parm name="message">Description of the exception</parm>
        public nRealmAlreadyBoundException(String message):base("Realm is already bound on the server:" + message)
        {
        }
    }
}
