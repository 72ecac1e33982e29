// Stand-in for the realm server: accepts the library's nsp connections on 127.0.0.1 and keeps
// the realm's state in memory.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RealmServerStandIn
{
    /// <summary>
    /// The stand-in realm: a listener on 127.0.0.1 and the sessions connected to it.
    /// </summary>
    public partial class RealmServer
    {
        /// <summary>
        /// Guards the realm's state (channels, queues, subscriptions and the rest); waiting
        /// requests wait on it and are pulsed whenever that state changes.
        /// </summary>
        internal readonly object Lock = new object();

        private TcpListener myListener;
        private Thread myAcceptThread;
        private readonly List<ClientConnection> mySessions = new List<ClientConnection>();
        private long myLastSessionId;

        public RealmServer(string realmName = "standin")
        {
            RealmName = realmName;
        }

        public string RealmName { get; private set; }

        /// <summary>
        /// The port listened on; Start(0) picks a free one.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// The number of sessions connected now.
        /// </summary>
        public int SessionCount
        {
            get { lock (mySessions) { return mySessions.Count; } }
        }

        public void Start(int port)
        {
            myListener = new TcpListener(IPAddress.Loopback, port);
            myListener.Start();
            Port = ((IPEndPoint)myListener.LocalEndpoint).Port;
            myAcceptThread = new Thread(() => acceptLoop(myListener, client => new ClientConnection(this, client.GetStream(), clientHost(client), "nsp").Run())) { IsBackground = true, Name = "RealmServer accept " + Port };
            myAcceptThread.Start();
        }

        public void Stop()
        {
            myListener.Stop();
            stopTransports();
            stopMulticast();
            ClientConnection[] sessions;
            lock (mySessions)
            {
                sessions = mySessions.ToArray();
            }
            foreach (ClientConnection session in sessions)
            {
                session.Close();
            }
        }

        /// <summary>
        /// Accepts connections and serves each on a thread of its own.
        /// </summary>
        private void acceptLoop(TcpListener listener, Action<TcpClient> serve)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    new Thread(() =>
                    {
                        try
                        {
                            serve(client);
                        }
                        catch (Exception)
                        {
                            // A TLS handshake or HTTP request that failed: the connection ends.
                            client.Close();
                        }
                    }) { IsBackground = true, Name = "RealmServer session" }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
                // The listener was stopped before this loop first accepted.
            }
        }

        private static string clientHost(TcpClient client)
        {
            return ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
        }

        /// <summary>
        /// A new server session id; transaction ids are the session id plus a counter, so ids
        /// leave room below the next session's.
        /// </summary>
        internal long NextSessionId()
        {
            return Interlocked.Increment(ref myLastSessionId) << 32;
        }

        /// <summary>
        /// The sessions connected now.
        /// </summary>
        internal ClientConnection[] Sessions
        {
            get { lock (mySessions) { return mySessions.ToArray(); } }
        }

        internal void Joined(ClientConnection session)
        {
            lock (mySessions)
            {
                mySessions.Add(session);
            }
        }

        internal void Left(ClientConnection session)
        {
            lock (mySessions)
            {
                mySessions.Remove(session);
            }
            lock (Lock)
            {
                SessionLeft(session);
                Monitor.PulseAll(Lock);
            }
        }
    }
}
