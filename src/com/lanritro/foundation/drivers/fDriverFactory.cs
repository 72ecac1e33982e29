using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;
using com.lanritro.foundation.security.sasl;

namespace com.lanritro.foundation.drivers {

    public class fDriverFactory : fBaseObject {
        protected List <fConnectionDetails > myConnectionList;
        protected readonly fAuthCredential myCreds;

		public fDriverFactory(fAuthCredential creds = null) {
			myConnectionList = new List <fConnectionDetails >();
            myCreds = creds;	
		}

		public void addConnection(string URL) {
			try {
				lock( myConnectionList )
					{	myConnectionList.Add( new fConnectionDetails(URL) );	}
			}  catch ( Exception e ) {
            throw new Exception( e.Message );
			}
		}
	
		public void addConnection(fConnectionDetails details) {
			try {
				lock( myConnectionList )
					{	myConnectionList.Add( details );	}
			}  catch ( Exception e ) {
				throw new fException( e.Message );
			}
		}
	
		/// <summary>
		/// The live list is returned, not a copy; callers that change it should lock on it as this
		/// class does.
		/// </summary>
		public List <fConnectionDetails > getConnectionList() {
			return myConnectionList;
		}
		
		/// <summary>
		/// Each attempt walks the whole list; waits between failed attempts double from one second
		/// (1s, 2s, 4s...), and the method throws once retryCount failures are reached, so a
		/// retryCount of 0 or 1 gets a single attempt.
		/// </summary>
		public fDriver connect(int retryCount) {
			//Try to open a connection
			bool connected = false;
			int ct = 0;
			long waitTime = 1000; //In millis
			fDriver d = null;
			
			while (!connected) {
				d = doConnect( myConnectionList, myCreds );
				if (d == null) {
					fLogger.log.report (0, "Failed to connect to remote host");
					ct ++;
					if (ct >= retryCount)
						throw new Exception ("Retry count exceeded on attempt to connect to host");

					try {
						Thread.Sleep ( (int)waitTime );
						waitTime *= 2; //Next time around the loop we'll wait this long before retrying
					} catch (Exception) {}
					
				} else {
					fLogger.log.report (0, "Connected to remote server, we have a driver...");
					return d;
				}
			}
			return d;
		}
		
		/// <summary>
		/// Try to connect attempting any configured browser proxy
		/// </summary>
		/// <param name="connectionList"></param>
		/// <param name="creds"></param>
		/// <returns></returns>
		private fDriver doConnect(List<fConnectionDetails> connectionList, fAuthCredential creds) {
			fDriver d = null;
			
			for (int i = 0; i < connectionList.Count; i ++) {
				fConnectionDetails details = connectionList[i];
				
				// Only nhps entries that ask for CONNECT try the system proxy first; every
				// entry, including these on failure, then gets a plain attempt.
				if (details.getType() == fConnectionDetails.s_nhps && details.useConnect()) {
					// We should be able to connect to do it directly via a get URL or if a proxy is present construct a tunnel
					Uri proxyURI = null;
					try {
						proxyURI = WebProxy.GetDefaultProxy().Address;
					} catch (Exception e) {
						fLogger.log.report(fLogger.sFatal, e);
					}
					if (proxyURI != null) {
                        Uri sslUri = null;

                        IPAddress ipAddr;
                        // IPv6 literals must be bracketed in a URI, otherwise the colons in the
                        // address clash with the port separator.
                        if (IPAddress.TryParse(details.getHost(), out ipAddr) && ipAddr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                            sslUri = new Uri("https://[" + details.getHost() + "]:" + details.getPort());
                        else
                            sslUri = new Uri("https://" + details.getHost() + ":" + details.getPort());
						
						System.Net.Sockets.Socket ssl = null;
						try {
							ssl = getProxySocket( proxyURI, sslUri );
						} catch (Exception e) {
							fLogger.log.report(fLogger.sFatal, e);
						}
						// Inside the proxy tunnel the server is reached as nsps (the SSL socket
						// driver) on the same host and port, rather than as a URL driver.
						fConnectionDetails directURL = new fConnectionDetails( fConnectionDetails.s_nsps, details.getHost(), details.getPort(), "" );
						d = (ssl == null) ? null : attemptConnection( directURL, creds, ssl );
						if (d != null) {
							fLogger.println(fLogger.sAudit, "Connection: Direct connect to server via proxy successful");
							return d;
                        }
                        else if (ssl != null) {
						    // A tunnel that failed to yield a driver is closed here before falling
						    // back to connecting the entry without a proxy.
						    ssl.Close();
                        }
					}
				}
				d = attemptConnection(details, creds, null);
				
				if (d != null)
					return d;
			}
			return d;
		}
		
		/// <summary>
		/// Rotates the first entry to the end so the next pass starts from another server; a list
		/// of zero or one entry is left alone and false is returned.
		/// </summary>
		public bool incrementConnectionList() {
			lock (myConnectionList) {
				if (myConnectionList.Count > 1) {
					fConnectionDetails cd = myConnectionList[0];
					myConnectionList.RemoveAt(0);
					myConnectionList.Add (cd);
					if (fLogger.canLog(fLogger.sInformative))
						fLogger.log.report(fLogger.sInformative, "Incrementing driver connections: " + string.Join(",", myConnectionList));
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Attempts connection to the Nirvana Server
		/// </summary>
		/// <param name="cd"></param>
		/// <param name="creds"></param>
		/// <param name="proxy">A HTTPs Tunnel via a Proxy</param>
		/// <returns></returns>
		protected fDriver attemptConnection (fConnectionDetails cd, fAuthCredential creds, System.Net.Sockets.Socket proxy) {
			fDriver d = null;
			fLoginContext myContext;
			
			try {
				myContext = fClientLoginContext.getInstance(fConnectionDetails.getProtocolString(cd.getType()), creds);
				if ((cd.getVirtualName() != null) && (myContext is fClientLoginContext) )
					((fClientLoginContext)myContext).setVirtualHostName (cd.getVirtualName());

				// Unknown types leave the driver null, so the method returns null and the entry
				// counts as failed.
				switch (cd.getType()) {
					case fConnectionDetails.s_nsp:
						
						d = new fSocketDriver (cd.getHost(), cd.getPort(), myContext);
						break;

					case fConnectionDetails.s_nsps:
						
						if (proxy == null) {
							d = new fSSLSocketDriver (cd.getHost(), cd.getPort(), myContext);
						} else {
							d = new fSSLSocketDriver (cd.getHost(), cd.getPort(), myContext, proxy );
						}
						break;

					case fConnectionDetails.s_nhp:
						d = new fURLDriver (cd.getHost(), cd.getPort(), cd.getFile(), myContext, false );
						break;

					case fConnectionDetails.s_nhps:
						d = new fURLDriver (cd.getHost(), cd.getPort(), cd.getFile(), myContext, true );
						break;

					case fConnectionDetails.s_shm:
						d = new fSHMDriver( cd.getFile(), myContext );
						break;
				}
				
				if (d != null) {
					// The connect timeout covers only open(); zero afterwards removes any timeout
					// for normal traffic.
					d.setTimeout(fConnectionSettings.getSocketConnectTimeout());
					d.open();
					d.setTimeout(0);
					return d;
				}
			} catch (Exception e) {
				fLogger.log.report(fLogger.sFatal,e);
				// A partly opened driver is closed before returning null so the next entry starts
				// without it.
				if (d != null) {
					try {
						d.close();
						d = null;
					} catch (Exception) {}
				}

				if ( e is fSaslRedirectException ) {
					// Due to the change in authentication method, which can't be mixed and matched,
					// we need to redo the authentication against the remote realm. So we pass a new
					// fAuthCredential with no password and login at the remote realm.
					return attemptConnection( cd, new fAuthCredential(creds.getUserName()), proxy );
				} else if ( e is fSaslException ) {
					throw e;
                }
			}
			
			return null;
		}

		/// <summary>
		/// Attempts connection to the Nirvana Server using the HTTPS bridge and follows it through to a fSSLAsyncSocketDriver
		/// </summary>
		/// <param name="cd"></param>
		/// <param name="username"></param>
		/// <param name="proxy">A HTTPs Tunnel via a Proxy</param>
		/// <returns></returns>
		protected fDriver attemptProxyConnection (fConnectionDetails cd, string username, fSocket proxy) {
			fDriver d = null;

			try {
				fLoginContext mycontext = fClientLoginContext.getInstance(fConnectionDetails.getProtocolString(cd.getType()), new fAuthCredential(username));
				if ((cd.getVirtualName() != null) && (mycontext is fClientLoginContext) )
					((fClientLoginContext)mycontext).setVirtualHostName (cd.getVirtualName());

				d = new fSSLAsyncSocketDriver (mycontext, proxy);
				if (d != null) {
					d.setTimeout(fConnectionSettings.getSocketConnectTimeout());
					d.open();
					d.setTimeout(0);
					return d;
				}
			} catch (Exception) {
				if (d != null) {
					try {
						d.close();
						d = null;
					} catch (Exception) {}
				}
			}
			
			return null;
		}

		public string getUserName() {
			return myCreds.getUserName();
		}
		
		public static fSocket getProxyfSocket( Uri proxy, Uri url ) {

            fSocket socket = new fSocket( proxy.Host, proxy.Port );
			
			int port = url.Port;
			// A Uri without a port gives -1 here, so the scheme default is filled in: 443 for
			// https, 80 for anything else.
			if ( port == -1 ) {
				if ( url.Scheme.ToLower().Equals( "https" ) )
					port = 443;
				else
					port = 80;
			}
			
			// HTTP/1.0 CONNECT asks the proxy to open a raw TCP tunnel to host:port, with the
			// blank line ending the request headers.
			string buffer = "CONNECT " + url.Host + ":" + port + " HTTP/1.0\r\n\r\n";
            UTF8Encoding enc = new UTF8Encoding();
			byte[] connect = enc.GetBytes( buffer );
			
			socket.write(connect, 0, connect.Length);
			socket.flushCalled();
			
			BinaryReader s = new BinaryReader( socket.getInputStream() );
			
            //Setting the socket recieve timeout explicitly as this response must surely return straight-away - if it doesn't
            // then we run the risk of the socket timeout _not_ being reset to 0...!
            socket.myActualSocket.ReceiveTimeout = 20000;
			
			// Read the response, look for a "200" to confirm a successful tunnel connection
			bool done = false;
			bool found = false;
			byte[] response = new byte[1000];
			int i = 0;
			
			while( ! done ) {
				int b = s.Read();
				if (b == -1)
					throw new Exception("End of file");

				response[i] = (byte) b;

				i ++;
				// The status line ends with a bare LF after CR/LF pairs; two LFs with only CRs
				// between them mark the blank line closing the proxy headers, so the whole header
				// block is consumed before the tunnel is handed on.
				if (b == 10) {
					if ( found )
						done = true;
					else
						found = true;
				} else {
					if (b != 13) {
						found = false;
					}
				}
			}
			
			string resp = enc.GetString( response, 0, response.Length );
			if ( resp.IndexOf( " 200 " ) == -1 )
                throw new Exception ( "Unable to construct a tunnel via the proxy" );

			return socket;
		}
		
		public static System.Net.Sockets.Socket getProxySocket( Uri proxy, Uri url ) {
			IPHostEntry ipHostInfo = System.Net.Dns.GetHostEntry( proxy.Host );
            // Only the first resolved address is used, and the socket is created for that
            // address's family.
            IPAddress ipAddress = ipHostInfo.AddressList[0];
            System.Net.Sockets.Socket sender = new System.Net.Sockets.Socket( ipAddress.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp );
            IPEndPoint remoteEP = new IPEndPoint(ipAddress, proxy.Port);
            sender.Connect(remoteEP);
	
			int port = url.Port;
			if ( port == -1 ) {
				if ( url.Scheme.ToLower().Equals( "https" ) )
					port = 443;
				else
					port = 80;
			}
			
			string buffer = "CONNECT " + url.Host + ":" + port + " HTTP/1.0\r\n\r\n";
			System.IO.Stream networkStream = new System.Net.Sockets.NetworkStream( sender );
            UTF8Encoding enc = new UTF8Encoding();
			byte[] connect = enc.GetBytes( buffer );
			
			networkStream.Write(connect, 0, connect.Length);
			networkStream.Flush();
			
			BinaryReader s = new BinaryReader( networkStream );
			
            //Setting the socket recieve timeout explicitly as this response must surely return straight-away - if it doesn't
            // then we run the risk of the socket timeout _not_ being reset to 0...!
            sender.ReceiveTimeout = 20000;
			
			// Read the response, look for a "200" to confirm a successful tunnel connection
			bool done = false;
			bool found = false;
			byte[] response = new byte[1000];
			int i = 0;
			
			while( ! done ) {
				int b = s.Read();
				if (b == -1)
					throw new Exception("End of file");

				response[i] = (byte) b;
				
				i ++;
				if (b == 10) {
					if ( found )
						done = true;
					else
						found = true;
				} else {
					if (b != 13) {
						found = false;
					}
				}
			}
			
			// The whole 1000-byte buffer is decoded, trailing zero bytes included, so the " 200 "
			// search may match anything within it.
			string resp = enc.GetString( response );
			if ( resp.IndexOf( " 200 " ) == -1 ) {
				networkStream.Close();
				networkStream.Dispose();
				sender.Close();
                throw new Exception ( "Unable to construct a tunnel via the proxy" );
			} else
                //Reset the socket timeout
                sender.ReceiveTimeout = 0;
			
			return sender;
		}
    }
}
