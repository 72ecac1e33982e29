namespace com.lanritro.foundation.security.sasl
{
    /// <summary>
    /// 	SASL client-side and server-side support.
    /// </summary>
    public interface fSasl
    {
        /// <summary>
        /// 	Creates/initializes a Sasl client
        /// 	@param mechnames the names of the sasl mechanisms to try in order and the
        /// 	first
        /// 	@param protocol the protocol being used
        /// 	@param serverName the name of the server
        /// 	@param cbh handler for any callbacks which may be issued by the mechanism
        /// 	@return a Sasl client object to process Sasl challenges @throws
        /// 	fSaslException when a Sasl client can't be created properly.
        /// </summary>
        fSaslClient createSaslClient(MechNames[] mechnames, string protocol, string serverName, fAuthCredential cbh);
    }
}
