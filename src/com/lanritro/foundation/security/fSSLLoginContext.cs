using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using com.lanritro.foundation.drivers;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;

namespace com.lanritro.foundation.security
{
    /// <summary>
    /// Login context that identifies the client by a subject of user@host principals and supplies
    /// client certificates for the TLS handshake. The username and parameterless constructors build
    /// a subject with one principal, the user name and machine host name joined by '@'. login
    /// writes that subject to the driver's output stream, flushes it, and reads a fDefaultResponse
    /// back as the result. setResource can rewrite the principals once with server and client IP
    /// strings. The certificate collection is loaded on first request and reused after that.
    /// </summary>
    public class fSSLLoginContext : fClientLoginContext, fLoginContextSSLAttributes
    {
        private int IPUpdateCount;
        private string myIPAddress;
        private string myUsername;

        /// <summary>
        /// Filled by whichever getCerts overload runs first and then returned by both.
        /// </summary>
        private X509Certificate2Collection myCerts;

        public fSSLLoginContext() : base()
        {
            init2();
        }

        public fSSLLoginContext(string username)
        {
            if (username != null)
                this.myUsername = username;

            init2();
        }

        /// <summary>
        /// Uses the given subject as is; unlike the other constructors it does not call init2.
        /// </summary>
        public fSSLLoginContext(fSubject subject) : base(subject)
        {

        }

        public fSubject getSubject(Object[] parameters)
        {
            return null;
        }

        public override void logout(fDriver adriver)
        {

        }

        public override fLoginResponse login(fDriver adriver)
        {
            try
            {
                fEventOutputStream eos = new fEventOutputStream(adriver.getOutputStream());
                fEventInputStream eis = new fEventInputStream(adriver.getInputStream());

                return login(adriver, eis, eos);
            }
            catch (Exception e)
            {
                // Any failure becomes a new exception that keeps only the inner message.
                throw new Exception("Exception occured while trying to authenticate with the channel server: " + e.Message);
            }
        }

        public override fLoginResponse login(fDriver adriver, fEventInputStream eis, fEventOutputStream eos)
        {
            DateTime startTime = DateTime.MinValue;

            if (fLogger.isDebugEnabled())
                startTime = DateTime.Now;

            // Only runs when a username is held, which the subject-only constructor does not set.
            if (myUsername != null)
                createSubject(myIPAddress, myUsername);

            if (fLogger.canLog(fLogger.sSuccess))
                fLogger.log.report(fLogger.sSuccess, "Security: Sending subject request to the server");

            fSubject aSubject = getSubject();
            // The subject is sent and flushed before the reply is read, so the server gets the
            // request before this side blocks on the response.
            aSubject.writeExternal(eos);

            eos.flush();

            //Get the result
            fDefaultResponse resp = new fDefaultResponse();
            resp.readExternal(eis);

            if (fLogger.isDebugEnabled())
            {
                DateTime endTime = DateTime.Now;
                fLogger.println("Nirvana login took : " + (endTime - startTime));
            }

            return resp;
        }

        public void setResource(string resourceID, Object[] prms)
        {
            // The resource name is compared case-insensitively, and any name other than SERVERIP
            // is ignored.
            if (resourceID.ToUpper().Equals("SERVERIP"))
            {
                // The principals can be rewritten once; a second call throws.
                if (IPUpdateCount > 0)
                    throw new Exception("IP address already changed!");

                List<fPrincipal> principals = getSubject().getPrincipals();
                List<fPrincipal> principalsNew = new List<fPrincipal>();
                for (int i = 0; i < principals.Count; i++)
                {
                    // prms[0] is the server IP and prms[1] the client IP. Every existing principal
                    // is replaced by "client@server", so prms {S, C} gives "C@S", while the
                    // credentials are carried over.
                    string serverIP = (string) prms[0];
                    string clientIP = (string) prms[1];

                    myIPAddress = serverIP;
                    fPrincipal tmp = new fPrincipal(clientIP + "@" + serverIP);
                    principalsNew.Add(tmp);
                }
                fSubject sub = new fSubject(principalsNew, getSubject().getPublicCredentials(), getSubject().getPrivateCredentials());
                setSubject(sub);
                IPUpdateCount++;
            }
        }

        protected override void init()
        {
            getSubject();
        }

        protected void init2()
        {
            if (myUsername == null)
            {
                // Falls back to the operating system user name when none was given.
                myUsername = Environment.UserName;
            }

            myIPAddress = System.Net.Dns.GetHostName();

            string serverIP = null;
            serverIP = myIPAddress;

            // The initial principal is "username@hostname"; its private and public credentials are
            // both null.
            fPrincipal host = new fPrincipal(myUsername + "@" + serverIP);
            List<fPrincipal> list = new List<fPrincipal>();
            list.Add(host);

            setSubject(new fSubject(list, null, null));
        }

        X509Certificate2Collection fLoginContextSSLAttributes.getCerts(string path, string pword)
        {
            // The path and password are only used when no certificates are cached yet; once either
            // overload has run, later calls return the same collection.
            if (myCerts == null)
            {
                X509Certificate2 certificate = new X509Certificate2(path, pword);
                myCerts = new X509Certificate2Collection();
                myCerts.Add(certificate);
            }

            return myCerts;
        }

        X509Certificate2Collection fLoginContextSSLAttributes.getCerts()
        {
            if (myCerts == null)
            {
                // Opens the current user's personal store read-only and keeps all of its
                // certificates as the client certificate set.
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                myCerts = store.Certificates;
            }
            return myCerts;
        }
    }
}
