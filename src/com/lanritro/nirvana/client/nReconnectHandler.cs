namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// Each callback receives the nSession concerned. The value that tryAgain returns decides
    /// whether connecting is retried or given up.
    /// </summary>
    public interface nReconnectHandler
    {
        /// <summary>
        /// 	Called when the server forces a disconnect
        /// 	@param anSession
        /// </summary>
        void disconnected(nSession anSession);

        /// <summary>
        /// 	Called when the server forces a reconnect
        /// 	@param anSession
        /// </summary>
        void reconnected(nSession anSession);

        /// <summary>
        /// 	Called when the server is unavailable and the client wants to ascertain if
        /// 	it wants to retry or give up after failing to connect.
        /// 	@param anSession
        /// 	@return
        /// </summary>
        bool tryAgain(nSession anSession);
    }
}
