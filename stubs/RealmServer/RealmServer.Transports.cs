// Stand-in for the realm server: the users who log in with a password, and the transports
// beside nsp (nsps, nhp, nhps on 127.0.0.1, shm on a folder), each started on request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace RealmServerStandIn
{
    public partial class RealmServer
    {
        private readonly List<Action> myTransportStops = new List<Action>();
        private readonly List<string> myListenerNames = new List<string>();
        private X509Certificate2 myCertificate;
        private HttpBridge myHttp;

        /// <summary>
        /// The users who log in with a password (SASL), by name. A login without a password is
        /// taken for any other user.
        /// </summary>
        public IDictionary<string, string> Users { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The listeners this realm has started, under its own address: nsp, then the others in
        /// the order they started.
        /// </summary>
        internal string[] ListenerNames
        {
            get
            {
                lock (myTransportStops)
                {
                    return new[] { "nsp://127.0.0.1:" + Port }.Concat(myListenerNames).ToArray();
                }
            }
        }

        /// <summary>
        /// The certificate of the nsps and nhps listeners, self-signed for localhost, made when
        /// the first of them starts.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get
            {
                lock (myTransportStops)
                {
                    return myCertificate ?? (myCertificate = makeCertificate());
                }
            }
        }

        /// <summary>
        /// Listens for nsps (TLS) on the port (0: a free one) and returns the port.
        /// </summary>
        public int StartTls(int port)
        {
            return listen("nsps", port, client => new ClientConnection(this, secure(client), clientHost(client), "nsps").Run());
        }

        /// <summary>
        /// Listens for nhp (HTTP) on the port (0: a free one) and returns the port.
        /// </summary>
        public int StartHttp(int port)
        {
            return listen("nhp", port, client => http().Serve(client.GetStream(), clientHost(client), "nhp"));
        }

        /// <summary>
        /// Listens for nhps (HTTPS) on the port (0: a free one) and returns the port.
        /// </summary>
        public int StartHttps(int port)
        {
            return listen("nhps", port, client => http().Serve(secure(client), clientHost(client), "nhps"));
        }

        /// <summary>
        /// Serves shm://path: the folder is made if missing and holds the connect-request map
        /// and the sessions' rings.
        /// </summary>
        public void StartShm(string path)
        {
            ShmListener listener = new ShmListener(this, path);
            lock (myTransportStops)
            {
                myTransportStops.Add(listener.Stop);
                myListenerNames.Add("shm://" + path);
            }
        }

        private int listen(string protocol, int port, Action<TcpClient> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            int actual = ((IPEndPoint)listener.LocalEndpoint).Port;
            lock (myTransportStops)
            {
                myTransportStops.Add(listener.Stop);
                myListenerNames.Add(protocol + "://127.0.0.1:" + actual);
            }
            new Thread(() => acceptLoop(listener, serve)) { IsBackground = true, Name = "RealmServer accept " + actual }.Start();
            return actual;
        }

        private HttpBridge http()
        {
            lock (myTransportStops)
            {
                return myHttp ?? (myHttp = new HttpBridge(this));
            }
        }

        private SslStream secure(TcpClient client)
        {
            SslStream ssl = new SslStream(client.GetStream(), false);
            ssl.AuthenticateAsServer(Certificate, false, SslProtocols.None, false);
            return ssl;
        }

        private void stopTransports()
        {
            Action[] stops;
            lock (myTransportStops)
            {
                stops = myTransportStops.ToArray();
                myTransportStops.Clear();
                myListenerNames.Clear();
            }
            foreach (Action stop in stops)
            {
                stop();
            }
        }

        private static X509Certificate2 makeCertificate()
        {
            using (RSA key = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                {
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                }
            }
        }
    }
}
