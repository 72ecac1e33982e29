using com.lanritro.foundation.drivers;

namespace com.lanritro.foundation.io
{
    /// <summary>
    /// One call gives one connection. The driver factory supplies the transport, and the event
    /// factory turns bytes into events. bufSize, compression and the client version are fixed when
    /// the connection is made.
    /// </summary>
    public interface fConnectionFactory
    {
        /// <summary>
        /// 	This method establishes a connection and returns an fConnection object used
        /// 	to manipulate that connection.
        /// 	@param driverFactory a driverfactory for this connection
        /// 	@param eventFactory an event factory required for transcription of Event
        /// 	Objects between publisher and consumer
        /// 	@param bufSize the size of buffer to store data in
        /// 	@param enableCompression should this connection be compressible
        /// 	@param version version of the client connecting to the system
        /// 	@return an fConnection object used to manipulate the active connected
        /// 	@see fClientDriver
        /// 	@see fConnection
        /// </summary>
        fConnection establishConnection(fDriverFactory driverFactory, fBaseEventFactory eventFactory, int bufSize,
                                        bool enableCompression, int version);
    }
}
