namespace com.lanritro.nirvana.nbase
{
	using System;

	using fConnection = com.lanritro.foundation.io.fConnection;
	using fConnectionSettings = com.lanritro.foundation.io.fConnectionSettings;
	using fPrincipal = com.lanritro.foundation.security.fPrincipal;
	

	/// <summary>
	/// Class used to manage the environments constants
	/// </summary>
	public class nConstants
	{
		/// <summary>
		/// Channel is in normal mode
		/// </summary> 
		public const int CHAN_MODE_NORMAL = 100;

		/// <summary>
		/// Channel is in queue mode
		/// </summary>
		public const int CHAN_MODE_QUEUE = 101;
	  
		/// <summary>
		/// A reliable channel, events have no persistence
		/// </summary> 
		public const int CHAN_RELIABLE = 1;
		/// <summary>
		/// A channel where the events have full persistence
		/// </summary> 
		public const int CHAN_PERSISTENT = 2;
		/// <summary>
		/// A channel where the events have a mix of both persistence / reliable 
		/// </summary> 
		public const int CHAN_MIXED = 3;

		/// <summary>
		/// Indexed by the CHAN_* type values 1 to 3; index 0 stands for no type. This is an
		/// instance field, so it is only reachable through an object.
		/// </summary>
		public readonly string[] CHAN_TYPES = new string[] {"N/A", "Reliable", "Persistent", "Mixed"};
		
		/// <summary>
		/// Realms channel to send transaction states to (deprecated)
		/// </summary> 
		public const String sMyStatusChannelName = "/RealmSpecific/NirvanaStatusChannel";

		/// <summary>
		/// Realms channel to send publishing transactions to
		/// </summary> 
		public const String sMyTXChannelName = "/RealmSpecific/NirvanaTxChannel";

		/// <summary>
		/// Replacement channel for transaction updates
		/// </summary> 
		public const String sMyTXClusterChannelName = "/RealmSpecific/NirvanaTxClusterChannel";

		/// <summary>
		/// Realm specific system channel prefix 
		/// </summary> 
		public const String sRealmSpecific = "/RealmSpecific";


		/// <summary>
		/// Default 60 * 1000 ms (60 s).
		/// </summary>
		private static long EVENTWAIT = 60 * 1000;
		private static long SLEEP = 50;
		/// <summary>
		/// Subscriber flow control stops at exactly this queue size and restarts at sMySubLowWater,
		/// so low must stay below high.
		/// </summary>
		private static int sMySubHighWater = 3000;
		private static int sMySubLowWater = 1000;
		private static bool sReconnectAfterAccessRevoked = true;
		private static long sReconnectInterval = 2000;
		/// <summary>
		/// Default 20 * 1000 ms (20 s).
		/// </summary>
		private static long TXPUBWAIT = 20 * 1000;
		private static bool sOldMergeBehaviour = false;


		public const int DICTIONARY_STAMPING_ENABLED = 1;
		public const int DICTIONARY_STAMPING_DISABLED = -1;
		public const int DICTIONARY_STAMPING_DEFAULT = 0;


		public const int SERVER_DEFAULT_STORE_EVENTS_PER_SPINDLE = 0;
		public const bool SERVER_DEFAULT_STORE_CAPACITY_HONORING = false;
		public const bool SERVER_DEFAULT_STORE_AUTO_MAINTANANCE = false;

		/// <summary>
		/// Default start position for events when the start EID is not relevant
		/// </summary>
		public const int DEFAULT_STARTING_EID = -1;

		/// <summary>
		/// Default prefetching as set in the client <code>nSessionAttributes</code>
		/// <p>
		/// Prefetching means that the client receives events before the application calls nStreamSubscriber.getEvent(), and buffers these on its end for efficiency.
		/// </summary>
		public const int NO_PREFETCHING_USED = 0;
		/// <summary>
		/// Minimum size of the PREFETCHING_SIZE (both for the default and for any custom value that may be set)
		/// </summary>
		public const int MIN_PREFETCHING_SIZE = 1;

		/// <summary>
		/// Default size for the PREFETCHING_SIZE (can also be a custom value)
		/// </summary>
		public const int DEFAULT_PREFETCHING_SIZE = 1;


		public static long getSLEEP()
		{
			return SLEEP;
		}

		public static void setSLEEP(long aval)
		{
			SLEEP = aval;
		}

		public static long getTXPUBWAIT()
		{
			return TXPUBWAIT;
		}

		public static void setTXPUBWAIT(long newval)
		{
			TXPUBWAIT = newval;
		}

		/// <summary>
		/// Retrieve the event timeout value
		/// </summary>
		/// <returns> the event timeout value currently in use </returns>
		public static long getEVENTWAIT()
		{
			return EVENTWAIT;
		}

		/// <summary>
		/// Retrieve the Client auto-reconnection timer in milliseconds (this should not be updated in client code).
		/// 
		/// @return reconnect interval value in milliseconds
		/// </summary>
		public static long getReconnectInterval()
		{
		    return sReconnectInterval;
		}

		/// <summary>
		/// Set the Client auto-reconnection timer in milliseconds (this should not be updated in client code).
		/// 
		/// @param newval
		///           reconnect interval value in milliseconds
		/// </summary>
		public static void setReconnectInterval(long newval)
		{
		    sReconnectInterval = newval;
		}

		/// <summary>
		/// default to false
		/// </summary>
		private static bool sReconnectImmediately = false;

		public static bool getReconnectImmediately()
		{
			return sReconnectImmediately;
		}

		public static void setReconnectImmediately(bool newval)
		{
			sReconnectImmediately = newval;
		}



		/// <summary>
		/// Set the event timeout value
		/// </summary>
		/// <param name="newval"> the new event timeout value </param>
		public static void setEVENTWAIT(long newval)
		{
			EVENTWAIT = newval;
		}

		/// <summary>
		/// Sets the number of keep alives that have to be missed before the connection is deemed to be closed
		/// </summary>
		/// <param name="kas"> number of missed keep alives </param>
		public static void setPermittedKeepAlivesMissed(int kas)
		{
			fConnectionSettings.sPermittedMissedKeepAlives = kas;
		}

		/// <summary>
		/// Get the global background threads low water mark. This is the low water mark of the queue of events that a background thread has pulled from the queue which has to be processed before attempting to retrieve another bunch.
		/// </summary>       
		/// <returns>Low water mark value</returns>
		public static int getSubLowWater()
		{
			return sMySubLowWater;
		}

		/// <summary>
		/// <p>Set the global background threads low water mark. This needs to be set before any realm connection is established</p>
		/// <p>Background threads are pre-fetching events from the store in batches. This is to ensure that there are events available for all the subscriber classes to pool except to avoid a situation whereby the connection buffers fill up and attempt to slow down the rate at which the server is sending the events.</p>
		/// <p>The value is used as a low-water check. Once there are only <i>low</i> number of events in the queue which has been fetched from the server to be processed by the background threads, another batch will be attempted to be fetched. Usually there is a 1:1 ratio with the high water mark.</p>
		/// </summary>
		/// <param name="low">Low water mark for the background threads queue, max value is Int.MAX</param>
		public static void setSubLowWater(int low)
		{
			sMySubLowWater = low;
		}


		/// <summary>
		/// Get the size of the TCP outbound socket buffer (high water mark) 
		/// </summary>
		/// <returns> the size of the TCP outbound queue (high water mark)</returns>
		public static int getConnectionQueueHighWater()
		{
			return fConnectionSettings.getHWMark();
		}

		/// <summary>
		/// <p>Set the size of the TCP outbound socket buffer (high water mark) before attempting to flow control (block) the client thread</p>
		/// <p>Also see <see cref="nSessionAttributes.setClientThreadsBlockWeighting"/> to adjust how this value is effectively used before blocking the thread when attempting to publish an event or performing an RPC call.</p>
		/// </summary>
		/// <param name="high">The size of the TCP outbound queue (high water mark)</param>
		public static void setConnectionQueueHighWater(int high)
		{
			fConnectionSettings.setHWMark(high);
		}

		/// <summary>
		/// Get the size of the TCP outbound socket buffer (low water mark) 
		/// </summary>
		/// <returns> the size of the TCP outbound queue (low water mark)</returns>
		public static int getConnectionQueueLowWater()
		{
			return fConnectionSettings.getLWMark();
		}

		/// <summary>
		/// <p>Set the size of the low water mark of the TCP output socket queue before the client libary allows publishing when flow control has blocked the client thread</p>
		/// <p>This should generally be 50% of the setting used for <see cref="setConnectionQueueHighWater"/></p>
		/// </summary>
		/// <param name="low">The size of the TCP outbound queue (low water mark)</param>
		public static void setConnectionQueueLowWater(int low)
		{
			fConnectionSettings.setLWMark(low);
		}

		/// <summary>
		/// <p>Get the current configured flowcontrol blocking threshold, used to calculate the weighted average of events published against the current TCP output queue size as a percentage.</p>
		/// <p>This threshold is used as the function for blocking a client thread to perform flow control when sending events. Events that are being sent using the non-blocking publish API are still required to consider the flow control environment.</p>
		/// <p>Higher values mean publishers are blocked sooner, usually events are small and the average size of an event is a better indicator of the threshold to choose. If events are all large then the threshoold should be increased accordingly, generally you should aim to minimise the number of flow control events during your testing</p>
		/// <p>The default value is: 2000, which is equivalent to 100%</p>
		/// </summary>
		/// <returns>The configured blocking threshold for flow control</returns>
		public static int getConnectionBlockWeighting()
		{
			return fConnectionSettings.getBlockWeighting();
		}

		/// <summary>
		/// <p>Set the current client flowcontrol blocking threshold - this value is used to calculate the weighted average of events published against the current TCP output queue size as a percentage.</p>
		/// <p>This threshold is used as the function for blocking a client thread to perform flow control when sending events. Events that are being sent using the non-blocking publish API are still required to consider the flow control environment.</p>
		/// <p>Higher values mean publishers are blocked sooner, usually events are small and the average size of an event is a better indicator of the threshold to choose. If events are all large then the threshoold should be increased accordingly, generally you should aim to minimise the number of flow control events during your testing</p>
		/// <p>Also see <see cref="nSessionAttributes.setClientThreadsBlockWeighting"/> to adjust how this value is effectively used before blocking the thread when attempting to publish an event or performing an RPC call.</p>
		/// <p>The default value is: 2000, which is equivalent to 100%</p>
		/// </summary>
		/// <param name="low">New global blocking threshold for flow control</param>
		public static void setConnectionBlockWeighting(int low)
		{
			fConnectionSettings.setBlockWeighting(low);
		}

		/// <summary>
		/// Get the global background threads high water mark. This is the high water mark of the queue of events that a background thread has pulled from the queue which has to be processed before attempting to retrieve another bunch.
		/// </summary>       
		/// <returns>High water mark value</returns>
		public static int getSubHighWater()
		{
			return sMySubHighWater;
		}

		/// <summary>
		/// <p>Set the global background threads high water mark. This needs to be set before any realm connection is established</p>
		/// <p>Background threads are pre-fetching events from the store in batches. This is to ensure that there are events available for all the subscriber classes to pool except to avoid a situation whereby the connection buffers fill up and attempt to slow down the rate at which the server is sending the events.</p>
		/// <p>The value of the background thread servcies queue represents the top of the usable batch, once this exceeds once batch is fetched, no further requests are made until the queued events have been processed through to nStreamSubscriber.go() calls.</p>
		/// </summary>
		/// <param name="high">High water mark for the background threads queue, max value is Int.MAX</param>
		public static void setSubHighWater(int high)
		{
			sMySubHighWater = high;
		}

		/// <summary>
		/// Set the limit in milliseconds a client thread can be blocked when it is attempting to write something out to the socket <br />
		/// This method is used to define how long a client thread will be allowed to block when attempting to write to the socket before giving up on the write and forcing a connection reset.
		/// </summary>
		/// <param name="p_blockWait"> length of time the client thread can block for before a connection reset is forced </param>
		public static void setBlockLimit(int p_blockWait)
		{
			fConnectionSettings.setBlockLimit(p_blockWait);
		}

		/// <summary>
		/// Set the limit in milliseconds an attempt to gain mutex access is allowed to block for
		/// </summary>
		/// <param name="p_accessWait"> length of time an access can block for </param>
		public static void setAccessWaitLimit(int p_accessWait)
		{
			fConnectionSettings.setAccessWaitLimit(p_accessWait);
		}

		/// <summary>
		/// Set the limit in milliseconds a client thread can be blocked for if it attempts to send an event that would cause the block of memory to exceed the high water mark limit
		/// </summary>
		/// <param name="p_pushWait">length of time the client thread should block for before giving up trying to write to the socket</param> 
		public static void setPushWaitLimit(int p_pushWait)
		{
			fConnectionSettings.setPushWaitLimit(p_pushWait);
		}

		/// <summary>
		/// Get the limit in milliseconds the client thread can be blocked for if it has attempted to send an event that would cause the block of memory to exceed the high water mark limit
		/// </summary>
		/// <returns>The current threshold in ms for blocking client threads that are being flow controlled</returns>
		public static int getPushWaitLimit()
		{
			return fConnectionSettings.getPushWaitLimit();
		}

		/// <summary>
		/// Get the limit in milliseconds an attempt to gain mutex access is allowed to block for
		/// </summary>
		/// <returns>The current setting for the number of ms a connection is allowed to block for when another thread is blocking the connection</returns> 
		public static int getAccessWaitLimit()
		{
			return fConnectionSettings.getAccessWaitLimit();
		}

		/// <summary>
		/// Get the limit in milliseconds a client thread can be blocked when it is attempting to write something out to the socket <br />
		/// This method is used to define how long the client will allow to block when attempting to write to the socket before giving up on the write and forcing a connection reset.
		/// </summary>
		/// <returns>The current threshold in ms for how long a client thread can block when attempting to write to the socket</returns>
		public static int getBlockLimit()
		{
			return fConnectionSettings.getBlockLimit();
		}

		/// <summary>
		/// Check for invalid chars in a channel / folder name
		/// </summary>
		/// <param name="name"> name to check </param>
		/// <returns> the passed in name </returns>
		public static string validate(string name)
		{
			// Empty input gets past the checks and then throws IndexOutOfRangeException at the
			// trailing-slash test.
			if (name.IndexOf(' ') != -1 || name.IndexOf(' ') != -1)
			{
				throw new Exception("Illegal name");
			}
			name = checkName(name.Replace('\\', '/'));
			// A name with a separator after its first character is made absolute: "a/b" becomes
			// "/a/b".
			int idx = name.IndexOf( "/", 1);
			if (idx != -1)
			{
				if (name[0] != '/')
				{
					name = "/" + name;
				}
			}
			if (name[name.Length - 1] == '/')
			{
				name = name.Substring(0, name.Length - 1);
			}
			// Runs of slashes are collapsed one at a time, so "/a///b" becomes "/a/b".
			while (name.IndexOf("//") != -1)
			{
				name = name.Substring(0, name.IndexOf("//")) + name.Substring(name.IndexOf("//") + 1);
			}
			// A single-level name loses its leading slash: "/a" becomes "a".
			if (name[0] == '/')
			{
				if (name.IndexOf("/", 1) == -1)
				{
					name = name.Substring(1);
				}
			}

			return name;
		}

		/// <summary>
		/// Check for invalid chars in a mounpoint name
		/// </summary>
		/// <param name="name"> name to check </param>
		/// <returns> the passed in name </returns>
		public static string validateMountPoint(string name)
		{
			// Same rules as validate, except that a single-level name keeps its leading slash:
			// "/a" stays "/a".
			if (name.IndexOf(' ') != -1 || name.IndexOf(' ') != -1)
			{
				throw new Exception("Illegal name");
			}
			name = checkName(name.Replace('\\', '/'));
			int idx = name.IndexOf( "/", 1);
			if (idx != -1)
			{
				if (name[0] != '/')
				{
					name = "/" + name;
				}
			}
			if (name[name.Length - 1] == '/')
			{
				name = name.Substring(0, name.Length - 1);
			}
			while (name.IndexOf("//") != -1)
			{
				name = name.Substring(0, name.IndexOf("//")) + name.Substring(name.IndexOf("//") + 1);
			}
			return name;
		}

		private static string checkName(string name)
		{
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				// Only letters, digits, '/', '-', '_' and '#' are accepted; backslashes have
				// already become '/'.
				if (Char.IsWhiteSpace(c))
				{
					throw new Exception("Illegal name : Illegal charater at pos : " + i);
				}
				else if (Char.IsSeparator(c))
				{
					throw new Exception("Illegal name : Illegal charater at pos : " + i);
				}
				else if (!Char.IsLetterOrDigit(c) && c != '/' && c != '-' && c != '_' && c != '#')
				{
					throw new Exception("Illegal name : Illegal charater at pos : " + i);
				}
			}
			return name;
		}

		/// <summary>
		/// Set the current keep alive interval (milliseconds) <br />
		/// This is used to give the client an accurate idea of how often the server sends keep-alive events down to the client, this is then used to ensure the connection is still valid
		/// </summary>
		/// <param name="newVal"> time between keep alives from server </param>
		public static void setKeepAliveInterval(long newVal)
		{
			fConnection.setKeepAlive(newVal);
		}

		/// <summary>
		/// Get the keep alive interval <br />
		/// This is used to check that the connection is still valid , if the client does not see a keep alive for x time it can be seen as an invalid connection
		/// </summary>
		/// <returns> the current keep alive interval </returns>
		public static long getKeepAliveInterval()
		{
			return fConnection.getKeepAlive();
		}
	   
	  public static bool doReconnectAfterACLRevoked()
	  {
		 return sReconnectAfterAccessRevoked;
	  }

	  public static void setReconnectAfterACLRevoked(bool recon)
	  {
		 sReconnectAfterAccessRevoked = recon;
	  }
	
		/// <summary>
		/// Get the socket initial connection timeout. This value is in ms.
		/// </summary>
		/// <returns> the socket connection timeout </returns>
		public static int getInitialConnectionTimeout()
		{
			return fConnectionSettings.getSocketConnectTimeout();
		}

		/// <summary>
		/// Set the socket initial connection timeout. This value is in ms.
		/// </summary>
		/// <param name="timeout"> new socket connection timeout </param>
		public static void setInitialConnectionTimeout(int timeout)
		{
			fConnectionSettings.setSocketConnectTimeout(timeout);
		}

		/// <summary>
		/// Converts milliseconds time from 1st January 1970 to a DateTime object in the local time.
		/// </summary>
		/// <param name="milliseconds"> milliseconds elapsed from the 1st January 1970 </param>
		/// <returns> The timestamp to convert</returns>
		public static System.DateTime milliToDateTime(long milliseconds)
		{
			// One ms is 10000 ticks, so 1000 ms gives 1970-01-01 00:00:01, read as UTC and then
			// converted to local time.
			DateTime dt = new DateTime(JavaEpoch.Ticks + milliToTicks(milliseconds));
			return dt.ToLocalTime();
		}

		/// <summary>
		/// Converts milliseconds to Ticks
		/// 
		/// </summary>
		/// <param name="milliseconds"> milliseconds to convert </param>
		/// <returns> the corresponding dotnetTicks </returns>
		public static long milliToTicks(long milliseconds)
		{
			// Overflows long for spans beyond about 29,000 years.
			return milliseconds*10000L;
		}

		/// <summary>
		/// Kind is Unspecified; ToLocalTime treats such a value as UTC.
		/// </summary>
		private static DateTime JavaEpoch = new DateTime(1970, 1, 1, 0, 0, 0);

		public static bool isOldMergeBehaviour()
		{
			return sOldMergeBehaviour;
		}

		public static void setOldMergeBehaviour(bool oldMergeBehaviour)
		{
			nConstants.sOldMergeBehaviour = oldMergeBehaviour;
		}

		/// <summary>
		/// Set the default <see cref="System.Globalization.CultureInfo"/> to use for a new client session to control how numbers and complex formats are handled.
		/// <para>This is the equivalent of <see cref="nSessionAttributes.DefaultCulture"/></para>
		/// </summary>
		/// <param name="culture">Culture info to set as the default or null</param> 
		public static void setDefaultCulture(System.Globalization.CultureInfo culture)
		{
			fPrincipal.DefaultCulture = culture; 
		}

		/// <summary>
		/// Get the default <see cref="System.Globalization.CultureInfo"/> to use for a new client session to control how numbers and complex formats are handled.
		/// <para>Set - see <see cref="nSessionAttributes.DefaultCulture"/></para>
		/// </summary>
		/// <returns>CultureInfo configured or null</returns>
		public static System.Globalization.CultureInfo getDefaultCulture()
		{
			return fPrincipal.DefaultCulture;
		}

	}

}
