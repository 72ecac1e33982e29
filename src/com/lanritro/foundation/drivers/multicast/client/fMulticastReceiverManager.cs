using System.Collections;
using System.Net;

namespace com.lanritro.foundation.drivers.multicast.client
{
    /// <summary>
    /// 	The management interface for a Multicast Receiver driver for 
    /// 	UM.jNginva
    /// 	@version $Revision: 1.1 $
    /// </summary>
    public interface fMulticastReceiverManager
    {
        /// <summary>
        /// 	The packet received is before what is expected in the stream possibly because
        /// 	the RVD has just been restarted behind the scenes of the driver. This method
        /// 	can then attempt to resynch the stream so that they are back in line
        /// </summary>
        void receivedReset();

        /// <summary>
        /// 	Sometimes it is necessary to tell the RVD what packets are missed in the
        /// 	stream. This method will be called when a packet has been missed so that it
        /// 	can be tracked and resent from the RVD via the multicast stream
        /// 	@param packetId the packet we missed out on
        /// </summary>
        void missingPacket(long packetId, BitArray map);

        /// <summary>
        /// 	When the driver initially connects up to the RVD this method will be called
        /// 	so it can be managed also, this is about to happen.
        /// 	@param serverAddress the IPAddress:port combo for the RVD AsyncServerSocket
        /// </summary>
        void bindingToServer(IPEndPoint serverAddress);

        /// <summary>
        /// 	When a packet has been processed and sent to the event queue this method
        /// 	will be called with the packetId of that processed packet so that it can
        /// 	be used to build up the sequence of packets and do book keeping for the
        /// 	RVD stream
        /// 	@param packetId the packet id succesfully processed
        /// </summary>
        void sendAck(long packetId);

        /// <summary>
        /// 	When the driver has managed to track the stream properly this method will
        /// 	be called to say that the driver is now tracking the stream correctly and
        /// 	expecting the next message from the RVD.
        /// </summary>
        void lockedToStream();

        /// <summary>
        /// 	Called to tell the management class what packet it is expecting so that it
        /// 	can monitor the stream and report correct ordering
        /// 	@param expectedId the eventid expected from the RVD stream
        /// </summary>
        void expectingMessage(long expectedId);
    }
}
