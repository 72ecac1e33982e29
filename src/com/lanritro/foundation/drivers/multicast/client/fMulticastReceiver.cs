using System;
using System.Net;
using System.Net.Sockets;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.util;
using com.lanritro.foundation.drivers.multicast;
using com.lanritro.foundation.drivers.multicast.crypto;
using com.lanritro.foundation.drivers.configuration;

namespace com.lanritro.foundation.drivers.multicast.client {
    /// <summary>
    /// Multicast Reciever
    /// 
    /// This class is the physical multicast adapter
    /// 
    /// No public members
    /// </summary>
    internal class fMulticastReceiver {
        // Flags
        private bool isRunning;
        private long myRejectedPacketCount;
        private Socket myMulticast;
        private String myName;
        private short myStreamId;
        private fDigest myDigest;
        private long bytesReceived;

        private fMissingPacketTask myMissingPacketTask;
        private fLastBufferMonitorTask lastBufferIn;
        /// <summary>
        /// Seeded from the clock so clients started together pick different ack counts.
        /// </summary>
        private static Random sRandom = new Random((int)fTimer.currentTimeMillis());
        private fMulticastReceiverManager myManager;
        private fMulticastInputStream myIn;
        private fBufferManager myBuffers;
        private fMulticastConfig myConfig;
        // Connection details
        private IPEndPoint mySource;
        private bool broadcastMode;
        private bool sendAck;
        private int myNextAckCount;
        public static bool runAsync = true;


        /// <summary>
        /// Creates a new instance of a MulticastClient
        /// </summary>
        /// <param name="streamId">The multicast stream id</param>
        /// <param name="config">The multicast config</param>
        /// <param name="manager">The parent manager</param>
        /// <param name="initialKey">The initial encoding key</param>
        /// <param name="listener">The async event buffer</param>
        /// <param name="bufferSyncListener">The buffer sync notifier</param>
        /// <param name="cookie">The session cookie</param>
        /// <param name="driver">The sync connection that can be used to steal interface addresses from</param>
        public fMulticastReceiver(short streamId, 
                                  fMulticastConfig config, 
                                  fMulticastReceiverManager manager, 
                                  byte[] initialKey, 
                                  fAsyncReadListener listener, 
                                  fBufferSynchronisation bufferSyncListener, 
                                  byte[] cookie,
                                  fDriver driver) {
            myConfig = config;
            myName = myConfig.getMulticastAddress() + ":" + myConfig.getActivePort() + ":" + streamId;
            myStreamId = streamId;
            myManager = manager;
            isRunning = true;
            myNextAckCount = 0;
            // Ahem, got to promote fairness in Ack's sent :)
            while (myNextAckCount <= 0) {
                int winSize = myConfig.getAckWindowSize();
                if (winSize < 100) {
                    winSize = winSize/2;
                } else {
                    winSize = 100;
                }
                // Random.Next throws if its argument is negative; a window of 0 or 1 gives Next(0)
                // or Next(1), which return 0, plus 100.
                myNextAckCount = sRandom.Next(myConfig.getAckWindowSize() - winSize) + 100;
            }
            IPAddress localAddress = null;
            IPAddress myMulticastAddr = IPAddress.Parse(myConfig.getMulticastAddress());
            EndPoint myEndPoint = null;
            
            //Binding to specific adapter requested
            if (myConfig.getLocalBindingAdapter() != null && myConfig.getLocalBindingAdapter().Length > 0) {
                try {
                    localAddress = fResolveLocalInterface.resolveLocalInterface(myConfig.getLocalBindingAdapter(),
                                                                           myMulticastAddr.AddressFamily == AddressFamily.InterNetworkV6);
                } catch (Exception) {
                    if (fMulticastConstants.sDebug) {
                        fMulticastConstants.log("Could not find Binding adapter: " + myConfig.getLocalBindingAdapter());
                    }
                }
            //Copy adapter of existing driver connection
            } else {
                localAddress = fResolveLocalInterface.resolveLocalInterface(driver,
                                                                           myMulticastAddr.AddressFamily == AddressFamily.InterNetworkV6);
            }
    
            if (fMulticastConstants.sDebug) {
                fMulticastConstants.log("Binding multicast adapter to " + (localAddress != null ? localAddress.ToString() : "Null"));
            }

            // The socket family follows the local address when there is one, otherwise the group
            // address.
            if ((localAddress != null ? localAddress.AddressFamily : myMulticastAddr.AddressFamily) == AddressFamily.InterNetworkV6) {
                myMulticast = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
            } else {
                myMulticast = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            }
            // Address reuse lets several receivers on one host bind the same port.
            myMulticast.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            if (localAddress != null) {
                // The port is bound on every address, as a socket bound to a unicast address gets
                // no group datagrams on Linux; the group is joined on the local interface below.
                myEndPoint = new IPEndPoint(myMulticast.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, myConfig.getActivePort());
                myMulticast.Bind(myEndPoint);

            }
            if (myMulticastAddr.AddressFamily == AddressFamily.InterNetworkV6) {
                myMulticast.SetSocketOption(SocketOptionLevel.IPv6,
                    SocketOptionName.AddMembership,
                    new IPv6MulticastOption(myMulticastAddr));
            } else {
                myMulticast.SetSocketOption(SocketOptionLevel.IP,
                    SocketOptionName.AddMembership,
                    new MulticastOption(myMulticastAddr, localAddress ?? IPAddress.Any));
            }
            myMulticast.ReceiveBufferSize = myConfig.getAdapeterBufferSize();
            // Only datagrams from this exact sender address and port are accepted; processPacket
            // counts the rest as rejected.
            mySource = new IPEndPoint(IPAddress.Parse(myConfig.getBindingAdapter()), myConfig.getActivePort());
            // The encryption level indexes the type table, so it has to lie within
            // sEncryptionType.
            fBufferDecoder decoder = fCryptoHelper.getDecoder(fMulticastConfig.sEncryptionType[myConfig.getEncryptionLevel()], initialKey,cookie);
            myIn = new fMulticastInputStream(manager, decoder, listener);
            myBuffers = new fBufferManager(myIn, bufferSyncListener, myConfig.getOutstandingPacketsQueueSize());
            myMissingPacketTask = new fMissingPacketTask(myManager,myBuffers);
            // Packet Configuration
            if (myConfig.getMode() != fMulticastConfig.sBroadcast) {
                sendAck = myConfig.getMode() == fMulticastConfig.sAckMode;
                lastBufferIn = new fLastBufferMonitorTask(myManager, myBuffers, myMissingPacketTask, myConfig);
                broadcastMode = false;
            } else {
                sendAck = false;
                lastBufferIn = null;
                broadcastMode = true;
            }
            SocketAsyncEventArgs receiveEventArgs = new SocketAsyncEventArgs();

            // Datagrams larger than the packet size are truncated by the socket.
            receiveEventArgs.SetBuffer(new byte[myConfig.getPacketSize()], 0,
                myConfig.getPacketSize());
            receiveEventArgs.UserToken = mySource.Address;
            receiveEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(OnReceive);
            receiveEventArgs.RemoteEndPoint = mySource;
            // A receive that completes synchronously raises no Completed event, so it is handled
            // here directly.
            if (!myMulticast.ReceiveFromAsync(receiveEventArgs)) {
                OnReceive(myMulticast, receiveEventArgs);
            }
        }
        public String getName() {
            return myName;
        }
        /// <summary>
        /// Close this multicast adapter
        /// </summary>
        public void close() {
            // Cleared before the socket closes so the receive loop doesn't post another receive.
            isRunning = false;
            myMulticast.Close();
            lock(this) {
                // Gives an OnReceive already running up to 100 ms to finish before the buffers are
                // closed.
                System.Threading.Monitor.Wait(this, 100);
            }

            myBuffers.close();
            if (lastBufferIn != null) {
                lastBufferIn.close();
            }
            myMissingPacketTask.close();
            myIn.close();
        }
        /// <summary>
        /// Get the EventInputStream
        /// </summary>
        /// <returns>The EventInputStream</returns>
        public System.IO.Stream getInputStream() {
            return myIn.getInputStream();
        }
        /// <summary>
        /// Changed the encoding key
        /// We pass this onto the event stream as it contains the logic to detect when this happens
        /// </summary>
        /// <param name="applyAt">A packetId when this should be applied</param>
        /// <param name="arr">A new key</param>
        public void changeEncodingKey(long applyAt, byte[] arr, byte[] cookie) {
            myIn.changeEncodingKey(applyAt, arr, cookie);
        }
        /// <summary>
        /// Sets the digest used to check the session cookie of incoming packets,
        /// to mitigate content spoofing
        /// </summary>
        /// <param name="digest">The session digest</param>
        public void setCRCSessionCookie(fDigest digest) {
            myDigest = digest;
        }
        /// <summary>
        /// Get the total number of bytes recieved, this is held as a long on the off chance of a 3 month session... getReceived() int's will be -ve
        /// </summary>
        /// <returns>Total number of bytes received</returns>
        public long getBytesReceived() {
            return bytesReceived;
        }
        /// <summary>
        /// Called when the client has completed its missing packet recovery
        /// </summary>
        public void recoveryComplete() {
            if (lastBufferIn != null) {
                // Acks after recovery and then rescans, in case new gaps appeared during recovery.
                lastBufferIn.sendAck();
            }
            myMissingPacketTask.completed();
            scanForMissingEvents();
        }
        public long getRejectedPacketCount() {
            return myRejectedPacketCount;
        }
        public void scanForMissingEvents() {
            if (myBuffers.isMissingPacket()) {
                bool queued = myMissingPacketTask.queue();
                if (fMulticastConstants.sDebug) {
				    fMulticastConstants.log((queued ? "Rescan has found missed events has queued task" : "Rescan has found missed but task is not queued"));
                }
			} else if (fMulticastConstants.sDebug) {
				fMulticastConstants.log("Rescan has found no missed events registered...");
			}
        }
        /// <summary>
        /// Push a received packet to the buffer
        /// </summary>
        /// <param name="buffer">The packet to push</param>
        public void pushToBuffer(fBuffer buffer) {
            myBuffers.push(buffer);
        }
        public short getStreamId() { 
            return myStreamId; 
        }
        /// <summary>
        /// Get the latest broadcasted message id, only if this is a valid broadcast channel, else it will
        /// return 0L
        /// </summary>
        /// <returns>The latest broadcasted message id</returns>
        public long getLastBroadcastedMessage() {
            return myBuffers.getLatestBufferId();
        }
        public void setLastBroadcastMessage(long id) {
            myBuffers.setLatestBufferId(id);
        }
        public int getReceivedBuffers() {
            return myBuffers.getReceivedBuffers();
        }
        public int getMissedBuffers() {
            return myBuffers.getMissedBuffers();
        }
        public int getDuplicateBuffers() {
            return myBuffers.getDuplicateBuffers();
        }
        public int getQueueSize() {
            return myBuffers.getQueueSize();
        }
        /// <summary>
        /// Async version
        /// </summary>
        /// <param name="e"></param>
        public void OnReceive(object s, SocketAsyncEventArgs e) {
            if (s is Socket) {
                try {
                    do {
                        //Copy data for processing
                        fBuffer b = new fBuffer(e.Buffer, e.BytesTransferred, myDigest); 
                        processPacket(b, (IPEndPoint)e.RemoteEndPoint);
                       // Posts the next receive only after this packet is processed, so packets are
                       // handled one at a time; one that completes at once is handled by the next
                       // pass of this loop rather than by a nested call.
                    } while (isRunning && !((Socket)s).ReceiveFromAsync(e));
                } catch (Exception ex) {
                    fLogger.log.report(fLogger.sInformative, ex.ToString());
                    // Any failure while processing stops this receiver completely.
                    close();
                }
            }
        }
        private void processPacket(fBuffer buf, IPEndPoint source) {
            // Compared by address and port through IPEndPoint.Equals.
            if (!source.Equals(mySource)) {
                myRejectedPacketCount++;
                return;
            }
            if (!isRunning) {
                return;
            }
            // Id -1 means a reset: everyone is notified and the buffers are cleared, and the gap
            // check below is skipped.
            if (buf.getId() == -1) {
                // Reset
                myManager.receivedReset();
                myManager.bindingToServer(source);
                myIn.reset();
                myBuffers.reset();
                return;
            } else if (buf.getId() == -2) {
                // Keep alive
                setLastBroadcastMessage(buf.getKeepAliveId());
            } else {
                // Buffer
                bytesReceived += buf.getData().Length;
                // Broadcast mode pushes without waiting for missing packets.
                if (broadcastMode) {
                    myBuffers.pushNoWait(buf);
                } else {
                    myBuffers.push(buf);
                }
            }
            // Packet queue
            if (myBuffers.isMissingPacket()) {
                myMissingPacketTask.queue();
            } else {
                // Ack
                if (sendAck) {
                    lastBufferIn.checkAck();
                }
            }

        }
    }
}
