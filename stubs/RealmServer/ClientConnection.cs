// Stand-in for the realm server: one client connection, from the login to the disconnect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;
using com.lanritro.nirvana.nbase.events;

namespace RealmServerStandIn
{
    /// <summary>
    /// Reads the login, the version byte and then events from one client, and answers them.
    /// </summary>
    public partial class ClientConnection
    {
        /// <summary>
        /// The request handlers: each <c>handle(T request)</c> method of this class, by the
        /// event type it takes.
        /// </summary>
        private static readonly Dictionary<Type, MethodInfo> sHandlers = typeof(ClientConnection)
            .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .Where(m => m.Name == "handle" && m.GetParameters().Length == 1)
            .ToDictionary(m => m.GetParameters()[0].ParameterType);

        private const byte SaslSelector = 254;

        private readonly RealmServer myRealm;
        private readonly Stream myStream;
        private readonly string myClientHost;
        private readonly string myProtocol;
        private fEventInputStream myIn;
        private fEventOutputStream myOut;
        private fSubject mySubject;
        private volatile bool isClosed;

        /// <summary>
        /// A session over any transport (nsp, nsps, nhp, nhps, shm): the stream carries the login
        /// and then the events; it is disposed when the session ends.
        /// </summary>
        public ClientConnection(RealmServer realm, Stream stream, string clientHost, string protocol)
        {
            myRealm = realm;
            myStream = stream;
            myClientHost = clientHost;
            myProtocol = protocol;
        }

        public void Run()
        {
            try
            {
                if (!login())
                {
                    return;
                }
                int version = myStream.ReadByte();
                if (version != nEventFactory.MainVersion)
                {
                    return;
                }
                myIn = new fEventInputStream(new BufferedStream(myStream), nEventFactory.getDefault(), 0, true);
                myOut = new fEventOutputStream(new fBufferedStream(myStream), nEventFactory.getDefault(), true);
                myRealm.Joined(this);
                while (!isClosed)
                {
                    int id = myIn.readInt();
                    if (id == 0)
                    {
                        id = myIn.readInt();
                    }
                    if (id == MulticastSender.OutOfBandId)
                    {
                        readOutOfBand();
                        continue;
                    }
                    nEvent evt = (nEvent)nEventFactory.getDefault().getEvent(id);
                    if (evt == null)
                    {
                        return;
                    }
                    evt.readExternal(myIn);
                    dispatch(evt);
                }
            }
            catch (Exception)
            {
                // The client went away or sent what cannot be read: the session ends.
            }
            finally
            {
                Close();
            }
        }

        public void Close()
        {
            if (isClosed)
            {
                return;
            }
            isClosed = true;
            myRealm.Left(this);
            myStream.Dispose();
        }

        /// <summary>
        /// The login on the raw stream: a subject, answered with "authenticated" unless its user
        /// has a password (that user logs in by SASL), or a SASL exchange (selector 254) against
        /// the realm's users. The session's subject is the user at the client's host.
        /// </summary>
        private bool login()
        {
            int first = myStream.ReadByte();
            if (first < 0)
            {
                return false;
            }
            fEventInputStream raw = new fEventInputStream(new PushbackStream((byte)first, myStream));
            fEventOutputStream rawOut = new fEventOutputStream(myStream);
            if (first == SaslSelector)
            {
                raw.readByte();
                return saslLogin(raw, rawOut);
            }
            mySubject = fSubject.parseFromExternal(raw);
            bool allowed = password(userName()) == null;
            mySubject = new fSubject(userName(), myClientHost);
            new fDefaultResponse(allowed).writeExternal(rawOut);
            rawOut.flush();
            return allowed;
        }

        private void dispatch(nEvent evt)
        {
            MethodInfo handler;
            if (sHandlers.TryGetValue(evt.GetType(), out handler))
            {
                try
                {
                    handler.Invoke(this, new object[] { evt });
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
            else if (evt is nSynchronous && evt.isSynchronous())
            {
                send(new nExceptionEvent(-1, "Not supported by the stand-in realm server: " + evt.GetType().Name, ((nSynchronous)evt).getRequestId()));
            }
        }

        private void handle(nServerDisconnect request)
        {
            send(request);
            Close();
        }

        /// <summary>
        /// Keep-alives need no answer.
        /// </summary>
        private void handle(nHeartBeat request)
        {
        }

        /// <summary>
        /// Answers the request with the exception event the client turns into the exception
        /// with this id (nExceptionFactory).
        /// </summary>
        private void fail(nSynchronous request, int exceptionId, string message)
        {
            send(new nExceptionEvent(exceptionId, message, request.getRequestId()));
        }

        /// <summary>
        /// Answers now if <paramref name="tryAnswer"/> can (it runs under the realm's lock and
        /// sends the answer itself), else waits on the realm for up to timeout ms (-1: without
        /// limit) on a thread of its own, so that the session's other requests go on, and then
        /// calls <paramref name="onTimeout"/> (at once if the session cancels its requests).
        /// </summary>
        internal void answerWhen(long timeout, Func<bool> tryAnswer, Action onTimeout)
        {
            int cancels;
            lock (myRealm.Lock)
            {
                cancels = myCancels;
                if (tryAnswer() || timeout == 0)
                {
                    if (timeout == 0)
                    {
                        onTimeout();
                    }
                    return;
                }
            }
            DateTime end = timeout < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(timeout);
            new Thread(() =>
            {
                lock (myRealm.Lock)
                {
                    while (!isClosed)
                    {
                        TimeSpan left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero)
                        {
                            onTimeout();
                            return;
                        }
                        Monitor.Wait(myRealm.Lock, left > TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : left);
                        if (myCancels != cancels)
                        {
                            onTimeout();
                            return;
                        }
                        if (tryAnswer())
                        {
                            return;
                        }
                    }
                }
            }) { IsBackground = true, Name = "RealmServer wait" }.Start();
        }

        /// <summary>
        /// Answers the handshake with the request filled in: a new session id, this realm's name
        /// and listeners, and what the realm sees of the client (its address and user).
        /// </summary>
        private void handle(nServerHandshake request)
        {
            request.setSessionId(myRealm.NextSessionId());
            request.setTransactionTTL(0);
            request.setMaxBufferSize(1024 * 1024);
            request.setRealmName(myRealm.RealmName);
            request.setClientHostName(myClientHost);
            request.setClientUser(userName());
            request.setServerRNames(string.Join(",", myRealm.ListenerNames));
            request.setMemberOfCluster(false);
            if (request.isEnableDataStream() && request.getDataStreamId() == null)
            {
                request.setDataStreamId(Guid.NewGuid().ToString());
            }
            send(request);
            dataStreamJoined(request);
        }

        private string userName()
        {
            string principal = mySubject.getPrincipals()[0].getName();
            int at = principal.IndexOf('@');
            return at < 0 ? principal : principal.Substring(0, at);
        }

        /// <summary>
        /// Sends an event to this session; a session that can no longer be written to is closed.
        /// </summary>
        internal void send(nEvent evt)
        {
            try
            {
                lock (myOut)
                {
                    myOut.writeEvent(evt);
                    myOut.flush();
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// A stream that gives back one byte already read, then the rest of the inner stream.
        /// </summary>
        private class PushbackStream : Stream
        {
            private readonly Stream myInner;
            private int myPending;

            public PushbackStream(byte first, Stream inner)
            {
                myPending = first;
                myInner = inner;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (myPending < 0 || count == 0)
                {
                    return myInner.Read(buffer, offset, count);
                }
                buffer[offset] = (byte)myPending;
                myPending = -1;
                return 1;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
    }
}
