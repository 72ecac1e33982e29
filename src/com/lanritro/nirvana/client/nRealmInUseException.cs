namespace com.lanritro.nirvana.client
{
    
    
    #region Using
    using System;
    
    #endregion
    /// <summary> Thrown when a realm is being deleted that is in use</summary>
    public class nRealmInUseException:nBaseClientException
    {	
        /// <summary> Create an instance of the exception with default message</summary>
        public nRealmInUseException():this("Realm is in use by a join or is part of a cluster, can not be deleted")
        {
        }
        /// <summary> Create an instance of the exception with a custom message</summary>
        /// <parm name="message">Description of the exception</parm>
        public nRealmInUseException(String message):base(message)
        {
        }
    }
}
