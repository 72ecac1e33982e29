using System;
using com.lanritro.foundation.io;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.drivers.multicast;

namespace com.lanritro.foundation.drivers.multicast {
    internal class fMulticastConstants {
        // Stream lock marker
        // 8 255 0 255 0
        public static readonly byte[] sMyMarker = setupMarker();
        // Reset packet
        public const byte sReset = 0;
        // Retransmitted packet MASTER->CLIENT
        public const byte sRetransmittedPacket = 1;
        // Request for missed packet CLIENT->MASTER
        public const byte sMissedPacketRequest = 2;
        // Signal that the client is in sync
        public const byte sInSync = 3;
        // Signal that the client is out of sync
        public const byte sOutSync = 4;
        // Signal that the client is ready to reciev multicast packets
        public const byte sOOBReady = 5;
        // Signal that the client is resetting the multicast connection
        public const byte sOOBReset = 6;
        // Change an encoding key
        public const byte sChangeEncodingKey = 7;
        // Signal a new session cookie
        public const byte sSessionCookie = 8;
        // Signal which packet is expected in the event of a missing packet
        public const byte sExpectingId = 9;
        // Signal that a client has completed a recovery event
        public const byte sRecoveryComplete = 10;
        // Signal an Ack
        public const byte sAck = 11;
        /// <summary>
        /// Builds the marker that signals the start of the stream data
        /// </summary>
        private static byte[] setupMarker() {
            byte[] a = new byte[5];
            a[0] = 8;
            a[1] = 255;
            a[2] = 0;
            a[3] = 255;
            a[4] = 0;
            return a;
        }
        /// <summary>
        /// Sends an OOB packet to a server notifying it of a stream state change
        /// </summary>
        /// <param name="stream">The stream to notify</param>
        /// <param name="streamId">The stream id the change refers to</param>
        /// <param name="command">The command to send</param>
        public static void sendOOBPacket(fEventOutputStream stream, short streamId, byte command, long payload) {
            // Every OOB frame is an int 121, then the stream id, the command and the payload. The
            // lock keeps concurrent senders from interleaving frames.
            lock (stream) {
                try {
                    stream.writeInt(121);
                    stream.writeShort(streamId);
                    stream.writeByte(command);
                    stream.writeLong(payload);
                    stream.flush();
                } catch (Exception e) {
                    log(e.Message);
                    try {
                        stream.close();
                    } catch (Exception e1) {
                        log(e1.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Sends an OOB packet to a server notifying it of a stream state change
        /// </summary>
        /// <param name="stream">The stream to notify</param>
        /// <param name="streamId">The stream id the change refers to</param>
        /// <param name="command">The command to send</param>
        public static void sendOOBPacket(fEventOutputStream stream, short streamId, byte command, byte[] payload) {
            lock (stream) {
                try {
                    stream.writeInt(121);
                    stream.writeShort(streamId);
                    stream.writeByte(command);
                    // A null payload sends the header only, as the sInSync and sOOBReset signals
                    // do.
                    if (payload != null) {
                        stream.writeByteArray(payload);
                    }
                    stream.flush();
                } catch (Exception e) {
                    log(e.Message);
                    try {
                        stream.close();
                    } catch (Exception e1) {
                        log(e1.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Sends an OOB packet to a server notifying it of a stream state change
        /// </summary>
        /// <param name="stream">The stream to notify</param>
        /// <param name="streamId">The stream id the change refers to</param>
        /// <param name="command">The command to send</param>
        public static void sendOOBPacket(fEventOutputStream stream, short streamId, byte command, byte[] payload, String str) {
            lock (stream) {
                try {
                    stream.writeInt(121);
                    stream.writeShort(streamId);
                    stream.writeByte(command);
                    // Unlike the two-argument overload, a null payload is not checked here.
                    stream.writeByteArray(payload);
                    stream.writeString(str);
                    stream.flush();
                } catch (Exception e) {
                    log(e.Message);
                    try {
                        stream.close();
                    } catch (Exception e1) {
                        log(e1.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Sends an OOB packet to a server notifying it of a stream state change
        /// </summary>
        /// <param name="stream">The stream to notify</param>
        /// <param name="streamId">The stream id the change refers to</param>
        /// <param name="command">The command to send</param>
        public static void sendOOBPacket(fEventOutputStream stream, short streamId, byte command, long id, byte[] payload) {
            lock (stream) {
                try {
                    stream.writeInt(121);
                    stream.writeShort(streamId);
                    stream.writeByte(command);
                    stream.writeLong(id);
                    stream.writeByteArray(payload);
                    stream.flush();
                } catch (Exception e) {
                    log(e.Message);
                    try {
                        stream.close();
                    } catch (Exception e1) {
                        log(e1.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Sends an OOB packet to a server notifying it of a stream state change
        /// </summary>
        /// <param name="stream">The stream to notify</param>
        /// <param name="streamId">The stream id the change refers to</param>
        /// <param name="command">The command to send</param>
        public static void sendOOBPacketNoFlush(fEventOutputStream stream, short streamId, byte command, byte[] payload) {
            // Writes the frame without flushing; the caller has to flush afterwards or the frame
            // can stay buffered.
            lock (stream) {
                try {
                    stream.writeInt(121);
                    stream.writeShort(streamId);
                    stream.writeByte(command);
                    if (payload != null) {
                        stream.writeByteArray(payload);
                    }
                } catch (Exception e) {
                    log(e.Message);
                    try {
                        stream.close();
                    } catch (Exception e1) {
                        log(e1.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Logs a message with the local log
        /// </summary>
        /// <param name="msg">The message to log</param>
        public static void log(String msg) {
            fLogger.println(fLogger.sInformative, "Multicast>> " + msg);
        }
        /// <summary>
        /// When set, enables verbose tracing through log.
        /// </summary>
        public static bool sDebug = false;
        /// <summary>
        /// Delay value in the units of fTimer.currentTimeMillis, so 30000 is 30 seconds if those
        /// units are milliseconds.
        /// </summary>
        public static long sOutputBufferRemovalDelay = 30000;
    }
}
