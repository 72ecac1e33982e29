/*
 * Wraps an fSocket as a driver: the host-and-port constructor creates the socket, records the host
 * name and remote endpoint, and sets the weight to 1. Id strings, port and connection details are
 * all derived from that remote endpoint, and the streams come straight from the socket. close
 * shuts down the base driver first and then the underlying socket.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using com.lanritro.foundation.fbase;

namespace com.lanritro.foundation.drivers
{
	public class fAsyncSocketDriver: fDriver, fPipedStreamFlushHandler
	{
		protected fSocket mySocket;
		/// <summary>
		/// createSocket and socketSetup are virtual and run inside this constructor, so an override
		/// runs before the subclass's own constructor body.
		/// </summary>
		public fAsyncSocketDriver(string host, int port, com.lanritro.foundation.security.fLoginContext context)
            : base(context)
		{
            myType = "nsp";
			createSocket(host, port);
			socketSetup();
		}
		
		/// <summary>
		/// Leaves mySocket and remoteEP null until createSocket is called.
		/// </summary>
		public fAsyncSocketDriver(com.lanritro.foundation.security.fLoginContext context)
            : base(context)
		{
            
        }
        protected virtual void createSocket(String host, int port)
        {
            mySocket = new fSocket(host, port);
            hostName = host;
            remoteEP = mySocket.remoteEP;
        }
		protected virtual void  socketSetup()
		{
            myWeight = 1;
		}

        protected string hostName;
        protected IPEndPoint remoteEP;
        /// <summary>
        /// Synchronized locks on this instance, so two flushCalled calls on one driver do not
        /// overlap.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
		public virtual void  flushCalled()
		{
			mySocket.flushCalled();
		}

		public override bool isSecure()
		{
			return false;
		}

		public  Object getConnectionParameter(System.String key)
		{
            // The key matches regardless of case; any other key gives null, and a null key throws.
            if (key.ToLower().Equals("socket"))
            {
				return mySocket;
			}
			return null;
		}

		public override System.String getId()
		{
			// The id is built once from the endpoint's address:port text and then cached.
			if (myID == null)
			{
				myID = remoteEP.ToString();
			}
			return myID;
		}
		
		public override System.String getLocalId()
		{
			if (myLocalID == null)
			{
				myLocalID = remoteEP.ToString();
			}
			return myLocalID;
		}
		
		public override int getLocalPort()
		{
			return remoteEP.Port;
		}
		
        public override void updateResource(System.String resourceID, System.Object[] param)
        {
            // Only an fDefaultLoginContext takes the resource, and the driver's subject is then
            // refreshed from it; any other handler makes this a no-op.
            if (myAuthHandler is com.lanritro.foundation.security.fDefaultLoginContext)
            {
                com.lanritro.foundation.security.fDefaultLoginContext con = (com.lanritro.foundation.security.fDefaultLoginContext)myAuthHandler;
                con.setResource(resourceID, param);
                setSubject(con.getSubject());
            }
        }

		public override int getTimeout()
		{
			return 0;
		}
		
		public override void  setTimeout(int value)
		{
		}
		
		/// <summary>
		/// Both branches take the endpoint's address text, so the reverse lookup setting has no
		/// effect on the result.
		/// </summary>
		public override fConnectionDetails getConnectionDetails()
		{
			System.String host;
            if (fConnectionDetails.sEnableReverseDNSLookups)
            {
                host = remoteEP.Address.ToString();
            }
            else
            {
                host = remoteEP.Address.ToString();
            }

			int port = 0;
			int proto = 0;
			// If anything here throws, port and protocol stay 0. A missing protocol id is filled
			// with the first known protocol string and kept for later calls.
			try 
			{
				port = remoteEP.Port;
				if (myProtocolId == null)
				{
					myProtocolId = fConnectionDetails.sProtocolStrings[0];
				}
				proto = fConnectionDetails.getProtocolType(myProtocolId);
			}
			catch (System.Exception)
			{
			}
			return new fConnectionDetails(proto, host, port, "");
		}

		public override void  open()
		{
			base.open();
			if (fLogger.log.getLogLevel() <= fLogger.sSuccess)
				fLogger.log.report(fLogger.sSuccess, "Protocol: NSP: " + getId() + " connected.");
		}
		
		public override System.IO.Stream getInputStream()
		{
			return mySocket.getInputStream();
		}
		
		public override Stream getOutputStream()
		{
			return mySocket.getOutputStream();
		}
		
		public override void close()
		{
			base.close();
			// getId in the log line still works after the close because the id is cached or built
			// from the stored endpoint.
			mySocket.myActualSocket.Close();
			if (fLogger.log.getLogLevel() <= fLogger.sSuccess)
				fLogger.log.report(fLogger.sSuccess, "Protocol: NSP: " + getId() + " disconnected.");
		}
	}
}
