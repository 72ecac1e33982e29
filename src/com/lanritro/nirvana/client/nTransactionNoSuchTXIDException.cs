namespace com.lanritro.nirvana.client
{
    
    
    #region Using
    using System;
    
    #endregion
    /// <summary> Thrown when a commit or rollback request specifies an invalid transaction id
    /// </summary>
    public class nTransactionNoSuchTXIDException:nTransactionException
    {	
        /// <summary> Create an instance of the nirvana exception with a default message</summary>
        public nTransactionNoSuchTXIDException():base("The requested Transaction ID does not exist")
        {
        }
        /// <summary> Create an instance of the nirvana exception with a custom message</summary>
        /// <parm name="message">Description of the exception</parm>
        public nTransactionNoSuchTXIDException(String message):base("The requested Transaction ID does not exist:" + message)
        {
        }
    }
}
