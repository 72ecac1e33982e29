using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using com.lanritro.foundation.io;
using com.lanritro.nirvana.client;
namespace com.lanritro.foundation.drivers
{
	/// <summary>
	/// Socket whose traffic goes through an fSSLProvider, either directly or after an HTTP CONNECT
	/// tunnel through a proxy. Until the tunnel is up, flushing and receiving fall back to the
	/// plain fSocket behaviour so the proxy sees clear text. After that, outgoing bytes go to
	/// SecureClientSend and incoming bytes are handed to the provider through DataAvailable.
	/// </summary>
	public class fSSLSocket:fSocket
	{
		/// <summary>
		/// Static, so the first socket that finds a factory caches it for every later socket.
		/// </summary>
		public static fSSLProviderFactory myFactory;
		
		private fSSLProvider secureClient;
		private bool proxyConnect;
		private bool connectDone;
		
		public fSSLSocket(System.String host, int port, bool connect) : base(host, port)
		{

			proxyConnect = connect;
			// For a direct connection the provider is set up here. In proxy mode it is deferred
			// until the tunnel is confirmed, because the CONNECT exchange must stay unencrypted.
			if (!proxyConnect)
			{
				if (myFactory == null)
				{
					myFactory = fSSLProviderFactory.GetFactory();
					if (myFactory == null)
					{
						throw new System.NotSupportedException("No SSL Provider Factory has been found");
					}
				}
				
				secureClient = myFactory.NewInstanceOf();
				secureClient.SetupSSL(this);
			}
		}
		
		public fSSLSocket(System.Uri proxy, System.Uri url) : this(proxy.Host, proxy.Port, true)
		{

			
			int port = url.Port;
			
			// Uri.Port is -1 when no port is known, so the port is chosen from the scheme: 443 for
			// https and 80 for anything else.
			if (port == - 1)
			{
				if (url.Scheme.ToLower().Equals("https"))
				{
					port = 443;
				}
				else
				{
					port = 80;
				}
			}
			
			System.String req = "CONNECT " + url.Host + ":" + port + " HTTP/1.0\r\n\r\n";
			
			UTF8Encoding encoder = new UTF8Encoding();
			byte[] r = encoder.GetBytes(req);

			// connectDone is still false here, so flushCalled sends these bytes through the base,
			// unencrypted.
			write(r, 0, r.Length);
			flushCalled();
			
			BinaryReader reader = new BinaryReader(getInputStream());
			
			// Limits each proxy read to 20 seconds while waiting for the reply; it is reset to 0
			// once the tunnel is up.
			myActualSocket.ReceiveTimeout = 20000;
			
			bool newLineDone = false;
			bool done = false;
			
			byte[] response = new byte[1000];
			
			int mc = 0;
			
			while (!done)
			{
				int c = reader.Read();
				
				if (c == - 1)
				{
					throw new System.Exception("End of file");
				}

				response[mc] = (byte) c;
				mc++;
				
				// The reply headers end at an empty line. A '\n' sets newLineDone and a second
				// '\n' finishes the loop, with '\r' ignored in between. Any other byte resets the
				// state, so "OK\r\n\r\n" ends on the final '\n'.
				if (c == '\n')
				{
					if (newLineDone)
						done = true;
					else
						newLineDone = true;
				}
				else if (c != '\r')
				{
					newLineDone = false;
				}
			}
			
			System.String resp = encoder.GetString(response, 0, response.Length);
			
			// The tunnel is accepted only if the reply text contains " 200 ".
			if (resp.IndexOf(" 200 ") == - 1)
			{
				throw new System.Exception("Unable to construct a tunnel via the proxy");
			}
			
			myActualSocket.ReceiveTimeout = 0;
			connectDone = true;

			if (myFactory == null)
			{
				myFactory = fSSLProviderFactory.GetFactory();
				if (myFactory == null)
				{
					throw new System.NotSupportedException("No SSL Provider Factory has been found");
				}
			}
			
			secureClient = myFactory.NewInstanceOf();
			secureClient.SetupSSL(this);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void  flushCalled()
		{
			if (proxyConnect && !connectDone)
			{
				base.flushCalled();
			}
			else
			{
				if (!ostream.Available())
				{
					return;
				}
                int iSize = (int)ostream.Length;
				
				if (iSize <= 0)
				{
					return;
				}
				byte[] _b = new byte[iSize];
				
				ostream.Read(_b, 0, iSize);

			    lock (_sendSocketArgs)
			    {
			        secureClient.SecureClientSend(_b, 0, _b.Length);
			    }
			}
		}

        public override void ReceiveCallback(Object sender, SocketAsyncEventArgs e)
		{

			// Before the tunnel is up, received bytes go to the base handler so the constructor
			// can read the proxy reply in clear text.
			if (proxyConnect && !connectDone)
			{
				base.ReceiveCallback(sender, e);
				return;
			}

		    lock (_receiveSocketArgs)
			{
                try
                {
                    if (e.SocketError == SocketError.Success && e.BytesTransferred > 0)
                    {
                        lock (_receiveBuffer)
                        {
                            // Appends the new bytes to _receiveBuffer at its current Offset, then
                            // advances Offset by the same count.
                            Buffer.BlockCopy(e.Buffer, e.Offset, _receiveBuffer.Buffer, _receiveBuffer.Offset,
                                             e.BytesTransferred);

                            _receiveBuffer.Offset += e.BytesTransferred;

                            // The loop only ends when Offset reaches 0, so it relies on
                            // DataAvailable taking bytes out of _receiveBuffer.
                            while (_receiveBuffer.Offset > 0)
                            {
                                secureClient.DataAvailable();

                                if (_receiveBuffer.Offset == 0)
                                {
                                    break;
                                }
                            }

                            receiving = false;
                        }
                    }
                    else
                    {
                        // On a socket error or a zero-byte read this returns before ReceiveAsync,
                        // so no further receive is started.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception thrown : " + ex.Message);
                }
                
			}

			// Starts the next asynchronous receive, also after an exception has been printed.
			ReceiveAsync(_receiveSocketArgs);
		}
	}
}
