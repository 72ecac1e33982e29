using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.drivers.multicast;
using com.lanritro.foundation.io;
using com.lanritro.foundation.drivers.multicast.crypto;

namespace com.lanritro.foundation.drivers.multicast.client {
    /// <summary>
    /// Multicast Input Stream
    /// 
    /// This class is essentially a buffer of all the incoming packets
    /// It handles misaligned packets and stores them for later use.
    /// 
    /// No public members
    /// </summary>
	internal class fMulticastInputStream : fTask, fBufferStreamHandler {
        // Buffer of uncompleted packets
        protected LinkedList<byte[]> myProcessQueue;
        // Internal stream to allow external connections
        private fByteArrayQueueInputStream myIn;
		/// <summary>
		/// Set by reQueue when the process queue still holds data.
		/// </summary>
		private bool isQueued;
		/// <summary>
		/// False until the stream marker is found; data before it is discarded.
		/// </summary>
		private bool isLocked;
		private bool isClosed;
        private readonly fMulticastReceiverManager myManager;
        private fBufferDecoder myDecoder;
        protected long myLastId;
        private fAsyncReadListener myListener;
        /// <summary>
        /// Pending key changes in arrival order; the head is applied when its packet id arrives.
        /// </summary>
        private LinkedList<changeKeyInfo> rollingCodes;
        
        /// <summary>
        /// Creates a new MulticastInputStream
        /// </summary>
        /// <param name="manager">The thread pool to handle tasks</param>
        public fMulticastInputStream (fMulticastReceiverManager manager, fBufferDecoder decoder, fAsyncReadListener listener) {
            myIn = new fByteArrayQueueInputStream();
            myListener = listener;
            myProcessQueue = new LinkedList<byte[]>();
            myManager = manager;
            isQueued = false;
            isLocked = false;
            isClosed = false;
            myDecoder = decoder;
            rollingCodes = new LinkedList<changeKeyInfo>();
        }
        /// <summary>
        /// Adds a buffer and its packets to queue
        /// </summary>
        /// <param name="buffer">A buffer to push</param>
        public void push(fBuffer buffer) {
            byte[] data = buffer.getData();
            if (myDecoder != null) {
                try {
                    // Only the head change is checked, so key changes have to be queued in
                    // ascending applyAt order.
                    if(rollingCodes.Count > 0) {
                        long applyAt = rollingCodes.First.Value.getMyChangekeyAt();
                        // An applyAt of 0 or a reset packet (id -1) never triggers a key change.
                        if(buffer.getId() != -1 &&
                           applyAt != 0 &&
                           buffer.getId() == applyAt) {
                            // The key switches before decoding, so packet applyAt itself is
                            // decoded with the new key.
                            changeEncodingKey();
                        }
                    }

                    data = myDecoder.decode(buffer.getId(), data, data.Length);
                    buffer.setData(data);
                } catch (Exception e) {
                    // A packet that fails to decode is logged and dropped, without causing a
                    // reset.
                    fLogger.println(fLogger.sFailure, e);
                    return;
                }
            }
            // Pushed resets are just that, a reset and no data
            if (buffer.getData().Length != 0) {
                handleCompleteMessage(buffer);
            }
        }
        protected void handleCompleteMessage(fBuffer buf) {
            myLastId = buf.getId();
            byte[] data = buf.getData();

            // Marker search runs only before lock; once locked, every packet goes straight to the
            // reader.
            if (!isLocked) {
                for (int i = 0; i < data.Length; i++) {
                    if (data[i] == fMulticastConstants.sMyMarker[0] &&
                        (i + fMulticastConstants.sMyMarker.Length) <= data.Length) {
                        bool found = true;
                        for (int j = 0; j < fMulticastConstants.sMyMarker.Length; j++) {
                            if (data[i + j] != fMulticastConstants.sMyMarker[j]) {
                                found = false;
                            }
                        }
                        if (found) {
                            // For a 20 byte packet with the marker at offset 3, the 12 bytes from
                            // offset 8 onward are kept.
                            byte[] dataTmp = new byte[data.Length - (i + fMulticastConstants.sMyMarker.Length)];
                            Array.Copy(data, i + fMulticastConstants.sMyMarker.Length, dataTmp, 0, dataTmp.Length);
                            data = dataTmp;
                            isLocked = true;
                            break;
                        }
                    }
                }
                // No marker in this packet, so all of it is dropped.
                if (!isLocked) {
                    return;
                }
            }
            
            myIn.push(data);
            myListener.dataReady();
        }

        public int getBufferSize() {
            return myIn.getQueueSize();
        }
        /// <summary>
        /// Called when there are too many packets in queue
        /// </summary>
        public void bufferOverRun() {
            reset();
        }
        /// <summary>
        /// Resets this stream and purges the buffer
        /// </summary>
        public void reset() {
            // After a reset the next data has to find the marker again before it reaches the
            // reader.
            isLocked = false;
            if (myListener != null) {
                myListener.close();
            }
            myManager.receivedReset();
        }
        /// <summary>
        /// Gets the InputStream to read from
        /// </summary>
        /// <returns></returns>
        public Stream getInputStream() {
            return myIn;
        }
        /// <summary>
        /// Runs a task using the given thread
        /// </summary>
        /// <param name="threadContext">A TaskThread instance</param>
        public void ThreadPoolCallback(object threadContext) {
            execute();
        }
        /// <summary>
        /// Task overrride, called when this is executed from the thread pool
        /// </summary>
        public void execute() {
            // The reader is closed when the queue stream has closed, then draining continues
            // unless this stream is closed too.
            if (myIn.isClosed()) {
                myListener.close();
            }
            if (isClosed) {
                return;
            }
            while (true) {
                byte[] dataObj;
                // Dequeue under the lock; the push to myIn happens outside it so producers are not
                // blocked.
                lock (this) {
                    if (myProcessQueue.Count == 0) {
                        break;
                    }
                    dataObj = myProcessQueue.First.Value;
                    myProcessQueue.RemoveFirst();
                }
                if (dataObj != null) {
                    try {
                        lock (myIn) {
                            myIn.push(dataObj);
                        }
                        myListener.dataReady();
                    } catch (Exception e) {
                        fLogger.println(e);
                    }
                }
                if (myProcessQueue.Count == 0) {
                    break;
                }
            } 
        }
        /// <summary>
        /// Task overrride, check if this input stream has more data, and hence
        /// needs requeuing as a task
        /// </summary>
        /// <returns>true is a requeue is required, false otherwise</returns>
        public bool reQueue() {
            lock (this) {
                if (isClosed) {
                    return false;
                }
                // Records whether the task needs to be scheduled again; a closed stream never is.
                isQueued = (myProcessQueue.Count != 0);
                return isQueued;
            }
        }
        /// <summary>
        /// Modify the encoding key to keep packets safe
        /// </summary>
        public void changeEncodingKey(long applyAt, byte[] arr, byte[] cookie) {
            // Applied later from push when the packet with id applyAt arrives, not immediately.
            rollingCodes.AddLast(new changeKeyInfo(applyAt, arr, cookie));
        }
        private void changeEncodingKey() {
            try {
                changeKeyInfo info = rollingCodes.First.Value;
                rollingCodes.RemoveFirst();
                // A failed key change is logged, and the entry is already removed, so it is not
                // retried.
                myDecoder.changeKey(info.getMyNewKey(),info.cookie);
            } catch (Exception e) {
                fLogger.println(e);
            }
        }

        /// <summary>
        /// Close this stream
        /// </summary>
        public void close() {
            if (!isClosed) {
                isClosed = true;
                // Fields are nulled after this, so calling push once closed throws.
                myProcessQueue.Clear();
                myDecoder = null;
                myListener = null;
                rollingCodes.Clear();
                rollingCodes = null;
                myIn.Close();
                myIn = null;
            }
        }
    }
}
