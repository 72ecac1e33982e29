/*
 * Manages a session's link to the realm: it builds a driver factory from the configured connection
 * list, makes the first connection with retries, runs a background read loop, and matches replies
 * to the requests that wait for them. init() connects, starts a RunLoop thread that reads events
 * and hands each to processEvent, then sends a synchronous handshake through writeEvent.
 * writeEvent registers waiting or callback requests in myEventVector by request id; on the read
 * loop, handleSynchronousEvents stores the reply, runs any callback and pulses the blocked writer.
 * When a loop ends with the connection cleared, its finally block may call doReconnect, depending
 * on the handshake flags; connect() then builds a new connection and loop, re-handshakes and
 * resubscribes channels by priority. nDataGroupPumpImpl hands data-stream messages to the stream
 * listener, holding them through per-group transition managers until they are in sync.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Threading;
using System.Collections.Generic;
using com.lanritro.foundation.io;
using com.lanritro.foundation.drivers;
using com.lanritro.foundation.collections;
using com.lanritro.foundation.fbase;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;
using com.lanritro.nirvana.client;

namespace com.lanritro.nirvana.client
{
    public partial class nSession : IComparable
    {

        #region Members
        private static System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
        /// <summary>
        /// Static, so every session in the process shares it. It starts at 1 MiB (1,048,576 bytes)
        /// and is overwritten by each synchronous handshake reply. establishConnection passes the
        /// current value to each new connection, so one session's reply sets the size that later
        /// connections of other sessions are created with.
        /// </summary>
        private static int sMyMaxBufferSize = 1024 * 1024;
        /// <summary>
        /// Process-wide counter used only to number read-loop thread names; the third loop created
        /// in the process is named "nSession RunLoop 3".
        /// </summary>
        private static int sMyCount = 0;
       #endregion
        #region Methods
        
        #region Connection Methods
        #region Internal Connection Methods

        /// <summary>
        /// Reconnect path. It takes a channel from a connected multiplex manager or opens a new
        /// connection, starts a fresh read loop, sends an asynchronous handshake and re-registers
        /// channels. If any of the post-connect steps throws, the new connection is closed and
        /// cleared and the new loop is told to stop; the exception does not reach the caller.
        /// </summary>
        private bool connect()
        {
            myLastReconnectTime = fTimer.getTicks();
            bool isMultiplexing = false;
            // With a manager that is present and connected, setupMultiplexChannel is used instead
            // of establishConnection, and isMultiplexing stays false, so the driver re-attach step
            // after the handshake is skipped on this path.
            if ((myMultiplexManager != null) && (myMultiplexManager.isConnected()))
            {
                setupMultiplexChannel();
            }
            else
            {
                connection = establishConnection();
                // A manager that exists but is not connected gets a fresh connection here;
                // isMultiplexing is then true, so after the handshake the manager is handed the
                // new driver and the connection is switched over to it.
                isMultiplexing = !(myMultiplexManager == null);
               
            }
            isDisconnected = false;
            // The new loop is running before anything is written, because replies are only read
            // and matched on the read loop.
            createNewRunLoop();
            System.Threading.Thread.Sleep(100);
            try
            {
                // With sync false, requestHandshake skips its whole reply-handling block, so the
                // session id, buffer size and RNAME list are not refreshed on this path.
                requestHandshake( false);
                reconnectToServer();
                if (isMultiplexing)
                {
                    System.Threading.Thread.Sleep(100);
                    // The manager takes the freshly created driver, the connection is then
                    // initialised against the manager, and myDriver is re-read because the
                    // connection's driver can change in that step.
                    myMultiplexManager.reconnectDriver(connection.getDriver());
                    connection.initialiseMultipexedDriver(myMultiplexManager);
                    myDriver = connection.getDriver();
                }
            }
            catch (Exception ex)
            {
                // Clearing cont matters: the RunLoop's finally block only reconnects while cont is
                // true, so the failed loop exits without starting yet another doReconnect.
                try
                {
                    if (connection != null)
                    {
                        connection.close();
                        connection = null;
                    }
                    if (myRunLoop != null)
                    {
                        myRunLoop.cont = false;
                    }
                }
                catch (Exception e)
                {

                }
            }
            return true;
        }




        /// <summary>
        /// Connects the session: builds the driver factory from the attributes, makes the first
        /// connection (with retries), starts the read loop and completes the handshake.
        /// </summary>
        public void init()
        {
            // isInitialised is set only at the very end, so an init that throws leaves the session
            // uninitialised and init can be called again.
            if (isInitialised)
            {
                throw new nSessionAlreadyInitialisedException();
            }
            createFactory(myAttributes);
            // On return a connection exists; when none could be made, nRealmUnreachableException
            // propagates from here.
            establishFirstConnection();
            // A first connection made by doReconnect has already sent its handshake.
            if (!handshakeSent)
            {
                // The loop must be running before the synchronous handshake, because writeEvent
                // blocks the calling thread until the read loop matches the reply and pulses it.
                createNewRunLoop();
                try
                {
                    // Waits up to the event-wait timeout for the reply, then checks the server's
                    // client-version acceptance and stores the session id, realm name, buffer size
                    // and stream id it carries.
                    requestHandshake(true);
                }
                catch (Exception)
                {
                    // A master redirect has already stopped the loop and dropped it.
                    if (myRunLoop != null)
                    {
                        // Stopping the loop before dropping the connection keeps the loop's
                        // finally block from treating the cleared connection as a reason to
                        // reconnect; the original exception is then rethrown.
                        myRunLoop.cont = false;
                    }
                    if (connection != null)
                    {
                        connection.close();
                        connection = null;
                    }
                    throw;
                }
            }
            isInitialised = true;
        }

        /// <summary>
        /// Connects as init() does, keeping the cluster flag for the handshake and the listener
        /// for this session's data stream (with the pump that hands it its messages), and returns
        /// that data stream.
        /// </summary>
        public nDataStream init(bool disconnectIfClusterFails, nDataStreamListener listener)
        {
            if (isInitialised)
            {
                throw new nSessionAlreadyInitialisedException();
            }
            // Both values must be in place before init(), because requestHandshake reads them when
            // it builds the handshake.
            disconnectifClusterFails = disconnectIfClusterFails;
            myStreamListener = listener;
            // A pump is made only with a listener, and requestHandshake asks for a data stream
            // only when myStreamListener is set, so deliverMessage can call the listener without a
            // null check.
            if (listener != null)
            {
                myDataGroupPump = new nDataGroupEventPump(new nDataGroupPumpImpl(this));
            }
            init();
            // myStreamId comes from the handshake reply that init() has just processed.
            return new nDataStream(myStreamId, myDriver.getSubject().ToString());
        }

        public bool isConnected()
        {
            // A local copy is read once, because the read loop can set connection to null between
            // the null check and the isAlive call.
            fConnection con = connection;
            return con != null && con.isAlive();
        }

        private void createFactory(nSessionAttributes attr)
        {
            // The new factory replaces myFactory only after every configured connection has been
            // added.
            fDriverFactory factory = new fDriverFactory(myCreds);
            for (int i = 0; i < attr.getNumberOfConnections(); i++)
            {
                factory.addConnection(attr.getConnection(i));
            }
            myFactory = factory;
        }

        private void createNewRunLoop()
        {
            // Each loop gets its own RunLoop with its own cont flag, so stopping an old loop does
            // not affect its replacement.
            myRunLoop = new RunLoop(this);
            myReadThread = new Thread(myRunLoop.run);
            myReadThread.IsBackground = true;
            // Interlocked keeps names unique when loops are created on different threads at once.
            myReadThread.Name = "nSession RunLoop " + Interlocked.Increment(ref sMyCount);
            myReadThread.Start();
        }

        /// <summary>
        /// The realm sent the session elsewhere: the given RNAME list replaces the connection list
        /// and the connection is dropped, so the read loop reconnects to the new list.
        /// </summary>
        private void handleServerRedirection(string rname)
        {
            nSessionAttributes attr = new nSessionAttributes(rname);
            createFactory(attr);
            // The attributes are refreshed from the new factory so that later reads of
            // myAttributes, such as the RNAME logging on a failed first connect, see the
            // redirected list.
            myAttributes.setConnectionDetails(myFactory.getConnectionList());
            if (connection != null)
            {
                connection.close();
            }
        }

        public void addConnectionQueueListener(nConnectionQueueListener listener)
        {
            // Replaces any earlier listener. The conQueueListener constructor registers itself on
            // the current connection, so this needs a non-null connection.
            myConnectionQueueListener = new conQueueListener(this, listener);
        }

        internal nEvent writeEvent(nEvent evt)
        {
            // The default timeout is read on every call, so a value changed by handleTimeOutUpdate
            // applies to the next request.
            return writeEvent(evt, nbase.nConstants.getEVENTWAIT());
        }

        /// <summary>
        /// Sends an event. A synchronous request waits up to timeout ms for the reply with its
        /// request id and returns it; a request with a callback but no waiter is registered for
        /// the reply and returns null, as does any other event.
        /// </summary>
        internal nEvent writeEvent(nEvent evt, long timeout)
        {
            // While paused, only cancel requests and the close commands of queue pops and channel
            // iterators go through; see isEventAllowedOnSessionPause.
            if (MYisPaused && !isEventAllowedOnSessionPause(evt))
            {
                throw new nSessionPausedException();
            }
            // Read once so a concurrent reconnect clearing the field can't change the connection
            // between the check and the write.
            fConnection con = connection;
            if (con == null)
            {
                throw new nSessionNotConnectedException();
            }
            nSynchronous request = evt as nSynchronous;
            bool wait = request != null && evt.isSynchronous();
            // Three cases. A non-synchronous event, or a synchronous one that neither waits nor
            // has a callback, is written and null is returned. A callback-only request is
            // registered first, so the read loop can find it and run the callback. A waiting
            // request is registered and the writer blocks below.
            if (request == null || (!wait && evt.getCallback() == null))
            {
                con.write(evt);
                return null;
            }
            nRequestResponseContainer container = new nRequestResponseContainer(request);
            // Registering before the write means even an immediate reply finds its container.
            lock (myEventVector)
            {
                myEventVector.Add(request.getRequestId(), container);
            }
            if (!wait)
            {
                con.write(evt);
                return null;
            }
            lock (request)
            {
                con.write(evt);
                // The reply is matched on the read loop, which pulses the request under this lock,
                // so it cannot be missed between the write and the wait.
                if (container.getResponse() == null && !container.clearIt)
                {
                    // The timeout is clamped for Monitor.Wait's int parameter; 60000 passes
                    // unchanged, while a value above 2,147,483,647 becomes that maximum. No wait
                    // happens when the reply or a clear arrived before the lock was taken.
                    Monitor.Wait(request, (int)Math.Min(timeout, int.MaxValue));
                }
            }
            // The entry is removed whether a reply came or not; a reply arriving after this finds
            // no container and goes to asynchronous handling.
            lock (myEventVector)
            {
                myEventVector.Remove(request.getRequestId());
            }
            // clearIt is set through the container's Clear(); it is tested before the response, so
            // a cleared request reports not-connected even if a reply was stored.
            if (container.clearIt)
            {
                throw new nSessionNotConnectedException();
            }
            if (container.getResponse() == null)
            {
                throw new nRequestTimedOutException("No reply to " + evt.GetType().Name + " within " + timeout + " ms");
            }
            return container.getResponse();
        }

        protected internal nClientChannelList findChannel(long id)
        {
            lock (channelList)
            {
                return channelList.find(id);
            }
        }

        /// <summary>
        /// Synchronized locks this session object, the same monitor reconnectToServer holds, not
        /// channelList.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected internal void addToChannelList(nClientChannelList client)
        {
            channelList.Add(client.getAttributes().getUniqueId(), client);
        }

        #region DoSynchronous
        /// <summary>
        /// Returns true when a pending request claimed the reply; false makes processEvent hand the
        /// event to asynchronous handling instead.
        /// </summary>
        private bool handleSynchronousEvents(nSynchronous evt)
        {
            // grab the requestResponseContainer associated to the response event
            nRequestResponseContainer req = null;
            lock (myEventVector)
            {
                req = myEventVector.find(evt.getRequestId());
            }

            // Before the handshake reply has set handshakeRecd, a reply whose request id has no
            // match falls back to the first pending request with the handshake's own id, so the
            // handshake waiter is still released.
            if (req == null && !handshakeRecd)
            {
                foreach (nRequestResponseContainer t in myEventVector.Values)
                {
                    if (t.getRequest().getId() == nEventFactory.SERVER_HANDSHAKE)
                    {
                        // find is given t.getId(), the request id the container captured when it
                        // was created.
                        req = myEventVector.find(t.getId());
                        break;
                    }
                }
            }

            if (req != null)
            {
                // get the request event from the container. this is the req object
                // that the call to doSyncrhonous was given
                lock (req)
                {
                    nEvent request = req.getRequest();
                    // A subscribe reply starts the matching channel's subscribers and drops the
                    // pending entry. If the channel id is unknown, false is returned before any
                    // response is stored, so the event goes on to asynchronous handling.
                    if (evt is nUserSubscribe)
                    {
                        nUserSubscribe sub = (nUserSubscribe)evt;
                        nClientChannelList c = channelList.find(sub.getChannelAttributesId());
                        if (c != null)
                        {
                            c.startSubscribers();
                            lock (myEventVector)
                            {
                                myEventVector.Remove(evt.getRequestId());
                            }
                        }
                        else
                            return false;
                    }
                    else if (evt is nManageNamedSub)
                    {
                        nManageNamedSub manageNamedSub = (nManageNamedSub)evt;
                        // Only a Start command needs the channel; other named-subscription
                        // commands go straight to storing the response.
                        if (manageNamedSub.getCommand() == nManageNamedSub.Command.Start)
                        {
                            nClientChannelList c = channelList.find(manageNamedSub.getChannelAttributesId());
                            if (c != null)
                            {
                                c.startSubscribers();
                            }
                            else
                                return false;
                        }
                    }

                    
                    // The response is stored before the pulse below, so the writer's getResponse
                    // sees it as soon as it wakes.
                    req.setResponse(evt);

                    
                    nRequestCallback callBack = request.getCallback();
                    if (callBack != null)
                    {
                        lock (myEventVector)
                        {
                            // The entry is removed before the callback runs. The callback runs on
                            // the read-loop thread, so reading stops until it returns.
                            myEventVector.Remove(evt.getRequestId());
                        }
                        callBack.response(request, evt);
                    }

                    //This bit notifies the blocked thread to let it know a response has arrived
                    lock (request)
                    {
                        // This pulse pairs with writeEvent's Wait on the same request object; with
                        // no waiter it has no effect.
                        System.Threading.Monitor.Pulse(request);
                    }
                }
               
                return true;
            }
            else//Nothing is waiting on this guy, 
            {
                return false;
            }
        }

        #endregion

        #region Handle TimeOutUpdate

        /// <summary>
        /// Applies server-sent timings and queue limits through static setters, so the values
        /// affect every session in the process, not only this one.
        /// </summary>
        private void handleTimeOutUpdate(nTimeOutUpdate update)
        {
            //Handle event wait
            nConstants.setEVENTWAIT(update.getEventWait());

            //Handle txPub wait
            nbase.nConstants.setTXPUBWAIT(update.getTxPubWait());

            //Handle low water mark
            nConstants.setSubLowWater(update.getLowWater());

            //handle high water mark
            nConstants.setSubHighWater(update.getHighWater());

            //Handle keep alives
            fConnection.setKeepAlive(update.getKaWait());
            if (connection != null)
            {
                // The static keep-alive covers connections made later; the live connection is
                // updated as well.
                connection.setCurrentKeepAliveTime(update.getKaWait());
            }
            fConnectionSettings.setAccessWaitLimit(update.getAccessWaitLimit());
            fConnectionSettings.setPushWaitLimit(update.getPushWaitLimit());
            fConnectionSettings.setBlockLimit(update.getBlockLimit());
        }

        #endregion

        #region Connection Methods
        /// <summary>
        /// Any failure is rethrown as nRealmUnreachableException carrying only the message. On
        /// success myDriver is updated as a side effect before the connection is returned.
        /// </summary>
        internal fConnection establishConnection()
        {
            try
            {
                // Cleared before every attempt.
                followTheMasterRedirect = false;
                fConnection conx = fConnection.createConnection(myFactory, sMyFactory, sMyMaxBufferSize, true, nEventFactory.MainVersion);
                myDriver = conx.getDriver();
                return conx;
            }
            catch (Exception e)
            {
                throw new nRealmUnreachableException(e.Message);
            }
        }
        
        /// <summary>
        /// Establishes the initial connection - with retries
        /// </summary>
        private void establishFirstConnection()
        {
            try
            {
                gotFirstConnection = false;
                connection = establishConnection();
            }
            catch (nRealmUnreachableException qe)
            {
                // Each configured RNAME is logged by position so the failed targets are visible; a
                // detail that can't be read is logged on its own and does not stop the loop.
                fLogger.log.report(LogLevel.ERROR, "Failed to connect to Realm on first attempt");
                for (Int32 pos = 0; pos < myAttributes.getNumberOfConnections(); pos++)
                {
                    try
                    {
                        fLogger.log.report(LogLevel.ERROR, "RNAME[ " + pos + "] was " + myAttributes.getConnectionDetail(pos));
                    }
                    catch (Exception e)
                    {
                        fLogger.log.report(LogLevel.SEVERE, e);
                    }
                }
                
                // With a retry count of zero the first failure is final; any other count falls
                // through to doReconnect.
                if (initialConxnRetryCount == 0)
                {
                    throw;
                }
            }

            if (connection == null)
            {
                // doReconnect is expected to leave a live connection in the field, or none if the
                // retries ran out.
                doReconnect();
            }

            if (connection != null)
            {
                gotFirstConnection = true;
                return;
            }

            // Reached only when the retries ended without a connection.
            throw new nRealmUnreachableException(" Realm was still unreachable after retry count");

        }
        /// <summary>
        /// Under the session lock it works on a snapshot of the channels and reconnects those with
        /// subscribers or listeners from Priority 9 down to 0; with priorities 9, 5 and 0 the order
        /// is 9, then 5, then 0. A channel whose Priority metadata lies outside 0 to 9 is not
        /// reconnected here.
        /// </summary>
        protected internal virtual void reconnectToServer()
        {
            lock (this)
            {
                IList<nClientChannelList> l = new List<nClientChannelList>(channelList.Values);
                for (int priority = 9; priority >= 0; priority--)
                {
                    for (int x = 0; x < l.Count; x++)
                    {
                        nClientChannelList channelManager = l.ElementAt(x);

                        if (channelManager.hasSubscribers() || channelManager.hasListeners())
                        {
                            if (channelManager.getAttributes().getMetaData().getInt("Priority") == priority)
                                channelManager.reconnect();
                        }
                    }
                }

                if (myConnectionQueueListener != null)
                {
                    nConnectionQueueListener queueListener = ((conQueueListener)myConnectionQueueListener).myQueueListener;
                    if (queueListener != null)
                    {
                        try
                        {
                            // The field is cleared and rebuilt so the new conQueueListener
                            // registers itself on the connection that now exists.
                            myConnectionQueueListener = null;
                            this.addConnectionQueueListener(queueListener);
                        }
                        catch (Exception e)
                        {
                            fLogger.log.report(LogLevel.SEVERE, e);
                        }
                    }
                }
                try
                {
                    // Data groups go last, after channels and the queue listener; their failure is
                    // printed and does not undo the steps above.
                    this.reconnectDataGroups();
                }catch(Exception e)
                {
                    System.Console.WriteLine(e.StackTrace);
                }
                
            }
        }

        private void requestHandshake(bool sync)
        {
            // Carries the last session id the server assigned, taken from the previous synchronous
            // reply.
            nServerHandshake handshake = new nServerHandshake(myServerSessionId, 0, "", "", "");
            handshake.setSyncMode(sync);
            handshake.setDisconnectIfClusterFails(disconnectifClusterFails);
            handshake.setMulticastSupport(enableMulticast);
            handshake.setEnableDataStream(myStreamListener != null);
            handshake.setRequestPriorityConnection(myAttributes.RequestPriorityConnection);
            handshake.setRequestUnthrottledConnection(myAttributes.RequestUnthrottledConnection);
            handshake.setAdmin(isAdmin);
            if (myStreamId != null)
            {
                handshake.setDataStreamId(myStreamId);
            }
            handshake.setSendMasterRealm(_getMasterRealm);
            // In sync mode this blocks until the reply or the timeout; otherwise it returns null
            // at once.
            nEvent response = writeEvent(handshake);
            // Set only after the write returns; the read loop's finally block uses this flag to
            // choose between reconnecting and stopping.
            handshakeSent = true;
            if (sync)
            {
                if (response is nServerHandshake)
                {
                    nServerHandshake reply = (nServerHandshake)response;
                    // A rejected client version clears the factory and closes the connection
                    // before throwing.
                    if (!nRuntime.acceptClientVersion(reply.getBuildName(), isAdmin))
                    {
                        myFactory = null;
                        if (connection != null)
                        {
                            connection.close();
                            connection = null;
                        }
                        fLogger.log.report(LogLevel.WARNING, "Unsupported client version requested. Closing the connection before handshake ClientVersion : " + nRuntime.sReleaseDetails + " productVersion : " + reply.getBuildName());
                        throw new nRealmUnreachableException("Unsupported client version requested. Closing the connection before handshake");
                    }
                    myServerSessionId = reply.getSessionId();
                    myServerTransactionTTL = reply.getTransactionTTL();
                    myRealmName = reply.getRealmName();
                    // A reply below 10000 falls back to 1 MiB: 4096 becomes 1,048,576, while
                    // 2,000,000 is kept. The new size applies to the current connection and,
                    // through the static field, to later connections.
                    sMyMaxBufferSize = (int)reply.getMaxBufferSize();
                    if (sMyMaxBufferSize < 10000)
                    {
                        sMyMaxBufferSize = 1024 * 1024;
                    }
                    connection.setBufferSize(sMyMaxBufferSize);
                    myStreamId = reply.getDataStreamId();
                    _isMemberOfCluster = reply.isMemberOfCluster();
                    if (reply.sendMasterRealm())
                    {
                        currentMaster = reply.getMasterRealm();
                    }
                    string clientHost = reply.getClientHostName();
                    string clientUser = reply.getClientUser();
                    object[] serverIp = new object[] { clientHost, clientUser };
                    // The SERVERIP resource and the RNAME list are set only from the first
                    // successful reply, so later reconnects keep them.
                    if (!handshakeRecd)
                    {
                        myDriver.updateResource("SERVERIP", serverIp);
                        setRNameList(reply.getServerRNames());
                    }
                    handshakeRecd = true;
                    return;
                }
                if (response is nSecurity)
                {
                    throw new nSecurityException(((nSecurity)response).getMessage());
                }
                if (response is nExceptionEvent)
                {
                    // The flag passed tells the handlers whether the session is still
                    // initialising.
                    handleMasterRedirectException((nExceptionEvent)response, !isInitialised);
                    handleClusterNotReadyException((nExceptionEvent)response, !isInitialised);
                }
            }
        }

        /// <summary>
        /// Closing a queue pop or a channel iterator and cancelling requests release server-side
        /// state, so they are let through while paused.
        /// </summary>
        internal bool isEventAllowedOnSessionPause(nEvent myEvent)
        {
            if (myEvent is nCancelRequests)
            {
                return true;
            }
            if (myEvent is nPopQueue && ((nPopQueue)myEvent).getCommand() == nPopQueue.Command.Close)
            {
                return true;
            }
            if (myEvent is nChannelIterate && ((nChannelIterate)myEvent).getCommand() == nChannelIterate.Command.Close)
            {
                return true;
            }
            return false;
        }

        internal void setRNameList(string list)
        {
            if (list.Trim().Length > 0)
            {
                string[] rnames = list.Split(new char[] { ',' });
                string host = connection.getConnectionDetails().getHost();
                rnameList = "";
                for (int x = 0; x < rnames.Length; x++)
                {
                    string rname = rnames[x];
                    try
                    {
                        fConnectionDetails details = new fConnectionDetails(rname);
                        if (details.getHost().ToLower().Equals("0.0.0.0"))
                        {
                            details = new fConnectionDetails(details.getType(), host, details.getPort(), details.getFile());
                        }
                        rnameList = rnameList + details.ToString() + ",";
                    }
                    catch (Exception)
                    {
                    }
                }
                if (rnameList.Length > 0)
                {
                    rnameList = rnameList.Substring(0, rnameList.Length - 1);
                }
            }
        }

        /// <summary>
        /// Reuses a connected cached session for the realm name, drops a disconnected one, and
        /// otherwise creates and initialises a new session with the same credentials and redirect
        /// list. Any failure while creating or caching returns null.
        /// </summary>
        private nSession handleRedirect(nbase.nRealm nr)
        {
            nSession session = null;
            int index = redirSessions.IndexOfKey(nr.getName());
            if (index != -1)
            {
                session = redirSessions.Values[index];
                if (!session.isConnected())
                {
                    redirSessions.Remove(nr.getName());
                    session = null;
                }
                else
                {
                    return session;
                }
            }
            List<fConnectionDetails> connections = nr.getConnections();
            string[] rnames = new string[connections.Count];
            for (int x = 0; x < connections.Count; x++)
            {
                rnames[x] = connections[x].ToString();
            }
            try
            {
                if (myCreds != null)
                {
                    session = nSessionFactory.create(new nSessionAttributes(rnames), myCreds.getCredentials());
                }
                else
                {
                    session = nSessionFactory.create(new nSessionAttributes(rnames), (string)null);
                }
                session.redirList = redirList;
                session.init();
                redirSessions.Add(nr.getName(), session);
                return session;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal void processEvent(nEvent evt)
        {
            try
            {
                // Synchronous replies are first offered to a waiting request; unmatched ones fall
                // through to the asynchronous handlers.
                if (evt is nSynchronous && evt.isSynchronous())
                {
                    if (!handleSynchronousEvents((nSynchronous)evt))
                    {
                        handleAsynchronousEvents(evt);
                    }
                }
                else
                {
                    handleAsynchronousEvents(evt);
                }
            }
            catch (nIllegalStateException ise)
            {
                // nIllegalStateException propagates to the read loop, which lets it end the loop;
                // any other exception is logged so reading continues.
                throw ise;
            }
            catch (Exception e)
            {
                fLogger.log.report(LogLevel.WARNING, e);
            }
        }

        #endregion


        #endregion

        #region RunLoop
        /// <summary>
        /// Reads one event at a time on its own thread. cont is volatile so other threads can stop
        /// it; the loop also ends once canRun is cleared or the connection is null.
        /// </summary>
        internal class RunLoop
        {
            private nSession mySess;
            internal volatile bool cont = true;
            public RunLoop(nSession s)
            {
                mySess = s;
            }

            public void run()
            {
                            
                try
                {
                    if (fLogger.canLog(LogLevel.DIAGNOSTIC))
                    {
                        fLogger.log.report(LogLevel.DIAGNOSTIC, "RunLoop started: " + System.Threading.Thread.CurrentThread.Name + ", conn: " + (mySess.connection != null ? mySess.connection.getID() : "null"));
                    }
                    while ((mySess.connection != null) && (mySess.canRun))
                    {
                        try
                        {
                            // A loop stopped through cont returns; its finally block won't
                            // reconnect because that needs cont to be true.
                            if (!cont)
                            {
                                fLogger.log.report(LogLevel.WARNING, "Switching to multithreaded client");
                                return;
                            }
                            // While paused, nothing is read; the loop checks every 500 ms and
                            // leaves if the session stops running.
                            while (mySess.MYisPaused)
                            {
                                System.Threading.Thread.Sleep(500);
                                if (!mySess.canRun)
                                    return;
                            }

                            if (mySess.connection != null)
                            {
                                if (mySess.connection.isAlive())
                                {
                                    nEvent theEvent = null;
                                    lock (mySess.runLoopInitLock)//Burn uninitialised reads
                                    {
                                        // cont is checked again inside the lock, so a loop stopped
                                        // while waiting here doesn't take an event meant for its
                                        // replacement.
                                        if (cont)
                                            theEvent = (nEvent)mySess.connection.read();
                                    }
                                    if (theEvent != null)
                                        mySess.processEvent(theEvent);
                                }
                                else//Connection is dead
                                {
                                    // Thrown into the handler below, which closes and clears the
                                    // connection so the while ends and the finally block
                                    // reconnects.
                                    throw new Exception("nSession:Read thread detected connection is closed, taking corrective action");
                                }
                            }
                        }
                        catch (nIllegalStateException ise)
                        {
                            throw ise;
                        }
                        catch (Exception e)
                        {
                            // Only a loop that is still current closes the connection; a stopped
                            // loop leaves it to whoever stopped it.
                            if (cont)
                            {
                                fLogger.log.report(LogLevel.WARNING, "Session: Session closing due to following Exception :" + e.Message);
                                fLogger.log.report(LogLevel.DEBUG, e);
                                if (mySess.connection != null)
                                {
                                    mySess.connection.close();
                                    mySess.connection = null;

                                }
                            }
                        }
                    }
                }
                catch (nIllegalStateException is2)
                {
                    throw is2;
                }
                catch (Exception y)
                {
                    fLogger.log.report(LogLevel.WARNING, "nSession.RunLoop: Unhandled exception");
                    fLogger.log.report(LogLevel.EXCEPTION, y);
                }
                finally
                {
                    // Reconnection is considered only when the session still runs, this loop is
                    // current, no close is underway and the connection was dropped.
                    if ((this.mySess.canRun) && (cont) && (!mySess.isClosing) && (mySess.connection == null))
                    {
                        if (!nbase.nConstants.doReconnectAfterACLRevoked())
                        {

                            // A handshake that was sent but never answered is treated as a failed
                            // authorisation: canRun is cleared and nothing reconnects. Every other
                            // combination of the flags reconnects, and so does every case when
                            // doReconnectAfterACLRevoked is true.
                            if (mySess.handshakeSent && mySess.handshakeRecd)
                            {
                                mySess.doReconnect();
                            }
                            else if (mySess.handshakeSent && !mySess.handshakeRecd)
                            {
                                fLogger.log.report(LogLevel.SEVERE, "User not authorised on Realm Server, stopping runloop");
                                mySess.canRun = false;

                            }
                            else if (!mySess.handshakeSent && !mySess.handshakeRecd)
                            {
                                mySess.doReconnect();
                            }
                            else
                            {
                                mySess.doReconnect();
                            }
                        }
                        else
                        {
                            mySess.doReconnect();
                        }
                    }

                    if (fLogger.canLog(LogLevel.DIAGNOSTIC))
                    {
                        fLogger.log.report(LogLevel.DIAGNOSTIC, "RunLoop end: " + System.Threading.Thread.CurrentThread.Name + ", conn: " + (mySess.connection != null ? mySess.connection.getID() : "null"));
                    }
                    fLogger.log.report(LogLevel.WARNING, "Exiting read thread hs(" + mySess.handshakeSent + ") hr(" + mySess.handshakeRecd + ") dr(" + nbase.nConstants.doReconnectAfterACLRevoked() + ")");
                }
            }
        }
        #endregion


        /// <summary>
        /// Adapter that passes connection queue notifications to the user's listener and registers
        /// itself on the session's current connection when built.
        /// </summary>
        internal class conQueueListener : fConnectionQueueListener
        {

            #region Members
            internal nConnectionQueueListener myQueueListener;
            private nSession mySess;

            #endregion

            #region Constructor
            public conQueueListener(nSession s, nConnectionQueueListener qlistener)
            {
                myQueueListener = qlistener;
                mySess = s;
                mySess.connection.addConnectionQueueListener(this);
            }
            /// <summary>
            /// The flags choose which notifications the connection reports.
            /// </summary>
            public conQueueListener(nSession s, nConnectionQueueListener qlistener, bool hwm, bool lwm, bool access, bool push, bool block)
            {
                myQueueListener = qlistener;
                mySess = s;
                mySess.connection.addConnectionQueueListener(this, hwm, lwm, access, push, block);
            }
            #endregion

            #region Implented fConnectionQueueListener Methods
            /// <summary>
            /// Each callback forwards unchanged; reconnectToServer reads myQueueListener to rebuild
            /// this adapter on a new connection.
            /// </summary>
            public void reachedLWM(long lwm, int queueSize)
            {
                myQueueListener.reachedLWM(lwm, queueSize);
            }

            public void reachedHWM(long hwm, int queueSize)
            {
                myQueueListener.reachedHWM(hwm, queueSize);
            }

            public void reachedAccessWaitLimit(long waitTime, int queueSize, long eventsTx, long eventsRx)
            {
                myQueueListener.reachedAccessWaitLimit(waitTime, queueSize, eventsTx, eventsRx);
            }

            public void reachedPushWaitLimit(long waitTime, int queueSize, long eventsTx, long eventsRx)
            {
                myQueueListener.reachedPushWaitLimit(waitTime, queueSize, eventsTx, eventsRx);
            }

            public void reachedQueueBlockLimit(long waitTime, int queueSize, long eventsTx, long eventsRx)
            {
                myQueueListener.reachedQueueBlockLimit(waitTime, queueSize, eventsTx, eventsRx);
            }

            public void queueUnBlocked(long waitTime, int queueSize, long eventsTx, long eventsRx)
            {
                myQueueListener.queueUnBlocked(waitTime, queueSize, eventsTx, eventsRx);
            }

            #endregion
        }

        protected internal nConsumeEvent nPublishedTonConsumeEvent(nPublished p_event)
        {
            return nConsumeEventConverter.nPublishedTonConsumeEvent(p_event);
        }

        protected internal nChannelImpl createChannelImpl(nbase.nChannelAttributes ca, nSession session)
        {
            return new nChannelImpl(ca, session);
        }

    

        /// <summary>
        /// Pairs a request with its reply for writeEvent and handleSynchronousEvents. The request
        /// id and the creating thread are captured when it is built.
        /// </summary>
        internal class nRequestResponseContainer
        {
            private Int32 myId;
            private nSynchronous myReq;
            private nEvent myRes;
            internal Thread myThread;
            /// <summary>
            /// Set through Clear(); writeEvent checks it before the response and reports
            /// not-connected when it is set.
            /// </summary>
            internal bool clearIt;


            public nRequestResponseContainer(nSynchronous evt)
            {
                myReq = evt;
                myId = myReq.getRequestId();
                myThread = Thread.CurrentThread;
            }


            public void Clear()
            {
                clearIt = true;
            }

            public nSynchronous getRequest()
            {
                return myReq;
            }
            public void setRequest(nSynchronous usr)
            {
                myReq = usr;
            }
            public void setResponse(nEvent evt)
            {
                myRes = evt;
            }
            public nEvent getResponse()
            {
                return myRes;
            }
            public Int32 getId()
            {
                return myId;
            }
        }

        /// <summary>
        /// With a null target, messages are dropped.
        /// </summary>
        internal class LogListener : fLoggerListener
        {
            private nLogListener listener;
            public LogListener(nLogListener l)
            {
                listener = l;
            }

            public void report(string msg)
            {
                if (listener != null)
                    listener.Message(msg);
            }
        }

        /// <summary>
        /// Callback for a find-and-subscribe request. channels and attribs are parallel by index,
        /// and the caller must set attribs to at least the length of the reply's attribute array.
        /// </summary>
        internal class FindAndSubscribeCallback : nRequestCallback{

            #region Members
            internal nChannel[] channels;
            internal nSubscriptionAttributes[] attribs;
            internal nSession mySession;
            internal fSortedList<long, nClientChannelList> myChannelList;
            internal System.Threading.Timer timer;
            #endregion

            #region Methods

            public FindAndSubscribeCallback(nSession s, fSortedList<long, nClientChannelList> list)
            {
                mySession = s;
                myChannelList = list;
            }

            public virtual void response(nEvent request, nEvent response)
            {
                if (response is nFindAndSubscribe)
                {
                    nFindAndSubscribe ans = (nFindAndSubscribe)response;

                    nbase.nChannelAttributes[] res = ans.getAttributes();
                    nBaseClientException[] exceptions = ans.getExceptions();

                    // For a reply of [A, null, B], channels 0 and 2 are built and attribs[1] gets
                    // exceptions[1].
                    channels = new nChannel[res.Length];

                    for (int x = 0; x < res.Length; x++)
                    {
                        if (res[x] != null)
                        {
                            nbase.nChannelAttributes ca = res[x];

                            if (ca != null)
                            {
                                try
                                {
                                    //Create a channel impl 
                                    //create a channel client 
                                    //and initialise it with the Api connection
                                    nChannelImpl data = new nChannelImpl(ca, this.mySession);
                                    nClientChannelList clc = new nClientChannelList(data);
                                    clc.setAttributes(ca);

                                    //Put the channel client in the root list
                                    try
                                    {
                                        // Guarded by the list lock because the read loop and user
                                        // threads use the same channel list.
                                        lock (myChannelList)
                                        {
                                            // Removing before adding replaces an existing entry
                                            // with the same unique id instead of failing on a
                                            // duplicate key; the session's cached list of the
                                            // last publish may be the replaced one, so it is dropped.
                                            myChannelList.Remove(clc.getAttributes().getUniqueId());
                                            myChannelList.Add(clc.getAttributes().getUniqueId(), clc);
                                            mySession.myLastPublish = null;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    channels[x] = new nChannel(data);

                                    // An attribute can fail for one channel; that failure is
                                    // recorded on the attribute, and the other channels still go ahead.
                                    channels[x].setupSubscription(attribs[x].Listener);

                                    // The channel is handed back on its attribute before
                                    // subscribers start.
                                    attribs[x].setChannel(channels[x]);
                                    clc.startSubscribers();
                                }
                                catch (Exception e)
                                {
                                    System.Console.WriteLine(e.Message);
                                    // Any other exception is wrapped so every failed attribute
                                    // holds an nBaseClientException.
                                    attribs[x].setException(e is nBaseClientException ? (nBaseClientException)e : new nBaseClientException(e.Message, e));
                                }
                            }
                        }
                        else
                        {
                            attribs[x].setException(exceptions[x]);
                        }
                    }

                  

                }
            }


            #endregion
        }
        #endregion
       #region IComparable Members

        /// <summary>
        /// Two sessions compare as 0 when Equals holds or their server realm names match; otherwise
        /// the names are compared as strings, so "alpha" sorts before "beta". A non-session
        /// argument gives -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is nSession)
            {
                if (this.Equals(obj))
                    return 0;


                if (this.getServerRealmName().Equals(((nSession)obj).getServerRealmName()))
                    return 0;
                else
                    return this.getServerRealmName().CompareTo(((nSession)obj).getServerRealmName());
            }
            else
                return -1;
        }

        /// <summary>
        /// Rejects null attributes and attributes that select the JMS engine.
        /// </summary>
        private void checkQueueAttributes(nChannelAttributes attr)
        {
             if (attr == null)
                {
                    throw new nIllegalArgumentException("Provide a valid non null nChannelAttributes");
                }
                if (attr.isJMSEngine())
                {
                    throw new nIllegalArgumentException("JMS engine cannot be used when creating a queue");
                }
        }
        #endregion
    }


    /// <summary>
    /// Receives pumped events for the data stream: status updates go to the session, published
    /// messages go to the stream listener, and multicast details mark a group's transition manager
    /// in sync.
    /// </summary>
    class nDataGroupPumpImpl : nDataGroupCallback
    {
        nSession mySession;
        bool multicasting;
        bool first;
        public nDataGroupPumpImpl(nSession sess)
        {
            mySession = sess;
        }

        #region nDataGroupCallback Members

        public void execute(object evt)
        {

            if (evt is nStreamStatusUpdate)
            {
                nStreamStatusUpdate msgEvt = (nStreamStatusUpdate)evt;
                mySession.dataGroupUpdate(msgEvt);
                return;
            }
            else if (evt is nPublished)
            {
                nPublished pevent = (nPublished)evt;
                nDataGroupStreamTransitionManager transition = null;
                // The count is read without the lock as a quick skip when no transitions exist.
                if (this.mySession.myDataGroupTransistion.Count > 0)
                {
                    lock (this.mySession.myDataGroupTransistion)
                    {
                        // find the matching state manager
                        foreach (nDataGroupStreamTransitionManager trans in mySession.myDataGroupTransistion)
                        {
                            if (trans.getId() == pevent.getChannelAttributesId())
                            {
                                transition = trans;
                                break;
                            }
                        }
                    }
                }
                if (transition != null)
                {
                    lock (transition)
                    {
                        // When process returns true the message is delivered at once, and an
                        // in-sync manager then drains what it buffered, in order. When it returns
                        // false, nothing is delivered here.
                        if (transition.process(pevent))
                        {
                            deliverMessage(pevent);
                            if (transition.inSync())
                                while (transition.size() > 0)
                                    deliverMessage(transition.getNext());
                        }
                    }

                }
                else
                {
                    deliverMessage(pevent);
                }
            }
            else if (evt is nMulticastDetails)
            {
                nMulticastDetails mdetails = (nMulticastDetails)evt;





                // The manager is matched on the resource id, marked in sync, and its buffered
                // messages are drained in order.
                lock (this.mySession.myDataGroupTransistion)
                {
                    nDataGroupStreamTransitionManager transition = null;
                    foreach (nDataGroupStreamTransitionManager trans in mySession.myDataGroupTransistion)
                    {
                        if (trans.getId() == mdetails.getResourceId())
                        {
                            transition = trans;
                            break;
                        }
                    }
                    if (transition != null)
                    {
                        lock (transition)
                        {
                            transition.setInsync();
                            if (transition.inSync())
                            {
                                while (transition.size() > 0)
                                {
                                    deliverMessage(transition.getNext());
                                }
                            }
                        }
                    }
                }
            }

        }

        #endregion


        private void deliverMessage(nPublished pevent)
        {
            nConsumeEvent evt = mySession.nPublishedTonConsumeEvent(pevent);
            // For any channel attributes id other than 1, the data group name is looked up in
            // myGroupMapping.
            if (pevent.getChannelAttributesId() != 1)
                evt.setDataGroupName(mySession.myGroupMapping.find(pevent.getChannelAttributesId()));
            mySession.myStreamListener.onMessage(evt);
        }
    }
    #endregion
}
