using System;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// 	An interface to allow you to implement your own message validator for
    /// 	receiving messages, if you want to do your own hash calcs for example.
    /// 	@version $Revision: 1.10 $
    /// </summary>
    [Obsolete("Message Signing is not supported in UM hence this interface is deprecated as of version 10.7 and will be removed in the subsequent release")]
    public interface nMessageValidator
    {
        /// <summary>
        /// 	This method notifies your algorithm that more data has arrived along the
        /// 	pipeline for you to perform your calculations on
        /// 	@param data the chunk of byte data to process
        /// </summary>
        void update(sbyte[] data);

        /// <summary>
        /// 	The final check call where you receive the original hash of the sent data.
        /// 	from here all you have to do is process your return, hopefully a boolean
        /// 	true or false but it could be whatever you wish to return to the main
        /// 	thread
        /// 	@param original the original hashcode
        /// 	@return Object the result of your hash validation
        /// </summary>
        Object check(sbyte[] original);

        /// <summary>
        /// 	The message is received. You will receive this updateonly when you have
        /// 	pre-signed the message sending with a validation algorithm of your choice.
        /// 	if you have not used a signature for your data you will not received
        /// 	messages through this listener but through the normal nEventListener
        /// 	@param signature the original signature if pre-signed or null if not
        /// </summary>
        void start(sbyte[] signature);

        /// <summary>
        /// 	This method is called when the event has finished processing
        /// </summary>
        void stop();
    }
}
