/*
 * Driver for the "nsps" protocol that runs the connection over TLS with an SslStream. socketSetup
 * wraps the socket, authenticates as a client with TLS 1.2 or 1.3 and optional client
 * certificates, and swaps the driver streams for delegate streams over the TLS stream. open then
 * runs the login context's login over those streams, and updateResource forwards changes to an
 * fSSLLoginContext. close shuts the base socket first and then the SslStream.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;
using com.lanritro.nirvana.client;

namespace com.lanritro.foundation.drivers
{
    public class fSSLSocketDriver : fSocketDriver
    {
        private SslStream mySSLStream;
        private long myStartCloseTime;
        private bool requireClientAuth = true; // Default to true

        public fSSLSocketDriver(String host, int port, fLoginContext context) : base(host, port, context)
        {
            myType = "nsps";
        }

        /// <summary>
        /// Takes an already-connected socket, such as one that came through a proxy, and runs the
        /// TLS setup on it directly instead of connecting.
        /// </summary>
        public fSSLSocketDriver(String host, int port, fLoginContext context, Socket proxy) : base(context)
        {
            myType = "nsps";
            mySocket = proxy;
            hostName = host;
            remoteEP = (IPEndPoint)proxy.RemoteEndPoint;

            socketSetup();
        }

        /// <summary>
        /// Callback for SSL certificate validation
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain,
                                                      SslPolicyErrors policyErrors)
        {
            // Default validation used when nConstants supplies none: the server certificate is
            // accepted only with no policy errors.
            return policyErrors == SslPolicyErrors.None;
        }
        protected override void socketSetup()
        {

            RemoteCertificateValidationCallback cb = nConstants.RemoteCertificateValidation;
            if (cb == null)
                cb = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);

            // leaveInnerStreamOpen is true, so closing the SslStream does not close the
            // NetworkStream under it.
            SslStream sslStream = new SslStream(new NetworkStream(mySocket), true, cb, nConstants.LocalCertificateValidation);
            mySSLStream = sslStream;

            DateTime startTime = DateTime.MinValue;
            DateTime endTime = DateTime.MinValue;

            if (fLogger.isDebugEnabled())
                startTime = DateTime.Now;

            // Only TLS 1.2 and 1.3 are offered, and the final true makes the handshake check
            // certificate revocation.
            SslProtocols protocols = SslProtocols.Tls12 | SslProtocols.Tls13;
            //Authenticate server
            if (fConnectionSettings.Certificate == null)
                sslStream.AuthenticateAsClient(hostName, ((fLoginContextSSLAttributes)myAuthHandler).getCerts(), protocols, true);
            else
                sslStream.AuthenticateAsClient(hostName,
                                               ((fLoginContextSSLAttributes)myAuthHandler).getCerts(fConnectionSettings.Certificate, fConnectionSettings.CertificatePassword),protocols ,true);

            if (fLogger.isDebugEnabled())
            {
                endTime = DateTime.Now;
                fLogger.println("SSL Authentication completed in " +
                                  (endTime - startTime));
            }

            // All later reads and writes pass through the TLS stream; the output stream wraps the
            // input delegate, not the SslStream directly.
            istream = new fDelegateStream(sslStream);
            ostream = new fDelegateStream(istream);

            myWeight = 1;

            mySocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
        }

        public void setRequireClientAuth(bool flag)
        {
            requireClientAuth = flag;
        }

        public override bool isSecure()
        {
            return true;
        }

        public override void open()
        {
            DateTime startTime = DateTime.MinValue;
            DateTime endTime;

            if (fLogger.isDebugEnabled())
                startTime = DateTime.Now;

            // Runs the protocol login over the TLS streams set up in socketSetup, so this must
            // come after the handshake.
            fLoginResponse lgcResponse = myAuthHandler.login(this);

            if (fLogger.isDebugEnabled())
            {
                endTime = DateTime.Now;
                fLogger.println("SSL : Server login completed in " + (endTime - startTime));
            }
            if (!lgcResponse.authenticated())
            {
                throw new Exception("An error occured while authenticating driver " + getId() + " with Subject " + getSubject());
            }

            if (fLogger.canLog(fLogger.sSuccess))
                fLogger.log.report(fLogger.sSuccess, "Protocol: NSPS: " + getId() + " connected.");
        }

        /// <summary>
        /// Only an fSSLLoginContext handler is updated; after the change, the driver's subject is
        /// replaced with the context's new one.
        /// </summary>
        public override void updateResource(String resourceID, Object[] prms)
        {
            if (myAuthHandler is fSSLLoginContext)
            {
                fSSLLoginContext ctx = (fSSLLoginContext)myAuthHandler;
                ctx.setResource(resourceID, prms);
                setSubject(ctx.getSubject());
            }
        }

        public override void close()
        {
            base.close();
            if (mySSLStream != null)
            {
                mySSLStream.Close();
                mySSLStream.Dispose();
            }
        }
    }
}
