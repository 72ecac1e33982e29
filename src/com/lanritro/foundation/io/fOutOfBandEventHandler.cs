namespace com.lanritro.foundation.io
{
    /// <summary>
    /// 	Serverside class handler that allows a connection to be handed off to a
    /// 	function that has a different type of life cycle and different requirements
    /// 	such as swapping the connection from a driver socket to a storage location
    /// 	or to a pseudo-driver for file transfer such as ftp.
    /// 	<br>
    /// 		This allows connections to be torn down and the connection re-wired to an
    /// 		entirely different mechanism with state clean up and discardability.
    /// 	</br>
    /// </summary>
    public interface fOutOfBandEventHandler
    {
        /// <summary>
        /// 	The server is being asked to handle an out of band request and needs to
        /// 	handle the request somewhere
        /// 	@param connection the new incoming connection made by the client that
        /// 	needs handling for its new state
        /// </summary>
        void handleRequest(fConnection connection);
    }
}
