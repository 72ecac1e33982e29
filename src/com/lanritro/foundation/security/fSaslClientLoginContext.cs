/*
 * Authenticates a client connection with SASL over a driver's event streams. login wraps the
 * driver streams. doLogin picks the first mechanism the loaded fSasl implementation can create and
 * sends a one-byte context selector. It then exchanges responses and server challenges through
 * ClientMessage until the client reports completion, the server fails the login, or the server
 * redirects to an unauthenticated context. The resulting subject is stored on this context and on
 * the driver, and loginrsp holds the response returned to the caller. The class also supplies
 * client certificates for SSL, cached in myCerts.
 */
namespace com.lanritro.foundation.security
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using com.lanritro.foundation.drivers;
    using com.lanritro.foundation.io;
    using com.lanritro.foundation.security.sasl;
    using Defs = com.lanritro.foundation.security.sasl.Defs;
    using fEvent = com.lanritro.foundation.fbase.fEvent;
    using fLogger = com.lanritro.foundation.fbase.fLogger;


    /// <summary>
    /// fSaslClientLoginContext provides the mechanism to authenticate using the Simple Authentication and Security Layer
    /// see http://en.wikipedia.org/wiki/Simple_Authentication_and_Security_Layer
    /// </summary>
    public class fSaslClientLoginContext : fDefaultLoginContext, fLoginContextSSLAttributes
    {
        /// <summary>
        /// Default mechanism order when neither the credentials nor the environment choose one;
        /// doLogin tries them left to right and keeps the first it can create.
        /// </summary>
        static readonly MechNames[] MECHPREFS = {MechNames.PLAIN, MechNames.CRAM_MD5, MechNames.DIGEST_MD5};

        /// <summary>
        /// Set from an environment variable; a missing or unparsable value leaves it false.
        /// </summary>
        private readonly bool passwordPrehash;
        private readonly string driverProtocol;
        private readonly fAuthCredential creds;

        private readonly fSasl sasl;

        private fLoginResponse loginrsp;
        private X509Certificate2Collection myCerts;

        /// <summary>
        /// Environment variable naming a single mechanism; consulted only when the credentials
        /// supply no preference list.
        /// </summary>
        private string mechOverride = System.Environment.GetEnvironmentVariable("Nirvana.sasl.client.mechanism");

        public fSaslClientLoginContext(string protocol, fAuthCredential creds) : base(creds.getUserName())
        {
            fLogger.log.report(fEvent.DEBUG, "Creating SASL login context");

            sasl = fSaslLoader.getSASLImpl();
            driverProtocol = protocol.ToLower();
            this.creds = creds;

            bool.TryParse(Environment.GetEnvironmentVariable("Nirvana.sasl.client.enablePrehash"), out passwordPrehash);
        }

        public override fLoginResponse login(fDriver adriver)
        {
            fEventInputStream eis = new fEventInputStream(adriver.getInputStream());
            fEventOutputStream eos = new fEventOutputStream(adriver.getOutputStream());
            // Wraps the driver's raw streams so the overload below can read and write framed
            // values.
            return login(adriver, eis, eos);
        }

        public override fLoginResponse login(fDriver adriver, fEventInputStream eis, fEventOutputStream eos)
        {
            fLogger.log.report(fEvent.DEBUG, "Beginning SASL login process to authenticate with username " + creds.getUserName() + " - driver=" + (adriver == null ? null : adriver.GetType().ToString()));

            fLoginContext loginContext;

            ClientMessage loginProtocol = new ClientMessage(eis, eos);
            loginContext = doLogin(adriver, loginProtocol);

            fSubject subject;
            // doLogin returns this when the SASL exchange completed here, and the subject then
            // combines the lower-cased user name with the local host name. After a redirect,
            // doLogin returns another context, and that context's subject is used instead.
            if (loginContext == this)
            {
                System.String localHost = System.Net.Dns.GetHostName();
                subject = new fSubject(creds.getUserName().ToLower(), localHost);
            }
            else
            {
                subject = loginContext.getSubject();
            }
            setSubject(subject);
            if (adriver != null)
            {
                adriver.setSubject(subject);
            }
            // doLogin set loginrsp either to a success response or to the redirected context's
            // response.
            return loginrsp;
        }


        private fLoginContext doLogin(fDriver adriver, ClientMessage loginProtocol)
        {
            // Precedence is the credential preferences, then a recognised override name, then
            // MECHPREFS; an unrecognised override logs a warning and falls back to the defaults.
            MechNames[] mechlist = creds.getMechPrefs();
            if (mechlist == null)
            {
                if (mechOverride != null)
                {
                    if (Defs.nirvanaMechanismsFromString.ContainsKey(mechOverride))
                    {
                        mechlist = new[] {Defs.nirvanaMechanismsFromString[mechOverride]};
                    }
                    else
                    {
                        fLogger.log.report(fEvent.WARNING, "Unable to find supported SASL mechanism: " + mechOverride + ", using default mechanisms");
                        mechlist = MECHPREFS;
                    }
                }
                else
                {
                    mechlist = MECHPREFS;
                }
            }

            string serverHost = adriver.getConnectionDetails().getHost();

            fSaslClient client = null;

            fAuthCredential saslCreds;
            // With prehash on, the password is replaced by the Base64 of Defs.hashPassword(user,
            // password). Only CRAM_MD5 and PLAIN receive these credentials below; other mechanisms
            // get the original ones.
            if (passwordPrehash)
            {
                saslCreds = new fAuthCredential( new System.Net.NetworkCredential(creds.getUserName(), Convert.ToBase64String(Defs.hashPassword(creds.getUserName(), creds.getCredentials().SecurePassword))));
            }
            else
            {
                saslCreds = creds;
            }

            // A mechanism whose client creation throws fSaslException is skipped; the first
            // success ends the loop.
            foreach (MechNames mech in mechlist)
            {
                try
                {
                    if (mech == MechNames.CRAM_MD5 || mech == MechNames.PLAIN)
                    {
                        client = sasl.createSaslClient(new[] {mech}, Message.PROTONAME, serverHost, saslCreds);
                    }
                    else
                    {
                        client = sasl.createSaslClient(new[] {mech}, Message.PROTONAME, serverHost, creds);
                    }
                }
                catch (fSaslException)
                {
                    continue;
                }
                break;
            }
            // client stays null only when every listed mechanism failed or the list was empty.
            if (client == null)
            {
                throw new fSaslException("Requested SASL mechanisms not supported by chosen library");
            }

            try
            {
                // An empty, non-null challenge makes the first evaluateChallenge produce the
                // initial response. Null means the first send carries no data and the client waits
                // for a server challenge.
                byte[] challenge = (client.hasInitialResponse()) ? Message.NULLMSG : null;

                // The selector must be written before any SASL message so the server handles what
                // follows as a SASL exchange.
                loginProtocol.sendContextSelector( new byte[] { 254 }); //SASL - (254)

                // The mechanism name goes out only with the first response, because first is
                // cleared after that send.
                String first = client.getMechanismName();
                while (!client.isComplete())
                {
                    byte[] response = (challenge == null) ? null : client.evaluateChallenge(challenge);
                    // status still holds the value read with the previous challenge; a server PASS
                    // while the client still produces data means the two sides disagree, so the
                    // login is aborted.
                    if (loginProtocol.status == ClientMessage.STATUS_PASS && response != null)
                    {
                        throw new fSaslException("Protocol out of sync during SASL-" + client.getMechanismName() + " for user=" + creds.getUserName() + " - " + ((new String(Encoding.Unicode.GetChars(response)))));
                    }

                    // Once the client is complete, a final response is sent only if the last
                    // evaluation produced one.
                    if (!client.isComplete() || response != null)
                    {
                        loginProtocol.sendResponse(first, response);
                    }

                    first = null;

                    // status starts at STATUS_MORE, so the first send is always followed by
                    // reading the server's status and challenge; STATUS_FAIL throws inside
                    // readChallenge.
                    if (loginProtocol.status == ClientMessage.STATUS_MORE)
                    {
                        challenge = loginProtocol.readChallenge(client.getMechanismName(), creds.getUserName());
                    }
                    // On a no-auth redirect, the nhp and nhps protocols throw. Other protocols log
                    // in again through a context built from the user name alone, and that context
                    // is returned.
                    if (loginProtocol.status == ClientMessage.STATUS_REDIRECT_NOAUTH)
                    {
                        if (driverProtocol.Equals("nhp") || driverProtocol.Equals("nhps"))
                        {
                            throw new fSaslRedirectException(); //nirv-url hub redirection (no auth support)
                        }

                        fLoginContext loginContext = fClientLoginContext.getInstance(driverProtocol, new fAuthCredential(creds.getUserName()));
                        loginrsp = loginContext.login(adriver);
                        return loginContext;
                    }
                }

                // Login is complete - either a failure was triggered or login is complete. If a failure was triggered an exception has already been thrown
                loginrsp = new fDefaultResponse(true);
                // Reached only when isComplete became true without an exception, so a success
                // response is recorded and this context is returned.
                return this;
            }
            finally
            {
                // The client is disposed on every exit, including exceptions and redirects; a
                // failing dispose is only logged, so the login outcome stands.
                try
                {
                    client.dispose();
                }
                catch (Exception e)
                {
                    fLogger.println(fLogger.ERROR, "Failed to dispose of " + client.GetType().ToString() + " for mech=" + client.getMechanismName() + " - " + e.ToString());
                }
            }
        }


        /// <summary>
        /// Returns the collection of certifcates combined with the a private key if a pfx file is supplied.
        /// </summary>
        /// <param name="path">The path of the pfx file that contains the local certificate and the private key.</param>
        /// <param name="pword">The password associated with the pfx file</param>
        /// <returns>A certificate collection containing the client certificate and private key.</returns>
        X509Certificate2Collection fLoginContextSSLAttributes.getCerts(System.String path, System.String pword)
        {
            // Loads once from the pfx file; later calls return the cached collection and ignore
            // both arguments. The cache is shared with the parameterless overload, so whichever
            // runs first decides the certificates.
            if (myCerts == null)
            {
                X509Certificate2 cert = new X509Certificate2(path, pword);
                myCerts = new X509Certificate2Collection();
                myCerts.Add(cert);
            }
            return myCerts;
        }

        /// <summary>
        /// Gets the certificate from personal certificate store and create a certificate collecdtion.
        /// May cause an issue if more than one certificate is found.
        /// </summary>
        /// <returns>A certificate collection containing the client certificate and private key if found.</returns>
        X509Certificate2Collection fLoginContextSSLAttributes.getCerts()
        {
            // Takes every certificate in the current user's personal store, opened read-only,
            // unless a collection is already cached.
            if (myCerts == null)
            {
                X509Store store   = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                myCerts = store.Certificates;
            }
            return myCerts;
        }

        private class ClientMessage : Message
        {
            /// <summary>
            /// Last status byte read from the server; doLogin checks it after each exchange.
            /// </summary>
            public byte status = STATUS_MORE;

            public ClientMessage(fEventInputStream eis, fEventOutputStream eos) : base(eis, eos)
            {
            }

            public byte[] readChallenge(System.String mechname, System.String username)
            {
                // Each server frame starts with a status byte, followed by an optional message.
                status = eis.readByte();
                if (status == STATUS_FAIL)
                {
                    throw new fSaslException("Authentication failed during SASL-" + mechname + " for user=" + username);
                }
                return readMessage();
            }

            public void sendContextSelector(byte[] ctxtype)
            {
                eos.write(ctxtype);
            }

            /// <summary>
            /// The mechanism string, when given, precedes the framed message; the flush sends the
            /// whole response before the next challenge is read.
            /// </summary>
            public void sendResponse(System.String mechanism, byte[] msg)
            {
                if (mechanism != null)
                {
                    eos.writeString(mechanism);
                }
                write(msg);
                eos.flush();
            }
        }
    }
}
