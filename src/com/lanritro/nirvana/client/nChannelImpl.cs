/*
 * Client-side handle for one channel: each operation builds a request event that carries the
 * channel's attributes or unique id, sends it through the owning session, and maps the reply. Most
 * request methods share one reply mapping: the expected reply type yields the result, nSecurity
 * becomes an exception, an nExceptionEvent is rethrown only for the exception types listed in that
 * method, and anything else goes through handleUnexpectedResponse. Subscription state is shared
 * across methods: myChannelList is looked up lazily from the session by unique id, and the
 * inherited selector, last-EID, named-subscription and auto-ack fields are set when a subscribe
 * succeeds and reset when it fails or is removed. A listener is always registered locally before
 * its subscribe request is sent, so it is in place when the request goes out, and it is deleted
 * again if the server refuses.
 */
using System;
using System.Collections.Generic;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;
using com.lanritro.nirvana.client;

namespace com.lanritro.nirvana.client
{
    public class nChannelImpl : nChannelQueue
    {
        /// <summary>
        /// Taken from the attributes at construction and returned by getName; nothing here changes
        /// it afterwards.
        /// </summary>
        internal String ChannelName;
        internal int ChannelType;
        internal long eventid;
        /// <summary>
        /// Local listener registry for this channel, fetched from the session by unique id on first
        /// need and then cached by the subscription methods.
        /// </summary>
        internal nClientChannelList myChannelList;

        internal int myClientID;
        /// <summary>
        /// Every request in this class is written through this session, and its server session id
        /// tags named-object requests.
        /// </summary>
        internal nSession mySession;

        internal nChannelImpl()
        {
        }

        /// <summary>
        /// Both arguments are required; null for either throws before any field is set.
        /// </summary>
        internal nChannelImpl(com.lanritro.nirvana.nbase.nChannelAttributes ca, nSession session)
        {
            if (ca == null)
            {
                throw new nIllegalArgumentException("Invalid Channel Attributes : null");
            }

            if (session == null)
            {
                throw new nIllegalArgumentException("Invalid Session : null");
            }

            // The copy is built from ca, then the unique id, publish keys, channel mode and
            // cluster-wide flag are set again from ca, so these four match the source whatever the
            // copy constructor carries over.
            nca = new com.lanritro.nirvana.nbase.nChannelAttributes(ca);
            nca.setUniqueId(ca.getUniqueId());
            nca.setPublishKeys(ca.getPublishKeys());
            nca.setChannelMode(ca.getChannelMode());
            nca.setClusterWide(ca.isClusterWide());
            ChannelName = ca.getName();
            ChannelType = ca.getType();
            mySession = session;
        }
        /// <summary>
        /// Both writeEvent overloads hand the event to the owning session and return its reply,
        /// which the callers below inspect by type.
        /// </summary>
        internal override nEvent writeEvent(nEvent evt, long timeout)
        {
            return mySession.writeEvent(evt, timeout);
        }

        internal nEvent writeEvent(nEvent evt)
        {
            return mySession.writeEvent(evt);
        }

        /// <summary>
        /// Registers the listener locally without sending a subscribe request, and resets the
        /// remembered start EID to 0 and the selector to null.
        /// </summary>
        protected internal void setupSubscription(nEventListener listener)
        {
            if (myChannelList == null)
            {
                myChannelList = mySession.findChannel(nca.getUniqueId());
            }

            myChannelList.addSub(listener, this);
            requestPurge = false;
            // Only channel watchers ask for purge notifications; every other listener leaves
            // requestPurge false.
            if (listener is nChannelWatcher)
            {
                requestPurge = true;
            }
            myLastEID = 0;
            mySelector = null;
        }

        /// <summary>
        /// Returns a new wrapper around the internal attributes on every call.
        /// </summary>
        internal nChannelAttributes getChannelAttributes()
        {
            return new nChannelAttributes(nca);
        }

        /// <summary>
        /// Returns the internal attributes object itself, so changes made through it affect every
        /// later request from this channel.
        /// </summary>
        internal com.lanritro.nirvana.nbase.nChannelAttributes getBaseChannelAttributes()
        {
            return nca;
        }

        /// <summary>
        /// Asks the server for the channel's last event id; getEventCount sends the same request
        /// and reads the count from the reply instead.
        /// </summary>
        internal long getLastEID()
        {
            nEvent evt = new nGetLastEID(nca);
            nEvent rsp = writeEvent(evt);
            if (rsp is nGetLastEID)
            {
                nGetLastEID lastEid = (nGetLastEID)rsp;
                return lastEid.getEID();
            }
            else if (rsp is nSecurity)
            {
                nSecurity sec = (nSecurity)rsp;
                throw new nSecurityException(sec.getMessage());
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                // Only a missing channel is rethrown as its own type; any other server exception
                // reaches handleUnexpectedResponse, which keeps its id and message.
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(rsp, "getLastEID");
        }

        internal long getLastStoredEID()
        {
            // Same request-and-reply pattern as getLastEID, using the stored-EID request and reply
            // type.
            nEvent evt = new nGetLastStoredEID(nca);
            nEvent rsp = writeEvent(evt);
            if (rsp is nGetLastStoredEID)
            {
                nGetLastStoredEID lastEid = (nGetLastStoredEID)rsp;
                return lastEid.getEID();
            }
            else if (rsp is nSecurity)
            {
                nSecurity sec = (nSecurity)rsp;
                throw new Exception(sec.getMessage());
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
            }
            throw handleUnexpectedResponse(rsp, "getLastStoredEID");
        }

        /// <summary>
        /// Sends a manage-named request with subtype 1 and the durable's id; a matching reply means
        /// success.
        /// </summary>
        internal void delNamedObject(nDurable obj)
        {
            nManageNamedSub manageEvent = new nManageNamedSub(nca, 1, null, mySession.myServerSessionId, false);
            manageEvent.setNameId(obj.id);
            nEvent rsp = writeEvent(manageEvent);
            if (rsp is nManageNamedSub)
            {
                return;
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
                else if (ex is nNameDoesNotExistException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(rsp, "delNamedObject");
        }

        /// <summary>
        /// Same as delNamedObject but with subtype 3, and the same exceptions are rethrown.
        /// </summary>
        internal void unbindNamedObject(nDurable obj)
        {
            nManageNamedSub manageEvent = new nManageNamedSub(nca, 3, null, mySession.myServerSessionId, false);
            manageEvent.setNameId(obj.id);
            nEvent rsp = writeEvent(manageEvent);
            if (rsp is nManageNamedSub)
            {
                return;
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
                else if (ex is nNameDoesNotExistException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(rsp, "unbindNamedObject");
        }

        /// <summary>
        /// Creates a durable on the server and wraps the reply through nDurableConverter bound to
        /// this channel.
        /// </summary>
        internal virtual nDurable createDurable(nDurableAttributes durableAttributes, bool failIfExists)
        {
            // Checked before any request: a clustered durable needs a cluster-wide channel,
            // otherwise the call fails locally.
            if (durableAttributes.isClustered() && !getChannelAttributes().isClusterWide())
            {
                throw new nIllegalArgumentException("Adding cluster wide durable object on non-clustered channel is not allowed.");
            }
            // Subtype 0 is sent by default and 4 when failIfExists is set; the server then reports
            // an existing name as nNameAlreadyBoundException, which is rethrown.
            byte subtype = 0;
            if (failIfExists)
            {
                subtype = 4;
            }
            // The durable type sets at most one of these flags; for example a Shared durable sends
            // sharedNamed true and serialNamed false.
            bool sharedNamed = durableAttributes.getType() == nDurableAttributes.nDurableType.Shared;
            bool serialNamed = durableAttributes.getType() == nDurableAttributes.nDurableType.Serial;
            nManageNamedSub manageEvent = new nManageNamedSub(nca, subtype, durableAttributes.getName(), mySession.myServerSessionId, durableAttributes.isPersistent(), durableAttributes.isClustered(), durableAttributes.getStartEid(), sharedNamed, serialNamed);
            // A null selector and an empty one are treated alike: in both cases no selector is
            // attached to the request.
            if (durableAttributes.getSelector() != null && !durableAttributes.getSelector().Equals(""))
            {
                manageEvent.setSelector(durableAttributes.getSelector());
            }
            nEvent @event = writeEvent(manageEvent);
            if (@event is nManageNamedSub)
            {
                nManageNamedSub namedSub = (nManageNamedSub)@event;
                return nDurableConverter.getDurable(this, namedSub.getObject());
            }
            else if (@event is nSecurity)
            {
                nSecurity sec = (nSecurity)@event;
                throw new nSecurityException(sec.getMessage());
            }
            else if (@event is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)@event;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException || ex is nNameAlreadyBoundException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(@event, "createDurableObject");
        }

        /// <summary>
        /// Looks up one named object by name and converts it; the lookup's exceptions pass straight
        /// through.
        /// </summary>
        internal virtual nDurable getDurable(String name)
        {
            nNamedObject namedObject = getNamedObject(name);
            return nDurableConverter.getDurable(this, namedObject);
        }

        internal virtual void deleteDurable(nDurable durable)
        {
            delNamedObject(durable);
        }

        internal virtual void unbindDurable(nDurable durable)
        {
            unbindNamedObject(durable);
        }

        /// <summary>
        /// Fetches every named object on the channel in one request and converts each, keeping the
        /// server's order.
        /// </summary>
        internal virtual List<nDurable> getDurables()
        {
            nNamedObject[] namedObjects = getNamedObject();
            List<nDurable> durableList = new List<nDurable>();
            for (int i = 0; i < namedObjects.Length; i++)
            {
                durableList.Add(nDurableConverter.getDurable(this, namedObjects[i]));
            }
            return durableList;
        }

        /// <summary>
        /// Subtype 2 is the lookup request; it carries the name and a session id of 0.
        /// </summary>
        internal nNamedObject getNamedObject(String name)
        {
            nEvent evt = new nManageNamedSub(nca, 2, name, 0, false);
            nEvent rsp = writeEvent(evt);
            if (rsp is nManageNamedSub)
            {
                nManageNamedSub namedSub = (nManageNamedSub)rsp;
                nNamedObject[] list = namedSub.getList();
                // A reply without a list yields null; otherwise only the first entry is returned.
                if (list != null) return list[0]; else return null;
            }
            else if (rsp is nSecurity)
            {
                nSecurity sec = (nSecurity)rsp;
                throw new nSecurityException(sec.getMessage());
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
                else if (ex is nNameDoesNotExistException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(rsp, "getNamedObject");
        }

        /// <summary>
        /// Same lookup with no name, returning the reply's whole list as it stands.
        /// </summary>
        internal nNamedObject[] getNamedObject()
        {
            nEvent evt = new nManageNamedSub(nca, 2, null, 0, false);
            nEvent rsp = writeEvent(evt);
            if (rsp is nManageNamedSub)
            {
                nManageNamedSub namedSub = (nManageNamedSub)rsp;
                return namedSub.getList();
            }
            else if (rsp is nSecurity)
            {
                nSecurity sec = (nSecurity)rsp;
                throw new nSecurityException(sec.getMessage());
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(rsp, "getNamedObject");
        }

        internal nPeekQueue peekQueue(nQueuePeekContext ctx)
        {
            // The index, window size, more flag and selector all come from the caller's context;
            // the raw reply is returned so the caller can read the window.
            nEvent evt = new nPeekQueue(nca, ctx.getIndex(), ctx.getWindowSize(), ctx.hasMore(), ctx.getSelector());
            nEvent rsp = writeEvent(evt);
            if (rsp is nPeekQueue)
            {
                return (nPeekQueue)rsp;
            }
            else if (rsp is nSecurity)
            {
                nSecurity sec = (nSecurity)rsp;
                throw new nSecurityException(sec.getMessage());
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(rsp, "peekQueue");
        }

        internal nQueueDetails getQueueDetails()
        {
            // Wraps the details reply in a new nQueueDetails on each call.
            nEvent evt = new nGetDetails(nca);
            nEvent rsp = writeEvent(evt);
            if (rsp is nGetDetails)
            {
                nGetDetails details = (nGetDetails)rsp;
                return new nQueueDetails(details);
            }
            else if (rsp is nSecurity)
            {
                nSecurity sec = (nSecurity)rsp;
                throw new nSecurityException(sec.getMessage());
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(rsp, "getQueueDetails");
        }

        internal int getEventCount()
        {
            nEvent evt = new nGetLastEID(nca);
            nEvent rsp = writeEvent(evt);
            if (rsp is nGetLastEID)
            {
                nGetLastEID leid = (nGetLastEID)rsp;
                return leid.getEventCount();
            }
            else if (rsp is nSecurity)
            {
                nSecurity sec = (nSecurity)rsp;
                throw new nSecurityException(sec.getMessage());
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(rsp, "getEventCount");
        }

        /// <summary>
        /// Purges events between startEID and endEID, optionally filtered by selector and
        /// optionally including joins.
        /// </summary>
        internal void purgeEvents(long startEID, long endEID, string selector, bool sync, bool purgeJoins)
        {
            nPurge evt = new nPurge(nca, startEID, endEID, selector, purgeJoins);
            evt.setSyncFlag(sync);
            nEvent rsp = writeEvent(evt);
            // When sync is false the reply is not inspected at all, so server-side purge errors
            // are not reported to the caller here.
            if (!sync)
            {
                return;
            }
            else if (rsp is nPurge)
            {
                return;
            }
            else if (rsp is nSecurity)
            {
                nSecurity sec = (nSecurity)rsp;
                throw new nSecurityException(sec.getMessage());
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(rsp, "purgeEvents");
        }

        /// <summary>
        /// Converts the event into a publish request tagged with this channel's unique id; the
        /// reply is ignored.
        /// </summary>
        internal void publish(nConsumeEvent e)
        {
            nEvent evt = nConsumeEventConverter.nConsumeEventToPublishRequest(e, nca.getUniqueId(), false);
            try
            {
                writeEvent(evt);
            }
            catch (nRequestTimedOutException)
            {
            }
        }

        /// <summary>
        /// Sends the delete by destination name only; no realm is resolved and the reply is
        /// ignored.
        /// </summary>
        internal void deleteJoin(String destChanName)
        {
            nEvent evt = new nDelJoin(destChanName, nca);
            writeEvent(evt);
        }

        /// <summary>
        /// Deletes a join to a channel object, first resolving the destination's realm the same way
        /// joinChannel does; the reply is ignored.
        /// </summary>
        internal void deleteJoin(nChannelImpl dest)
        {
            nRealm realm;
            // Realm names are compared case-insensitively via ToLower, so "RealmA" and "realma"
            // count as the same realm and take the else branch.
            if (!dest.mySession.getServerRealmName().ToLower().Equals(mySession.getServerRealmName().ToLower()))
            {
                realm = dest.mySession.getRealm(dest.mySession.getServerRealmName());
                // A destination on another realm is accepted only when this session also knows a
                // realm of that name.
                if (mySession.getRealm(realm.getName()) == null)
                {
                    throw new nRealmNotFoundException(realm.getName());
                }
                dest.getChannelAttributes().setRealm(realm);
            }
            else
            {
                dest.getChannelAttributes().setRealm(mySession.getRealm(mySession.getServerRealmName()));
            }

            nEvent evt = new nDelJoin(dest.getChannelAttributes().myAttributes, nca);
            writeEvent(evt);
        }

        /// <summary>
        /// Non-archival join: forwards to the full overload with archival false.
        /// </summary>
        internal void joinChannel(nChannelImpl dest, bool isRouted, int hopCount, string selector,
            bool purge)
        {
            joinChannel(dest, isRouted, hopCount, selector, purge, false);
        }

        /// <summary>
        /// Creates a join from this channel to dest, carrying the hop count, routing flag,
        /// selector, purge and archival flags to the server.
        /// </summary>
        internal void joinChannel(nChannelImpl dest, bool isRouted, int hopCount, string selector,
            bool purge, bool archival)
        {
            validateSelector(selector);

            nRealm realm;
            if (!dest.mySession.getServerRealmName().ToLower().Equals(mySession.getServerRealmName().ToLower()))
            {
                realm = dest.mySession.getRealm(dest.mySession.getServerRealmName());
                if (mySession.getRealm(realm.getName()) == null)
                {
                    throw new nRealmNotFoundException(realm.getName());
                }
                // Only checked across realms: two cluster-wide channels with the same name would
                // join a cluster channel to itself, so this is refused locally.
                if (dest.getChannelAttributes().isClusterWide() && getChannelAttributes().isClusterWide() &&
                    dest.getChannelAttributes().getName().Equals(getChannelAttributes().getName()))
                {
                    throw new nIllegalArgumentException("Cannot create join for cluster channel : Source == Destination");
                }
                dest.getChannelAttributes().setRealm(realm);
            }
            else
            {
                dest.getChannelAttributes().setRealm(mySession.getRealm(mySession.getServerRealmName()));
            }

            // The destination side of the request is built from dest's attributes after its realm
            // was set above.
            nEvent evt = new nAddJoin(nca, dest.getChannelAttributes().myAttributes, hopCount, isRouted,
                selector, purge, archival);
            nEvent rsp = writeEvent(evt);
            if (rsp is nAddJoin)
            {
                return;
            }
            else if (rsp is nSecurity)
            {
                nSecurity sec = (nSecurity)rsp;
                throw new nSecurityException(sec.getMessage());
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
                else if (ex is nRealmNotFoundException)
                {
                    throw ex;
                }
                else if (ex is nDuplicateJoinException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(rsp, "joinChannel");
        }

        /// <summary>
        /// Lists this channel's joins as returned by the server.
        /// </summary>
        internal nJoinInformation[] getJoinInformation()
        {
            nEvent evt = new nGetJoin(nca);
            nEvent rsp = writeEvent(evt);
            if (rsp is nGetJoin)
            {
                return ((nGetJoin)rsp).getInfo();
            }
            else if (rsp is nSecurity)
            {
                nSecurity sec = (nSecurity)rsp;
                throw new nSecurityException(sec.getMessage());
            }
            else if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                if (ex is nChannelNotFoundException)
                {
                    throw ex;
                }
                else if (ex is nRealmNotFoundException)
                {
                    throw ex;
                }
            }

            throw handleUnexpectedResponse(rsp, "getJoinInformation");
        }

        /// <summary>
        /// Plain subscribe: the listener is added locally, and priority is not maintained.
        /// </summary>
        internal void addSubscriber(nEventListener nel, string selector, long eid)
        {
            addSubscriber(nel, selector, eid, false);
        }

        /// <summary>
        /// Resubscribes a listener already in the channel list: update true skips the local add and
        /// sends the request again.
        /// </summary>
        internal void resetSubscriber(nEventListener nel, string selector, long eid)
        {
            addSubscriber(nel, selector, eid, true);
        }

        internal void addSubscriber(nEventListener nel, string selector, long eid, bool update)
        {
            addSubscriber(nel, selector, eid, update, false);
        }

        /// <summary>
        /// Non-named subscribe starting at eid; the -1 values mark the request as not tied to a
        /// durable.
        /// </summary>
        internal void addSubscriber(nEventListener nel, string selector, long eid, bool update, bool maintainPriority)
        {
            validateSelector(selector);

            if (myChannelList == null)
            {
                myChannelList = mySession.findChannel(nca.getUniqueId());
            }

            // Adding the listener before the request means it is registered by the time events for
            // the new subscription can arrive.
            if (!update)
            {
                myChannelList.addSub(nel, this);
            }

            requestPurge = false;
            if (nel is nChannelWatcher)
            {
                requestPurge = true;
            }
            nUserSubscribe evt = new nUserSubscribe(nca, eid, selector, -1, -1, requestPurge);
            evt.setMaintainPriority(maintainPriority);
            nEvent rsp = null;
            try
            {
                rsp = writeEvent(evt);
            }
            catch (nBaseClientException e)
            {
                myChannelList.deleteSub(nel);
                throw e;
            }
            // The start EID, selector and priority flag are remembered only on success;
            // reSubscribe reuses the selector when given none.
            if (rsp is nUserSubscribe)
            {
                myLastEID = eid;
                mySelector = selector;
                myMaintainPriority = maintainPriority;
                return;
            }
            else
            {
                // The listener is dropped locally on every refusal, including when update skipped
                // the add in this call.
                myChannelList.deleteSub(nel);
                if (rsp is nSecurity)
                {
                    nSecurity sec = (nSecurity)rsp;
                    throw new nSecurityException(sec.getMessage());
                }
                else if (rsp is nExceptionEvent)
                {
                    nExceptionEvent exce = (nExceptionEvent)rsp;
                    nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                    if (ex is nChannelNotFoundException)
                    {
                        throw ex;
                    }
                    else if (ex is nChannelAlreadySubscribedException)
                    {
                        throw ex;
                    }
                    else if (ex is nSelectorParserException)
                    {
                        throw ex;
                    }
                }
                throw handleUnexpectedResponse(rsp, "addSubscriber");
            }

        }

        /// <summary>
        /// Replaces the current subscriber's subscription with one starting at eid, under a lock on
        /// this object so two resubscribes cannot interleave.
        /// </summary>
        internal void reSubscribe(string selector, long eid)
        {
            lock (this)
            {
                validateSelector(selector);

                if (myChannelList == null)
                {
                    myChannelList = mySession.findChannel(nca.getUniqueId());
                }

                // The listener comes from the channel list, so the same object is reattached after
                // removal.
                nEventListener nel = myChannelList.getSubscriber();

                // Removal is synchronous so the server has dropped the old subscription before the
                // new one is sent; a failed removal is swallowed, a failed subscribe is passed on.
                try
                {
                    removeSubscriber(nel, true);
                }
                catch (Exception)
                {
                }

                // A null selector keeps the last successful one; for example after subscribing
                // with "a>1", reSubscribe(null, 5) resubscribes with "a>1" from event 5.
                if (selector == null)
                {
                    addSubscriber(nel, mySelector, eid);
                }
                else
                {
                    addSubscriber(nel, selector, eid);
                }
            }
        }

        /// <summary>
        /// Durable variant of reSubscribe: the selector is passed as given and is not replaced when
        /// null.
        /// </summary>
        internal void reSubscribe(nDurable name, string selector)
        {
            lock (this)
            {
                validateSelector(selector);

                if (myChannelList == null)
                {
                    myChannelList = mySession.findChannel(nca.getUniqueId());
                }

                nEventListener nel = myChannelList.getSubscriber();

                try
                {
                    removeSubscriber(nel, true);
                }
                catch (Exception)
                {
                }

                // myAutoAck still holds the previous value here because removeSubscriber clears
                // only the name and name id.
                addSubscriber(nel, name, selector, myAutoAck);
            }
        }

        /// <summary>
        /// Subscribes the listener through a durable; the EID is -1 because the durable's own
        /// position is used.
        /// </summary>
        protected internal void addSubscriber(nEventListener nel, nDurable name, string selector, bool autoAck)
        {
            validateSelector(selector);

            if (myChannelList == null)
            {
                myChannelList = mySession.findChannel(nca.getUniqueId());
            }
            // The durable's unacked-events manager is set on the channel list before the listener
            // is added, so both are in place before the request is sent.
            myChannelList.setUnackedEventsManager(name.getUnackedEventsManager());
            myChannelList.addSub(nel, this);
            requestPurge = false;
            nUserSubscribe evt = new nUserSubscribe(nca, -1, selector, name.id, mySession.myServerSessionId, requestPurge);
            // The named-subscription fields are set before the write and reset to -1, false and
            // null on either kind of failure below.
            myNamedSubId = name.id;
            myAutoAck = autoAck;
            myNamedSub = name.getName();
            nEvent rsp = null;
            try
            {
                rsp = writeEvent(evt);
            }
            catch (nBaseClientException e)
            {
                myChannelList.deleteSub(nel);
                myNamedSubId = -1;
                myAutoAck = false;
                myNamedSub = null;
                throw e;
            }
            if (rsp is nUserSubscribe)
            {
                // Only the selector is recorded on success; myLastEID is left as it was.
                mySelector = selector;
                return;
            }
            else
            {
                myChannelList.deleteSub(nel);
                myNamedSubId = -1;
                myAutoAck = false;
                myNamedSub = null;
                if (rsp is nSecurity)
                {
                    nSecurity sec = (nSecurity)rsp;
                    throw new nSecurityException(sec.getMessage());
                }
                else if (rsp is nExceptionEvent)
                {
                    nExceptionEvent exce = (nExceptionEvent)rsp;
                    nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());

                    if (ex is nChannelNotFoundException)
                    {
                        throw ex;
                    }
                    else if (ex is nChannelAlreadySubscribedException)
                    {
                        throw ex;
                    }
                    else if (ex is nSelectorParserException)
                    {
                        throw ex;
                    }
                    else if (ex is nNameDoesNotExistException)
                    {
                        throw ex;
                    }
                    else if (ex is nNameAlreadyBoundException)
                    {
                        throw ex;
                    }
                }
                throw handleUnexpectedResponse(rsp, "addSubscriber");
            }

        }

        /// <summary>
        /// Acknowledges a single event synchronously; the individual flag comes from the channel
        /// list, and is false when there is none.
        /// </summary>
        internal override void sendNamedAck(long eid, long id)
        {
            bool individual = myChannelList != null && myChannelList.useIndividualAck();
            sendNamedAck(eid, new long[] { eid }, id, true, individual);
        }

        internal override void sendNamedAck(long originalEid, long[] eidsToAck, long uniqueId, bool sync,
            bool individual)
        {
            // The final true marks this as a commit acknowledgement; sendNamedRollback builds the
            // same event with false.
            nAckEvent evt = new nAckEvent(nca, originalEid, uniqueId, eidsToAck, individual, true);
            evt.setSynchronous(sync);
            nEvent rsp = writeEvent(evt);
            if (rsp is nAckEvent)
            {
                nAckEvent ackEvent = (nAckEvent)rsp;
                long[] ackedEvents = ackEvent.getAckedEventIds();
                // On success the last acked id is taken from the reply's list; for example acked
                // ids {5, 7, 9} set myLastAck to 9, and an empty or missing list falls back to
                // originalEid.
                if (ackedEvents != null && ackedEvents.Length > 0)
                {
                    myLastAck = ackedEvents[ackedEvents.Length - 1];
                }
                else
                {
                    myLastAck = originalEid;
                }
            }
            // Any server exception is thrown as mapped, with no filtering by type; any other
            // reply, including null, is ignored.
            if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                throw ex;
            }
        }

        /// <summary>
        /// Rolls back the listed events on the named subscription; only a server exception reply is
        /// acted on.
        /// </summary>
        internal override void sendNamedRollback(long eid, long[] eids, long uniqueId, bool sync, bool individual)
        {
            nAckEvent evt = new nAckEvent(nca, eid, uniqueId, eids, individual, false);
            evt.setCommit(false);
            evt.setSynchronous(sync);
            nEvent rsp = writeEvent(evt);
            if (rsp is nExceptionEvent)
            {
                nExceptionEvent exce = (nExceptionEvent)rsp;
                nBaseClientException ex = nExceptionFactory.getException(exce.getExceptionId(), exce.getMessage());
                throw ex;
            }
        }

        /// <summary>
        /// Sends a single-element list holding Int64.MinValue rather than specific ids, and passes
        /// the shared flag as the individual flag.
        /// </summary>
        internal override void sendNamedRollback(long eid, long nameId, bool shared)
        {
            sendNamedRollback(eid, new long[] { Int64.MinValue }, nameId, true, shared);
        }

        /// <summary>
        /// Uses the channel list's individual-ack setting, or false when there is no list.
        /// </summary>
        internal override void sendNamedRollback(long eid, long nameId)
        {
            bool individual = myChannelList != null && myChannelList.useIndividualAck();
            sendNamedRollback(eid, nameId, individual);
        }

        internal void removeSubscriber(nEventListener nel)
        {
            removeSubscriber(nel, false);
        }

        /// <summary>
        /// The listener is deleted locally before the request, and nothing is sent when no channel
        /// list can be found.
        /// </summary>
        internal void removeSubscriber(nEventListener nel, bool isSync)
        {
            if (myChannelList == null)
            {
                myChannelList = mySession.findChannel(nca.getUniqueId());
            }
            if (myChannelList != null)
            {
                myChannelList.deleteSub(nel);
                nRemoveSub evt = null;
                // A plain subscription is removed with id -1; a durable one uses the remembered
                // name id.
                if (myNamedSub == null)
                {
                    evt = new nRemoveSub(nca.getUniqueId(), -1);
                }
                else
                {
                    evt = new nRemoveSub(nca.getUniqueId(), myNamedSubId);
                }
                evt.setSynchronous(isSync);
                writeEvent(evt);
                // After sending, the durable name, name id and the session's last-publish
                // reference are all cleared, whatever the reply.
                myNamedSub = null;
                myNamedSubId = -1;
                mySession.myLastPublish = null;
            }
        }

        /// <summary>
        /// Pauses or resumes this channel's subscription on the server and records the new state
        /// locally.
        /// </summary>
        public void handleSubscriberPause(bool isPause)
        {
            // Channel mode 101 uses subscription id 0; every other mode uses the durable's name
            // id, which is -1 for a plain subscription.
            long subId = getChannelAttributes().getChannelMode() == 101 ? 0 : myNamedSubId;
            // The subject sent is the connection's host and local port, for example "host:4321".
            String subject = mySession.connection.getSubject().getHost() + ":" + mySession.connection.getDriver().getLocalPort();
            nPauseSub evt = new nPauseSub(getBaseChannelAttributes().getUniqueId(), subId, subject, isPause);
            writeEvent(evt);
            // isPaused is set once the write returns, without inspecting the reply.
            isPaused = isPause;
        }

        internal String getName()
        {
            return ChannelName;
        }

        /// <summary>
        /// Asynchronous registration: forwards with sync false.
        /// </summary>
        internal void addConnectionListener(nChannelConnectionListener listener)
        {
            addConnectionListener(listener, false);
        }

        /// <summary>
        /// A null listener does nothing; otherwise the listener is added locally before the server
        /// is asked for connection notifications.
        /// </summary>
        internal void addConnectionListener(nChannelConnectionListener listener, bool sync)
        {
            if (listener != null)
            {
                nClientChannelList channel = mySession.findChannel(nca.getUniqueId());
                if (channel == null)
                {
                    Console.WriteLine("Null channel");
                }
                // The same listener cannot be registered twice on one channel.
                if (channel.containsListener(listener))
                {
                    throw new nIllegalArgumentException("A Connection Listener is already bound");
                }
                channel.addConnectionListener(listener);
                nConnectionSubscribe evt = new nConnectionSubscribe(nca, true);
                evt.setSynchronous(sync);

                nEvent rsp = writeEvent(evt);
                // Any non-null reply clears the channel list's async queue.
                if (rsp != null)
                {
                    channel.clearAsyncQueue();
                }
            }
        }

        /// <summary>
        /// The server is told to stop connection notifications only when the last listener is
        /// removed.
        /// </summary>
        internal void removeConnectionListener(nChannelConnectionListener listener)
        {
            nClientChannelList channel = mySession.findChannel(nca.getUniqueId());
            channel.delConnectionListener(listener);
            if (!channel.hasListeners())
            {
                nConnectionSubscribe evt = new nConnectionSubscribe(nca, false);
                writeEvent(evt);
            }
        }

        /// <summary>
        /// Removes every local listener and always sends the unsubscribe, even if none were
        /// registered.
        /// </summary>
        internal void removeAllConnectionListener()
        {
            nClientChannelList channel = mySession.findChannel(nca.getUniqueId());
            channel.delAllConnectionListener();
            nConnectionSubscribe evt = new nConnectionSubscribe(nca, false);
            writeEvent(evt);
        }

        /// <summary>
        /// Looks the list up in the session on every call instead of using the cached
        /// myChannelList.
        /// </summary>
        internal nClientChannelList getChannelList()
        {
            return mySession.findChannel(nca.getUniqueId());
        }

        internal virtual int getType()
        {
            return ChannelType;
        }

        internal void validateSelector(String selector)
        {
            if (selector != null)
            {
            }
        }

        /// <summary>
        /// Builds a consumable event from a published one: a dictionary gives a properties-based
        /// event, otherwise the tag is used; both take the data, TTL and persistence flag.
        /// </summary>
        internal nConsumeEvent nPublishedTonConsumeEvent(nPublished p_event)
        {
            nConsumeEvent evt = null;
            if (p_event.getDictionary() != null)
            {
                nEventProperties properties = new nEventProperties(p_event.getDictionary());
                evt = nConsumeEventFactory.create(properties, p_event.getData(), p_event.getTTL(),
                    p_event.isPersistant());
            }
            else
            {
                evt = nConsumeEventFactory.create(p_event.getTag(), p_event.getData(), p_event.getTTL(),
                        p_event.isPersistant());
            }
            // The event id and header are always copied; a signature is copied only when present.
            evt.setEventID(p_event.getEID());
            evt.setHeader(p_event.getHeader());
            if (p_event.getSignature() != null)
            {
                evt.setSignature(p_event.getSignature());
            }
            return evt;
        }

        /// <summary>
        /// Commits up to eid for the given reader; the sync flag is cleared and the reply is
        /// ignored.
        /// </summary>
        internal void commit(long readerUniqueId, long eid)
        {
            nQueueTransactionStatus evt = new nQueueTransactionStatus(nca.getUniqueId(), readerUniqueId, eid, true);
            evt.setSync(false);
            writeEvent(evt);
        }

        /// <summary>
        /// Same commit with reader id 0.
        /// </summary>
        internal override void commit(long eid)
        {
            nQueueTransactionStatus evt = new nQueueTransactionStatus(nca.getUniqueId(), 0, eid, true);
            evt.setSync(false);
            writeEvent(evt);
        }

        /// <summary>
        /// Rolls back for the given reader; unlike commit it does not change the sync flag, and the
        /// reply is ignored.
        /// </summary>
        internal void rollback(long readerUniqueId, long eid)
        {
            nQueueTransactionStatus evt = new nQueueTransactionStatus(nca.getUniqueId(), readerUniqueId, eid, false);
            writeEvent(evt);
        }

        internal override void rollback(long eid)
        {
            nQueueTransactionStatus evt = new nQueueTransactionStatus(nca.getUniqueId(), 0, eid, false);
            writeEvent(evt);
        }

        /// <summary>
        /// False when no channel list has been looked up yet, otherwise the list's own flag.
        /// </summary>
        internal bool isSubscribed()
        {
            return myChannelList == null ? false : myChannelList.isSubscribed;
        }

        /// <summary>
        /// Builds but does not throw the exception; each caller throws the returned value.
        /// </summary>
        internal nUnexpectedResponseException handleUnexpectedResponse(nEvent response, string method)
        {
            if (response != null)
            {
                if (response is nExceptionEvent)
                {
                    // A server exception reply keeps its id and message, giving a message of the
                    // form "<method> <type> [<id>]: <message>".
                    return new nUnexpectedResponseException(method + " " + response.GetType() + " [" + ((nExceptionEvent)response)
                        .getExceptionId() + "]: " + ((nExceptionEvent)response).getMessage());
                }
                return new nUnexpectedResponseException(method + " " + response.GetType() + " " + response);
            }
            // A null reply yields a message holding only the method name.
            return new nUnexpectedResponseException(method);
        }
    }
}
