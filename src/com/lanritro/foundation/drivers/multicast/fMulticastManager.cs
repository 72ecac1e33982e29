using System;
using System.Collections.Generic;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.foundation.drivers.configuration;
using com.lanritro.foundation.drivers.multicast;

namespace com.lanritro.foundation.drivers.multicast {
    /// <summary>
    /// Multicast Manager
    /// 
    /// This class holds all active multicast connections identified using the multicast 
    /// stream id. Once a connection is detected from a server, the multicast connection 
    /// stays active until it is determines that with network load and CPU, the connection 
    /// is still valuable, at which point it is closed. This is also the EventInput stream
    /// proxy. All OOB messages are redirected here for handling
    /// 
    /// No public members
    /// </summary>
	internal class fMulticastManager : fOutOfBandEventHandler {
		private static fMulticastManager myManager = null;
        /// <summary>
        /// Holds at most one client per stream id, because createReceiver first removes any
        /// existing one.
        /// </summary>
        private readonly HashSet<fMulticastClient> myClients;
        private short uniqueStreamId;

		private fMulticastManager () {
            myClients = new HashSet<fMulticastClient>();
		}

        /// <summary>
        /// Get the singleton instance of the Multicast manager
        /// </summary>
        /// <returns>A singleton instance of MulticastManager</returns>
		public static fMulticastManager getInstance () {
			// Lazy creation without a lock; concurrent first calls can each create a manager.
			return myManager ?? (myManager = new fMulticastManager());
		}

        /// <summary>
        /// Handle an OOB packet from the server
        /// </summary>
        /// <param name="connection">An active connection</param>
		public void handleRequest (fConnection connection) {
            try {
                fEventInputStream input = connection.getInputStream();
                // Reads the stream id and the whole command under the input lock so frames from
                // different threads don't interleave.
                lock (input) {
                    short streamId = connection.getInputStream().readShort();
                    fMulticastClient receiver;
                    lock(myClients) {
                        receiver = findReceiver(streamId);
                        if(receiver != null) {
                            receiver.readOOBMessage(connection, streamId);
                        } else {
                            // With no client for this id, the payload still has to be read so the
                            // next frame starts at the right byte.
                            clearStream(input, connection);
                        }
                    }

                }
            }catch(Exception e) {
                fLogger.println(e);
            }
        }
        /// <summary>
        /// Create a multicast client
        /// </summary>
        /// <param name="streamId">The multicast streamId of this client</param>
        /// <param name="config">The multicast configuration</param>
        /// <param name="recoveryStream">The connection to send recovery data on</param>
        /// <param name="listener">The async event listener</param>
        /// <returns>A new Multicast client instance</returns>
        public fMulticastClient createReceiver(short streamId,
                                fMulticastConfig config,
                                fConnection recoveryStream,
                                fAsyncReadListener listener) {
            //Just to be sure remove any stale duplicate receivers
            removeReceiver(streamId);
            
            fMulticastClient c = new fMulticastClient(streamId, config,recoveryStream, listener);
            lock (myClients) {
                myClients.Add(c);
            }
            return c;
        }
        /// <summary>
        /// Find a multicast client
        /// </summary>
        /// <param name="streamId">The id of the stream</param>
        /// <returns>An instance of a multicast client, null if non exists for the specified stream id</returns>
        public fMulticastClient findReceiver(short streamId) {
            // The caller has to hold the myClients lock; otherwise concurrent changes can break
            // enumeration.
            foreach(fMulticastClient client in myClients) {
                if(client.getStreamId() == streamId) {
                    return client;
                }
            }
            return null;
        }
        /// <summary>
        /// Remove or shutdown a multicast client
        /// </summary>
        /// <param name="streamId">The stream to remove</param>
        public void removeReceiver(short streamId) {
            lock (myClients) {
                foreach (fMulticastClient client in myClients) {
                    if (client.getStreamId() == streamId) {
                        // Returning right after removal keeps the enumerator from being used after
                        // the set was changed.
                        myClients.Remove(client);
                        client.close();
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Get a unique stream id this is not used by any other multicast
        /// components
        /// </summary>
        /// <returns>A new Unique stream id</returns>
        public short getUniqueStreamId() {
            // Not synchronised, and wraps from 32767 to -32768 on overflow.
            return uniqueStreamId++;
        }

        private void clearStream(fEventInputStream stream, fConnection connection) {
            // Payload sizes here have to match readOOBMessage for each command, or the stream
            // falls out of alignment.
            byte command = stream.readByte();
            switch (command) {
                case fMulticastConstants.sReset:
                    connection.close();
                    break;
                case fMulticastConstants.sRetransmittedPacket:
                    stream.readByteArray();
                    break;
                case fMulticastConstants.sMissedPacketRequest:
                    stream.readLong();
                    stream.readByteArray();
                    break;
                case fMulticastConstants.sChangeEncodingKey:
                    stream.readLong();
                    stream.readByteArray();
                    break;
                case fMulticastConstants.sSessionCookie:
                    stream.readByteArray();
                    stream.readString();
                    break;
                case fMulticastConstants.sExpectingId:
                    stream.readLong();
                    break;
                // ignore
                case fMulticastConstants.sInSync:
                case fMulticastConstants.sOutSync:
                case fMulticastConstants.sOOBReady:
                case fMulticastConstants.sOOBReset:
                // Unknown commands fall through with no read, which can leave later frames
                // misaligned.
                case fMulticastConstants.sRecoveryComplete:
                    break;
            }
        }
	}
}
