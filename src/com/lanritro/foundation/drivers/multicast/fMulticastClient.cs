/*
 * Links one multicast stream to its server's reliable connection: control messages arriving on
 * that connection are decoded by readOOBMessage, and replies such as acks, missing-packet
 * requests, sync state and readiness go back over the same connection's eventOut. The multicast
 * receiver is not made in the constructor; the first key-change message creates it with that key,
 * and later key-change messages schedule key switches on it. The statistics getters return 0, and
 * getInputStream null, while no receiver exists. close sends a reset notice, shuts the receiver
 * and drops it, and both receivedReset and reset lead there, so a later key-change message builds
 * a fresh receiver.
 */
using System;
using System.IO;
using System.Collections;
using com.lanritro.foundation.io;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.drivers.configuration;
using com.lanritro.foundation.drivers.multicast;
using com.lanritro.foundation.drivers.multicast.client;
using com.lanritro.foundation.drivers.multicast.crypto;
using System.Net;

namespace com.lanritro.foundation.drivers.multicast {
    /// <summary>
    /// Multicast Client
    /// 
    /// This class holds the connection to a multicast endpoint and reliable connection
    /// to its associated master server
    /// 
    /// No public members
    /// </summary>
    internal class fMulticastClient : fMulticastReceiverManager, fBufferSynchronisation {
        // Reliable Connection Out
        private fConnection myReliableOutput;
        // MulticastReceiver instance
        private fMulticastReceiver myMulticastReceiver;
        // StreamId
        private short myStreamId;
        private fAsyncReadListener myListener;
        /// <summary>
        /// Set by a session-cookie message; passed to the receiver when it is created and again
        /// with each scheduled key change.
        /// </summary>
        private byte[] myCRCCookie;
        /// <summary>
        /// Built from the cookie and a digest name sent in the same message; given to the receiver
        /// at creation and whenever a new cookie arrives while it exists.
        /// </summary>
        private fDigest myDigest;
        private fMulticastConfig myConfig;

        /// <summary>
        /// Creates a new MulticastClient
        /// </summary>
        /// <param name="streamId">The streamId to consider</param>
        /// <param name="config">The multicast configuration</param>
        /// <param name="reliableOutput">The reliable out stream</param>
        /// <param name="eventListener">The async event listener</param>
        public fMulticastClient(short streamId, fMulticastConfig config, fConnection reliableOutput, fAsyncReadListener eventListener) {
            myStreamId = streamId;
            myConfig = config;
            myListener = eventListener;
            myReliableOutput = reliableOutput;
        }
        /// <summary>
        /// Identifies the group endpoint as address:port, without the stream id.
        /// </summary>
        public String getId() { return myConfig.getMulticastAddress()+":"+myConfig.getActivePort(); }
        public short getStreamId() { return myStreamId; }
        /// <summary>
        /// Get the received messages
        /// </summary>
        /// <returns>Number of messages received</returns>
        public int getReceived() {
            if (myMulticastReceiver != null) {
                return myMulticastReceiver.getReceivedBuffers();
            }
            return 0;
        }
        /// <summary>
        /// Get the missed packets
        /// </summary>
        /// <returns>Number of messages missed</returns>
        public int getMissedPackets() {
            if (myMulticastReceiver != null) {
                return myMulticastReceiver.getMissedBuffers();
            }
            return 0;
        }
        /// <summary>
        /// Get the number of duplicate packets
        /// </summary>
        /// <returns></returns>
        public int getDuplicatePackets() {
            if (myMulticastReceiver != null) {
                return myMulticastReceiver.getDuplicateBuffers();
            }
            return 0;
        }
        /// <summary>
        /// Get the amount of network traffic
        /// </summary>
        /// <returns>Number of bytes</returns>
        public long getBytesReceived() {
            if (myMulticastReceiver != null) {
                return myMulticastReceiver.getBytesReceived();
            }
            return 0;
        }
        /// <summary>
        /// Get the InputStream associated with this multicast connection
        /// </summary>
        /// <returns>InputStream instance if there is an active connection, null otherwise</returns>
        public Stream getInputStream() {
            if(myMulticastReceiver != null) {
                return myMulticastReceiver.getInputStream();
            }
            return null;
        }
        public int getQueueSize() {
            if(myMulticastReceiver != null) {
                return myMulticastReceiver.getQueueSize();
            }
            return 0;
        }
        public void receivedReset() {
            // A reset reported from the receiver side tears the receiver down; a later key-change
            // message creates a new one.
            close();
        }
        public void bindingToServer(System.Net.IPEndPoint endPoint) {}
        public void sendAck(long packetId) {
            // The ack carries the packet id as a long payload on the reliable connection.
            fMulticastConstants.sendOOBPacket(myReliableOutput.eventOut,
                myMulticastReceiver.getStreamId(),
                fMulticastConstants.sAck,
                packetId);
        }
        public void missingPacket(long packetId, BitArray map) {
            byte[] missingPackets = null;
            int count = 0;

            // With no map, a single zero byte is sent as the bitmap and count stays 0 for the log.
            if (map == null) {
                // All missing, use compact byte[]
                missingPackets = new byte[1];
            } else {
                // Build byte[] to represent hole
                missingPackets = new byte[((map.Length/8)+1)];
                // The array holds map.Length/8+1 bytes, one more than needed when the length is a
                // multiple of 8, and bits are packed from the last byte backwards.
                for (int i=0;i<map.Length;i++) {
                    if (map.Get(i)) {
                        count++;
                        // Entry i goes to byte Length-(i/8+1), bit i%8. For a 10-entry map with
                        // entries 0 and 9 set, the array has 2 bytes: entry 0 sets bit 0 of byte 1
                        // and entry 9 sets bit 1 of byte 0, giving {0x02, 0x01} and count 2.
                        int bit = missingPackets.Length-((i/8)+1);
                        missingPackets[bit] = (byte)(missingPackets[bit] | (1 << (i % 8)));
                    }
                }
            }
            if(fMulticastConstants.sDebug) { 
                fMulticastConstants.log("Missing packets from "+packetId+" No."+count);
            }
            // The request carries the starting packet id, then the bitmap as a byte array.
            fMulticastConstants.sendOOBPacket(myReliableOutput.eventOut, myMulticastReceiver.getStreamId(), fMulticastConstants.sMissedPacketRequest, packetId, missingPackets);
        }
        public void lockedToStream() {}
        /// <summary>
        /// Reads an OOB message from the socket and process it
        /// accordingly
        /// </summary>
        /// <param name="connection">Active connection to read from</param>
        public void readOOBMessage(fConnection connection, short streamId) {
            try {
                fEventInputStream inStream = connection.getInputStream();
                byte command;
                // Holding the stream lock across the command byte and its payload keeps one
                // message's fields read together; each case reads exactly the fields its command
                // carries so the next message starts aligned.
                lock (inStream) {
                    command = inStream.readByte();
                    switch (command) {
                        case fMulticastConstants.sReset:
                            // A reset closes the whole reliable connection, not just the multicast
                            // receiver.
                            connection.close();
                            break;
                        case fMulticastConstants.sRetransmittedPacket:
                            byte[] tmpBuf = inStream.readByteArray();
                            // The retransmitted bytes are wrapped as a packet and pushed straight
                            // into the receiver's buffer manager, without the socket source check.
                            fBuffer buf = new fBuffer(tmpBuf);
                            myMulticastReceiver.pushToBuffer(buf);
                            break;
                        case fMulticastConstants.sMissedPacketRequest: // ignore for client
                            // These requests go from client to master, so the id and bitmap are
                            // read only to skip past them.
                            inStream.readLong();
                            inStream.readByteArray();
                            break;
                        case fMulticastConstants.sChangeEncodingKey:
                            long applyAt = inStream.readLong();
                            byte[] arr = inStream.readByteArray();
                            // The first key message creates the receiver with this key as its
                            // initial key, using the cookie and digest held at that moment;
                            // applyAt is not used in this case.
                            if(myMulticastReceiver == null ) {
                                myMulticastReceiver = new fMulticastReceiver(myStreamId,
                                                                            myConfig,
                                                                            this,
                                                                            arr, //initial codes
                                                                            myListener,
                                                                            this,
                                                                            myCRCCookie,
                                                                            myReliableOutput.getDriver());
                                myMulticastReceiver.setCRCSessionCookie(myDigest);
                            } else {
                                // Later keys are queued in the input stream, which switches the
                                // decoder when a packet whose id equals applyAt arrives.
                                myMulticastReceiver.changeEncodingKey(applyAt, arr, myCRCCookie);
                            }

                            break;
                        case fMulticastConstants.sSessionCookie:
                            myCRCCookie = inStream.readByteArray();
                            // Reads the cookie, then a string naming the digest type.
                            myDigest = fCryptoHelper.getDigest(inStream.readString(), myCRCCookie);
                            if (myMulticastReceiver != null) {
                                myMulticastReceiver.setCRCSessionCookie(myDigest);
                            }
                            break;
                        case fMulticastConstants.sExpectingId:
                            // Sets the latest packet id the buffer manager should expect.
                            myMulticastReceiver.setLastBroadcastMessage(inStream.readLong());
                            break;
                        case fMulticastConstants.sRecoveryComplete:
                            if(fMulticastConstants.sDebug) { 
                                fMulticastConstants.log("Missing packet completed received from master,... rescanning");
                            }
                            // The receiver sends an ack if it has an ack monitor, completes the
                            // missing-packet task, then rescans for gaps still open.
                            myMulticastReceiver.recoveryComplete();
                            break;
                        // ignore
                        case fMulticastConstants.sInSync:
                        // These commands carry no payload, so nothing more is read.
                        case fMulticastConstants.sOutSync:
                        case fMulticastConstants.sOOBReady:
                        case fMulticastConstants.sOOBReset:
                            break;
                        default:
                            // An unknown command closes only the multicast receiver; any payload
                            // it had is left unread in the stream.
                            close();
                            break;
                    }
                }
            } catch (Exception e) {
                fLogger.println(fLogger.sFatal, e);
                // Any read or handling failure closes the reliable connection.
                connection.close();
            }
        }
        /// <summary>
        /// Closes the underlying multicast connection
        /// </summary>
        public void close() {
            if(myMulticastReceiver!=null) {
                // The reset notice takes the stream id from the receiver, so it must be sent
                // before the field is cleared.
                removeOOBHandler();
                myMulticastReceiver.close();
                myMulticastReceiver = null;
            }
        }
        /// <summary>
        /// Notifies the master that the buffers are in sync
        /// </summary>
        public void buffersInSync() {
            // A null byte array payload writes only the header, stream id and command.
            fMulticastConstants.sendOOBPacket(myReliableOutput.eventOut, myMulticastReceiver.getStreamId(), fMulticastConstants.sInSync, null);
        }
        public void buffersOutOfSync() {
            fMulticastConstants.sendOOBPacket(myReliableOutput.eventOut, myMulticastReceiver.getStreamId(), fMulticastConstants.sOutSync, null);
        }
        public void reset() {
            close();
        }
        public void expectingMessage(long bufferId) {
            fMulticastConstants.sendOOBPacket(myReliableOutput.eventOut, myMulticastReceiver.getStreamId(), fMulticastConstants.sExpectingId, bufferId);
        }
        public void removeOOBHandler() {
            fMulticastConstants.sendOOBPacket(myReliableOutput.eventOut, myMulticastReceiver.getStreamId(), fMulticastConstants.sOOBReset, null);
        }
        public void sendReady() {
            // Uses the client's own stream id, so it works before any receiver exists.
            fMulticastConstants.sendOOBPacket(myReliableOutput.eventOut, myStreamId, fMulticastConstants.sOOBReady, null);
        }
    }
}
