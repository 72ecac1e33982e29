using System;
using System.Collections.Generic;
using com.lanritro.foundation.drivers;
using com.lanritro.foundation.io;
using com.lanritro.foundation.fbase;
namespace com.lanritro.foundation.security
{
    /// <summary> 
    /// This Login Context will provide a default, non-secure, way of accessing channels 
    /// </summary>
    public class fDefaultLoginContext : fClientLoginContext
    {
        /// <summary>
        /// The username is resolved once from the operating system and then shared by every default
        /// context that has no explicit name.
        /// </summary>
        private static String myDefaultUsername = null;
        private readonly String myUsername;
        public static fSocketConnectionFactory myFactory = null;
        private int IPUpdateCount = 0;

        private String myIPAddress = null;

        /// <summary>
        /// Returns the username that will be use to connect to the sever.
        /// The username is stored in the static field fDefaultLoginContext.myDefaultUsername
        /// and takes effect for all connection that used the  default login context constructor.
        /// </summary>
        public static String getUsername()
        {
            if (myDefaultUsername == null)
            {
                myDefaultUsername = Environment.UserName;
            }

            return myDefaultUsername;
        }

        public fDefaultLoginContext() : base()
        {
            this.myUsername =  getUsername();
        }

        /// <summary>
        /// Creates a fDefaultLoginContext with the specified username said username
        /// is stored with this instance of fDefaultLoginContext, the actually field
        /// that holds the username used doesn't link to the static field {@link #getUsername()}
        /// </summary>
        /// <param name="username"></param>
        public fDefaultLoginContext(String username) 
                                : base()
        {
            // A null username falls back to the shared default.
            this.myUsername = username ?? getUsername();
        }

		public fDefaultLoginContext(fSubject subject) : base(subject)
		{
		}

        /// <summary>
        ///  reserved, should not be called
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public fSubject getSubject(Object[] parameters)
        {
            return null;
        }

        /// <summary>
        /// Set certain parameters back in the driver.
        /// This method is used to set the actual IP address of the client
        /// </summary>
        /// <param name="resourceID">The unique identifier for the object to which the parameters depict.</param>
        /// <param name="param">The fully qualified separate parameters that the object takes or an empty array.</param>
        public void setResource(String resourceID, Object[] param)
        {
            if (resourceID.ToUpper().Equals("SERVERIP")) 
            {

                //only do the below once, after that the IP address does not change
                if (IPUpdateCount > 0) 
                {
                  throw new Exception("IP address already changed!");
                }

                List<fPrincipal> principalList = this.getSubject().getPrincipals();
                List<fPrincipal> newPList = new List<fPrincipal>();

                for (int i = 0; i < principalList.Count; i++) 
                {
                    fPrincipal p = principalList[i];
                    //get username; this will change the host part to the given IP address
                    String pname = p.getName();
                    int pIndx = pname.IndexOf("@");
                    // The new address is also kept for later calls to createSubject.
                    String realname = (String) param[0];
                    myIPAddress = realname;
                    fPrincipal newP = new fPrincipal(pname.Substring(0, (pIndx) - (0)) + "@" + realname);
                    newPList.Add(newP);
                }

                // Public and private credentials are carried over unchanged into the new subject.
                fSubject s = new fSubject(newPList, this.getSubject().getPublicCredentials(), this.getSubject().getPrivateCredentials());
                this.setSubject(s);
                IPUpdateCount++;
            }
        }

        public override void logout(fDriver adriver)
        {
            // Nothing to do
        }

        /// <summary>
        /// Uses a given fDriver object and a given fEventInputStream object and a
        /// given fEventOutputStream object to authenticate the user. The returned
        /// fLoginResponse object indicates whether or not the user has been
        /// succesully authenticated.
        /// </summary>
        /// <param name="adriver">an established fDriver object for transport services</param>
        /// <param name="istream"> a fEventInputStream object </param>
        /// <param name="ostream"> a  fEventOutputStream object </param>
        /// <returns>fLoginResponse indicates whether the user is authenticated or not.</returns>
        public override fLoginResponse login(fDriver adriver, fEventInputStream istream, fEventOutputStream ostream)
        {
            // Unless a subject was supplied, the subject is rebuilt on every login, so a stored IP
            // and virtual host take effect at that point.
            if (myUsername != null)
            {
                createSubject(myIPAddress, myUsername);
            }

            if (fLogger.canLog(fLogger.sSuccess))
            {
                fLogger.log.report(fLogger.sSuccess, "Security: Sending subject request to the server");
            }
            // send the subject containing the identity of the user of this default login context
            getSubject().writeExternal(ostream);
            ostream.flush();

            // block waiting for server to respond
            //check return object to see if connection is authorised
            fDefaultResponse response = new fDefaultResponse();
            // Blocks until the server's single boolean reply arrives.
            response.readExternal(istream);

            if (fLogger.canLog(fLogger.sSuccess))
            {
                fLogger.log.report(fLogger.sSuccess, "Security: Server response : Authenticated = " + response.authenticated());
            }
            return response;
        }

        /// <summary>
        /// This method attempts an authentication using with the specified fDriver
        /// </summary>
        /// <param name="adriver">The driver to pass the request through</param>
        /// <returns>The response, or exception</returns>
        public override fLoginResponse login(fDriver adriver)
        {
            try
            {

                // These streams are created without an event factory, buffering or compression
                // settings.
                fEventOutputStream ostream =  new fEventOutputStream(adriver.getOutputStream());
                fEventInputStream istream = new fEventInputStream(adriver.getInputStream());

                return login(adriver, istream, ostream);
            }
            catch (Exception e)
            {
                // The original exception survives only as text, so its type and stack trace are
                // lost.
                throw new Exception("Exception occured while trying to authenticate with the channel server: " + e);
            }
        }

        protected override void init()
        {

        }
    }
}
