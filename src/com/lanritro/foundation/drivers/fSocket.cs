/*
 * Wraps a TCP socket in two fPipedStream buffers: received bytes are written into istream for
 * readers, and bytes written to ostream are sent when ostream is flushed, because this object is
 * its flush handler. The constructor builds the streams, then connects and blocks until the
 * connect completes or fails. On success, a receive loop starts that runs from ReceiveAsync to
 * ReceiveCallback and back. Sends run one at a time: SendAsync waits on sendLock until
 * SendCallback marks the shared SendToken complete, and SendCallback resends the rest of a buffer
 * after a short send.
 */
using System;
using System.IO;

namespace com.lanritro.foundation.drivers
{
    #region Using Directives

    using com.lanritro.foundation.fbase;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Runtime.CompilerServices;

    #endregion

    public class fSocket : fPipedStreamFlushHandler
    {
        /// <summary>
        /// Set when a connect fails or times out; createSocket reads it, clears it and throws.
        /// </summary>
        private bool socketFailed = false;

        #region Attributes

        internal Socket myActualSocket;
        internal SocketAsyncEventArgs _receiveSocketArgs;
        internal SocketAsyncEventArgs _sendSocketArgs;
        internal SocketBuffer _receiveBuffer;
        internal fPipedStream istream;
        internal fPipedStream ostream;
        internal IPEndPoint remoteEP;
        /// <summary>
        /// receiving is true while a receive is outstanding and is guarded by _receiveSocketArgs;
        /// sending is true from the start of a send until SendCallback ends it.
        /// </summary>
        internal Boolean receiving, sending = false;
        /// <summary>
        /// Monitor used both to serialize sends and to wake the thread waiting in SendAsync.
        /// </summary>
        internal Object sendLock = new Object();
        #endregion

        #region Construction

        public fSocket()
        {
        }

        public fSocket(String host, int port)
        {


            // The streams must exist before connecting, because a successful connect starts
            // receiving at once and ReceiveCallback writes into istream.
            socketSetup();
            createSocket(host, port);
        }
        protected virtual void createSocket(String host, int port)
        {
            // basic socket setup
            IPHostEntry hostEntry = Dns.GetHostEntry(host);

            // Only the first address DNS returns is tried, and the socket's address family is
            // chosen to match it.
            IPAddress ipAddress = hostEntry.AddressList[0];
            if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
            {
                myActualSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
            }
            else
            {
                myActualSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            }

            remoteEP = new IPEndPoint(ipAddress, port);

            myActualSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
            myActualSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);

            SocketAsyncEventArgs completeArgs = new SocketAsyncEventArgs();
            _receiveBuffer = new SocketBuffer();
            _receiveSocketArgs = new SocketAsyncEventArgs();
            _sendSocketArgs = new SocketAsyncEventArgs();
            completeArgs.UserToken = myActualSocket;
            completeArgs.RemoteEndPoint = remoteEP;
            completeArgs.Completed += new EventHandler<SocketAsyncEventArgs>(OnSocketConnectCompleted);

            // The lock is taken before ConnectAsync. The completion handler also locks this
            // object, so it cannot pulse until Monitor.Wait releases the lock, and the wake-up is
            // not missed.
            lock (this)
            {
                // ConnectAsync returns false when it finished synchronously; Completed is then not
                // raised, so the handler is called directly on this thread.
                if (!myActualSocket.ConnectAsync(completeArgs))
                {
                    OnSocketConnectCompleted(this, completeArgs);
                    if (socketFailed)
                    {
                        socketFailed = false;
                        throw new SocketException();
                    }
                }
                else
                {
                    //client timeout
                    if (!Monitor.Wait(this, 60000))
                    {
                        socketFailed = true;
                    }
                    // A wait that ends by timeout is treated as a failure.
                    if (socketFailed)
                    {
                        socketFailed = false;
                        throw new SocketException();
                    }
                }
            }
        }

        protected virtual void socketSetup()
        {

            istream = new com.lanritro.foundation.fbase.fPipedStream(10240);
            ostream = new com.lanritro.foundation.fbase.fPipedStream(this, 10240);

        }

        /// <summary>
        /// Called once per connect, either from the socket's completion or directly from
        /// createSocket. On success it unhooks itself, points the receive arguments at the whole
        /// receive buffer, wires the receive and send callbacks, attaches a fresh SendToken and
        /// posts the first receive. In both outcomes it pulses the thread waiting in createSocket.
        /// </summary>
        public void OnSocketConnectCompleted(Object ar, SocketAsyncEventArgs args)
        {
            if (args.SocketError != SocketError.Success)
            {
                socketFailed = true;
            }
            else
            {
                // A new delegate for the same method and target compares equal to the one added in
                // createSocket, so this removes that one.
                args.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketConnectCompleted);
                _receiveSocketArgs.SetBuffer(_receiveBuffer.Buffer, 0, _receiveBuffer.Buffer.Length);
                _receiveSocketArgs.Completed += new EventHandler<SocketAsyncEventArgs>(ReceiveCallback);
                _sendSocketArgs.Completed += new EventHandler<SocketAsyncEventArgs>(SendCallback);
                _receiveSocketArgs.RemoteEndPoint = remoteEP;
                _sendSocketArgs.RemoteEndPoint = remoteEP;
                _sendSocketArgs.UserToken = new SendToken();
                ReceiveAsync(_receiveSocketArgs);

            }
            lock (this)
            {
                Monitor.Pulse(this);
            }
        }

        /// <summary>
        /// Posts one receive at a time: while one is outstanding, the receiving flag makes a second
        /// call return, and ReceiveCallback clears the flag before posting the next receive.
        /// </summary>
        public void ReceiveAsync(SocketAsyncEventArgs recvArgs)
        {
            Boolean receivePending = true;
            lock (_receiveSocketArgs)
            {
                if (receiving)
                {
                    return;
                }
                receiving = true;

                receivePending = myActualSocket.ReceiveAsync(recvArgs);
            }
            // A synchronous completion does not raise Completed, so the callback is queued to the
            // thread pool: the callback posts the next receive, and a direct call would nest one
            // level deeper for each receive that completes at once.
            if (!receivePending)
            {
                ThreadPool.QueueUserWorkItem(state => ReceiveCallback(myActualSocket, _receiveSocketArgs));
            }
        }


        public virtual void ReceiveCallback(Object sender, SocketAsyncEventArgs e)
        {

            lock (_receiveSocketArgs)
            {
                // When a receive fails or the peer closes, receiving stays true and the loop stops,
                // so any later ReceiveAsync call returns without doing anything.
                if (e.SocketError != SocketError.Success || e.BytesTransferred == 0)
                {
                    return;
                }
                //write data to input stream
                istream.Write(e.Buffer, e.Offset, e.BytesTransferred);
                // The buffer window of the arguments is never moved, so each receive fills the
                // buffer from the same offset; the bytes are copied into istream before the next
                // receive is posted.
                _receiveBuffer.Offset = e.Offset;
                receiving = false;
            }
            // The next receive is posted after the lock is released, so the loop goes on until a
            // receive fails or returns zero bytes.
            ReceiveAsync(_receiveSocketArgs);
        }

        /// <summary>
        /// Pushes bytes into istream as if they were received and clears receiving, but posts no
        /// new receive.
        /// </summary>
        public virtual void Receive(Object sender, byte[] buffer)
        {
            lock (_receiveSocketArgs)
            {

                istream.Write(buffer, 0, buffer.Length);
                receiving = false;

            }
        }

		/// <summary>
		/// Sends the window currently set on _sendSocketArgs and blocks until SendCallback marks it
		/// complete.
		/// </summary>
		public void SendAsync(SocketAsyncEventArgs sendSocketArgs)
        {
            Boolean willRaiseEvent = true;

            lock (_sendSocketArgs)
            {
            lock (sendLock)
            {
                // Polls every 10 ms until no other send is in flight; Wait releases sendLock
                // meanwhile so SendCallback can take it.
                while (sending)
                {
                    Monitor.Wait(sendLock,10);
                }
                sending = true;

                SendToken _sendToken = (SendToken)_sendSocketArgs.UserToken;
                _sendToken.SendComplete = false;
                _sendToken.LastOperation = SendToken.Send;
                willRaiseEvent = myActualSocket.SendAsync(_sendSocketArgs);
                if (!willRaiseEvent)
                {
                    // A synchronous completion does not raise Completed, so the callback is run here.
                    SendCallback(myActualSocket, _sendSocketArgs);
                }
                // SendCallback sets SendComplete on success, on failure, or once the remainder of
                // a short send has gone, so a failed send also ends this wait, with no error.
                while (!_sendToken.SendComplete)
                {
                    Monitor.Wait(sendLock,10);
                }
            }
                }
        }

        /// <summary>
        /// Sends the remaining window after a short send. It takes no lock itself and is called
        /// from SendCallback while sendLock is held; a synchronous completion recurses into
        /// SendCallback.
        /// </summary>
        public void ResendAsync(SocketAsyncEventArgs sendSocketArgs)
        {

            {
                SendToken _sendToken = (SendToken)_sendSocketArgs.UserToken;
                _sendToken.SendComplete = false;
                _sendToken.LastOperation = SendToken.Resend;
                Boolean willRaiseEvent = myActualSocket.SendAsync(_sendSocketArgs);
                if (!willRaiseEvent)
                {
                    SendCallback(myActualSocket, _sendSocketArgs);
                }
            }

        }

        public void SendCallback(Object sender, SocketAsyncEventArgs e)
        {
            SendToken _sendToken = (SendToken)_sendSocketArgs.UserToken;
            Boolean willRaiseEvent = true;
            if (e.SocketError != SocketError.Success)
            {
                // On failure the send ends and the waiting sender is released, so the caller of
                // SendAsync sees no error.
                sending = false;
                lock (sendLock)
                {
                    _sendToken.SendComplete = true;
                    Monitor.Pulse(sendLock);
                }
                return;
            }
            // On a short send, the buffer window is moved forward by the bytes transferred and the
            // remainder is sent. For example, with an Offset of 0, a Count of 100 and 60 bytes sent,
            // the next send covers offset 60 with a count of 40.
            if (e.BytesTransferred != e.Count)
            {
                if (e.BytesTransferred < e.Count)
                {
                    lock (sendLock)
                    {
                        e.SetBuffer(e.Buffer, e.Offset + e.BytesTransferred, e.Count - e.BytesTransferred);
                        ResendAsync(e);
                    }
                    return;
                }
                else
                {
                    _sendToken.SendComplete = true;
                }
            }
            else
            {
                _sendToken.SendComplete = true;
            }
            if (!willRaiseEvent)
            {
                SendCallback(myActualSocket, _sendSocketArgs);
            }
            // Clearing sending and pulsing under sendLock lets the waiting SendAsync and the next
            // queued sender proceed.
            lock (sendLock)
            {
                if (_sendToken.SendComplete)
                {
                    Monitor.Pulse(sendLock);
                    sending = false;
                }
            }
        }

        /// <summary>
        /// Sends the whole array and returns only when SendAsync returns; the Synchronized
        /// attribute holds this instance's lock for the whole call.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Send(Object sender, byte[] buffer)
        {
            lock (_sendSocketArgs)
            {
                _sendSocketArgs.SetBuffer(buffer, 0, buffer.Length);
            }
            SendAsync(_sendSocketArgs);
        }

        /// <summary>
        /// This method is called when flush is called on an
        /// fPipedOutputStream object.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void flushCalled()
        {
            // Drains all bytes now buffered in ostream into a new array and sends them, blocking
            // until the send completes; when ostream has no data, nothing is sent.
            if (!ostream.Available())
                return;
            int available = (int)ostream.Length;
            if (available <= 0)
                return;
            byte[] buffer = new byte[available];
            ostream.Read(buffer, 0, available);

            lock (_sendSocketArgs)
            {
                _sendSocketArgs.SetBuffer(buffer, 0, buffer.Length);
                SendAsync(_sendSocketArgs);

            }
        }

        /// <summary>
        /// Write to the output stream and flush to send to server
        /// </summary>
        /// <param name="buffer">The data to write</param>
        /// <param name="offset">The offset start to send</param>
        /// <param name="count">The number of bytes to write</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void write(byte[] buffer, int offset, int count)
        {
            // Only buffers the bytes; the send happens in flushCalled when ostream is flushed.
            ostream.Write(buffer, offset, count);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void writeToInStream(byte[] buffer, int offset, int count)
        {
            // Adds bytes to the receive side, as if they had arrived from the peer.
            istream.Write(buffer, offset, count);
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public int read(byte[] buffer, int offset, int count)
        {
            return istream.Read(buffer, offset, count);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int read()
        {
            return istream.ReadByte();
        }

        public Boolean available()
        {
            return istream.Available();
        }

        public Stream getInputStream()
        {
            return istream;
        }

        public Stream getOutputStream()
        {
            return ostream;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setInStreamPosition(int pos)
        {
            istream.Position = pos;
        }

        /// <summary>
        /// Wakes one thread waiting on istream's monitor.
        /// </summary>
        public void pulseInStream()
        {
            lock (istream)
            {
                Monitor.Pulse(istream);
            }
        }

        public int ReceiveBufferOffset
        {
            get { return _receiveBuffer.Offset; }
            set { _receiveBuffer.Offset = value; }
        }

        /// <summary>
        /// Replacing Buffer does not rebind _receiveSocketArgs, which keeps receiving into the
        /// array it was given at connect.
        /// </summary>
        public byte[] ReceiveBuffer
        {
            get { return _receiveBuffer.Buffer; }
            set { _receiveBuffer.Buffer = value; }
        }

        #endregion

    }
}
