namespace com.lanritro.foundation.io
{
    /// <summary>
    /// 	@version $Revision: 1.2 $
    /// </summary>
    public interface fReconnectionHandler
    {
        /// <summary>
        /// 	@param connection
        /// </summary>
        void reconnect(fBaseConnection connection);
    }
}
