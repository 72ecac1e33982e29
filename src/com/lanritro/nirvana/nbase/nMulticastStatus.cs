using System;
using System.Text;

namespace com.lanritro.nirvana.nbase
{
    using System;
    using com.lanritro.foundation.io;

    /// <summary>
    /// Object that represents a view of an interface
    /// </summary>
    public class nMulticastStatus : nInterfaceStatus
    {
        public nMulticastStatus(nInterfaceStatus istatus)
        {
            // Shares the dictionary instance with the source status rather than copying it.
            myData = istatus.myData;
        }

        /// <summary>
        /// @return the bytes sent by this multicast interface - includes headers
        /// </summary>
        public int getBytesSent()
        {
            return myData.getInt(sBytesSent);
        }

        /// <summary>
        /// @return the multicast name
        /// </summary>
        public String getMulticastName()
        {
            return myData.getString(sMulName);
        }

        /// <summary>
        /// @return the number of reset pings that have been sent
        /// </summary>
        public int getResetsSent()
        {
            return myData.getInt(sResetsSent);
        }

        /// <summary>
        /// @return the number of packets that have been retransmitted
        /// </summary>
        public int getRetransmittedPackets()
        {
            return myData.getInt(sRetransmittedPackets);
        }

        /// <summary>
        /// @return the total number of packets sent by this interface
        /// </summary>
        public int getTotalPacketsSent()
        {
            return myData.getInt(sTotalPacketsSent);
        }

        /// <summary>
        /// @return the number of multicast packets in the buffer
        /// </summary>
        public int getUnackedPacketQueueSize()
        {
            return myData.getInt(sUnackedEventQueue);
        }

        public int getConnectedClients()
        {
            return myData.getInt(sCurrentConnections);
        }

        public String getResourceName()
        {
            return myData.getString(sResourceName);
        }

        /// <summary>
        /// Keys "f"-"m" overlap the base class keys, so the same entry is read under the multicast
        /// meaning here and the base meaning there.
        /// </summary>
        private static readonly byte[] sBytesSent = encoding.GetBytes("f");
        private static readonly byte[] sMulName = encoding.GetBytes("g");
        private static readonly byte[] sUnackedEventQueue = encoding.GetBytes("h");
        private static readonly byte[] sResetsSent = encoding.GetBytes("i");
        private static readonly byte[] sRetransmittedPackets = encoding.GetBytes("j");
        private static readonly byte[] sTotalPacketsSent = encoding.GetBytes("k");
        private static readonly byte[] sCurrentConnections = encoding.GetBytes("l");
        private static readonly byte[] sResourceName = encoding.GetBytes("m");
    }
}
