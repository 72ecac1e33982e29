namespace com.lanritro.nirvana.client
{
    
    
    #region Using
    using System;
    
    #endregion
    /// <summary> Thrown when an operation cannot proceed because the user is not subscribed
    /// to the relevant channel, e.g. trying to check the number of subscribers if the user
    /// is not subscribed to the event channel.
    /// </summary>
    public class nUserNotSubscribedException:nBaseClientException
    {	
        /// <summary> Create an instance of the nirvana exception with a default message</summary>
        public nUserNotSubscribedException():base("User is not subscribed to this channel")
        {
        }
        /// <summary> Create an instance of the nirvana exception</summary>
        /// <parm name="message">Description of the exception</parm>
        public nUserNotSubscribedException(String message):base("User is not subscribed to this channel:" + message)
        {
        }
    }
}
