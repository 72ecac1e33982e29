/*
 * Base login context for clients. A static factory picks a concrete context from the credentials
 * and protocol id, and createSubject builds the subject that subclasses send at login. That
 * subject holds one principal of the form user@host. If setVirtualHostName was called beforehand,
 * it also holds a private credential named virtualRealm with the host name as UTF-8 bytes.
 */
using com.lanritro.foundation.fbase;
using System;
using System.Collections.Generic;
using System.Text;
using com.lanritro.foundation.drivers;
using com.lanritro.foundation.io;
namespace com.lanritro.foundation.security
{

	public abstract class fClientLoginContext : fLoginContext
	{
		protected String myVirtualHostName;
		protected fClientLoginContext() : base()
		{
		}

		protected fClientLoginContext(fSubject subject) : base(subject)
		{
		}

		public static fLoginContext getInstance(String protocolID, fAuthCredential creds)
		{
			fLoginContext loginContext = null;
			String username = creds != null ? creds.getUserName() : null;
			try 
			{
				// Credentials with a password select the SASL context whatever the protocol.
				// Otherwise the protocol id is matched ignoring case, and an unrecognized id
				// leaves the result null.
				if (creds != null && creds.hasPassword()) 
				{
					loginContext = new fSaslClientLoginContext(protocolID, creds);
				}
				else if (protocolID.ToLower().Equals("nsp")) 
				{
					loginContext = new fDefaultLoginContext(username);
				} 
				else if (protocolID.ToLower().Equals("nsps")) 
				{
					loginContext = new fSSLLoginContext(username);
				} 
				else if (protocolID.ToLower().Equals("nhp")) 
				{
					loginContext = new fDefaultLoginContext(username);
				} 
				else if (protocolID.ToLower().Equals("nhps")) 
				{
					loginContext = new fSSLLoginContext(username);
				}
                else if (protocolID.ToLower().Equals("shm"))
                {
                    loginContext = new fDefaultLoginContext(username);
                }
			} 
			catch (Exception e) 
			{
				// Any exception is logged and null is returned, including the one a null
				// protocolID raises when no password is given.
				fLogger.log.report(fLogger.sFailure, e.Message);
			}
			return loginContext;
		}

		public static fLoginContext getInstance(String protocolID) 
		{
			return getInstance(protocolID, null);
		}

		public void setVirtualHostName(String name)
		{
			this.myVirtualHostName = name;
		}

		protected void createSubject(String ipAddress, String username) 
		{
			String hostAddress = null;
				hostAddress = ipAddress;
				
				// A null ipAddress becomes the literal text null, so username u gives the
				// principal u@null.
				fPrincipal princ = new fPrincipal(username + "@" + (hostAddress ?? "null"));
				List<fPrincipal> principals = new List<fPrincipal>();
				principals.Add(princ);

			    List<fCredential> privCred = null;
		    if (this.myVirtualHostName != null) 
			{
		      	UTF8Encoding utf8 = new UTF8Encoding();
		      	fCredential creds = new fCredential("virtualRealm", utf8.GetBytes(this.myVirtualHostName));
		      	privCred = new List<fCredential>();
		      	privCred.Add(creds);
		    }
		    this.setSubject(new fSubject(principals, privCred, null));
	  	  }
	}
}
