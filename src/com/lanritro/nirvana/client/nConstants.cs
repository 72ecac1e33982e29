using System;
using System.Collections.Generic;
using System.Linq;

using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.nirvana.nbase;
using com.lanritro.foundation.drivers;
using com.lanritro.foundation.collections.multiq;
using System.Globalization;
using System.Net.Security;
using System.Net.NetworkInformation;

namespace com.lanritro.nirvana.client
{
	/// <summary>
	/// Constants class for holding globally accessible contants for the Nirvana API.
	/// </summary>
    public class nConstants
	{
        public const int sStandardWriteHandler = 1;
        /// <summary>
        /// A direct write handler is one whereby an inflight event is immediatly remove
        /// from the write queue and immediatly written to a socket. This type of write handler
        /// is recommended for non critical high performance systems.
        /// </summary>
        public const int sDirectWriteHandler = 2;
        /// <summary>
        /// Write handlers that flush will attempt to fit as many events as possible into
        /// a Tcp packet.
        /// Its purpose is to reduce the number of Tcp packets hitting the network from any
        /// particular connection and is most useful on clients that are connected locally.
        /// This setting is strongly recommend for client systems that are connected over a
        /// high latency, low bandwidth network.
        /// </summary>
        public const int sFlushWriteHandler = 3;
        /// <summary>
        /// This write handler works in conjunction with the Write Queue settings.
        /// Enabling this write handler turns on the internal
        /// Nirvana write queue for this connection. Events
        /// that are to be sent to the server are placed on a
        /// LIFO queue before transmission takes place to
        /// the server. If the mechanism is not enabled then
        /// the queue is not available for use by the client.
        /// </summary>
        public const int sQueueWriteHandler = 4;

        /// <summary>
        /// This eventID represents a message that has been delivered because the channel has been deleted.  Useful for end
        /// applications knowing when a channel disappears.
        /// </summary>
        public const int CHAN_DELETED_EVENT_ID = -2;

        /// <summary>
        /// Allows you to set the write handler that will be used by the client.
        /// <p>
        /// There are three different write handlers that can be set depending in your environment:
        ///</p>
	    ///<list type="bullet"><item> <description><c>sDirectWriteHandler</c> - A direct write handler is one whereby an
        ///        inflight event is immediatly remove from the write queue and
        ///        immediatly written to a socket. This type of write handler is
        ///        recommended for non critical high performance systems.</description></item>
        ///
        ///    <item> <description><c>sFlushWriteHandler</c> - Write handlers that flush will attempt to fit
        ///        as many events as possible into a Tcp packet. Its purpose is to
        ///        reduce the number of Tcp packets hitting the network from any
        ///        particular connection and is most useful on clients that are
        ///        connected locally.<br></br>
        ///        This setting is strongly recommend for client systems that are
        ///        connected over a high latency, low bandwidth network.</description></item>
        ///
        ///    <item> <description><c>sQueueWriteHandler</c> - This write handler works in
        ///        conjunction with the Write Queue settings. Enabling this write
        ///        handler turns on the internal Nirvana write queue for this
        ///        connection. Events that are to be sent to the server are placed on a
        ///        LIFO queue before transmission takes place to the server. If the
        ///        mechanism is not enabled then the queue is not available for use
        ///        by the client.</description></item>
	    /// </list>
	    /// <para>
        /// The default value used is <c>sStandardWriteHandler</c>
	    /// </para>
        /// </summary>
	    /// <param name="type">One of four write handler types</param>
	    public static void setWriteHandlerType(int type)
        {
            // Only the four handler constants are accepted; any other value is ignored without an
            // error, so the previous handler type stays in effect.
            switch (type)
            {
                case nConstants.sStandardWriteHandler:
                case nConstants.sDirectWriteHandler:
                case nConstants.sFlushWriteHandler:
                case nConstants.sQueueWriteHandler:
                    // The handler type is stored in a process-wide static, so it applies to every
                    // connection made after the call.
                    fConnectionSettings.sMyWriteHandlerType = type;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets the write handler that is currently configured.
        /// </summary>
        /// <returns> one of 4 possible values sStandardWriteHandler = 1; sDirectWriteHandler = 2; sFlushWriteHandler = 3; sQueueWriteHandler = 4;</returns>
        public static int getWriteHandlerType()
        {
            return fConnectionSettings.sMyWriteHandlerType;
        }

        /// <summary>
        /// Gets or sets the name of the certificate file that will be used to encrypt communication
        /// to Nirvana servers that have SSL enabled
        /// </summary>
        public static string Certificate
        {
            set
            {
                fConnectionSettings.Certificate = value;
            }
            get
            {
                return fConnectionSettings.Certificate;
            }
        }

        /// <summary>
        /// Gets or sets the password for the certificate file
        /// </summary>
        public static string CertificatePasword
        {
            get
            {
                return fConnectionSettings.CertificatePassword;
            }
            set
            {
                fConnectionSettings.CertificatePassword = value;
            }
        }

        /// <summary>
        /// These callbacks are process-wide statics shared by all sessions; a null value means no
        /// user callback is supplied.
        /// </summary>
        private static LocalCertificateSelectionCallback sMyLocalValidation = null;
        private static RemoteCertificateValidationCallback sMyRemoteValidation = null;

        /// <summary>
        /// Set this to a valid RemoteCertificateValidationCallback to do you own authenticaion of the trusted certificate.
        /// If you do not get the API to do its own validation
        /// </summary>
        public static RemoteCertificateValidationCallback RemoteCertificateValidation
        {
            set
            {
                sMyRemoteValidation = value;
            }
            get
            {
                return sMyRemoteValidation;
            }
        }

        /// <summary>
        /// Set this to a valid LocalCertificateSelectionCallback to determine the local Certificate to be used.
        /// If you do not get the API to do its own validation
        /// </summary>
        public static LocalCertificateSelectionCallback LocalCertificateValidation
        {
            set
            {
                sMyLocalValidation = value;
            }
            get
            {
                return sMyLocalValidation;
            }
        }

        /// <summary>
        /// Get the proxy server that the API is using
        /// </summary>
        /// <returns>The proxy server that the net is using</returns>
        public static string getProxyString()
        {
            return fConnectionSettings.Proxy;
        }

        /// <summary>
        /// Set the proxy sevrer to use for net, or pass in null to disable the use of a proxy server
        /// </summary>
        /// <param name="newVal">Your proxy server, e.g. proxy.com:8080</param>
        public static void setProxyString(String newVal)
        {
            fConnectionSettings.Proxy = newVal;
        }

        /// <summary>
        /// Set the API to ignore the standard proxy stuff and go directly to the net
        /// </summary>
        /// <param name="ignore">True to ignore the proxy, false otherwise</param>
        public static void ignoreProxy(Boolean ignore)
        {
            fConnectionSettings.ignoreProxy = ignore;
        }

        /// <summary>
        /// Get the Proxy auth string that the API was using
        /// </summary>
        /// <returns>the proxy auth string</returns>
        public static String getProxyAuthString()
        {
            return fConnectionSettings.ProxyAuth;
        }

        /// <summary>
        /// Set the Proxy auth string to use when trying to access a proxy server, set to null to use the default value in
        /// the environment (fConstants.sProxyAuth).
        /// </summary>
        /// <param name="newVal">string containing your proxy username and password in the format user:password</param>
        public static void setProxyAuthString(String newVal)
        {
            fConnectionSettings.ProxyAuth = newVal;
        }

        /// <summary>
        /// When sessions have cookies created by other HTTP systems (or other Nirvana sessions, whichever occurs first)
        /// specifying the flag will set all sessions created in the same process to use the same cookies (until the first session object is closed)
        /// </summary>
        /// <param name="flag">true to use the same cookies.</param>
        public static void honour3rdPartyCookies(bool flag)
        {
            fConnectionSettings.setHonour3rdPartyCookies(flag);
        }

        /// <summary>
        /// Find out if all sessions are sharing cookies with other HTTP sessions.
        /// </summary>
        /// <returns>true if the sessions share cookies, false otherwise.</returns>
        public static bool isHonouring3rdPartyCookies()
        {
            return fConnectionSettings.getHonour3rdPartyCookies();
        }

        /// <summary>
        /// Sets the number of consecutive keep-alives that can pass without the client receiving anything from the server,
        /// which will automatically close the session.  By default this is 3.  This will work if no keep alives are received
        /// and events or replies are returned from the server.
        /// </summary>
        /// <param name="kas">the number of keep alives that can be missed.</param>
        public static void setPermittedKeepAlivesMissed(int kas)
        {
            // Delegates to the base-layer setting, which is also process-wide.
            nbase.nConstants.setPermittedKeepAlivesMissed(kas);
        }

        //Define java Epoch in c# in UTC times
        private static System.DateTime JavaEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        /// Gets the 'current' time, as java understands it
        /// </summary>
        /// <returns>'current' time, measured in milliseconds since 1 January 1970</returns>
        public static long currentTimeMillis()
        {
            // UtcNow is used so the result does not shift with the local time zone or daylight
            // saving.
            DateTime utcDateTime = DateTime.UtcNow;
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
            // Ticks are 100 ns units, so there are 10,000 ticks per millisecond; for example
            // 25,000,000 ticks gives 2,500 ms.
            return (utcDateTime - epoch).Ticks / TimeSpan.TicksPerMillisecond;
           
        }

        /// <summary>
        /// Converts the given milliseconds to ticks.
        /// </summary>
        /// <param name="milliseconds">The time in milliseconds</param>
        /// <returns>The time in ticks</returns>
        public static long milliToTicks(long milliseconds)
        {
            // Multiplying by 10,000 overflows long for inputs above about 9.2e14 ms, which is
            // roughly 29,000 years.
            return milliseconds * TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Converts the given milliseconds to 1yr 1m 1d format. This is just a useful method to convert between
        /// Kuantans internal date-time format and the .net DateTime.
        /// </summary>
        /// <param name="milliseconds">The time in milliseconds</param>
        /// <returns>A DateTime format value</returns>
        public static DateTime milliToDateTime(long milliseconds)
        {
            // The epoch ticks plus the converted offset give a UTC instant; for example 86,400,000
            // ms gives 2 January 1970 at 00:00 UTC before the local-time conversion.
            DateTime date1 = new DateTime(JavaEpoch.Ticks + milliToTicks(milliseconds));
            // ToLocalTime treats the unspecified kind as UTC, so the returned value is in the
            // machine's local time zone.
            return date1.ToLocalTime();
        }

        /// <summary>
        /// Returns the intial connection timeout value that is used for all
        /// connections.
        /// </summary>
        /// <returns>the timeout in seconds</returns>
        public static int getInitialConnectionTimeout()
        {
            return nbase.nConstants.getInitialConnectionTimeout();
        }

        /// <summary>
        /// Set the initial connection timeout value that is used for all
        /// connections.
        /// </summary>
        /// <param name="timeout">the timeout in seconds</param>
        public static void setInitialConnectionTimeout(int timeout)
        {
            nbase.nConstants.setInitialConnectionTimeout(timeout);
        }

        /// <summary>
        /// Gets the EventWait value
        /// </summary>
        /// <return>the current event wait value<return>
        public static long getEVENTWAIT()
        {
            return nbase.nConstants.getEVENTWAIT();
        }

        /// <summary>
        /// Sets the new value for the EVENTWAIT parameter
        /// </summary>
        /// <param name="newval">the new value to set</param>
        public static void setEVENTWAIT(long newval)
        {
            nbase.nConstants.setEVENTWAIT(newval);
        }

        /// <summary>
        /// Gets the subscriber low water value
        ///</summary>
        /// <return>the subscriber low water value</return>
        public static int getSubLowWater()
        {
            return nbase.nConstants.getSubLowWater();
        }

        /// <summary>
        /// Sets the subscriber low water value
        /// </summary>
        /// <param name="low">the new value for the subscriber low water</param>
        public static void setSubLowWater(int low)
        {
            nbase.nConstants.setSubLowWater(low);
        }

        /// <summary>
        /// Gets the subscriber high water value
        /// </summary>
        /// <return>the subscriber high water value</return>
        public static int getSubHighWater()
        {
            return nbase.nConstants.getSubHighWater();
        }

        /// <summary>
        /// Sets the subscriber high water value
        /// </summary>
        /// <param name="high">the new value for the subscriber high water</param>
        public static void setSubHighWater(int high)
        {
            nbase.nConstants.setSubHighWater(high);
        }

        /// <summary>
        /// Gets the connection queue high water value
        /// </summary>
        /// <return>the connection queue high water value</return>
        public static int getConnectionQueueHighWater()
        {
            return nbase.nConstants.getConnectionQueueHighWater();
        }

        /// <summary>
        /// Sets the subscriber queue high water value
        /// </summary>
        /// <param name="high">the new value for the subscriber queue high water</param>
        public static void setConnectionQueueHighWater(int high)
        {
            nbase.nConstants.setConnectionQueueHighWater(high);
        }

        /// <summary>
        /// Gets the connection queue low water value
        /// </summary>
        /// <return>the connection queue low water value</return>
        public static int getConnectionQueueLowWater()
        {
            return nbase.nConstants.getConnectionQueueLowWater();
        }

        /// <summary>
        /// Sets the subscriber queue low water value
        /// </summary>
        /// <param name="low">the new value for the subscriber queue low water</param>
        public static void setConnectionQueueLowWater(int low)
        {
            nbase.nConstants.setConnectionQueueLowWater(low);
        }

        /// <summary>
        /// Gets the connection block weighting
        /// </summary>
        /// <return>the connection block weighting</return>
        public static int getConnectionBlockWeighting()
        {
            return nbase.nConstants.getConnectionBlockWeighting();
        }

        /// <summary>
        /// Sets the connection block weighting
        /// </summary>
        /// <param name="blockWeighting">the new value for the connection block weighting</param>
        public static void setConnectionBlockWeighting(int blockWeighting)
        {
            nbase.nConstants.setConnectionBlockWeighting(blockWeighting);
        }

        /// <summary>
        /// Sets the maximum wait time on the producer side. After this wait it throws an exception.
        /// </summary>
        /// <param name="p_blockWait">the maximum wait time</param>
        public static void setBlockLimit(int p_blockWait)
        {
            nbase.nConstants.setBlockLimit(p_blockWait);
        }

        /// <summary>
        /// Sets the maximum wait time on the producer side. After this wait it throws an exception.
        /// </summary>
        /// <param name="p_accessWait">the maximum wait time</param>
        public static void setAccessWaitLimit(int p_accessWait)
        {
            nbase.nConstants.setAccessWaitLimit(p_accessWait);
        }

        /// <summary>
        /// Sets the maximum wait time on the producer side for the kuantan library.
        /// </summary>
        /// <param name="p_pushWait">the maximum wait time</param>
        public static void setPushWaitLimit(int p_pushWait)
        {
            nbase.nConstants.setPushWaitLimit(p_pushWait);
        }

        /// <summary>
        /// Gets the push wait limit for the  library
        /// </summary>
        ///<returns>the maximum push wait time</returns>
        public static int getPushWaitLimit()
        {
            return nbase.nConstants.getPushWaitLimit();
        }

        /// <summary>
        /// Gets the access wait limit for the kuantan library
        /// </summary>
        /// <returns>the maximum access wait time</returns>
        public static int getAccessWaitLimit()
        {
            return nbase.nConstants.getAccessWaitLimit();
        }

        /// <summary>
        /// Gets the block limit for the kuantan library
        /// </summary>
        /// <returns>the maximum block time</returns>
        public static int getBlockLimit()
        {
            return nbase.nConstants.getBlockLimit();
        }

        /// <summary>
        /// Sets the logging level of the client API
        /// </summary>
        /// <param name="level">the new logging level value</param>
        public static void setClientLogLevel(int level)
        {
            fLogger.setLogLevel(level);
        }

        /// <summary>
        /// Sets the logging directory and filename. This is used if the logging is directed to file
        /// which is the case by default
        /// </summary>
        /// <param name="file">the file to use for logging</param>
        public static void setClientLogFile(String file)
        {
            fLogger.setLogFile(file);
        }

        /// <summary>
        /// Sets the logs maximum file size. This is the maximum size the logs can grow to before
        /// logging is disabled.
        /// </summary>
        /// <param name="size">the new maximum log file size</param>
        public static void setClientLogSize(long size)
        {
            fLogger.setLogSize(size);
        }

        /// <summary>
        /// Sets the number of backup log files to be kept.
        /// </summary>
        /// <param name="dept">the number of backup log files</param>
        public static void setClientLogFileDept(int dept)
        {
            fLogger.setLogFileDept(dept);
        }
        /// <summary>
        /// Enable or disable debug for the whole VM.
        /// Once disabled you will not be able to re-enable until you restart.
        ///<p><b>Note:</b> We do NOT recommend using this in production, enable will add significant overhead to your 
        ///system. It is there to aid debugging.</p>
        /// </summary>
        /// <param name="enabled">True to enable, false to shut off for the VM</param>
        public static void enableDebug(Boolean enabled)
        {
            // This switches debug logging for the whole process, not for one session.
            fLogger.setDebugEnabled(enabled);
        }

        /// <summary>
        /// Tests to see if debug is enabled in this VM.
        /// </summary>
        /// <returns>True if debug is enabled in this VM</returns>
        public static Boolean isDebugEnabled()
        {
            return fLogger.isDebugEnabled();
        }

        /// <summary>
        /// Returns whether the API will attempt to reconnect if access changes are made.
        /// The API won't attempt to reconnect if this is false
        /// </summary>
        /// <return>whether the attempt to reconnect after a change in access rights</return>
        public static bool attemptReconnectAfterAccessChange()
        {
            return nbase.nConstants.doReconnectAfterACLRevoked();
        }

        /// <summary>
        /// Sets whether the API will attempt to reconnect if access changes are made
        /// The API won't attempt to reconnect if this is false
        /// </summary>
        /// <param name="recon">whether to attempt to reconnect after any access changes</param>
        public static void setReconnectAfterAccessChange(bool recon)
        {
            nbase.nConstants.setReconnectAfterACLRevoked(recon);
        }

        /// <summary>
        /// Returns whether the API will attempt an immediate reconnect if it is disconnected
        /// The API won't attempt to reconnect immediately if this is false. If reconnections are enabled but
        /// immediate attempts are disabled, then the API will attempt reconnection using the reconnect
        /// retry interval until reconnection is successful.
        /// </summary>
        /// <return>whether to attempt an immediate reconnect after a disconnection has occured.</return>
        public static bool attemptReconnectImmediately()
        {
            return (nbase.nConstants.getReconnectImmediately());
        }

        /// <summary>
        /// Sets whether the API will attempt an immediate reconnect if it is disconnected
        /// The API won't attempt to reconnect immediately if this is false . If reconnections are enabled but
        /// immediate attempts are disabled, then the API will attempt reconnection using the reconnect
        /// retry interval until reconnection is successful.
        /// </summary>
        /// <param name="recon">whether to attempt an immediate reconnect after a disconnection has occured.</param>
        public static void setReconnectImmediately(bool recon)
        {
            com.lanritro.nirvana.nbase.nConstants.setReconnectImmediately(recon);
        }

        /// <summary>
        /// Gets the interval that the API will wait before attempting a reconnect 
        /// after the initial immediate reconnect attempt fails
        /// </summary>
        /// <returns>the interval to wait between reconnection attempts</returns>
        public static long getReconnectInterval()
        {
            return (nbase.nConstants.getReconnectInterval());
        }

        /// <summary>
        /// Sets the interval that the API will wait before attempting a reconnect 
        /// after the initial immediate reconnect attempt fails.
        /// </summary>
        /// <param name="interval">the interval to wait between reconnection attempts</param>
        public static void setReconnectInterval(long interval)
        {
            nbase.nConstants.setReconnectInterval(interval);
        }

        /// <summary>
        /// Sets the interval for how often the keep alives are sent to 
        /// the server
        /// </summary>
        /// <param name="newVal">new value to set it to</param>
        public static void setKeepAliveInterval(long newVal)
        {
            nbase.nConstants.setKeepAliveInterval(newVal);
        }

        /// <summary>
        /// Gets the interval that the keep alives are sent to the 
        /// server at.
        /// </summary>
        /// <returns>the interval keep alives are sent at</returns>
        public static long getKeepAliveInterval()
        {
            return nbase.nConstants.getKeepAliveInterval();
        }

        /// <summary>
        /// Gets the number of seconds the client will wait for a response from an HTTP/HTTPS
        /// server socket.  Default is -1, infinite.
        /// </summary>
        /// <returns>the timeout in seconds.</returns>
        public static int getHTTPRequestTimeout()
        {
            return fURLDriver.sReadTimeout;
        }

        /// <summary>
        /// Sets the number of seconds the client will wait for a response from an HTTP/HTTPS
        /// server socket.  Default is -1, infinite.
        /// </summary>
        /// <param name="newVal">the timeout in seconds.</param>
        public static void setHTTPRequestTimeout(int newVal)
        {
            // This is a static on the URL driver, so it changes the read timeout for all HTTP and
            // HTTPS connections.
            fURLDriver.sReadTimeout = newVal;
        }

        /// <summary>
        /// Defines the maximum number of events to be read from a
        /// channel in one batch for onwards publication to a data group.
        /// Defaults to 10.
        /// </summary>
        /// <param name="queueSize">the maximum queue size</param>
        public static void setDataGroupQueueSize(int queueSize)
        {
            // Values outside 10 to 1000 inclusive are ignored without an error, and the previous
            // batch size stays in effect.
            if (queueSize >= 10 && queueSize <= 1000)
            {
                nDataGroupEventPump.sMaxQueueSize = queueSize;
            }
        }

        /// <summary>
        /// Gets the maximum number of events to be read from a
        /// channel in one go for onwards publication to a data group.
        /// </summary>
        /// <returns>the maximum queue size</returns>
        public static int getDataGroupQueueSize()
        {
            return nDataGroupEventPump.sMaxQueueSize;
        }

        /// <summary>
        /// Whether the library encodes strings in both directions for Map Messages.
        /// The default is 'false', i.e. to not encode. It can be turned on
        /// by setting this to true and used to control special character output
        /// and input.
        /// </summary>
        /// <param name="doEncode">true to turn on encoding</param>
        public static void setStringEncoding(Boolean doEncode)
        {
            fEventDictionary.setStringEncoding(doEncode);
        }

        /// <summary>
        /// Sets the default culture for all client connections.  This culture is sent to the server
        /// at connection and is set as the default for the sever and session connections.
        /// <p></p>Any Culture could be specified although a culture with a specific country (including language) should be specified for session connections.</p>
        /// <p></p>Use examples for instance nConstants.setDefaultCulture(System.Globalization.CultureInfo.CreateSpecificCulture("en-gb")) or nConstants.setDefaultCulture(System.Globalization.CultureInfo.CreateSpecificCulture("en-us"))</p>
        /// </summary>
        /// <param name="culture">The culture to use.</param>
        public static void setDefaultCulture(CultureInfo culture)
        {
            nbase.nConstants.setDefaultCulture(culture);
        }

        /// <summary>
        /// Gets the culture that the client is connecting as.  By default this is the CurrentCulture, but can
        /// be changed with the setDefaultCulture method.
        /// </summary>
        /// <returns>A culture</returns>
        public static CultureInfo getDefaultCulture()
        {
            return nbase.nConstants.getDefaultCulture();
        }

        /// <summary>
        /// Default is 8192 bytes. Sets the size in bytes of the client socket send buffer. This buffer is used for all outgoing communication
        /// from the client to the server.
        /// </summary>
        /// <param name="size">Value in bytes</param>
        public static void setSocketSendBufferSize(int size)
        {
            // The new size is stored in a static, so it affects every socket created after the
            // call.
            fConnectionSettings.sendSocketBufferSize = size;
        }

        /// <summary>
        /// Default is 8192 bytes. Sets the size in bytes of the client socket receive buffer. This buffer is used for all incoming communication from the server.
        /// </summary>
        /// <param name="size">Value in bytes</param>
        public static void setSocketReceiveBufferSize(int size)
        {
            fConnectionSettings.recvSocketBufferSize = size;
        }

        /// <summary>
        /// Returns the current size of the socket send (outgoing) buffer
        /// </summary>
        public static int getSocketSendBufferSize()
        {
            return fConnectionSettings.sendSocketBufferSize;
        }

        /// <summary>
        /// Returns the current size of the socket receive (incoming) buffer
        /// </summary>
        public static int getSocketReceiveBufferSize()
        {
            return fConnectionSettings.recvSocketBufferSize;
        }

        /// <summary>
        /// Enables or disabled the usage of priority queues.
        /// </summary>
        public static void setEnabledPriorityQueues(bool doEnable)
        {
            fPriorityQueueFactory.sPriorityQueuesEnabled = doEnable;
        }

        /// <summary>
        /// Returns whether priority queues are enabled or disabled
        /// </summary>
        public static bool getEnabledPriorityQueues()
        {
            return fPriorityQueueFactory.sPriorityQueuesEnabled;
        }

        /// <summary>
        /// Sets the number of queues in the bundle of priority queues
        /// <p><b>Note:</b> this must be a number between 1 and 10</p>
        /// </summary>
        /// <param name="queueCount">the number of queues in the bundle.</param>
        public static void setPriorityQueueCount(int queueCount)
        {
            // The check accepts 1 to 10, as the message says.
            if ((queueCount < 1) || (queueCount > 10))
            {
                throw new ArgumentOutOfRangeException("The number of Priority Queues must not be less than 1 and must not exceed 10");
            }
            // The count is a process-wide static and is read by the priority queue factory.
            fPriorityQueueFactory.sPriorityQueueNumber = queueCount;
        }

        /// <summary>
        /// Gets the number of queues in the bundle of priority queues
        /// </summary>
        public static int getPriorityQueueCount()
        {
            // When priority queues are disabled this reports 0, even if a count has been stored.
            return ((getEnabledPriorityQueues()) ? fPriorityQueueFactory.sPriorityQueueNumber : 0);
        }

    }
}
