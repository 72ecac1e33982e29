namespace com.lanritro.foundation.io
{
    /// <summary>
    /// 	This interface details the methods provided for controlling actions inside a
    /// 	connection. It is a fundamental interface in the handling of connections and
    /// 	a key interface for connection controllers
    /// 	@version $Revision: 1.7 $
    /// 	@see fConnectionController
    /// </summary>
    public interface fConnectionHandler
    {
        /// <summary>
        /// 	This method is called by the connection when the connection close method is
        /// 	activated or when the read method on the connection fails
        /// 	@param s invoking object
        /// </summary>
        void closeHandler(object s);


        /// <summary>
        /// 	This method is called by the connection when a meaningful event has been
        /// 	read from the connection and the connection needs a handler to do
        /// 	something with it.
        /// 	@param evt event object to handle
        /// </summary>
        void readEventHandler(fBaseEvent evt);


        /// <summary>
        /// 	Returns the connection name that the handler has been allocated too.
        /// 	@return connection name
        /// </summary>
        string getName();
    }
}
