/*
 * Routes each event the server pushes to a session to where it belongs. Replies to pending
 * synchronous requests go to the callback of the matching request. Other events are chosen by
 * event id and either update session state (realms, channel lists, multicast receivers, handshake
 * settings) or are pushed to channel lists, the data group pump or the registered async exception
 * listeners. The pending-request table myEventVector is shared with the release methods and the
 * reconnect loop, which remove its entries and pulse any thread waiting on a request object so
 * blocked callers wake. Closing and reconnecting both tear down multicast receivers and release
 * pending requests first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using com.lanritro.foundation.io;
using com.lanritro.foundation.security;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;
using com.lanritro.foundation.drivers;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.collections;

namespace com.lanritro.nirvana.client
{
    public partial class nSession : IComparable
    {
        /// <summary>
        /// Returns true when one of the cases handled the event or dropped it on purpose. Returns
        /// false only when no case covers the event id. A synchronous reply is first matched to its
        /// pending request, and it returns here only if that request has a callback; otherwise it
        /// falls through to the id switch like any other event.
        /// </summary>
        protected internal virtual bool handleAsynchronousEvents(nEvent evt)
        {
            // Marked events are logged as a trace before dispatch, whatever their kind.
            if (evt.isMarked())
            {
                fLogger.println(fLogger.sLog, "Trace> Received an asynchronous event from the server " + evt.GetType().ToString());
            }
            if (evt is nSynchronous)
            {
                nRequestResponseContainer container = null;
                // The lookup and the removal happen under one lock, so a reply claims its pending
                // request at most once even with concurrent readers. The entry is removed even
                // when the request turns out to have no callback.
                lock (myEventVector)
                {
                    container = myEventVector.find(((nSynchronous)evt).getRequestId());
                    if (container != null)
                    {
                        myEventVector.Remove(((nSynchronous)evt).getRequestId());
                    }
                }
                // Without a callback nothing is delivered here, and the reply continues into the
                // id switch below.
                if (container != null && container.getRequest().getCallback() != null)
                {
                    container.getRequest().getCallback().response(container.getRequest(), evt);
                    return true;
                }
            }
            long id = evt.getId();
            switch (id)
            {
                case nEventFactory.SERVER_REDIRECT:
                    // Redirection is driven by the realm name carried in the event.
                    handleServerRedirection(((nServerRedirect)evt).getRNAME());
                    return true;

                case nEventFactory.SERVER_EXTENSION:
                    {
                        // With no extension callback registered, the event is discarded but still
                        // reported as handled.
                        if (myExtensionCallback == null)
                        {
                            return true;
                        }
                        nServerExtensionEvent event2 = (nServerExtensionEvent)evt;
                        nEventProperties props = null;
                        // Properties are built only when the event carries a dictionary; otherwise
                        // the callback receives null for them.
                        if (event2.getDictionary() != null)
                        {
                            props = new nEventProperties(event2.getDictionary());
                        }
                        myExtensionCallback.handleEvent(event2.getUniqueId(), event2.getData(), props);
                        return true;
                    }
                case nEventFactory.PURGE:
                    {
                        nPurge purge = (nPurge)evt;
                        nClientChannelList list8 = null;
                        // channelList is locked only for the lookup, and the push runs outside the
                        // lock. A purge for a channel this session does not hold is dropped.
                        lock (channelList)
                        {
                            list8 = channelList.find(purge.getChannelAttributesId());
                        }
                        if (list8 != null)
                        {
                            list8.push(purge);
                            return true;
                        }
                        return true;
                    }
                case nEventFactory.PUBLISHED:
                case nEventFactory.PUBLISHED_JOIN:
                    {
                        nPublished published = (nPublished)evt;
                        // An event whose attribute id maps to a data group name, or whose id is 1,
                        // goes to the data group pump. Any other event falls through to the
                        // channel lookup.
                        if (myGroupMapping != null)
                        {
                            string name = null;
                            lock (myGroupMapping)
                            {
                                name = myGroupMapping.find(published.getChannelAttributesId());
                            }
                            if (name != null || published.getChannelAttributesId() == 1L)
                            {
                                myDataGroupPump.pushEvent(published);
                                return true;
                            }
                        }
                        nClientChannelList list4 = null;
                        lock (channelList)
                        {
                            // myLastPublish caches the last channel list resolved, so a run of
                            // events for one channel skips the IndexOfKey search. For events on
                            // channels 7, 7 and 9: the first looks up 7 and caches it, the second
                            // hits the cache, and the third looks up 9 and replaces the cache. An
                            // id not found leaves list4 null.
                            if (myLastPublish == null)
                            {
                                int num2 = channelList.IndexOfKey(published.getChannelAttributesId());
                                if (num2 != -1)
                                {
                                    myLastPublish = channelList.ElementAt<KeyValuePair<long, nClientChannelList>>(num2).Value;
                                    list4 = myLastPublish;
                                }
                            }
                            else if (myLastPublish.getAttributes().getUniqueId() == published.getChannelAttributesId())
                            {
                                list4 = myLastPublish;
                            }
                            else
                            {
                                int num = channelList.IndexOfKey(published.getChannelAttributesId());
                                if (num != -1)
                                {
                                    myLastPublish = channelList.ElementAt<KeyValuePair<long, nClientChannelList>>(num).Value;
                                    list4 = myLastPublish;
                                }
                            }
                        }
                        // A matching channel receives the event converted into a consume event.
                        if (list4 != null)
                        {
                            nConsumeEvent event3 = nConsumeEventConverter.nPublishedTonConsumeEvent(published);
                            list4.push(event3);
                            return true;
                        }
                        // A published event with no local channel is used only if it carries
                        // timeouts. Its payload is then decoded as a timeout update and applied;
                        // otherwise it is dropped.
                        if (!published.isTimeOuts())
                        {
                            return true;
                        }
                        nTimeOutUpdate timeOutUpdate = new nTimeOutUpdate();
                        timeOutUpdate.fromBytes(published.getData());
                        handleTimeOutUpdate(timeOutUpdate);
                        return true;
                    }
                case nEventFactory.MULTICAST_CONNECTION_DETAILS:
                    {
                        // Multicast details are ignored entirely when multicast is disabled.
                        if (!enableMulticast)
                        {
                            return true;
                        }
                        try
                        {
                            nMulticastDetails matcher = (nMulticastDetails)evt;
                            // The receiver list is created on the first details event;
                            // shutdownMulticast checks it for null for this reason.
                            if (myMulticastRecievers == null)
                            {
                                myMulticastRecievers = new LinkedList<nMulticastReceiver>();
                            }
                            // For an add, a transition manager is created for the resource with
                            // its data group name, and a receiver is created and linked to that
                            // manager. The two lists are locked separately.
                            if (matcher.getCommand() == nMulticastDetails.sAdd)
                            {
                                string rName = myGroupMapping.find(matcher.getResourceId());
                                nDataGroupStreamTransitionManager item = new nDataGroupStreamTransitionManager(matcher.getResourceId(), rName);
                                lock (myDataGroupTransistion)
                                {
                                    myDataGroupTransistion.AddLast(item);
                                }
                                lock (myMulticastRecievers)
                                {
                                    myMulticastRecievers.AddLast(new nMulticastReceiver(matcher, this, item));
                                }
                            }
                            else if (matcher.getCommand() == nMulticastDetails.sDelete)
                            {
                                // For a delete, the first receiver with the matching stream id is
                                // closed and removed, then the first transition manager with the
                                // matching resource id is removed. Each loop breaks right after
                                // its Remove, so enumeration never continues over a list it has
                                // just changed.
                                foreach (nMulticastReceiver receiver2 in myMulticastRecievers)
                                {
                                    if (receiver2.getStreamId() == matcher.getStreamId())
                                    {
                                        receiver2.close();
                                        lock (myMulticastRecievers)
                                        {
                                            myMulticastRecievers.Remove(receiver2);
                                        }
                                        break;
                                    }
                                }
                                lock (myDataGroupTransistion)
                                {
                                    foreach (nDataGroupStreamTransitionManager manager2 in myDataGroupTransistion)
                                    {
                                        if (manager2.getId() == matcher.getResourceId())
                                        {
                                            myDataGroupTransistion.Remove(manager2);
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (matcher.getCommand() == nMulticastDetails.sInsync)
                            {
                                // An in-sync notice goes to the data group pump.
                                myDataGroupPump.pushEvent(matcher);
                            }
                        }
                        catch (Exception exception)
                        {
                            // Any failure in this case is logged as fatal and the event is still
                            // reported as handled.
                            fLogger.log.report(fLogger.sFatal, exception);
                        }
                        return true;
                    }
                case nEventFactory.CHANNEL_NOT_FOUND_EXCEPTION:
                    {
                        nChannelNotFoundExceptionEvent event6 = (nChannelNotFoundExceptionEvent)evt;
                        // The factory turns the id and message into a client exception. Each async
                        // listener then receives that same instance in turn.
                        nBaseClientException ex = nExceptionFactory.getException(event6.getExceptionId(), event6.getMessage());
                        for (int i = 0; i < myAsyncListeners.Count; i++)
                        {
                            nAsyncExceptionListener listener = myAsyncListeners.ElementAt<nAsyncExceptionListener>(i);
                            listener.handleException(ex);
                        }
                        return true;
                    }
                case nEventFactory.DATA_GROUP_ADMIN:
                    {
                        nDataGroupAdmin admin = (nDataGroupAdmin)evt;
                        // Only the recover-client command is acted on; other data group admin
                        // commands are accepted and ignored.
                        if (admin.getCommand() == nDataGroupAdmin.sRecoverClient)
                        {
                            handleServerReconnectDataGroup(admin);
                        }
                        return true;
                    }
                case nEventFactory.DATA_GROUP_UPDATE:
                    {
                        nStreamStatusUpdate update = (nStreamStatusUpdate)evt;
                        // A data group mapping is a data group update; every other stream status
                        // update goes to the data group pump, which is created the first time it
                        // is needed.
                        if (update.getAction() == nStreamStatusUpdate.sDataGroupMapping)
                        {
                            dataGroupUpdate(update);
                            return true;
                        }
                        if (myDataGroupPump == null)
                        {
                            myDataGroupPump = new nDataGroupEventPump(new nDataGroupPumpImpl(this));
                        }
                        myDataGroupPump.pushEvent(evt);
                        return true;
                    }
                case nEventFactory.SECURITY_EXCEPTION:
                    {
                        nSecurity security = (nSecurity)evt;
                        for (int j = 0; j < myAsyncListeners.Count; j++)
                        {
                            nAsyncExceptionListener listener2 = myAsyncListeners.ElementAt<nAsyncExceptionListener>(j);
                            // Each listener gets its own new security exception built from the
                            // server's message.
                            listener2.handleException(new nSecurityException(security.getMessage()));
                        }
                        return true;
                    }
                case nEventFactory.EXCEPTION:
                    {
                        nExceptionEvent event5 = (nExceptionEvent)evt;
                        nBaseClientException ex2 = nExceptionFactory.getException(event5.getExceptionId(), event5.getMessage());
                        // If the exception is a master redirect, this call throws, so none of the
                        // listeners below are reached. Because initConnection is false, a
                        // cluster-not-ready exception only advances the factory's connection list
                        // before the listeners are notified.
                        handleMasterRedirectException(event5, false);
                        handleClusterNotReadyException(event5, false);
                        for (int k = 0; k < myAsyncListeners.Count; k++)
                        {
                            nAsyncExceptionListener listener3 = myAsyncListeners.ElementAt<nAsyncExceptionListener>(k);
                            listener3.handleException(ex2);
                        }
                        return true;
                    }
                case nEventFactory.ADD_REALM:
                    {
                        nAddRealm realm = (nAddRealm)evt;
                        // Realms are stored keyed by their name.
                        realmsList.Add(realm.getRealm().getName(), realm.getRealm());
                        return true;
                    }
                case nEventFactory.DEL_REALM:
                    {
                        nDelRealm realm2 = (nDelRealm)evt;
                        // Deleting a realm that is not cached is a no-op.
                        if (realmsList.ContainsKey(realm2.getName()))
                        {
                            realmsList.Remove(realm2.getName());
                        }
                        return true;
                    }
                case nEventFactory.DEL_CHANNEL:
                    {
                        nDeleteChannel channel = (nDeleteChannel)evt;
                        nClientChannelList list = null;
                        // The channel is removed from the map under the lock, and an unknown
                        // channel ends the case there. Its list then receives a synthetic "CHANNEL
                        // DELETED" consume event with event id -2, so its consumers see the
                        // deletion.
                        lock (channelList)
                        {
                            list = channelList.find(channel.getChannelAttributes().getUniqueId());
                            if (list == null)
                            {
                                return true;
                            }
                            channelList.Remove(list.getAttributes().getUniqueId());
                        }
                        nConsumeEvent nevt = null;
                        string s = "The channel has been deleted";
                        // The message body is encoded with the session's encoding field.
                        nevt = new nConsumeEvent("CHANNEL DELETED", encoding.GetBytes(s));
                        nevt.setEventID(-2L);
                        list.push(nevt);
                        return true;
                    }
                // These ids are accepted and produce no action.
                case nEventFactory.PUBLISH_REQUEST:
                case nEventFactory.USER_UNSUBSCRIBE:
                    return true;

                case nEventFactory.SERVER_DISCONNECT:
                    // Only the underlying connection is closed here; no other session state is
                    // touched in this case.
                    connection.close();
                    return true;

                case nEventFactory.CHANNEL_CONNECTION_UPDATE:
                    {
                        nConnectionUpdate channelUpdate = (nConnectionUpdate)evt;
                        nClientChannelList list3 = null;
                        list3 = channelList.find(channelUpdate.getChannelAttributesId());
                        if (list3 == null)
                        {
                            // An update for a channel this session does not hold is dropped.
                            return true;
                        }
                        list3.push(channelUpdate);
                        return true;
                    }
                case nEventFactory.HEARTBEAT:
                    {
                        // Keep-alives are only logged, and only when the success log level is
                        // enabled.
                        if (fLogger.canLog(fLogger.sSuccess))
                        {
                            fLogger.log.report(fLogger.sSuccess, "Received Keep Alive from the server");
                        }
                        return true;
                    }
                case nEventFactory.SERVER_HANDSHAKE:
                    {
                        // Session id, transaction TTL, realm name and data stream id come from the
                        // server. getNextTXId builds request ids on top of the session id.
                        nServerHandshake handshake = (nServerHandshake)evt;
                        myServerSessionId = handshake.getSessionId();
                        myServerTransactionTTL = handshake.getTransactionTTL();
                        myRealmName = handshake.getRealmName();
                        sMyMaxBufferSize = (int)handshake.getMaxBufferSize();
                        // A server buffer size below 10000 (0x2710) is replaced with 1048576
                        // (0x100000). For example, 4096 becomes 1048576, while 65536 is kept as
                        // is. The result is also applied to the connection.
                        if (sMyMaxBufferSize < 0x2710)
                        {
                            sMyMaxBufferSize = 0x100000;
                        }
                        connection.setBufferSize(sMyMaxBufferSize);
                        myStreamId = handshake.getDataStreamId();
                        string hostName = handshake.getClientHostName();
                        string user = handshake.getClientUser();
                        _isMemberOfCluster = handshake.isMemberOfCluster();
                        if (handshake.sendMasterRealm())
                        {
                            // The master realm is replaced only when the handshake says it carries
                            // one.
                            currentMaster = handshake.getMasterRealm();
                        }
                        // The client host name and user reported by the server are passed to the
                        // driver as the "SERVERIP" resource. A failure is logged and does not stop
                        // the handshake.
                        object[] val = new object[] { hostName, user };
                        try
                        {
                            myDriver.updateResource("SERVERIP", val);
                        }
                        catch (Exception exc)
                        {
                            fLogger.log.report(fLogger.sFatal, exc);
                        }
                        this.setRNameList(handshake.getServerRNames());
                        // isInitialised is set before the reconnect handlers run, but
                        // handshakeRecd is set only after every handler returns. A throwing
                        // handler is logged, wrapped in an nIllegalStateException, sent to each
                        // async listener and rethrown. The remaining handlers are then skipped and
                        // handshakeRecd stays false. Null handlers are skipped.
                        isInitialised = true;
                        for (int h = 0; h < myReconnectHandlers.Count; h++)
                        {
                            nReconnectHandler handler = myReconnectHandlers.ElementAt<nReconnectHandler>(h);
                            try
                            {
                                if (handler != null)
                                {
                                    handler.reconnected(this);
                                }
                            }
                            catch (Exception ex)
                            {
                                fLogger.log.report(fLogger.sFailure, ex);
                                nIllegalStateException listener = new nIllegalStateException("Got exception from reconnect callback : " + ex.GetType() + " Ex Message : " + ex.Message);
                                if ((myAsyncListeners != null) && (myAsyncListeners.Count > 0))
                                {
                                    foreach (nAsyncExceptionListener listener5 in myAsyncListeners)
                                    {
                                        listener5.handleException(listener);
                                    }
                                }
                                throw listener;
                            }
                        }
                        handshakeRecd = true;
                        return true;
                    }
                case nEventFactory.USER_SUBSCRIBE:
                    {
                        nUserSubscribe subscribe = (nUserSubscribe)evt;
                        // A user subscribe only points the myLastPublish cache at the subscribed
                        // channel, so later published events for it hit the cache.
                        lock (channelList)
                        {
                            if (myLastPublish == null)
                            {
                                myLastPublish = findChannel(subscribe.getChannelAttributesId());
                                return true;
                            }
                            if (myLastPublish.getAttributes().getUniqueId() != subscribe.getChannelAttributesId())
                            {
                                myLastPublish = findChannel(subscribe.getChannelAttributesId());
                            }
                        }
                        return true;
                    }
            }
            // Event ids not covered above return false so the caller can deal with them.
            return false;
        }

        /// <summary>
        /// Does nothing unless the event maps to a master-redirect exception. In that case it logs
        /// and sets followTheMasterRedirect, which makes doReconnect skip its waits. It then closes
        /// and clears the connection, advances the factory's connection list, resets both handshake
        /// flags and throws the exception. During the initial connection it also stops the run loop
        /// and drops it.
        /// </summary>
        private void handleMasterRedirectException(nExceptionEvent exEvent, bool initConnection)
        {
            nBaseClientException exception = nExceptionFactory.getException(exEvent.getExceptionId(), exEvent.getMessage());
            if (exception is nMasterRedirectException)
            {
                fLogger.log.report(fLogger.sInformative, "Master Redirect received from " + this.connection.getID());
                if (initConnection)
                {
                    this.myRunLoop.cont = false;
                    this.myRunLoop = null;
                }
                this.followTheMasterRedirect = true;
                this.connection.close();
                this.connection = null;
                this.myFactory.incrementConnectionList();
                this.handshakeRecd = false;
                this.handshakeSent = false;
                throw exception;
            }
        }

        private void handleClusterNotReadyException(nExceptionEvent exEvent, bool initConnection)
        {
            // During the initial connection a cluster-not-ready exception is turned into a master
            // redirect and handled by the redirect path. Otherwise the factory only moves on to its
            // next connection entry.
            if (exEvent.getExceptionId() == nExceptionFactory.nClusterNotReady)
            {
                fLogger.log.report(fLogger.sInformative, "Cluster Not Ready received from " + this.connection.getID());
                if (initConnection)
                {
                    // The substituted event reuses the original message and carries 0 as its last
                    // argument.
                    this.handleMasterRedirectException(new nExceptionEvent(nExceptionFactory.nMasterRedirect, exEvent.getMessage(), 0), initConnection);
                }
                else
                {
                    this.myFactory.incrementConnectionList();
                }
            }
        }

        /// <summary>
        /// Delegates to the factory's static close. Any Exception is swallowed, so callers of close
        /// never see one.
        /// </summary>
        public void close()
        {
            try
            {
                nSessionFactory.close(this);
            }
            catch (Exception)
            {
            }
        }

        protected internal virtual void mainClose()
        {
            // isClosing is set first so that a concurrent doReconnect returns after releasing
            // requests instead of reconnecting.
            isClosing = true;
            shutdownMulticast();
            try
            {
                try
                {
                    // Redirect sessions are closed in turn; an exception from one stops closing
                    // the rest but not this session's shutdown.
                    foreach (KeyValuePair<string, nSession> pair in redirSessions)
                    {
                        nSession session = pair.Value;
                        session.close();
                    }
                }
                catch (Exception) { }
                if (connection == null)
                {
                    canRun = false;
                }
                else
                {
                    try
                    {
                        try
                        {
                            // The server is told about the disconnect with a 5000 timeout. A
                            // failure to send is ignored, so the connection is still closed.
                            writeEvent(new nServerDisconnect(), 5000L);
                        }
                        catch (Exception) { }
                        canRun = false;
                        if (this.connection != null)
                        {
                            this.connection.close();
                        }
                    }
                    catch (Exception)
                    {
                        if (this.connection != null)
                        {
                            canRun = false;
                            this.connection.close();
                        }
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                // The finally block runs on every path. It stops the run flag, wakes every waiting
                // request without clearing its container, and disposes the credentials.
                this.canRun = false;
                this.releaseRequests(false);
                myCreds.dispose();
            }
        }

        /// <summary>
        /// Pairs the network credential with the SASL mechanism preferences from the session
        /// attributes.
        /// </summary>
        private static fAuthCredential createCredential(System.Net.NetworkCredential creds, nSessionAttributes attr)
        {
            return new fAuthCredential(creds, attr.getSASLMechPrefs());
        }

        private void shutdownMulticast()
        {
            if (myMulticastRecievers != null)
            {
                lock (myMulticastRecievers)
                {
                    // The loop ends only if each receiver's close removes it from
                    // myMulticastRecievers. The lock is held by this thread, and Monitor locks are
                    // reentrant, so such a removal from inside close does not deadlock.
                    while (myMulticastRecievers.Count > 0)
                    {
                        myMulticastRecievers.First<nMulticastReceiver>().close();
                    }
                }
            }
            // Transition managers are dropped after the receivers are closed.
            myDataGroupTransistion.Clear();
        }

        /// <summary>
        /// Removes and wakes every pending request for which matcher returns false, and keeps those
        /// for which it returns true. The table is walked from the end, so removing an entry by key
        /// does not shift the entries still to visit. Any exception is swallowed, and entries not
        /// yet reached stay pending.
        /// </summary>
        private void releaseRequests(Predicate<nEvent> matcher)
        {
            try
            {
                lock (myEventVector)
                {
                    for (int i = myEventVector.Count - 1; i >= 0; i--)
                    {
                        KeyValuePair<long, nRequestResponseContainer> pair = myEventVector.ElementAt<KeyValuePair<long, nRequestResponseContainer>>(i);
                        nRequestResponseContainer container = pair.Value;
                        if (!matcher(container.getRequest()))
                        {
                            // Monitor.Pulse requires owning the request's monitor, so the pulse is
                            // issued inside lock on that same request object.
                            lock (container.getRequest())
                            {
                                myEventVector.Remove(pair.Key);
                                Monitor.Pulse(container.getRequest());
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pulses every pending request, clearing its container first when Clear is true, and then
        /// empties the whole table. A waiter woken with a cleared container sees no response.
        /// Exceptions are swallowed.
        /// </summary>
        private void releaseRequests(bool Clear)
        {
            try
            {
                lock (myEventVector)
                {
                    foreach (KeyValuePair<long, nRequestResponseContainer> pair in myEventVector)
                    {
                        nRequestResponseContainer container = pair.Value;
                        lock (container.getRequest())
                        {
                            if (Clear)
                            {
                                container.Clear();
                            }
                            Monitor.Pulse(container.getRequest());
                        }
                    }
                    myEventVector.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The name argument is not used. Every pending request is cleared and released.
        /// </summary>
        public void unblockThread(string name)
        {
            try
            {
                releaseRequests(true);
            }
            catch (Exception)
            {
            }
        }

        internal long getServerTransactionTTL()
        {
            return myServerTransactionTTL;
        }

        /// <summary>
        /// Synchronized so that the counter increment and the read happen atomically. The id is the
        /// server session id plus the counter: with a session id of 5000 and the counter at 2, it
        /// becomes 3 and 5003 is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal long getNextTXId()
        {
            mySessionId++;
            return myServerSessionId + mySessionId;
        }

        /// <summary>
        /// Returns a new client nRealm built from the cached nbase realm, or null when the name is
        /// not cached.
        /// </summary>
        private nRealm getRealmFromCache(string name)
        {
            if (realmsList.ContainsKey(name))
            {
                int index = realmsList.IndexOfKey(name);
                com.lanritro.nirvana.nbase.nRealm realm = realmsList.Values[index];
                return new nRealm(realm);
            }
            return null;
        }

        /// <summary>
        /// Runs under this session's lock. It wakes and clears all pending requests, returns at
        /// once if the session is closing, shuts down multicast and tells each reconnect handler
        /// about the disconnect. It then resets the handshake flags and loops, trying to connect,
        /// until a connection exists, connect returns true, or the retry limits are reached. A
        /// throwing handler is wrapped, sent to the async listeners and rethrown.
        /// </summary>
        private void doReconnect()
        {
            // num is the back-off base after a failed attempt: it starts at 1000 and doubles after
            // each failure up to num2 (60000). The sequence runs 1000, 2000, 4000 up to 32000,
            // then stays at 60000. It restarts on every call.
            long num = 1000L;
            long num2 = 60000L;
            long num3 = 10000L;
            long num4 = 1000L;
            bool flag = false;
            int num5 = 0;
            bool flag2 = false;
            // A retry count of -1 allows unlimited attempts before the first connection.
            if (initialConxnRetryCount == -1L)
            {
                flag2 = true;
            }
            lock (this)
            {
                try
                {
                    lock (myEventVector)
                    {
                        for (int i = 0; i < myEventVector.Count; i++)
                        {
                            KeyValuePair<long, nRequestResponseContainer> pair = myEventVector.ElementAt<KeyValuePair<long, nRequestResponseContainer>>(i);
                            nRequestResponseContainer container = pair.Value;
                            lock (container.getRequest())
                            {
                                container.Clear();
                                Monitor.Pulse(container.getRequest());
                            }
                        }
                    }
                    myEventVector.Clear();
                }
                catch (Exception)
                {
                }
                if (isClosing)
                {
                    return;
                }
                try
                {
                    shutdownMulticast();
                }
                catch (Exception)
                {
                }
                for (int j = 0; j < myReconnectHandlers.Count; j++)
                {
                    nReconnectHandler handler = myReconnectHandlers.ElementAt<nReconnectHandler>(j);
                    try
                    {
                        handler.disconnected(this);
                    }
                    catch (Exception ex)
                    {
                        fLogger.log.report(fLogger.sFailure, ex);
                        nIllegalStateException listener = new nIllegalStateException("Got exception from disconnect callback : " + ex.GetType() + " Ex Message : " + ex.Message);
                        if ((myAsyncListeners != null) && (myAsyncListeners.Count > 0))
                        {
                            foreach (nAsyncExceptionListener listener5 in myAsyncListeners)
                            {
                                listener5.handleException(listener);
                            }
                        }
                        throw listener;
                    }
                }
                handshakeSent = false;
                handshakeRecd = false;
                // After a first connection the loop keeps going while canRun holds. Before it, the
                // loop keeps going while attempts are unlimited or fewer than
                // initialConxnRetryCount.
                while (((this.connection == null) && !flag) && (this.gotFirstConnection ? this.canRun : (flag2 || (num5 < this.initialConxnRetryCount))))
                {
                    try
                    {
                        // Waits before each attempt: none when following a master redirect, and
                        // the configured interval when reconnect-immediately is set. Otherwise, if
                        // the last reconnect was under 60000 ticks ago, the counter rises (capped
                        // at 22) and the wait is counter squared times 1000. A third quick
                        // reconnect waits 9000; at the cap it waits 484000. An older reconnect
                        // resets the counter and keeps the 1000 wait.
                        long num8 = 1000L;
                        if (this.followTheMasterRedirect)
                        {
                            num8 = 0L;
                        }
                        else if (com.lanritro.nirvana.nbase.nConstants.getReconnectImmediately())
                        {
                            num8 = com.lanritro.nirvana.nbase.nConstants.getReconnectInterval();
                        }
                        else if (this.myLastReconnectTime != 0L)
                        {
                            long num9 = fTimer.getTicks() - this.myLastReconnectTime;
                            if (num9 < 60000L)
                            {
                                this.myDelayCounter++;
                                if (this.myDelayCounter > 0x16)
                                {
                                    this.myDelayCounter = 0x16;
                                }
                                num8 = (this.myDelayCounter * this.myDelayCounter) * 0x3e8L;
                            }
                            else
                            {
                                this.myDelayCounter = 0;
                            }
                        }
                        // The wait is slept in 100 ms slices, so a close that clears canRun ends
                        // it within about one slice and the method returns.
                        for (int k = 0; k < num8; k += 100)
                        {
                            Thread.Sleep(100);
                            if (!this.canRun)
                            {
                                return;
                            }
                        }
                        // When a multiplex manager exists, connect runs under its lock so
                        // connections sharing it are serialized.
                        if (myMultiplexManager != null)
                        {
                            lock (myMultiplexManager)
                            {
                                flag = this.connect();
                            }
                        }
                        else
                        {
                            flag = this.connect();
                        }
                    }
                    catch (Exception)
                    {
                        // Only a failed connect counts as an attempt, and only before the first
                        // connection. The connection is then cleared and each reconnect handler
                        // decides through tryAgain whether to go on. The first false answer stops
                        // the method.
                        if (flag)
                        {
                            return;
                        }
                        if (!gotFirstConnection)
                        {
                            num5++;
                        }
                        this.connection = null;
                        for (int h = 0; h < myReconnectHandlers.Count; h++)
                        {
                            nReconnectHandler handler2 = myReconnectHandlers.ElementAt<nReconnectHandler>(h);
                            try
                            {
                                this.canRun = handler2.tryAgain(this);
                                if (!this.canRun)
                                {
                                    return;
                                }
                                continue;
                            }
                            catch (Exception exception2)
                            {
                                fLogger.log.report(fLogger.sFailure, exception2.Message);
                                nIllegalStateException exception3 = new nIllegalStateException("Got exception from tryAgain callback : " + exception2.GetType() + " Ex Message : " + exception2.Message);
                                if ((myAsyncListeners != null) && (myAsyncListeners.Count > 0))
                                {
                                    foreach (nAsyncExceptionListener listener7 in myAsyncListeners)
                                    {
                                        listener7.handleException(exception3);
                                    }
                                }
                                throw exception3;
                            }
                        }
                        try
                        {
                            // Unless immediate reconnect is set or a master redirect is being
                            // followed, the method waits num4 in 100 ms slices, ending early if
                            // canRun drops, and then doubles the base num. The sign flip keeps the
                            // wait from being negative.
                            if (!nConstants.attemptReconnectImmediately() && !followTheMasterRedirect)
                            {
                                num4 = num + ((long)(rdm.NextDouble() % num3));
                                if (num4 < 0L)
                                {
                                    num4 *= -1L;
                                }
                                for (int k = 0; k < num4; k += 100)
                                {
                                    Thread.Sleep(100);
                                    if (!this.canRun)
                                    {
                                        return;
                                    }
                                }
                                num *= 2L;
                                if (num > num2)
                                {
                                    num = num2;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
    }
}
