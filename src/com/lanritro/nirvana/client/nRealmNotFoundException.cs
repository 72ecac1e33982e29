namespace com.lanritro.nirvana.client
{
    
    
    #region Using
    using System;
    
    #endregion
    /// <summary> Thrown when a realm cannot be found by the server</summary>
    public class nRealmNotFoundException:nBaseClientException
    {	
        /// <summary> Create an instance of the nirvana exception</summary>
        public nRealmNotFoundException():base("Realm could not be found on the server")
        {
        }
        /// <summary> Create an instance of the nirvana exception</summary>
        /// <parm name="message">Description of the exception</parm>
        public nRealmNotFoundException(String message):base("Realm could not be found on the server:" + message)
        {
        }
    }
}
