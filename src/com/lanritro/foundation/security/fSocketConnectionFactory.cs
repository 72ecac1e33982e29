using System.Net.Sockets;

namespace com.lanritro.foundation.security
{
    /// <summary>
    /// Receives a Socket that the caller has already created, together with the host and port to
    /// connect it to.
    /// </summary>
    public interface fSocketConnectionFactory
    {
        /// <summary>
        /// 	Create a secure socket or do whatever you want with this function (only if
        /// 	you have a premium license)
        /// 	@param socket
        /// 	@param host
        /// 	@param port
        /// </summary>
        void connect(Socket socket, string host, int port);
    }
}
