/*
 * Holds process-wide connection settings as static fields with plain getters and setters, so a
 * change made anywhere is seen by all code in the process. The four constants name write-handler
 * kinds for sMyWriteHandlerType, which defaults to the peak handler. The other values cover queue
 * watermarks, blocking and wait limits, socket timeout, buffer sizes, proxy details and a client
 * certificate. Setters store values as given with no range checks, so a low mark above the high
 * mark is accepted.
 */
using System;
namespace com.lanritro.foundation.io
{

	public class fConnectionSettings
	{

		public const int sPeakWriteHandler = 1;

		public const int sDirectWriteHandler = 2;

		public const int sFlushWriteHandler = 3;

		public const int sQueueWriteHandler = 4;

		static public int accessWaitLimit = 200;

		static private int highWMark = 3000;

		static private int lowWMark = 1000;

		static public int pushWaitLimit = 200;

		static public int queueBlockLimit = 500;

		static public int queueBlockWeighting = 5;

		static public int socketConnectionTimeout = 30000;

		/// <summary>
		/// 1310720 bytes is 1.25 MiB (1310720 / 1048576), and the send buffer uses the same
		/// default.
		/// </summary>
		static public int recvSocketBufferSize = 1310720;

		static public int sendSocketBufferSize = 1310720;

		static public int sMyWriteHandlerType = sPeakWriteHandler;

		static public long writeQueueMaxDelay = 1;

		static public int sPermittedMissedKeepAlives = 0;

		static public bool ignoreProxy = false;

		static public string sProxy = null;

		static public string sProxyAuth = null;

		public static string Proxy {
			get { return sProxy; }
			set { sProxy = value;}

		}

		public static string ProxyAuth {
			get { return sProxyAuth; }
			set { sProxyAuth = value; }
		}

		private static bool honour3rdPartyCookies = true;

		/// <summary>
		/// Read once from the CERTPATH environment variable when the type is initialized; it is
		/// null if that variable is unset, and the Certificate setter replaces it.
		/// </summary>
		private static String sMyCertificatePath = Environment.GetEnvironmentVariable("CERTPATH");

		private static String sMyCertificatePassword = Environment.GetEnvironmentVariable("CERTPASS");

		public static String Certificate {
			get { return sMyCertificatePath; }
			set { sMyCertificatePath = value;}
		}

		public static String CertificatePassword
		{
			get { return sMyCertificatePassword; }
			set  {sMyCertificatePassword = value; }
		}


		public static void setSocketConnectTimeout(int sTimeout)
		{
			socketConnectionTimeout = sTimeout;
		}

		public static int getSocketConnectTimeout()
		{
			return socketConnectionTimeout;
		}

		public static void setHWMark(int p_hwMark)
		{
			highWMark = p_hwMark;
		}

		public static void setLWMark(int p_lwMark)
		{
			lowWMark = p_lwMark;
		}

		public static void setBlockLimit(int p_blockWait)
		{
			queueBlockLimit = p_blockWait;
		}

		public static void setBlockWeighting(int p_blockWeighting)
		{
			queueBlockWeighting = p_blockWeighting;
		}

		public static void setAccessWaitLimit(int p_accessWait)
		{
			accessWaitLimit = p_accessWait;
		}

		public static void setPushWaitLimit(int p_pushWait)
		{
			pushWaitLimit = p_pushWait;
		}

		public static int getHWMark()
		{
			return highWMark;
		}

		public static int getLWMark()
		{
			return lowWMark;
		}

		public static int getPushWaitLimit()
		{
			return pushWaitLimit;
		}

		public static int getAccessWaitLimit()
		{
			return accessWaitLimit;
		}

		public static int getBlockLimit()
		{
			return queueBlockLimit;
		}

		public static int getBlockWeighting()
		{
			return queueBlockWeighting;
		}
		/// <summary>
		/// Internal, so only code in the same assembly can change cookie handling, while reading it
		/// is public.
		/// </summary>
		internal static void setHonour3rdPartyCookies(bool flag)
		{
			honour3rdPartyCookies = flag;
		}

		public static bool getHonour3rdPartyCookies()
		{
			return honour3rdPartyCookies;
		}
	}

}
