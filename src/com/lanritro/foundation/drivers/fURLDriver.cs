/*
 * Carries a session over HTTP or HTTPS by sending each batch of output as a separate POST to a
 * servlet path built from the host, port and file. The constructor builds the target Uri and sends
 * one initial request. makeConnection then takes the session id from that response's SessionId
 * header, optionally collects third-party cookies, and keeps the response body as the input
 * stream. Afterwards fURLOutputStream gathers written bytes and calls doFlush, which runs up to
 * three actualFlush attempts. Each attempt builds a fresh request through setupRequest that
 * carries the session id in a Connection-Type header. Any reply other than 200 counts as a failed
 * attempt, and three failures close the driver and throw.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;

namespace com.lanritro.foundation.drivers
{
	public class fURLDriver : fDriver
	{
		public const string METHOD = "POST";


		private static string sMyConnectionType = "Request:";


		private static string sMyConnectionTypeKey = "Connection-Type";


		private static string sMyContentLengthKey = "Content-Length";


		private static string sMyContentType = "text/html";


		private static string sMyContentTypeKey = "Content-type";


		/// <summary>
		/// How many failed GetRequestStream calls actualFlush tolerates within one attempt; because
		/// it tests count &gt; sMyRetryCount, the seventh consecutive failure is the one that gives
		/// up.
		/// </summary>
		public static int sMyRetryCount = 6;


		public static int sMyRetrySleep = 500;


		public static string sMyServletParam = "";


		/// <summary>
		/// 60 seconds in milliseconds, applied as ReadWriteTimeout on the initial request and on
		/// every flush request.
		/// </summary>
		public static int sReadTimeout = 60 * 1000;

		/// <summary>
		/// Static, so setTimeout on any driver changes the Timeout of requests created afterwards
		/// by every driver.
		/// </summary>
		public static int sConnectTimeout = fConnectionSettings.getSocketConnectTimeout();
		/// <summary>
		/// Appended after the caller's file in the constructor, so changing it affects only drivers
		/// constructed later.
		/// </summary>
		private static string sMyServlet = "/com.lanritro.foundation.drivers.servlets.fServletProxy";
		/// <summary>
		/// The initial request; it is the one aborted by close.
		/// </summary>
		private readonly WebRequest con;
		private readonly string file;
		private readonly bool isSSL;
		private readonly fURLOutputStream myOs;
		/// <summary>
		/// Times the initial handshake, then is reset at the start of every doFlush so elapsed
		/// times in the logs cover only that flush.
		/// </summary>
		private StopWatch myTimer = StopWatch.StartNewClock();
		/// <summary>
		/// Reused by every setupRequest, so all flush requests go to the same address as the
		/// initial request.
		/// </summary>
		private Uri request;

		/// <summary>
		/// Session id taken from the initial response, trimmed and possibly narrowed to its nirvana
		/// part; it becomes the driver ID and is sent on every flush.
		/// </summary>
		private string myCookie;
		/// <summary>
		/// Set-Cookie pairs kept from the initial response, each ending in ";", e.g. "a=1; path=/"
		/// is stored as "a=1;".
		/// </summary>
		private string myHTTPCookie;
		private Stream myIn;

		public fURLDriver(string host, int port, string _file, fLoginContext context, bool ssl) : base(context)
		{
			isSSL = ssl;
			myTimer.Begin();
			myOs = new fURLOutputStream(this);
			file = _file;
			setID("Not Connected");
			var protocol = "http";
			myType = "nhp";
			if (ssl)
			{
				protocol = "https";
				myType = "nhps";
			}
			if (fLogger.canLog(fLogger.sInformative))
			{
				debugLog("URL Driver initialisation started: Protocol : " + myType + " Server : " + host + " Port : " +
				         port);
			}
			var start = fTimer.currentTimeMillis();
			try
			{
				// e.g. file "app" gives
				// "app/com.lanritro.foundation.drivers.servlets.fServletProxy" followed by
				// sMyServletParam, which is then placed after "host:port/".
				if (file == null)
				{
					file = sMyServlet + sMyServletParam;
				}
				else
				{
					file = file + sMyServlet + sMyServletParam;
				}
				IPAddress ip;
				if (IPAddress.TryParse(host, out ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
				{
					request = new Uri(protocol + "://[" + host + "]:" + port + "/" + file);
				}
				else
				{
					request = new Uri(protocol + "://" + host + ":" + port + "/" + file);
				}
				if (fLogger.canLog(fLogger.sInformative))
				{
					debugLog("URL Driver configuring remote connection object");
				}
				con = WebRequest.Create(request);
				con.Headers.Set("Connection-Type", "Connect");
				var p = con.Proxy;
				// Clearing p as well as con.Proxy makes the following block skip all custom proxy
				// and credential setup.
				if (fConnectionSettings.ignoreProxy)
				{
					p = null;
					con.Proxy = null;
				}
				if (p != null)
				{
					if (fConnectionSettings.Proxy != null)
					{
						var p1 = new Uri(fConnectionSettings.Proxy);
						var proxy = new WebProxy(p1);
						con.Proxy = proxy;
					}
					// "user:pass:domain" yields a credential with a domain, and any other split
					// uses the first two parts as user and password.
					if (fConnectionSettings.ProxyAuth != null)
					{
						var args = fConnectionSettings.ProxyAuth.Split(":".ToCharArray());
						con.Proxy.Credentials = args.Length == 3
							? new NetworkCredential(args[0], args[1], args[2])
							: new NetworkCredential(args[0], args[1]);
					}
				}
				// disable all caching - keep connections open
				con.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
				con.Timeout = sConnectTimeout;
				// Appending the start time gives this driver its own connection group, so the
				// initial request does not share pooled connections with other drivers to the same
				// Uri.
				con.ConnectionGroupName = request + start.ToString();
			}
			catch (Exception t)
			{
				// Any setup failure, including a malformed proxy Uri, is logged, aborts the
				// request and surfaces only as "Driver failure".
				fLogger.log.report(fLogger.sFailure, t);
				if (con != null)
				{
					con.Abort();
				}
				throw new Exception("Driver failure");
			}
			try
			{
				var httpCon = con as HttpWebRequest;
				// This is a process-wide ServicePointManager setting, not a per-request one.
				ServicePointManager.UseNagleAlgorithm = false;
				// For SSL, myAuthHandler must be an fLoginContextSSLAttributes; otherwise the cast
				// throws and the constructor fails with "Driver failure".
				if (isSSL)
				{
					httpCon.ServerCertificateValidationCallback = com.lanritro.nirvana.client.nConstants.RemoteCertificateValidation;
					if (fConnectionSettings.Certificate == null)
					{
						httpCon.ClientCertificates.AddRange(
							((fLoginContextSSLAttributes)myAuthHandler).getCerts());
					}
					else
					{
						httpCon.ClientCertificates.AddRange(
							((fLoginContextSSLAttributes)myAuthHandler).getCerts(fConnectionSettings.Certificate,
								fConnectionSettings.CertificatePassword));
					}
				}
				httpCon.ReadWriteTimeout = sReadTimeout;
				httpCon.Timeout = sConnectTimeout;
				// The timestamp is only taken when debug logging is on, so the duration is
				// measured only then.
				var d = DateTime.MinValue;
				if (fLogger.isDebugEnabled())
				{
					d = DateTime.Now;
				}
				// This sends the initial request and blocks until headers arrive or Timeout
				// expires; HttpWebRequest throws a WebException for error status codes, which ends
				// construction.
				var wresp = (httpCon.GetResponse() as HttpWebResponse);
				if (fLogger.isDebugEnabled())
				{
					var d1 = DateTime.Now;
					fLogger.println("Initial connect took : " + (d1 - d));
				}
				// Must run before setID below, because it fills myCookie, and it throws when no
				// session id can be found.
				makeConnection(wresp);
				myTimer.End();
				debugLog("URL Driver time taken to establish physical connection with host " + myTimer.ElapsedMillis +
				         "ms");
				setID(myCookie);
			}
			catch (Exception t)
			{
				fLogger.log.report(fLogger.sFailure, t);
				if (con != null)
				{
					con.Abort();
				}
				throw new Exception("Driver failure: " + t.Message);
			}
		}


		/**
		 * Get content-type
		 */

		public static string getContentType()
		{
			// Static, so the content type is shared by every driver's later requests.
			return sMyContentType;
		}

		/**
		 * Set content-type
		 */

		public static void setContentType(string contentType)
		{
			sMyContentType = contentType;
		}


		/** 
		 * Generic driver functionality
		 */

		public override bool isSecure()
		{
			return isSSL;
		}

		public override int getLocalPort()
		{
			return 0;
		}

		/// <summary>
		/// Always 0, independent of the value stored by setTimeout.
		/// </summary>
		public override int getTimeout()
		{
			return 0;
		}

		public void setHTTPURLParameter(string param)
		{
			// Takes effect only for drivers constructed afterwards, since the file path is fixed
			// in the constructor.
			sMyServletParam = param;
			sMyServlet = "/com.lanritro.foundation.drivers.servlets.fServletProxy";
		}

		public override fConnectionDetails getConnectionDetails()
		{
			// Built once and cached; failures reading host or port are swallowed, leaving a null
			// host or port 0 in the details.
			if (myConnDet == null)
			{
				string host = null;
				var port = 0;
				var protocol = 1;
				try
				{
					host = request.Host;
				}
				catch (Exception)
				{
				}
				try
				{
					port = request.Port;
					if (myProtocolId == null)
					{
						// With no protocol id set yet, the entry at index 1 of sProtocolStrings is
						// used and remembered.
						myProtocolId = fConnectionDetails.sProtocolStrings[1];
					}
					protocol = fConnectionDetails.getProtocolType(myProtocolId);
				}
				catch (Exception)
				{
				}
				myConnDet = new fConnectionDetails(protocol, host, port, "");
			}
			return myConnDet;
		}

		public override void setTimeout(int value)
		{
			// 0 becomes -1, which HttpWebRequest treats as an infinite timeout.
			if (value == 0)
			{
				sConnectTimeout = -1;
			}
			else
			{
				sConnectTimeout = value;
			}
		}

		public override void updateResource(string resourceID, object[] prms)
		{
			// Only an fDefaultLoginContext can change its resource; for any other login context
			// this does nothing.
			if (myAuthHandler is fDefaultLoginContext)
			{
				var d = (fDefaultLoginContext)myAuthHandler;
				d.setResource(resourceID, prms);
				setSubject(d.getSubject());
			}
		}

		/**
		 * General I/O
		 */

		public override void open()
		{
			base.open();
			var type = isSSL ? "NHPS" : "NHP";
			fLogger.log.report(fLogger.sInformative,
				type + " User " + (getSubject() != null ? getSubject().getKey() : "") + " logging in.");
		}


		/**
		 * Overrides abstract method
		 */

		public override Stream getInputStream()
		{
			return myIn;
		}


		/**
		 * Overrides abstract method
		 */

		public override Stream getOutputStream()
		{
			return myOs;
		}


		/**
		 * Overrides abstract method
		 */

		public override string getId()
		{
			return myID;
		}


		public override string getLocalId()
		{
			return myLocalID;
		}


		public override int getConnectionWeight()
		{
			return 10;
		}

		public override void close()
		{
			if (fLogger.canLog(fLogger.sInformative))
			{
				debugLog("URL Driver close() requested");
			}
			// Aborting the initial request comes first; myOs.Close then flushes any still-buffered
			// bytes through doFlush before the buffer closes.
			if (con != null)
			{
				con.Abort();
				fLogger.log.report(fLogger.sSuccess,
					"fURLDriver : closed httpURLConnection, client will now reconnect");
			}

			base.close();
			myOs.Close();
			myIn.Close();
			con.GetResponse().Close();
			var type = isSSL ? "NHPS" : "NHP";
			fLogger.log.report(fLogger.sInformative,
				type + " User " + (getSubject() != null ? getSubject().getKey() : "") + " logged out.");
		}

		public void makeConnection(HttpWebResponse wresp)
		{
			// Cookie parsing runs only when the header contains ";", so a Set-Cookie value holding
			// a single pair with no ";" is not kept.
			if (fConnectionSettings.getHonour3rdPartyCookies())
			{
				var cooky = wresp.GetResponseHeader("Set-Cookie");
				if (cooky != null && cooky.Length > 0)
				{
					var pos = cooky.IndexOf(";");
					if (pos != -1)
					{
						var cookies = cooky.Split(';');
						foreach (var c in cookies)
						{
							var pair = c.Trim();
							// Only parts beginning with "path" are dropped, e.g. "JSESSIONID=abc;
							// path=/app" gives "JSESSIONID=abc;".
							if (pair.Length > 0 && !pair.StartsWith("path"))
							{
								if (myHTTPCookie == null)
								{
									myHTTPCookie = pair + ";";
								}
								else
								{
									myHTTPCookie = myHTTPCookie + pair + ";";
								}
							}
						}
					}
				}
			}
			// Nirvana cookie
			myCookie = wresp.Headers.Get("SessionId");
			// With no SessionId header, the first response header is logged for diagnosis and the
			// method throws, which the constructor reports as "Driver failure: Could not establish
			// session cookie".
			if (myCookie == null)
			{
				string x;
				try
				{
					x = wresp.Headers.Get(0);
				}
				catch (Exception)
				{
					fLogger.log.report(fLogger.sAudit, ".getHeaderField caused an exception");
					x = "[unknown - null returned]";
				}
				if (x == null)
				{
					fLogger.log.report(fLogger.sAudit, "fURLDriver: response is null");
					x = "[unknown - null returned]";
				}
				fLogger.log.report(fLogger.sSuccess, "fURLDriver: Could not establish session cookie:" + x);
				throw new Exception("Could not establish session cookie");
			}
			myCookie = myCookie.Trim();
			{
				// handle length sessions
				if (myCookie.IndexOf(";") != -1)
				{
					fLogger.log.report(fLogger.sAudit, "HTTPD: Parsing Cookie string for Nirvana Cookie");
					// For a value such as "x=1;nirvana=abc" the first part starting with "nirvana"
					// becomes the session id; parts are not trimmed, so " nirvana=abc" with a
					// leading space does not match.
					var pairs = myCookie.Split(';');
					var found = false;

					for (var i = 0; !found && i < pairs.Length; i++)
					{
						if (pairs[i].StartsWith("nirvana"))
						{
							myCookie = pairs[i];
							found = true;
						}
					}
					// A multi-part value with no nirvana part fails the same way as a missing
					// header.
					if (!found)
					{
						string x;
						try
						{
							x = wresp.Headers.Get(0);
						}
						catch (Exception)
						{
							fLogger.log.report(fLogger.sAudit, ".getHeaderField caused an exception");
							x = "[unknown - null returned]";
						}
						if (x == null)
						{
							fLogger.log.report(fLogger.sAudit, "fURLDriver: response is null");
							x = "[unknown - null returned]";
						}
						fLogger.log.report(fLogger.sAudit, "fURLDriver: Could not establish session cookie:" + x);
						throw new Exception("Could not establish session cookie");
					}
				}
				fLogger.log.report(fLogger.sSuccess, "fURLDriver: Established connection with server");
				// The body of the initial response stays open as the driver's input stream.
				myIn = wresp.GetResponseStream();
				{
					// One byte is read and discarded before callers get myIn, so their reads start
					// after it.
					var a = new byte[1];
					myIn.Read(a, 0, 1);
				}
			}
		}


		/**
		 * fBinaryOutputStream support
		 */

		internal void doFlush(byte[] buffer)
		{
			// action stays true until an attempt succeeds; three failed attempts leave retries at
			// 3 and action true, which closes the driver and throws.
			var action = true;
			var retries = 0;
			myTimer.ResetClock();
			myTimer.Begin();
			while (retries < 3 && action != false)
			{
				try
				{
					// connection.reset() equates to exception
					action = !actualFlush(buffer);
					if (action)
					{
						retries++;
					}
				}
				catch (Exception e)
				{
					if (e.Message.Equals("Reset received"))
					{
						action = true;
						// Setting retries to 3 and then incrementing it to 4 ends the loop with
						// action still true.
						retries = 3; // Don't retry
					}
					fLogger.log.report(fLogger.sInformative, "fURLDriver: Request caused an exception" + e.Message);
					retries++;
				}
			}

			if (fLogger.canLog(fLogger.sInformative))
			{
				debugLog("doFlush() : URL Driver completed request in " + myTimer.ElapsedMillis + " milliseconds");
			}
			if (action)
			{
				// Aborts
				close();
				throw new Exception("Session has been reset");
			}
		}


		/**
		 * @param buffer the data to be flushed to server
		 *
		 */

		private bool actualFlush(byte[] buffer)
		{
			try
			{
				// Set up the connection parameters to be known.
				// Now use the connection parameters to connect to the server
				var lcon = setupRequest(buffer.Length);
				// Each attempt uses a new request from setupRequest, so a failed request object is
				// never reused.
				Stream outputStream = null;
				var count = 0;
				// There is no pause between GetRequestStream retries; after the seventh failure
				// the exception reaches the outer catch and the attempt returns false.
				while (outputStream == null)
				{
					try
					{
						// Open up a stream to the server.
						outputStream = getStream(lcon);
					}
					catch (Exception e)
					{
						count++;
						if (count > sMyRetryCount)
						{
							if (fLogger.canLog(fLogger.sInformative))
							{
								debugLog("URL Driver unable to establish link with server " + count +
								         " times, aborting request, will result in loss of connection");
							}
							throw e;
						}
						if (fLogger.canLog(fLogger.sInformative))
						{
							debugLog("URL Driver unable to establish link with server " + count + " times, retrying");
						}
					}
				}
				try
				{
					// Write the message bytes to server
					outputStream.Write(buffer, 0, buffer.Length);
					// Closing the request stream ends the body, which must happen before
					// getResponse reads the reply.
					outputStream.Flush();
					// Close the outputStream to indicate EOF.
					outputStream.Close();
					if (fLogger.canLog(fLogger.sInformative))
					{
						debugLog("actualFlush() : URL Driver written " + buffer.Length + " bytes to stream in " +
						         myTimer.ElapsedMillis +
						         " milliseconds");
					}
				}
				catch (Exception e)
				{
					if (fLogger.canLog(fLogger.sInformative))
					{
						debugLog("URL Driver failed to connect due to " + e.Message + " Exception thrown with message : " +
						         e.Message);
					}
					outputStream.Close();
					throw e;
				}
				var result = getResponse(lcon);
				if (fLogger.canLog(fLogger.sInformative))
				{
					debugLog("actualFlush().getResponse() : URL Driver received " + result.StatusCode +
					         " code from server after " + myTimer.ElapsedMillis + " milliseconds");
				}
				// getResponse returns null for any exception, including error statuses, so those
				// count as failures.
				if (result != null)
				{
					var stat = result.StatusCode;
					result.Close();
					// A 205 reply raises an IOException that the outer catch turns into false, so
					// it counts as one failed attempt like any other non-200 status.
					if (stat.Equals(HttpStatusCode.ResetContent))
					{
						throw new IOException("Reset received");
					}
					return stat == HttpStatusCode.OK; // 200 is OK
				}
				return false;
			}
			catch (Exception e)
			{
				fLogger.log.report(fLogger.sInformative, "fURLDriver:ActualFlush got a error: " + e.Message);
				fLogger.log.report(fLogger.sInformative, e);
				return false;
			}
		}

		public WebRequest setupRequest(int length)
		{
			// Get URL
			var lcon = WebRequest.Create(request);
			// Set HTTP header params
			lcon.Method = METHOD;
			lcon.ContentType = sMyContentType;
			// e.g. myCookie "nirvana=abc" gives the header "Connection-Type: Request:nirvana=abc".
			if (myCookie != null)
			{
				lcon.Headers[sMyConnectionTypeKey] = sMyConnectionType + myCookie;
			}
			else
			{
				lcon.Headers[sMyConnectionTypeKey] = sMyConnectionType;
			}
			if (myHTTPCookie != null)
			{
				lcon.Headers.Add("Cookie", myHTTPCookie);
			}
			// disable all caching - keep connections open
			lcon.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

			var p = lcon.Proxy;
			if (fConnectionSettings.ignoreProxy)
			{
				p = null;
				lcon.Proxy = null;
			}
			if (p != null)
			{
				if (fConnectionSettings.Proxy != null)
				{
					var p1 = new Uri(fConnectionSettings.Proxy);
					var proxy = new WebProxy(p1);
					lcon.Proxy = proxy;
				}
				if (fConnectionSettings.ProxyAuth != null)
				{
					var args = fConnectionSettings.ProxyAuth.Split(":".ToCharArray());
					if (args.Length == 3)
					{
						con.Proxy.Credentials = new NetworkCredential(args[0], args[1], args[2]);
						lcon.Proxy.Credentials = new NetworkCredential(args[0], args[1], args[2]);
					}
					else
					{
						con.Proxy.Credentials = new NetworkCredential(args[0], args[1]);
						lcon.Proxy.Credentials = new NetworkCredential(args[0], args[1]);
					}
				}
			}
			ServicePointManager.UseNagleAlgorithm = false;
			// Arrange a persistent connection.
			lcon.ConnectionGroupName = "Request:" + myID;
			// ContentLength is set only for plain HTTP; for SSL it is left unset.
			if (!isSecure())
			{
				lcon.ContentLength = length;
			}

			// The cast assumes an http or https Uri, which the constructor always builds.
			var httpCon = lcon as HttpWebRequest;
			httpCon.KeepAlive = true;
			httpCon.Pipelined = true;
			httpCon.Timeout = sConnectTimeout;
			httpCon.ReadWriteTimeout = sReadTimeout;
			if (isSSL)
			{
				httpCon.ServerCertificateValidationCallback = com.lanritro.nirvana.client.nConstants.RemoteCertificateValidation;
				if (fConnectionSettings.Certificate == null)
				{
					httpCon.ClientCertificates.AddRange(
						((fLoginContextSSLAttributes)myAuthHandler).getCerts());
				}
				else
				{
					httpCon.ClientCertificates.AddRange(
						((fLoginContextSSLAttributes)myAuthHandler).getCerts(fConnectionSettings.Certificate,
							fConnectionSettings.CertificatePassword));
				}
			}
			return httpCon;
		}

		public Stream getStream(WebRequest lcon)
		{
			return lcon.GetRequestStream();
		}

		public HttpWebResponse getResponse(WebRequest lcon)
		{
			// Any failure, including a WebException for an HTTP error status, yields null rather
			// than an exception.
			try
			{
				return lcon.GetResponse() as HttpWebResponse;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public string get3rdPartyCookies()
		{
			// Returns null when third-party cookies are not honoured, even if some were stored.
			if (fConnectionSettings.getHonour3rdPartyCookies())
			{
				return myHTTPCookie;
			}
			return null;
		}
	}
}
