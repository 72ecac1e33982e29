using System;
using System.Collections.Generic;
using System.Linq;
using com.lanritro.nirvana.nbase.events;
using com.lanritro.foundation.security;
using com.lanritro.foundation.io;
using com.lanritro.foundation.drivers;
using System.Runtime.CompilerServices;
using com.lanritro.foundation.collections;
using com.lanritro.nirvana.nbase;
using System.Net.Sockets;
using System.Net;
using com.lanritro.foundation.fbase;
using System.Net.NetworkInformation;
using Microsoft.Win32.SafeHandles;

namespace com.lanritro.nirvana.client
{
    /// <summary>
    /// An nSession is the primary means of communication with an nirvana realm.
    /// This class encapsulates all the communication channels and utilises multiple TCP streams and threads if neccessary.
    /// Over time a default session maintains the optimum number of connections. Additional connections are
    /// required when invoking commands such as channel.listen. These calls are blocking and require their own dedicted TCP channel.
    /// Once the call is completed or timed out it will terminate. An nBaseClientException can be thrown by any of these methods and this will
    /// encompass all errors that can arise. The most common are communications/connectivity related. If the server terminates the session then an nHardSessionCloseException
    /// will be thrown. If the connection fails and can not be re-established then a mission critical event message will be emnitted to the foundation log report class.
    ///
    /// An nSession runs a Trusted Subject context only - if the context is not specified which means a new Nirvana client session
    /// instance was created by the calling application (without passing a Subject object), then a subject/session context is created
    /// for the lifetime of the client session. This is the default and is the behaviour that existed previous to Nirvana 3.2.3/3.5.
    ///
    /// A Trusted Subject context indicated that the Authorization of users is trusted to the Nirvana client session - all requests
    /// within the created Nirvana client session will operate with the rights, priviledges and access control applied to the session Subject.
    ///
    /// Note that multiple Transport Modes are supported viz Raw Socket (RNames), HTTP tunneling, SHTTP tunneling, SSL encryption
    /// and Zlib compression.
    /// </summary>
    public partial class nSession : IComparable
    {
        protected internal fBaseEventFactory sMyFactory = nEventFactory.getDefault();
        private bool enableMulticast = true;
        private volatile bool canRun = true;
        private string myRealmName = "";
        protected internal LinkedList<nDataGroupStreamTransitionManager> myDataGroupTransistion = new LinkedList<nDataGroupStreamTransitionManager>();
        protected internal fSortedList<string, nChannelImpl> redirList = new fSortedList<string, nChannelImpl>();
        private fSortedList<string, nbase.nRealm> realmsList = new fSortedList<string, nbase.nRealm>();
        private fSortedList<string, nSession> redirSessions = new fSortedList<string, nSession>();
        private fSortedList<long, nRequestResponseContainer> myEventVector = new fSortedList<long, nRequestResponseContainer>();
        internal fSortedList<long, nClientChannelList> channelList = new fSortedList<long, nClientChannelList>();
        private List<nReconnectHandler> myReconnectHandlers = new List<nReconnectHandler>();
        protected internal List<nAsyncExceptionListener> myAsyncListeners = new List<nAsyncExceptionListener>();
        private Random rdm = new Random(Guid.NewGuid().GetHashCode());
        private String rnameList = "";
        internal readonly object runLoopInitLock = new object();

        /// <summary>
        /// Update the datagroup with any changes that have occured
        ///
        /// To ensure we never blow away any statistics or any references we manipulate the local instance
        /// to match the remote instance.
        /// </summary>
        /// <param name="local">Local DataGroup</param>
        /// <param name="remote">Remote datagroup instance</param>
        private void updateGroup(nDataGroup local, nbase.nDataGroup remote)
        {
            if (local == null || remote == null)
            {
                return;
            }

            nDataGroupListener listener = local.getListener();

            nbase.nDataStream[] newStreams = remote.getStreams();

            if (newStreams == null)
            {
                return;
            }

            for (int x = 0; x < newStreams.Length; x++)
            {
                if (!local.contains(newStreams[x].Name))
                {
                    nDataStream streem = new nDataStream(newStreams[x].Name,
                            newStreams[x].getSubject());
                    local.addToStream(streem);
                    listener.addedStream(local, streem, local.size());
                }
            }

            IEnumerable<nDataStream> localStreams = local.getStreams();

            List<nDataStream> streamsToBeRemoved = new List<nDataStream>();

            foreach (nDataStream s in localStreams)
            {
                bool found = false;

                for (int x = 0; x < newStreams.Length; x++)
                {
                    if (s.Name.Equals(newStreams[x].Name))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    streamsToBeRemoved.Add(s);
                }
            }

            for (int x = 0; x < streamsToBeRemoved.Count; x++)
            {
                local.removeFromList(streamsToBeRemoved[x], false);
            }
        }

        /// <summary>
        /// Resume normal activity on the session. If the session has been
        /// paused, resume normal activity
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void resume()
        {
            fLogger.log.report(fLogger.sWarning, "Resuming nSession");
            MYisPaused = false;
        }

        /// <summary>
        /// Find the channel(s) as defined by the attributes.
        /// An array of results will be returned.
        ///
        /// Errors specific to a find are embedded in the result of the find(channelattribute key)
        /// An nChannelNotFoundException is an indicator that the channel we are looking for was
        /// not found on the server.
        /// </summary>
        /// <param name="attr">The Channel attributes describing the channel</param>
        /// <returns>
        /// A IEnumerable of nFindResult objects will be returned. For each channel
        /// the associated resource can be extracted from the attributes
        /// </returns>
        public virtual IEnumerable<nFindResult> find(nChannelAttributes[] attr)
        {
            if (attr == null)
            {
                throw new nIllegalArgumentException(
                        "Must supply a valid non null nChannelAttributes");
            }

            if (attr.Length == 0)
            {
                throw new nIllegalArgumentException(
                        "Must supply at least 1 channel attribute");
            }

            foreach (nChannelAttributes a in attr)
            {
                if (a == null) {
                    throw new nIllegalArgumentException(
                        "Attributes cannot contain null values");
                }
            }

            fSortedList<long, nClientChannelList> oldList;

            /*
             * Slight optimization. We have no real intelligence on the client
             * but we cache obvious cannel definitions.
             * Channels found in the local cache are returned from there,
             * no need for a client/server roundtrip. Only the channels not
             * in the cache are requested from the server.
             */
            nGetChannelList evt = new nGetChannelList();
            List<nbase.nChannelAttributes> attrList = new List<nbase.nChannelAttributes>();
            List<nChannelAttributes> uncached = new List<nChannelAttributes>();
           
            fSortedList<string, nFindResult> resultHash = new fSortedList<string, nFindResult>();
            
            for (int x = 0; x < attr.Length; x++)
            {
                 nChannelImpl ch = getChannelFromCache(attr[x].myAttributes);
                if (ch != null)
                {
                    // A channel mode of 100 marks a channel; any other mode is wrapped as a queue.
                    // The same test is applied to server replies below.
                    if (ch.getChannelAttributes().getChannelMode() == 100)
                    {
                        // resultHash is keyed by channel name, so two attributes with the same
                        // name in one call make Add throw for the second.
                        resultHash.Add(attr[x].getName(), new nFindResult(attr[x], new nChannel(ch)));
                    }
                    else
                    {
                        resultHash.Add(attr[x].getName(), new nFindResult(attr[x], new nQueue(ch)));
                    }

                } else{
                    attrList.Add(attr[x].myAttributes);
                    uncached.Add(attr[x]);
                }
            }

            nEvent res = null;

            // The server is only asked when something was missing from the cache; if every
            // attribute was cached, res stays null and the reply branch is skipped.
            if (attrList.Count != 0)
            {
                evt.setChannelList(attrList);
                res = writeEvent(evt);
            }

            if (res is nGetChannelList)
            {
                nGetChannelList reply = (nGetChannelList)res;
                List<nbase.nChannelAttributes> ret = reply.getChannelList();
                if (ret == null)
                {
                    ret = new List<nbase.nChannelAttributes>();
                }
                for (int x = 0; x < ret.Count; x++)
                {
                    nbase.nChannelAttributes attrib = ret[x];
                    try
                    {
                        nChannelImpl channel = new nChannelImpl(attrib, this);
                        nClientChannelList cha = new nClientChannelList(channel);
                        // The server answers only the channels it found, so each reply entry is
                        // filed under its own name.
                        cha.setAttributes(attrib);
                        // Add it to the client hash?
                        try
                        {
                            // The lock is taken on the list object held at this moment; Remove
                            // then Add replaces any entry already held under the same unique id
                            // instead of failing on a duplicate key.
                            lock (oldList = channelList)
                            {
                                channelList.Remove(cha.getAttributes().getUniqueId());
                                channelList.Add(cha.getAttributes().getUniqueId(), cha);
                            }
                        }
                        catch (Exception)
                        {
                            
                            // silently ignore any error here
                        }
                        if (attrib.getChannelMode() == 100)
                        {
                            resultHash.Add(attrib.getName(),
                                    new nFindResult(new nChannelAttributes(attrib), new nChannel(
                                            channel)));
                        }
                        else
                        {
                            resultHash.Add(attrib.getName(),
                                    new nFindResult(new nChannelAttributes(attrib), new nQueue(
                                            channel)));
                        }
                    }
                    catch (Exception)
                    {
                        // something wrong? Bad attribs?
                    }
                }
            }

            // Every requested name ends up with a result: names neither cached nor returned by the
            // server get a result carrying nChannelNotFoundException rather than being left out.
            for (int x = 0; x < attr.Length; x++)
            {
                if (resultHash.find(attr[x].getName()) == null)
                {
                    resultHash.Add(attr[x].getName(), new nFindResult(
                            attr[x], new nChannelNotFoundException(
                                    "Specified attribute not found on server")));
                }
            }

            // The results come out in the order of the sorted name keys, not in the order of the
            // supplied attributes.
            return resultHash.Values.AsEnumerable();
        }
		
		/// <summary>
        /// Find and subscribe to the channel(s) as defined by the attributes.
        /// </summary>
        /// <param name="attributes">The subscription attributes describing the channels</param>
        /// <returns>
        /// The supplied attributes if the server accepted the request, otherwise null.
        /// </returns>
        public virtual IEnumerable<nSubscriptionAttributes> subscribe(nSubscriptionAttributes[] attributes)
        {
            // A null array is not checked here and fails on enumeration; null elements are
            // rejected before any event is built.
            foreach (nSubscriptionAttributes a in attributes)
            {        
              if (a == null) {
                  throw new nIllegalArgumentException(
                      "Attributes cannot contain null values");
              }
            }
            
            nbase.nSubscriptionAttributes[] ns = new nbase.nSubscriptionAttributes[attributes.Length];
            for (int x = 0; x < attributes.Length; x++)
            {
                ns[x] = new nbase.nSubscriptionAttributes(attributes[x].ChannelName, attributes[x].Selector, attributes[x].EID);
            }
            nFindAndSubscribe evt = new nFindAndSubscribe(ns);
            FindAndSubscribeCallback cbk = new FindAndSubscribeCallback(this, channelList);
            cbk.attribs = attributes;
            evt.setCallback(cbk);

            nEvent res = writeEvent(evt);

            if (res is nFindAndSubscribe)
            {
                // On success the caller's own array is handed back; the callback was given the
                // same array.
                return attributes;
            }

            return null;
        }

        /// <summary>
        /// Set the maximum buffer size to use when recieving data.
        /// Default is 1Mb
        /// </summary>
        /// <param name="size"></param>
        public static void setMaxBufferSize(int size)
        {
            //If someone sets the buffer size to 1 (min value) and sets a datagroup of 100 events
            //we have problems. Minimum is 1k, maximum is 1Gb
            if (size < 1024 || size > 1073741824)
            {
                throw new nIllegalArgumentException(
                        "Buffer size is not in valid range : 1024 - 1000000000");
            }
            sMyMaxBufferSize = size;
        }

        /// <summary>
        /// Return the maximum buffer size used when reciveing data.
        /// Default is 1Mb
        /// </summary>
        /// <returns>The maximum buffer size in bytes</returns>
        public static int getMaxBufferSize()
        {
            return sMyMaxBufferSize;
        }

        /// <summary>
        /// Add the passed parameter to the HTTP URL the first time it is used.
        ///
        /// If the Session is Tunnelled RNAME/Session/HTTP
        /// Then the parameter passed will be appended to the start of the servlet
        /// in the form http://localhost:8080/http?PARAM
        /// If you wish to use multiple variables pass in &lt;PARAM&gt;&amp;&lt;PARAM2&gt;
        /// No validation is performed on the parameter.
        /// Simply call this prior to connection with a String in either order or
        /// multiple calls with a single parameter.
        /// </summary>
        /// <param name="param"></param>
        public void setHTTPURLParameter(string param)
        {
            // Only a parameter that contains "?" or is empty is applied; any other value is
            // ignored without error.
            if ((param != null) && (param.IndexOf("?") != -1 || param.Equals("")))
            {
                // Before a driver exists the value goes to the static servlet parameter shared by
                // later drivers; afterwards only a URL driver is updated.
                if (myDriver == null)
                {
                    fURLDriver.sMyServletParam = param;
                }
                else
                {
                    if (myDriver is fURLDriver)
                    {
                        ((fURLDriver)myDriver).setHTTPURLParameter(param);
                    }
                }
            }
        }

        /// <summary>
        /// Create an session with the supplied credentials.
        ///
        /// This creates a Trusted Subject semantics (context) session. In
        /// this mode the underlying subject and privilege checks are waived.
        ///
        /// It is assumed that if the using application wants to instantiate
        /// a new Nirvana client session (without a Subject), that the using application would benefit
        /// from the performance advantage of being able to rely on running
        /// in a trusted context and as such, a trusted client session instance
        /// will have the overhead of the subject privilege checks removed.
        ///
        /// A Trusted Subject context does not mean that the Nirvana Client
        /// infrastructure removes all checks on the requests received from
        /// the using client. Specifically checks relating to the convertRealmToAdmin
        /// (based on the current session's details), isAdmin flag and isMasterAdmin
        /// flags are still performed - would would otherwise waiver privilege checks
        /// for administrator users.
        /// </summary>
        /// <param name="attr"></param>
        /// <param name="creds"></param>
        protected internal nSession(nSessionAttributes attr, NetworkCredential creds = null)
        {
            if (attr == null)
            {
                throw new nIllegalArgumentException("nSessionAttrib was null");
            }
            myAttributes = attr;

            // With no credentials the default login user name is used with a null password.
            if (creds == null)
            {
                creds = new NetworkCredential(fDefaultLoginContext.getUsername(), (string)null);
            }
            else
            {
                // A supplied credential with an empty user name is changed in place, so the
                // caller's object also gets the default name.
                if (creds.UserName.Length == 0)
                {
                    creds.UserName = fDefaultLoginContext.getUsername();
                }
            }
            myCreds = createCredential(creds, attr);
            
            initialConxnRetryCount= attr.getInitialConnectionRetryCount();
        }

        /// <summary>
        /// This constructor is called internally via a Connect(RECONNECT)
        /// call. It passes through the existing reconnect handler attributes
        ///
        /// This is necessary so the client does not lose any user attached
        /// hooks/callbacks etc.
        /// </summary>
        /// <param name="attr"></param>
        /// <param name="handler"></param>
        /// <param name="creds"></param>
        protected internal nSession(nSessionAttributes attr, nReconnectHandler handler, NetworkCredential creds = null)
            : this(attr, creds)
        {
            // A null handler is skipped so the handler list never holds null.
            if (handler != null)
            {
                myReconnectHandlers.Add(handler);
            }
		}

        /// <summary>
        /// Create a new session from this one inheriting the properties
        /// of the original.
        ///
        /// This constructor replicates everything bar the attributes and credential. To change these we simply pass in a new set
        /// of creds if they are different.. otherwise the defaults are re-used.
        ///
        /// This is used by redirection calls internally
        /// </summary>
        /// <param name="sess"></param>
        protected internal nSession(nSession sess, NetworkCredential creds = null)
        {
            if (sess == null)
            {
                throw new nIllegalArgumentException("nSession was null");
            }
            myAttributes = sess.myAttributes;
            if (creds == null)
            {
                myCreds = new fAuthCredential(sess.myCreds);
            }
            else
            {
                myCreds = createCredential(creds, myAttributes);

            }

            try
            {
                // The first session cloned from a parent turns the parent's connection into a
                // multiplexed one; later clones reuse the same manager, so all share one physical
                // driver.
                if (sess.myMultiplexManager == null)
                {
                    sess.connection.initialiseMultipexedDriver(null);
                    sess.myDriver = sess.connection.getDriver();
                    sess.myMultiplexManager = ((fMultiplexDriver)sess.myDriver)
                            .getManager();
                }
                myMultiplexManager = sess.myMultiplexManager;
                setupMultiplexChannel();
                gotFirstConnection = true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        internal void setupMultiplexChannel()
        {
            // Each multiplexed channel is created under this session's user name, so sessions
            // cloned with other credentials get their own logical channel.
            myDriver = myMultiplexManager.create(myCreds.getUserName());

            if (myFactory == null)
            {
                createFactory(myAttributes);
            }

            fEventInputStream inStream = null;
            inStream = new fEventInputStream(myDriver.getInputStream(),
                    sMyFactory, sMyMaxBufferSize, true);

            fEventOutputStream outStream = new fEventOutputStream(
                    myDriver.getOutputStream(), sMyFactory, true);
            // The main protocol version byte is written before the connection object is built, so
            // it is the first byte the peer sees on this channel.
            outStream.writeByte((byte)nEventFactory.MainVersion);
            connection = new fConnection(myDriver, outStream, inStream,
                    sMyFactory, true);
        }

        /// <summary>
        /// Get the subject comprising the credentials we were connected with.
        /// </summary>
        /// <returns>
        /// An Array of nSubject's representing the user's credentials
        /// </returns>
        public nSubject[] getSubject()
        {
            if (isConnected())
            {
                // The principal collection is read again on every pass; if it changes between
                // reads the array and the loop count can disagree.
                nSubject[] ret = new nSubject[myDriver.getSubject().getPrincipals().Count];
                for (int x = 0; x < myDriver.getSubject().getPrincipals().Count; x++)
                {
                    ret[x] = new nSubject(myDriver.getSubject().getPrincipals().ElementAt(x));
                }
                return ret;
            }
            throw new nSessionNotConnectedException(
                    "The session is not currently connected");
        }
		
		 /// <summary>
        /// Return the nSubject object used to login to the nirvana realm.
		/// This object will be non null only if the connection attribute property Authenticate was set true.
		/// All other property combinations will have no nSubject actually assigned.
        /// </summary>
        /// <returns>
        /// nSubject instance used if Authenticate was true. Othwerwise returns all further method calls on 
		/// the returned object will throw a null pointer exception.
        /// </returns>
        public nSubject getSubjectObject()
        {
            if (isConnected())
            {
                return new nSubject(myDriver.getSubject());
            }
            throw new nSessionNotConnectedException(
                    "The session is not currently connected");
        }

        /// <summary>
        /// Get a count of the bytes sent by the session
        /// </summary>
        /// <returns>
        /// A count of the bytes sent by the session
        /// </returns>
        public long getOutputByteCount()
        {
            return connection.getOutputByteCount();
        }

        /// <summary>
        /// Get a count of the bytes received by the session
        /// </summary>
        /// <returns>
        /// A count of the bytes received by the session
        /// </returns>
        public long getInputByteCount()
        {
            return connection.getInputByteCount();
        }

        /// <summary>
        /// A sum total of all unsent bytes currently in the output queue
        /// </summary>
        /// <returns>
        /// A total of all unsent byts in the output queue
        /// </returns>
        public long getQueueSize()
        {
            return connection.getQueueSize();
        }

        /// <summary>
        /// Return the number of sent events
        /// </summary>
        /// <returns>
        /// A count of the number of sent events
        /// </returns>
        public long getSentEventCount()
        {
            return connection.getEventTxCount();
        }

        /// <summary>
        /// Get the number of received events
        /// </summary>
        /// <returns>
        /// A count of the number of recieved events
        /// </returns>
        public long getReceivedEventCount()
        {
            return connection.getEventRxCount();
        }

        /// <summary>
        /// Get the client sides current latancy for sessions

        /// This is the time it takes to fill and send its event queue.
        /// This is not the total time it takes to initiate a persist call.
        ///
        /// This is purely the time the session took to process. Based on this
        /// a call can determine if the latency is within accepted limits
        /// </summary>
        /// <returns>size of queue</returns>
        public int getCurrentLatency()
        {
            return connection.getCurrentResponseTime();
        }

        /// <summary>
        /// Get the list of the hosts and ports we are connected to.
        /// This string is as entered with the exception of any discovered
        /// cluster entries that may have become available.
        /// </summary>
        /// <returns>A connection string ready to be re-used</returns>.
        public String getConnectionList()
        {
            return rnameList;
        }
     

        /// <summary>
        /// Update the RNAME list with any discovered
        /// members after each reconnect.
        ///
        /// This allows failover scenarios to potentially
        /// connect to a dynamic cluster
        /// </summary>
        public void updateConnectionListWithServerList()
        {
            try
            {
                // The current connection string is parsed into a new factory so any discovered
                // cluster members replace the stored connection details; parse failures leave the
                // attributes as they were.
                nSessionAttributes attis = new nSessionAttributes(rnameList);
                createFactory(attis);
                myAttributes.setConnectionDetails(myFactory.getConnectionList());
            }
            catch (Exception)
            { 
                // rname specified
            }
        }

        public void addReconnectHandler(nReconnectHandler handler)
        {
            if (handler != null)
            {
                myReconnectHandlers.Add(handler);
            }
        }

        public void removeReconnectHandler(nReconnectHandler handler)
        {
            myReconnectHandlers.Remove(handler);
        }

        /// <summary>
        /// Get the attributes associated with this session
        /// </summary>
        /// <returns></returns>
        public nSessionAttributes getAttributes()
        {
            return myAttributes;
        }

        /// <summary>
        /// Add a Realm instance to the server.
        ///
        /// The instance passed in is a &quot;suggested&quot; realm. Depending on
        /// the configuration of the server you may be allowed this realm. If
        /// not your name will be forced into the entire hierarchy effectively
        /// a coercive response. To verify the realm has been successfully added
        /// after this call has completed check getName.
        /// @see close(boolean)
        /// @see #deleteRealm(fNirvanaRealm)
        /// @see #addRealm(fNirvanaRealm, fNirvanaSession)
        /// </summary>
        /// <param name="newRealm"></param>
        public void addRealm(nRealm newRealm)
        {
            addRealm(newRealm, null, true);
        }

        /// <summary>
        /// Add a Realm instance to the server.
        ///
        /// The instance passed in is a &quot;suggested&quot; realm. Depending on
        /// the configuration of the server you may be allowed this realm. If
        /// not your name will be forced into the entire hierarchy effectively
        /// a coercive response. To verify the realm has been successfully added
        /// after this call has completed check getName.
        ///
        /// @see close(boolean)
        /// @see #deleteRealm(fNirvanaRealm)
        /// @see #addRealm(fNirvanaRealm)
        /// </summary>
        public void addRealm(nRealm newRealm, nSession session)
        {
            addRealm(newRealm, session, true);
        }

        private String[] checkForNAT(fConnectionDetails physicalConnection,
                                   String[] testRealm)
        {
            // If the resolved host already matches an address of one of the realm's protocols, or
            // lookup fails, the realm list is returned unchanged.
            String[] newRealm = testRealm;
            try
            {
                String h = physicalConnection.getHost();

                IPHostEntry dest = Dns.GetHostEntry(h);

                bool found = false;
                for (int x = 0; x < testRealm.Length; x++)
                {
                    fConnectionDetails realm = new fConnectionDetails(testRealm[x]);
                    IPHostEntry en = Dns.GetHostEntry(realm.getHost());
                   

                    if (en.AddressList.Intersect(dest.AddressList).Any())
                    {
                        found = true;
                    }
                }

                // When no address matched, the realm is taken to be unreachable under its own
                // names, so each current connection entry is copied with the physically connected
                // host put in, and placed ahead of the original entries. For example 2 current
                // entries and 3 realm entries give 5 strings: the 2 rewritten ones at index 0 and
                // 1, then the 3 originals.
                if (!found)
                {
                    List<fConnectionDetails> currentRealm = myFactory.getConnectionList();

                    newRealm = new String[testRealm.Length + currentRealm.Count];

                    Array.Copy(testRealm, 0, newRealm, currentRealm.Count, testRealm.Length);

                    for (int x = 0; x < currentRealm.Count; x++)
                    {
                        fConnectionDetails toChange = currentRealm.ElementAt(x);
                  
                        fConnectionDetails clone = new fConnectionDetails(toChange.getType(), h, toChange.getPort(), toChange.getFile());
                        newRealm[x] = clone.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return newRealm;
        }


        /// <summary>
        /// Internal - used to update the name of this realm
        /// </summary>
        /// <param name="newRealm"></param>
        /// <param name="session"></param>
        /// <param name="update"></param>
        internal void addRealm(nRealm newRealm, nSession session, bool update)
        {
            addRealm(newRealm, session, update, null, null);
        }

        /// <summary>
        /// Internal - used to update the name of this realm
        /// </summary>
        /// <param name="newRealm"></param>
        /// <param name="session"></param>
        /// <param name="update"></param>
        /// <param name="clName">cluster configuration name local to this instance of the nSession when added</param>
        /// <param name="rClName">remote cluster configuration name local that will be used when the remote nSession adds this instance as a remote realm</param>
        protected internal void addRealm(nRealm newRealm, nSession session, bool update, String clName, String rClName)
        {
            if (newRealm == null)
            {
                throw new nIllegalArgumentException(
                        "Must supply a non null nRealm");
            }

            if (newRealm.getName() == null)
            {
                throw new nIllegalArgumentException(
                        "Must supply a valid nRealm. Name is not set");
            }

            // A realm without a public key is first contacted directly, on the caller's session or
            // on a temporary one, to fetch its key and real name before the add is sent.
            if (newRealm.myRealm.getPublicKey() == null)
            {
                nSession altSession = null;
                bool needsClosing = true;
                if (session != null)
                {
                    altSession = session;
                    needsClosing = false;
                }
                else
                {
                    altSession = nSessionFactory.create(new nSessionAttributes(newRealm.getProtocols()));
                    try
                    {
                        altSession.init();
                    }
                    catch (nSessionAlreadyInitialisedException e)
                    {
                        fLogger.log.report(fLogger.sFatal, e);
                    }
                }

                nRealm altRealm = altSession.getRealm(altSession.getServerRealmName(), true);

                byte[] publicKey = altRealm.myRealm.getPublicKey();

                // When update is set, this server is also added to the remote realm (with
                // NAT-adjusted addresses) so the link goes both ways; update false on that inner
                // call stops it from recursing back.
                if (update)
                {
                    String realmName;
                    try
                    {
                        // If this session is not connected the temporary session is closed before
                        // the exception is passed on, so it does not leak.
                        realmName = getServerRealmName();
                    }
                    catch (nSessionNotConnectedException)
                    {
                        if (needsClosing)
                        {
                            altSession.close();
                        }
                        throw;
                    }
                    nRealm rRealm = getRealm(realmName);
                 // check that the server is accessible remotely by this client
                    String[] myRealm = checkForNAT(myDriver.getConnectionDetails(), rRealm.getProtocols());
                    nRealm newNAT = new nRealm(rRealm.getName(), myRealm);
                    newNAT.myRealm.setPublicKey(rRealm.myRealm.getPublicKey());
                    try
                    {
                        // The cluster names are swapped on the reverse call, because the remote
                        // side's local name is this side's remote name.
                        altSession.addRealm(newNAT, this, false, rClName, clName);
                    }
                    catch (nRealmAlreadyBoundException)
                    {
                        // dont care
                    }
                }
                // Only a session created here is closed; a session passed in by the caller stays
                // open.
                if (needsClosing)
                {
                    altSession.close();
                }

                newRealm.myRealm.setPublicKey(publicKey);
                newRealm.setName(altRealm.getName());
            }

            nAddRealm evt = new nAddRealm(newRealm.myRealm);
            evt.setSourceRealm(clName);
            nEvent res = writeEvent(evt);

            if (res is nAddRealm)
            {
                // Yeah its all fine!!
                return;
            }
            else if (res is nSecurity)
            {
                nSecurity exc = (nSecurity)res;
                throw new nSecurityException(exc.getMessage());
            }
            else if (res is nExceptionEvent)
            {
                nExceptionEvent exc = (nExceptionEvent)res;
                nBaseClientException e = nExceptionFactory.getException(
                        exc.getExceptionId(), exc.getMessage());
                // Only these three exception kinds are rethrown; any other server exception falls
                // through to nUnexpectedResponseException.
                if (e is nRealmAlreadyBoundException)
                {
                    throw (nRealmAlreadyBoundException)e;
                }
                else if ((e is nRealmUnreachableException))
                {
                    throw (nRealmUnreachableException)e;
                }
                else if ((e is nNameSpaceConflictException))
                {
                    throw (nNameSpaceConflictException)e;
                }
            }
            else if (res is nRedirection)
            {
                fLogger.log
                        .report(fLogger.sInformative, "Being redirected");
                nRedirection red = (nRedirection)res;

                // On redirection the add is repeated on a session to the realm the server named,
                // with the mount point taken from the redirect.
                nSession clone = handleRedirect(red.getRealm());
                newRealm.setMountPoint(red.getNormalizedName());
                // we have to do this on the new realm as the local server
                // may be doing the calling and this session
                // would then have a name clash.
                clone.addRealm(newRealm);
                return;
            }
            throw new nUnexpectedResponseException("addRealm");
        }

        /// <summary>
        /// Remove any item bound to the nirvana namespace under the specified
        /// realm.
        /// @ if the realm was not yet added
        /// @see nInvalidRealmException if the realm was malformed.
        /// @see close(boolean)
        /// @see addRealm(fNirvanaRealm)
        /// @see addRealm(fNirvanaRealm, fNirvanaSession)
        /// </summary>
        /// <param name="aRealm"></param>
        public void deleteRealm(nRealm aRealm)
        {
            if (aRealm == null)
            {
                throw new nIllegalArgumentException(
                        "Must supply a valid non null nRealm");
            }
            deleteRealm(aRealm.getName(), true);
        }

        private void deleteRealm(String aRealm, bool update)
        {
            if (aRealm == null)
            {
                throw new nIllegalArgumentException(
                        "Must supply a valid non null nRealm");
            }
            // With update set, the remote realm is first asked to drop this server too; any
            // failure there is ignored and the local delete still goes ahead. The reverse call
            // passes false so it is not sent back again.
            if (update)
            {
                // since this method is also used on the client side
                // to keep the hierarchy in sync after re-connection
                // we would not want the update to propogate one way
                // or another
                try
                {
                    nRealm rRealm = getRealm(aRealm, true);
                    nSession altSession = nSessionFactory.create(new nSessionAttributes(rRealm.getProtocols()));
                    try
                    {
                        altSession.init();
                    }
                    catch (nSessionAlreadyInitialisedException e)
                    {
                        fLogger.log.report(fLogger.sFatal, e);
                    }

                    altSession.deleteRealm(getServerRealmName(), false);
                    altSession.close();
                }
                catch (Exception)
                {
                    // doesnt matter - we just changed what we wanted to.
                }
            }
            nEvent evt = new nDelRealm(aRealm);

            nEvent res = writeEvent(evt);

            if (res is nDelRealm)
            {
                // Yeah its all fine!!
                return;
            }
            else if (res is nSecurity)
            {
                nSecurity exc = (nSecurity)res;
                throw new nSecurityException(exc.getMessage());
            }
            else if (res is nExceptionEvent)
            {
                nExceptionEvent exc = (nExceptionEvent)res;
                nBaseClientException e = nExceptionFactory.getException(
                        exc.getExceptionId(), exc.getMessage());
                // Exception kinds other than these two fall through to
                // nUnexpectedResponseException.
                if (e is nRealmNotFoundException)
                {
                    throw (nRealmNotFoundException)e;
                }
                else if ((e is nRealmInUseException))
                {
                    throw (nRealmInUseException)e;
                }
            }

            throw new nUnexpectedResponseException("deleteRealm");
        }

        /// <summary>
        /// Get the servers default realm name A convenience method as the same
        /// information could be obtained via lookup with the server's default
        /// name;
        /// </summary>
        /// <returns>Server sdefault realm name</returns>
        public String getServerRealmName()
        {
            if (isConnected())
            {
                return myRealmName;
            }
            throw new nSessionNotConnectedException(
                    "The session is not currently connected");
        }

        /// <summary>
        /// Get the servers time as of the time of invocation. Nirvana supports
        /// distributed matching of messages. This call will enable the RTT to be
        /// calculated to the time precision of the server. This value will of
        /// course be the time the server received the request
        ///
        /// This is used by the sample publishers for calculating the RTT time so
        /// save making a new class up
        /// </summary>
        /// <returns>The server's system time</returns>
        public long getServerTime()
        {
            nClientHeartBeat evt = new nClientHeartBeat();

            nEvent res = writeEvent(evt);

            if (res is nClientHeartBeat)
            {
                // Yeah its all fine!!
                return ((nClientHeartBeat)res).getServerTime();
            }

            // Zero is returned for any reply other than a heartbeat, so callers cannot tell it
            // from a real server time of zero.
            return 0;
        }

        /// <summary>
        /// Returns true is this server is a member of a real time Cluster
        /// configuration.
        ///
        /// A real time Cluster forms when multiple Nirvana Servers all exchange
        /// information on each others status. These servers are all formally bound
        /// together by the same cluster-id which is configured via the nirvana.cmd
        /// properties.
        ///
        /// If &amp;apos;true&amp;apos; then this nirvana server is a member of that cluster
        /// otherwise &amp;apos;false&amp;apos;
        /// </summary>
        /// <returns>True if this server is a member in a cluster</returns>
        public bool isMemberOfCluster()
        {
            return _isMemberOfCluster;
        }

        /// <summary>
        /// Lookup an nirvana realm public distributed object.
        ///
        /// The call does not require Administrative privledges and can be used to
        /// identify the administrator of a realm. The allowed names for realms is
        /// /, &lt;name>, /&lt;name&gt; the former being treated as a maintenance realm on the
        /// connection server - the servers basic structure cannot be redefined and
        /// hence is in read only mode.
        ///
        /// Any other string will trigger a two phase commit across to the system
        /// administrator realm if the connection details are known and a local
        /// redirection specified or the name can be resolved via existing realm
        /// chains. This returns the realm object from the primary nirvana server.
        ///
        /// If a specific cluster configuration has been specified and is known
        /// locally then this will used during redirection to identify the required
        /// connection details.
        ///
        /// Using a cluster configuration instead of a direct redirection may
        /// prevent circular redirections forming if used within the same
        /// transaction.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>A nirvana realm (DO) Distributed Object) </returns>
        public nRealm getRealm(String name)
        {
            return getRealm(name, false);
        }

        protected nRealm getRealm(String name, bool isAdmin)
        {
            if (name == null)
            {
                throw new nIllegalArgumentException(
                        "Invalid realm name supplied. null");
            }
            // Names of only whitespace are rejected along with empty ones.
            if (name.Length == 0 || name.Trim().Length == 0)
            {
                throw new nIllegalArgumentException(
                        "Invalid realm name supplied. empty string");
            }
            nRealm ret = null;
            // check cache before we go for it on the server
            ret = getRealmFromCache(name);

            // A cached realm is returned without checking isAdmin, so an admin lookup of a name
            // already cached never reaches the server.
            if (ret != null)
            {
                return ret;
            }

            nGetRealm evt = new nGetRealm(name);
            evt.setIsAdmin(isAdmin);

            nEvent res = writeEvent(evt);

            if (res is nGetRealm)
            {
                nGetRealm reply = (nGetRealm)res;
                // Add is keyed by the name the server returns; if that name is already in the
                // list, Add may throw after a successful lookup.
                realmsList.Add(reply.getName(), reply.getRealm());
                return new nRealm(reply.getRealm());
            }
            else if (res is nSecurity)
            {
                nSecurity exc = (nSecurity)res;
                throw new nSecurityException(exc.getMessage());
            }
            else if (res is nExceptionEvent)
            {
                nExceptionEvent exc = (nExceptionEvent)res;
                nBaseClientException e = nExceptionFactory.getException(
                        exc.getExceptionId(), exc.getMessage());
                if (e is nRealmNotFoundException)
                {
                    throw (nRealmNotFoundException)e;
                }
            }

            throw new nUnexpectedResponseException("getRealm");
        }

        /// <summary>
        /// Get all realms this one is a member of.
        /// Administration priviledge is required
        /// @ nSecurity violation if not an admin user
        /// @throws nException generic exception - internal server/
        ///  communication problem
        /// </summary>
        /// <returns>An array of realms we are a member of</returns>
        public nRealm[] getRealms()
        {
            nEvent evt = new nGetRealm(true);

            nEvent res = writeEvent(evt);

            if (res is nGetRealm)
            {
                nGetRealm reply = (nGetRealm)res;
                nbase.nRealm[] realms = reply.getRealms();
                if (realms != null)
                {
                    nRealm[] ret = new nRealm[realms.Length];
                    for (int i = 0; i < realms.Length; i++)
                    {
                        ret[i] = new nRealm(realms[i]);
                    }
                    return ret;
                }
                // Null here means the server sent no realm list, which differs from an empty
                // array.
                return null;
            }
            else if (res is nSecurity)
            {
                nSecurity exc = (nSecurity)res;
                throw new nSecurityException(exc.getMessage());
            }

            throw new nUnexpectedResponseException("getRealms");
        }

        /// <summary>
        /// Get an array of all the nirvana channels bound to the default realm
        /// as identified during connection.
        ///
        /// @throws nUnexpectedResponseException Internal error if the servers
        /// re sponse was not expected
        /// @throws nIllegalStateException if the session is paused or not connected
        /// @throws nSecurityException if the session does not have admin
        /// permissions
        /// </summary>
        /// <returns>An array of channel attributes representing all channels</returns>
        public nChannelAttributes[] getChannels()
        {
            // A null folder asks for the channels of the default realm found during connection.
            return getChannels(null);
        }

        /// <summary>
        /// Get an array of all the nirvana channels bound to the specified
        /// realms.
        ///
        /// @throws nUnexpectedResponseException Internal error if the servers
        /// response was not expected
        /// @throws nIllegalStateException if the session is paused or not connected
        /// @throws nSecurityException if the session does not have admin
        /// permissions
        /// </summary>
        /// <param name="folder"></param>
        ///            The remote realm to query
        /// <returns>An array of channel attributes representing all channels in the
        ///         folder</returns>
        public nChannelAttributes[] getChannels(String folder)
        {
            nEvent evt = new nGetChannelList(folder);

            nEvent res = writeEvent(evt);

            if (res is nGetChannelList)
            {
                nGetChannelList reply = (nGetChannelList)res;
                // An entry whose conversion throws is left null in the returned array, so callers
                // can get null elements.
                nChannelAttributes[] ret = new nChannelAttributes[reply.getChannelList().Count];

                for (int x = 0; x < reply.getChannelList().Count; x++)
                {
                    nbase.nChannelAttributes attrib = reply.getChannelList().ElementAt(x);
                    try
                    {
                        ret[x] = new nChannelAttributes(attrib.getName(), attrib.getMaxEvents(), attrib.getTTL(), attrib.getType());
                        ret[x].setChannelMode(attrib.getChannelMode());
                        ret[x].setPublishKeys(attrib.getPublishKeys());
                    }
                    catch (Exception)
                    {
                        // configuration mismatch - hmmm
                    }
                }

                return ret;
            }
            else if (res is nSecurity)
            {
                nSecurity exc = (nSecurity)res;
                throw new nSecurityException(exc.getMessage());
            }

            throw new nUnexpectedResponseException("getChannels");
        }
    }
}
