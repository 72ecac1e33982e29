using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace com.lanritro.foundation.drivers
{
	/// <summary>
	/// This class provides an client side implementation of the NSP socket
	/// type driver. NSP sockets have a preface bytes which is used to
	/// configure server endpoint with preferences (see fConnectionSettings.preface()).
	/// 
	/// Pass fURLs as initialisation strings into fConnectionManager
	/// getSession methods (see fConnectionManager).
	/// </summary>
	public class fSocketDriver : fDriver,com.lanritro.foundation.fbase.fPipedStreamFlushHandler
	{
		#region Attributes
		
		protected Socket mySocket;
		protected Stream istream;
		protected String hostName;
		protected Stream ostream;
		protected IPEndPoint remoteEP;
		protected IPEndPoint localEP;

		#endregion

		#region Construction

		/// <summary>
		/// Construct an NSP socket driver using the given parameters
		/// </summary>
		/// <param name="host">The host to connect to</param>
		/// <param name="port">The port to connect to on the host</param>
		/// <param name="context">The login context</param>
		public fSocketDriver(String host, int port, com.lanritro.foundation.security.fLoginContext context) : base(context)
		{
			myType = "nsp";
			createSocket(host,port);
			socketSetup();
		}

		/// <summary>
		/// Constructor to allow this object to be extended.
		/// </summary>
		/// <param name="context"></param>
		public fSocketDriver(com.lanritro.foundation.security.fLoginContext context) : base(context)
		{
		}

		/// <summary>
		/// Create a new socket connection.
		/// </summary>
		/// <param name="host">Host to connect too.</param>
		/// <param name="port">Port to connect to on the host.</param>
		protected virtual void createSocket(String host, int port)
		{
			// basic socket setup

			DateTime start = DateTime.MinValue;
			
			if(com.lanritro.foundation.fbase.fLogger.isDebugEnabled())
				start = DateTime.Now;
			IPAddress ipAddress=null;
			try
			{
				// A loopback address is preferred and named "localhost". Otherwise the first
				// forward-lookup address is used, and its host name is taken from the host entry.
				if (fConnectionDetails.sEnableReverseDNSLookups)
				{
					IPAddress[] addresses = Dns.GetHostAddresses(host);
					if (addresses.Length == 0)
					{
						// No addresses available
						ipAddress = IPAddress.Parse(host);
						hostName = host;
					}
					else
					{
						Boolean match = false;
						foreach (IPAddress tempAddress in addresses)
						{
							if (IPAddress.IsLoopback(tempAddress))
							{
								ipAddress = tempAddress;
								hostName = "localhost";
								match = true;
								break;
							}
						}
						if (!match)
						{
							IPHostEntry hostEntry=Dns.GetHostEntry(host);
							// If the host entry has no addresses, the address from
							// GetHostAddresses is kept, but the host name still comes from the
							// host entry.
							if (hostEntry.AddressList.Length == 0)
							{
								// No address returned use the one we already have
								ipAddress = addresses[0];
							}
							else
							{
								ipAddress = hostEntry.AddressList[0];
							}

							hostName=hostEntry.HostName;
						}

						if(com.lanritro.foundation.fbase.fLogger.isDebugEnabled())
						{
							com.lanritro.foundation.fbase.fLogger.println("DNS lookup took "+(DateTime.Now - start));	
						}
					}
				}
				else
				{
					ipAddress = IPAddress.Parse(host);
					hostName = host;
				}
			}
			catch (System.Exception)
			{
				ipAddress = IPAddress.Parse(host);
				hostName = host;
			}
			if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
			{
				mySocket = new Socket( AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
			}
			else
			{
				mySocket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			}
			

			remoteEP = new IPEndPoint( ipAddress,port);
			
			// Buffer sizes are set before connecting so they apply to the connection from the
			// start.
			mySocket.SendBufferSize	= com.lanritro.foundation.io.fConnectionSettings.sendSocketBufferSize;
			mySocket.ReceiveBufferSize = com.lanritro.foundation.io.fConnectionSettings.recvSocketBufferSize;
			
			if(com.lanritro.foundation.fbase.fLogger.isDebugEnabled())
				start = DateTime.Now;
			
			mySocket.Connect(remoteEP);
			
			if(com.lanritro.foundation.fbase.fLogger.isDebugEnabled())
				com.lanritro.foundation.fbase.fLogger.println("Socket connect took "+(DateTime.Now - start));
			mySocket.SetSocketOption(SocketOptionLevel.Tcp,SocketOptionName.Debug,true);

			localEP = (IPEndPoint)mySocket.LocalEndPoint;
		}

		/// <summary>
		/// setup nice streams to/from the socket.
		/// </summary>
		protected virtual void socketSetup()
		{
			istream = new NetworkStream(mySocket);
			// Two NetworkStream instances share one socket, one for reading and one for writing.
			ostream = new NetworkStream(mySocket);
			myWeight = 1;
		}

		/// <summary>
		/// This method is called when flush is called on an
		/// fPipedOutputStream object.
		/// </summary>
		public void flushCalled()
		{
			int available = (int)ostream.Length;
			if(available <= 0)
				return;
            byte[] buffer = new byte[available];
			ostream.Read(buffer,0, available);

			SocketAsyncEventArgs e = new SocketAsyncEventArgs();
			e.SetBuffer(buffer,0,buffer.Length);
			e.UserToken = mySocket;
			e.RemoteEndPoint = remoteEP;
			e.Completed += delegate(object sender, SocketAsyncEventArgs args) { args.SetBuffer(null,0,0); };
			if(!mySocket.SendAsync(e))
				e.SetBuffer(null,0,0);
		}

		#endregion

		#region fDriver Members

		public override Boolean isSecure()
		{
			return false;
		}

		/// <summary>
		/// Get a connection parameter from the driver.
		/// </summary>
		/// <param name="key">The parameters key (String).</param>
		/// <returns>The object for a particular key or null if the
		/// parameter was not known.</returns>
		public Object getConnectionParameter(String key)
		{
			if(key.ToLower().Equals("socket"))
				return mySocket;
			return null;
		}

		/// <summary>
		/// The id is computed once from the remote endpoint and then cached.
		/// </summary>
		public override String getId()
		{
			if (myID == null)
			{
				myID = remoteEP.ToString();
			}
			return myID;
		}

		public override String getLocalId()
		{
			if(myLocalID == null)
			{
				myLocalID = localEP.ToString();
			}

			return myLocalID;
		}

		public override int getLocalPort()
		{
			return localEP.Port;
		}

		/// <summary>
		/// Allows a client to update a specific resource property
		/// </summary>
		/// <param name="resourceID">the name of the resource property</param>
		/// <param name="param">The array containing the resource propert settings</param>
		public override void updateResource(String resourceID, Object[] param)
		{			
			// The resource is updated only when the login context is an fDefaultLoginContext. With
			// any other context, this does nothing.
			if(myAuthHandler is com.lanritro.foundation.security.fDefaultLoginContext)
			{
				com.lanritro.foundation.security.fDefaultLoginContext e =
					(com.lanritro.foundation.security.fDefaultLoginContext)myAuthHandler;
				e.setResource(resourceID, param);
				setSubject(e.getSubject());
			}
		}

		public override int getTimeout()
		{
			try
			{
				// If reading the option fails, the timeout is reported as 0.
				return Int32.Parse(mySocket.GetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout).ToString());
			}
			catch (System.Exception)
			{
				return 0;
			}
		}

		public override void setTimeout(int value)
		{
			try 
			{
				mySocket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,value);
			}
			catch(System.Exception fe) 
			{
				com.lanritro.foundation.fbase.fLogger.log.report(com.lanritro.foundation.fbase.fLogger.sFailure, "Unable to set time out on socket : Exception > "+fe.Message);
			}		
		}

		public override fConnectionDetails getConnectionDetails()
		{
			// If anything fails while building the details, port and type stay at 0.
			int port=0;
			int type=0;
			try
			{
				port = remoteEP.Port;
				// If no protocol id is set, the first protocol string is used as the default.
				if (myProtocolId == null)
					myProtocolId = fConnectionDetails.sProtocolStrings[0];
				type = fConnectionDetails.getProtocolType(myProtocolId);
			}
			catch (System.Exception)
			{

			}
			return new fConnectionDetails(type,hostName,port,"");
		}

		public override void open()
		{
			base.open();
			if(com.lanritro.foundation.fbase.fLogger.log.getLogLevel() <= com.lanritro.foundation.fbase.fLogger.sSuccess)
				com.lanritro.foundation.fbase.fLogger.log.report(com.lanritro.foundation.fbase.fLogger.sSuccess,"Protocol: NSP: " + getId() + " connected.");
		}

		public override Stream getInputStream()
		{
			return istream;
		}

		public override Stream getOutputStream()
		{
			return ostream;
		}

		public override void close()
		{
			base.close();
			try 
			{
				// Failure to clear linger is ignored so the socket is still closed.
				mySocket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.Linger,false);
			}
			catch (System.Exception)
			{
			}
			mySocket.Close();
			if(com.lanritro.foundation.fbase.fLogger.log.getLogLevel() <= com.lanritro.foundation.fbase.fLogger.sSuccess)
				com.lanritro.foundation.fbase.fLogger.log.report(com.lanritro.foundation.fbase.fLogger.sSuccess,"Protocol: NSP: " + getId() + " disconnected.");
		}
		#endregion

        public IPEndPoint getLocalAddress()
        {
            return (IPEndPoint)mySocket.LocalEndPoint;
        }

	}
}
