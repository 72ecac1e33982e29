using System;

namespace com.lanritro.foundation.security.sasl
{
    /// <summary>
    /// 	SASL client-side support.
    /// 
    /// 	@since 1.4
    /// </summary>
    public interface fSaslClient
    {
        /// <summary>
        /// 	Does the sasl client have an initial response to send before processing
        /// 	challenges from teh server.
        /// 	@return
        /// </summary>
        bool hasInitialResponse();

        /// <summary>
        /// 	checks if the sasl client believes the client has processed the challenges
        /// 	and completed the sasl handshake.
        /// 	@return boolean have we finished.
        /// </summary>
        bool isComplete();

        /// <summary>
        /// 	Processes a given sasl challenge from the server based on the mechanism
        /// 	used
        /// 	@param challenge the challenge of type mechanism
        /// 	@return byte[] a response based on this round of challenges
        /// </summary>
        byte[] evaluateChallenge(byte[] challenge);

        /// <summary>
        /// 	Returns the name of the defined sasl mechanism
        /// 	@return String mechanism
        /// </summary>
        String getMechanismName();

        /// <summary>
        /// 	dispose the client
        /// </summary>
        void dispose();
    }
}
